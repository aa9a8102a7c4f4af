// Stand-in for the NX host (NXOpen.dll): circular edges, cylinders and cones, the edge and face geometry the
// queries use, and the solids of the part file: shafts, and holes and hex sockets cut into a body.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NXOpen
{
    public partial class Edge
    {
        /// <summary>A circular edge: centre, unit axis and radius; its one vertex is both Start and End.</summary>
        internal Point3d Centre;
        internal Vector3d Axis;
        internal double Radius;
        /// <summary>The faces meet at more than 180° on the material side (as along the floor of a pocket).</summary>
        internal bool Concave;

        internal double Length => SolidEdgeType == EdgeType.Circular ? 2 * Math.PI * Radius : Math.Sqrt(End.Minus(Start).Dot(End.Minus(Start)));

        /// <summary>The least and greatest of p·dir over the edge.</summary>
        internal void Extent(Vector3d dir, out double min, out double max)
        {
            double a = Start.Minus(new Point3d()).Dot(dir), b = End.Minus(new Point3d()).Dot(dir);
            if (SolidEdgeType == EdgeType.Circular)
            {
                double along = Axis.Dot(dir), r = Radius * Math.Sqrt(Math.Max(0, dir.Dot(dir) - along * along));
                a = Centre.Minus(new Point3d()).Dot(dir) - r;
                b = a + 2 * r;
            }
            min = Math.Min(a, b);
            max = Math.Max(a, b);
        }

        internal double Distance(Point3d p)
        {
            if (SolidEdgeType == EdgeType.Circular)
            {
                var w = p.Minus(Centre);
                double h = w.Dot(Axis), rho = Math.Sqrt(Math.Max(0, w.Dot(w) - h * h));
                return Math.Sqrt((rho - Radius) * (rho - Radius) + h * h);
            }
            var d = End.Minus(Start);
            double t = Math.Max(0, Math.Min(1, p.Minus(Start).Dot(d) / d.Dot(d)));
            var off = p.Minus(Start.Plus(d.Times(t)));
            return Math.Sqrt(off.Dot(off));
        }

        /// <summary>How many times the ray p + t·ray (t &gt; 0, in the edge's plane) crosses the edge.</summary>
        internal int Crossings(Point3d p, Vector3d ray)
        {
            if (SolidEdgeType == EdgeType.Circular)
            {
                var w = p.Minus(Centre);
                double b = ray.Dot(w), disc = b * b - (w.Dot(w) - Radius * Radius);
                return disc <= 0 ? 0 : (-b - Math.Sqrt(disc) > 0 ? 1 : 0) + (-b + Math.Sqrt(disc) > 0 ? 1 : 0);
            }
            var d = End.Minus(Start);
            var n = ray.Cross(d);
            double nn = n.Dot(n);
            if (nn < 1e-18) return 0;
            var ap = Start.Minus(p);
            double t = ap.Cross(d).Dot(n) / nn, s = ap.Cross(ray).Dot(n) / nn;
            return t > 0 && s >= 0 && s <= 1 ? 1 : 0;
        }
    }

    public partial class Face
    {
        /// <summary>Cylinder: 1 when the normal points away from the axis (a shaft), -1 toward it (a hole).</summary>
        internal int NormDir = 1;

        /// <summary>A unit vector perpendicular to z, as UF_MTX3_initialize_z picks the X axis.</summary>
        internal static Vector3d Perpendicular(Vector3d z)
        {
            var m = new double[9];
            new UF.UFMtx3().InitializeZ(new[] { z.X, z.Y, z.Z }, m);
            return new Vector3d(m[0], m[1], m[2]);
        }

        internal void Extent(Vector3d dir, out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            foreach (var edge in Edges)
            {
                edge.Extent(dir, out double a, out double b);
                min = Math.Min(min, a);
                max = Math.Max(max, b);
            }
        }

        /// <summary>
        /// The point and unit outward normal at (u, v), each running from 0 to 1 over the face: on a plane along its
        /// first straight edge and across it, on a cylinder once round the axis and along it.
        /// </summary>
        internal void Props(double u, double v, out Point3d point, out Vector3d normal)
        {
            Frame(out var x, out var y);
            var origin = Origin.Minus(new Point3d());
            Extent(Direction, out double lo, out double hi);
            if (SolidFaceType == FaceType.Cylindrical)
            {
                normal = x.Times(Math.Cos(2 * Math.PI * u)).Plus(y.Times(Math.Sin(2 * Math.PI * u)));
                point = Origin.Plus(Direction.Times(lo + v * (hi - lo) - origin.Dot(Direction))).Plus(normal.Times(Radius));
                normal = normal.Times(NormDir);
                return;
            }
            Extent(x, out double x0, out double x1);
            Extent(y, out double y0, out double y1);
            point = Origin.Plus(x.Times(x0 + u * (x1 - x0) - origin.Dot(x))).Plus(y.Times(y0 + v * (y1 - y0) - origin.Dot(y)));
            normal = Direction;
        }
    }

    public partial class Body
    {
        public bool IsSheetBody => false;

        /// <summary>
        /// The part file's <c>shaft NAME x y z ax ay az d1 l1 [d2 l2 ...]</c> (a new body of coaxial steps from the
        /// point along the axis, or steps joined to the body NAME when there is one, as a pin's head to its blade),
        /// <c>hole NAME x y z ax ay az d1 l1 [d2 l2 ...]</c> and <c>hexsocket NAME x y z ax ay az
        /// s depth</c> (cut into body NAME from the point on one of its planar faces, along the axis into it). A hole's
        /// last step ends at the first face it reaches (a through hole), else in a flat floor. A step of negative length
        /// is a cone to the next step's diameter (a countersunk head).
        /// </summary>
        internal static void Read(Part part, Dictionary<string, NXObject> named, string[] words, double[] n)
        {
            var start = new Point3d(n[0], n[1], n[2]);
            var axis = new Vector3d(n[3], n[4], n[5]).Unit();
            if (words[0] == "shaft")
            {
                var shaft = named.TryGetValue(words[1], out var joined) ? (Body)joined : new Body(part) { Name = words[1] };
                named[words[1]] = shaft;
                shaft.Steps(new Face(shaft, Face.FaceType.Planar, start, axis.Times(-1), 0), start, axis, n.Skip(6).ToArray(), 1);
                return;
            }
            var body = (Body)named[words[1]];
            var entry = body.Faces.FirstOrDefault(f => f.Direction.Dot(axis) < -1 + 1e-9 && f.Containment(start) == 1)
                ?? throw new NXException($"{words[0]} {words[1]}: the point is on no face of the body facing the axis");
            if (words[0] == "hole") body.Steps(entry, start, axis, n.Skip(6).ToArray(), -1);
            else body.HexSocket(entry, start, axis, n[6], n[7]);
        }

        private static Edge Join(Edge edge, Face a, Face b, bool concave)
        {
            edge.Concave = concave;
            edge.Faces.Add(a);
            edge.Faces.Add(b);
            a.Edges.Add(edge);
            b.Edges.Add(edge);
            return edge;
        }

        private Edge Circle(Point3d centre, Vector3d axis, double radius)
        {
            var vertex = centre.Plus(Face.Perpendicular(axis).Times(radius));
            return new Edge(this, Edge.EdgeType.Circular, vertex, vertex) { Centre = centre, Axis = axis, Radius = radius };
        }

        /// <summary>
        /// Coaxial cylinders (diameter, length pairs) from the face <paramref name="first"/>, joined by annular
        /// shoulders: outward (sense 1, a shaft, closed by an end disc) or into the material (sense -1, a hole).
        /// </summary>
        private void Steps(Face first, Point3d start, Vector3d axis, double[] steps, int sense)
        {
            var exits = Faces.Where(f => f.SolidFaceType == Face.FaceType.Planar && f.Direction.Dot(axis) > 1 - 1e-9).ToArray();
            Face previous = first, cylinder = null, exit = null;
            double at = 0, before = 0;
            for (int i = 0; i < steps.Length / 2; i++)
            {
                double r = steps[2 * i] / 2, end = at + Math.Abs(steps[2 * i + 1]);
                bool cone = steps[2 * i + 1] < 0 && 2 * i + 2 < steps.Length;
                cylinder = new Face(this, cone ? Face.FaceType.Conical : Face.FaceType.Cylindrical, start.Plus(axis.Times(at)), axis, r) { NormDir = sense };
                // The larger of two circles at a step is convex on a shaft and concave in a hole.
                Join(Circle(start.Plus(axis.Times(at)), axis, r), previous, cylinder, i > 0 && (r < before) == (sense > 0));
                if (sense < 0 && i == steps.Length / 2 - 1)
                    foreach (var face in exits)
                    {
                        double t = face.Origin.Minus(start).Dot(face.Direction) / axis.Dot(face.Direction);
                        if (t > at + 1e-6 && t <= end + 1e-6 && face.Containment(start.Plus(axis.Times(t))) == 1)
                        {
                            exit = face;
                            end = t;
                        }
                    }
                at = end;
                before = r;
                if (cone) previous = cylinder;
                else if (2 * i + 2 < steps.Length)
                {
                    double next = steps[2 * i + 2] / 2;
                    previous = new Face(this, Face.FaceType.Planar, start.Plus(axis.Times(at)), (r > next) == (sense > 0) ? axis : axis.Times(-1), 0);
                    Join(Circle(start.Plus(axis.Times(at)), axis, r), cylinder, previous, (r < next) == (sense > 0));
                }
            }
            var last = exit ?? new Face(this, Face.FaceType.Planar, start.Plus(axis.Times(at)), axis.Times(sense), 0);
            Join(Circle(start.Plus(axis.Times(at)), axis, before), cylinder, last, exit == null && sense < 0);
        }

        /// <summary>A hexagonal pocket of across-flats <paramref name="s"/>: six walls and a floor.</summary>
        private void HexSocket(Face entry, Point3d start, Vector3d axis, double s, double depth)
        {
            var x = Face.Perpendicular(axis);
            var y = axis.Cross(x);
            Func<double, Vector3d> radial = angle => x.Times(Math.Cos(angle)).Plus(y.Times(Math.Sin(angle)));
            var top = Enumerable.Range(0, 6).Select(k => start.Plus(radial(k * Math.PI / 3).Times(s / Math.Sqrt(3)))).ToArray();
            var bottom = top.Select(p => p.Plus(axis.Times(depth))).ToArray();
            var walls = Enumerable.Range(0, 6).Select(k => new Face(this, Face.FaceType.Planar, top[k], radial(k * Math.PI / 3 + Math.PI / 6).Times(-1), 0)).ToArray();
            var floor = new Face(this, Face.FaceType.Planar, bottom[0], axis.Times(-1), 0);
            for (int k = 0; k < 6; k++)
            {
                Join(new Edge(this, Edge.EdgeType.Linear, top[k], top[(k + 1) % 6]), entry, walls[k], false);
                Join(new Edge(this, Edge.EdgeType.Linear, top[k], bottom[k]), walls[(k + 5) % 6], walls[k], true);
                Join(new Edge(this, Edge.EdgeType.Linear, bottom[k], bottom[(k + 1) % 6]), walls[k], floor, true);
            }
        }
    }
}
