/*
 * Writes a bill of materials into a copy of an Excel template. The constructor fixes the list of
 * parts, using the given list or else the work part's part infos that are not out of date.
 * CreateBom asks for a target file through AskExcelFileName, which copies the template there, and
 * opens the copy in a new Excel instance. It then builds one or more BomTable objects, writes
 * every head and then every body, deletes the sheets of tables left without parts, and saves.
 * IsPaging and IsMerge must be set before CreateBom, since they choose the table layout.
 */
using NXOpen;
using Bizca;
using MSOffice.Excel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace OBRELIN.BOM.BOM
{
    class PrintBomFactory
    {
        internal PrintBomFactory(Part workPart, PartInfoBase[] partInfos)
        {
            this.WorkPart = workPart;
            // A null or empty array falls back to every part info of the work part except those
            // that are out of date.
            if (partInfos == null || partInfos.Length == 0)
            {
                this.PartInfoList = this.WorkPart.GetModlPartInfos().Where(obj => !obj.IsOutOfDate).ToList();
            }
            else
            {
                this.PartInfoList = partInfos.ToList();
            }
        }

        internal Part WorkPart { get; private set; }
        internal List<PartInfoBase> PartInfoList { get; set; }
        internal bool IsPaging { get; set; }
        internal bool IsMerge { get; set; }

        /// <summary>
        /// Looks for the template under Config in the user path and returns an empty string if it
        /// is missing or the save dialog is cancelled. The target takes the template's extension
        /// and the work part's name, e.g. part file mold.prt with an .xlsx template suggests
        /// mold.xlsx next to the part. The chosen file is overwritten by the template copy and its
        /// path returned.
        /// </summary>
        internal string AskExcelFileName(string templateFileName = "SLD-BOM.xlsx")
        {
            string templateFile = SessionEx.AskUserPath(new string[] { "Config", templateFileName });
            if (!File.Exists(templateFile))
            {
                return "";
            }
            var extension = Path.GetExtension(templateFile);
            string filePath = this.WorkPart.FullPath;
            using (var saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.AddExtension = true;
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(filePath);
                saveFileDialog.FileName = string.Format("{0}{1}", Path.GetFileNameWithoutExtension(filePath), extension);
                saveFileDialog.Filter = string.Format("Excel File(*{0})|*{0}", extension);


                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return "";
                }
                else
                {
                    string outExcel = saveFileDialog.FileName;
                    File.Copy(templateFile, outExcel, true);
                    return outExcel;
                }


            }
        }

        internal void CreateBom()
        {
            // With no parts to list, no file dialog is shown.
            if (this.PartInfoList.Count == 0)
            {
                return;
            }
            string filePath = AskExcelFileName();
            // File.Exists is false for the empty string, so a missing template or a cancelled
            // dialog both end here.
            if (!File.Exists(filePath))
            {
                return;
            }
            using (var excel = MSOffice.Excel.Application.ConnectToNew())
            {
                try
                {
                    // Alerts are off while writing; the finally block turns them back on and makes
                    // Excel visible, whether or not writing succeeded.
                    excel.DisplayAlerts = false;
                    using (var workbook = excel.Workbooks.Open(filePath))
                    {
                        BomTable[] tables = null;

                        // Paging gives each table its own sheet index, 1 to 5 when merging and 1
                        // to 4 otherwise. The first table is always a plain BomTable, and in merge
                        // mode the others are BomTableMergeRow. Without paging, a single table
                        // uses sheet index 0 and receives the merge flag instead.
                        if (IsPaging)
                        {
                            if (IsMerge)
                            {
                                tables = new BomTable[5]
                                {
                                    new BomTable(this.PartInfoList, workbook,1,8,26),
                                    new BomTableMergeRow(this.PartInfoList, workbook,2,8,28),
                                    new BomTableMergeRow(this.PartInfoList, workbook,3,8,28),
                                    new BomTableMergeRow(this.PartInfoList, workbook,4,8,28),
                                    new BomTableMergeRow(this.PartInfoList, workbook,5,8,26)
                                };
                            }
                            else
                            {
                                tables = new BomTable[4]
                                {
                                    new BomTable(this.PartInfoList, workbook,1,8,26),
                                    new BomTable(this.PartInfoList, workbook,2,8,28),
                                    new BomTable(this.PartInfoList, workbook,3,8,28),
                                    new BomTable(this.PartInfoList, workbook,4,8,28)
                                };
                            }

                        }
                        else
                        {
                            tables = new BomTable[1] { new BomTable(this.PartInfoList, workbook,0,6,55) { IsMerge = IsMerge } };
                        }
                        // The heads of all tables are written before any body.
                        foreach (var table in tables)
                        {
                            table.PrintHead();
                        }
                        foreach (var table in tables)
                        {
                            table.PrintBody();
                        }
                        // A table that ends with no parts has its sheet deleted. A failed delete
                        // is written to the listing window, and every table is disposed either
                        // way.
                        foreach (var table in tables)
                        {
                            try
                            {
                                if (table.PartInfoList.Count == 0)
                                {
                                    table.Worksheet.Delete();
                                }
                            }
                            catch (Exception ex)
                            {
                                ListingWindowEx.WriteToListingWindow(ex);
                            }
                            finally
                            {
                                table.Dispose();
                            }
                        }

                        workbook.Save();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    excel.Visible = true;
                    excel.DisplayAlerts = true;
                }
            }
            GC.Collect();
        }
    }
}
