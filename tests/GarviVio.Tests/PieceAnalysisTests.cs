using MyNX.Numerics;
using NXOpen;
using OBRELIN.BOM;
using OBRELIN.BOM.BOM;
using Xunit;

namespace GarviVio.Tests
{
    public class PieceAnalysisTests
    {
        private const string Parts = "block P 0 0 0 100 60 20\nhole P 20 15 20 0 0 -1 10 100\nhole P 50 30 20 0 0 -1 6 100\nhole P 80 45 20 0 0 -1 6 100\n"
            + "shaft S 200 0 0 0 0 1 30 10 20 40\nshaft R 300 0 0 0 0 1 6 25\n";

        private static PieceAnalysis Analysis(UserFolder folder, string name, int referenceCSys = 2) =>
            new PieceAnalysis(new[] { folder.Body(name) }, new CSys(), new PiecePart { ReferenceCSYS = referenceCSys });

        [Fact]
        public void SizeTemplatesGiveBoxCylinderAndHoleSizesWithOffsetsStepsConditionsAndInches()
        {
            using (var folder = new UserFolder(Parts))
            {
                Assert.Equal("100*60*20", Analysis(folder, "P").CalculateSize("<X>*<Y>*<Z>"));
                Assert.Equal("105*59.5*21", Analysis(folder, "P").CalculateSize(" <X+2:5>*<Y-0.5>*<Z:3> "));
                Assert.Equal("30*50 30*10 20*40 d20", Analysis(folder, "S").CalculateSize("<D>*<L> <D1>*<L1> <D2>*<L2> d<d1>"));
                Assert.Equal("10*20 6 6 <D1>", Analysis(folder, "P").CalculateSize("<ND1>*<NL1> <nd1> <ND3> <D1>"));
                const string list = "{{X}>50 & {NDCount}==3@PL<X>*<Y>; ({X}>150 | {D}==30)@RB<D>*<L>; <X>}";
                Assert.Equal("PL100*60", Analysis(folder, "P").CalculateSize(list));
                Assert.Equal("RB30*50", Analysis(folder, "S").CalculateSize(list));
                Assert.Equal("6", Analysis(folder, "R").CalculateSize(list));
                Assert.Equal("SC_1/4-20UNC*25 '7'", Analysis(folder, "R").CalculateSize("SC_'M<D>'*<L> '7'"));
            }
        }

        [Fact]
        public void EachPlaceholderTakesItsOwnModifierMultiplyAndDivideIncluded()
        {
            using (var folder = new UserFolder(Parts))
            {
                Assert.Equal("200*15 100*110", Analysis(folder, "P").CalculateSize("<X*2>*<Y/4> <X>*<X+10>"));
                Assert.Equal("30*35 60", Analysis(folder, "S").CalculateSize("<D1>*<D1+5> <D1*2>"));
            }
        }

        [Fact]
        public void PinSizesComeFromTheirOwnBodyAndLeaveTheFrameAsItWas()
        {
            // Q: a square pin, a 12 x 4 blade under a head of 10. E, F: ejector pins of three steps.
            using (var folder = new UserFolder("block Q -6 -2 5 12 4 50\nshaft Q 0 0 0 0 0 1 10 5\n"
                + "shaft E 0 50 0 0 0 1 20 5 10 50 8 30\nshaft F 50 50 0 0 0 1 12 3 6 20 4 10\n" + Parts))
            {
                var pin = Analysis(folder, "Q");
                Assert.Equal("12*4*5 12*10", pin.CalculateSize("<SqrtEjPin.L>*<SqrtEjPin.W>*<SqrtEjPin.TL> <X>*<Y>"));
                Assert.Equal("12*10", pin.CalculateSize("<X>*<Y>"));
                var pins = new PieceAnalysis(new[] { folder.Body("E"), folder.Body("F") }, new CSys(), new PiecePart());
                Assert.Equal("55 23 10", pins.CalculateSize("<EjPin.TL> <SEjPin.TL> <SStopPin.S>"));
                Assert.Equal("<SqrtEjPin.L>", Analysis(folder, "S").CalculateSize("<SqrtEjPin.L>"));
            }
        }

        [Fact]
        public void OrientationPutsXAlongTheLongerSideAndTellsABoxFromATurnedBlank()
        {
            // B lies turned in the XY plane, 40 along (0.6, 0.8) and 100 along (-0.8, 0.6).
            using (var folder = new UserFolder("block B 0 0 0 40 100 20 0.6 0.8 0 -0.8 0.6 0\nhole B -40 40 20 0 0 -1 8 100\n" + Parts))
            {
                var block = Analysis(folder, "B");
                block.ReferenceCSys = block.CalculateOrientation();
                Assert.True(block.ReferenceCSys.XAxis.IsParallel(new Vector3(-0.8, 0.6, 0)));
                Assert.Equal("100*40*20", block.CalculateSize("<X>*<Y>*<Z>"));
                Assert.Equal(BodyAttribute.BlankTypes.Box, new BodyAttribute(block.Body).BlankType);

                var shaft = Analysis(folder, "S");
                shaft.ReferenceCSys = shaft.CalculateOrientation();
                Assert.Equal(BodyAttribute.BlankTypes.Cylinder, new BodyAttribute(shaft.Body).BlankType);
                Assert.Equal("(200, 0, 0) (0, 0, 1)", $"{shaft.ReferenceCSys.Origin} {shaft.ReferenceCSys.ZAxis}");
                Assert.Equal("30*50", shaft.CalculateSize("<D>*<L>"));
            }
        }

        [Fact]
        public void LiftModeWithoutLongSideFacesGivesTheDefaultFrame()
        {
            using (var folder = new UserFolder(Parts))
            {
                var frame = Analysis(folder, "S", PiecePart.ReferenceCSYSs.Lift).CalculateOrientation();
                Assert.Equal("(0, 0, 0) (1, 0, 0) (0, 0, 1)", $"{frame.Origin} {frame.XAxis} {frame.ZAxis}");
            }
        }
    }
}
