// Stand-in for the NX host (NXOpen.dll, NXOpen.UF): a face's parameters and props at a raw (u, v), its extreme
// point, its area and the measure of it, units, isoparametric curves on it, and the occurrences of an assembly.
using System;
using System.Collections.Generic;
using System.Linq;
using NXOpen.Utilities;

namespace NXOpen
{
    public partial class Face
    {
        /// <summary>
        /// The raw parameter box: on a cylinder u is the angle (0 to 2π) and v the place along the axis; on a plane u
        /// and v run along its first straight edge and across it (as in Props).
        /// </summary>
        internal void UvBox(out double uMin, out double uMax, out double vMin, out double vMax)
        {
            Frame(out var x, out var y);
            if (SolidFaceType == FaceType.Cylindrical)
            {
                uMin = 0;
                uMax = 2 * Math.PI;
                Extent(Direction, out vMin, out vMax);
                return;
            }
            Extent(x, out uMin, out uMax);
            Extent(y, out vMin, out vMax);
        }

        private void Frame(out Vector3d x, out Vector3d y)
        {
            var edge = Edges.FirstOrDefault(e => e.SolidEdgeType == Edge.EdgeType.Linear);
            x = SolidFaceType == FaceType.Planar && edge != null ? edge.End.Minus(edge.Start).Unit() : Perpendicular(Direction);
            y = Direction.Cross(x);
        }

        /// <summary>The point, first and second derivatives and unit normal at a raw (u, v), and the two radii of curvature.</summary>
        internal void RawProps(double u, double v, out Point3d point, out Vector3d du, out Vector3d dv, out Vector3d d2u, out Vector3d normal, out double[] radii)
        {
            UvBox(out double u0, out double u1, out double v0, out double v1);
            Props(u1 > u0 ? (u - u0) / (u1 - u0) : 0, v1 > v0 ? (v - v0) / (v1 - v0) : 0, out point, out normal);
            Frame(out var x, out var y);
            if (SolidFaceType == FaceType.Cylindrical)
            {
                var radial = x.Times(Math.Cos(u)).Plus(y.Times(Math.Sin(u)));
                du = x.Times(-Radius * Math.Sin(u)).Plus(y.Times(Radius * Math.Cos(u)));
                dv = Direction;
                d2u = radial.Times(-Radius);
                radii = Radii();
                return;
            }
            du = x;
            dv = y;
            d2u = new Vector3d();
            radii = Radii();
        }

        /// <summary>The two principal radii of curvature: a cylinder's radius and 0 along it; 0 and 0 on a plane.</summary>
        internal double[] Radii() => new[] { SolidFaceType == FaceType.Cylindrical ? Radius : 0, 0 };

        /// <summary>
        /// The area: a cylinder's round times its length; a plane's outer loop less its inner ones (each loop a
        /// circle or a chain of straight edges).
        /// </summary>
        internal double Area()
        {
            if (SolidFaceType == FaceType.Cylindrical)
            {
                Extent(Direction, out double lo, out double hi);
                return 2 * Math.PI * Radius * (hi - lo);
            }
            var loops = Edges.Where(e => e.SolidEdgeType == Edge.EdgeType.Circular).Select(e => Math.PI * e.Radius * e.Radius).ToList();
            var open = Edges.Where(e => e.SolidEdgeType == Edge.EdgeType.Linear).ToList();
            Func<Point3d, Point3d, bool> same = (p, q) => p.Minus(q).Dot(p.Minus(q)) < 1e-12;
            while (open.Any())
            {
                var chain = new List<Point3d> { open[0].Start };
                var at = open[0].End;
                open.RemoveAt(0);
                for (var next = open.FirstOrDefault(e => same(e.Start, at) || same(e.End, at)); next != null; next = open.FirstOrDefault(e => same(e.Start, at) || same(e.End, at)))
                {
                    chain.Add(at);
                    at = same(next.Start, at) ? next.End : next.Start;
                    open.Remove(next);
                }
                var sum = new Vector3d();
                for (int i = 0; i < chain.Count; i++) sum = sum.Plus(chain[i].Minus(new Point3d()).Cross(chain[(i + 1) % chain.Count].Minus(new Point3d())));
                loops.Add(Math.Abs(sum.Dot(Direction)) / 2);
            }
            return loops.Count == 0 ? 0 : 2 * loops.Max() - loops.Sum();
        }
    }

