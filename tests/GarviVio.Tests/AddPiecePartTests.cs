using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
            var hook = new KeyboardHook((KeyboardHook.HookProc)Delegate.CreateDelegate(typeof(KeyboardHook.HookProc), form, "KeyboardHookProc2"));
            hook.SetinternalHook(14);
            typeof(GarviVioAddPiecePart).GetField("_hook2", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, hook);
            var library = MoldPartLibrary.GetCurrentLibrary(true);
            Field<MY_BlankSize>(form, "mY_BlankSize0").Margins = library.Margins;
            Field<StringEx>(form, "string0").ListItems = library.GetCategorys();
            Field<StringEx>(form, "string01").ListItems = new[] { "", Path.GetFileNameWithoutExtension(folder.Part.FullPath) };
            return UserFolder.Answer(actions, () => form.Show());
        }

        private static PartInfo[] Entries(UserFolder folder) => UserObjectManager.AskAllUserObjects<PartInfo>(folder.Part);

        [Fact]
        public void OkMakesANumberedEntryWithItsStockSizeBoxWhichEditingTheEntryReworks()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\nblock B 200 0 0 100 60 20\n"))
            {
                Show(folder, "mY_PartCategory0.list_box01=模板\nmY_BlankSize0.selection0=A\nbutton0\nmY_BlankSize0.selection0=B\nbutton0\nok\n");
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
    }
}
