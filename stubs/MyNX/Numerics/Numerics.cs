// Replacement of the MyNX helper library (MyNX.Numerics): points, vectors, orientation matrices, frames and planes.
using System;
using System.Linq;
using NXOpen;

namespace MyNX.Numerics
{
    public class Point3
    {
        public Point3() { }
        public Point3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double[] GetData() => new[] { X, Y, Z };

        public double AskDistance(Point3 other) => (this - other).Magnitude;

        public Point3 Move(Vector3 direction, double distance)
        {
            var step = direction.Unitize().Scale(distance);
            return new Point3(X + step.X, Y + step.Y, Z + step.Z);
        }

        public static Vector3 operator -(Point3 a, Point3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3 operator -(Point3 p, Vector3 v) => new Point3(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static implicit operator double[](Point3 p) => p.GetData();

        public static implicit operator Point3(Point3d p) => new Point3(p.X, p.Y, p.Z);
        public static implicit operator Point3d(Point3 p) => new Point3d(p.X, p.Y, p.Z);

        public static Point3 operator +(Point3 p, Vector3 v) => new Point3(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public class Vector3
    {
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }
        /// <summary>The vector from one point to another.</summary>
        public Vector3(Point3 from, Point3 to) : this(to.X - from.X, to.Y - from.Y, to.Z - from.Z) { }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double Magnitude => Math.Sqrt(Dot(this));

        public double Dot(Vector3 v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3 Cross(Vector3 v) => new Vector3(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public Vector3 Scale(double s) => new Vector3(s * X, s * Y, s * Z);
        public Vector3 Negated() => Scale(-1);
        public Vector3 Unitize() => IsZero() ? new Vector3(0, 0, 0) : Scale(1 / Magnitude);
        public bool IsZero() => Magnitude < 1e-10;
        /// <summary>Along the same line, either way.</summary>
        public bool IsParallel(Vector3 v) => Unitize().Cross(v.Unitize()).Magnitude < 1e-6;
        /// <summary>Along the same line, the other way.</summary>
        public bool IsNegated(Vector3 v) => IsParallel(v) && Dot(v) < 0;
        public double[] GetData() => new[] { X, Y, Z };

        /// <summary>The cross product.</summary>
        public static Vector3 operator *(Vector3 a, Vector3 b) => a.Cross(b);
        public static Vector3 operator *(Vector3 v, double s) => v.Scale(s);
        public static Vector3 operator -(Vector3 v) => v.Negated();

        /// <summary>Equal when equal to six decimals (a key for grouping directions).</summary>
        public override bool Equals(object obj) => obj is Vector3 v && Math.Round(X, 6) == Math.Round(v.X, 6) && Math.Round(Y, 6) == Math.Round(v.Y, 6) && Math.Round(Z, 6) == Math.Round(v.Z, 6);
        public override int GetHashCode() => (Math.Round(X, 6) + 0.0).GetHashCode() ^ (Math.Round(Y, 6) + 0.0).GetHashCode() * 31 ^ (Math.Round(Z, 6) + 0.0).GetHashCode() * 961;

        public static implicit operator double[](Vector3 v) => v.GetData();
        public static implicit operator Vector3(Vector3d v) => new Vector3(v.X, v.Y, v.Z);
        public static explicit operator Vector3d(Vector3 v) => new Vector3d(v.X, v.Y, v.Z);

        /// <summary>Equal as Equals has it; null only to null.</summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    /// <summary>An orientation: its rows are the X, Y and Z axes.</summary>
    public class Matrix3
    {
        public Matrix3(double[] data)
        {
            XAxis = new Vector3(data[0], data[1], data[2]);
            YAxis = new Vector3(data[3], data[4], data[5]);
            ZAxis = new Vector3(data[6], data[7], data[8]);
        }
        /// <summary>Z is X × Y.</summary>
        public Matrix3(Vector3 x, Vector3 y) : this(x, y, x.Cross(y)) { }
        public Matrix3(Vector3 x, Vector3 y, Vector3 z) : this(x.GetData().Concat(y.GetData()).Concat(z.GetData()).ToArray()) { }

        /// <summary>An orientation with the given Z, as UF_MTX3_initialize_z makes it.</summary>
        public static Matrix3 UF_MTX3_initialize_z(Vector3 z)
        {
            var data = new double[9];
            SessionEx.GetUFSession().Mtx3.InitializeZ(z.GetData(), data);
            return new Matrix3(data);
        }

        public static implicit operator Matrix3(Matrix3x3 m) => new Matrix3(new[] { m.Xx, m.Xy, m.Xz, m.Yx, m.Yy, m.Yz, m.Zx, m.Zy, m.Zz });

        public Vector3 XAxis { get; set; }
        public Vector3 YAxis { get; set; }
        public Vector3 ZAxis { get; set; }

        public double[] GetData() => new[] { XAxis.X, XAxis.Y, XAxis.Z, YAxis.X, YAxis.Y, YAxis.Z, ZAxis.X, ZAxis.Y, ZAxis.Z };

        /// <summary>An orientation with the given X: Y and Z are Z's and X's of UF_MTX3_initialize_z(X) moved round.</summary>
        public static Matrix3 UF_MTX3_initialize_x(Vector3 x)
        {
            var z = UF_MTX3_initialize_z(x);
            return new Matrix3(z.ZAxis, z.XAxis, z.YAxis);
        }

        /// <summary>The rotation by the angle (radians, right-handed) about the axis, as the rows of the turned X, Y and Z.</summary>
        public static Matrix3 UF_MTX3_rotate_about_axis(Vector3 axis, double angle)
        {
            var a = axis.Unitize();
            Func<Vector3, Vector3> turn = v =>
            {
                Vector3 c = v.Scale(Math.Cos(angle)), s = a.Cross(v).Scale(Math.Sin(angle)), along = a.Scale(a.Dot(v) * (1 - Math.Cos(angle)));
                return new Vector3(c.X + s.X + along.X, c.Y + s.Y + along.Y, c.Z + s.Z + along.Z);
            };
            return new Matrix3(turn(new Vector3(1, 0, 0)), turn(new Vector3(0, 1, 0)), turn(new Vector3(0, 0, 1)));
        }

        public static implicit operator Matrix3x3(Matrix3 m) => new Matrix3x3 { Xx = m.XAxis.X, Xy = m.XAxis.Y, Xz = m.XAxis.Z, Yx = m.YAxis.X, Yy = m.YAxis.Y, Yz = m.YAxis.Z, Zx = m.ZAxis.X, Zy = m.ZAxis.Y, Zz = m.ZAxis.Z };
    }

    /// <summary>A coordinate system: an origin and an orientation (absolute by default).</summary>
    public class CSys
    {
        public CSys() : this(new Point3(), new Matrix3(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 })) { }
        public CSys(Point3 origin, Matrix3 orientation) { Origin = origin; Orientation = orientation; }
        public CSys(Point3 origin, Vector3 x, Vector3 y, Vector3 z) : this(origin, new Matrix3(x, y, z)) { }

        public Point3 Origin { get; set; }
        public Matrix3 Orientation { get; set; }

        public Vector3 XAxis => Orientation.XAxis;
        public Vector3 YAxis => Orientation.YAxis;
        public Vector3 ZAxis => Orientation.ZAxis;

        /// <summary>Z is X × Y.</summary>
        public CSys(Point3 origin, Vector3 x, Vector3 y) : this(origin, new Matrix3(x, y)) { }

        /// <summary>The same origin and axes, to six decimals.</summary>
        public override bool Equals(object obj) => obj is CSys other && new Vector3(Origin.X, Origin.Y, Origin.Z).Equals(new Vector3(other.Origin.X, other.Origin.Y, other.Origin.Z))
            && XAxis.Equals(other.XAxis) && YAxis.Equals(other.YAxis) && ZAxis.Equals(other.ZAxis);
        public override int GetHashCode() => XAxis.GetHashCode() ^ ZAxis.GetHashCode();

        /// <summary>This frame moved by the rigid motion that takes <paramref name="from"/> onto <paramref name="to"/>.</summary>
        public CSys Transform(CSys from, CSys to)
        {
            Func<Vector3, double[]> turn = v => new[] { 0, 1, 2 }.Select(i => to.XAxis.GetData()[i] * v.Dot(from.XAxis) + to.YAxis.GetData()[i] * v.Dot(from.YAxis) + to.ZAxis.GetData()[i] * v.Dot(from.ZAxis)).ToArray();
            var origin = turn(Origin - from.Origin);
            return new CSys(new Point3(to.Origin.X + origin[0], to.Origin.Y + origin[1], to.Origin.Z + origin[2]), new Matrix3(turn(XAxis).Concat(turn(YAxis)).Concat(turn(ZAxis)).ToArray()));
        }

        public static explicit operator CSys(NXOpen.CartesianCoordinateSystem csys) => new CSys(csys.Origin, csys.Orientation.Element);
    }

    /// <summary>A plane through a point: Normal·p + Distance·|Normal| = 0.</summary>
    public class Plane3
    {
        public Plane3(Vector3 normal, Point3 point) { Normal = normal; Point = point; }

        public Vector3 Normal { get; }
        public Point3 Point { get; }

        public double Distance => Normal == null || Point == null ? double.NaN : -Normal.Dot(new Vector3(Point.X, Point.Y, Point.Z)) / Normal.Magnitude;
    }
}
