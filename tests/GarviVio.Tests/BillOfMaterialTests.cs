using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NXOpen;
using NXOpen.UserDefinedObjects;
using OBRELIN.BOM;
using Xunit;

namespace GarviVio.Tests
{
    public class BillOfMaterialTests
    {
        private static T Entry<T>(Part part, string name, string category, string code, string partName, string specification, int count, string blankSize = "", string material = "P20") where T : PartInfo
        {
            var entry = UserObjectManager.CreateUserObject<T>(part);
            entry.Name = name;
            entry.CategoryAsString = category;
            entry.PartCode = code;
            entry.PartName = partName;
            entry.Specification = specification;
            entry.BlankSize = blankSize;
            entry.Material = material;
            entry.Count = count;
            return entry;
        }

        private static EjectorPin Pin(Part part, string name, EjectorPin.Types type, string specification)
        {
            var pin = Entry<EjectorPin>(part, name, "标准件", name.Substring(0, 2), type == EjectorPin.Types.ShotPin ? "射销" : "顶针", specification, 1, "", "SKD61");
            pin.Type = type;
            return pin;
        }

        /// <summary>Runs the form with the user's actions; returns the name the save dialog proposed, which is accepted.</summary>
        private static string Run(string actions) =>
            UserFolder.Save(() => UserFolder.Answer(actions, () => UIEx.ShowForm<OBRELIN.BOM.GarviVioBillOfMaterial>()));

        private static string Row(ISheet sheet, int row) =>
            string.Join("|", Enumerable.Range(1, 11).Select(c => sheet.GetRow(row - 1)?.GetCell(c)).Select(c => c == null ? "" : c.CellType == CellType.Formula ? "=" + c.CellFormula : c.ToString()));

        [Fact]
        public void PagedMergedBomHasASheetPerCategoryWithPagesAndNoEmptySheet()
        {
            using (var folder = new UserFolder())
            {
                folder.Part.SetUserAttribute("DB_MODEL", -1, "M-0815", Update.Option.Now);
                folder.Part.SetUserAttribute("DB_CUSTOMER", -1, "ACME", Update.Option.Now);
                folder.Part.SetUserAttribute("DB_TAKER", -1, "Li", Update.Option.Now);
                var plate = Entry<PartInfo>(folder.Part, "PL01", "钢件", "PL", "模板", "200*150*30", 1, "200.000*150.000*30.000");
                var bar = Entry<PartInfo>(folder.Part, "PL02", "钢件", "PL", "模板", "D30*50", 2, "Ø30.000*50.500");
                Entry<PartInfo>(folder.Part, "PL03", "钢件", "PL", "模板", "200*150*30", 1, "200.000*150.000*30.000");
                Entry<PartInfo>(folder.Part, "PL04", "钢件", "PL", "模板", "", 1).LinkObjects = new PartInfoBase[] { plate, bar };
                Entry<PartInfo>(folder.Part, "SC01", "外购", "SC", "杯头螺丝", "SC_M8*20", 4, "", "SCM435");
                Entry<PartInfo>(folder.Part, "SC02", "外购", "SC", "杯头螺丝", "SC_M8*20", 4, "", "SCM435");
                Pin(folder.Part, "SP02", EjectorPin.Types.ShotPin, "SP8*70");
                Pin(folder.Part, "SP01", EjectorPin.Types.ShotPin, "SP8*60");
                Pin(folder.Part, "SP03", EjectorPin.Types.ShotPin, "SP10*60");
                for (int i = 1; i <= 27; i++) Pin(folder.Part, $"EP{i:00}", EjectorPin.Types.Normal, $"EP6.000*{90 + i}.500");
                Pin(folder.Part, "EP28", EjectorPin.Types.Normal, "EP6.000*91.500");

                Assert.Equal("part.xlsx", Run("enum0=SLD-BOM\ntoggle0=true\ntoggle01=true\nok\n"));
                var book = new XSSFWorkbook(Path.Combine(folder.Root, "part.xlsx"));
                // No factory parts: their sheet is gone; the single sheet is left as it was.
                Assert.Equal(new[] { "BOM", "钢件", "标准件", "标准件 (2)", "螺丝", "组合件" }, Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetName(i)));
                Assert.Equal("模具单号|||||客户|||||", Row(book.GetSheet("BOM"), 2));
                var steel = book.GetSheet("钢件");
                Assert.Equal("模具单号|||||客户|ACME||||", Row(steel, 3));
                Assert.Equal("模号|M-0815||产品编号||||||要求日期|", Row(steel, 5));
                Assert.Equal("|||||||制表|Li||", Row(steel, 36));
                // The steel parts are not merged: one row per entry, block or cylinder weight from the catalogue's density.
                Assert.Equal("模板|PL|1|200|150|30|1|=E8 * F8 * G8 * 7.85 / 1000000|=H8 * I8|P20|", Row(steel, 8));
                Assert.Equal("模板|PL|2|30||50.5|2|=E9 * E9 * G9 * 7.85 * 3.141592653 / ( 1000000 * 4 )|=H9 * I9|P20|", Row(steel, 9));
                Assert.Equal("模板|PL|3|200|150|30|1|=E10 * F10 * G10 * 7.85 / 1000000|=H10 * I10|P20|", Row(steel, 10));
                Assert.Equal("模板|PL|4||||1||=H11 * I11|P20|", Row(steel, 11));
                // Shot pins first, one row each in name order, numbered in pairs; then the merged rows over two pages of 28.
                var standard = book.GetSheet("标准件");
                Assert.Equal("射销||SP|1|SP8*60|||1|SKD61||", Row(standard, 8));
                Assert.Equal("射销||SP|1|SP8*70|||1|SKD61||", Row(standard, 9));
                Assert.Equal("射销||SP|2|SP10*60|||1|SKD61||", Row(standard, 10));
                Assert.Equal("顶针||EP|1|EP6*91.5|||2|SKD61||", Row(standard, 11));
                Assert.Equal("顶针||EP|25|EP6*115.5|||1|SKD61||", Row(standard, 35));
                var second = book.GetSheet("标准件 (2)");
                Assert.Equal("模号|M-0815|||产品编号|||||要求日期|", Row(second, 5));
                Assert.Equal("顶针||EP|27|EP6*117.5|||1|SKD61||", Row(second, 9));
                Assert.Equal("", Row(second, 10).Trim('|'));
                Assert.Equal("|||||||制表|Li||", Row(second, 37));
                Assert.Equal("杯头螺丝||SC|1|SC_M8*20|||8|SCM435||", Row(book.GetSheet("螺丝"), 8));
                Assert.Equal("", Row(book.GetSheet("螺丝"), 9).Trim('|'));
                // A combined entry's pieces, each on its row, with the entry's name.
                var combined = book.GetSheet("组合件");
                Assert.Equal("模板|PL|1|200|150|30|1|=E8 * F8 * G8 * 7.85 / 1000000|=H8 * I8|PL04|", Row(combined, 8));
                Assert.Equal("模板|PL|2|30||50.5|2|=E9 * E9 * G9 * 7.85 * 3.141592653 / ( 1000000 * 4 )|=H9 * I9|PL04|", Row(combined, 9));
            }
        }

