using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NXOpen;
using NXOpen.UF;
using MyNX.Numerics;

namespace OBRELIN.BOM.BOM
{
    class CylinderFace
    {
        internal CylinderFace(Face face)
        {
            Face = face;

            FaceUvBox uvBox = face.AskFaceUvBox();
            // U is the angular parameter, so a full turn gives 2π; IsPeriodic compares against
            // this.
            PeriodicAngle = uvBox.Umax - uvBox.Umin;

            CylinderData data = face.AskCylinderData();
            Position = data.EndPoint;
            MajorAxis = data.Axis;
            // Rounded to 3 decimals so equal sizes compare and print alike, e.g. radius 5.00049
            // gives 10.001.
            Diameter = Math.Round(data.Radius * 2, 3);

            // Height is the V-span: points at both V limits along the same U line.
            FaceProps top = face.AskFaceProps(uvBox.Umin, uvBox.Vmin);
            FaceProps bottom = face.AskFaceProps(uvBox.Umin, uvBox.Vmax);
            double height = (top.Point - bottom.Point).Magnitude;

            // 考虑底面可能有圆角情况
            Axis3 axis = new Axis3(Position, MajorAxis);
            // Conical neighbours on the same axis, joined by convex edges only,
            // add their length to the height.
            foreach (var item in face.AskAdjacFaces().Where(obj => obj.SolidFaceType == Face.FaceType.Conical))
            {
                ConeData coneData = item.AskConeData();
                if (coneData.GetAxis() != axis) continue;
                var edges = face.AskSharedEdges(item);
                if (edges.Any(obj => obj.AskConvexity(0.5) != EdgeConvexity.Convex)) continue;

                height += (coneData.TopPosition - coneData.BottomPoint).Magnitude;
            }

            Height = Math.Round(height, 3);

            //判断内外圆面
            double sign = Position.AskDistance(top.Point, top.UnitFaceNormal);
            IsOuter = sign < 0;

            //将位置投影到Axis上
            double delta = Position.AskDistance(top.Point, MajorAxis);
            Position = Position - MajorAxis * delta;
        }

        internal Face Face { get; private set; }

        internal double Diameter { get; private set; }

        internal double Height { get; private set; }

        internal Point3 Position { get; private set; }

        internal Vector3 MajorAxis { get; private set; }

        internal Vector3 AskNormlVector(double u, double v)
        {
            NXOpen.Tag tag = Face.Tag;
            UFSession session = SessionEx.GetUFSession();
            double[] uv = new double[] { u, v };
            double[] point = new double[3];
            double[] uFirstDerivative = new double[3];
            double[] vFirstDerivative = new double[3];
            double[] uSecondDerivative = new double[3];
            double[] vSecondDerivative = new double[3];
            double[] unitNormal = new double[3];
            double[] radius = new double[2];
            session.Modl.AskFaceProps(tag, uv, point, uFirstDerivative, vFirstDerivative, uSecondDerivative, vSecondDerivative, unitNormal, radius);
            return new Vector3(unitNormal);
        }

        internal Vector3 MinorAxis
        {
            // Normal at U=0 for outer faces, U=π for inner, so both give the same outward
            // direction.
            get { return AskNormlVector(IsOuter ? 0 : Math.PI, 0); }
        }

        internal bool IsOuter { get; private set; }
        
        internal double PeriodicAngle { get; private set; }

        internal bool IsPeriodic
        {
            // Tolerance of 0.01 rad allows for rounding in the UV box.
            get { return Math.Abs(PeriodicAngle - 2 * Math.PI) < 0.01; }
        }

        internal double GetCylinderToPlaneLength()
        {
            List<Face> trackedFaces = new List<Face>();
            trackedFaces.Add(Face);
            Edge[] edges = Face.GetEdges().Where(obj => obj.SolidEdgeType == Edge.EdgeType.Circular).ToArray();
            var faces = TrackPlanar(edges, ref trackedFaces);

            // With no planar face reached, the length is 0.
            if (!faces.Any()) return 0;
            if (faces.Length == 1)
            {
                Matrix3 rotate = Matrix3.UF_MTX3_initialize_z(MajorAxis);
                CSys csys = new CSys(new Point3(), rotate);
                BoundingBox box = new BoundingBox(trackedFaces.ToArray(), csys, true);
                return box.Height;
            }

            // Each plane's mid-UV point projected onto the axis; span from nearest to farthest.
            double[] distance = faces.Select(obj => obj.AskFaceProps2(0.5, 0.5).Point.DistanceToPlane(Position, MajorAxis)).ToArray();
            double min = distance.Min();

            return distance.Max() - min;
        }

        private Face[] TrackPlanar(Edge[] edges, ref List<Face> faces)
        {
            // faces is shared across the recursion so each face is visited once, which stops
            // cycles.
            if (!edges.Any()) return new Face[0];

            List<Face> planarFaces = new List<Face>();
            foreach (var edge in edges)
            {
                var faceArray = edge.GetFaces().Except(faces).ToArray();
                faces.AddRange(faceArray);

                foreach (var item in faceArray)
                {
                    if (item.SolidFaceType == Face.FaceType.Planar)
                    {
                        planarFaces.Add(item);
                        // The first planar face ends that edge's search; later faces on the same
                        // edge are not followed.
                        break;
                    }

                    var subEdges = item.GetEdges().Where(obj => obj.SolidEdgeType == Edge.EdgeType.Circular).ToArray();
                    planarFaces.AddRange(TrackPlanar(subEdges, ref faces));
                }
            }

            return planarFaces.ToArray();
        }

        internal string GetDiameterString()
        {
            return string.Format("{0}", Diameter);
        }

        internal string GetHeightString()
        {
            return string.Format("{0}", Height);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("============================================================");
            stringBuilder.AppendLine(string.Format("{0}", Face));
            stringBuilder.AppendLine(string.Format("Diameter:{0}", Diameter));
            stringBuilder.AppendLine(string.Format("Height:{0}", Height));
            stringBuilder.AppendLine(string.Format("Position:{0}", Position));
            stringBuilder.AppendLine(string.Format("Axis:{0}", MajorAxis));
            stringBuilder.AppendLine(string.Format("IsOuter:{0}", IsOuter));
            stringBuilder.AppendLine(string.Format("IsPeriodic:{0}", IsPeriodic));

            return stringBuilder.ToString();
        }
    }
}
