/*
 * Wraps the Parasolid body detail identification for NX bodies. Callers set classify types, blend
 * handling, hole flags and tolerances through properties, and can also set radius and blend
 * constraints. Recognize turns these settings into native detail codes and an options struct, runs
 * the identification, copies each face set into an UpFaceSet and frees the native result.
 * RecognizeHoles calls Recognize up to twice with temporarily replaced settings, then merges the
 * two lists. The static helpers map native detail codes, axis frames and face arrays back to NX
 * types and units.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using MyNX;
using MyNX.Numerics;
using NXPK;
using PK;
using NXOpen;

namespace OBRELIN.BOM.FaceRecognition
{
    internal class UpFaceRecognitionFactroy
    {
        #region CODE

        /// <summary>
        /// Mirrors comparison_t one for one; both Set constraint methods translate each member, and
        /// Always is the fallback.
        /// </summary>
        internal enum Comparisons
        {
            Always,
            Less,
            Equal,
            Greater,
            Between,
            Outside,
            Never
        }
        /// <summary>
        /// Names for the native detail_t kinds; ClosedCylindricalHole maps to the pocket kind.
        /// </summary>
        internal enum DetailTypes
        {
            Any,
            Rubber,
            AnyCylindricalHole,
            ThroughCylindricalHole,
            BlindCylindricalHole,
            ClosedCylindricalHole,
            RollingBallBlend,
        }
        internal enum IncludedBlends
        {
            No,
            In,
            Out,
            TrimmedIn,
            TrimmedOut
        }

        #endregion       

        #region Fields

        /// <summary>
        /// Both constraints hold Parasolid distances; the Set methods convert from NX units before
        /// storing.
        /// </summary>
        private double_constraint_t radiusConstraint;

        private double_constraint_t blendConstraint;

        #endregion

        #region Constructor

        internal UpFaceRecognitionFactroy()
        {
            // Until a Set call runs, both constraints use comparison always with a default
            // interval.
            this.radiusConstraint = new double_constraint_t(true)
            {
                comparison = comparison_t.always,
                interval = new INTERVAL_t()
            };
            this.blendConstraint = new double_constraint_t(true)
            {
                comparison = comparison_t.always,
                interval = new INTERVAL_t()
            };
        }

        #endregion

        #region Propertys

        internal DetailTypes[] ClassifyTypes { get; set; }

        internal IncludedBlends IncludedBlend { get; set; }

        internal bool IsConstantRadius { get; set; }

        internal bool IsOrthogonal { get; set; }

        internal bool IsPerforated { get; set; }

        internal bool IsOpen { get; set; }

        internal double DistanceTolerance { get; set; }

        internal double AngleTolerance { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Keeps the order and any duplicates of ClassifyTypes. A null or empty array yields just
        /// detail_t.any, so the native call always gets at least one code.
        /// </summary>
        private detail_t[] GetDetails()
        {
            var details = new List<detail_t>();
            if (ClassifyTypes != null)
            {
                foreach (var item in ClassifyTypes)
                {
                    if (item == DetailTypes.Any) details.Add(detail_t.any);
                    else if (item == DetailTypes.Rubber) details.Add(detail_t.rubber);
                    else if (item == DetailTypes.AnyCylindricalHole) details.Add(detail_t.any_hole);
                    else if (item == DetailTypes.ThroughCylindricalHole) details.Add(detail_t.thro_hole);
                    else if (item == DetailTypes.BlindCylindricalHole) details.Add(detail_t.blind_hole);
                    else if (item == DetailTypes.ClosedCylindricalHole) details.Add(detail_t.pocket);
                    else if (item == DetailTypes.RollingBallBlend) details.Add(detail_t.rb);
                }
            }
            if (details.Count == 0)
            {
                details.Add(detail_t.any);
            }
            return details.ToArray();
        }

        /// <summary>
        /// Any value other than the four listed, which is only No, maps to included_no.
        /// </summary>
        private hole_blended_t GetBlendeds()
        {
            if (IncludedBlend == IncludedBlends.In) return hole_blended_t.included_in;
            if (IncludedBlend == IncludedBlends.Out) return hole_blended_t.included_out;
            if (IncludedBlend == IncludedBlends.TrimmedIn) return hole_blended_t.included_trim_in;
            if (IncludedBlend == IncludedBlends.TrimmedOut) return hole_blended_t.included_trim_out;
            return hole_blended_t.included_no;
        }

        /// <summary>
        /// This changes the factory itself: IsOpen forces IsPerforated, which in turn forces
        /// IsOrthogonal, and these flags stay set after the call. Distance tolerance goes through
        /// AskPsDistance and angle tolerance through AskRadiansOfAngle.
        /// </summary>
        private unsafe BODY.identify_details_o_t GetOptions()
        {
            if (IsOpen) IsPerforated = true;
            if (IsPerforated) IsOrthogonal = true;
            return new BODY.identify_details_o_t(true)
            {
                hole_cyl_radius = radiusConstraint,
                hole_blended = GetBlendeds(),
                hole_blend_radius = blendConstraint,
                hole_update = hole_update_t.connected,
                hole_const_rad = IsConstantRadius ? hole_const_rad_t.is_constant : hole_const_rad_t.dont_care,
                hole_ortho = IsOrthogonal ? hole_ortho_t.ortho : hole_ortho_t.dont_care,
                hole_perforated = IsPerforated ? detail_perforated_t.only_perforated : detail_perforated_t.dont_care,
                hole_open = IsOpen ? detail_open_t.only_open : detail_open_t.dont_care,
                tolerance = PK.Math.AskPsDistance(DistanceTolerance),
                angle_tolerance = PK.Math.AskRadiansOfAngle(AngleTolerance),
            };
        }

        /// <summary>
        /// Both bounds are converted to Parasolid distances and stored as one interval, whatever
        /// the comparison. Example: Between with 2 and 5 stores comparison_t.between with the
        /// converted pair.
        /// </summary>
        internal void SetRadiusConstraint(Comparisons comparison, double constraint1, double constraint2)
        {
            var inter = new INTERVAL_t(PK.Math.AskPsDistanceArray(new double[2] { constraint1, constraint2 }));
            var com = comparison_t.always;
            if (comparison == Comparisons.Less) com = comparison_t.less;
            else if (comparison == Comparisons.Equal) com = comparison_t.equal;
            else if (comparison == Comparisons.Greater) com = comparison_t.greater;
            else if (comparison == Comparisons.Between) com = comparison_t.between;
            else if (comparison == Comparisons.Outside) com = comparison_t.outside;
            else if (comparison == Comparisons.Never) com = comparison_t.never;
            radiusConstraint = new double_constraint_t(com, inter);
        }

        /// <summary>
        /// Same mapping as SetRadiusConstraint; GetOptions passes the result as hole_blend_radius.
        /// </summary>
        internal void SetBlendConstraint(Comparisons comparison, double constraint1, double constraint2)
        {
            var inter = new INTERVAL_t(PK.Math.AskPsDistanceArray(new double[2] { constraint1, constraint2 }));
            var com = comparison_t.always;
            if (comparison == Comparisons.Less) com = comparison_t.less;
            else if (comparison == Comparisons.Equal) com = comparison_t.equal;
            else if (comparison == Comparisons.Greater) com = comparison_t.greater;
            else if (comparison == Comparisons.Between) com = comparison_t.between;
            else if (comparison == Comparisons.Outside) com = comparison_t.outside;
            else if (comparison == Comparisons.Never) com = comparison_t.never;
            blendConstraint = new double_constraint_t(com, inter);
        }

        /// <summary>
        /// Maps the NX body to its Parasolid object and runs identify_details with the current
        /// settings. It then builds one UpFaceSet per result face set, pairing face set i with
        /// detail code i.
        /// </summary>
        internal unsafe UpFaceSet[] Recognize(NXOpen.Body body)
        {
            var theBody = PKObject.GetPsObject(body.Tag);
            try
            {
                var details = GetDetails();
                var options = GetOptions();
                identify_details_r_t r;
                PKException.TryCreate(BODY.identify_details((BODY_t)theBody.Tag, details.Length, details, &options, &r));
                // The result count n_facesets sizes the output, and the same index reads both
                // native arrays.
                var faceSets = new UpFaceSet[r.n_facesets];
                for (int i = 0; i < r.n_facesets; i++)
                {
                    faceSets[i] = new UpFaceSet(((detail_t*)r.details)[i], r.facesets[i]);
                }
                // Must come after the loop, because the UpFaceSet constructors read r.details and
                // r.facesets, which this call frees.
                PKException.TryCreate(UNCLASSED.identify_details_r_f(&r));
                return faceSets;
            }
            catch (SEHException exc)
            {
                // Clears the exception's Data and rethrows the same exception.
                exc.Data.Clear();
                throw;
            }

        }

        /// <summary>
        /// The first pass asks for any cylindrical hole with perforated and open both off. A second
        /// pass runs when either flag argument is set: it requires perforated holes, and also open
        /// ones when inculdeOpen is set. Only through and blind results are kept from each pass.
        /// The finally block restores ClassifyTypes and all three flags, including IsOrthogonal,
        /// which GetOptions may have forced on.
        /// </summary>
        internal UpFaceSet[] RecognizeHoles(NXOpen.Body body, bool inculdePerforated = true, bool inculdeOpen = false)
        {
            var backupTypes = ClassifyTypes;
            var backupPerforated = IsPerforated;
            var backupOpen = IsOpen;
            var backupOrthogonal = IsOrthogonal;
            var holes = new List<UpFaceSet>();
            var porforates = new List<UpFaceSet>();
            try
            {
                ClassifyTypes = new DetailTypes[] { DetailTypes.AnyCylindricalHole };
                IsPerforated = false;
                IsOpen = false;
                // IsPerforated false maps to dont_care in GetOptions, so this pass can also return
                // perforated holes; the overlap step below settles sets that both passes found.
                holes = Recognize(body).Where(obj => obj.Type == DetailTypes.ThroughCylindricalHole || obj.Type == DetailTypes.BlindCylindricalHole).ToList();
                if (inculdePerforated && !inculdeOpen)
                {
                    IsPerforated = true;
                    IsOpen = false;
                    porforates = Recognize(body).Where(obj => obj.Type == DetailTypes.ThroughCylindricalHole || obj.Type == DetailTypes.BlindCylindricalHole).ToList();
                }
                else if (inculdeOpen)
                {
                    IsPerforated = true;
                    IsOpen = true;
                    porforates = Recognize(body).Where(obj => obj.Type == DetailTypes.ThroughCylindricalHole || obj.Type == DetailTypes.BlindCylindricalHole).ToList();
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ClassifyTypes = backupTypes;
                IsPerforated = backupPerforated;
                IsOpen = backupOpen;
                IsOrthogonal = backupOrthogonal;
            }
            var overlap = new List<UpFaceSet>();
            var overlapPoro = new List<UpFaceSet>();
            // Where one pass's set contains the other's, the contained set is dropped. Example: a
            // hole set inside a larger perforated set leaves the holes list. When each contains
            // the other, the first test wins and the perforated copy is dropped.
            foreach (var hole in holes
                )
            {
                foreach (var perforated in porforates)
                {
                    if (hole.Contains(perforated)) overlapPoro.Add(perforated);
                    else if (perforated.Contains(hole)) overlap.Add(hole);
                }
            }
            foreach (var item in overlap)
            {
                holes.Remove(item);
            }
            foreach (var item in overlapPoro)
            {
                porforates.Remove(item);
            }
            // Only sets that come from the second pass alone get IsPerforated set.
            foreach (var item in porforates)
            {
                item.IsPerforated = true;
            }
            // Union also drops duplicates under UpFaceSet's equality and keeps the holes first.
            return holes.Union(porforates).ToArray();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The inverse of GetDetails; any unmatched code, including detail_t.any, becomes Any.
        /// </summary>
        internal static DetailTypes GetClassifyType(detail_t detail)
        {
            if (detail == detail_t.rubber) return DetailTypes.Rubber;
            if (detail == detail_t.any_hole) return DetailTypes.AnyCylindricalHole;
            if (detail == detail_t.thro_hole) return DetailTypes.ThroughCylindricalHole;
            if (detail == detail_t.blind_hole) return DetailTypes.BlindCylindricalHole;
            if (detail == detail_t.pocket) return DetailTypes.ClosedCylindricalHole;
            if (detail == detail_t.rb) return DetailTypes.RollingBallBlend;
            return DetailTypes.Any;
        }

        /// <summary>
        /// The location is converted to NX distances, while both directions are copied unscaled.
        /// The frame's second axis is passed as zdir * xdir.
        /// </summary>
        internal static unsafe CSys AskCsys(AXIS2_sf_t pose)
        {
            var origin = new Point3(PK.Math.AskUgDistanceArray(pose.location.coord, 3));
            var xdir = new Vector3(PK.Math.AskDoubleArray(pose.ref_direction.coord, 3));
            var zdir = new Vector3(PK.Math.AskDoubleArray(pose.axis.coord, 3));
            return new CSys(origin, xdir, zdir * xdir, zdir);
        }

        internal static unsafe NXOpen.Face[] AskFaces(FACE.array_t psFaces)
        {
            return AskFaces(psFaces.length, psFaces.array);
        }

        /// <summary>
        /// Entries whose Parasolid face has no NX Face become null rather than being skipped, so
        /// the result length always equals n_faces.
        /// </summary>
        internal static unsafe NXOpen.Face[] AskFaces(int n_faces, FACE_t* faces)
        {
            var nxFaces = new NXOpen.Face[n_faces];
            for (int i = 0; i < n_faces; i++)
            {
                nxFaces[i] = ((NXPK.Face)faces[i]).NxObejct as NXOpen.Face;
            }
            return nxFaces;
        }

        #endregion
    }
}
