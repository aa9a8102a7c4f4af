/*
 * Loads a mold part library from an XML file, or, when that file is missing, from a spreadsheet
 * beside it, and caches it for lookups over its part list. GetCurrentLibrary keeps one shared
 * instance in a static field. FromXml reads the XML directly, or builds the library from the
 * workbook through FromExcelByAccess and then writes the XML so later loads skip the spreadsheet.
 * The lookup methods match parts by code, category, local name, specification or body attributes,
 * and three category views split the part list. SelectMemory holds one static record of selection
 * settings, which NewMemory replaces and GetMemory returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Bizca;

using NXOpen;
using NXOpen.UF;

using System.Xml.Serialization;
using System.Windows.Forms;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// The serialized document's root element is named Palette, not after the class.
    /// </summary>
    [XmlRootAttribute("Palette", IsNullable = false)]
    public class MoldPartLibrary : ConfigBase
    {
        #region 属性
        /// <summary>
        /// Shared cache that the first GetCurrentLibrary call fills. It stays set until a call with
        /// reRead clears it.
        /// </summary>
        private static MoldPartLibrary currentLibrary = null;

        /// <summary>
        /// Each collection property starts as an empty collection, so a library from the
        /// constructor, or the empty one FromXml returns, can be queried without null checks.
        /// </summary>
        [OBRELINConfigAttribute(true, false)]
        [XmlArrayAttribute("PieceParts", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [XmlArrayItemAttribute("Part", typeof(PiecePart), IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PiecePartCollection PieceParts
        {
            get;
            set;
        } = new PiecePartCollection();

        [OBRELINConfigAttribute(true, false)]
        [XmlArrayAttribute("Materials", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [XmlArrayItemAttribute("Material", typeof(Material), IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MaterialCollection Materials
        {
            get;
            set;
        } = new MaterialCollection();

        [OBRELINConfigAttribute(true, false)]
        [XmlArrayAttribute("Margins", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [XmlArrayItemAttribute("Margin", typeof(Margin), IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MarginCollection Margins
        {
            get;
            set;
        } = new MarginCollection();

        [OBRELINConfigAttribute(true, false)]
        [XmlArrayAttribute("InchConversions", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [XmlArrayItemAttribute("InchConversion", typeof(InchConversion), IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InchConversionCollection InchConversion
        {
            get;
            set;
        } = new InchConversionCollection();

        [OBRELINConfigAttribute(true, false)]
        [XmlArrayAttribute("CMatchs", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [XmlArrayItemAttribute("CMatch", typeof(CustomizedMatch), IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CustomizedMatchCollection CustomizedMatchs
        {
            get;
            set;
        } = new CustomizedMatchCollection();

        #endregion

        public MoldPartLibrary()
        {

        }

        #region 静态函数       

        public static MoldPartLibrary GetCurrentLibrary(bool reRead = false)
        {
            if (reRead)
            {
                currentLibrary = null;
            }
            if (currentLibrary == null)
            {
                // FromXml never returns null. With neither XML nor workbook present it yields an
                // empty library, which is cached as well, so a file added later is only seen after
                // a reRead call.
                currentLibrary = FromXml(SessionEx.AskUserPath("Config", "PartCodeSheet.mpl"));
            }
            return currentLibrary;
        }

        #endregion

        public PiecePart FindPiecePart(string partCode, string category = null)
        {
            // Ordinal, case-insensitive equality, so "ab-1" matches "AB-1".
            Func<string, string, bool> compareString = (left, right) =>
            {
                return string.Compare(left, right, StringComparison.OrdinalIgnoreCase) == 0;
            };

            if (!string.IsNullOrWhiteSpace(category))
            {
                // When a category is given, a part matching both code and category wins. For
                // example, code "P1" with category "X" returns the first P1 whose category is X,
                // if there is one.
                var part = PieceParts.FirstOrDefault(obj => (compareString(obj.PartCode, partCode) && compareString(obj.Category, category)));

                if (part != null)
                {
                    return part;
                }
            }
            // Fallback, also used when no category is given: the first part with that code,
            // whatever its category.
            return PieceParts.FirstOrDefault(obj => (compareString(obj.PartCode, partCode)));
        }

        public PiecePartCollection Search(string searchStr)
        {
            PiecePartCollection pieceCollection = new PiecePartCollection();

            // Blank input returns an empty collection without scanning.
            if (string.IsNullOrWhiteSpace(searchStr)) return pieceCollection;

            // The stages run in order, and each later stage runs only if the earlier ones found
            // nothing. First comes the part's own ValidateSearch test.
            foreach (var pp in this.PieceParts)
            {
                if (pp.ValidateSearch(searchStr))
                {
                    pieceCollection.Add(pp);
                }
            }

            if (pieceCollection.Count == 0)
            {
                foreach (var pp in this.PieceParts)
                {
                    // Second stage: the whole part code equals the search text, ignoring case.
                    if (string.Compare(pp.PartCode, searchStr, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        pieceCollection.Add(pp);
                    }
                }
            }

            if (pieceCollection.Count == 0)
            {
                foreach (var pp in this.PieceParts)
                {
                    // Third stage: the local name equals the search text, ignoring case.
                    if (string.Compare(pp.LocalName, searchStr, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        pieceCollection.Add(pp);
                    }
                }

                foreach (var pp in this.PieceParts)
                {
                    // This substring test is ordinal and case-sensitive. A part that matched
                    // exactly above also matches here, so it is added twice.
                    if (pp.LocalName.IndexOf(searchStr, StringComparison.Ordinal) != -1)
                    {
                      pieceCollection.Add(pp);
                    }
                }
            }


            PiecePartCollection distinctPieceCollection = new PiecePartCollection();

            // Distinct drops repeated entries, such as a part found both by exact and by substring
            // name match. Order of first appearance is kept.
            distinctPieceCollection.AddRange(pieceCollection.Distinct());

            return distinctPieceCollection;
        }

        public PiecePartCollection RecognizeBody(DisplayableObject bodyOrComponent)
        {

            Func<string, string> getStringAttribute = (title) =>
            {
                // A missing string attribute becomes "", which compareString treats as no match.
                return bodyOrComponent.HasUserAttribute(title, NXObject.AttributeType.String, -1) ? bodyOrComponent.GetStringUserAttribute(title, -1) : "";
            };

            // Two non-blank strings match when they are equal or either one starts with the other,
            // ignoring case. For example, "PIN10" and "pin" match, while "PIN" and "" do not.
            Func<string, string, bool> compareString = (str1, str2) =>
            {
                if (string.IsNullOrWhiteSpace(str1) || string.IsNullOrWhiteSpace(str2))
                {
                    return false;
                }
                if (string.Compare(str1, str2, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
                if(str1.StartsWith(str2, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (str2.StartsWith(str1, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
               
                return false;
            };

            string name = bodyOrComponent.Name;

            string partNo = getStringAttribute("DB_PART_NO");
            string partName = getStringAttribute("DB_PART_NAME");
            string partSpecification = getStringAttribute("DB_PART_SPECIFICATION");

            PiecePartCollection pieces = new PiecePartCollection();


            // For each part, four checks run in turn: object name against code, DB_PART_NO against
            // code, DB_PART_NAME against local name, then the specifications. A hit on any of the
            // first three stops the whole scan, so those cases return one part.
            foreach (var pp in this.PieceParts)
            {
                if (compareString(name,pp.PartCode))
                {
                    pieces.Add(pp); break;
                }
                if (compareString(partNo, pp.PartCode))
                {
                    pieces.Add(pp); break;
                }

                if (compareString(partName, pp.LocalName))
                {
                    pieces.Add(pp); break;
                }

                foreach (var spec in pp.GetSpecificationList())
                {
                    if (compareString(partSpecification, spec))
                    {
                        // This break leaves only the specification loop. Scanning then continues,
                        // so every part with a matching specification is collected.
                        pieces.Add(pp); break;
                    }
                }
            }

            return pieces;
        }

        [XmlIgnore]
        public PiecePartCollection this[params string[] categorys]
        {
            get
            {
                PiecePartCollection part = new PiecePartCollection();
                foreach (var item in PieceParts)
                {
                    // Category membership uses exact, case-sensitive comparison. For example,
                    // this["A", "B"] returns the parts whose category is exactly A or B, in
                    // library order.
                    if (categorys.Contains(item.Category))
                    {
                        part.Add(item);
                    }
                }
                return part;
            }
        }

        [XmlIgnore]
        public PiecePartCollection SteelParts
        {
            get
            {
                // Parts whose category is one of these four exact names.
                return this[new string[] { "钢件", "钢料", "非标", "非标件" }];
            }
        }

        [XmlIgnore]
        public PiecePartCollection FactoryParts
        {
            get
            {
                // Parts whose category is one of these four exact names.
                return this[new string[] { "自制", "厂标", "厂内标准件", "厂标件" }];
            }
        }

        [XmlIgnore]
        public PiecePartCollection StandardParts
        {
            get
            {
                PiecePartCollection part = new PiecePartCollection();
                // Every part that falls into neither list above. Except works as a set operation,
                // so repeated entries also collapse to one.
                part.AddRange(PieceParts.Except(SteelParts).Except(FactoryParts));
                return part;
            }
        }

        public string[] GetCategorys()
        {           

            // GroupBy keys yield each distinct category once, in the order it first appears in
            // PieceParts.
            return (from obj in PieceParts
                    group obj by obj.Category into objs
                    select objs.Key).ToArray();
        }

        public string[] GetCategorysOfSearch(string[] searchLists)
        {
            // The library's distinct categories that also appear in searchLists, kept in library
            // order.
            return (from obj in PieceParts
                    group obj by obj.Category into objs
                    select objs.Key).Where(obj=>searchLists.Contains(obj)).ToArray();
        }

        public PiecePart[] GetPiecePartsOfSearch(string[] searchLists)
        {
            List<PiecePart> lists = new List<PiecePart>();
            foreach (var item in this.PieceParts)
            {
                // A part qualifies when its search list shares at least one entry with
                // searchLists.
                if (item.GetSearchLists.Intersect(searchLists).Any())
                {
                    lists.Add(item);
                }
            }
            return lists.ToArray();

        }

        public string[] GetPartCodes()
        {
            // Distinct part codes in first-appearance order, with null or empty codes removed.
            return (from obj in PieceParts
                    group obj by obj.PartCode into objs
                    select objs.Key).Where(obj=>!string.IsNullOrEmpty(obj)).ToArray();
        }

        public PiecePartCollection[] GetCollections()
        {
            // Returns the steel, factory and standard groups in that order, leaving out any that
            // are empty.
            return (new List<PiecePartCollection>() { SteelParts, FactoryParts, StandardParts }).Where(obj => obj.Any()).ToArray();
        }

        private static MoldPartLibrary FromXml(string filePath)
        {
            // An existing XML file takes precedence over any spreadsheet.
            if (File.Exists(filePath))
            {
                return new MoldPartLibrary().OnFromFile<MoldPartLibrary>(filePath);
            }
            else
            {
                // Tries the .xls name first and falls back to .xlsx only when no .xls file exists.
                string excelFilePath = Path.ChangeExtension(filePath, ".xls");
                // The path is passed by reference, so AppUserConfiguration can replace it before
                // the existence check.
                ConfigEx.AppUserConfiguration(ref excelFilePath);
                if (!File.Exists(excelFilePath))
                {
                    excelFilePath = Path.ChangeExtension(filePath, ".xlsx");
                }
                ConfigEx.AppUserConfiguration(ref excelFilePath); ;
                if (File.Exists(excelFilePath))
                {
                    MoldPartLibrary library = FromExcelByAccess(excelFilePath);
                    // The library built from the workbook is written to the XML path, so the next
                    // load reads the XML instead.
                    library.SaveXml(filePath);

                    return library;
                }
            }
            // Reached when no XML and no workbook were found.
            return new MoldPartLibrary();
        }

        private static MoldPartLibrary FromExcelByAccess(string filePath)
        {
            MoldPartLibrary library = new MoldPartLibrary();

            // The stream is shared for reading so a workbook already open in a spreadsheet program
            // can still be read. It is closed once NPOI has loaded the workbook into memory, or
            // has failed to.
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // Remains null if the extension is neither of the two handled below.
            NPOI.SS.UserModel.IWorkbook workbook = null;

            string fileExtension = Path.GetExtension(filePath);

            try
            {
                // The extension comparison is case-sensitive, so only lower-case ".xls" and
                // ".xlsx" choose a reader.
                if (fileExtension == ".xls")
                {
                    workbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                }
                if (fileExtension == ".xlsx")
                {
                    workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fs);
                }
            }
            finally
            {
                fs.Close();
            }
            // Collections are discovered by reflection rather than named one by one.
            var properties = library.GetType().GetProperties(System.Reflection.BindingFlags.Public
                                                                            | System.Reflection.BindingFlags.Instance
                                                                            | System.Reflection.BindingFlags.GetProperty);

            foreach (var item in properties)
            {
                // Only properties carrying XmlArrayAttribute are considered, which are the
                // serialized collections.
                var attr = item.GetCustomAttributes(true).FirstOrDefault(obj => obj is XmlArrayAttribute) as XmlArrayAttribute;

                if (attr != null)
                {
                    var value = item.GetValue(library, null);

                    // A collection fills itself from the workbook only if it implements
                    // IFromRecordset. Others stay empty.
                    if (value is IFromRecordset)
                    {
                        (value as IFromRecordset).FromRecordset(workbook);
                    }
                }
            }

            return library;
        }

        private void SaveXml(string filePath)
        {
            // Persists this instance through the base class save routine.
            this.OnSave(this, filePath);
        }
    }

    /// <summary>
    /// Holds the most recent selection settings in one static instance. The private constructor
    /// means new instances come only from NewMemory.
    /// </summary>
    class SelectMemory
    {
        private SelectMemory()
        {

        }

        internal PiecePart SelectedPiecePart { get; set; } = null;

        internal string Category { get; set; } = null;

        internal string Name { get; set; } = null;

        internal string LocalName { get; set; } = null;

        internal int SeleMode { get; set; } = 0;

        internal int MultipleMaxCount { get; set; }

        internal string MaterialCode { get; set; } = null;

        internal string EnglishName { get; set; } = null;

        internal string Material { get; set; } = null;

        internal int Count { get; set; }

        internal string Process { get; set; } = null;

        internal string Spec { get; set; } = null;

        internal int SelectedSpecIndex { get; set; } = 0;

        internal string Supplier { get; set; } = null;

        internal string Comment { get; set; } = null;

        internal string Purchase { get; set; } = null;

        internal int CSYSType { get; set; } = 0;

        internal int BlankType { get; set; } = 0;

        internal bool BatchEnable { get; set; }

        internal bool PrefixEnable { get; set; } = false;

        internal Vector3d OffsetNegative { get; set; } = new Vector3d(0, 0, 0);

        internal Vector3d OffsetPositive { get; set; } = new Vector3d(0, 0, 0);

        internal Vector3d Precision { get; set; } = new Vector3d(0, 0, 0);
 
        internal bool IsBankObject { get; set; } = false;

        /// <summary>
        /// The single shared record. GetMemory and NewMemory are the only ways to reach it.
        /// </summary>
        static SelectMemory selectMemory;
        internal MyNX.Numerics.CSys CSys { get; set; } = null;

        internal static SelectMemory GetMemory()
        {
            // Returns null until NewMemory has been called once.
            return selectMemory;
        }
        internal static SelectMemory NewMemory()
        {
            // Replaces the shared record, so every setting returns to its initial value, such as
            // zero offsets and a null part.
            selectMemory = new SelectMemory();

            return selectMemory;
        }
    }
}
