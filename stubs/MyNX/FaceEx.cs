// Replacement of the MyNX helper library: face queries (data through UF, props at a point).
using MyNX.Numerics;

namespace NXOpen
{
    /// <summary>UF_MODL_ask_face_data: the face type code, a point and the normal (plane) or axis direction.</summary>
    public class FaceData
    {
        public int Type { get; internal set; }
        public Point3 Point { get; internal set; }
        public Vector3 Direction { get; internal set; }
    }

    /// <summary>UF_MODL_ask_face_props at one point: the point and the unit outward normal.</summary>
    public class FaceProps
    {
        public Point3 Point { get; internal set; }
        public Vector3 UnitFaceNormal { get; internal set; }
        /// <summary>The two principal radii of curvature (0 where flat).</summary>
        public double[] Radii { get; internal set; }
    }

    public static partial class FaceEx
    {
        /// <summary>The face's point and normal at (u, v), each from 0 to 1 over the face's parameter range.</summary>
        public static FaceProps AskFaceProps2(this Face face, double u, double v)
        {
            face.Props(u, v, out Point3d point, out Vector3d normal);
            return new FaceProps { Point = point, UnitFaceNormal = normal, Radii = face.Radii() };
        }

        /// <summary>The face's point and normal at the middle of its parameter range.</summary>
        public static FaceProps AskFaceProps2(this Face face) => AskFaceProps2(face, 0.5, 0.5);

        public static FaceData AskFaceData(this Face face)
        {
            double[] point = new double[3], dir = new double[3], box = new double[6];
            SessionEx.GetUFSession().Modl.AskFaceData(face.Tag, out int type, point, dir, box, out _, out _, out _);
            return new FaceData { Type = type, Point = new Point3(point), Direction = new Vector3(dir) };
        }
    }
}
