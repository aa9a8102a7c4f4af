/*
 * Extension helpers for Point3. The mapping methods move points between work-part and display-part
 * coordinates through the UF session, and AskPointContain tests a point against a face. The rest
 * is plain vector geometry: offsetting along a vector, interpolating, projecting onto a line or a
 * plane, measuring distance to a line, building a plane from three points and finding an arc's
 * midpoint. These geometric methods build on one another: GetAffinePoint and ProjectToLine reuse
 * ConstructVectorByEndPoint and GetEndPointAlongVector, and ProjectToLine calls DistanceToLine
 * first to decide whether any move is needed.
 */
using System;
using MyNX;
using MyNX.Numerics;
using NXOpen;
using NXOpen.UF;

namespace OBRELIN.BOM
{
    /// <summary>
    /// Point3的拓展类
    /// </summary>
    internal static class Point3Ex
    {
        /// <summary>
        /// One UF session is fetched when the class is first used, and the mapping and containment
        /// calls share it.
        /// </summary>
        private static UFSession TheUfSession { get; } =
            NXOpen.SessionEx.GetUFSession();
        /// <summary>
        /// 将工作部件内的点映射到显示部件
        /// </summary>
        /// <param name="workPartPoint"></param>
        /// <returns></returns>
        internal static Point3 MapToDisplayPart(this Point3 workPartPoint)
        {

            var workData = workPartPoint.GetData();
            var displayData = new double[3];
            // Maps from work-part coordinates to root (display-part) coordinates. MapToWorkPart
            // makes the same call with the two systems swapped.
            TheUfSession.Csys.MapPoint(UFConstants.UF_CSYS_WORK_COORDS, workData,
                 UFConstants.UF_CSYS_ROOT_COORDS, displayData);
            return new Point3(displayData);
        }
        /// <summary>
        /// 将显示部件内的点映射至工作部件
        /// </summary>
        /// <param name="displayPartPoint"></param>
        /// <returns></returns>
        internal static Point3 MapToWorkPart(this Point3 displayPartPoint)
        {
            var displayData = displayPartPoint.GetData();
            var workData = new double[3];
            TheUfSession.Csys.MapPoint(UFConstants.UF_CSYS_ROOT_COORDS, displayData,
                UFConstants.UF_CSYS_WORK_COORDS, workData);
            return new Point3(workData);
        }
        /// <summary>
        /// The values match the integer status that AskPointContain casts without checking, so a
        /// code not listed here comes through as a raw enum value.
        /// </summary>
        internal enum PointStatus
        {
            IllegalInput = -1,
            InsideBody = 1,
            OutSideBody = 2,
            OnTheBody = 3
        }

        /// <summary>
        /// 判断点是否处于指定的面上
        /// </summary>
        /// <param name="thePoint"></param>
        /// <param name="theFace"></param>
        internal static PointStatus AskPointContain(this Point3 thePoint, Face theFace)
        {
            var dataOfthePoint = thePoint.GetData();
            int status;
            TheUfSession.Modl.AskPointContainment(dataOfthePoint, theFace.Tag, out status);
            return (PointStatus)status;

        }

        /// <summary>
        /// 判断点是否相同
        /// </summary>
        /// <param name="point"></param>
        /// <param name="comparePoint"></param>
        /// <param name="tol"></param>
        internal static bool IsCoincidentPoints(this Point3 point, Point3d comparePoint, double tol = 0.000001)
        {
            // Each axis is tested on its own with a strict less-than, so the check is a box rather
            // than a sphere. Points 5e-7 apart on every axis pass at the default tol, though their
            // true distance is about 8.7e-7.
            var IsCoincidentX = (System.Math.Abs(point.X - comparePoint.X) < tol);
            var IsCoincidentY = (System.Math.Abs(point.Y - comparePoint.Y) < tol);
            var IsCoincidentZ = (System.Math.Abs(point.Z - comparePoint.Z) < tol);
            return IsCoincidentX && IsCoincidentY && IsCoincidentZ;
        }

