// Replacement of the MyNX helper library: the box of bodies, faces or components along a frame's axes, and the smallest such box.
using System;
using System.Collections.Generic;
using System.Linq;
using MyNX.Numerics;

namespace NXOpen
{
    public class BoundingBox
    {
        private CSys orientation;
        private readonly double[] min = new double[3], max = new double[3];

        /// <summary>The box along the frame's axes; the stand-in's boxes are always exact.</summary>
        public BoundingBox(DisplayableObject[] objects, CSys orientation, bool exact)
        {
            Proptype = objects;
            Orientation = orientation;
        }

        public BoundingBox(DisplayableObject[] objects, CSys orientation) : this(objects, orientation, true) { }

        /// <summary>The smallest box about the objects (see Fit); the stand-in's boxes are always exact.</summary>
        public BoundingBox(DisplayableObject[] objects, bool exact, bool accurate) : this(objects, Fit(objects, 1e-6), exact) { }

        /// <summary>The smallest box about the objects (see Fit).</summary>
        public BoundingBox(DisplayableObject[] objects, bool exact) : this(objects, Fit(objects, 1e-6), exact) { }

        /// <summary>The bodies or faces the box is about.</summary>
        public DisplayableObject[] Proptype { get; }

        /// <summary>The frame; setting it measures the box along its axes again.</summary>
        public CSys Orientation
        {
            get => orientation;
            set
            {
                orientation = value;
                var axes = Axes(value);
                for (int i = 0; i < 3; i++) Extent(Proptype, axes[i], out min[i], out max[i]);
            }
        }

        public double Length => max[0] - min[0];
        public double Width => max[1] - min[1];
        public double Height => max[2] - min[2];

        public Point3 AskMinCorner() => Corner(Axes(orientation), min);
        public Point3 AskMaxCorner() => Corner(Axes(orientation), max);
        public Point3 AskCenter() => Corner(Axes(orientation), new[] { 0, 1, 2 }.Select(i => (min[i] + max[i]) / 2).ToArray());

        /// <summary>The box's least and greatest coordinates in the frame (from its origin).</summary>
        public double MinX => min[0] - At(0);
        public double MinY => min[1] - At(1);
        public double MinZ => min[2] - At(2);
        public double MaxX => max[0] - At(0);
        public double MaxY => max[1] - At(1);
        public double MaxZ => max[2] - At(2);

        private double At(int axis) => (orientation.Origin - new Point3()).Dot(new[] { orientation.XAxis, orientation.YAxis, orientation.ZAxis }[axis]);

        private static Point3 Corner(Vector3d[] axes, double[] at)
        {
            var p = axes[0].Times(at[0]).Plus(axes[1].Times(at[1])).Plus(axes[2].Times(at[2]));
            return new Point3(p.X, p.Y, p.Z);
        }

        internal static Vector3d[] Axes(CSys csys) => new[] { csys.XAxis, csys.YAxis, csys.ZAxis }.Select(v => new Vector3d(v.X, v.Y, v.Z)).ToArray();

        private static IEnumerable<Edge> Edges(DisplayableObject[] objects) =>
            objects.SelectMany(o => o is Body body ? body.Edges : o is Face face ? face.Edges
                : o is Assemblies.Component component ? component.GetBodyOccurrences("", "FALSE").SelectMany(b => b.Edges).ToList() : new List<Edge> { (Edge)o });

        /// <summary>The least and greatest of p·dir over the objects (extremes lie on edges: faces are planes and cylinders).</summary>
        internal static void Extent(DisplayableObject[] objects, Vector3d dir, out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            foreach (var edge in Edges(objects))
            {
                edge.Extent(dir, out double a, out double b);
                min = Math.Min(min, a);
                max = Math.Max(max, b);
            }
        }

        /// <summary>A frame of the given axes with its origin at the lowest corner of the objects' box.</summary>
        internal static CSys Frame(DisplayableObject[] objects, Vector3d[] axes)
        {
            var at = axes.Select(a => { Extent(objects, a, out double lo, out _); return lo; }).ToArray();
            return new CSys(Corner(axes, at), new Matrix3(axes.SelectMany(a => new[] { a.X, a.Y, a.Z }).ToArray()));
        }

        /// <summary>
        /// The frame of the smallest box about the objects among those whose axes are their planes' normals, cylinders'
        /// axes and straight edges (directions within tolerance taken as one): X along the longest side, Y the next,
        /// Z = X × Y, origin at the lowest corner.
        /// </summary>
        internal static CSys Fit(DisplayableObject[] objects, double tolerance)
        {
            var faces = objects.SelectMany(o => o is Body body ? body.Faces : new List<Face> { o as Face }).Where(f => f != null);
            var directions = new List<Vector3d>();
            foreach (var d in faces.Select(f => f.Direction).Concat(Edges(objects).Where(e => e.SolidEdgeType == Edge.EdgeType.Linear).Select(e => e.End.Minus(e.Start).Unit())))
                if (!directions.Any(x => Math.Abs(x.Dot(d)) > 1 - tolerance)) directions.Add(d);
            Vector3d[] best = null;
            double[] sides = null;
            double volume = double.MaxValue;
            foreach (var z in directions)
                foreach (var seed in directions.Where(d => Math.Abs(d.Dot(z)) < tolerance).DefaultIfEmpty(Face.Perpendicular(z)))
                {
                    var x = seed.Plus(z.Times(-seed.Dot(z))).Unit();
                    var axes = new[] { x, z.Cross(x), z };
                    var size = axes.Select(a => { Extent(objects, a, out double lo, out double hi); return hi - lo; }).ToArray();
                    double v = (size[0] + tolerance) * (size[1] + tolerance) * (size[2] + tolerance);
                    if (v < volume * (1 - 1e-9))
                    {
                        volume = v;
                        best = axes;
                        sides = size;
                    }
                }
            if (best == null) throw new NXException("No face to box");
            var order = new[] { 0, 1, 2 }.OrderByDescending(i => sides[i]).ToArray();
            return Frame(objects, new[] { best[order[0]], best[order[1]], best[order[0]].Cross(best[order[1]]) });
        }
    }
}
