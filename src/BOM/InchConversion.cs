/*
 * Holds one inch-to-metric record mapped from XML attributes, with value equality for comparison
 * and hashed collections. Records match on ID, Type and a Metric within 0.001; Inch is ignored.
 */
using System;
using System.Xml.Serialization;

namespace OBRELIN.BOM.BOM
{
    public class InchConversion
    {
        [XmlAttribute("ID")] public string ID { get; set; } = "";
        [XmlAttribute("Inch")] public string Inch { get; set; } = "";
        [XmlAttribute("Metric")] public double Metric { get; set; }
        [XmlAttribute("Type")] public string Type { get; set; } = "";

        protected bool Equals(InchConversion other)
        {
            // Example: Metric 25.4 and 25.4005 differ by 0.0005 and count as equal, while 25.4 and
            // 25.402 do not.
            return string.Equals(ID, other.ID) && string.Equals(Type, other.Type) && Math.Abs(Metric - other.Metric) < 0.001;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((InchConversion) obj);
        }

        public override int GetHashCode()
        {
            // Interpolating Type maps null to an empty string, so a null Type hashes like an empty
            // one.
            unchecked
            {
                // Metric is left out of the hash: Equals takes values closer than 0.001 as equal,
                // and equal records must hash alike.
                return (ID?.GetHashCode() ?? 0)*397 ^ $"{Type}".GetHashCode();
            }
        }
    }
}