        /// <summary>
        /// 沿着某个向量方向延长一定的距离，构建新的点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="vec"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        internal static Point3 GetEndPointAlongVector(this Point3 point, Vector3 vec, double scale = 1.0)
        {
            // The vector is not normalized, so the point moves by scale times the vector's length.
            return new Point3(point.X + scale * vec.X, point.Y + scale * vec.Y, point.Z + scale * vec.Z);
        }

        /// <summary>
        /// 沿着某个方向找仿射点
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        internal static Point3 GetAffinePoint(this Point3 startPoint, Point3 endPoint, double scale = 0.5)
        {
            var vec = startPoint.ConstructVectorByEndPoint(endPoint);
            // Returns start + scale*(end - start). The default 0.5 gives the midpoint, so (0,0,0)
            // and (4,2,0) give (2,1,0); scale 0 returns the start and 1 returns the end.
            return startPoint.GetEndPointAlongVector(vec, scale);
        }

        /// <summary>
        /// 根据两端的坐标构建向量 方向从起始端向结束端
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        internal static Vector3 ConstructVectorByEndPoint(this Point3 startPoint, Point3 endPoint)
        {
            return new Vector3(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y, endPoint.Z - startPoint.Z);
        }

        /// <summary>
        /// 将指定点投影至指定的直线
        /// </summary>
        /// <param name="thePoint"></param>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="tol"></param>
        /// <returns></returns>
        internal static Point3 ProjectToLine(this Point3 thePoint, Point3 startPoint, Point3 endPoint, double tol = 0.0000001)
        {
            var resultPoint = thePoint;
            var distance = thePoint.DistanceToLine(startPoint, endPoint);
            // A point already within tol of the line is returned as it is. If start and end
            // coincide, the distance is NaN, the comparison is false, and the point is also
            // returned unchanged.
            if (distance > tol)
            {
                var vectorOfLine = startPoint.ConstructVectorByEndPoint(endPoint);
                var vectorToPoint = startPoint.ConstructVectorByEndPoint(thePoint);
                var cross1 = vectorOfLine.Cross(vectorToPoint);
                // cross1 is normal to the plane that holds the line and the point. cross1 × line
                // lies in that plane, perpendicular to the line and pointing toward the point, so
                // moving the point by the height against it lands on the foot.
                var cross2 = cross1.Cross(vectorOfLine);
                var area = 0.5 * cross1.Magnitude;//三角形面积
                var bottomEdge = vectorOfLine.Magnitude;//平行四边形底边
                var numerical = area / (bottomEdge * 0.5);//三角形高度
                var cross2Direction2Unit = cross2.Unitize();
                var cross2Direction2UnitGenerate = cross2Direction2Unit.Scale(numerical);
                // Example: line (0,0,0)-(2,0,0) and point (1,3,0) give cross1 (0,0,6) and height
                // 6/2 = 3. cross2 is (0,12,0), which unitizes to (0,1,0), so the point moves by
                // (0,-3,0) to (1,0,0).
                resultPoint = thePoint.GetEndPointAlongVector(cross2Direction2UnitGenerate.Negated());
            }
            return resultPoint;
        }

        /// <summary>
        /// 将指定点投影到平面
        /// </summary>
        internal static Point3 ProjectToPlane(this Point3 thePoint, Plane3 plane)
        {
            //点(x0,y0,z0)到平面Ax+By+Cz+D=0的投影点的计算公式为（其中，n（A,B,C））
            //垂足：（y=x-n(n*x+D)/(n*n),
            //x=x-n(n*x+D)/(n*n),x=x-n(n*x+D)/(n*n)）
            var D = plane.Distance * System.Math.Sqrt(plane.Normal.X * plane.Normal.X + plane.Normal.Y * plane.Normal.Y +
                                                       plane.Normal.Z * plane.Normal.Z);
            // D is the scaled distance, as GetDCoeff computes it, and the plane is read as
            // Ax+By+Cz+D=0. Each coordinate below is the expanded form of P - n(n·P + D)/(n·n), so
            // the normal need not be unit length.
            var A = plane.Normal.X;
            var B = plane.Normal.Y;
            var C = plane.Normal.Z;
            var ABC = A * A + B * B + C * C;
            var x0 = thePoint.X;
            var y0 = thePoint.Y;
            var z0 = thePoint.Z;
            // Example: with n = (0,0,1) and D = -5 the plane is z = 5, and (1,2,9) projects to
            // (1,2,5).
            var pointX = ((B * B + C * C) * x0 - A * (B * y0 + C * z0 + D)) / ABC;
            var pointY = ((A * A + C * C) * y0 - B * (A * x0 + C * z0 + D)) / ABC;
            var pointZ = ((A * A + B * B) * z0 - C * (A * x0 + B * y0 + D)) / ABC;
            return new Point3(pointX, pointY, pointZ);
        }

