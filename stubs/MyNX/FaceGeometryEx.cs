// Replacement of the MyNX helper library: more face queries: the parameter box, props at a raw (u, v), cylinder and
// cone data, and the faces and edges a face shares.
using System.Linq;
using MyNX.Numerics;

namespace NXOpen
{
    public class FaceUvBox
    {
        public double Umin { get; internal set; }
        public double Umax { get; internal set; }
        public double Vmin { get; internal set; }
        public double Vmax { get; internal set; }
    }

    /// <summary>A cylinder: a point on its axis (at the face's lower end along it), the axis and the radius.</summary>
    public class CylinderData
    {
        public Face Face { get; internal set; }
        public Point3 EndPoint { get; internal set; }
        public Vector3 Axis { get; internal set; }
        public double Radius { get; internal set; }
    }

    /// <summary>A cone: its axis, and the axis points at the face's two ends along it.</summary>
    public class ConeData
    {
        public Point3 TopPosition { get; internal set; }
        public Point3 BottomPoint { get; internal set; }

        public Axis3 GetAxis() => new Axis3(BottomPoint, TopPosition - BottomPoint);
    }

    public static partial class FaceEx
    {
        public static FaceUvBox AskFaceUvBox(this Face face)
        {
            face.UvBox(out double u0, out double u1, out double v0, out double v1);
            return new FaceUvBox { Umin = u0, Umax = u1, Vmin = v0, Vmax = v1 };
        }

        /// <summary>The face's point and normal at a raw (u, v), within AskFaceUvBox.</summary>
        public static FaceProps AskFaceProps(this Face face, double u, double v)
        {
            double[] point = new double[3], d = new double[3], normal = new double[3], radii = new double[2];
            SessionEx.GetUFSession().Modl.AskFaceProps(face.Tag, new[] { u, v }, point, d, d, d, d, normal, radii);
            return new FaceProps { Point = new Point3(point), UnitFaceNormal = new Vector3(normal), Radii = radii };
        }

        public static CylinderData AskCylinderData(this Face face)
        {
            if (face.SolidFaceType != Face.FaceType.Cylindrical) throw new NXException("The face is no cylinder");
            AxisEnds(face, out var low, out _);
            return new CylinderData { Face = face, EndPoint = low, Axis = face.Direction, Radius = face.Radius };
        }

        public static ConeData AskConeData(this Face face)
        {
            if (face.SolidFaceType != Face.FaceType.Conical) throw new NXException("The face is no cone");
            AxisEnds(face, out var low, out var high);
            return new ConeData { BottomPoint = low, TopPosition = high };
        }

        /// <summary>The points of the face's axis at its two ends along it.</summary>
        private static void AxisEnds(Face face, out Point3 low, out Point3 high)
        {
            face.Extent(face.Direction, out double lo, out double hi);
            var at = face.Origin.Minus(new Point3d()).Dot(face.Direction);
            low = face.Origin.Plus(face.Direction.Times(lo - at));
            high = face.Origin.Plus(face.Direction.Times(hi - at));
        }

        /// <summary>The faces sharing an edge with the face.</summary>
        public static Face[] AskAdjacFaces(this Face face) => face.Edges.SelectMany(e => e.Faces).Where(f => f != face).Distinct().ToArray();

        public static Edge[] AskSharedEdges(this Face face, Face other) => face.Edges.Intersect(other.Edges).ToArray();
    }
}
