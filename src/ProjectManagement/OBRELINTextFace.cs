/*
 * Finds groups of faces on a solid body that look like raised or recessed text. It keeps short
 * linear edges of nearly equal length, direction and height, and needs enough of them together.
 * For each such edge it then classifies the neighbouring faces into start, end and vertical sets.
 * The constructor writes the shared static thresholds from configuration before the search runs.
 * Each resulting face group is wrapped in an OBRELINText.
 */
using System.Linq;

using NXOpen;
using NXOpen.Utilities;

using MyNX.Numerics;

namespace OBRELIN.BOM.ProjectManagement
{
    #region 类 OBRELINTextFace
    internal class OBRELINTextFace
    {
        internal OBRELINTextFace(Body body)
        {
            // The thresholds are static, so when the config is active, building any instance
            // changes the values used by every later instance; they must be set before
            // GetTextFaces, whose TextEdgeLength objects read them.
            if (GarviVioData.OBRELINDfConfig.Exclude.TextFaces.Activity)
            {
                DepthMin = GarviVioData.OBRELINDfConfig.Exclude.TextFaces.DepthMin;
                DepthMax = GarviVioData.OBRELINDfConfig.Exclude.TextFaces.DepthMax;
                EdgeNumberMin = GarviVioData.OBRELINDfConfig.Exclude.TextFaces.EdgeNumberMin;
            }
            Body = body;
            OBRELINTexts = GetTextFaces(body).Select(obj => new OBRELINText(obj)).ToArray();
        }

        private static NXOpen.UF.UFSession theUfSession = SessionEx.GetUFSession();

        /// <summary>
        /// Defaults used when the config is inactive: linear edges from 0.05 to 0.6 mm long count
        /// as possible text depth edges, and a group needs at least 6 of them.
        /// </summary>
        private static double DepthMin { get; set; } = 0.05;
        private static double DepthMax { get; set; } = 0.6;
        private static int EdgeNumberMin { get; set; } = 6;

        internal OBRELINText[] OBRELINTexts { get; }

