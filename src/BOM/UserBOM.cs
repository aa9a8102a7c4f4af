/*
 * Writes a bill of materials into a copy of an Excel template through NPOI. UserPartBom is built
 * from part infos and a Config and looks up the template with SessionEx.AskUserPath. Commit asks
 * where to save a copy named after the display part. It fills the header cells from the data part,
 * writes one body row per part in three listed categories, saves the workbook and opens it with
 * the associated program. Each cell text comes from the inherited Resolve, and text starting with
 * "=" becomes a formula. ArrayComparer orders arrays by length alone.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using NXOpen;
using NXOpen.Assemblies;
using NXOpen.UF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using OBRELIN.BOM.Common;

namespace OBRELIN.BOM.BOM
{
    class UserPartBom : BillOfMaterialConfig
    {
        /// <summary>
        /// The template path and the data part are looked up once here, so Commit uses them as they
        /// were at construction.
        /// </summary>
        internal UserPartBom(PartInfoBase[] partInfos, Config config, bool combine = false)
        {
            Combine = combine;
            BomConfig = config;
            ExcelTemplate = SessionEx.AskUserPath("Config", this.BomConfig.OutputExcel);
            PartInfos = partInfos;
            DataPart = UpDataPart.GetDataPart();
        }


        protected Config BomConfig { get; set; }
        protected string ExcelTemplate { get; set; }
        protected PartInfoBase[] PartInfos { get; set; }
        protected UpDataPart DataPart { get; set; }
        protected bool Combine { get; set; }

        internal virtual void Commit()
        {
            // A missing template, a display part with no path, a cancelled save dialog or a failed
            // copy each end Commit without a message.
            if (!IsExistTemplate())
                return;
            Part displayPart = SessionEx.GetSession().Parts.Display;
            if (displayPart?.FullPath != null)
            {
                // Suggests a name in the display part's folder: for "frame.prt" and an .xlsx
                // template this is "frame_BOM.xlsx".
                string path = Path.Combine(Path.GetDirectoryName(displayPart.FullPath),
                    Path.GetFileNameWithoutExtension(displayPart.FullPath) + "_BOM" +
                    Path.GetExtension(ExcelTemplate));
                if ((path = FilePath(path)) == "")
                    return;
                // An existing file at the chosen path is overwritten.
                File.Copy(ExcelTemplate, path, true);
                if (!File.Exists(path))
                    return;
                IWorkbook workbook = null;
                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The copy holds the template's bytes, so the template's extension tells its
                    // format. The test is case-sensitive: ".XLS" or any other extension leaves the
                    // workbook null, and nothing is written.
                    string extension = Path.GetExtension(ExcelTemplate);
                    if (extension == ".xls")
                        workbook = new HSSFWorkbook(fileStream);
                    if (extension == ".xlsx")
                        workbook = new XSSFWorkbook(fileStream);
                }
                if (workbook != null)
                {
                    // Only the first sheet is filled.
                    ISheet sheet = workbook.GetSheetAt(0);
                    if (sheet != null)
                    {
                        OnWriteHeadOfUser(sheet, DataPart);
                        // Only parts in the 外购, 板材 and 型材 categories reach the body rows.
                        OnWriteStandardPartsOfUser(sheet,
                            PartInfos.Where(obj =>
                                obj.Category == PartInfo.Categorys.外购 || obj.Category == PartInfo.Categorys.板材 ||
                                obj.Category == PartInfo.Categorys.型材)
                                .ToArray(), Combine);
                    }
                    // The copied template is truncated, so no trailing bytes of it stay behind a
                    // shorter workbook.
                    using (var outputStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                    {
                        workbook.Write(outputStream);
                    }
                    workbook.Close();
                    // Opens the saved file with the program the shell associates with its
                    // extension.
                    System.Diagnostics.Process.Start(path);
                }
            }
        }

        protected bool IsExistTemplate()
        {
            if (File.Exists(ExcelTemplate))
                return true;
            return false;
        }

        private string FilePath(string filePath)
        {
            using (var saveFileDialog = new SaveFileDialog())
            {
                // Only the template's format is offered: the workbook is a copy of the template.
                saveFileDialog.Filter = Path.GetExtension(ExcelTemplate) == ".xls" ? "Excel 2003 File|*.xls" : "Excel 2007 File|*.xlsx";
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(filePath);
                // The suggested file name holds the full path, and the dialog returns the path the
                // user confirms.
                saveFileDialog.FileName = filePath;
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    return saveFileDialog.FileName;
                }
                return "";
            }
        }

        /// <summary>
        /// Converts a one- or two-letter upper-case column name to a 0-based index: "C" gives 2,
        /// and "AB" gives (0+1)*26+1 = 27. Longer names give 0.
        /// </summary>
        private int GetColumnIndex(string s)
        {
            char[] chars = s.ToCharArray();
            switch (chars.Length)
            {
                case 1:
                    return chars[0] - 'A';
                case 2:
                    return (chars[0] - 'A' + 1) * 26 + (int)chars[1] - 65;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A header item is written only when its Region is a full cell reference such as "B3". The
        /// ID counter restarts at 0 for each item.
        /// </summary>
        protected virtual void OnWriteHeadOfUser(ISheet worksheet, UpDataPart rootPart)
        {
            var regex = new Regex(@"^(?<s1>[A-Za-z]+)(?<s2>[0-9]+)$");
            foreach (Item item in this.BomConfig.HeadItems)
            {
                if (regex.IsMatch(item.Region))
                {
                    int id = 0;
                    SetCellValue(worksheet, item.Region,
                        Resolve(item.Value, rootPart, ref id, item.ReplaceFormat));
                }
            }
        }

        /// <summary>
        /// Sheet rows are numbered from Body.Start, and block stays 0, so the n-th written part
        /// (index n) goes to row Start + n. With Start 5, the third part lands on row 7, and a
        /// Region of "C" becomes "C7". A single ID counter starting at 1 runs across all items and
        /// parts.
        /// </summary>
        protected virtual void OnWriteStandardPartsOfUser(ISheet worksheet, PartInfoBase[] pieceParts, bool combine)
        {
            var start = this.BomConfig.Body.Start;
            var countPerRow = this.BomConfig.Body.CountPerRow;
            int index = 0;
            int block = 0;
            int id = 1;
            var list = new List<PartInfoBase>();
            foreach (NXOpen.PartInfoBase part in pieceParts)
            {
                // A part that was already merged into an earlier row gets no row of its own.
                if (list.Contains(part))
                    continue;
                // Count is saved so that the combined total is only used while writing. The
                // finally block restores it even if writing throws.
                int partInfoCount = part.Count;
                try
                {
                    // Only parts that come after this one in the array are compared. Parts whose
                    // category, name, specification (or blank size for 板材), material, process,
                    // comment and purchase all match are merged in. Three such parts with counts
                    // 2, 3 and 4 produce one row with count 9, after which the first part's count
                    // returns to 2.
                    if (combine)
                    {
                        bool passed = false;
                        foreach (PartInfoBase partB in pieceParts)
                        {
                            if (passed)
                            {
                                string partSpec = part.Category == PartInfo.Categorys.板材 ? part.BlankSize : part.Specification;
                                string otherSpec = partB.Category == PartInfo.Categorys.板材 ? partB.BlankSize : partB.Specification;

                                string partKey =
                                    $"{part.CategoryAsString}&{part.PartName}&{partSpec}&{part.Material}&{part.Process}&{part.Comment}&{part.Purchase}";
                                string otherKey =
                                    $"{partB.CategoryAsString}&{partB.PartName}&{otherSpec}&{partB.Material}&{partB.Process}&{partB.Comment}&{partB.Purchase}";
                                if (partKey == otherKey)
                                {

                                    list.Add(partB);
                                    part.Count += partB.Count;
                                }
                            }
                            if (partB == part)
                                passed = true;
                        }
                    }
                    int row = ((index + start) + (block * countPerRow));
                    var regionRegex = new Regex(@"^(?<s1>[A-Za-z]+)(?<s2>[0-9]+)?$");
                    foreach (Item item in this.BomConfig.Body.BodyItems)
                    {
                        if (regionRegex.IsMatch(item.Region))
                        {
                            SetCellValue(worksheet, string.Format("{0}{1}", item.Region, row),
                                Resolve(item.Value, part, ref id, item.ReplaceFormat));
                        }
                    }
                    index++;
                }
                catch (Exception ex)
                {
                    // The error is written to the console and rethrown, so the export stops after
                    // the count has been restored.
                    Console.WriteLine(ex);
                    throw;
                }
                finally
                {
                    part.Count = partInfoCount;
                }
                // Copying starts once index exceeds countPerRow minus start: with 20 per row and
                // start 5, this is from the 16th part on.
                if (index > (countPerRow - start) &&
                    string.Equals(this.BomConfig.Body.Overflow, "Copy", StringComparison.CurrentCultureIgnoreCase))
                {
                    // NPOI rows are 0-based: the next sheet row to fill (index + start) is copied
                    // down one, so a formatted row stays ahead of the rows still to come.
                    worksheet.GetRow(index + start - 1).CopyRowTo(index + start);
                }
            }
        }

        /// <summary>
        /// CellReference turns "B3" into 0-based row 2 and column 1. A missing row or cell is
        /// created first. "=SUM(A1:A3)" is stored as the formula SUM(A1:A3), and any other text is
        /// stored as a string.
        /// </summary>
        private void SetCellValue(ISheet sheet, string referenc, string value)
        {
            var cellReference = new CellReference(referenc);
            var row = sheet.GetRow(cellReference.Row) ?? sheet.CreateRow(cellReference.Row);
            var cell = row.GetCell(cellReference.Col) ?? row.CreateCell(cellReference.Col);
            if (value.StartsWith("="))
            {
                cell.CellFormula = value.Substring(1);
                return;
            }
            cell.SetCellValue(value);
        }
    }

    /// <summary>
    /// 自定义比较器
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class ArrayComparer<T> : IComparer<T[]>
    {
        /// <summary>
        /// A null array counts as empty, and the contents are never compared. {1,2} against {9}
        /// gives 1, and any two arrays of the same length give 0.
        /// </summary>
        public int Compare(T[] x, T[] y)
        {
            if (x == null)
            {
                x = new T[0];
            }

            if (y == null)
            {
                y = new T[0];
            }

            int difference = x.Length - y.Length;
            if (difference > 0)
            {
                return 1;
            }
            if (difference < 0)
            {
                return -1;
            }
            return 0;
        }
    }
}
