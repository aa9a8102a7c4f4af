// Replacement of the MyNX helper library: whether two bodies have one shape up to placement, or mirrored shapes.
using System;
using System.Collections.Generic;
using System.Linq;
using MyNX.Numerics;

namespace NXOpen
{
    public static class CompareEx
    {
        public enum CompareType { Same, Symmetrical, Different }

        public class CompareData
        {
            public Body NxBody { get; internal set; }
            /// <summary>The body's box along CSys.</summary>
            public BoundingBox Box { get; internal set; }
            /// <summary>The frame of the smallest box about the compared faces, origin at its lowest corner.</summary>
            public CSys CSys { get; internal set; }
            internal Face[] Faces;
        }

        /// <summary>The body's faces less the excluded ones, and their frame (directions within tolerance taken as one).</summary>
        public static CompareData GetCompareData(Body body, Face[] excludeFaces, double tolerance)
        {
            var faces = body.GetFaces().Except(excludeFaces).ToArray();
            var csys = BoundingBox.Fit(faces, tolerance);
            return new CompareData { NxBody = body, Faces = faces, CSys = csys, Box = new BoundingBox(new DisplayableObject[] { body }, csys, true) };
        }

        /// <summary>
        /// Same when some frame on other's box (its axes permuted and turned) sees other's faces where reference's frame
        /// sees reference's: type, normal or axis, radius and extent, within tolerance. Other's frame then becomes that
        /// frame, matching reference's. Symmetrical when only a mirrored (left-handed) frame does; else Different.
        /// </summary>
        public static CompareType Compare(CompareData reference, ref CompareData other, double tolerance)
        {
            if (reference.Faces.Length != other.Faces.Length) return CompareType.Different;
            var wanted = Shape(reference.Faces, BoundingBox.Axes(reference.CSys));
            var axes = BoundingBox.Axes(other.CSys);
            var result = CompareType.Different;
            foreach (var p in new[] { new[] { 0, 1, 2 }, new[] { 1, 2, 0 }, new[] { 2, 0, 1 }, new[] { 0, 2, 1 }, new[] { 2, 1, 0 }, new[] { 1, 0, 2 } })
                for (int signs = 0; signs < 8; signs++)
                {
                    var frame = Enumerable.Range(0, 3).Select(i => axes[p[i]].Times((signs >> i & 1) == 1 ? -1 : 1)).ToArray();
                    if (!Matches(wanted, Shape(other.Faces, frame), tolerance)) continue;
                    if (frame[0].Cross(frame[1]).Dot(frame[2]) < 0)
                    {
                        result = CompareType.Symmetrical;
                        continue;
                    }
                    var csys = BoundingBox.Frame(other.Faces, frame);
                    other = new CompareData { NxBody = other.NxBody, Faces = other.Faces, CSys = csys, Box = new BoundingBox(new DisplayableObject[] { other.NxBody }, csys, true) };
                    return CompareType.Same;
                }
            return result;
        }

        /// <summary>Each face seen along the axes: type, normal sense, radius, direction, and its extent from the faces' lowest corner.</summary>
        private static double[][] Shape(Face[] faces, Vector3d[] axes)
        {
            var low = axes.Select(a => { BoundingBox.Extent(faces, a, out double lo, out _); return lo; }).ToArray();
            return faces.Select(f =>
            {
                var key = new List<double> { (int)f.SolidFaceType, f.NormDir, f.Radius };
                key.AddRange(axes.Select(a => f.Direction.Dot(a)));
                for (int i = 0; i < 3; i++)
                {
                    f.Extent(axes[i], out double lo, out double hi);
                    key.Add(lo - low[i]);
                    key.Add(hi - low[i]);
                }
                return key.ToArray();
            }).ToArray();
        }

        /// <summary>Every wanted face has a found face of its own alike.</summary>
        private static bool Matches(double[][] wanted, double[][] found, double tolerance)
        {
            var used = new bool[found.Length];
            foreach (var a in wanted)
            {
                int j = 0;
                while (j < found.Length && (used[j] || !Alike(a, found[j], tolerance))) j++;
                if (j == found.Length) return false;
                used[j] = true;
            }
            return true;
        }

        /// <summary>Same type and sense, and within tolerance the same radius, direction (a cylinder's axis either way) and extent.</summary>
        private static bool Alike(double[] a, double[] b, double tolerance)
        {
            double along = a[3] * b[3] + a[4] * b[4] + a[5] * b[5];
            return a[0] == b[0] && a[1] == b[1] && Math.Abs(a[2] - b[2]) <= tolerance
                && (a[0] == (int)Face.FaceType.Cylindrical ? Math.Abs(along) : along) >= 1 - tolerance
                && Enumerable.Range(6, 6).All(k => Math.Abs(a[k] - b[k]) <= tolerance);
        }
    }
}
