/*
 * Plane helpers that derive a distance coefficient by scaling Plane3.Distance with the normal's
 * length, build a Plane3 from a planar NX face, and treat two planes as coplanar when those
 * coefficients agree within 1e-8.
 */
using System;
using MyNX;
using MyNX.Numerics;
using NXOpen;
using NXOpen.UF;

namespace OBRELIN.BOM
{
    /// <summary>
    /// Plane3类的拓展类
    /// </summary>
    internal static class Plane3Ex
    {
        /// <summary>
        /// 获取面距离原点的距离
        /// </summary>
        /// <param name="plane"></param>
        internal static double GetDCoeff(this Plane3 plane)
        {
            // Multiplies Distance by the normal's length, so a unit normal gives back Distance
            // itself. A normal of length 2 with Distance 3 gives 6.
            return plane.Distance * System.Math.Sqrt(plane.Normal.X * plane.Normal.X + plane.Normal.Y * plane.Normal.Y +
                                                 plane.Normal.Z * plane.Normal.Z);
        }

        /// <summary>
        /// 初始化平面
        /// </summary>
        /// <param name="planeFace"></param>
        /// <returns></returns>
        internal static Plane3 InitialPlaneByFace(Face planeFace)
        {
            if (planeFace.SolidFaceType == Face.FaceType.Planar)
            {
                var faceData = planeFace.AskFaceData();

                var point = faceData.Point;
                return new Plane3(faceData.Direction, point);
            }
            // A face that is not planar gets a plane built from a null normal and a null point.
            return new Plane3((Vector3)null, (Point3)null);
        }

        /// <summary>
        /// 房间的两个底面是否是在同一个平面
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="comparePlane"></param>
        internal static bool IsCoplanar(this Plane3 plane, Plane3 comparePlane)
        {
            var planeD = plane.GetDCoeff();
            var comparePlaneD = comparePlane.GetDCoeff();
            // The result rests only on the two coefficients; the normals count only through their
            // lengths.
            return (System.Math.Abs(planeD - comparePlaneD) < 0.00000001);
        }
    }
}