    /// <summary>A curve made on a face (an isoparametric curve), with its length.</summary>
    internal class FaceCurve : Curve
    {
        internal FaceCurve(BasePart owningPart, double length) : base(owningPart) { Length = length; }

        internal readonly double Length;
    }

    public class Unit : NXObject
    {
        internal Unit(string name) : base(null) { Name = name; }
    }

    /// <summary>The part's units: it is in millimetres.</summary>
    public class UnitCollection
    {
        private static readonly Unit[] units = { new Unit("MilliMeter"), new Unit("SquareMilliMeter") };

        internal UnitCollection() { }

        public Unit FindObject(string journalIdentifier) => units.FirstOrDefault(u => u.Name == journalIdentifier) ?? throw new NXException($"No unit {journalIdentifier}");
    }

    public class MeasureFaces : IDisposable
    {
        internal MeasureFaces(Face[] faces) { Area = faces.Sum(f => f.Area()); }

        /// <summary>In square millimetres.</summary>
        public double Area { get; }

        public void Dispose() { }
    }

    public class MeasureManager
    {
        internal MeasureManager() { }

        public MeasureFaces NewFaceProperties(Unit areaUnit, Unit lengthUnit, double accuracy, Face[] faces) => new MeasureFaces(faces);
    }

    public class ModelingViewCollection
    {
        internal ModelingViewCollection() { }

        public View WorkView
        {
            get
            {
                UF.UFSession.GetUFSession().View.AskWorkView(out Tag view);
                return (View)NXObjectManager.Get(view);
            }
        }
    }

    public partial class Part
    {
        public UnitCollection UnitCollection { get; } = new UnitCollection();
        public MeasureManager MeasureManager { get; } = new MeasureManager();
        public ModelingViewCollection ModelingViews { get; } = new ModelingViewCollection();
        public Features.FeatureCollection Features => new Features.FeatureCollection(this);
    }
}

namespace NXOpen.Features
{
    public class Feature : NXObject
    {
        internal Feature(BasePart owningPart) : base(owningPart) { }
    }

    /// <summary>The isoparametric curves feature: its curves.</summary>
    public class IsoparametricCurves : Feature
    {
        private readonly NXObject[] entities;

        internal IsoparametricCurves(BasePart owningPart, NXObject[] entities) : base(owningPart) { this.entities = entities; }

        public NXObject[] GetEntities() => entities.ToArray();
    }

    public class SelectNXObject
    {
        internal TaggedObject Value;

        public void SetValue(TaggedObject selection, View view, Point3d point) => Value = selection;
    }

    public class IsoparametricCurvesBuilder
    {
        public enum DirectionTypes { U, V }

        private readonly BasePart part;

        internal IsoparametricCurvesBuilder(BasePart part) { this.part = part; }

        public int Number { get; set; } = 1;
        public DirectionTypes Direction { get; set; }
        public SelectNXObject SelectObject { get; } = new SelectNXObject();

        /// <summary>
        /// Number curves running along the direction, evenly spread across the face from side to side: on a
        /// cylinder a U curve goes once round, a V curve along the axis; on a plane they run along and across it.
        /// </summary>
        public NXObject Commit()
        {
            var face = (Face)SelectObject.Value;
            face.UvBox(out double u0, out double u1, out double v0, out double v1);
            double length = Direction == DirectionTypes.U ? (face.SolidFaceType == Face.FaceType.Cylindrical ? 2 * Math.PI * face.Radius : u1 - u0) : v1 - v0;
            var curves = Enumerable.Range(0, Number).Select(i => (NXObject)new FaceCurve(part, length)).ToArray();
            return new IsoparametricCurves(part, curves);
        }

        public void Destroy() { }
    }

    public class FeatureCollection
    {
        private readonly BasePart part;

        internal FeatureCollection(BasePart part) { this.part = part; }

        public IsoparametricCurvesBuilder CreateIsoparametricCurvesBuilder(IsoparametricCurves isoparametricCurves) => new IsoparametricCurvesBuilder(part);
    }
}

