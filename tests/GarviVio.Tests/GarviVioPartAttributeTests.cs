using System.IO;
using NXOpen;
using OBRELIN.BOM.ProjectManagement;
using Xunit;

namespace GarviVio.Tests
{
    public class GarviVioPartAttributeTests
    {
        [Fact]
        public void EachFieldIsWrittenAsTheAttributesTitleAndTheStandardIsReadAtEachOpening()
        {
            using (var folder = new UserFolder())
            {
                var shown = UserFolder.Answer("string0=ACME\nstring3=D:\\mould\\parts\nok\n", () => UIEx.ShowForm<GarviVioPartAttribute>());
                Assert.Contains("  [group0] Select Object\n  [selection0] Select Object\n  [group1] 项目\n  [string0] 客户 = \n  [string1] 产品名称 = \n"
                                + "  [group2] 设计\n  [string2] 设计者 = MelroFen\n  [string3] 零件路径 = \n", shown.Replace("\r", ""));
                Assert.Equal("ACME", folder.Part.GetStringUserAttribute("DB_CUSTOMER", -1));
                Assert.Equal("", folder.Part.GetStringUserAttribute("DB_PRODUCT_NAME", -1));
                Assert.Equal("MelroFen", folder.Part.GetStringUserAttribute("DBP_DESIGNER", -1));
                Assert.Equal("D:\\mould\\parts", folder.Part.GetStringUserAttribute("DB_PART_PATH", -1));

                var standard = Path.Combine(folder.Root, "Config", "user_Part_Attribute.xml");
                File.WriteAllText(standard, File.ReadAllText(standard).Replace("MelroFen", "Li Lei"));
                shown = UserFolder.Answer("cancel\n", () => UIEx.ShowForm<GarviVioPartAttribute>());
                Assert.Contains("[string2] 设计者 = Li Lei", shown);
                Assert.Equal("MelroFen", folder.Part.GetStringUserAttribute("DBP_DESIGNER", -1));
            }
        }
    }
}
