using System;
using System.Linq;
using MyNX.Numerics;
using OBRELIN.BOM.ProjectManagement;
using Xunit;

namespace GarviVio.Tests
{
    public class OBRELINHoleValidationTests
    {
        private static string Xyz(double x, double y, double z) => FormattableString.Invariant($"{Math.Round(x, 3) + 0.0},{Math.Round(y, 3) + 0.0},{Math.Round(z, 3) + 0.0}");

        [Fact]
        public void ThroughBlindAndCounterboredHolesAreReadWithTheirClearanceAndTapDrillSizes()
        {
            // A 20 thick plate: a 9 through hole and a 5×12 blind hole from the top, an 11×6.5 counterbore from below
            // with a 6.6 hole on through it.
            using (var folder = new UserFolder("block P 0 0 0 100 60 20\nhole P 20 30 20 0 0 -1 9 30\nhole P 50 30 20 0 0 -1 5 12\nhole P 80 30 0 0 0 1 11 6.5 6.6 30\n"))
            {
                var holes = new OBRELINHoleValidation(folder.Part.Bodies.ToArray()).Holes.Single().Holes.Select(h =>
                {
                    var f = h.ProgressHole.DetailDefine.FeatureHole;
                    var steps = string.Join(" ", f.HoleSteps.Select(s => FormattableString.Invariant($"{s.Diameter}x{s.Depth}/{s.Height}")));
                    return FormattableString.Invariant($"D{f.Diameter} {f.TotalDepth} {(f.IsPocket ? "pocket" : "through")} {steps} at {Xyz(h.Position.X, h.Position.Y, h.Position.Z)} ") +
                        $"z {Xyz(h.Orientation.ZAxis.X, h.Orientation.ZAxis.Y, h.Orientation.ZAxis.Z)} {h.ScrewClearanceStandard?.ThreadSize}/{h.ThreadedStandard?.Size} {h.Text}";
                });
                Assert.Equal(new[]
                {
                    "D5 12 pocket 5x12/12 at 50,30,20 z 0,0,1 /M6 D5.00 * 12.00",
                    "D6.6 20 through 11x6.5/6.5 6.6x20/13.5 at 80,30,20 z 0,0,1 M6/ D6.60 沉11.00*6.50",
                    "D9 20 through 9x20/20 at 20,30,20 z 0,0,1 M8/ D9.00",
                }, holes);
            }
        }

        [Fact]
        public void ABodyWithoutHolesHasNone()
        {
            // A round bar with a hex socket in its end: neither its outside nor the socket is a hole.
            using (var folder = new UserFolder("shaft S 0 0 0 0 0 1 20 30\nhexsocket S 0 0 30 0 0 -1 8 6\n"))
            {
                Assert.Empty(new OBRELINHoleValidation(folder.Part.Bodies.ToArray()).Holes);
            }
        }

        [Fact]
        public void AHoleTurnedRoundByMaterialPastItsOpeningTakesItsDeepestBoreFromTheNewOpening()
        {
            // A spool: an 8 then 5 hole through the lower flange, opening under the upper one, is read from below.
            using (var folder = new UserFolder("shaft S 0 0 0 0 0 1 60 10 20 10 60 10\nhole S 20 0 10 0 0 -1 8 4 5 30\n"))
            {
                var f = new OBRELINHoleValidation(folder.Part.Bodies.ToArray()).Holes.Single().Holes.Single().ProgressHole.DetailDefine.FeatureHole;
                Assert.Equal((true, 12.5), (f.IsSpecialPocket, f.OnlyDepth));
            }
        }

        [Fact]
        public void RecognizingHolesGivesBackTheCallersOrthogonalSetting()
        {
            using (var folder = new UserFolder("block P 0 0 0 100 60 20\nhole P 20 30 20 0 0 -1 9 30\n"))
            {
                var factory = new OBRELIN.BOM.FaceRecognition.UpFaceRecognitionFactroy { IsOrthogonal = false };
                Assert.Single(factory.RecognizeHoles(folder.Body("P")));
                Assert.False(factory.IsOrthogonal);
            }
        }
    }
}
