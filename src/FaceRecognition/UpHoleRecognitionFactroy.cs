/*
 * Runs Parasolid detail classification over groups of faces and wraps each result as an
 * UpDetailDefine. Callers set the option properties, and optionally a hole handler, before calling
 * Recognize. Recognize copies them into the classify options and first classifies every set in one
 * call. If anything in that pass throws, it classifies each set alone, so one failing set does not
 * lose the others. During classification Parasolid calls OnHole_cb for holes, which forwards NX
 * faces and a wrapped definition to the registered handler.
 */
using NXOpen;
using NXPK;
using PK;
using System;
using System.IO;
using System.Linq;
using static NXPK.PKException;

namespace OBRELIN.BOM.FaceRecognition
{
    internal class UpHoleRecognitionFactroy
    {
        /// <summary>
        /// The int the handler returns is handed back to Parasolid as the callback result for that
        /// hole.
        /// </summary>
        internal delegate int HoleCallbackHandle(int count, NXOpen.Face[] faces, UpDetailDefineHole holeDef, IntPtr context);

        /// <summary>
        /// Defaults: up along +Z (0, 0, 1) and zero-depth components included; the other flags are
        /// false and Context is zero.
        /// </summary>
        internal UpHoleRecognitionFactroy()
        {
            UpVector = new MyNX.Numerics.Vector3(new double[] { 0, 0, 1 });
            IncludeZeroDepth = true;
        }

        /// <summary>
        /// Stores a single handler; a second call replaces the first rather than adding to it.
        /// </summary>
        internal void AddHoleCallback(HoleCallbackHandle cb)
        {
            actionHandle = cb;
        }

        internal MyNX.Numerics.Vector3 UpVector { get; set; }
        internal bool IncludeZeroDepth { get; set; }
        internal bool WantProfiles { get; set; }
        internal bool SimplifyGeom { get; set; }
        /// <summary>
        /// IntPtr.Zero is passed to Parasolid as a null context pointer.
        /// </summary>
        internal IntPtr Context { get; set; }
        internal bool FaceTracking { get; set; }

        internal unsafe UpDetailDefine[] Recognize(UpFaceSet[] faceSets)
        {
            if (!faceSets.Any())
                return new UpDetailDefine[0];

            var o = new FACE.details_hole_o_v(new FACE.details_hole_o_t(true)
            {
                up = new VECTOR_t((double[])(MyNX.Numerics.Matrix)UpVector),
                include_zero_depth = (LOGICAL_t)IncludeZeroDepth,
                want_profiles = (LOGICAL_t)WantProfiles,
                simplify_geom = (LOGICAL_t)SimplifyGeom,
                cb = OnHole_cb,
                cb_context = Context == IntPtr.Zero ? POINTER_t.@null : new POINTER_t((void*)Context),
                face_tracking = (LOGICAL_t)FaceTracking,
            });

            var opts = new FACE.classify_details_o_t(&o);

            int count = faceSets.Length;
            var faceArrays = faceSets.Select(obj => new FACE.array_t(obj.FaceArray)).ToArray();
            var details = faceSets.Select(obj => obj.Detail).ToArray();
            var list = new System.Collections.Generic.List<UpDetailDefine>();
            // The arrays are pinned so the pointers stay valid for the whole native call.
            fixed (FACE.array_t* faces = faceArrays)
            fixed (detail_t* detail = details)
            {
                FACE.classify_details_r_t results;
                ERROR.code_t err;
                try
                {
                    err = FACE.classify_details(count, faces, detail, &opts, &results);
                    PKException.TryCreate(err);

                    var defines = new UpDetailDefine[results.n_detail_defs];
                    try
                    {
                        for (int i = 0; i < results.n_detail_defs; i++)
                        {
                            // A set may yield several definitions or none, so a definition takes
                            // the Type and IsPerforated of the input set that holds its faces.
                            var defFaces = new UpFaceSet(detail_t.any, results.detail_defs[i].faces);
                            // The set at the same index is tried first, and the whole list is
                            // searched only if that set does not hold the faces. Example: with
                            // three sets where set 1 yields nothing, definition 1 comes from set
                            // 2, so the index check fails and First finds set 2. If no set holds
                            // the faces, First throws and the per-set pass below runs.
                            var faceSet = i < count && faceSets[i].Contains(defFaces) ? faceSets[i] : faceSets.First(obj => obj.Contains(defFaces));
                            defines[i] = new UpDetailDefine(results.detail_defs[i], faceSet.Type, faceSet.IsPerforated);
                        }
                    }
                    finally
                    {
                        // The result is freed before the wrappers are added, also when building
                        // one fails. The wrappers are built first, so they must not depend on
                        // Parasolid memory that is freed here.
                        PKException.TryCreate(FACE.classify_details_r_f(&results));
                    }
                    // Results join the list only after the whole batch succeeds, so the per-set
                    // pass below never duplicates them.
                    list.AddRange(defines);
                }
                catch (Exception e)
                {
                    e.Data.Clear();
                    // Each set is classified alone with the same options. A set that still fails
                    // is skipped with a line in the listing window naming the displayed part, and
                    // the remaining sets go on.
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            fixed (FACE.array_t* face = &faceArrays[i])
                            fixed (detail_t* dtl = &details[i])
                            {
                                err = FACE.classify_details(1, face, dtl, &opts, &results);
                                PKException.TryCreate(err);
                            }

                            var defines = new UpDetailDefine[results.n_detail_defs];
                            try
                            {
                                for (int j = 0; j < results.n_detail_defs; j++)
                                {
                                    // Here the source set is known, so its Type and IsPerforated
                                    // are used directly.
                                    defines[j] = new UpDetailDefine(results.detail_defs[j], faceSets[i].Type, faceSets[i].IsPerforated);
                                }
                            }
                            finally
                            {
                                PKException.TryCreate(FACE.classify_details_r_f(&results));
                            }
                            list.AddRange(defines);
                        }
                        catch (Exception e2)
                        {
                            e2.Data.Clear();
                            string part_name = Path.GetFileNameWithoutExtension(NXOpen.SessionEx.GetSession().Parts.Display.FullPath);
                            WriteInformationWindow($"{part_name}    {NXOpen.UF.UFTextEx.TranslateString2("There are unrecognized holes, please check!")}");
                        }
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// 输出信息窗口
        /// </summary>
        /// <param name="inf">输出信息</param>
        internal void WriteInformationWindow(string inf)
        {
            // Opens the listing window only if it is closed, then appends the text as one line.
            var theUfSession = NXOpen.UF.UFSession.GetUFSession();
            bool isOpen;
            theUfSession.Ui.IsListingWindowOpen(out isOpen);
            if (!isOpen)
            {
                theUfSession.Ui.OpenListingWindow();
            }
            theUfSession.Ui.WriteListingWindow($"{inf}\n");
        }


        /// <summary>
        /// Without a handler, the hole's own cb_result is returned unchanged. With one, the faces
        /// are converted to NX faces and the raw context pointer is passed as an IntPtr.
        /// </summary>
        private unsafe int OnHole_cb(int nFaces, FACE_t* faces, detail_def_hole_t holeDef, POINTER_t context)
        {
            if (actionHandle != null)
            {
                var nxFaces = UpFaceRecognitionFactroy.AskFaces(nFaces, faces);
                var hole_def = new UpDetailDefineHole(holeDef);
                return actionHandle(nFaces, nxFaces, hole_def, (IntPtr)context.Value);
            }
            return holeDef.cb_result;
        }

        private HoleCallbackHandle actionHandle;
    }
}
