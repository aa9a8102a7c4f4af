using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MSOffice.Excel;
using NXOpen;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// One table of the standard BOM (Config\SLD-BOM.xlsx): the entries of one category on the
    /// category's sheet, the template's sheet Category + 1, one row per entry (per BillRow group
    /// when IsMerge), over further pages of CountPerPage rows copied from that sheet. Category 0 is
    /// the single sheet of every entry; 1 steel parts, 2 standard parts, 3 screws, 4 factory parts,
    /// 5 the entries that combined entries are made of.
    /// </summary>
    internal class BomTable : IDisposable
    {
        /// <summary>
        /// The codes GarviVioTagScrew books screws under, whatever their category.
        /// </summary>
        private static readonly string[] ScrewCodes = { "SC", "PSC", "JSC" };

        private readonly Workbook workbook;

        internal BomTable(List<PartInfoBase> partInfoList, Workbook workbook, int category, int numberOfStart, int countPerPage)
        {
            this.workbook = workbook;
            Category = category;
            NumberOfStart = numberOfStart;
            CountPerPage = countPerPage;
            PartInfoList = partInfoList.Where(obj => category == 0 || (category == 5 ? obj.LinkObjects.Any() : AskCategory(obj) == category)).ToList();
            Worksheet = workbook.Worksheets[category + 1];
            Worksheets = new List<Worksheet> { Worksheet };
        }

        internal List<PartInfoBase> PartInfoList { get; }
        internal int Category { get; }
        internal int NumberOfStart { get; }
        internal int CountPerPage { get; }

        /// <summary>
        /// The category sheets run over pages; the single sheet runs on.
        /// </summary>
        internal bool IsPaging
        {
            get { return Category != 0; }
        }

        internal bool IsMerge { get; set; }
        internal Worksheet Worksheet { get; }
        internal List<Worksheet> Worksheets { get; }

        private static int AskCategory(PartInfoBase partInfo)
        {
            if (ScrewCodes.Contains(partInfo.PartCode))
            {
                return 3;
            }
            var library = MoldPartLibrary.GetCurrentLibrary(false);
            if (library.SteelParts.Any(obj => obj.Category == partInfo.CategoryAsString))
            {
                return 1;
            }
            return library.FactoryParts.Any(obj => obj.Category == partInfo.CategoryAsString) ? 4 : 2;
        }

        protected virtual int QueryCountOfPages()
        {
            return IsPaging ? (int)Math.Ceiling(PartInfoList.Count / (double)CountPerPage) : 1;
        }

        /// <summary>
        /// Copies the blank sheet into the pages the rows need, then writes the head on each page.
        /// </summary>
        internal void PrintHead()
        {
            if (!PartInfoList.Any())
            {
                return;
            }
            for (var page = Worksheets.Count; page < QueryCountOfPages(); page++)
            {
                Worksheet.Copy(After: Worksheets[page - 1]);
                Worksheets.Add(workbook.Worksheets[Worksheets[page - 1].Index + 1]);
            }
            foreach (var worksheet in Worksheets)
            {
                OnPrintHead(worksheet, PartInfoList[0]);
            }
        }

        internal void PrintBody()
        {
            switch (Category)
            {
                case 1: OnPrintBody_SteelParts(); break;
                case 3: OnPrintBody_Screws(); break;
                case 5: OnPrintBody_Merge(); break;
                default: OnPrintBody_StandardParts(); break;
            }
        }

        /// <summary>
        /// Categories 1 and 5 put the product in column F and the taker in row 36, the others in G
        /// and row 37; the single sheet has its head a row higher and no taker.
        /// </summary>
        protected virtual void OnPrintHead(Worksheet worksheet, PartInfoBase partInfo)
        {
            var top = Category == 0 ? 2 : 3;
            var product = Category == 1 || Category == 5 ? "F" : "G";
            worksheet.Cells[top, "C"].Value2 = partInfo.MoldSheet;
            worksheet.Cells[top + 1, "C"].Value2 = partInfo.MangeNumber;
            worksheet.Cells[top + 2, "C"].Value2 = partInfo.ModelName;
            worksheet.Cells[top, "H"].Value2 = partInfo.Customer;
            worksheet.Cells[top + 1, product].Value2 = partInfo.ProductName;
            worksheet.Cells[top + 2, product].Value2 = partInfo.ProductNumber;
            worksheet.Cells[top + 1, "L"].Value2 = partInfo.OrderDate;
            worksheet.Cells[top + 2, "L"].Value2 = partInfo.RequireDate;
            if (IsPaging)
            {
                worksheet.Cells[product == "F" ? 36 : 37, "J"].Value2 = partInfo.Taker;
            }
        }

        protected virtual void OnPrintBody_SteelParts()
        {
            PrintRows(true);
        }

        protected virtual void OnPrintBody_StandardParts()
        {
            PrintRows(false);
        }

        protected virtual void OnPrintBody_Screws()
        {
            PrintRows(false);
        }

        protected virtual void OnPrintBody_Merge()
        {
            PrintRows(true);
        }

        /// <summary>
        /// The rows in runs of one part code, numbered from 1 in each run: with blank sizes and
        /// weights (the layout of BomTableMergeRow's steel parts), or with the specification (that
        /// of its standard parts).
        /// </summary>
        private void PrintRows(bool sizes)
        {
            var rows = IsMerge ? PartInfoList.GroupBy(obj => new BillRow(obj)).Select(obj => obj.ToArray()) : PartInfoList.Select(obj => new[] { obj });
            var index = 0;
            foreach (var code in rows.GroupBy(obj => obj[0].PartCode))
            {
                var number = 1;
                foreach (var row in code)
                {
                    var key = new BillRow(row[0]);
                    var worksheet = Worksheets[IsPaging ? index / CountPerPage : 0];
                    var currentRow = NumberOfStart + (IsPaging ? index % CountPerPage : index);
                    worksheet.Cells[currentRow, "B"].Value2 = key.PartName;
                    worksheet.Cells[currentRow, "L"].Value2 = row[0].Comment;
                    if (sizes)
                    {
                        worksheet.Cells[currentRow, "C"].Value2 = key.PartCode;
                        worksheet.Cells[currentRow, "D"].Value2 = number;
                        var size = AskBlankSize(row[0]);
                        if (size.Length > 1)
                        {
                            var block = size.Length > 2;
                            worksheet.Cells[currentRow, "E"].Value2 = size[0];
                            worksheet.Cells[currentRow, "F"].Value2 = block ? size[1] : "";
                            worksheet.Cells[currentRow, "G"].Value2 = size[block ? 2 : 1];
                            worksheet.Cells[currentRow, "I"].Formula = string.Format(block ? "=E{0} * F{0} * G{0} * {1} / 1000000" : "=E{0} * E{0} * G{0} * {1} * 3.141592653 / ( 1000000 * 4 )", currentRow, GetDensity(row[0]));
                        }
                        worksheet.Cells[currentRow, "H"].Value2 = row.Sum(obj => obj.Count);
                        worksheet.Cells[currentRow, "J"].Formula = string.Format("=H{0} * I{0}", currentRow);
                        worksheet.Cells[currentRow, "K"].Value2 = key.Material;
                    }
                    else
                    {
                        worksheet.Cells[currentRow, "D"].Value2 = key.PartCode;
                        worksheet.Cells[currentRow, "E"].Value2 = number;
                        worksheet.Cells[currentRow, "F"].Value2 = EliminateTailZero(key.Specification);
                        worksheet.Cells[currentRow, "I"].Value2 = row.Sum(obj => obj.Count);
                        worksheet.Cells[currentRow, "J"].Value2 = key.Material;
                    }
                    index++;
                    number++;
                }
            }
        }

        /// <summary>
        /// The numbers of the blank size: two (diameter, length) for "Ø30*50", three for a block's
        /// "100*200*50".
        /// </summary>
        protected string[] AskBlankSize(PartInfoBase partInfo)
        {
            return Regex.Matches(partInfo.BlankSize ?? "", @"\d+(\.\d+)?").Cast<Match>().Select(obj => EliminateTailZero(obj.Value)).ToArray();
        }

        /// <summary>
        /// The density of the entry's material in the part catalogue, 0 for a material it lacks.
        /// </summary>
        protected double GetDensity(PartInfoBase partInfo)
        {
            var material = MoldPartLibrary.GetCurrentLibrary(false).Materials.Find(partInfo.Material);
            return material == null ? 0 : material.Density;
        }

        /// <summary>
        /// Drops the zeros that end each decimal number: "12.500*30.000" gives "12.5*30".
        /// </summary>
        protected string EliminateTailZero(string text)
        {
            return Regex.Replace(text ?? "", @"(\d)\.(\d*?)0+(?!\d)", obj => obj.Groups[2].Length == 0 ? obj.Groups[1].Value : obj.Groups[1].Value + "." + obj.Groups[2].Value);
        }

        public void Dispose()
        {
            Worksheets.Clear();
        }
    }
}

namespace GarviVioBillOfMaterial
{
    using NXOpen;
    using OBRELIN.BOM.BOM;

    /// <summary>
    /// A shot pin of the standard BOM, ordered by its part's place in the part catalogue, then by
    /// the number its name ends in, then by name.
    /// </summary>
    internal class ExistPartInfo : IComparable<ExistPartInfo>
    {
        private readonly int index;
        private readonly int number;

        internal ExistPartInfo(EjectorPin partInfo, PiecePartCollection pieceParts)
        {
            PartInfo = partInfo;
            index = pieceParts.FindIndex(obj => obj.PartCode == partInfo.PartCode);
            number = int.TryParse(Regex.Match(partInfo.Name ?? "", @"\d+$").Value, out var value) ? value : -1;
        }

        internal EjectorPin PartInfo { get; }

        public int CompareTo(ExistPartInfo other)
        {
            var compare = index != other.index ? index.CompareTo(other.index) : number.CompareTo(other.number);
            return compare != 0 ? compare : string.CompareOrdinal(PartInfo.Name, other.PartInfo.Name);
        }
    }
}
