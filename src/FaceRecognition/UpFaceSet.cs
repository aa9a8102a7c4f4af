/*
 * Holds a detail value with a managed copy of its face records, copied once from the native array
 * passed in. The faces are exposed as NXOpen faces, and the type comes from the factory's
 * classification of the detail. Equality ignores the order of face records, and the hash uses only
 * the detail and the face count.
 */
using System.Collections.Generic;
using System.Linq;

namespace OBRELIN.BOM.FaceRecognition
{
    internal class UpFaceSet
    {
        internal unsafe UpFaceSet(PK.detail_t detail, PK.FACE.array_t faceArray)
        {
            Detail = detail;

            // Copies faceArray.length entries out of the native pointer, so later reads use this
            // managed array.
            var faceTs = new PK.FACE_t[faceArray.length];
            for (var i = 0; i < faceArray.length; i++)
            {
                faceTs[i] = faceArray.array[i];
            }

            FaceArray = faceTs;
        }

        internal bool IsPerforated { get; set; }

        internal PK.detail_t Detail { get; }

        internal PK.FACE_t[] FaceArray { get; }

        internal UpFaceRecognitionFactroy.DetailTypes Type => UpFaceRecognitionFactroy.GetClassifyType(Detail);

        internal NXOpen.Face[] Faces =>
            FaceArray.Select(obj => ((NXPK.Face)obj).NxObejct).OfType<NXOpen.Face>().ToArray();

        internal bool Contains(UpFaceSet other)
        {
            // A null other gives false; an empty other gives true.
            return other?.FaceArray?.All(obj => FaceArray.Contains(obj)) ?? false;
        }

        private bool EqualsArray<T>(IEnumerable<T> t1, IEnumerable<T> t2)
        {
#pragma warning disable IDE0019
            var array1 = t1 as T[] ?? t1.ToArray();
            var array2 = t2 as T[] ?? t2.ToArray();
#pragma warning restore IDE0019
            // Duplicates are not counted, so {a,a,b} equals {a,b,b}.
            return array1.Length == array2.Length && array1.All(obj => array2.Contains(obj));
        }

        protected bool Equals(UpFaceSet other)
        {
            return Detail == other.Detail && EqualsArray(FaceArray, other.FaceArray);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((UpFaceSet)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Detail 2 with three faces gives 794 ^ 3 = 793.
                return ((int)Detail * 397) ^ (FaceArray?.Length ?? 0);
            }
        }
    }
}
