using System;
using System.IO;
using System.Linq;
using NPOI.XSSF.UserModel;
using NXOpen;
using NXOpen.UserDefinedObjects;
using OBRELIN.BOM.BOM;
using Xunit;

namespace GarviVio.Tests
{
    public class UserPartBomTests
    {
        private class Resolver : BillOfMaterialConfig
        {
            internal static string Run(string expression, object piecePart, ref int id, string replaceFormat = "") =>
                Resolve(expression, piecePart, ref id, replaceFormat);
        }

        private static PartInfo Entry(Part part, string name, string category, string partName, string specification, int count, string blankSize = "")
        {
            var entry = UserObjectManager.CreateUserObject<PartInfo>(part);
            entry.Name = name;
            entry.CategoryAsString = category;
            entry.PartName = partName;
            entry.Specification = specification;
            entry.BlankSize = blankSize;
            entry.Material = "SCM435";
            entry.Count = count;
            return entry;
        }

        [Fact]
        public void ResolveFillsTheTokensThenAppliesTheRules()
        {
            using (var folder = new UserFolder())
            {
                folder.Part.SetUserAttribute("DB_MODEL", -1, "M-0815", Update.Option.Now);
                var plate = Entry(folder.Part, "PL01", "板材", "钢板", "<X>*<Y>*<Z>", 2, "200.000*150.500*30.000");
                var bar = Entry(folder.Part, "RB01", "型材", "圆棒", "D20*100", 1);
                int id = 7;
                Assert.Equal($"M-0815 PL01 钢板 2  part 007-8 {DateTime.Now:yyyy}",
                    Resolver.Run("{DataAttr:DB_MODEL} {PartInfo:Name} {PartAttr:DB_PART_NAME} {PartAttr:DB_PART_QTY} {PartAttrInteger:DB_PART_QTY} {PartName} {ID:D3}-{ID} {Date:yyyy}", plate, ref id));
                Assert.Equal(9, id);
                // A plate's specification is its blank size; compose rules rebuild each match, a replace rule swaps a group's text.
                const string rules = @"{(?<n>\d+)\.0+(?!\d):Compose=<n>}{(?<n>\d+\.\d+):Compose=<n:0.0>}{\*:Replace=<0:x>}";
                Assert.Equal("200x150.5x30", Resolver.Run("{PartInfo:Specification}", plate, ref id, rules));
                Assert.Equal("D20x100", Resolver.Run("{PartInfo:Specification}", bar, ref id, rules));
                // A whole number takes an integer-only format.
                Assert.Equal("RB001", Resolver.Run("{PartInfo:Name}", bar, ref id, @"{(?<n>\d+):Compose=<n:D3>}"));
                Assert.Equal("", Resolver.Run("{PartInfo:Name}", null, ref id));
            }
        }

        [Fact]
        public void UserBomListsPurchasedPlateAndBarRowsInTheFileTheUserNames()
        {
            using (var folder = new UserFolder())
            {
                folder.Part.SetUserAttribute("DB_MODEL", -1, "M-0815", Update.Option.Now);
                var screw = Entry(folder.Part, "SC01", "外购", "杯头螺丝", "SC_M8*20", 4);
                Entry(folder.Part, "EP01", "标准件", "顶针", "EP6*100", 8);
                Entry(folder.Part, "PL01", "板材", "钢板", "<X>*<Y>*<Z>", 1, "200.000*150.000*30.000");
                Entry(folder.Part, "SC02", "外购", "杯头螺丝", "SC_M8*20", 6);
                Entry(folder.Part, "RB01", "型材", "圆棒", "D20*100", 2);
                Entry(folder.Part, "PSC01", "外购", "平头螺丝", "PSC_M6*16", 3);
                Entry(folder.Part, "JSC01", "外购", "无头螺丝", "JSC_M6*8", 5);
                var config = BillOfMaterialConfig.FromFile(SessionEx.AskUserPath("Config", "GarviVioBillOfMaterial.xml")).Configs.Single();
                // The user types a file name over the proposed one and presses Save.
                var proposed = UserFolder.Save(() => new UserPartBom(folder.Part.GetModlPartInfos().ToArray(), config, true).Commit(), "清单.xlsx");

                Assert.Equal("part_BOM.xlsx", proposed);
                var sheet = new XSSFWorkbook(Path.Combine(folder.Root, "清单.xlsx")).GetSheetAt(0);
                Func<int, string> row = r => string.Join("|", Enumerable.Range(0, 7).Select(c => sheet.GetRow(r - 1)?.GetCell(c)?.ToString()));
                Assert.Equal($"模号|M-0815|文件|part|日期|{DateTime.Now:yyyyMMdd}|", row(2));
                Assert.Equal("1|SC01|杯头螺丝|SC_M8*20|SCM435|10|", row(5));
                Assert.Equal("2|PL01|钢板|200*150*30|SCM435|1|", row(6));
                Assert.Equal("3|RB01|圆棒|D20*100|SCM435|2|", row(7));
                Assert.Equal("4|PSC01|平头螺丝|PSC_M6*16|SCM435|3|", row(8));
                Assert.Equal("5|JSC01|无头螺丝|JSC_M6*8|SCM435|5|", row(9));
                // Overflowing rows copy the template's blank row down, so the footer moves below them, once.
                Assert.Equal(new[] { 12 }, Enumerable.Range(1, 20).Where(r => row(r).StartsWith("制表:")));
                Assert.Equal(NPOI.SS.UserModel.BorderStyle.Thin, sheet.GetRow(10).GetCell(0).CellStyle.BorderTop);
                Assert.Equal(4, screw.Count);
            }
        }

        [Fact]
        public void AUserBomIsWrittenInTheTemplatesFormatWhateverExtensionIsTyped()
        {
            using (var folder = new UserFolder())
            {
                Entry(folder.Part, "SC01", "外购", "杯头螺丝", "SC_M8*20", 4);
                var config = BillOfMaterialConfig.FromFile(SessionEx.AskUserPath("Config", "GarviVioBillOfMaterial.xml")).Configs.Single();
                // Without an extension the dialog gives the template's; a typed old-format name still gets the rows.
                foreach (var name in new[] { "清单", "旧.xls" })
                    UserFolder.Save(() => new UserPartBom(folder.Part.GetModlPartInfos().ToArray(), config).Commit(), name);
                foreach (var file in new[] { "清单.xlsx", "旧.xls" })
                    Assert.Equal("SC01", NPOI.SS.UserModel.WorkbookFactory.Create(Path.Combine(folder.Root, file)).GetSheetAt(0).GetRow(4).GetCell(1).ToString());
            }
        }
    }
}
