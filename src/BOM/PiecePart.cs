using System;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using NXOpen;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// One part type of the mould part library (element Part under PieceParts, sheet PieceParts):
    /// its codes and names, the lists offered in the dialog (comma separated) and its blank settings.
    /// </summary>
    public class PiecePart
    {
        [XmlAttribute("ID")] public string ID { get; set; } = "";
        [XmlAttribute("Category")] public string Category { get; set; } = "";
        [XmlAttribute("PartCode")] public string PartCode { get; set; } = "";
        [XmlAttribute("LocalName")] public string LocalName { get; set; } = "";
        [XmlAttribute("GlobalName")] public string GlobalName { get; set; } = "";
        [XmlAttribute("MaterialCode")] public string MaterialCode { get; set; } = "";
        /// <summary>
        /// 材料, 工艺, 规格, 备注, 供应商, 采购, 搜索: lists, the first entry being the default.
        /// </summary>
        [XmlAttribute("Material")] public string Material { get; set; } = "";
        [XmlAttribute("Process")] public string Process { get; set; } = "";
        [XmlAttribute("Specification")] public string Specification { get; set; } = "";
        [XmlAttribute("Comment")] public string Comment { get; set; } = "";
        [XmlAttribute("Supplier")] public string Supplier { get; set; } = "";
        [XmlAttribute("Purchase")] public string Purchase { get; set; } = "";
        [XmlAttribute("Search")] public string Search { get; set; } = "";
        /// <summary>
        /// 父级: the assembly a new component file goes under; "" is the displayed part.
        /// </summary>
        [XmlAttribute("Parent")] public string Parent { get; set; } = "";
        /// <summary>
        /// 批量: "" (none), "Default" or "DualCoaxial".
        /// </summary>
        [XmlAttribute("Batch")] public string Batch { get; set; } = "";
        /// <summary>
        /// What is picked: PartInfoBase.BodySelectModes (1 solid bodies, 2 bodies or components
        /// that have an entry), 3 sub-assemblies, else components.
        /// </summary>
        [XmlAttribute("SelectMode")] public int SelectMode { get; set; }
        /// <summary>
        /// 0 WCS, 1 absolute, 2 inferred from the body, ReferenceCSYSs.Lift inferred by the lift rule.
        /// </summary>
        [XmlAttribute("ReferenceCSYS")] public int ReferenceCSYS { get; set; }
        /// <summary>
        /// 0 none, 1 block, 2 cylinder, BlankTypes.All block or cylinder as the body is.
        /// </summary>
        [XmlAttribute("BlankType")] public int GetBlankType { get; set; }
        /// <summary>
        /// How many objects make one part: 0 exactly one, n exactly n.
        /// </summary>
        [XmlAttribute("Multiple")] public int Multiple { get; set; }
        /// <summary>
        /// 余量: positive then negative allowance, x,y,z each.
        /// </summary>
        [XmlAttribute("Clearance")] public string Clearance { get; set; } = "";
        /// <summary>
        /// 精度: rounding step of the blank size, x,y,z.
        /// </summary>
        [XmlAttribute("Precision")] public string Precision { get; set; } = "";

        internal static class ReferenceCSYSs
        {
            internal const int Lift = 3;
        }

        /// <summary>
        /// The blank type the blank box takes: All starts as a block.
        /// </summary>
        internal int BlankType => GetBlankType == BlankTypes.All ? 1 : GetBlankType;

        internal string[] GetSearchLists => Split(Search);

        internal string[] GetMaterials() => Split(Material);
        internal string[] GetProcess() => Split(Process);
        internal string[] GetSpecificationList() => Split(Specification);
        internal string[] GetComments() => Split(Comment);
        internal string[] GetSuppliers() => Split(Supplier);
        internal string[] GetPurchases() => Split(Purchase);

        internal Vector3d[] GetClearances() => ToVectors(Clearance);

        internal Vector3d GetPrecisions() => ToVectors(Precision).FirstOrDefault();

        /// <summary>
        /// A part is found by a search text that one of its search terms contains, ignoring case.
        /// </summary>
        internal bool ValidateSearch(string searchStr)
        {
            return GetSearchLists.Any(obj => obj.IndexOf(searchStr, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static string[] Split(string list)
        {
            return (list ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(obj => obj.Trim()).ToArray();
        }

        private static Vector3d[] ToVectors(string list)
        {
            double[] values = Split(list).Select(obj => double.Parse(obj, CultureInfo.InvariantCulture)).ToArray();
            return Enumerable.Range(0, values.Length / 3).Select(i => new Vector3d(values[3 * i], values[3 * i + 1], values[3 * i + 2])).ToArray();
        }

        /// <summary>
        /// The part as the part list shows it: its local name.
        /// </summary>
        public override string ToString() => LocalName;

        protected bool Equals(PiecePart other)
        {
            // ID, category, code and local name identify a part type.
            return string.Equals(ID, other.ID) && string.Equals(Category, other.Category) && string.Equals(PartCode, other.PartCode) && string.Equals(LocalName, other.LocalName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PiecePart) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (ID?.GetHashCode() ?? 0);
                hashCode = (hashCode*397) ^ (Category?.GetHashCode() ?? 0);
                hashCode = (hashCode*397) ^ (PartCode?.GetHashCode() ?? 0);
                hashCode = (hashCode*397) ^ (LocalName?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }

    /// <summary>
    /// Blank type values compared with PiecePart.GetBlankType.
    /// </summary>
    internal static class BlankTypes
    {
        internal const int All = 3;
    }
}
