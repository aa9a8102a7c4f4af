// Replacement of the MyNX helper library: a planar face as its point and normal, and a cylindrical face as its
// axis, radius and the axis points at its two ends.
using MyNX.Numerics;
using NXOpen;

namespace MyNX
{
    public class PlanarFace
    {
        public PlanarFace(Face face)
        {
            var props = face.AskFaceProps2();
            Position = props.Point;
            Normal = props.UnitFaceNormal;
        }

        public Point3 Position { get; }
        public Vector3 Normal { get; }
    }

    public class CylindricalFace
    {
        public CylindricalFace(Face face)
        {
            var data = face.AskCylinderData();
            face.Extent(face.Direction, out double low, out double high);
            Axis = data.Axis;
            Radius = data.Radius;
            Height = high - low;
            BottomPoint = data.EndPoint;
            TopPoint = data.EndPoint + Axis * Height;
        }

        public Vector3 Axis { get; }
        public double Radius { get; }
        public double Height { get; }
        /// <summary>A point on the axis: its lower end.</summary>
        public Point3 Position => BottomPoint;
        public Point3 BottomPoint { get; }
        public Point3 TopPoint { get; }
    }
}