        /// <summary>
        /// 取得文字特征的面
        /// <para>返回元件文字特征的面集合</para>
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        private Face[][] GetTextFaces(Body body)
        {
            var results = new System.Collections.Generic.List<Face[]>();
            // Edges that are not linear or fall outside the depth range keep the default Length of
            // 0.0 and are dropped here; for example, a 0.7 mm edge is excluded with the defaults.
            var textEdges = body.GetEdges().Select(obj => new TextEdgeLength(obj)).Where(obj => obj.Length > 0.0).ToArray();
            foreach (var grouping in textEdges.GroupBy(obj => obj.Length))
            {
                foreach (var midEdges in grouping.GroupBy(obj => obj.Direction))
                {
                    var point = new Point3();
                    // Groups edges by their signed distance, rounded to 0.01, from a plane through
                    // a default-constructed point with the edge direction as its normal, so edges
                    // that start at the same height along that direction fall together.
                    foreach (var level in midEdges.GroupBy(obj => UpGlobal.RoundingMax(obj.RefPoint.DistanceToPlane(point, obj.Direction), 0.01)))
                    {
                        // A level with fewer edges than EdgeNumberMin, for example 5 against the
                        // default 6, is not treated as text.
                        if (level.Count() >= EdgeNumberMin)
                        {
                            var textEdgeFaces = level.ToArray().Select(obj => new TextEdgeFace(obj)).ToArray();
                            var startFaces = textEdgeFaces.SelectMany(obj => obj.StartFaces).Distinct().ToArray();
                            var endFaces = textEdgeFaces.SelectMany(obj => obj.EndFaces).Distinct().ToArray();
                            if (startFaces.Any() && endFaces.Any())
                            {
                                var first = textEdgeFaces.First();
                                // Only the first edge's first end face is sampled at parameters
                                // (0.5, 0.5), and its result stands for the whole level.
                                var faceProps = ((Face)NXObjectManager.Get(first.EndFaces.First())).AskFaceProps2(0.5, 0.5);
                                // The level is accepted only when that face's normal is parallel
                                // to the edge direction and the edge midpoint lies on the negative
                                // side of the face plane.
                                if (faceProps.UnitFaceNormal.IsParallel(first.EdgeLength.Direction) && first.EdgeLength.Midpoint.DistanceToPlane(faceProps.Point, faceProps.UnitFaceNormal) < 0)
                                {
                                    if (startFaces.Length >= endFaces.Length)
                                    {
                                        // Each distinct end face produces one group, made of the
                                        // start and vertical faces of every edge that ends on it;
                                        // Union already removes duplicates.
                                        foreach (var endFace in endFaces)
                                        {
                                            var textEdges1 = textEdgeFaces.Where(obj => obj.EndFaces.Contains(endFace)).ToArray();
                                            var tags = textEdges1.SelectMany(obj => obj.StartFaces).Union(textEdges1.SelectMany(obj => obj.VerticalFaces)).Distinct().ToArray();
                                            results.Add(tags.Select(obj => (Face)NXObjectManager.Get(obj)).ToArray());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return results.ToArray();
        }

        // -----------------------------------------------

        internal Body Body { get; }

        #region 类 OBRELINText
        /// <summary>
        /// Holds one detected group of faces.
        /// </summary>
        internal class OBRELINText
        {
            internal OBRELINText(Face[] faces)
            {
                Faces = faces;
            }

            internal Face[] Faces { get; }
        }
        #endregion

        #region 类 TextEdgeFace
        /// <summary>
        /// Measures one edge; only a linear edge within the depth range gets a rounded Length, a
        /// unit Direction from start to end vertex, its start vertex as RefPoint, and its Midpoint.
        /// </summary>
        private class TextEdgeLength
        {
            internal TextEdgeLength(Edge edge)
            {
                Edge = edge;
                if (edge.SolidEdgeType == Edge.EdgeType.Linear)
                {
                    var length = 0.0;
                    theUfSession.Curve.AskArcLength(edge.Tag, 0.0, 1.0, NXOpen.UF.ModlUnits.ModlMmeter, out length);
                    if (length >= DepthMin && length <= DepthMax)
                    {
                        Length = UpGlobal.RoundingMax(length, 0.01);
                        edge.GetVertices(out Point3 startVertice, out Point3 endVertice);
                        Direction = (endVertice - startVertice).Unitize();
                        RefPoint = startVertice;
                        Midpoint = new Point3(new double[] { (endVertice.X + startVertice.X) / 2.0, (endVertice.Y + startVertice.Y) / 2.0, (endVertice.Z + startVertice.Z) / 2.0 });
                    }
                }
            }

            internal Edge Edge { get; }
            internal double Length { get; }
            internal Point3 RefPoint { get; }
            internal Point3 Midpoint { get; }
            internal Vector3 Direction { get; }
        }
        /// <summary>
        /// Sorts the faces around one depth edge into vertical, start and end faces, using the
        /// edges connected to it.
        /// </summary>
        private class TextEdgeFace
        {
            internal TextEdgeFace(TextEdgeLength textEdgeLength)
            {
                EdgeLength = textEdgeLength;
                // Returns two edge lists for the edge, queried with its start vertex; the faces
                // touching each list are gathered below.
                theUfSession.Modl.AskCnncEdges(textEdgeLength.Edge.Tag, (double[])(Matrix)textEdgeLength.RefPoint, out Tag[] edges1, out Tag[] edges2);
                var faces1 = new System.Collections.Generic.List<Tag>();
                Tag[] edgeFaces1 = null;
                foreach (var tag in edges1)
                {
                    theUfSession.Modl.AskEdgeFaces(tag, ref edgeFaces1);
                    faces1.AddRange(edgeFaces1);
                }
                var faces2 = new System.Collections.Generic.List<Tag>();
                Tag[] edgeFaces2 = null;
                foreach (var tag in edges2)
                {
                    theUfSession.Modl.AskEdgeFaces(tag, ref edgeFaces2);
                    faces2.AddRange(edgeFaces2);
                }
                // Faces touching both lists are taken as the vertical walls, and are removed from
                // both sides before the sides are assigned.
                VerticalFaces = faces1.Intersect(faces2).ToArray();
                // The convexity of the first edge in the first list decides the assignment:
                // concave makes the first list's faces the start faces, otherwise they become the
                // end faces.
                if (((Edge)NXObjectManager.Get(edges1.First())).AskConvexity(0.5) == EdgeConvexity.Concave)
                {
                    StartFaces = faces1.Except(VerticalFaces).ToArray();
                    EndFaces = faces2.Except(VerticalFaces).ToArray();
                    return;
                }
                EndFaces = faces1.Except(VerticalFaces).ToArray();
                StartFaces = faces2.Except(VerticalFaces).ToArray();
            }

            internal TextEdgeLength EdgeLength { get; }
            internal Tag[] VerticalFaces { get; }
            internal Tag[] StartFaces { get; }
            internal Tag[] EndFaces { get; }
        }
        #endregion
    }
    #endregion

}
