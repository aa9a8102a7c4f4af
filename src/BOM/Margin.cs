/*
 * Holds a per-process margin over a length range, with a gap compensation value, mapped from XML
 * attributes. Equality and hashing use only ID and Process, so margins that differ in bounds or
 * gap count as the same entry.
 */
using System;
using System.Xml.Serialization;

namespace OBRELIN.BOM.BOM
{
    public class Margin
    {
        [XmlAttribute("ID")] public string ID { get; set; } = "";
        [XmlAttribute("Process")] public string Process { get; set; } = "";
        /// <summary>
        /// An absent MinLength or MaxLength attribute leaves the bound at the extreme of double, so
        /// the range stays open on that side.
        /// </summary>
        [XmlAttribute("MinLength")] public double Min { get; set; } = double.MinValue;
        [XmlAttribute("MaxLength")] public double Max { get; set; } = double.MaxValue;
        [XmlAttribute("GapCompensation")] public double Gap { get; set; }

        protected bool Equals(Margin other)
        {
            return string.Equals(ID, other.ID) && string.Equals(Process, other.Process);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Margin) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((ID?.GetHashCode() ?? 0)*397) ^ (Process?.GetHashCode() ?? 0);
            }
        }
    }
}
