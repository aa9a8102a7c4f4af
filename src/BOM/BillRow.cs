/*
 * Describes one bill-of-materials line built from a PartInfoBase, with value equality over
 * category, name, code, specification, count and material, so parts that agree on all six collapse
 * into one group key. The source PartInfo and the ejector Type are carried along but take no part
 * in equality or hashing.
 */
using NXOpen;

namespace OBRELIN.BOM.BOM
{
    internal struct BillRow : System.IEquatable<BillRow>
    {
        internal BillRow(PartInfoBase partInfo)
        {
            Category = partInfo.Category;
            PartName = partInfo.PartName;
            PartCode = partInfo.PartCode;
            PartInfo = partInfo;
            // Parts that are not EjectorPin get the Types value 0.
            Type = partInfo is EjectorPin ? (partInfo as EjectorPin).Type : 0;
            // Cost units use their blank size as the specification, so two cost units with the
            // same blank size compare equal even if their Specification texts differ.
            if (Category == PartInfoBase.Categorys.CostUnit)
            {
                Specification = partInfo.BlankSize;
            }
            else
            {
                Specification = partInfo.Specification;
            }
            Count = partInfo.Count;
            Material = partInfo.Material;
        }

        internal PartInfoBase PartInfo { get; set; }
        internal PartInfoBase.Categorys Category { get; set; }
        internal EjectorPin.Types Type { get; set; }
        internal string PartName { get; set; }
        internal string PartCode { get; set; }
        internal string Specification { get; set; }
        internal int Count { get; set; }
        internal string Material { get; set; }

        public bool Equals(BillRow other)
        {
            return Category == other.Category && string.Equals(PartName, other.PartName) && string.Equals(PartCode, other.PartCode) && string.Equals(Specification, other.Specification) && Count == other.Count && string.Equals(Material, other.Material);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return obj is BillRow && Equals((BillRow)obj);
        }

        /// <summary>
        /// Hashes exactly the fields that Equals compares, so rows that are equal under Equals
        /// share a hash, as GroupBy requires.
        /// </summary>
        public override int GetHashCode()
        {
            return ((((((int)Category * 397 ^ (PartName != null ? PartName.GetHashCode() : 0)) * 397 ^ (PartCode != null ? PartCode.GetHashCode() : 0)) * 397 ^ (Specification != null ? Specification.GetHashCode() : 0)) * 397 ^ Count) * 397 ^ (Material != null ? Material.GetHashCode() : 0));
        }
    }
}
