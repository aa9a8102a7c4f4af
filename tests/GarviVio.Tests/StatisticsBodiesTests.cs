using System;
using System.Linq;
using NXOpen;
using OBRELIN.BOM.ProjectManagement;
using Xunit;

namespace GarviVio.Tests
{
    public class StatisticsBodiesTests
    {
        // A plate with a blind hole off its centre: it has a left and a right hand.
        private const string Plates = "block A 0 0 0 100 60 20\nhole A 20 15 20 0 0 -1 10 5\n";

        private static int[] Orders(UserFolder folder, string names) => names.Select(n => new BodyAttribute(folder.Body(n.ToString())).SameBodyOrder).ToArray();

        private static void Identify(bool text, bool color)
        {
            GarviVioData.OBRELINDfConfig.Function.Bom.PartsIdentification.ExcludeTextFace = text;
            GarviVioData.OBRELINDfConfig.Function.Bom.PartsIdentification.ExcludeColorFace = color;
        }

        [Fact]
        public void IdenticalBodiesMovedOrTurnedShareOneOrderAndTheirCount()
        {
            using (var folder = new UserFolder(Plates +
                "block B 200 0 0 100 60 20\nhole B 220 15 20 0 0 -1 10 5\n" +
                "block C 400 0 0 100 60 20\nhole C 480 45 20 0 0 -1 10 5\n" +
                "block D 0 200 0 100 60 20 0.6 0.8 0 0 0 1\nhole D 28 204 15 -0.8 0.6 0 10 5\n" +
                "block E 0 400 0 100 60 20\nhole E 20 415 20 0 0 -1 10 8\n" +
                "shaft F 0 600 0 0 0 1 10 6 6 20\n"))
            {
                new StatisticsBodies(true).Commit();
                var orders = Orders(folder, "ABCDEF");
                Assert.Equal(4, orders.Count(o => o == orders[0]));
                Assert.Equal(3, orders.Distinct().Count());
                Assert.All("ABCD", n => Assert.Equal("4", new BodyAttribute(folder.Body(n.ToString())).Count));
                // Each copy's position is the frame in which its hole lies where A's does.
                Assert.All("BCD", n => Assert.Equal(HoleAt(folder, "A"), HoleAt(folder, n.ToString())));
            }
        }

        private static string HoleAt(UserFolder folder, string name)
        {
            var body = folder.Body(name);
            var position = new BodyAttribute(body).Position;
            var hole = body.GetFaces().Single(f => f.SolidFaceType == Face.FaceType.Cylindrical).AskFaceData().Point - position.Origin;
            return $"{hole.Dot(position.XAxis):F3} {hole.Dot(position.YAxis):F3} {hole.Dot(position.ZAxis):F3}";
        }

        [Fact]
        public void AMirroredCopyIsOnlyJoinedAsAMirrorWhenAutoMirrorIsOn()
        {
            using (var folder = new UserFolder(Plates + "block M 200 0 0 100 60 20\nhole M 220 45 20 0 0 -1 10 5\n"))
            {
                new StatisticsBodies(true).Commit();
                var orders = Orders(folder, "AM");
                Assert.NotEqual(orders[0], orders[1]);

                var statistics = new StatisticsBodies(new[] { folder.Body("A"), folder.Body("M") }, null, true);
                statistics.Commit();
                orders = Orders(folder, "AM");
                Assert.Equal(orders[0], orders[1]);
                Assert.Equal(PartInfoBase.Categorys.Mirror, folder.Body("M").AskBodyType());
                Assert.Single(statistics.CommitSameBodyDictionary[orders[0]]);
            }
        }

        [Fact]
        public void ExcludedLayersColoursAndTextAreLeftOutOfTheComparison()
        {
            using (var folder = new UserFolder("block P 0 0 0 100 60 20\n" +
                "block K 200 0 0 100 60 20\nhole K 250 30 20 0 0 -1 8 100\n" +
                "block T 400 0 0 100 60 20\nhexsocket T 450 30 20 0 0 -1 5 0.3\n" +
                "block L 600 0 0 100 60 20\n"))
            {
                folder.Body("K").GetFaces().Single(f => f.SolidFaceType == Face.FaceType.Cylindrical).Color = 186;
                folder.Body("L").Layer = 201;
                try
                {
                    Identify(true, true);
                    new StatisticsBodies(true).Commit();
                    Assert.Equal(new[] { 1, 1, 1 }, Orders(folder, "PKT"));
                    Assert.Equal("3", new BodyAttribute(folder.Body("T")).Count);
                    Assert.False(folder.Body("L").HasUserAttribute("DB_BODYORDER", NXObject.AttributeType.Any, -1));

                    Identify(false, false);
                    new StatisticsBodies(true).Commit();
                    Assert.Equal(3, Orders(folder, "PKT").Distinct().Count());
                }
                finally { Identify(true, true); }
            }
        }

        [Fact]
        public void ABodyWithNothingLeftToBoxReportsItselfAndStops()
        {
            using (var folder = new UserFolder("block P 0 0 0 100 60 20\n"))
            {
                foreach (var face in folder.Body("P").GetFaces()) face.Color = 186;
                var printed = UserFolder.Answer("", () => Assert.Throws<NXException>(() => new StatisticsBodies(true).Commit()));
                Assert.Contains("P: error! Probably an inappropriate screening option was used!", printed);
            }
        }

        [Fact]
        public void EntitiesGroupSameBodiesAndWriteQuantitiesAndPartNumbers()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\nblock B 200 0 0 100 60 20 0 1 0 -1 0 0\n" +
                "block C 400 0 0 100 60 20\nblock D 600 0 0 50 50 50\nblock X 800 0 0 50 50 50\n"))
            {
                folder.Body("X").SetBodyType(PartInfoBase.Categorys.定制件);
                new StatisticsBodies(false).Commit();
                var entities = BomEntityCollection.GetDrawingEntitys(e => e.BodyType != PartInfoBase.Categorys.定制件);
                Assert.Equal(new[] { "A", "D" }, entities.Select(e => e.Name));
                Assert.Equal(new[] { "A", "B", "C" }, entities[0].SameBodys.Select(b => b.Name));
                Assert.Equal("3", entities[0].UpdateCount());
                entities[0].UpdatePartNo("P-01");
                Assert.All(entities[0].SameBodys, b => Assert.Equal(new[] { "3", "P-01", "P-01" }, new[] { new BodyAttribute(b).Count, new BodyAttribute(b).PartNo, b.Name }));
                Assert.Equal("part", entities[0].FileName);
            }
        }
    }
}
