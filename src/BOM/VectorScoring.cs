/*
 * Ranks the three axes of a coordinate system by how well they line up with a set of faces, each
 * face carrying a type code and a vector. For each axis, the private constructor sorts the faces
 * into parallel, same-direction and perpendicular lists. The counts of those lists feed two
 * ratios, and CompareTo orders scorings by those ratios. GetScorings builds one scoring per axis
 * and returns them with the best-aligned axis first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBRELIN.BOM.BOM.Basic;
using MyNX.Numerics;
using NXOpen;
using OBRELIN.BOM.Tools;

namespace OBRELIN.BOM.BOM
{
    class VectorScoring : IComparable<VectorScoring>
    {
        /// <summary>
        /// These codes are matched against FaceAndVector.FaceType; the constructor skips faces of
        /// any other type.
        /// </summary>
        private const int FaceTypeCylindrical = 16;
        private const int FaceTypeConical = 17;
        private const int FaceTypeRevolved = 19;
        private const int FaceTypeParametric = 20;
        private const int FaceTypePlanar = 22;

        private VectorScoring(Vector3 vector, FaceAndVector[] faces)
        {
            Vector = vector;
            SameDirection = new List<FaceAndVector>();
            Parallel = new List<FaceAndVector>();
            Perpendicular = new List<FaceAndVector>();
            // For the four curved types, a face whose vector is parallel to the axis goes into
            // both Parallel and SameDirection, whatever its sign, and perpendicular curved faces
            // are not counted. Only planar faces can land in Perpendicular.
            foreach (var face in faces)
            {
                if (face.FaceType == FaceTypeCylindrical)
                {
                    if (face.Vector.IsParallel(Vector))
                    {
                        SameDirection.Add(face);
                        Parallel.Add(face);
                    }
                }
                else
                    if (face.FaceType == FaceTypeConical)
                    {
                        if (face.Vector.IsParallel(Vector))
                        {
                            SameDirection.Add(face);
                            Parallel.Add(face);
                        }
                    }
                    else if (face.FaceType == FaceTypeRevolved)
                    {
                        if (face.Vector.IsParallel(Vector))
                        {
                            SameDirection.Add(face);
                            Parallel.Add(face);
                        }
                    }
                    else if (face.FaceType == FaceTypeParametric)
                    {
                        if (face.Vector.IsParallel(Vector))
                        {
                            SameDirection.Add(face);
                            Parallel.Add(face);
                        }
                    }
                    else if (face.FaceType == FaceTypePlanar)
                    {
                        if (face.Vector.IsParallel(Vector))
                        {
                            Parallel.Add(face);
                            // A planar face whose vector points opposite to the axis stays in
                            // Parallel but is left out of SameDirection.
                            if (face.Vector == Vector)
                                SameDirection.Add(face);
                        }
                        else if (face.Vector.IsPerpendicular(Vector))
                            Perpendicular.Add(face);
                    }
            }
        }



        internal Vector3 Vector { get; private set; }
        internal List<FaceAndVector> SameDirection { get; private set; }
        internal List<FaceAndVector> Parallel { get; private set; }
        internal List<FaceAndVector> Perpendicular { get; private set; }

        internal int ParallelScore { get { return Parallel.Count; } }
        internal int SameScore { get { return SameDirection.Count; } }

        /// <summary>
        /// SameDirection is not added because each of its faces is already in Parallel.
        /// </summary>
        internal int Score { get { return Parallel.Count + Perpendicular.Count; } }

        /// <summary>
        /// For example, 3 parallel and 1 perpendicular face give 3 / 4 = 0.75.
        /// </summary>
        internal double ParallelRatio { get { return AskRatio(ParallelScore, Score); } }

        internal double SameRatio { get { return AskRatio(SameScore, ParallelScore); } }

        /// <summary>
        /// With a zero denominator the numerator is returned unchanged. Here that is always 0,
        /// because Parallel is empty whenever Score is 0, and SameDirection is empty whenever
        /// Parallel is.
        /// </summary>
        private double AskRatio(int numerator, int denominator)
        {
            if (denominator != 0)
                return (double)numerator / (double)denominator;
            else
                return numerator;
        }

        /// <summary>
        /// Ratios within 0.01 of each other count as equal and pass the decision to the next
        /// criterion. For example, ParallelRatios of 0.750 and 0.745 differ by 0.005, so SameRatio
        /// decides, and the raw SameScore count breaks any remaining tie.
        /// </summary>
        public int CompareTo(VectorScoring other)
        {
            double difference;
            int result;

            difference = ParallelRatio - other.ParallelRatio;

            if (difference > 0.01)
                result = 1;
            else
                if (difference < -0.01)
                    result = -1;
                else
                {
                    difference = SameRatio - other.SameRatio;

                    if (difference > 0.01)
                        result = 1;
                    else
                        if (difference < -0.01)
                            result = -1;
                        else
                        {
                            if (SameScore > other.SameScore)
                                result = 1;
                            else if (SameScore < other.SameScore)
                                result = -1;
                            else
                                result = 0;
                        }
                }

            return result;
        }

        public override string ToString()
        {
            return string.Format("Vector:{0} Score:{1} ParallelRatio:{2:##.000} SameRatio:{3:##.000}",
                Vector, Score, ParallelRatio, SameRatio);
        }

        internal static VectorScoring[] GetScorings(CSys cSys, FaceAndVector[] faces)
        {
            List<VectorScoring> scorings = new List<VectorScoring>()
            {
                new VectorScoring(cSys.XAxis, faces),
                new VectorScoring(cSys.YAxis, faces),
                new VectorScoring(cSys.ZAxis, faces)
            };
            // Sort puts the weakest scoring first, and Reverse then makes the array run from best
            // to worst.
            scorings.Sort();
            scorings.Reverse();
            return scorings.ToArray();
        }
    }
}
