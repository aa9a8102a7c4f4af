/*
 * Lets the user sort the work part's solid bodies into selection lists by category, then, on OK or
 * Apply, writes back the chosen orientation and categories and recomputes each drawing entity's
 * orientation box. ShowF3DDFSpecifyOrientation opens the form and reads the static ReturnValue
 * that OnApply fills. OnInitialize gathers AllBodys, OnShown fills the lists, and OnUpdate keeps
 * them apart from each other. OnApply builds a StatisticsBodies and calls StatisticalPart, which
 * runs FeatureAuxiliary, DirectionAuxiliary and VerifyCorner on each entity's box in that order.
 * Those steps share state through the body's BlankType attribute: TestCylinder1 sets it to
 * Cylinder and TestCylinder2 sets it to Box, and the later steps read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NXOpen;
using NXOpen.BlockStyler;
using NXOpen.UF;
using OBRELIN.BOM.BOM;
using OBRELIN.BOM.MY_Other;
using OBRELIN.BOM.MY_UI.MY_SPEC_ORIE;
using MyNX.Numerics;
using OBRELIN.BOM.Attribute;

namespace OBRELIN.BOM.ProjectManagement
{
    /// <summary>
    /// 该类是一个实现UI块的UI样式用户。
    /// </summary>
    class GarviVioCompareParts : BaseUserBlockForm
    {
        /// <summary>
        /// Session handles shared by the geometry and display helpers below; theSession supplies
        /// the work part, its layers and the display manager.
        /// </summary>
        private static UFSession theUfSession;
        private static Session theSession;
        private static UI theUI;
        /// <summary>
        /// Each field is matched to the dialog block whose name is given in its attribute.
        /// </summary>
        [BlockAttribute("group")]
        private GroupEx group;
        /// <summary>
        /// Orientation block whose Origin and Matrix are loaded from UpDataPart in OnShown and
        /// saved back in OnApply; OnUpdate ignores changes to its top block.
        /// </summary>
        [BlockAttribute("garviVioSpecifyOrientation0")]
        private GarviVioSpecifyOrientation mY_SpecifyOrientation0;
        /// <summary>
        /// OnUpdate returns at once for changes to this value, and no other member reads it.
        /// </summary>
        [BlockAttribute("double0")]
        private DoubleEx double0;
        [BlockAttribute("group1")]
        private GroupEx group1;
        /// <summary>
        /// Main list, filled at start with every body that is not 定制件; OnApply passes it as the
        /// first body array of StatisticsBodies.
        /// </summary>
        [BlockAttribute("bodySelect0")]
        private BodyCollectorEx bodySelect0;
        [BlockAttribute("group11")]
        private GroupEx group11;
        /// <summary>
        /// When true, bodySelect01 is disabled and its bodies are merged into bodySelect0; OnShown
        /// forces it on when group11 is hidden.
        /// </summary>
        [BlockAttribute("toggle0")]
        private ToggleEx toggle0;
        /// <summary>
        /// Holds the bodies whose stored category is 辅助件.
        /// </summary>
        [BlockAttribute("bodySelect01")]
        private BodyCollectorEx bodySelect01;
        [BlockAttribute("group12")]
        private GroupEx group12;
        /// <summary>
        /// Holds the 定制件 bodies; OnApply sets their category and resets their same-body orders to
        /// -1.
        /// </summary>
        [BlockAttribute("bodySelect02")]
        private BodyCollectorEx bodySelect02;
        [BlockAttribute("group13")]
        private GroupEx group13;
        /// <summary>
        /// Remainder list, always rebuilt as AllBodys minus the other three lists; OnFilter refuses
        /// every pick for it.
        /// </summary>
        [BlockAttribute("bodySelect03")]
        private BodyCollectorEx bodySelect03;
        /// <summary>
        /// Pressing it empties bodySelect0 (see OnUpdate).
        /// </summary>
        [BlockAttribute("button0")]
        private ButtonEx button0;
        // The smart-correction settings of Config/F3DexpressBOM.xml.
        private static SmartCorrection SmartCorrection => GarviVioData.OBRELINDfConfig.Function.Bom.SmartCorrection;
        /// <summary>
        /// Classifies one planar or cylindrical face against a reference frame: which frame axis
        /// its direction lies closest to, how close (Product), and whether it lies exactly along
        /// one axis.
        /// </summary>
        private class TestBoundingBoxFaceData
        {
            internal TestBoundingBoxFaceData(Face face, Matrix3 refmMatrix3)
            {
                Parent = face;
                IsCylindrical = face.SolidFaceType == Face.FaceType.Cylindrical;
                // A cylinder contributes its axis and a plane its normal sampled at the middle of
                // its parameter range, so a cylinder along Z groups with planes that face Z.
                Vector3 normal = IsCylindrical ? face.AskCylinderData().Axis : face.AskFaceProps2(0.5, 0.5).UnitFaceNormal;
                // The absolute values drop the sign, so opposite directions score the same; for
                // unit vectors each value is the cosine of the angle to that axis.
                double product1 = Math.Abs(normal.Dot(refmMatrix3.XAxis));
                double product2 = Math.Abs(normal.Dot(refmMatrix3.YAxis));
                double product3 = Math.Abs(normal.Dot(refmMatrix3.ZAxis));
                // Two near-zero products mean the direction lies along the third axis. For
                // example, (0,0,1) gives 0, 0, 1, so count is 2 and the face is orthogonal;
                // (0.6,0.8,0) gives count 1, so it is not.
                int count = 0;
                if (product1 < 1E-5) count++;
                if (product2 < 1E-5) count++;
                if (product3 < 1E-5) count++;
                IsOrthogonal = count == 2;
                // The largest product wins, and ties fall through to Z. For example,
                // (0.707,0.707,0) has product1 equal to product2, so neither is strictly larger,
                // RefNormal becomes Z and Product is 0.
                if (product1 > product2 && product1 > product3)
                {
                    RefNormal = refmMatrix3.XAxis;
                    // Rounding to two places lets faces with nearly the same tilt share one
                    // Product group in TestBoundingBox.
                    Product = Math.Round(product1, 2);
                }
                else if (product2 > product1 && product2 > product3)
                {
                    RefNormal = refmMatrix3.YAxis;
                    Product = Math.Round(product2, 2);
                }
                else
                {
                    RefNormal = refmMatrix3.ZAxis;
                    Product = Math.Round(product3, 2);
                }
                Normal = normal;
            }
            internal bool IsCylindrical { get; }
            internal Face Parent { get; }
            internal Vector3 RefNormal { get; }
            internal Vector3 Normal { get; }
            internal bool IsOrthogonal { get; }
            internal double Product { get; }
        }
        /// <summary>
        /// Loads the dialog layout and registers the custom orientation block under the same name
        /// used by its BlockAttribute.
        /// </summary>
        internal GarviVioCompareParts() : base(@"GarviVioCompareParts.dlx")
        {
            mY_SpecifyOrientation0 = GarviVioSpecifyOrientation.RegisterUserDefinedUIBlock(Dialog, "garviVioSpecifyOrientation0");
        }
        /// <summary>
        /// Carries the result of OnApply out of the form to ShowF3DDFSpecifyOrientation.
        /// </summary>
        static StatisticsBodies ReturnValue { get; set; }
        /// <summary>
        /// statisticsBodies stays null unless OnApply ran before ShowForm returned.
        /// </summary>
        internal static void ShowF3DDFSpecifyOrientation(out StatisticsBodies statisticsBodies)
        {
            // Reset so that a result left from an earlier run is not handed back.
            ReturnValue = null;
            statisticsBodies = null;
            UIEx.ShowForm<GarviVioCompareParts>(null);
            statisticsBodies = ReturnValue;
        }
        #region 私有方法
        #region Override
        /// <summary>
        /// 在UI显示之前，由BlockUI自动调用该方法
        /// </summary>
        protected override void OnInitialize()
        {
            // Only solid bodies are kept; sheet bodies are dropped.
            AllBodys = UpGlobal.Bodys(theSession.Parts.Work).Where(obj => !obj.IsSheetBody).ToArray();
            int[] layers = GarviVioData.OBRELINDfConfig.Exclude.GetExcludeLayers();
            // Occurrences and bodies on the configured exclude layers are removed; AllBodys is the
            // set every selection list is derived from.
            AllBodys = AllBodys.Where(obj => !obj.IsOccurrence && !layers.Contains(obj.Layer)).ToArray();
        }
        private NXOpen.Body[] AllBodys { get; set; }
        /// <summary>
        /// Fills the lists from stored categories. 辅助件 bodies start in both bodySelect0 and
        /// bodySelect01 until OnUpdate(toggle0) resolves the overlap.
        /// </summary>
        private void LoadParts()
        {
            // Everything except 定制件 goes to the main list.
            bodySelect0.SelectedObjects = AllBodys.Where(obj => BodyCategory.AskBodyType(obj) != PartInfoBase.Categorys.定制件).ToArray();
            bodySelect01.SelectedObjects = AllBodys.Where(obj => BodyCategory.AskBodyType(obj) == PartInfoBase.Categorys.辅助件).ToArray();
            bodySelect02.SelectedObjects = AllBodys.Where(obj => BodyCategory.AskBodyType(obj) == PartInfoBase.Categorys.定制件).ToArray();
        }
        /// <summary>
        /// 该方法在打开对话框时调用
        /// </summary>
        protected override void OnShown()
        {
            // The saved orientation is restored only when one exists; otherwise the block keeps
            // its default.
            UpDataPart upDataPart = UpDataPart.GetDataPart();
            if (upDataPart.PositionIsExist)
            {
                mY_SpecifyOrientation0.Origin = upDataPart.Origin;
                mY_SpecifyOrientation0.Matrix = upDataPart.Matrix;
            }
            LoadParts();
            // With group11 hidden the user cannot edit bodySelect01, so the toggle is forced on
            // and the next call merges those bodies into bodySelect0.
            if (!group11.Show)
            {
                toggle0.Value = true;
            }
            // Applies the toggle state: when off it removes the bodySelect01 bodies from
            // bodySelect0, so the two lists start out disjoint.
            OnUpdate(toggle0);
        }
        //------------------------------------------------------------------------------
        // 回调站点
        // 当用户按下确定或应用按钮时，BlockUI将自动调用方法。
        // 在此方法中应用UI值到数据，当这种方法回
        // 返回值为0（假）则应用成功，其他一些价值的记账报价系统两个以确保用户
        // 纠正失败的因素。
        //------------------------------------------------------------------------------
        protected override int OnApply()
        {
            // The orientation is stored before StatisticalPart runs, because FeatureAuxiliary
            // reads UpDataPart's Matrix Z axis as its reference direction.
            UpDataPart upDataPart = UpDataPart.GetDataPart();
            upDataPart.Origin = mY_SpecifyOrientation0.Origin;
            upDataPart.Matrix = mY_SpecifyOrientation0.Matrix;
            // Each 定制件 body gets its category set and both same-body orders set to -1.
            foreach (var measureBody in bodySelect02.SelectedObjects.OfType<Body>())
            {
                BodyCategory.SetBodyType(measureBody, PartInfoBase.Categorys.定制件);
                // The ObjAttribute instance is created only to run the property setters in its
                // initializer.
                new ObjAttribute(measureBody)
                {
                    SameBodyOrder = -1,
                    SpecifySameBodyOrder = -1
                };
            }
            var bodys1 = bodySelect0.SelectedObjects.OfType<Body>().ToArray();
            var bodys2 = bodySelect01.SelectedObjects.OfType<Body>().ToArray();
            // With group11 shown, bodySelect01 bodies are marked 辅助件 only when the toggle is off;
            // when it is on they were already merged into bodySelect0.
            if (group11.Show)
            {
                if (!toggle0.Value)
                {
                    foreach (var measureBody in bodys2)
                    {
                        BodyCategory.SetBodyType(measureBody, PartInfoBase.Categorys.辅助件);
                    }
                }
            }
            else
            {
                // With group11 hidden, both lists are marked 标准件 and merged into one, and the
                // toggle is cleared so StatisticsBodies receives them as a single set.
                foreach (var measureBody in bodys1)
                {
                    BodyCategory.SetBodyType(measureBody, PartInfoBase.Categorys.标准件);
                }
                foreach (var measureBody in bodys2)
                {
                    BodyCategory.SetBodyType(measureBody, PartInfoBase.Categorys.标准件);
                }
                // Union drops duplicates, so a body found in both lists appears once.
                bodys1 = bodys1.Union(bodys2).ToArray();
                toggle0.Value = false;
            }
            // When the toggle is on, the second array is passed as null and the flag as true;
            // otherwise bodys2 is passed separately.
            StatisticsBodies statisticsBodies = new StatisticsBodies(bodys1, toggle0.Value?null:bodys2, toggle0.Value);
            ReturnValue = statisticsBodies;
            // Recomputes the entity orientations from the committed statistics, then clears
            // GarviVioAddPiecePart's cached collection; returning 0 reports success to the dialog.
            StatisticalPart(statisticsBodies);
            GarviVioAddPiecePart.BomEntityCollection = null;

            return 0;
        }

        /// <summary>
        /// Checks whether the box's orientation already fits the body's faces. It returns res true
        /// with either the original box or a new box aligned to two perpendicular face directions,
        /// or res false with the original box when no rule matches.
        /// </summary>
        NXOpen.BoundingBox TestBoundingBox(NXOpen.BoundingBox box, out bool res)
        {
            res = false;
            // Proptype may hold a body or faces; in the second case the body of the first face is
            // used, and a box with neither is returned unchanged.
            Body body = box.Proptype.OfType<Body>().FirstOrDefault();
            if (body == null)
            {
                NXOpen.Face face = box.Proptype.OfType<NXOpen.Face>().FirstOrDefault();
                body = face?.GetBody();
                if (body == null)
                {
                    return box;
                }
            }
            Matrix3 matrix3 = box.Orientation.Orientation;
            List<TestBoundingBoxFaceData> list = new List<TestBoundingBoxFaceData>();
            // flags[i] records that a planar face lies exactly along axis i of the box.
            bool[] flags = new bool[3];
            foreach (Face face in body.GetFaces())
            {
                if (face.SolidFaceType == Face.FaceType.Planar
                    || face.SolidFaceType == Face.FaceType.Cylindrical)
                {
                    TestBoundingBoxFaceData testBoundingBoxFaceData = new TestBoundingBoxFaceData(face, matrix3);
                    if (testBoundingBoxFaceData.IsOrthogonal
                        && !testBoundingBoxFaceData.IsCylindrical)
                    {
                        // RefNormal is one of matrix3's own axes, so these parallel tests pick out
                        // the axis that the face constructor chose.
                        if (matrix3.XAxis.IsParallel(testBoundingBoxFaceData.RefNormal))
                            flags[0] = true;
                        else if (matrix3.YAxis.IsParallel(testBoundingBoxFaceData.RefNormal))
                            flags[1] = true;
                        else if (matrix3.ZAxis.IsParallel(testBoundingBoxFaceData.RefNormal))
                            flags[2] = true;
                    }
                    list.Add(testBoundingBoxFaceData);
                }
                // This runs after each face: as soon as two axes each have an aligned planar face,
                // the box is accepted as it is and the rest of the faces are not examined. For
                // example, a block whose first faces face X and Z returns after the second of
                // them.
                if (flags.Select(o => o ? 1 : 0).Sum() <= 1) continue;
                res = true;
                return box;
            }
            // Keeps faces whose direction is within about 11 degrees of an axis (cosine above
            // 0.98) and groups them by their rounded Product, such as 0.99 or 1.
            var results1 = list
                .Where(obj => obj.Product > 0.98).ToArray()
                .GroupBy(obj => obj.Product).ToArray();
            foreach (var result in results1)
            {
                TestBoundingBoxFaceData[] testBoundingBoxFaceDatas = result
                    .Where(obj => !obj.IsCylindrical)
                    .ToArray();
                // A group needs at least three planar faces; the first face's normal and the first
                // normal perpendicular to it define the new frame.
                if (testBoundingBoxFaceDatas.Length <= 2) continue;
                TestBoundingBoxFaceData first = testBoundingBoxFaceDatas.First();
                TestBoundingBoxFaceData perpendicular = testBoundingBoxFaceDatas.FirstOrDefault(obj => obj.Normal.IsPerpendicular(first.Normal));
                if (perpendicular == null) continue;
                res = true;
                // The new box is built around the same proptype in a frame made from the two
                // normals, with its origin at the zero point.
                return new NXOpen.BoundingBox(box.Proptype, new CSys(new Point3(), first.Normal, perpendicular.Normal),true);
            }
            // Second pass over the same groups: it needs at least two cylinders, but the
            // perpendicular partner may be any face of the group, planes included.
            foreach (var result in results1)
            {
                TestBoundingBoxFaceData[] testBoundingBoxFaceDatas = result
                    .Where(obj => obj.IsCylindrical)
                    .ToArray();
                if (testBoundingBoxFaceDatas.Length <= 1) continue;
                TestBoundingBoxFaceData first = testBoundingBoxFaceDatas.First();
                TestBoundingBoxFaceData perpendicular = result.FirstOrDefault(obj => obj.Normal.IsPerpendicular(first.Normal));
                if (perpendicular == null) continue;
                res = true;
                return new NXOpen.BoundingBox(box.Proptype, new CSys(new Point3(), first.Normal, perpendicular.Normal),true);
            }
            // Fallback over all faces whatever their Product: the groups with the largest member
            // count are tried first, then the next largest, and so on.
            var results2 = list.GroupBy(obj => obj.Product).ToArray();
            while (true)
            {
                if (!results2.Any()) break;
                int max = results2.Max(obj => obj.Count());
                var linqerSames = results2.Where(obj => obj.Count() == max).ToArray();
                foreach (var linqSame in linqerSames)
                {
                    TestBoundingBoxFaceData[] raw = linqSame.ToArray();
                    int count = raw.Count();
                    // Groups of two or fewer faces are skipped.
                    if (count <= 2)
                    {
                        continue;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        TestBoundingBoxFaceData testBoundingBoxFaceData1 = raw[i];
                        TestBoundingBoxFaceData testBoundingBoxFaceData2 = raw.FirstOrDefault(obj => obj.Normal.IsPerpendicular(testBoundingBoxFaceData1.Normal));
                        if (testBoundingBoxFaceData2 == null)
                            continue;
                        // The i-th face and the first face perpendicular to it supply the frame
                        // axes of the returned box.
                        TestBoundingBoxFaceData perpendicular = raw.FirstOrDefault(obj => obj.Normal.IsPerpendicular(testBoundingBoxFaceData1.Normal) || obj.Normal.IsPerpendicular(testBoundingBoxFaceData2.Normal));
                        if (perpendicular != null)
                        {
                            res = true;
                            return new NXOpen.BoundingBox(box.Proptype, new CSys(new Point3(), testBoundingBoxFaceData1.Normal, testBoundingBoxFaceData2.Normal),true);
                        }
                    }

                }
                // Removes the groups just tried, so the next pass handles the next largest count;
                // the loop ends when no groups remain.
                results2 = results2.Where(obj => !(obj.Count() == max)).ToArray();
            }
            // When nothing matched, the body is unblanked and its layer made selectable so the
            // user can see it; the box is returned unchanged with res false.
            DisplayEntitys(new DisplayableObject[] { body });
            return box;
        }
        /// <summary>
        /// Decides whether a cylinder face is the body's outer round surface. A box is fitted
        /// around the body in a frame built on the cylinder axis as Z. When the diameter matches
        /// the larger of length and width within 0.001 it is, and csys and the Cylinder blank type
        /// are set. For example, radius 10 gives 20, which matches a 20 by 20 box.
        /// </summary>
        bool TestCylinder1(CylinderData cylinderData, ref CSys csys)
        {
            Body body = cylinderData.Face.GetBody();
            Matrix3 matrix3 = Matrix3.UF_MTX3_initialize_z(cylinderData.Axis);
            var bounding = new BoundingBox(new[] { body }, new CSys(new Point3(), matrix3), true);
            // Despite the name, this holds the diameter.
            double radius = cylinderData.Radius * 2;
            double max = Math.Max(bounding.Length, bounding.Width);
            if (Math.Abs(radius - max) < 1E-3)
            {
                // The origin is the box centre moved down half the height along Z, that is, the
                // centre of the end face at minimum Z.
                csys = new CSys(bounding.AskCenter().Move(bounding.Orientation.ZAxis.Negated(), bounding.Height / 2),
                    bounding.Orientation.Orientation);
                new BodyAttribute(body).BlankType = AttributeBase<Body>.BlankTypes.Cylinder;
                Vector3 xAxis = csys.XAxis;
                // Adjacent faces fix the rotation about the axis. Any face whose direction is
                // parallel or perpendicular to the current X returns at once and keeps csys as it
                // is.
                Face[] adjacFaces = FaceEx.AskAdjacFaces(cylinderData.Face);
                List<CylinderData> cylinderDatas = new List<CylinderData>();
                List<ConeData> conesDatas = new List<ConeData>();
                List<FaceProps> faceProps = new List<FaceProps>();
                foreach (var face in adjacFaces)
                {
                    var faceType = face.SolidFaceType;
                    switch (faceType)
                    {
                        case Face.FaceType.Cylindrical:
                            {
                                var cylinderData1 = FaceEx.AskCylinderData(face);
                                var axis = cylinderData1.Axis;
                                if (axis.IsParallel(xAxis) || axis.IsPerpendicular(xAxis))
                                    return true;
                                // Faces whose axis or normal is at right angles to the cylinder
                                // axis, within 0.001 rad, are collected as candidates for X.
                                if (Math.Abs(axis.AskAngleBetween(csys.ZAxis) - Math.PI / 2) < 0.001)
                                    cylinderDatas.Add(cylinderData1);
                            }
                            break;
                        case Face.FaceType.Conical:
                            {
                                var coneData = face.AskConeData();
                                var axis = coneData.GetAxis().Axis;
                                if (axis.IsParallel(xAxis) || axis.IsPerpendicular(xAxis))
                                    return true;
                                if (Math.Abs(axis.AskAngleBetween(csys.ZAxis) - Math.PI / 2) < 0.001)
                                    conesDatas.Add(coneData);
                            }
                            break;
                        case Face.FaceType.Planar:
                            {
                                var faceProp = face.AskFaceProps2(0.5, 0.5);
                                if (faceProp.UnitFaceNormal.IsParallel(xAxis) || faceProp.UnitFaceNormal.IsPerpendicular(xAxis))
                                    return true;
                                if (Math.Abs(faceProp.UnitFaceNormal.AskAngleBetween(csys.ZAxis) - Math.PI / 2) < 0.001)
                                    faceProps.Add(faceProp);
                            }
                            break;
                    }
                }
                // Planes take priority over cylinders, and cylinders over cones; the first
                // candidate's direction becomes X and Y is Z cross X, so Z stays the cylinder
                // axis.
                if (faceProps.Any())
                {
                    Vector3 normal = faceProps.First().UnitFaceNormal;
                    csys = new CSys(csys.Origin, new Matrix3(normal, csys.ZAxis.Cross(normal), csys.ZAxis));
                }
                else if (cylinderDatas.Any())
                {
                    Vector3 axis = cylinderDatas.First().Axis;
                    csys = new CSys(csys.Origin, new Matrix3(axis, csys.ZAxis.Cross(axis), csys.ZAxis));
                }
                else if (conesDatas.Any())
                {
                    Vector3 axis = conesDatas.First().GetAxis().Axis;
                    csys = new CSys(csys.Origin, new Matrix3(axis, csys.ZAxis.Cross(axis), csys.ZAxis));
                }
                return true;
            }
            // Returns false when the diameter does not match; csys and the attribute are left
            // untouched.
            return false;
        }
        /// <summary>
        /// Makes the objects visible. Null or empty input does nothing. Every layer they use, other
        /// than the work layer, is set selectable before unblanking.
        /// </summary>
        void DisplayEntitys(DisplayableObject[] displayableObjects)
        {
            if (displayableObjects == null || !displayableObjects.Any()) return;
            Layer.StateCollection states = theSession.Parts.Work.Layers.GetStates();
            int workLayer = theSession.Parts.Work.Layers.WorkLayer;
            int[] layers = displayableObjects.Select(obj => obj.Layer).Distinct().ToArray();
            foreach (int layer in layers)
            {
                if (workLayer != layer) states.SetState(layer, Layer.State.Selectable);
            }
            theSession.Parts.Work.Layers.SetStates(states);
            theSession.DisplayManager.UnblankObjects(displayableObjects);
        }
        /// <summary>
        /// Looks for a cylinder face that touches the side of the box and passes it to
        /// TestCylinder1, returning true on the first success. Three passes test cylinders whose
        /// axis lies roughly along Z, then X, then Y.
        /// </summary>
        bool TestCylinder2(NXOpen.BoundingBox box, ref CSys cSys)
        {
            Body body = box.Proptype.First() as Body;
            if (body == null)
                body = box.Proptype.OfType<NXOpen.Face>().FirstOrDefault()?.GetBody();
            // This assumes a body is found, either directly or through the first face.
            var cylinderDatas = body.GetFaces().Where(obj => obj.SolidFaceType == Face.FaceType.Cylindrical).Select(obj => obj.AskCylinderData()).ToArray();
            Point3 min = box.AskMinCorner();
            Point3 max = box.AskMaxCorner();
            CSys position = box.Orientation;
            const double error = Math.PI / 4;
            const double radian = Math.PI / 2;
            Vector3 xAxis = position.XAxis;
            Vector3 yAxis = position.YAxis;
            Vector3 zAxis = position.ZAxis;
            Vector3 xNegatedAxis = position.XAxis.Negated();
            Vector3 yNegatedAxis = position.YAxis.Negated();
            Vector3 zNegatedAxis = position.ZAxis.Negated();
            var x = (double[])xAxis;
            var y = (double[])yAxis;
            var z = (double[])zAxis;
            var xn = (double[])xNegatedAxis;
            var yn = (double[])yNegatedAxis;
            var zn = (double[])zNegatedAxis;
            Point3 point3;
            double[] extreme = new double[3];
            int[] nums = new int[3];
            foreach (var cylinderData in cylinderDatas)
            {
                // The test holds when the axis is within 45 degrees of the given axis or its
                // opposite. For example, an angle of 0 or pi gives 0 and passes; pi/4 gives
                // exactly pi/4 and fails, as does pi/2.
                if (Math.Abs(Math.Abs(cylinderData.Axis.AskAngleBetween(zAxis) - radian) - radian) < error)
                {
                    // AskExtreme returns the face's outermost point along the first direction,
                    // with ties broken by the next two. If that point lies on the box's max plane
                    // within 0.001, the cylinder reaches that side; +X, +Y, -X and -Y are tried in
                    // turn.
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, x, y, z, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(max, xAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, y, x, z, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(max, yAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, xn, y, z, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(min, xNegatedAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, yn, x, z, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(min, yNegatedAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    // Counts the cylinders of this axis family for which no side test succeeded.
                    nums[2]++;
                }
            }
            foreach (var cylinderData in cylinderDatas)
            {
                if (Math.Abs(Math.Abs(cylinderData.Axis.AskAngleBetween(xAxis) - radian) - radian) < error)
                {
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, y, z, x, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(max, yAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, z, y, x, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(max, zAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, yn, zn, x, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(min, yNegatedAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, zn, yn, x, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(min, zNegatedAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    nums[0]++;
                }
            }
            foreach (var cylinderData in cylinderDatas)
            {
                if (Math.Abs(Math.Abs(cylinderData.Axis.AskAngleBetween(yAxis) - radian) - radian) < error)
                {
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, x, z, y, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(max, xAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, z, x, y, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(max, zAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, xn, zn, y, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(min, xNegatedAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    theUfSession.Modl.AskExtreme(cylinderData.Face.Tag, zn, xn, y, out _, extreme);
                    point3 = new Point3(extreme);
                    if (Math.Abs(point3.DistanceToPlane(min, zNegatedAxis)) < 0.001)
                        if (TestCylinder1(cylinderData, ref cSys)) return true;
                    nums[1]++;
                }
            }
            // If Z is not the largest count, the axes are cycled so the winning family becomes Z.
            // For example, counts {3,1,2} take the X branch: (Y,Z,X) puts the old X in the Z slot.
            // A tie with Z, or all counts zero, keeps cSys as it is.
            int maxNumber = nums.Max();
            if (nums[2] != maxNumber)
            {
                if (nums[0] == maxNumber)
                    cSys = new CSys(cSys.Origin, new Matrix3(cSys.YAxis, cSys.ZAxis, cSys.XAxis));
                else if (nums[1] == maxNumber)
                    cSys = new CSys(cSys.Origin, new Matrix3(cSys.ZAxis, cSys.XAxis, cSys.YAxis));
            }
            // No cylinder matched, so the body is marked as a box blank.
            new BodyAttribute(body).BlankType = AttributeBase<Body>.BlankTypes.Box;
            return false;
        }
        /// <summary>
        /// Draws the twelve edges of the body's box in the body's stored Position frame as
        /// temporary lines in the work view; a null body draws nothing.
        /// </summary>
        void UpdatePreviewBox(Body body)
        {
            if (body == null) return;
            CSys position = new BodyAttribute(body).Position;
            BoundingBox bounding = new BoundingBox(new[] { body }, position, true);
            Point3 min = bounding.AskMinCorner();
            Point3 max = bounding.AskMaxCorner();
            Tag view;
            theUfSession.View.AskWorkView(out view);
            UFObj.DispProps dispProps;
            dispProps.layer = theSession.Parts.Display.Layers.WorkLayer;
            dispProps.color = 186;
            dispProps.blank_status = 0;
            dispProps.line_width = 0;
            dispProps.font = 3;
            dispProps.highlight_status = true;
            // Three edges start at the min corner and three at the max corner, one along each
            // axis.
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])min, (double[])min.Move(position.XAxis, bounding.Length), ref dispProps);
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])min, (double[])min.Move(position.YAxis, bounding.Width), ref dispProps);
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])min, (double[])min.Move(position.ZAxis, bounding.Height), ref dispProps);
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])max, (double[])max.Move(position.XAxis, -bounding.Length), ref dispProps);
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])max, (double[])max.Move(position.YAxis, -bounding.Width), ref dispProps);
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])max, (double[])max.Move(position.ZAxis, -bounding.Height), ref dispProps);
            // The remaining six edges join the corners next to min with the corners next to max.
            // For example, min+L·X to max−W·Y is the vertical edge at x=L, y=0.
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])min.Move(position.XAxis, bounding.Length), (double[])max.Move(position.YAxis, -bounding.Width), ref dispProps);
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])min.Move(position.XAxis, bounding.Length), (double[])max.Move(position.ZAxis, -bounding.Height), ref dispProps);
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])min.Move(position.YAxis, bounding.Width), (double[])max.Move(position.XAxis, -bounding.Length), ref dispProps);
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])min.Move(position.YAxis, bounding.Width), (double[])max.Move(position.ZAxis, -bounding.Height), ref dispProps);
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])min.Move(position.ZAxis, bounding.Height), (double[])max.Move(position.XAxis, -bounding.Length), ref dispProps);
            theUfSession.Disp.DisplayTemporaryLine(view, UFDisp.ViewType.UseWorkView, (double[])min.Move(position.ZAxis, bounding.Height), (double[])max.Move(position.YAxis, -bounding.Width), ref dispProps);
        }
        /// <summary>
        /// Builds the final frame for one body's box. It refines the box with TestBoundingBox and
        /// points Z toward the saved orientation's Z. It then tries the cylinder rules or, failing
        /// them, axis reselection and hole voting, and finally turns X toward global X.
        /// Non-cylinders get the box min corner as origin.
        /// </summary>
        CSys FeatureAuxiliary(NXOpen.BoundingBox box)
        {
            NXOpen.BoundingBox box1 = TestBoundingBox(box, out var test);
            CSys cSys2 = box1.Orientation;
            Body body = box1.Proptype.First() as Body;
            if (body == null)
                body = box1.Proptype.OfType<NXOpen.Face>().FirstOrDefault()?.GetBody();
            Vector3 refVector = UpDataPart.GetDataPart().Matrix.ZAxis;
            CSys cSys1 = box1.Orientation;
            double angle = refVector.AskAngleBetween(cSys1.ZAxis);
            Vector3 zAxis = cSys1.ZAxis;
            Vector3 yAxis = cSys1.YAxis;
            // Only +Z and -Z of the tested box compete here. For example, with a saved Z of
            // (0,0,1) and a box Z of (0,0,-1), the angles are pi and 0, so Z is flipped.
            if (refVector.AskAngleBetween(cSys1.ZAxis.Negated()) < angle)
            {
                angle = refVector.AskAngleBetween(cSys1.ZAxis.Negated());
                zAxis = cSys1.ZAxis.Negated();
                yAxis = cSys1.YAxis;
            }
            // X is taken as Y cross Z, keeping the frame right-handed.
            CSys cSys3 = new CSys(new Point3(),
                new Matrix3(yAxis.Cross(zAxis), yAxis, zAxis));
            if (TestCylinder2(box1, ref cSys3))
            {
                Body firstBody = box1.Proptype.FirstOrDefault() as Body;
                if (firstBody != null)
                {
                    // The longest straight edge perpendicular to Z (the first of any within 0.001
                    // of the maximum) is used to turn cSys3 about Z so its X follows that edge.
                    NXOpen.EvalLineData<NXOpen.Edge>[] evalLineDatas = firstBody.GetEdges().Where(obj => obj.SolidEdgeType == NXOpen.Edge.EdgeType.Linear).ToArray().Select(obj => obj.AskEvalLineData()).Where(obj => obj.UnitVector.IsPerpendicular(cSys3.ZAxis)).ToArray();
                    if (evalLineDatas.Any())
                    {
                        double maxNum = evalLineDatas.Max(obj => obj.Length);
                        EvalLineData<NXOpen.Edge> longestEdge = evalLineDatas.First(obj => Math.Abs(obj.Length - maxNum) < 0.001);
                        double angle_1 = longestEdge.UnitVector.AskAngleBetween(cSys3.XAxis, cSys3.ZAxis);
                        double[] rotation = new double[9];
                        theUfSession.Mtx3.RotateAboutAxis((double[])cSys3.ZAxis, angle_1, rotation);
                        cSys3.Orientation = cSys3.Orientation.Multiply(new Matrix3(rotation));
                    }
                }

                cSys2 = cSys3;
            }
            else
            {
                // When TestBoundingBox found no fit, the preview box is drawn and a message asks
                // the user to set the orientation by hand.
                if (!test)
                {
                    UpdatePreviewBox(body);
                    UpGlobal.WriteInformationWindow(NXOpen.UF.UFTextEx.TranslateString2("The red wireframe entity coordinates may not be correct! Please specify by hand!"));
                }
                // With CylinderAuxiliary off, all six box directions compete to be the Z closest
                // to the saved Z. For example, if the box X is (0,0,1) and the saved Z is too, the
                // angle 0 wins, so Z becomes the box X and Y becomes the box Z.
                if (!SmartCorrection.CylinderAuxiliary)
                {
                    if (refVector.AskAngleBetween(cSys1.XAxis) < angle)
                    {
                        angle = refVector.AskAngleBetween(cSys1.XAxis);
                        zAxis = cSys1.XAxis;
                        yAxis = cSys1.ZAxis;
                    }
                    if (refVector.AskAngleBetween(cSys1.XAxis.Negated()) < angle)
                    {
                        angle = refVector.AskAngleBetween(cSys1.XAxis.Negated());
                        zAxis = cSys1.XAxis.Negated();
                        yAxis = cSys1.ZAxis;
                    }
                    if (refVector.AskAngleBetween(cSys1.YAxis) < angle)
                    {
                        angle = refVector.AskAngleBetween(cSys1.YAxis);
                        zAxis = cSys1.YAxis;
                        yAxis = cSys1.XAxis;
                    }
                    if (refVector.AskAngleBetween(cSys1.YAxis.Negated()) < angle)
                    {
                        angle = refVector.AskAngleBetween(cSys1.YAxis.Negated());
                        zAxis = cSys1.YAxis.Negated();
                        yAxis = cSys1.XAxis;
                    }

                    cSys3 = new CSys(new Point3(),
                        new Matrix3(yAxis.Cross(zAxis), yAxis, zAxis));
                }
                // FeatureAuxiliary values 1 and 2 enable hole voting: the body's holes are counted
                // by which cSys3 axis their axis is parallel to.
                if (SmartCorrection.FeatureAuxiliary == 1 || SmartCorrection.FeatureAuxiliary == 2)
                {
                    var bodyHoles = new OBRELINHoleValidation(new[] { body }).Holes?.FirstOrDefault();
                    if (bodyHoles != null)
                    {
                        int[] nums = new int[3];
                        foreach (var bodyHole in bodyHoles.Holes)
                        {
                            var axis = bodyHole.Orientation.ZAxis;
                            if (axis.IsParallel(cSys3.XAxis))
                            {
                                nums[0]++;
                            }
                            else if (axis.IsParallel(cSys3.YAxis))
                            {
                                nums[1]++;
                            }
                            else if (axis.IsParallel(cSys3.ZAxis))
                            {
                                nums[2]++;
                            }
                        }
                        int maxCount = nums.Max();
                        // Ties go to Z first, then Y. On a Z majority the frame changes only when
                        // the value is 2, and then Z flips if more holes point against it than
                        // along it.
                        if (maxCount == nums[2])
                        {
                            if (SmartCorrection.FeatureAuxiliary == 2)
                            {
                                int[] numsPlus = new int[2];
                                foreach (var onlyHole in bodyHoles.Holes.Where(obj => obj.Orientation.ZAxis.IsParallel(cSys3.ZAxis)))
                                {
                                    if (onlyHole.Orientation.ZAxis.IsNegated(cSys3.ZAxis))
                                    {
                                        numsPlus[0]++;
                                    }
                                    else
                                    {
                                        numsPlus[1]++;
                                    }
                                }
                                if (numsPlus[0] > numsPlus[1])
                                {
                                    cSys3 = new CSys(new Point3(), new Matrix3(cSys3.YAxis.Cross(cSys3.ZAxis.Negated()), cSys3.YAxis, cSys3.ZAxis.Negated()));
                                }
                            }
                        }
                        else if (maxCount == nums[1])
                        {
                            int[] numsPlus = new int[2];
                            foreach (var onlyHole in bodyHoles.Holes.Where(obj => obj.Orientation.ZAxis.IsParallel(cSys3.YAxis)))
                            {
                                if (onlyHole.Orientation.ZAxis.IsNegated(cSys3.YAxis))
                                {
                                    numsPlus[0]++;
                                }
                                else
                                {
                                    numsPlus[1]++;
                                }
                            }
                            if (numsPlus[0] > numsPlus[1])
                            {
                                cSys3 = new CSys(new Point3(), new Matrix3(cSys3.XAxis.Cross(cSys3.YAxis.Negated()), cSys3.XAxis, cSys3.YAxis.Negated()));
                            }
                            else
                            {
                                cSys3 = new CSys(new Point3(), new Matrix3(cSys3.XAxis.Cross(cSys3.YAxis), cSys3.XAxis, cSys3.YAxis));
                            }
                        }
                        else
                        {
                            int[] numsPlus = new int[2];
                            foreach (var onlyHole in bodyHoles.Holes.Where(obj => obj.Orientation.ZAxis.IsParallel(cSys3.XAxis)))
                            {
                                if (onlyHole.Orientation.ZAxis.IsNegated(cSys3.XAxis))
                                {
                                    numsPlus[0]++;
                                }
                                else
                                {
                                    numsPlus[1]++;
                                }
                            }
                            if (numsPlus[0] > numsPlus[1])
                            {
                                cSys3 = new CSys(new Point3(), new Matrix3(cSys3.YAxis.Cross(cSys3.XAxis.Negated()), cSys3.YAxis, cSys3.XAxis.Negated()));
                            }
                            else
                            {
                                cSys3 = new CSys(new Point3(), new Matrix3(cSys3.YAxis.Cross(cSys3.XAxis), cSys3.YAxis, cSys3.XAxis));
                            }
                        }
                    }
                }

            }
            // Of X, -X, Y and -Y, the direction closest to global X becomes the new X. Y is chosen
            // so the result is a quarter or half turn about the unchanged Z.
            refVector = new Vector3(new double[] { 1, 0, 0 });
            angle = refVector.AskAngleBetween(cSys3.XAxis);
            var xAxis = cSys3.XAxis;
            yAxis = cSys3.YAxis;
            if (refVector.AskAngleBetween(cSys3.XAxis.Negated()) < angle)
            {
                angle = refVector.AskAngleBetween(cSys3.XAxis.Negated());
                xAxis = cSys3.XAxis.Negated();
                yAxis = cSys3.YAxis.Negated();
            }
            if (refVector.AskAngleBetween(cSys3.YAxis) < angle)
            {
                angle = refVector.AskAngleBetween(cSys3.YAxis);
                xAxis = cSys3.YAxis;
                yAxis = cSys3.XAxis.Negated();
            }
            if (refVector.AskAngleBetween(cSys3.YAxis.Negated()) < angle)
            {
                angle = refVector.AskAngleBetween(cSys3.YAxis.Negated());
                xAxis = cSys3.YAxis.Negated();
                yAxis = cSys3.XAxis;
            }
            cSys3 = new CSys(new Point3(), new Matrix3(xAxis, yAxis, cSys3.ZAxis));
            // The box is refitted in the final frame. Cylinder bodies instead return cSys2, the
            // TestCylinder1 frame or the TestBoundingBox orientation, so this snapping does not
            // apply to them.
            box1 = new NXOpen.BoundingBox(new[] { body }, cSys3, true);
            CSys cSys;
            if (new BodyAttribute(body).BlankType != AttributeBase<Body>.BlankTypes.Cylinder)
            {
                cSys = box1.Orientation;
                cSys.Origin = box1.AskMinCorner();
            }
            else
            {
                cSys = cSys2;
            }
            return cSys;
        }
        /// <summary>
        /// Commits the statistics (an empty StatisticsBodies(false) when none is given). It then
        /// fetches the drawing entities other than 定制件 and 辅助件 and, only when smart correction is
        /// on, recomputes each entity's orientation.
        /// </summary>
        void StatisticalPart(StatisticsBodies statisticsBodies = null)
        {
            StatisticsBodies statisticsBodies1 = statisticsBodies ?? new StatisticsBodies(false);
            statisticsBodies1.Commit();
            var bomEntityCollection = BomEntityCollection.GetDrawingEntitys(obj => obj.BodyType != PartInfoBase.Categorys.定制件 && obj.BodyType != PartInfoBase.Categorys.辅助件);
            if (SmartCorrection.Use)
            {
                theUfSession.Disp.Refresh();
                var dic = statisticsBodies1.CommitSameBodyDictionary;
                foreach (BomEntity drawingEntity in bomEntityCollection)
                {
                    // Finds, among the boxes committed under the entity's same-body order, the one
                    // whose first proptype (a face's body or the body itself) is the entity's
                    // prototype.
                    var box = dic[drawingEntity.SameBodyOrder].FirstOrDefault(obj =>
                    {
                        var proptype = obj.Proptype.First();
                        var face = proptype as NXOpen.Face;
                        return (face?.GetBody() ?? (Body) proptype) == drawingEntity.Prototype;
                    });
                    if (box != null)
                    {
                        CSys cSys = FeatureAuxiliary(box);
                        // The box is refitted around the same geometry in the frame
                        // FeatureAuxiliary chose, then passed through the direction and corner
                        // steps before the entity is updated.
                        var box1 = new NXOpen.BoundingBox(box.Proptype, cSys, true);
                        DirectionAuxiliary(ref box1);
                        if (SmartCorrection.VerifyCorner)
                        {
                            VerifyCorner(drawingEntity.Prototype, ref box1);
                        }
                        drawingEntity.UpdateOrientation(box1.Orientation);
                        drawingEntity.UpdateCount();
                    }
                }
            }
        }
        /// <summary>
        /// Swaps length and width to meet the configured rule: -1 wants Length no greater than
        /// Width, 1 wants Length no smaller, and any other value changes nothing. It returns true
        /// when it swapped.
        /// </summary>
        private bool DirectionAuxiliary(ref NXOpen.BoundingBox box)
        {
            Body body = box.Proptype.First() as Body;
            if (body == null)
                body = box.Proptype.OfType<NXOpen.Face>().FirstOrDefault()?.GetBody();
            CSys csys = box.Orientation;
            if (SmartCorrection.DirectionAuxiliary == -1)
            {
                if (box.Length > box.Width)
                {
                    // The new X is -Y and the new Y is X, so Z is kept. For non-cylinders the
                    // origin moves Width along the old Y to stay at the min corner. For example,
                    // with -1 a 100 by 40 box is rotated to 40 by 100.
                    box = new BodyAttribute(body).BlankType == AttributeBase<Body>.BlankTypes.Cylinder ? new NXOpen.BoundingBox(box.Proptype, new CSys(csys.Origin, csys.YAxis.Negated(), csys.XAxis,csys.YAxis.Negated().Cross(csys.XAxis)), true):new NXOpen.BoundingBox(box.Proptype, new CSys(csys.Origin.Move(csys.YAxis,box.Width), csys.YAxis.Negated(), csys.XAxis, csys.YAxis.Negated().Cross(csys.XAxis)), true);
                    return true;
                }
            }
            else if (SmartCorrection.DirectionAuxiliary == 1)
            {
                if (box.Length < box.Width)
                {
                    box = new BodyAttribute(body).BlankType == AttributeBase<Body>.BlankTypes.Cylinder ? new NXOpen.BoundingBox(box.Proptype, new CSys(csys.Origin, csys.YAxis.Negated(), csys.XAxis,csys.YAxis.Negated().Cross(csys.XAxis)), true):new NXOpen.BoundingBox(box.Proptype, new CSys(csys.Origin.Move(csys.YAxis, box.Width), csys.YAxis.Negated(), csys.XAxis, csys.YAxis.Negated().Cross(csys.XAxis)), true);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Moves the box origin to a corner that touches real planar faces. For each axis, if no
        /// planar face's mid-parameter point lies within 0.002 of the plane through the origin
        /// normal to that axis, the origin jumps to the opposite side of the box. Cylinders are
        /// tested on Z only.
        /// </summary>
        private void VerifyCorner
            (Body body, ref NXOpen.BoundingBox box)
        {
            FaceProps[] faceProps = body.GetFaces()
                .Where(obj => obj.SolidFaceType == NXOpen.Face.FaceType.Planar)
                .Select(obj => obj.AskFaceProps2(0.5, 0.5))
                .ToArray();
            CSys cSys = box.Orientation;
            // origin keeps the starting corner, so the X and Y tests are measured from it even
            // after an earlier move. For example, a body with a top face at height H but no bottom
            // face gets its origin raised by Height.
            Point3 origin = cSys.Origin;
            const double f = 0.002;
            bool op = true;
            foreach (var faceProp in faceProps)
            {
                if (Math.Abs(faceProp.Point.DistanceToPlane(origin, cSys.ZAxis)) < f)
                {
                    op = false;
                    break;
                }
            }
            if (op)
            {
                cSys.Origin = cSys.Origin.Move(cSys.ZAxis, box.Height);
            }
            if (new BodyAttribute(body).BlankType != AttributeBase<Body>.BlankTypes.Cylinder)
            {
                bool op1 = true;
                foreach (var faceProp in faceProps)
                {
                    if (Math.Abs(faceProp.Point.DistanceToPlane(origin, cSys.XAxis)) < f)
                    {
                        op1 = false;
                        break;
                    }
                }
                if (op1)
                {
                    cSys.Origin = cSys.Origin.Move(cSys.XAxis, box.Length);
                }
            }
            if (new BodyAttribute(body).BlankType != AttributeBase<Body>.BlankTypes.Cylinder)
            {
                bool op2 = true;
                foreach (var faceProp in faceProps)
                {
                    if (Math.Abs(faceProp.Point.DistanceToPlane(origin, cSys.YAxis)) < f)
                    {
                        op2 = false;
                        break;
                    }
                }
                if (op2)
                {
                    cSys.Origin = cSys.Origin.Move(cSys.YAxis, box.Width);
                }
            }
            // Only the origin changes; the axes of the box are kept.
            box.Orientation = cSys;
        }
        /// <summary>
        /// 对话框中控件值更改时由BlockUI自动调用该方法
        /// </summary>
        /// <param name="block">具有已更改值的控件</param>
        protected override void OnUpdate(UIBlock block)
        {
            // Orientation and numeric changes need no list updates.
            if (block == mY_SpecifyOrientation0.TopBlock || block == double0)
                return;
            if (block == button0)
            {
                // Clearing the main list and rerunning its branch sends every body not held
                // elsewhere to the remainder list.
                bodySelect0.SelectedObjects = new NXOpen.TaggedObject[0];
                OnUpdate(bodySelect0);
                bodySelect0.Focus();
            }
            else if (block == bodySelect0)
            {
                // The remainder is computed before the other lists are trimmed. A body added to
                // the main list is then removed from bodySelect02 and bodySelect01, so the main
                // list wins.
                bodySelect03.SelectedObjects = AllBodys.Except(bodySelect0.SelectedObjects)
                    .Except(bodySelect01.SelectedObjects)
                    .Except(bodySelect02.SelectedObjects).ToArray();
                bodySelect02.SelectedObjects = bodySelect02.SelectedObjects.Except(bodySelect0.SelectedObjects).ToArray();
                bodySelect01.SelectedObjects = bodySelect01.SelectedObjects.Except(bodySelect0.SelectedObjects).ToArray();
            }
            else if (block == toggle0)
            {
                // bodySelect01 itself is never changed here. On, its bodies are merged into the
                // main list; off, they are removed from it.
                bodySelect01.Enable = !toggle0.Value;
                if (bodySelect01.Enable)
                {
                    bodySelect0.SelectedObjects = bodySelect0.SelectedObjects.Except(bodySelect01.SelectedObjects).ToArray();
                }
                else
                {
                    bodySelect0.SelectedObjects = bodySelect0.SelectedObjects.Union(bodySelect01.SelectedObjects).ToArray();
                }
            }
            else if (block == bodySelect01)
            {
                // bodySelect01 wins over bodySelect02, and rerunning the toggle branch then merges
                // or removes its bodies in the main list.
                bodySelect03.SelectedObjects = AllBodys.Except(bodySelect0.SelectedObjects)
                    .Except(bodySelect01.SelectedObjects)
                    .Except(bodySelect02.SelectedObjects).ToArray();
                bodySelect02.SelectedObjects = bodySelect02.SelectedObjects.Except(bodySelect01.SelectedObjects).ToArray();
                OnUpdate(toggle0);
            }
            else if (block == bodySelect02)
            {
                // A change to bodySelect02 rebuilds the others: the main list becomes everything
                // not in bodySelect02, and bodySelect01 is reloaded from stored 辅助件 categories, so
                // manual edits to both are discarded.
                bodySelect0.SelectedObjects = AllBodys.Except(bodySelect02.SelectedObjects).ToArray();
                bodySelect01.SelectedObjects = AllBodys.Where(obj => BodyCategory.AskBodyType(obj) == PartInfoBase.Categorys.辅助件).ToArray();
                bodySelect0.SelectedObjects = bodySelect0.SelectedObjects.Except(bodySelect02.SelectedObjects).ToArray();
                bodySelect01.SelectedObjects = bodySelect01.SelectedObjects.Except(bodySelect02.SelectedObjects).ToArray();
                bodySelect03.SelectedObjects = AllBodys.Except(bodySelect0.SelectedObjects)
                    .Except(bodySelect01.SelectedObjects)
                    .Except(bodySelect02.SelectedObjects).ToArray();
                OnUpdate(toggle0);
            }
            else if (block == bodySelect03)
            {
                // User changes to the remainder list are overwritten by recomputing it.
                bodySelect03.SelectedObjects = AllBodys.Except(bodySelect0.SelectedObjects)
                    .Except(bodySelect01.SelectedObjects)
                    .Except(bodySelect02.SelectedObjects).ToArray();
            }
        }
        /// <summary>
        /// Only non-occurrence bodies can be picked, and the remainder list accepts none.
        /// </summary>
        protected override bool OnFilter(UIBlock block, TaggedObject selectedObject)
        {
            if (!(selectedObject is Body body) || body.IsOccurrence) return false;
            if (block == bodySelect0 || block == bodySelect01 || block == bodySelect02)
            {
                return true;
            }
            else if (block == bodySelect03)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 当用户在UI打开时按下取消按钮，或者按下确定或取消按钮后的块UI关闭时，由BlockUI
        // 自动调用该方法。
        /// </summary>
        protected override void OnDispose()
        {
        }
        #endregion
        #endregion
    }
}
