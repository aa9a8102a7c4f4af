/*
 * Carries a material's names, hardness, supplier, process, density and gap compensation as XML
 * attributes. Identity rests on ID, LocalName and Name together; the other properties take no part
 * in Equals or the hash, so records that differ only in, say, Density are equal.
 */
using System;
using System.Xml.Serialization;

namespace OBRELIN.BOM.BOM
{
    public class Material
    {
        [XmlAttribute("ID")] public string ID { get; set; } = "";
        [XmlAttribute("LocalName")] public string LocalName { get; set; } = "";
        [XmlAttribute("Name")] public string Name { get; set; } = "";
        [XmlAttribute("Hardness")] public string Hardness { get; set; } = "";
        [XmlAttribute("Supplier")] public string Supplier { get; set; } = "";
        [XmlAttribute("Comment")] public string Comment { get; set; } = "";
        [XmlAttribute("Process")] public string Process { get; set; } = "";
        [XmlAttribute("Density")] public double Density { get; set; }
        [XmlAttribute("GapCompensation")] public double GapCompensation { get; set; }

        protected bool Equals(Material other)
        {
            // Static string.Equals treats two nulls as equal, but a null differs from the
            // empty-string default.
            return string.Equals(ID, other.ID) && string.Equals(LocalName, other.LocalName) && string.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Material) obj);
        }

        public override int GetHashCode()
        {
            // Unchecked keeps each multiply by 397 wrapping on overflow even in a checked build.
            unchecked
            {
                var hashCode = (ID?.GetHashCode() ?? 0);
                hashCode = (hashCode*397) ^ (LocalName?.GetHashCode() ?? 0);
                hashCode = (hashCode*397) ^ (Name?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}
