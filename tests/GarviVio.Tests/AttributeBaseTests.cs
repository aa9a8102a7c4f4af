using System.Linq;
using MyNX.Numerics;
using NXOpen;
using OBRELIN.BOM;
using Xunit;

namespace GarviVio.Tests
{
    public class AttributeBaseTests
    {
        private const string Plate = "block P1 0 0 0 100 60 20\n";

        private static OBRELIN.BOM.BodyAttribute Entry(UserFolder folder) => new OBRELIN.BOM.BodyAttribute(folder.Part.Bodys().Single());

        [Fact]
        public void OrderAttributesReadEmptyAndDashAsUnset()
        {
            using (var folder = new UserFolder(Plate))
            {
                var entry = Entry(folder);
                Assert.Equal(-1, entry.SameBodyOrder);
                entry.SetStringAttribute(entry.AttributeObject, "DB_BODYORDER", "-");
                Assert.Equal(-1, entry.SameBodyOrder);
                entry.SameBodyOrder = 7;
                Assert.Equal(7, entry.SameBodyOrder);
            }
        }

        [Fact]
        public void FillAttributeMarksBlankTextAttributesAsUnset()
        {
            using (var folder = new UserFolder(Plate))
            {
                var entry = Entry(folder);
                entry.Customer = "ACME";
                entry.FillAttribute();
                Assert.Equal(new[] { "ACME", "-" }, new[] { entry.Customer, entry.Remarks });
            }
        }

        [Fact]
        public void BlankTypeIsInferredFromTheStockSizeWhenNotStored()
        {
            using (var folder = new UserFolder(Plate))
            {
                var entry = Entry(folder);
                Assert.Equal(OBRELIN.BOM.BodyAttribute.BlankTypes.Unknown, entry.BlankType);
                entry.BlankSize = "D30L50";
                Assert.Equal(OBRELIN.BOM.BodyAttribute.BlankTypes.Cylinder, entry.BlankType);
                entry.BlankSize = "100L60W20T";
                Assert.Equal(OBRELIN.BOM.BodyAttribute.BlankTypes.Box, entry.BlankType);
                entry.BlankType = OBRELIN.BOM.BodyAttribute.BlankTypes.Cylinder;
                Assert.Equal(OBRELIN.BOM.BodyAttribute.BlankTypes.Cylinder, entry.BlankType);
            }
        }

        [Fact]
        public void SizesAreParsedFromTheStockSizeAndStored()
        {
            using (var folder = new UserFolder(Plate))
            {
                var entry = Entry(folder);
                entry.BlankSize = "100L60.5W20T";
                Assert.Equal(new[] { "100", "60.5", "20" }, new[] { entry.SizeX, entry.SizeY, entry.SizeZ });
                Assert.Equal("60.5", folder.Part.Bodys().Single().GetStringUserAttribute("CPM_SIZE_Y", -1));

                entry.BlankSize = "D30L50";
                Assert.Equal("30", entry.SizeD);
                entry.BlankSize = "50L";
                Assert.Equal("50", entry.GetSizeD());
            }
        }

        [Fact]
        public void PositionRoundTripsThroughTheArrayAttribute()
        {
            using (var folder = new UserFolder(Plate))
            {
                var entry = Entry(folder);
                Assert.False(entry.PositionIsExist);
                Assert.Equal(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 }, entry.Position.Orientation.GetData());

                var turned = new CSys(new Point3(10, -20, 5.25), new Matrix3(new double[] { 0, 1, 0, -1, 0, 0, 0, 0, 1 }));
                entry.Position = turned;
                Assert.True(entry.PositionIsExist);
                Assert.Equal(turned.Origin.GetData(), entry.Position.Origin.GetData());
                Assert.Equal(turned.Orientation.GetData(), entry.Position.Orientation.GetData());

                // A stored orientation without its Z axis gets Z = X × Y.
                for (int i = 9; i < 12; i++) entry.SetStringAttribute("Position", "0", i);
                Assert.Equal(new double[] { 0, 0, 1 }, entry.Matrix.ZAxis.GetData());
            }
        }
    }
}
