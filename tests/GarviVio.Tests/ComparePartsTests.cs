using System;
using System.Globalization;
using System.Linq;
using NXOpen;
using OBRELIN.BOM.BOM;
using OBRELIN.BOM.ProjectManagement;
using Xunit;

namespace GarviVio.Tests
{
    public class ComparePartsTests
    {
        private static string Attr(UserFolder folder, string name, string title) =>
            folder.Body(name).HasUserAttribute(title, NXObject.AttributeType.String, -1) ? folder.Body(name).GetStringUserAttribute(title, -1) : null;

        /// <summary>The body's Position: origin, X and Z.</summary>
        private static string Frame(UserFolder folder, string name)
        {
            var p = new BodyAttribute(folder.Body(name)).Position;
            return string.Join(" ", new[] { p.Origin.GetData(), p.XAxis.GetData(), p.ZAxis.GetData() }
                .Select(v => string.Join(",", v.Select(d => (Math.Round(d, 3) + 0.0).ToString(CultureInfo.InvariantCulture)))));
        }

        /// <summary>Runs the dialog with the smart-correction settings given, then puts back those of the file.</summary>
        private static string Compare(string actions, bool use = true, int feature = 0, int direction = 0)
        {
            var settings = GarviVioData.OBRELINDfConfig.Function.Bom.SmartCorrection;
            settings.Use = use;
            settings.FeatureAuxiliary = feature;
            settings.DirectionAuxiliary = direction;
            try { return UserFolder.Answer(actions, () => UIEx.ShowForm<GarviVioCompareParts>()); }
            finally
            {
                settings.Use = true;
                settings.FeatureAuxiliary = settings.DirectionAuxiliary = 0;
            }
        }

