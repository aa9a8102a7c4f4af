using System.Linq;
using MyNX.Numerics;
using NXOpen;
using NXOpen.UserDefinedObjects;
using OBRELIN.BOM.BOM;
using Xunit;

namespace GarviVio.Tests
{
    public class BlankBoxTests
    {
        /// <summary>A part entry of the body, as Add piece part leaves it.</summary>
        private static PartInfo Entry(UserFolder folder, string body, string name)
        {
            var entry = UserObjectManager.CreateUserObject<PartInfo>(folder.Part);
            entry.SetName(name);
            entry.SetSelectObject(folder.Body(body));
            entry.SetOrientation(new CSys());
            return entry;
        }

        /// <summary>The entry's stock size box, calculated.</summary>
        private static PartBlankBox Box(UserFolder folder, PartInfo entry)
        {
            var box = UserObjectManager.CreateUserObject<PartBlankBox>(folder.Part);
            box.SelectBody = new DisplayableObject[] { entry };
            box.Calculate(entry);
            return box;
        }

        [Fact]
        public void AllowancesPerSideAndRoundingGiveTheStockAndBlankSizes()
        {
            using (var folder = new UserFolder("block P 0 0 0 100 60 20\nhole P 50 30 20 0 0 -1 10 100\nshaft R 300 0 0 0 0 1 6 25\nblock S 0 200 0 30.3 60 20\n"))
            {
                // The box's own allowances: 1.4, 1.6, 1.5 on the negative sides and 1, 2, 3 on the positive ones.
                var box = UserObjectManager.CreateUserObject<PartBlankBox>(folder.Part);
                box.BlankPrecision = new Vector3d(5, 1, 0.5);
                box.SizePrecision = 1;
                box.ConnectionString = "x";
                box.Calculate(folder.Body("P"));
                Assert.Equal("100.0x60.0x20.0", box.StringStock);
                Assert.Equal("105.0x64.0x24.5", box.BlankSize);

                box.Type = PartBlankBox.Types.Cylinder;
                box.Calculate(folder.Body("R"));
                Assert.Equal("D6.0x25.0", box.StringStock);
                Assert.Equal("Ø10.0x29.5", box.BlankSize);

                // A blank already on a step stays on it: 30.3 + 1.4 + 1.0 = 32.7 with the default step 0.001.
                var fine = UserObjectManager.CreateUserObject<PartBlankBox>(folder.Part);
                fine.Calculate(folder.Body("S"));
                Assert.Equal("32.700*63.600*24.500", fine.BlankSize);
            }
        }

        [Fact]
        public void EditingAStockSizeObjectRecalculatesItAndWritesTheEntrysBlankSize()
        {
            using (var folder = new UserFolder("block P 0 0 0 100 60 20\n"))
            {
                var entry = Entry(folder, "P", "PL1");
                var box = UserObjectManager.CreateUserObject<PartBlankBox>(folder.Part);
                box.SelectBody = new DisplayableObject[] { entry };
                box.BlankPrecision = new Vector3d(1, 1, 1);
                box.Calculate(entry);
                Assert.Equal("103.000*64.000*25.000", entry.BlankSize);

                var shown = UserFolder.Answer("double0=5\nok\n", () => Session.GetSession().UserDefinedClassManager.EditUserDefinedObject(box));
                Assert.Contains("[string01] string01 = 107.000*64.000*25.000", shown);
                Assert.Equal("107.000*64.000*25.000", entry.BlankSize);
            }
        }

        [Fact]
        public void EditingAPartEntryWritesItsBlankSizeAndOrientation()
        {
            using (var folder = new UserFolder("block P 0 0 0 100 60 20\n"))
            {
                var entry = Entry(folder, "P", "PL1");
                UserFolder.Answer("selection0=P\nmanip0=10,20,0,0,1,0,-1,0,0\nexpression0=2\ndouble09=5\nok\n",
                    () => Session.GetSession().UserDefinedClassManager.EditUserDefinedObject(entry));
                Assert.Equal("65X105X25", entry.BlankSize);
                var csys = entry.ToCSys();
                Assert.Equal("(10, 20, 0) (0, 1, 0) (-1, 0, 0)", $"{csys.Origin} {csys.XAxis} {csys.YAxis}");
                Assert.Same(entry, UserObjectManager.AskAllUserObjects<PartBlankBox>(folder.Part).Single().SelectBody.Single());
            }
        }

        [Fact]
        public void EditingAnEntryCopiesItsBoxToTheOtherEntriesOfItsGroup()
        {
            using (var folder = new UserFolder("block P 0 0 0 100 60 20\nblock Q 200 0 0 100 60 20\n"))
            {
                var entries = new[] { Entry(folder, "P", "E1"), Entry(folder, "Q", "E2") };
                var boxes = entries.Select(entry => Box(folder, entry)).ToArray();
                entries[0].PartCodesCongregation = "E1,E2";

                UserFolder.Answer("expression0=5\nok\n", () => Session.GetSession().UserDefinedClassManager.EditUserDefinedObject(entries[0]));
                Assert.All(entries.Select(e => e.BlankSize).Concat(boxes.Select(b => b.BlankSize)), size => Assert.Equal("110.000*70.000*30.000", size));
            }
        }

        [Fact]
        public void OkCopiesTheBoxToEveryEntryOfTheGroupWhateverOrderTheEntriesWereMadeIn()
        {
            using (var folder = new UserFolder("block P 0 0 0 100 60 20\n"))
            {
                // Nine entries (more than eight take the sorted walk), made from E9 down to E1, each with its box.
                var entries = Enumerable.Range(1, 9).Reverse().Select(i => Entry(folder, "P", "E" + i)).ToArray();
                var boxes = entries.Select(entry => Box(folder, entry)).ToArray();
                entries[0].PartCodesCongregation = string.Join(",", entries.Select(e => e.Name));

                UserFolder.Answer("double0=5\nok\n", () => Session.GetSession().UserDefinedClassManager.EditUserDefinedObject(boxes[0]));
                Assert.All(entries, e => Assert.Equal("106.400*63.600*24.500", e.BlankSize));
                Assert.All(boxes, b => Assert.Equal("106.400*63.600*24.500", b.BlankSize));
            }
        }
    }
}
