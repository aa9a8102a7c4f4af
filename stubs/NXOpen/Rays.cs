// Stand-in for the NX host (NXOpen.UF): UF_MODL_trace_a_ray, where a ray meets the stand-in's planar and cylindrical faces.
using System;
using System.Collections.Generic;
using System.Linq;
using NXOpen.Utilities;

namespace NXOpen
{
    public partial class Face
    {
        /// <summary>The distances t &gt; 0 at which the ray o + t·d (d a unit vector) meets the face.</summary>
        internal IEnumerable<double> Hits(Point3d o, Vector3d d)
        {
            const double tol = 1e-6;
            if (SolidFaceType == FaceType.Planar)
            {
                double along = d.Dot(Direction), t = Origin.Minus(o).Dot(Direction) / along;
                if (Math.Abs(along) > 1e-12 && t > tol && Containment(o.Plus(d.Times(t))) != 2) yield return t;
                yield break;
            }
            // On the cylinder the part of o + t·d across the axis is Radius long, within the face's extent along the axis.
            var w = o.Minus(Origin);
            var across = d.Plus(Direction.Times(-d.Dot(Direction)));
            var off = w.Plus(Direction.Times(-w.Dot(Direction)));
            double a = across.Dot(across), b = across.Dot(off), disc = b * b - a * (off.Dot(off) - Radius * Radius);
            if (a < 1e-12 || disc < 0) yield break;
            Extent(Direction, out double lo, out double hi);
            foreach (var t in new[] { (-b - Math.Sqrt(disc)) / a, (-b + Math.Sqrt(disc)) / a })
            {
                double h = o.Plus(d.Times(t)).Minus(new Point3d()).Dot(Direction);
                if (t > tol && h >= lo - tol && h <= hi + tol) yield return t;
            }
        }
    }
}

namespace NXOpen.UF
{
    public partial class UFModl
    {
        public struct RayHitPointInfo
        {
            public double[] hit_point;
        }

        /// <summary>
        /// Where the ray from <paramref name="origin"/> along <paramref name="direction"/> meets the bodies' faces, nearest
        /// first (all of them when <paramref name="numDesired"/> is 0); the 4×4 row-major transform places the bodies.
        /// </summary>
        public void TraceARay(int numBodies, Tag[] bodies, double[] origin, double[] direction, double[] transform, int numDesired, out int numResults, out RayHitPointInfo[] hitList)
        {
            var rows = new[] { 0, 4, 8 }.Select(i => new Vector3d(transform[i], transform[i + 1], transform[i + 2])).ToArray();
            var shift = new Vector3d(transform[3], transform[7], transform[11]);
            // The ray taken into the bodies' own space (the transposed rotation undoes the turn), hits taken back.
            Func<Vector3d, Vector3d> undo = v => rows[0].Times(v.X).Plus(rows[1].Times(v.Y)).Plus(rows[2].Times(v.Z));
            var o = new Point3d().Plus(undo(new Vector3d(origin[0], origin[1], origin[2]).Plus(shift.Times(-1))));
            var d = undo(new Vector3d(direction[0], direction[1], direction[2])).Unit();
            var hits = bodies.Take(numBodies).SelectMany(b => ((Body)NXObjectManager.Get(b)).Faces).SelectMany(f => f.Hits(o, d)).OrderBy(t => t).ToList();
            hitList = hits.Take(numDesired > 0 ? numDesired : hits.Count).Select(t => o.Plus(d.Times(t)).Minus(new Point3d()))
                .Select(p => new RayHitPointInfo { hit_point = new[] { rows[0].Dot(p) + shift.X, rows[1].Dot(p) + shift.Y, rows[2].Dot(p) + shift.Z } }).ToArray();
            numResults = hitList.Length;
        }
    }
}