        [Fact]
        public void OkGroupsTheBodiesAndSquaresEachGroupsBlank()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\nhole A 20 15 20 0 0 -1 10 5\n" +
                "block B 200 0 0 100 60 20\nhole B 220 15 20 0 0 -1 10 5\n" +
                "block C 0 200 0 100 60 20 0.6 0.8 0 0 0 1\nhole C 28 204 15 -0.8 0.6 0 10 5\n" +
                "block M 400 0 0 100 60 20\nhole M 420 45 20 0 0 -1 10 5\n" +
                "block X 600 0 0 50 50 50\nblock Y 800 0 0 30 30 30\nattr Y DB_BodyType 辅助件\n" +
                "block F 0 400 0 200 100 10\nhole F 50 450 0 0 0 1 8 5\nhole F 150 450 0 0 0 1 8 5\nhole F 100 420 10 0 0 -1 8 5\n" +
                "shaft S 0 600 0 1 0 0 20 50 30 100\nhexsocket S 150 603 2 -1 0 0 10 8\n"))
            {
                GarviVioAddPiecePart.BomEntityCollection = BomEntityCollection.GetDrawingEntitys();
                var printed = Compare("manip0=10,20,30\nbodySelect02=X\ntoggle0=true\nok\n", feature: 2);
                Assert.Contains("bodySelect0 = A,B,C,M,F,S,Y", printed);
                Assert.Equal("10.000000000000", folder.Part.GetStringUserAttribute("Position", 0));
                Assert.Equal(new[] { "定制件", "-1", "-1" }, new[] { "DB_BodyType", "DB_BODYORDER", "DB_SPECIFYBODYORDER" }.Select(t => Attr(folder, "X", t)));
                Assert.Single("ABCM".Select(n => Attr(folder, n.ToString(), "DB_BODYORDER")).Distinct());
                Assert.Equal("Mirror", Attr(folder, "M", "DB_BodyType"));
                Assert.All("ABC", n => Assert.Equal("3", Attr(folder, n.ToString(), "DB_PART_QTY")));
                // The box blank lies square at its least corner, the shaft stands on its end with X along the first
                // of its longest straight edges across the axis (its hex socket's), and the plate's Z points the way
                // most of its holes open.
                Assert.Equal(new[] { "1", "0,0,0 1,0,0 0,0,1" }, new[] { Attr(folder, "A", "DB_BLANK_TYPE"), Frame(folder, "A") });
                Assert.Equal("200,0,0 1,0,0 0,0,1", Frame(folder, "B"));
                Assert.Equal(new[] { "2", "0,600,0 0,0.866,-0.5 1,0,0" }, new[] { Attr(folder, "S", "DB_BLANK_TYPE"), Frame(folder, "S") });
                Assert.Equal("0,500,10 1,0,0 0,0,-1", Frame(folder, "F"));
                Assert.Null(GarviVioAddPiecePart.BomEntityCollection);
            }
        }

        [Fact]
        public void AuxiliaryBodiesPickedWithTheToggleOffAreTypedSoAndLeftOutOfTheCount()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\nblock B 200 0 0 60 60 60\nblock Y 800 0 0 30 30 30\nattr Y DB_BodyType 辅助件\n"))
            {
                var printed = Compare("toggle0=true\nbodySelect01=B\ntoggle0=false\nbodySelect01=Y,B\nok\n");
                Assert.Contains("bodySelect01 is not available", printed);
                Assert.Contains("bodySelect0 = A\n", printed.Replace("\r", ""));
                Assert.Equal(new[] { "辅助件", null, null }, new[] { "DB_BodyType", "DB_PART_QTY", "DB_BLANK_TYPE" }.Select(t => Attr(folder, "B", t)));
                Assert.Equal(new[] { "1", "1" }, new[] { "DB_PART_QTY", "DB_BLANK_TYPE" }.Select(t => Attr(folder, "A", t)));
            }
        }

        [Fact]
        public void WithoutSmartCorrectionOnlyOrdersAndPositionsAreWritten()
        {
            using (var folder = new UserFolder("block A 0 0 0 100 60 20\nblock B 200 0 0 100 60 20\n"))
            {
                Compare("ok\n", use: false);
                Assert.All("AB", n => Assert.Equal(new[] { "1", null, null }, new[] { "DB_BODYORDER", "DB_PART_QTY", "DB_BLANK_TYPE" }.Select(t => Attr(folder, n.ToString(), t))));
                Assert.True(new BodyAttribute(folder.Body("B")).PositionIsExist);
            }
        }

        [Fact]
        public void WithHoleRecognitionAPlatesZRunsAlongMostOfItsHoles()
        {
            const string plate = "block U 0 300 0 200 10 100\nhole U 50 300 50 0 1 0 8 5\nhole U 150 300 50 0 1 0 8 5\nhole U 100 310 20 0 -1 0 8 5\n";
            using (var folder = new UserFolder(plate))
            {
                Compare("ok\n");
                Assert.Equal("0,300,0 1,0,0 0,0,1", Frame(folder, "U"));
            }
            using (var folder = new UserFolder(plate))
            {
                Compare("ok\n", feature: 1);
                Assert.Equal("0,310,0 1,0,0 0,-1,0", Frame(folder, "U"));
            }
        }

        [Fact]
        public void TheDirectionRuleTurnsABlankSoItsLengthIsTheShorterOrTheLongerSide()
        {
            const string blocks = "block L 0 0 0 100 60 20\nblock W 200 0 0 60 100 30\n";
            using (var folder = new UserFolder(blocks))
            {
                Compare("ok\n", direction: -1);
                Assert.Equal(new[] { "0,60,0 0,-1,0 0,0,1", "200,0,0 1,0,0 0,0,1" }, new[] { Frame(folder, "L"), Frame(folder, "W") });
            }
            using (var folder = new UserFolder(blocks))
            {
                Compare("ok\n", direction: 1);
                Assert.Equal(new[] { "0,0,0 1,0,0 0,0,1", "200,100,0 0,-1,0 0,0,1" }, new[] { Frame(folder, "L"), Frame(folder, "W") });
            }
        }
    }
}
