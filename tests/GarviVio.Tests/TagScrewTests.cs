using System.IO;
using System.Linq;
using NXOpen;
using NXOpen.UserDefinedObjects;
using OBRELIN.BOM.BOM;
using OBRELIN.BOM.ScrewEjectorPin;
using Xunit;

namespace GarviVio.Tests
{
    public class TagScrewTests
    {
        /// <summary>A plate, a dowel, and cup-head, flat-head and headless socket screws of two sizes.</summary>
        private const string Plate = "block PLATE 0 0 0 200 100 30\nshaft DOWEL 170 20 30 0 0 -1 6 20\n"
            + "shaft SC1 20 20 38 0 0 -1 13 8 8 20\nhexsocket SC1 20 20 38 0 0 -1 6 5\n"
            + "shaft SC2 50 20 36 0 0 -1 10 6 6 16\nhexsocket SC2 50 20 36 0 0 -1 5 4\n"
            + "shaft PSC1 80 20 30 0 0 -1 16 -4 8 20\nhexsocket PSC1 80 20 30 0 0 -1 5 3\n"
            + "shaft JSC1 110 20 30 0 0 -1 8 10\nhexsocket JSC1 110 20 30 0 0 -1 4 4\n"
            + "shaft JSC2 140 20 30 0 0 -1 6 8\nhexsocket JSC2 140 20 30 0 0 -1 3 3\n";

        private static string Tag(string actions) => UserFolder.Answer(actions, () => UIEx.ShowForm<GarviVioTagScrew>());

        /// <summary>Each entry: name, code, specification, material, blank size, screw type, bodies.</summary>
        private static string[] Entries(UserFolder folder) => folder.Part.GetModlPartInfos()
            .Select(p => $"{p.Name} {p.PartCode} {p.Specification} {p.Material} {p.BlankSize} {(p as ScrewInfo)?.Type} {string.Join(",", p.GetAllBodies().Select(b => b.Name))}").ToArray();

        [Fact]
        public void OkBooksEachScrewRefusesBookedBodiesHidesThemAndSavesAnEditedId()
        {
            using (var folder = new UserFolder(Plate))
            {
                var shown = Tag("tree_control0=无头螺丝,ID,\nselection0=PLATE,DOWEL,SC1,SC2,PSC1,JSC1,JSC2\nstring2=P20\ntoggle0=true\nok\n");
                Assert.DoesNotContain("[enum0]", shown);
                Assert.Contains("    杯头螺丝 | CupHead | 4\n    平头螺丝 | PlaneHead | 5\n    无头螺丝 | NoHead | 6\n", shown.Replace("\r", ""));
                // Linked screws take the library part's code, specification, material and blank; the headless ones,
                // whose ID was cleared, keep their own, with the dialog's material.
                Assert.Equal(new[]
                {
                    "SC01 SC SC_M8*20 SCM435 Ø13.000*28.000 CupHead SC1",
                    "SC02 SC SC_M6*16 SCM435 Ø10.000*22.000 CupHead SC2",
                    "PSC01 PSC PSC_M8*20 SCM435 Ø16.000*24.000 PlaneHead PSC1",
                    " JSC JSC_M8*10 P20  NoHead JSC1",
                    " JSC JSC_M6*8 P20  NoHead JSC2",
                }, Entries(folder));
                var boxes = UserObjectManager.AskAllUserObjects<PartBlankBox>(folder.Part).Select(b => b.SelectBody.Single());
                Assert.Equal(folder.Part.GetModlPartInfos().Take(3), boxes);
                Assert.Equal(new[] { "SC1", "SC2", "PSC1", "JSC1", "JSC2" }, folder.Part.Bodies.Where(b => b.IsBlanked).Select(b => b.Name));
                Assert.Contains("<Item Name=\"无头螺丝\" Type=\"NoHead\" AssociateID=\"\" />", File.ReadAllText(Path.Combine(folder.Root, "Config", "GarviVioTagScrew.xml")));

                shown = Tag("selection0=SC1,JSC1,PLATE\nok\n");
                Assert.Contains("[selection0] selection0 = PLATE", shown);
                Assert.Equal(5, folder.Part.GetModlPartInfos().Count());
            }
        }

        [Fact]
        public void OnlyBodiesWithAHexSocketPassTheFilterAndOnlyThoseWithAShankAreScrews()
        {
            using (var folder = new UserFolder(Plate + "block HEX 0 50 0 20 20 10\nhexsocket HEX 10 60 10 0 0 -1 6 5\n"))
            {
                var shown = Tag("toggle01=true\nselection0=PLATE,DOWEL,HEX,SC1\nok\n");
                Assert.Contains("[selection0] selection0 = HEX,SC1", shown);
                Assert.Equal(new[] { "SC01 SC SC_M8*20 SCM435 Ø13.000*28.000 CupHead SC1" }, Entries(folder));
            }
        }

        [Fact]
        public void AnotherCategoryLinksNoScrewWhoseTypeDoesNotParseOrWhoseIdIsNoLibraryPart()
        {
            using (var folder = new UserFolder(Plate))
            {
                File.WriteAllText(Path.Combine(folder.Root, "Config", "GarviVioTagScrew.xml"), "<Palette><Associates>"
                    + "<Associate Category=\"Default\"><Item Name=\"A\" Type=\"CupHead\" AssociateID=\"4\" /></Associate>"
                    + "<Associate Category=\"Other\"><Item Name=\"B\" Type=\"cuphead\" AssociateID=\"4\" /><Item Name=\"C\" Type=\"NoHead\" AssociateID=\"99\" /></Associate>"
                    + "</Associates></Palette>");
                var shown = Tag("enum0=Other\ntree_control0=B,Type,CupHead\nselection0=SC1,JSC1\nstring2=P20\nok\n");
                Assert.Contains("[enum0] enum0 = Default  (Default | Other)", shown);
                Assert.Contains("Column Type of B cannot be edited", shown);
                Assert.Equal(new[] { " SC SC_M8*20 P20  CupHead SC1", " JSC JSC_M8*10 P20  NoHead JSC1" }, Entries(folder));
                Assert.Empty(UserObjectManager.AskAllUserObjects<PartBlankBox>(folder.Part));
            }
        }
    }
}
