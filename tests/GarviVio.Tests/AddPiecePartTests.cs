using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NXOpen;
using NXOpen.BlockStyler;
using NXOpen.UserDefinedObjects;
using OBRELIN.BOM.AutoKeyTool;
using OBRELIN.BOM.BOM;
using OBRELIN.BOM.ProjectManagement;
using Xunit;

namespace GarviVio.Tests
{
    public class AddPiecePartTests
    {
        /// <summary>Each test starts without the inputs an earlier dialog kept.</summary>
        public AddPiecePartTests()
        {
            typeof(SelectMemory).GetField("selectMemory", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        /// <summary>Adds steel parts (Part elements' attributes) to the folder's library.</summary>
        private static void AddParts(UserFolder folder, params string[] parts)
        {
            var path = Path.Combine(folder.Root, "Config", "PartCodeSheet.mpl");
            var xml = XDocument.Load(path);
            xml.Root.Element("PieceParts").Add(parts.Select(p => XElement.Parse($"<Part Category=\"钢件\" Material=\"P20,SCM435\" Process=\"铣床,磨床\" BlankType=\"1\" Clearance=\"1,1,1,1,1,1\" Precision=\"1,1,1\" {p} />")));
            xml.Save(path);
        }

        private static T Field<T>(object form, string name) =>
            (T)typeof(GarviVioAddPiecePart).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        /// <summary>
        /// Shows "Add piece part" as it runs once the licence is there: OnInitialize stops at its licence line, so the
        /// test does what the lines after it do, through the form's own members, then the dialog is shown.
        /// </summary>
        private static string Show(UserFolder folder, string actions)
        {
            var form = new GarviVioAddPiecePart();
            GarviVioAddPiecePart.BomEntityCollection = BomEntityCollection.GetDrawingEntitys(obj => obj.BodyType != PartInfoBase.Categorys.Other);
            var hook = new KeyboardHook((KeyboardHook.HookProc)Delegate.CreateDelegate(typeof(KeyboardHook.HookProc), form, "MouseHookProc"));
            hook.SetHook(14);
            typeof(GarviVioAddPiecePart).GetField("_mouseHook", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, hook);
            var library = MoldPartLibrary.GetCurrentLibrary(true);
            Field<MY_BlankSize>(form, "mY_BlankSize0").Margins = library.Margins;
            Field<StringEx>(form, "string0").ListItems = library.GetCategorys();
            Field<StringEx>(form, "string01").ListItems = new[] { "", Path.GetFileNameWithoutExtension(folder.Part.FullPath) };
            return UserFolder.Answer(actions, () => form.Show());
        }

        private static PartInfo[] Entries(UserFolder folder) => UserObjectManager.AskAllUserObjects<PartInfo>(folder.Part);

        /// <summary>An entry's name, code and objects.</summary>
        private static string Made(PartInfo entry) => $"{entry.Name} {entry.PartCode} {string.Join(",", entry.GetSelectObject().Select(o => o.Name))}";

        [Fact]
        public void OkMakesANumberedEntryWithItsStockSizeBoxWhichEditingTheEntryReworks()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\nblock B 200 0 0 100 60 20\n"))
            {
                // A code already taken is refused and renumbered.
                var printed = Show(folder, "mY_PartCategory0.list_box01=模板\nmY_BlankSize0.selection0=A\nbutton0\nstring1=PL01\nmY_BlankSize0.selection0=B\nbutton0\nok\n");
                Assert.Contains("已经存在的零件代码：PL01", printed);
                var entries = Entries(folder);
                Assert.Equal(new[] { "PL01", "PL02" }, entries.Select(e => e.Name));
                var entry = entries[0];
                Assert.Equal(new[] { "2", "钢件", "PL", "模板", "STL", "MOLD PLATE", "P20", "1", "铣床", "100*60*20", "精加工", "一胜百", "自制", "106X66X24" },
                    new object[] { entry.ID, entry.CategoryAsString, entry.PartCode, entry.PartName, entry.MaterialCode, entry.EnglishName, entry.Material, entry.Count,
                        entry.Process, entry.Specification, entry.Comment, entry.Supplier, entry.Purchase, entry.BlankSize }.Select(v => v.ToString()));
                Assert.Same(folder.Body("A"), entry.GetSelectObject().Single());
                var box = UserObjectManager.AskAllUserObjects<PartBlankBox>(folder.Part).Single(b => b.SelectBody.Contains(entry));
                Assert.Equal("PL", box.Name);

                // Job 18 on the entry made: editing it reworks its stock size box and blank size.
                UserFolder.Answer("expression0=5\nok\n", () => Session.GetSession().UserDefinedClassManager.EditUserDefinedObject(entry));
                Assert.Equal("110X70X30", entry.BlankSize);
            }
        }
    
        [Fact]
        public void APartIsPickedBySearchOrByCategory()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\nshaft R 300 0 0 0 0 1 20 50\n"))
            {
                Show(folder, "mY_PartCategory0.string0=圆\nmY_PartCategory0.list_box01=圆棒\nmY_BlankSize0.selection0=R\nbutton0\n"
                    + "mY_PartCategory0.list_box0=板材\nmY_PartCategory0.list_box01=钢板\nmY_BlankSize0.selection0=A\nbutton0\nok\n");
                Assert.Equal(new[] { "RB01 型材 45# D20*50", "PL01 板材 45# 100*60*20" }, Entries(folder).Select(e => $"{e.Name} {e.CategoryAsString} {e.Material} {e.Specification}"));
            }
        }

