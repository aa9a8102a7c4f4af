/*
 * Lays out merged bill-of-materials sheets in an Excel workbook. Part infos are grouped by BillRow
 * value so identical parts share one printed row, QueryCountOfPages sizes the output from those
 * rows, OnPrintHead fills the header cells per category, and the OnPrintBody methods write rows
 * starting at NumberOfStart. Each body method keeps a row index and a page index and moves to the
 * next entry of Worksheets after CountPerPage rows, so Worksheets must hold every page the count
 * implies. Shot pins (ShotPin and ShotPin90) are printed one per row rather than merged, and the
 * category 2 page count counts them the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVioBillOfMaterial;
using MSOffice.Excel;
using NXOpen;

namespace OBRELIN.BOM.BOM
{
    internal class BomTableMergeRow : BomTable
    {
        /// <summary>
        /// The groups are built once, after the base constructor has run, so a later change to
        /// PartInfoList is not reflected in BillRows.
        /// </summary>
        internal BomTableMergeRow(List<PartInfoBase> partInfoList, Workbook workbook, int category, int numberOfStart, int countPerPage) : base(partInfoList, workbook, category, numberOfStart, countPerPage)
        {
            BillRows =
                PartInfoList.GroupBy(obj => new BillRow(obj))
                    .ToList();
        }

        /// <summary>
        /// Each grouping's key is the shared BillRow, and its elements are the part infos that
        /// produced it, in PartInfoList order.
        /// </summary>
        internal List<IGrouping<BillRow, PartInfoBase>> BillRows { get; set; }
        /// <summary>
        /// Divides the row count by the page size and rounds up. Category 2 adds each shot pin
        /// singly to the number of distinct BillRows among the other parts: 12 rows plus 5 shot
        /// pins at 10 per page gives ceil(1.7) = 2. Category 5 counts every LinkObjects entry,
        /// because OnPrintBody_Merge prints each one. The other categories count BillRows. Without
        /// paging the result is 1.
        /// </summary>
        protected override int QueryCountOfPages()
        {
            if (IsPaging)
            {
                if (Category == 2)
                {

                    var shotPins = PartInfoList.Where(
                        obj => obj is EjectorPin && ((obj as EjectorPin).Type == EjectorPin.Types.ShotPin || (obj as EjectorPin).Type == EjectorPin.Types.ShotPin90)).ToArray();
                    var otherParts = PartInfoList.Except(shotPins).ToList();
                    return (int)Math.Ceiling(((double)otherParts.GroupBy(obj => new BillRow(obj)).ToList().Count + shotPins.Count())/
                        CountPerPage);
                }
                return (int) Math.Ceiling((Category != 5 ? BillRows.Count : PartInfoList.SelectMany(obj => obj.LinkObjects).Count()) / (double)CountPerPage);
            }
            return 1;
        }

        /// <summary>
        /// Categories 1 and 5 put product name and number in column F and the taker in row 36,
        /// while categories 2 to 4 use column G and row 37. The taker is written only when paging,
        /// and any other category writes nothing.
        /// </summary>
        protected override void OnPrintHead(Worksheet worksheet, PartInfoBase partInfo)
        {
            if (Category == 1)
            {
                // This branch writes through the Worksheet property, not the worksheet argument
                // that the other branches use.
                Worksheet.Cells[3, "C"].Value2 = partInfo.MoldSheet;
                Worksheet.Cells[4, "C"].Value2 = partInfo.MangeNumber;
                Worksheet.Cells[5, "C"].Value2 = partInfo.ModelName;

                Worksheet.Cells[3, "H"].Value2 = partInfo.Customer;
                Worksheet.Cells[4, "F"].Value2 = partInfo.ProductName;
                Worksheet.Cells[5, "F"].Value2 = partInfo.ProductNumber;
                Worksheet.Cells[4, "L"].Value2 = partInfo.OrderDate;
                Worksheet.Cells[5, "L"].Value2 = partInfo.RequireDate;
                if (IsPaging)
                {
                    Worksheet.Cells[36, "J"].Value2 = partInfo.Taker;
                }
                return;
            }

            if (Category == 2)
            {
                worksheet.Cells[3, "C"].Value2 = partInfo.MoldSheet;
                worksheet.Cells[4, "C"].Value2 = partInfo.MangeNumber;
                worksheet.Cells[5, "C"].Value2 = partInfo.ModelName;
                worksheet.Cells[3, "H"].Value2 = partInfo.Customer;
                worksheet.Cells[4, "G"].Value2 = partInfo.ProductName;
                worksheet.Cells[5, "G"].Value2 = partInfo.ProductNumber;
                worksheet.Cells[4, "L"].Value2 = partInfo.OrderDate;
                worksheet.Cells[5, "L"].Value2 = partInfo.RequireDate;
                if (IsPaging)
                {
                    worksheet.Cells[37, "J"].Value2 = partInfo.Taker;
                }
                return;
            }

            if (Category == 3)
            {
                worksheet.Cells[3, "C"].Value2 = partInfo.MoldSheet;
                worksheet.Cells[4, "C"].Value2 = partInfo.MangeNumber;
                worksheet.Cells[5, "C"].Value2 = partInfo.ModelName;
                worksheet.Cells[3, "H"].Value2 = partInfo.Customer;
                worksheet.Cells[4, "G"].Value2 = partInfo.ProductName;
                worksheet.Cells[5, "G"].Value2 = partInfo.ProductNumber;
                worksheet.Cells[4, "L"].Value2 = partInfo.OrderDate;
                worksheet.Cells[5, "L"].Value2 = partInfo.RequireDate;
                if (IsPaging)
                {
                    worksheet.Cells[37, "J"].Value2 = partInfo.Taker;
                }
                return;
            }

            if (Category == 4)
            {
                worksheet.Cells[3, "C"].Value2 = partInfo.MoldSheet;
                worksheet.Cells[4, "C"].Value2 = partInfo.MangeNumber;
                worksheet.Cells[5, "C"].Value2 = partInfo.ModelName;
                worksheet.Cells[3, "H"].Value2 = partInfo.Customer;
                worksheet.Cells[4, "G"].Value2 = partInfo.ProductName;
                worksheet.Cells[5, "G"].Value2 = partInfo.ProductNumber;
                worksheet.Cells[4, "L"].Value2 = partInfo.OrderDate;
                worksheet.Cells[5, "L"].Value2 = partInfo.RequireDate;
                if (IsPaging)
                {
                    worksheet.Cells[37, "J"].Value2 = partInfo.Taker;
                }
                return;
            }

            if (Category == 5)
            {
                worksheet.Cells[3, "C"].Value2 = partInfo.MoldSheet;
                worksheet.Cells[4, "C"].Value2 = partInfo.MangeNumber;
                worksheet.Cells[5, "C"].Value2 = partInfo.ModelName;

                worksheet.Cells[3, "H"].Value2 = partInfo.Customer;
                worksheet.Cells[4, "F"].Value2 = partInfo.ProductName;
                worksheet.Cells[5, "F"].Value2 = partInfo.ProductNumber;
                worksheet.Cells[4, "L"].Value2 = partInfo.OrderDate;
                worksheet.Cells[5, "L"].Value2 = partInfo.RequireDate;
                if (IsPaging)
                {
                    worksheet.Cells[36, "J"].Value2 = partInfo.Taker;
                }
            }

        }

        /// <summary>
        /// Writes one row per BillRow, grouped by part code so rows sharing a code are consecutive,
        /// with column D numbering them from 1 within that code.
        /// </summary>
        protected override void OnPrintBody_SteelParts()
        {
            var pageIndex = 0;
            var rowIndex = 0;
            foreach (var group in BillRows.GroupBy(obj => obj.Key.PartCode))
            {
                var baseID = 1;
                foreach (var partInfoBases in group)
                {
                    var partInfos = partInfoBases.ToArray();
                    if (!partInfos.Any())
                    {
                        continue;
                    }
                    var firstObj = partInfos[0];
                    var worksheet = Worksheets[pageIndex];
                    // NumberOfStart offsets the row within the sheet: a start of 8 with rowIndex 3
                    // writes row 11.
                    var currentRow = rowIndex + NumberOfStart;
                    worksheet.Cells[currentRow, "B"].Value2 = partInfoBases.Key.PartName;
                    worksheet.Cells[currentRow, "C"].Value2 = partInfoBases.Key.PartCode;
                    worksheet.Cells[currentRow, "D"].Value2 = string.Format("{0}", baseID);
                    var sizes = AskBlankSize(firstObj);
                    if (sizes.Length == 2)
                    {
                        worksheet.Cells[currentRow, "E"].Value2 = sizes[0];
                        worksheet.Cells[currentRow, "F"].Value2 = "";
                        worksheet.Cells[currentRow, "G"].Value2 = sizes[1];
                        worksheet.Cells[currentRow, "I"].Formula = string.Format("=E{0} * E{1} * G{2} * {3} * 3.141592653 / ( 1000000 * 4 )", currentRow, currentRow, currentRow, GetDensity(firstObj));
                    }
                    else if (sizes.Length > 2)
                    {
                        worksheet.Cells[currentRow, "E"].Value2 = sizes[0];
                        worksheet.Cells[currentRow, "F"].Value2 = sizes[1];
                        worksheet.Cells[currentRow, "G"].Value2 = sizes[2];
                        worksheet.Cells[currentRow, "I"].Formula = string.Format("=E{0} * F{1} * G{2} * {3} / 1000000", currentRow, currentRow, currentRow, GetDensity(firstObj));
                    }
                    // Count is part of the BillRow key, so this equals one part's count times the
                    // group size: three parts with Count 2 give 6.
                    worksheet.Cells[currentRow, "H"].Value2 = partInfos.Sum(obj => obj.Count);
                    worksheet.Cells[currentRow, "J"].Formula = string.Format("=H{0} * I{1}", currentRow, currentRow);
                    worksheet.Cells[currentRow, "K"].Value2 = partInfoBases.Key.Material;
                    worksheet.Cells[currentRow, "L"].Value2 = firstObj.Comment;
                    rowIndex++;
                    baseID++;
                    // When a row wraps to the next sheet, baseID is not restarted, so a code's
                    // numbering can continue across the page break.
                    if (rowIndex >= CountPerPage)
                    {
                        pageIndex++;
                        rowIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Prints shot pins first, then every other BillRow, continuing at the same page and row
        /// position so the second list follows the first without a gap.
        /// </summary>
        protected override void OnPrintBody_StandardParts()
        {
            var pageIndex = 0;
            var index = 0;
            // Collects parts whose Type, taken as 0 for parts that are not EjectorPin, is ShotPin
            // or ShotPin90.
            var ejectorObjectList = new List<EjectorPin>();
            foreach (var obj in PartInfoList)
            {
                var type = obj is EjectorPin ? (obj as EjectorPin).Type : 0;
                if (type == EjectorPin.Types.ShotPin || type == EjectorPin.Types.ShotPin90)
                {
                    ejectorObjectList.Add((EjectorPin)obj);
                }
            }
            var existPartInfos = new List<ExistPartInfo>();
            // Each shot pin is wrapped together with the current library's piece parts, and the
            // list is put into the order defined by ExistPartInfo's comparison before printing.
            var pieceParts = MoldPartLibrary.GetCurrentLibrary(false).PieceParts;
            foreach (var ejectorObj in ejectorObjectList)
            {
                existPartInfos.Add(new ExistPartInfo(ejectorObj, pieceParts));
            }
            existPartInfos.Sort();
            // Column E shows number / 2 with integer division, starting at 2, so successive shot
            // pins read 1, 1, 2, 2, 3 and so on.
            var number = 2;
            foreach (var existPartInfo in existPartInfos)
            {
                var baseID = 1;
                var worksheet = Worksheets[pageIndex];
                var currentRow = index + NumberOfStart;
                worksheet.Cells[currentRow, "B"].Value2 = existPartInfo.PartInfo.PartName;
                worksheet.Cells[currentRow, "D"].Value2 = existPartInfo.PartInfo.PartCode;
                worksheet.Cells[currentRow, "E"].Value2 = string.Format("{0:D}", number / 2);
                worksheet.Cells[currentRow, "F"].Value2 = EliminateTailZero(existPartInfo.PartInfo.Specification);
                // baseID is reset for each shot pin, so this column is always 1 in these rows.
                worksheet.Cells[currentRow, "I"].Value2 = string.Format("{0}", baseID);
                worksheet.Cells[currentRow, "J"].Value2 = existPartInfo.PartInfo.Material;
                worksheet.Cells[currentRow, "L"].Value2 = existPartInfo.PartInfo.Comment;
                index++;
                number++;
                if (index < CountPerPage)
                {
                    continue;
                }
                pageIndex++;
                index = 0;
            }
            // BillRow keys carry the ejector Type, so the shot pins already printed above are
            // excluded here by the same two types.
            var otherRows =
                BillRows.Where(obj => obj.Key.Type != EjectorPin.Types.ShotPin && !(obj.Key.Type == EjectorPin.Types.ShotPin90))
                        .ToArray();
            foreach (var group in otherRows.GroupBy(obj => obj.Key.PartCode))
            {
                var baseID = 1;
                foreach (var datas in group)
                {
                    var partInfos = datas.ToArray();
                    if (!partInfos.Any())
                    {
                        continue;
                    }
                    var firstObj = partInfos[0];
                    var worksheet = Worksheets[pageIndex];
                    var currentRow = index + NumberOfStart;
                    worksheet.Cells[currentRow, "B"].Value2 = datas.Key.PartName;
                    worksheet.Cells[currentRow, "D"].Value2 = datas.Key.PartCode;
                    worksheet.Cells[currentRow, "E"].Value2 = string.Format("{0}", baseID);
                    worksheet.Cells[currentRow, "F"].Value2 = EliminateTailZero(datas.Key.Specification);
                    // This layout puts the summed count in column I, where the steel layout uses
                    // H.
                    worksheet.Cells[currentRow, "I"].Value2 = partInfos.Sum(obj => obj.Count);
                    worksheet.Cells[currentRow, "J"].Value2 = datas.Key.Material;
                    worksheet.Cells[currentRow, "L"].Value2 = firstObj.Comment;
                    index++;
                    baseID++;
                    if (index >= CountPerPage)
                    {
                        pageIndex++;
                        index = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Screws use the standard-parts layout unchanged.
        /// </summary>
        protected override void OnPrintBody_Screws()
        {
            OnPrintBody_StandardParts();
        }

        /// <summary>
        /// Prints one row for every entry of each part info's LinkObjects, without merging, so the
        /// row total matches the category 5 page count.
        /// </summary>
        protected override void OnPrintBody_Merge()
        {
            var pageIndex = 0;
            var index = 0;
            foreach (var billModel in PartInfoList)
            {
                foreach (var obj in billModel.LinkObjects)
                {
                    var worksheet = Worksheets[pageIndex];
                    var currentRow = index + NumberOfStart;
                    worksheet.Cells[currentRow, "B"].Value2 = obj.PartName;
                    worksheet.Cells[currentRow, "C"].Value2 = obj.PartCode;
                    // The part code is cut out of the object's name to leave the remainder: name
                    // AB12-3 with code AB12 gives -3, and a code that is absent from the name
                    // leaves the name whole. A null or empty PartCode makes Replace throw.
                    worksheet.Cells[currentRow, "D"].Value2 = obj.Name.Replace(obj.PartCode, "");
                    var sizes = AskBlankSize(obj);
                    // Sizes and weight formulas follow the same two-size and three-size rules as
                    // the steel-part rows.
                    if (sizes.Length == 2)
                    {
                        worksheet.Cells[currentRow, "E"].Value2 = sizes[0];
                        worksheet.Cells[currentRow, "F"].Value2 = "";
                        worksheet.Cells[currentRow, "G"].Value2 = sizes[1];
                        worksheet.Cells[currentRow, "I"].Formula = string.Format("=E{0} * E{1} * G{2} * {3} * 3.141592653 / ( 1000000 * 4 )", currentRow, currentRow, currentRow, GetDensity(obj));
                    }
                    else if (sizes.Length > 2)
                    {
                        worksheet.Cells[currentRow, "E"].Value2 = sizes[0];
                        worksheet.Cells[currentRow, "F"].Value2 = sizes[1];
                        worksheet.Cells[currentRow, "G"].Value2 = sizes[2];
                        worksheet.Cells[currentRow, "I"].Formula = string.Format("=E{0} * F{1} * G{2} * {3} / 1000000", currentRow, currentRow, currentRow, GetDensity(obj));
                    }
                    worksheet.Cells[currentRow, "H"].Value2 = obj.Count;
                    worksheet.Cells[currentRow, "J"].Formula = string.Format("=H{0} * I{1}", currentRow, currentRow);
                    // Column K takes the owning part info's Name, where the steel layout puts the
                    // material.
                    worksheet.Cells[currentRow, "K"].Value2 = billModel.Name;
                    worksheet.Cells[currentRow, "L"].Value2 = obj.Comment;
                    index++;
                    if (index >= CountPerPage)
                    {
                        pageIndex++;
                        index = 0;
                    }
                }
            }
        }

    }
}
