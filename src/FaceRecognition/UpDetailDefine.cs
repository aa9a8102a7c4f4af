/*
 * Copies the results of Parasolid detail recognition into managed objects, so they can still be
 * used after the native result structures are freed. UpDetailDefine keeps the detail type and the
 * NX faces. For holes it also keeps an UpDetailDefineHole built from the native hole record, and
 * then tries to build an UpFeatureHole from it. UpDetailDefineHole converts the hole's frame,
 * depths and smallest radius to NX units through PK.Math, and copies its components in order. Its
 * TotalDepth and Components stay writable because UpFeatureHole rewrites them when it turns a hole
 * round.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NXOpen;
using MyNX.Numerics;
using PK;
using UF = NXOpen.UF;

namespace OBRELIN.BOM.FaceRecognition
{
    internal class UpDetailDefine
    {
        #region Properties

        internal UpFaceRecognitionFactroy.DetailTypes Type { get; }

        internal Face[] Faces { get; }

        internal bool IsHole { get; }

        internal bool IsPerforated { get; }

        internal UpDetailDefineHole Hole { get; }

        internal UpFeatureHole FeatureHole { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Copies one Parasolid detail definition out before its results are freed. Faces with no NX face are dropped;
        /// a hole whose feature cannot be read keeps a null FeatureHole.
        /// </summary>
        internal unsafe UpDetailDefine(detail_def_t def, UpFaceRecognitionFactroy.DetailTypes type, bool isPerforated)
        {
            Type = type;
            IsPerforated = isPerforated;
            // AskFaces yields null where a Parasolid face has no NX Face, so this array can be
            // shorter than def.faces.
            Faces = UpFaceRecognitionFactroy.AskFaces(def.faces).Where(obj => obj != null).ToArray();
            IsHole = def.hole != null;
            if (!IsHole)
            {
                return;
            }
            // Dereferencing passes the native hole struct by value, and the hole constructor reads
            // everything it needs before returning.
            Hole = new UpDetailDefineHole(*def.hole);
            try
            {
                // UpFeatureHole may replace Hole's components, TotalDepth and position when it
                // turns a hole round, so Hole need not match the native data afterwards.
                FeatureHole = new UpFeatureHole(Hole, Faces);
            }
            catch (Exception exc) { exc.Data.Clear(); }
        }

        #endregion
    }

    internal class UpDetailDefineHole
    {
        #region Properties

        internal CSys Position { get; }

        internal double TotalDepth { get; set; }

        internal double SmallestRadius { get; }

        internal double MaximumRadius { get; }

        internal Tag Profile { get; }
   
        internal int UserData { get; }

        internal UpHoleComponent[] Components
        {
            // Each get returns a new array but the same component objects, so setting Depth on an
            // element changes this hole's list too.
            get { return _components.ToArray(); }
            set { _components = value.ToList(); }
        }
        #endregion

        #region Fields

        private List<UpHoleComponent> _components;

        #endregion

        #region Constructor

        internal unsafe UpDetailDefineHole(detail_def_hole_t defHole)
        {
            _components = new List<UpHoleComponent>();
            Position = UpFaceRecognitionFactroy.AskCsys(defHole.origin);
            TotalDepth = PK.Math.AskUgDistance(defHole.total_depth);
            SmallestRadius = PK.Math.AskUgDistance(defHole.smallest_radius);
            UserData = defHole.cb_result;
            for (int i = 0; i < defHole.n_components; i++)
            {
                _components.Add(new UpHoleComponent(defHole.components[i]));
            }
            try
            {
                // A null profile gives tag 0, and a failing cast or lookup also leaves Profile at
                // 0.
                Profile = ((NXPK.Body)defHole.profile)?.NxTag ?? 0;
            }
            catch (Exception) { Profile = 0; }
            try
            {
                // Max throws on an empty sequence, so with no cylindrical component MaximumRadius
                // stays 0. Data is used here without unit conversion.
                MaximumRadius = _components.Where(obj => obj.Type == UpHoleComponent.Types.Cylindrical).Select(obj => obj.Data).Max();
            }
            catch (Exception exc) { exc.Data.Clear(); }
        }

        #endregion
    }
}
