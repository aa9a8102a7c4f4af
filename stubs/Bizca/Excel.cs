// Replacement of the Bizca library's MSOffice.Excel, the wrapper of Excel automation: Excel is not here, so a
// workbook is opened, filled and saved with NPOI; showing Excel prints the workbooks it would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace MSOffice.Excel
{
    public class Application : IDisposable
    {
        /// <summary>Starts a new Excel.</summary>
        public static Application ConnectToNew() => new Application();

        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>Showing Excel shows its workbooks: the stand-in prints them.</summary>
        public bool Visible
        {
            set
            {
                if (value)
                    foreach (var workbook in Workbooks.Opened) Console.WriteLine($"Excel shows {workbook.FullName}");
            }
        }

        /// <summary>Lets go of Excel without quitting it: the user keeps the workbooks open.</summary>
        public void Dispose() { }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Opened = new List<Workbook>();

        public Workbook Open(string fileName)
        {
            var workbook = new Workbook(Path.GetFullPath(fileName));
            Opened.Add(workbook);
            return workbook;
        }
    }

    public class Workbook : IDisposable
    {
        internal readonly IWorkbook Book;

        internal Workbook(string fullName)
        {
            FullName = fullName;
            using (var stream = File.OpenRead(fullName)) Book = WorkbookFactory.Create(stream);
        }

        public string FullName { get; }

        /// <summary>The sheets, numbered from 1 as in Excel.</summary>
        public Worksheets Worksheets => new Worksheets(this);

        public void Save()
        {
            using (var stream = new MemoryStream())
            {
                Book.Write(stream, true);
                File.WriteAllBytes(FullName, stream.ToArray());
            }
        }

        /// <summary>Lets go of the workbook; it stays open in Excel.</summary>
        public void Dispose() { }
    }

    public class Worksheets
    {
        private readonly Workbook workbook;

        internal Worksheets(Workbook workbook) { this.workbook = workbook; }

        public Worksheet this[int index] => new Worksheet(workbook, workbook.Book.GetSheetAt(index - 1));
    }

    public class Worksheet
    {
        private readonly Workbook workbook;
        internal readonly ISheet Sheet;

        internal Worksheet(Workbook workbook, ISheet sheet)
        {
            this.workbook = workbook;
            Sheet = sheet;
        }

        /// <summary>The sheet's place, from 1.</summary>
        public int Index => workbook.Book.GetSheetIndex(Sheet) + 1;

        public Range Cells => new Range(Sheet, -1, -1);

        /// <summary>Puts a copy of the sheet after the given one, named as Excel names it ("Name (2)").</summary>
        public void Copy(Worksheet After)
        {
            var copy = workbook.Book.CloneSheet(Index - 1);
            workbook.Book.SetSheetOrder(copy.SheetName, After.Index);
        }

        public void Delete() => workbook.Book.RemoveSheetAt(Index - 1);
    }

    /// <summary>The cells of a sheet, or one cell of it.</summary>
    public class Range
    {
        private readonly ISheet sheet;
        private readonly int row;
        private readonly int column;

        internal Range(ISheet sheet, int row, int column)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
        }

        /// <summary>The cell at an Excel row (from 1) and column letters.</summary>
        public Range this[int row, string column] => new Range(sheet, row - 1, CellReference.ConvertColStringToIndex(column));

        private ICell Cell => (sheet.GetRow(row) ?? sheet.CreateRow(row)).GetCell(column) ?? sheet.GetRow(row).CreateCell(column);

        /// <summary>As Excel takes a value: a number, or text that reads as one, is a number; "" or null empties the cell.</summary>
        public object Value2
        {
            set
            {
                var text = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(text)) Cell.SetBlank();
                else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) Cell.SetCellValue(number);
                else Cell.SetCellValue(text);
            }
        }

        public string Formula
        {
            set => Cell.SetCellFormula(value.TrimStart('='));
        }
    }
}
