// Stand-in for the NX host (NXOpen.dll): points, vectors and a small B-rep of bodies, faces and edges.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NXOpen
{
    public struct Point3d
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        internal Vector3d Minus(Point3d b) => new Vector3d(X - b.X, Y - b.Y, Z - b.Z);
        internal Point3d Plus(Vector3d v) => new Point3d(X + v.X, Y + v.Y, Z + v.Z);
    }

    public struct Vector3d
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        internal Vector3d Times(double s) => new Vector3d(s * X, s * Y, s * Z);
        internal Vector3d Plus(Vector3d v) => new Vector3d(X + v.X, Y + v.Y, Z + v.Z);
        internal double Dot(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        internal Vector3d Cross(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        internal Vector3d Unit() => Times(1 / Math.Sqrt(Dot(this)));
    }

    public partial class Body : DisplayableObject
    {
        internal Body(BasePart owningPart) : base(owningPart) { }
        internal override int UFType => UF.UFConstants.UF_solid_type;

        internal readonly List<Face> Faces = new List<Face>();
        internal readonly List<Edge> Edges = new List<Edge>();

        public bool IsOccurrence => false;

        public Face[] GetFaces() => Faces.ToArray();
        public Edge[] GetEdges() => Edges.ToArray();

        /// <summary>A box from a corner and three edge vectors, with its six planar faces and twelve edges.</summary>
        internal static Body Block(BasePart part, Point3d corner, Vector3d x, Vector3d y, Vector3d z)
        {
            var body = new Body(part);
            var p = new Point3d[8];
            for (int i = 0; i < 8; i++)
                p[i] = corner.Plus(x.Times(i & 1).Plus(y.Times((i >> 1) & 1)).Plus(z.Times((i >> 2) & 1)));
            // Each face as four corner indices going round it, counter-clockwise seen from outside.
            int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            var edges = new Dictionary<int, Edge>();
            foreach (var q in quads)
            {
                var normal = p[q[1]].Minus(p[q[0]]).Cross(p[q[3]].Minus(p[q[0]])).Unit();
                var face = new Face(body, Face.FaceType.Planar, p[q[0]], normal, 0);
                for (int k = 0; k < 4; k++)
                {
                    int a = q[k], b = q[(k + 1) % 4], key = Math.Min(a, b) * 8 + Math.Max(a, b);
                    if (!edges.TryGetValue(key, out var edge))
                        edges.Add(key, edge = new Edge(body, Edge.EdgeType.Linear, p[a], p[b]));
                    edge.Faces.Add(face);
                    face.Edges.Add(edge);
                }
            }
            return body;
        }
    }

    public partial class Face : DisplayableObject
    {
        public enum FaceType { Planar, Cylindrical, Conical, SurfaceOfRevolution, Parametric, Offset }

        internal Face(Body body, FaceType type, Point3d origin, Vector3d direction, double radius) : base(null)
        {
            Body = body;
            SolidFaceType = type;
            Origin = origin;
            Direction = direction;
            Radius = radius;
            body.Faces.Add(this);
        }

        internal override int UFType => UF.UFConstants.UF_solid_type;
        internal override int UFSubtype => UF.UFConstants.UF_solid_face_subtype;

        internal readonly Body Body;
        /// <summary>Plane: a point and the unit outward normal. Cylinder: a point on the axis, the axis and the radius.</summary>
        internal readonly Point3d Origin;
        internal readonly Vector3d Direction;
        internal readonly double Radius;
        internal readonly List<Edge> Edges = new List<Edge>();

        public FaceType SolidFaceType { get; }

        public Body GetBody() => Body;
        public Edge[] GetEdges() => Edges.ToArray();

        /// <summary>UF_MODL_ask_point_containment on a planar face: 1 inside, 2 outside, 3 on its boundary.</summary>
        internal int Containment(Point3d point, double tol = 1e-6)
        {
            if (SolidFaceType != FaceType.Planar || Math.Abs(point.Minus(Origin).Dot(Direction)) > tol) return 2;
            if (Edges.Any(e => e.Distance(point) <= tol)) return 3;
            // A ray in the plane crosses the face's loops (outer and inner) an odd number of times from inside.
            var u = Perpendicular(Direction);
            var ray = u.Times(Math.Cos(0.3137)).Plus(Direction.Cross(u).Times(Math.Sin(0.3137)));
            return Edges.Sum(e => e.Crossings(point, ray)) % 2 == 1 ? 1 : 2;
        }
    }

    public partial class Edge : DisplayableObject
    {
        public enum EdgeType { Linear, Circular }

        internal Edge(Body body, EdgeType type, Point3d start, Point3d end) : base(null)
        {
            SolidEdgeType = type;
            Start = start;
            End = end;
            body.Edges.Add(this);
        }

        internal override int UFType => UF.UFConstants.UF_solid_type;
        internal override int UFSubtype => UF.UFConstants.UF_solid_edge_subtype;

        internal readonly Point3d Start, End;
        internal readonly List<Face> Faces = new List<Face>();

        public EdgeType SolidEdgeType { get; }

        public void GetVertices(out Point3d vertex1, out Point3d vertex2)
        {
            vertex1 = Start;
            vertex2 = End;
        }

        public Face[] GetFaces() => Faces.ToArray();
    }
}
