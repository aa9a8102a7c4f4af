using System.IO;
using EvbeNex.InfManagement;
using NXOpen;
using OBRELIN.BOM;
using Xunit;

namespace GarviVio.Tests
{
    public class GarviVioRoleTests
    {
        [Fact]
        public void ChosenTemplateIsStoredOnTheDisplayPartAndPreselectedNextTime()
        {
            using (var folder = new UserFolder())
            {
                var shown = UserFolder.Answer("enum0=3.DieCast\nok\n", () => UIEx.ShowForm<GarviVioRole>());
                // "1.Default" comes first, then the template folders in the order the file system lists them.
                Assert.Matches(@"\(1\.Default \| (2\.Injection \| 3\.DieCast|3\.DieCast \| 2\.Injection)\)", shown);
                Assert.Equal("Config\\ProjectTemplate\\3.DieCast", folder.Part.GetStringUserAttribute("DB_PROJECT_TEMPLATE", -1));

                shown = UserFolder.Answer("enum0=0\nok\n", () => UIEx.ShowForm<GarviVioRole>());
                Assert.Contains("[enum0] enum0 = 3.DieCast", shown);
                Assert.Equal("", folder.Part.GetStringUserAttribute("DB_PROJECT_TEMPLATE", -1));
            }
        }

        [Fact]
        public void TemplateWhoseFolderIsGoneOpensOnTheDefault()
        {
            using (var folder = new UserFolder())
            {
                UserFolder.Answer("enum0=2.Injection\nok\n", () => UIEx.ShowForm<GarviVioRole>());
                Directory.Delete(Path.Combine(folder.Root, "Config", "ProjectTemplate", "2.Injection"), true);
                var shown = UserFolder.Answer("", () => UIEx.ShowForm<GarviVioRole>());
                Assert.Contains("[enum0] enum0 = 1.Default  (1.Default | 3.DieCast)", shown);
                Assert.Equal("Config\\ProjectTemplate\\2.Injection", UpDataPart.GetDataPart().ProjectTemplate);
            }
        }
    }
}