        [Fact]
        public void SingleSheetBomListsTheEntriesThatAreNotOutOfDate()
        {
            using (var folder = new UserFolder())
            {
                folder.Part.SetUserAttribute("DB_MODEL", -1, "M-0815", Update.Option.Now);
                Entry<PartInfo>(folder.Part, "PL01", "钢件", "PL", "模板", "200.000*150.000*30.000", 1);
                Entry<PartInfo>(folder.Part, "SC01", "外购", "SC", "杯头螺丝", "SC_M8*20", 4, "", "SCM435");
                Entry<PartInfo>(folder.Part, "SC02", "外购", "SC", "杯头螺丝", "SC_M8*20", 4, "", "SCM435");
                Entry<PartInfo>(folder.Part, "SC03", "外购", "SC", "杯头螺丝", "SC_M8*25", 2, "", "SCM435").IsOutOfDate = true;
                Pin(folder.Part, "SP01", EjectorPin.Types.ShotPin, "SP8*60");

                // Without merging, every entry has its row.
                Run("toggle0=false\ntoggle01=false\nok\n");
                var sheet = new XSSFWorkbook(Path.Combine(folder.Root, "part.xlsx")).GetSheet("BOM");
                Assert.Equal("模号|M-0815|||产品编号|||||要求日期|", Row(sheet, 4));
                Assert.Equal(new[] { "模板||PL|1|200*150*30|||1|P20", "杯头螺丝||SC|1|SC_M8*20|||4|SCM435", "杯头螺丝||SC|2|SC_M8*20|||4|SCM435", "射销||SP|1|SP8*60|||1|SKD61", "" },
                    Enumerable.Range(6, 5).Select(r => Row(sheet, r).TrimEnd('|')));

                // Saved afresh, so the save dialog asks nothing about overwriting.
                File.Delete(Path.Combine(folder.Root, "part.xlsx"));
                Run("toggle01=true\nok\n");
                sheet = new XSSFWorkbook(Path.Combine(folder.Root, "part.xlsx")).GetSheet("BOM");
                Assert.Equal("杯头螺丝||SC|1|SC_M8*20|||8|SCM435", Row(sheet, 7).TrimEnd('|'));
                Assert.Equal("射销||SP|1|SP8*60|||1|SKD61", Row(sheet, 8).TrimEnd('|'));
            }
        }

        [Fact]
        public void NoEntriesWriteNoWorkbook()
        {
            using (var folder = new UserFolder())
            {
                Assert.Null(Run("ok\n"));
                Assert.Empty(Directory.GetFiles(folder.Root, "*.xlsx"));
            }
        }

        [Fact]
        public void UserBomOfTheSelectedEntriesIsReachedFromTheForm()
        {
            using (var folder = new UserFolder())
            {
                Entry<PartInfo>(folder.Part, "SC01", "外购", "SC", "杯头螺丝", "SC_M8*20", 4, "", "SCM435");
                Entry<PartInfo>(folder.Part, "SC02", "外购", "SC", "杯头螺丝", "SC_M8*20", 6, "", "SCM435");
                Entry<PartInfo>(folder.Part, "RB01", "型材", "RB", "圆棒", "D20*100", 2, "", "45#");
                Entry<PartInfo>(folder.Part, "PSC01", "外购", "PSC", "平头螺丝", "PSC_M6*16", 3, "", "SCM435");
                Assert.Equal("part_BOM.xlsx", Run("enum0=外购清单\nselection0=SC01,SC02,RB01\ntoggle02=true\nok\n"));
                var sheet = new XSSFWorkbook(Path.Combine(folder.Root, "part_BOM.xlsx")).GetSheetAt(0);
                // Only the selected entries, the same screws combined.
                Assert.Equal(new[] { "SC01|杯头螺丝|SC_M8*20|SCM435|10", "RB01|圆棒|D20*100|45#|2", "" }, Enumerable.Range(5, 3).Select(r => Row(sheet, r).TrimEnd('|')));
            }
        }
    }
}
