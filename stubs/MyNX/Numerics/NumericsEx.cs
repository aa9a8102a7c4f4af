// Replacement of the MyNX helper library (MyNX.Numerics): angles and square-ness of vectors, products of
// orientations, and points seen from a frame or a plane.
using System;

namespace MyNX.Numerics
{
    public static class NumericsEx
    {
        public static bool IsPerpendicular(this Vector3 a, Vector3 b) => Math.Abs(a.Unitize().Dot(b.Unitize())) < 1e-6;

        /// <summary>The angle between the two, from 0 to π.</summary>
        public static double AskAngleBetween(this Vector3 a, Vector3 b) => Math.Atan2(a.Cross(b).Magnitude, a.Dot(b));

        /// <summary>The angle from a to b turning right-handed about refAxis, from 0 to 2π (UF_VEC3_angle_between).</summary>
        public static double AskAngleBetween(this Vector3 a, Vector3 b, Vector3 refAxis)
        {
            double angle = a.AskAngleBetween(b);
            return a.Cross(b).Dot(refAxis) < 0 ? 2 * Math.PI - angle : angle;
        }

        /// <summary>The product a·b of the two orientations (rows the axes).</summary>
        public static Matrix3 Multiply(this Matrix3 a, Matrix3 b)
        {
            double[] x = a.GetData(), y = b.GetData(), r = new double[9];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    r[3 * i + j] = x[3 * i] * y[j] + x[3 * i + 1] * y[3 + j] + x[3 * i + 2] * y[6 + j];
            return new Matrix3(r);
        }

        /// <summary>The point's coordinates in the frame.</summary>
        public static Point3 ToWcs(this Point3 point, CSys csys)
        {
            var v = point - csys.Origin;
            return new Point3(v.Dot(csys.XAxis), v.Dot(csys.YAxis), v.Dot(csys.ZAxis));
        }

        /// <summary>The signed distance of the point from the plane through planePoint with that normal.</summary>
        public static double AskDistance(this Point3 point, Point3 planePoint, Vector3 normal) => (point - planePoint).Dot(normal.Unitize());

        /// <summary>A unit vector perpendicular to this one, the X axis UF_MTX3_initialize_z picks for it.</summary>
        public static Vector3 AskPerpendicular(this Vector3 vector) => Matrix3.UF_MTX3_initialize_z(vector).XAxis;
    }
}