namespace NXOpen.UF
{
    public static partial class UFConstants
    {
        public const int UF_UI_FILTER_REJECT = 0;
        public const int UF_UI_FILTER_ACCEPT = 1;
    }

    public partial class UFSession
    {
        public UFAssem Assem { get; } = new UFAssem();
    }

    public partial class UFObj
    {
        /// <summary>Takes the object out of its part.</summary>
        public void DeleteObject(Tag obj) => ((NXObject)NXObjectManager.Get(obj)).OwningPart?.Objects.Remove((NXObject)NXObjectManager.Get(obj));
    }

    public partial class UFModl
    {
        /// <summary>The face's props at a raw (u, v) (see Face.UvBox).</summary>
        public void AskFaceProps(Tag face, double[] param, double[] point, double[] u1, double[] v1, double[] u2, double[] v2, double[] unitNorm, double[] radii)
        {
            ((Face)NXObjectManager.Get(face)).RawProps(param[0], param[1], out var p, out var du, out var dv, out var d2u, out var n, out var r);
            new[] { p.X, p.Y, p.Z }.CopyTo(point, 0);
            new[] { du.X, du.Y, du.Z }.CopyTo(u1, 0);
            new[] { dv.X, dv.Y, dv.Z }.CopyTo(v1, 0);
            new[] { d2u.X, d2u.Y, d2u.Z }.CopyTo(u2, 0);
            new double[3].CopyTo(v2, 0);
            new[] { n.X, n.Y, n.Z }.CopyTo(unitNorm, 0);
            r.CopyTo(radii, 0);
        }

        /// <summary>
        /// The point of the face or body furthest along dir1, ties going to the furthest along dir2, then dir3. It lies
        /// on an edge (faces are planes and cylinders): a vertex, or the far point of a circle; the edge is the subentity.
        /// </summary>
        public void AskExtreme(Tag obj, double[] dir1, double[] dir2, double[] dir3, out Tag subentity, double[] point)
        {
            var o = NXObjectManager.Get(obj);
            var edges = o is Body body ? body.Edges : ((Face)o).Edges;
            var dirs = new[] { dir1, dir2, dir3 }.Select(d => new Vector3d(d[0], d[1], d[2])).ToArray();
            var candidates = edges.SelectMany(e =>
            {
                if (e.SolidEdgeType != Edge.EdgeType.Circular) return new[] { (Edge: e, Point: e.Start), (Edge: e, Point: e.End) };
                // The first direction not along the axis picks the circle's far point.
                var across = dirs.Select(d => d.Plus(e.Axis.Times(-d.Dot(e.Axis)))).First(d => d.Dot(d) > 1e-12);
                return new[] { (Edge: e, Point: e.Centre.Plus(across.Unit().Times(e.Radius))) };
            });
            var best = candidates.Aggregate((a, b) =>
            {
                foreach (var d in dirs)
                {
                    double da = a.Point.Minus(new Point3d()).Dot(d), db = b.Point.Minus(new Point3d()).Dot(d);
                    if (Math.Abs(da - db) > 1e-9) return db > da ? b : a;
                }
                return a;
            });
            subentity = best.Edge.Tag;
            new[] { best.Point.X, best.Point.Y, best.Point.Z }.CopyTo(point, 0);
        }
    }

    public partial class UFAssem
    {
        /// <summary>The components in the part, at any depth, that are occurrences of the target part.</summary>
        public void AskOccsOfPart(Tag part, Tag targetPart, out Tag[] occs)
        {
            Func<IEnumerable<Assemblies.Component>, IEnumerable<Assemblies.Component>> all = null;
            all = cs => cs.SelectMany(c => new[] { c }.Concat(all(c.Children)));
            occs = all(((BasePart)NXObjectManager.Get(part)).Objects.OfType<Assemblies.Component>()).Where(c => c.Prototype.Tag == targetPart).Select(c => c.Tag).ToArray();
        }

        /// <summary>The stand-in has no occurrences of its own: an object is its own one occurrence.</summary>
        public void AskOccsOfEntity(Tag entity, out Tag[] occs) => occs = new[] { entity };
    }
}
