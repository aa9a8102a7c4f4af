using System.Linq;
using MyNX.Numerics;
using NXOpen;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// A face's type and direction, as scored by VectorScoring: the normal of a plane, the axis of a
    /// cylinder or cone. FaceType is the face type code of UF_MODL_ask_face_data (16 cylinder,
    /// 17 cone, 22 plane, ...).
    /// </summary>
    internal class FaceAndVector
    {
        private FaceAndVector(Face face)
        {
            var data = face.AskFaceData();
            FaceType = data.Type;
            Vector = data.Direction;
        }

        internal int FaceType { get; }

        internal Vector3 Vector { get; }

        /// <summary>
        /// One entry per face of the body, in face order.
        /// </summary>
        internal static FaceAndVector[] GetFaceVectors(Body body)
        {
            return body.GetFaces().Select(obj => new FaceAndVector(obj)).ToArray();
        }
    }
}

// VectorScoring imports these two namespaces; none of the types it uses lives in them.
namespace OBRELIN.BOM.BOM.Basic
{
}

namespace OBRELIN.BOM.Tools
{
}