        /// <summary>
        /// 点到直线的距离
        /// </summary>
        internal static double DistanceToLine(this Point3 thePoint, Point3 startPoint, Point3 endPoint)
        {
            var vectorOfLine = startPoint.ConstructVectorByEndPoint(endPoint);
            var vectorToPoint = startPoint.ConstructVectorByEndPoint(thePoint);
            var cross1 = vectorOfLine.Cross(vectorToPoint);
            var area = 0.5 * cross1.Magnitude;//三角形面积
            var bottomEdge = vectorOfLine.Magnitude;//平行四边形底边
            // The height is |line × toPoint| / |line|, because halving both the area and the base
            // cancels out. Start and end must differ, otherwise the result is 0/0.
            return area / (bottomEdge * 0.5);//三角形高度
        }

        /// <summary>
        /// 通过三点创建平面
        /// </summary>
        /// <param name="firstPoint"></param>
        /// <param name="secondPoint"></param>
        /// <param name="thirdPoint"></param>
        /// <param name="tol"></param>
        internal static Plane3 CreatePlaneBy3Points(this Point3 firstPoint, Point3 secondPoint, Point3 thirdPoint,
            double tol = 0.0000001)
        {
            var firstVector = new Vector3(firstPoint, secondPoint);
            var secondVector = new Vector3(firstPoint, thirdPoint);

            var normal = firstVector.Cross(secondVector).Unitize();
            // Null is returned when the unitized normal's length is not above tol; otherwise the
            // plane passes through firstPoint.
            if (normal.Magnitude > tol)
            {
                return new Plane3(normal, firstPoint);
            }
            return null;
        }

        /// <summary>
        /// 获取指定圆心角的中点
        /// </summary>
        /// <param name="centerPoint"></param>
        /// <param name="arcStartPoint"></param>
        /// <param name="arcEndPoint"></param>
        /// <returns></returns>
        internal static Point3 GetMidArcPoint(this Point3 centerPoint, Point3 arcStartPoint, Point3 arcEndPoint, Point3 refPoint = null)
        {
            var vectorFrom = new Vector3(centerPoint, arcStartPoint);
            var vectorTo = new Vector3(centerPoint, arcEndPoint);
            var angle = vectorFrom.Cross(vectorTo);
            // Start and end directions that are parallel, 0 or 180 degrees apart, give no single
            // midpoint, so null comes back.
            if (angle.Magnitude < 0.0000001)
            {
                return null;
            }
            var radius = centerPoint.AskDistance(arcStartPoint);
            var centerPointAffine = arcStartPoint.GetAffinePoint(arcEndPoint);
            var vectorAffine = new Vector3(centerPoint, centerPointAffine).Unitize();
            // The candidate sits at radius distance from the center, on the line through the chord
            // midpoint. The radius is taken from the start point only, so the end point is
            // expected to lie at the same distance.
            var resultPoint1 = centerPoint.GetEndPointAlongVector(vectorAffine, radius);
            if (refPoint == null)
            {
                return resultPoint1;
            }
            // With a reference point, the candidate mirrored through the center is also built, and
            // the one closer to refPoint wins. Example: center at the origin with ends (1,0,0) and
            // (0,1,0) gives candidates near (0.707,0.707,0) and (-0.707,-0.707,0); a refPoint of
            // (-1,-1,0) picks the second.
            var resultPoint2 = centerPoint.GetEndPointAlongVector(vectorAffine.Negated(), radius);
            var distance1 = refPoint.AskDistance(resultPoint1);
            var distance2 = refPoint.AskDistance(resultPoint2);
            // When the two distances are equal, the mirrored point is returned.
            if (distance1 < distance2)
            {
                return resultPoint1;
            }
            return resultPoint2;
        }
    }
}