        [Fact]
        public void AMaterialWithoutProcessesKeepsTheProcessChosenIfThePartListsIt()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\n"))
            {
                AddParts(folder, "ID=\"14\" PartCode=\"MS\" LocalName=\"材料\" SelectMode=\"1\"");
                Show(folder, "mY_PartCategory0.list_box01=材料\nstring3=磨床\nstring2=SCM435\nmY_BlankSize0.selection0=A\nbutton0\nok\n");
                var entry = Entries(folder).Single();
                Assert.Equal("SCM435 磨床", $"{entry.Material} {entry.Process}");
            }
        }

        [Fact]
        public void APartOfAnotherReferenceModeTakesItsFrameAndTheAutoDetectToggleHoldsTheBlankType()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20 0 1 0 -1 0 0\nshaft R 300 0 0 0 0 1 20 50\n"))
            {
                // 材料 has reference mode 0 (WCS): the frame 模板 inferred from A gives way to it.
                AddParts(folder, "ID=\"14\" PartCode=\"MS\" LocalName=\"材料\" SelectMode=\"1\"");
                Show(folder, "mY_PartCategory0.list_box01=模板\nmY_BlankSize0.selection0=A\nmY_PartCategory0.list_box01=材料\nbutton0\n"
                    + "mY_PartCategory0.list_box01=模板\nmY_BlankSize0.toggle01=true\nmY_BlankSize0.selection0=R\nbutton0\nok\n");
                Assert.Equal(new[] { "64X104X24", "Ø26X54" }, Entries(folder).Select(e => e.BlankSize));
            }
        }

        [Fact]
        public void AComponentGivesItsCodeAndItsNumberOfOccurrences()
        {
            using (var folder = new UserFolder())
            {
                AddParts(folder, "ID=\"10\" PartCode=\"CP\" LocalName=\"组件\" SelectMode=\"0\"");
                File.WriteAllText(Path.Combine(folder.Root, "M1-P03.prt"), "block K 0 0 0 10 10 10\n");
                File.WriteAllText(Path.Combine(folder.Root, "asm.prt"), "component C1 M1-P03.prt\ncomponent C2 M1-P03.prt\n");
                Session.GetSession().Parts.OpenDisplay(Path.Combine(folder.Root, "asm.prt"), out _);
                var printed = Show(folder, "mY_PartCategory0.list_box01=组件\nmY_BlankSize0.selection0=C1\nstring1=X\nbutton0\nok\n");
                // The code and count come from the component and cannot be typed over.
                Assert.Contains("[string1] string1 = P03", printed);
                Assert.Contains("[integer0] integer0 = 2", printed);
                Assert.Contains("string1 is not available", printed);
                var entry = Entries(folder).Single();
                Assert.Equal("C1 CP 2", $"{entry.Name} {entry.PartCode} {entry.Count}");
            }
        }

        [Fact]
        public void ANewComponentFileIsWrittenUnderAFreeNameWhileItsGroupIsShown()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\nblock B 200 0 0 100 60 20\n"))
            {
                File.WriteAllText(Path.Combine(folder.Root, "PL01.prt"), "");
                Show(folder, "mY_PartCategory0.list_box01=模板\nmY_BlankSize0.selection0=A\nbutton0\ngroup1=false\nmY_BlankSize0.selection0=B\nbutton0\nok\n");
                Assert.True(File.Exists(Path.Combine(folder.Root, "PL01_1.prt")));
                Assert.False(File.Exists(Path.Combine(folder.Root, "PL02.prt")));
            }
        }

        [Fact]
        public void CombinationMergesTheEntriesOfTheBodiesUnderTheNextNumber()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\nblock B 200 0 0 100 60 20\nblock C 400 0 0 100 60 20\nblock D 600 0 0 100 60 20\n"))
            {
                AddParts(folder, "ID=\"11\" PartCode=\"CB\" LocalName=\"组合\" SelectMode=\"2\" Multiple=\"2\"");
                Show(folder, "mY_PartCategory0.list_box01=模板\n" + string.Join("", "ABCD".Select(b => $"mY_BlankSize0.selection0={b}\nbutton0\n"))
                    + "mY_PartCategory0.list_box01=组合\nmY_BlankSize0.selection0=A,B\nbutton0\nmY_BlankSize0.selection0=C,D\nbutton0\nok\n");
                Assert.Equal(new[] { "1 CB A,B", "2 CB C,D" }, Entries(folder).Skip(4).Select(Made));
            }
        }

        [Fact]
        public void PatternCopiesTheEntryToTheIdenticalBodies()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\nblock A2 200 0 0 100 60 20\nblock A3 400 0 0 100 60 20\nblock B 0 200 0 10 10 10\n"
                + "attr A DB_BODYORDER 1\nattr A2 DB_BODYORDER 1\nattr A3 DB_BODYORDER 1\nattr B DB_BODYORDER 2\n"))
            {
                Show(folder, "mY_PartCategory0.list_box01=模板\nmY_BlankSize0.selection0=A\nbutton01\nbutton0\nok\n");
                var entries = Entries(folder);
                Assert.Equal(new[] { "PL01 PL A", "PL02 PL A2", "PL03 PL A3" }, entries.Select(Made));
                var boxes = UserObjectManager.AskAllUserObjects<PartBlankBox>(folder.Part);
                Assert.All(entries, e => Assert.Single(boxes, b => b.SelectBody.Contains(e)));
                Assert.All(boxes, b => Assert.Equal("106X66X24", b.BlankSize));
            }
        }

        [Fact]
        public void BatchMakesAnEntryForEachPickOrCoaxialPair()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\nblock B 200 0 0 100 60 20\nshaft S1 0 300 0 0 0 1 20 30\nshaft S2 0 300 50 0 0 1 10 20\n"))
            {
                AddParts(folder, "ID=\"12\" PartCode=\"BT\" LocalName=\"批量\" SelectMode=\"1\" Batch=\"Default\"",
                    "ID=\"13\" PartCode=\"DC\" LocalName=\"双轴\" SelectMode=\"1\" ReferenceCSYS=\"2\" Batch=\"DualCoaxial\"");
                Show(folder, "mY_PartCategory0.list_box01=批量\nbutton02\nselection0=A,B\nok\nmY_PartCategory0.list_box01=双轴\nbutton02\nselection0=S1,S2\nok\nok\n");
                Assert.Equal(new[] { "BT01 BT A", "BT02 BT B", "DC01 DC S1,S2" }, Entries(folder).Select(Made));
            }
        }

        [Fact]
        public void CancelKeepsTheInputsForTheNextOpening()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\n"))
            {
                Show(folder, "mY_PartCategory0.list_box0=板材\nmY_PartCategory0.list_box01=钢板\ninteger0=3\ntoggle0=true\ncancel\n");
                var printed = Show(folder, "ok\n");
                Assert.Contains("[mY_PartCategory0.list_box01] list_box01 = 钢板", printed);
                Assert.Contains("[integer0] integer0 = 3", printed);
                Assert.Contains("[toggle0] toggle0 = true", printed);
            }
        }

        [Fact]
        public void AfterTaggingScrewsTheNextOpeningProposesTheNextScrewCode()
        {
            using (var folder = new UserFolder("shaft SC1 20 20 38 0 0 -1 13 8 8 20\nhexsocket SC1 20 20 38 0 0 -1 6 5\n"))
            {
                UserFolder.Answer("selection0=SC1\nok\n", () => UIEx.ShowForm<OBRELIN.BOM.ScrewEjectorPin.GarviVioTagScrew>());
                Assert.Contains("[string1] string1 = SC02", Show(folder, "cancel\n"));
            }
        }
    }
}
