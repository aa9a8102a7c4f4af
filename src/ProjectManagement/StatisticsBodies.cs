/*
 * Groups solid bodies into sets of identical parts and can write each set's size back onto its
 * bodies. A body counts as identical to another when the two have the same number of faces,
 * leaving out excluded text and colour faces, and Compare then reports them the Same. Construction
 * picks the bodies. Commit runs the grouping and stores the result in CommitSameBodyDictionary, so
 * PrintStatisticsInfo shows nothing useful until Commit has run. Each body's group number and
 * position are written through BodyAttribute. Mirror-category bodies are handled differently
 * depending on IsAutoMirror.
 */
namespace OBRELIN.BOM.ProjectManagement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using MyNX.Numerics;

    using NXOpen;
    using NXOpen.UF;
    using static NXOpen.CompareEx;

    internal class StatisticsBodies
    {
        /// <summary>
        /// 是否更新零部件数量
        /// </summary>
        private bool IsUpdatePartQuantity { get; }

        /// <summary>
        /// Bodies that can start a new group; mirror-category bodies are kept apart in
        /// MirrorBodies.
        /// </summary>
        private Body[] CompareBodies { get; set; }

        /// <summary>
        /// Bodies that join the search but, unless IsAutoMirror is set, never start a group.
        /// </summary>
        private Body[] MirrorBodies { get; set; }

        /// <summary>
        /// When true, Mirror-category bodies are reset to BodyNormal as they are grouped, and any
        /// symmetrical match is marked Mirror.
        /// </summary>
        private bool IsAutoMirror { get; }

        /// <summary>
        /// Key is the same-body order starting at 1, and value holds one bounding box per counted
        /// body of that group.
        /// </summary>
        internal Dictionary<int, List<BoundingBox>> CommitSameBodyDictionary { get; set; }

        internal StatisticsBodies(bool isUpdatePartQuantity)
        {
            IsUpdatePartQuantity = isUpdatePartQuantity;
            // Takes the work part's bodies from UpGlobal.Bodys and drops sheet bodies and those
            // categorised BodyAux.
            CompareBodies = UpGlobal.Bodys(SessionEx.GetSession().Parts.Work).Where(obj => !obj.IsSheetBody && BodyCategory.AskBodyType(obj) != PartInfoBase.Categorys.BodyAux).ToArray();

            int[] layers = GarviVioData.OBRELINDfConfig.Exclude.GetExcludeLayers();
            CompareBodies = CompareBodies.Where(obj => !layers.Contains(obj.Layer)).ToArray();
            MirrorBodies = CompareBodies.Where(obj => (BodyCategory.AskBodyType(obj) == PartInfoBase.Categorys.Mirror)).ToArray();
            // Takes the mirror bodies out, so the two arrays never share a body.
            CompareBodies = CompareBodies.Except(MirrorBodies).ToArray();

            CommitSameBodyDictionary = new Dictionary<int, List<BoundingBox>>();
        }


        /// <summary>
        /// 用于特征识别(明细)自动对称
        /// </summary>
        /// <param name="userParts"></param>
        /// <param name="mirrorParts"></param>
        /// <param name="isAutoMirror"></param>
        internal StatisticsBodies(Body[] userParts, Body[] mirrorParts ,bool isAutoMirror=false)
        {
            IsUpdatePartQuantity = false;
            IsAutoMirror = isAutoMirror;
            CompareBodies = userParts;
            MirrorBodies = mirrorParts;
            // The caller's arrays are used as given, with no layer or category filtering.
            CommitSameBodyDictionary = new Dictionary<int, List<BoundingBox>>();
        }

        /// <summary>
        /// 获取排除的特征
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        internal static Face[] GetExcludeFaces(Body body)
        {
            // Text faces are added only when both config switches are on, and colour faces only
            // when their own switch is on. Distinct removes a face that matches both.
            List<Face> exlcuds = new List<Face>();

            if (GarviVioData.OBRELINDfConfig.Function.Bom.PartsIdentification.ExcludeTextFace && GarviVioData.OBRELINDfConfig.Exclude.TextFaces.Activity)
            {
                //基于数据集排除文本特征
                exlcuds.AddRange((new OBRELINTextFace(body)).OBRELINTexts.SelectMany(obj => obj.Faces));
            }

            if (GarviVioData.OBRELINDfConfig.Function.Bom.PartsIdentification.ExcludeColorFace)
            {
                //基于指定的颜色特征
                int[] colors = GarviVioData.OBRELINDfConfig.Exclude.GetExcludeFaceColors();
                exlcuds.AddRange(body.GetFaces().Where(obj => colors.Contains(obj.Color)).ToArray());
            }

            return exlcuds.Distinct().ToArray();
        }


        private Dictionary<int, List<BoundingBox>> PerformCompareBodies(Body[] compareBodies, Body[] mirrorBodies, bool isUpdatePartQuantity)
        {
            // Union drops bodies that appear in both arrays, so a body is grouped once.
            Body[] bodies = (mirrorBodies == null ? compareBodies : compareBodies.Union(mirrorBodies).ToArray());
            // A body is still unassigned while its stored SameBodyOrder is negative; the predicate
            // reads it back through a fresh BodyAttribute.
            Func<Body, bool> predicate = (theBody => (new BodyAttribute(theBody)).SameBodyOrder < 0);

            int count = bodies.Length;
            Dictionary<int, List<BoundingBox>> result = new Dictionary<int, List<BoundingBox>>();

            if (count <= 0) return result;

            int countNum = 1;
            // ToArray forces the lazy Select to run, so every body is reset to -1 before grouping;
            // without it no reset happens and earlier runs' orders would make the predicate skip
            // bodies.
            bodies.Select(obj => new BodyAttribute(obj) { SameBodyOrder = -1 }).ToArray();

            // Bodies with different counts of non-excluded faces can never match, so only bodies
            // within one bucket are compared.
            IGrouping<int, Body>[] cpys = bodies.GroupBy(obj => (obj.GetFaces().Except(GetExcludeFaces(obj)).Count())).ToArray();

            // A body alone in its bucket is a group of one and takes the next order number
            // directly.
            foreach (var cpy in cpys.Where(obj => obj.Count() == 1))
            {
                Body body = cpy.ToArray().First(); ;
                Face[] excludeFaces = GetExcludeFaces(body);
                BoundingBox box;
                // With excluded faces, the orientation comes from a box around the remaining
                // faces. A second box, built after this block, then covers the whole body in that
                // orientation, so its centre may differ.
                if (excludeFaces.Any())
                {
                    try
                    {
                        box = new BoundingBox(body.GetFaces().Except(excludeFaces).OfType<DisplayableObject>().ToArray(), false, false);
                    }
                    catch (Exception ex)
                    {
                        // On failure, the box edges of the whole body are drawn as temporary lines
                        // and a message is written. The exception is then rethrown, which aborts
                        // the whole comparison.
                        box = new BoundingBox(new DisplayableObject[] { body }, false, false);
                        UFSession ufSession = SessionEx.GetUFSession();
                        int workLayer;
                        ufSession.Layer.AskWorkLayer(out workLayer);
                        Tag theView = Tag.Null;
                        ufSession.View.AskWorkView(out theView);
                        UFObj.DispProps parameters = new UFObj.DispProps
                        {
                            color = 211,
                            blank_status = UFConstants.UF_OBJ_BLANKED,
                            line_width = UFConstants.UF_OBJ_WIDTH_ORIGINAL,
                            font = 1,
                            layer = workLayer,
                            highlight_status = false
                        };
                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMinCorner(), (double[])(Matrix)box.AskMinCorner().Move(box.Orientation.XAxis, box.Length), ref parameters);
                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMinCorner(), (double[])(Matrix)box.AskMinCorner().Move(box.Orientation.YAxis, box.Width), ref parameters);
                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMinCorner(), (double[])(Matrix)box.AskMinCorner().Move(box.Orientation.ZAxis, box.Height), ref parameters);
                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMaxCorner(), (double[])(Matrix)box.AskMaxCorner().Move(box.Orientation.XAxis, -box.Length), ref parameters);
                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMaxCorner(), (double[])(Matrix)box.AskMaxCorner().Move(box.Orientation.YAxis, -box.Width), ref parameters);
                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMaxCorner(), (double[])(Matrix)box.AskMaxCorner().Move(box.Orientation.ZAxis, -box.Height), ref parameters);

                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMaxCorner().Move(box.Orientation.YAxis, -box.Width), (double[])(Matrix)box.AskMinCorner().Move(box.Orientation.XAxis, box.Length), ref parameters);
                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMaxCorner().Move(box.Orientation.ZAxis, -box.Height), (double[])(Matrix)box.AskMinCorner().Move(box.Orientation.XAxis, box.Length), ref parameters);
                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMaxCorner().Move(box.Orientation.XAxis, -box.Length), (double[])(Matrix)box.AskMinCorner().Move(box.Orientation.YAxis, box.Width), ref parameters);
                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMaxCorner().Move(box.Orientation.ZAxis, -box.Height), (double[])(Matrix)box.AskMinCorner().Move(box.Orientation.YAxis, box.Width), ref parameters);
                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMaxCorner().Move(box.Orientation.XAxis, -box.Length), (double[])(Matrix)box.AskMinCorner().Move(box.Orientation.ZAxis, box.Height), ref parameters);
                        ufSession.Disp.DisplayTemporaryLine(theView, UFDisp.ViewType.UseWorkView, (double[])(Matrix)box.AskMaxCorner().Move(box.Orientation.YAxis, -box.Width), (double[])(Matrix)box.AskMinCorner().Move(box.Orientation.ZAxis, box.Height), ref parameters);

                        UpGlobal.WriteInformationWindow(body.Name + ": " + UFTextEx.TranslateString2("error! Probably an inappropriate screening option was used!"));
                        Console.WriteLine(ex);

                        throw;
                    }

                    //构造包围盒(此包围盒可能存在中心点不一致)
                    box = new BoundingBox(new DisplayableObject[] { body }, box.Orientation, true);

                }
                else
                {
                    box = new BoundingBox(new DisplayableObject[] { body }, false, false);
                }

                BodyAttribute bodyAttribute = new BodyAttribute(body) { SameBodyOrder = countNum };

                if (IsAutoMirror && BodyCategory.AskBodyType(body) == PartInfoBase.Categorys.Mirror)
                {
                    //如果是自动对称, 则设置为一般特征
                    BodyCategory.SetBodyType(body, PartInfoBase.Categorys.BodyNormal);
                }

                // Each group adds its key and then increments countNum, so keys run 1 to
                // countNum-1 with no gaps.
                result.Add(countNum, new List<BoundingBox> { box });
                bodyAttribute.Position = box.Orientation;
                countNum++;
            }

            // Buckets holding several bodies need pairwise comparison.
            foreach (var cpy in cpys.Where(obj => obj.Count() > 1))
            {
                Body[] group = cpy.ToArray();
                count = group.Length;

                // Comparison data is built once per body with the configured identification
                // tolerance and is looked up by reference below.
                CompareData[] compareDatas = group.Select(obj => GetCompareData(obj, GetExcludeFaces(obj), GarviVioData.OBRELINDfConfig.Function.Bom.PartsIdentification.IdentificationTol)).ToArray();

                for (int j = 0; j < count; j++)
                {
                    Body compareBodie = group[j];
                    // Skips bodies already placed in an earlier group. Without IsAutoMirror, it
                    // also skips Mirror-category bodies so they cannot start a group, though they
                    // can still join one as a Same match.
                    if (!predicate(compareBodie) || (!IsAutoMirror && BodyCategory.AskBodyType(compareBodie) == PartInfoBase.Categorys.Mirror))
                    {
                        continue;
                    }

                    if (IsAutoMirror && BodyCategory.AskBodyType(compareBodie) == PartInfoBase.Categorys.Mirror)
                    {
                        //如果是自动全部体被识别成 镜像类型
                        BodyCategory.SetBodyType(compareBodie, PartInfoBase.Categorys.BodyNormal);
                    }

                    var findCompareData = compareDatas.First(obj => System.Object.ReferenceEquals(obj.NxBody, compareBodie));
                    BodyAttribute bodyAttribute = new BodyAttribute(compareBodie) { SameBodyOrder = countNum };
                    result.Add(countNum, new List<BoundingBox> { findCompareData.Box });
                    bodyAttribute.Position = findCompareData.CSys;
                    // The last body has nobody after it to compare with.
                    if (j != count - 1)
                    {
                        // Only later, still-unassigned bodies are candidates. Example: in a bucket
                        // A, B, C, if A matches B then A and B get order 1 and result[1] holds two
                        // boxes. B is skipped at j=1, and C starts order 2.
                        Body[] remainder = group.Skip(j + 1).Where(predicate).ToArray();
                        for (int i = 0; i < remainder.Length; i++)
                        {
                            Body remainderBody = remainder[i];
                            var findOtherCompareData = compareDatas.First(obj => System.Object.ReferenceEquals(obj.NxBody, remainderBody));
                            // Compares with a fixed tolerance of 0.01, separate from the
                            // identification tolerance used to build the data.
                            CompareType compareResult = Compare(findCompareData, ref findOtherCompareData, 0.01);
                            if (compareResult == CompareType.Same)
                            {
                                if (IsAutoMirror && BodyCategory.AskBodyType(remainderBody) == PartInfoBase.Categorys.Mirror)
                                {
                                  //如果是自动全部体被识别成 镜像类型
                                    BodyCategory.SetBodyType(remainderBody, PartInfoBase.Categorys.BodyNormal);
                                }

                                BodyAttribute bodyAttribute2 = new BodyAttribute(remainderBody) { SameBodyOrder = countNum };
                                result[countNum].Add(findOtherCompareData.Box);
                                bodyAttribute2.Position = findOtherCompareData.CSys;
                            }
                            else if (compareResult == CompareType.Symmetrical)
                            {
                                // A symmetrical match gets this group's order and the Mirror
                                // category only when IsAutoMirror is set or the body is already
                                // Mirror. No box is added, so it is not counted in this group's
                                // quantity. In the other case it stays unassigned and may start
                                // its own group later.
                                if (IsAutoMirror || BodyCategory.AskBodyType(findOtherCompareData.NxBody) == PartInfoBase.Categorys.Mirror)
                                {
                                    //如果是自动全部体被识别成镜像类型
                                    BodyAttribute bodyAttribute2 = new BodyAttribute(remainderBody) { SameBodyOrder = countNum };
                                    BodyCategory.SetBodyType(findOtherCompareData.NxBody, PartInfoBase.Categorys.Mirror);
                                }
                            }
                        }
                    }
                    // Incremented only for bodies that started a group, never for skipped ones.
                    countNum++;
                }
            }

            // When quantities are not wanted, only the order and position attributes have been
            // written.
            if (!isUpdatePartQuantity) return result;

            // Visits every key from 1 to countNum-1, which all exist as shown above.
            for (int j = 1; j < countNum; j++)
            {
                foreach (var item in result[j])
                {
                    // Writes the group size as text onto the body found first in each box's
                    // Proptype. Example: result[1] has two boxes, so both bodies get Count "2".
                    BodyAttribute bodyAttribute = new BodyAttribute((Body)item.Proptype.First()) { Count = $"{result[j].Count}" };
                }
            }
            return result;
        }

        internal void Commit()
        {
            // Replaces any earlier result; each run resets every body's order first.
            CommitSameBodyDictionary = PerformCompareBodies(CompareBodies, MirrorBodies, IsUpdatePartQuantity);
        }

        internal void PrintStatisticsInfo()
        {
            // An empty result, including before Commit has run, prints nothing.
            if (CommitSameBodyDictionary.Count > 0)
            {
                PrintSameBodyDictionaryInfo(CommitSameBodyDictionary);
            }
        }

        /// <summary>
        /// Prints the number of groups, then one line per group. The key is padded to three digits,
        /// so key 7 prints as 007. The quantity is the group's box count.
        /// </summary>
        private void PrintSameBodyDictionaryInfo(Dictionary<int, List<BoundingBox>> sameBodyStatistics)
        {
            string infoSegment01 = "The total of same part type is :";
            string infoSegment02 = "The part";
            string infoSegment03 = "Quantity";
            // The labels are passed through UFTextEx.TranslateString2 before use.
            infoSegment01 = UFTextEx.TranslateString2(infoSegment01);
            infoSegment02 = UFTextEx.TranslateString2(infoSegment02);
            infoSegment03 = UFTextEx.TranslateString2(infoSegment03);

            string info01 = $"{infoSegment01}{sameBodyStatistics.Count}";
            string info02 = string.Join("", (from obj in sameBodyStatistics select $"{infoSegment02} {obj.Key:000} {infoSegment03} {obj.Value.Count}\n").ToArray());
            UpGlobal.WriteInformationWindow(info01);
            UpGlobal.WriteInformationWindow(info02);
        }
    }
}
