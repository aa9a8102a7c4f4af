using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using OBRELIN.BOM.BOM;
using Xunit;

namespace GarviVio.Tests
{
    public class MoldPartLibraryTests
    {
        [Fact]
        public void ShippedCatalogueLoadsAndAnswersLookUps()
        {
            using (new UserFolder())
            {
                var library = MoldPartLibrary.GetCurrentLibrary(true);
                // A code is found ignoring case; a given category is preferred, else the first part of that code.
                Assert.Equal("钢板", library.FindPiecePart("pl").LocalName);
                Assert.Equal("模板", library.FindPiecePart("PL", "钢件").LocalName);
                Assert.Equal("钢板", library.FindPiecePart("PL", "外购").LocalName);
                Assert.Null(library.FindPiecePart("P"));
                Assert.Equal(7.8, library.Materials.Find("skd61").Density);
                Assert.Null(library.Materials.Find("SKD"));
                // Size ranges include both bounds; where two touch, the first row wins; a missing bound is open.
                Assert.Equal(2, library.Margins.Find("铣床", 100).Gap);
                Assert.Equal(3, library.Margins.Find("铣床", 100.5).Gap);
                Assert.Equal(5, library.Margins.Find("铣床", 5000).Gap);
                Assert.Null(library.Margins.Find("磨床", 50));
                // Inch conversion by type (exact) and metric size (within 0.001).
                Assert.Equal("1/2\"", library.InchConversion.Find("", 12.7004).Inch);
                Assert.Equal("1/2-13UNC", library.InchConversion.Find("M", 12).Inch);
                Assert.False(library.InchConversion.Contains("m", 12));
                // Rows equal within 0.001 hash alike, so a set finds them.
                var half = library.InchConversion.Find("", 12.7);
                Assert.Contains(new InchConversion { ID = half.ID, Type = "", Metric = 12.7006 }, new HashSet<InchConversion>(library.InchConversion));
            }
        }

        [Fact]
        public void WithoutMplTheCatalogueIsReadFromXlsThenXlsxAndKeptAsMpl()
        {
            using (var folder = new UserFolder())
            {
                string mpl = Path.Combine(folder.Root, "Config", "PartCodeSheet.mpl");
                string xls = Path.ChangeExtension(mpl, ".xls");
                File.Delete(mpl);
                WriteCatalogue(new HSSFWorkbook(), xls, "SC");
                WriteCatalogue(new XSSFWorkbook(), Path.ChangeExtension(mpl, ".xlsx"), "EP");

                var library = MoldPartLibrary.GetCurrentLibrary(true);
                var part = library.PieceParts.Single();
                Assert.Equal(new[] { "1", "SC", "3", "M6*20" }, new[] { part.ID, part.PartCode, $"{part.GetBlankType}", part.Specification });
                Assert.Equal(new[] { 7.85, 0.5 }, new[] { library.Materials.Single().Density, library.Materials.Single().GapCompensation });
                Assert.Equal(2, library.Margins.Find("铣床", 10).Gap);

                File.Delete(xls);
                Assert.Equal("SC", MoldPartLibrary.GetCurrentLibrary(true).PieceParts.Single().PartCode);
                File.Delete(mpl);
                Assert.Equal("EP", MoldPartLibrary.GetCurrentLibrary(true).PieceParts.Single().PartCode);
            }
        }

        /// <summary>A catalogue workbook; headers are property names or their XML attribute names.</summary>
        private static void WriteCatalogue(IWorkbook workbook, string path, string code)
        {
            Sheet(workbook, "PieceParts", new object[] { "ID", "PartCode", "BlankType", "Specification" }, new object[] { 1, code, 3, "M6*20" });
            Sheet(workbook, "Materials", new object[] { "LocalName", "Density", "GapCompensation" }, new object[] { "SCM435", 7.85, 0.5 });
            Sheet(workbook, "Margin", new object[] { "Process", "Min", "MaxLength", "Gap" }, new object[] { "铣床", 0, 100, 2 });
            using (var stream = File.Create(path)) workbook.Write(stream);
        }

        private static void Sheet(IWorkbook workbook, string name, params object[][] rows)
        {
            var sheet = workbook.CreateSheet(name);
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < rows[i].Length; j++)
                {
                    var cell = sheet.GetRow(i)?.CreateCell(j) ?? sheet.CreateRow(i).CreateCell(j);
                    if (rows[i][j] is string text) cell.SetCellValue(text); else cell.SetCellValue(System.Convert.ToDouble(rows[i][j]));
                }
        }
    }
}
