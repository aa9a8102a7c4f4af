/*
 * Implements an NX user-defined object that records a stock blank for a set of linked bodies or
 * part records, and draws its outline as a block or a cylinder. Integer, string, double and length
 * slots hold the settings, the coordinate system and the measured box corners. OnUpdate and
 * ReCalculate send linked PartInfo objects or bodies into Calculate, which measures them in the
 * object's coordinate system and stores MinCorner, MaxCorner and Diameter. GetLinearRounds
 * rebuilds rounded stock and blank sizes from those stored values on every call, and OnDisplay,
 * the size strings and the Length, Width and High getters all use it. OnEdit switches display on
 * only while the edit dialog runs.
 */
using System;
using System.Linq;

using NXOpen;
using MyNX.Numerics;
using NXOpen.UserDefinedObjects;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// [自定义对象]坯料块
    /// </summary>
    [NXOpen.UserDefinedObjects.UserObject("MX_BlankBoxe", "Stock Size", true, false)]
    class PartBlankBox : NXOpen.UserDefinedObjects.UserObject
    {
        #region 构造函数

        /// <summary>
        /// 创建PartBlankBox的构造函数
        /// </summary>
        protected PartBlankBox() { }

        /// <summary>
        /// 父类中创建对象后的默认调用方法
        /// </summary>
        protected override void Init() 
        {
            this.Color = 6;
            this.LineFont = DisplayableObject.ObjectFont.DottedDashed;
            // The capacities match the slots the properties below use: integers 0 to 3, string 0,
            // the coordinate system read from double index 0, and 16 lengths made of three vectors
            // at 0, 3 and 6, two points at 9 and 12, and the diameter at 15.
            this.Integers.Capacity = 4;
            this.Strings.Capacity = 1;
            this.Doubles.Capacity = 12;
            this.Lengths.Capacity = 16;

            this.SetLinks(UserDefinedObject.LinkType.Type4, new UserDefinedObject.LinkDefinition[2]);

            // Integers
            this.Type = Types.Block;
            // SizePrecision counts decimal places for stock sizes, so 3 rounds a 10.2004 extent to
            // 10.2.
            this.SizePrecision = 3;

            // Strings
            this.ConnectionString = "*";

            // Doubles
            this.CSys.SetOrientation(new CSys());

            // Lengths
            this.OffsetNegative = new Vector3d(1.4, 1.6, 1.5);
            // Allowances are added below (negative) and above (positive) the measured box along
            // each local axis. With the defaults, a 10-long X extent gives 10 + 1.4 + 1.0 = 12.4
            // before step rounding.
            this.OffsetPositive = new Vector3d(1.0, 2.0, 3.0);
            // BlankPrecision is the rounding step for blank sizes on each axis, applied after
            // decimal rounding by LinearRound.
            this.BlankPrecision = new Vector3d(0.001, 0.001, 0.001);
            // AllowDisplay is assigned last. Its setter appends a fourth integer when fewer than
            // four are stored, so the flag still ends up at index 3.
            this.AllowDisplay = true;
        }

        #endregion

        #region 成员属性

        /// <summary>
        /// int: Integers 过期状态 [成员属性][get][set]
        /// </summary>
        internal bool IsOutOfDate
        {
            // Reads integer slot 0 as a logical flag.
            get { return this.Integers.GetLogical(0); }
            set { this.Integers.SetLogical(0, value); }
        }
        /// <summary>
        /// int: Integers 对象类型 [成员属性][get][set]
        /// </summary>
        internal Types Type
        {
            // Slot 1 holds the Types value as an int. For None, the size getters return 0 or an
            // empty string, and OnDisplay draws nothing.
            get { return (Types)this.Integers[1]; }
            set { this.Integers[1] = (int)value;  }
        }
        /// <summary>
        /// int: Integers 尺寸精度 [成员属性][get][set]
        /// </summary>
        internal int SizePrecision
        {
            get { return this.Integers[2]; }
            set { this.Integers[2] = value;  }
        }
        /// <summary>
        /// int: Integers 进料显示 [成员属性][get][set]
        /// </summary>
        internal bool AllowDisplay
        {
            get { return this.Integers.GetLogical(3); }
            set
            {
                // Push appends to the end. With exactly three stored integers, the flag therefore
                // lands at index 3, where the getter reads it.
                if (this.Integers.Element.Length < 4)
                {
                    this.Integers.Push(new int[] { value ? 1 : 0 });
                }
                else
                {
                    this.Integers.SetLogical(3, value);
                }
            }
        }

        /// <summary>
        /// string: Strings 尺寸连接字符 [成员属性][get][set]
        /// </summary>
        internal string ConnectionString
        {
            // Separator placed between dimensions in StringStock and BlankSize. A null, empty or
            // whitespace value falls back to "X" there.
            get { return this.Strings[0]; }
            set { this.Strings[0] = value; }
        }

        /// <summary>
        /// double: Doubles 坐标系 [成员属性][get]
        /// </summary>
        internal CSysBuilder CSys
        {
            // There is no setter. Init, Calculate and the edit dialog change the stored coordinate
            // system by calling SetOrientation on the returned builder.
            get { return this.Doubles.GetCSysBuilder(0); }
        }

        /// <summary>
        /// double: Lengths 负方向偏移 [成员属性][get][set]
        /// </summary>
        internal Vector3d OffsetNegative
        {
            get { return (Vector3d)this.Lengths.GetVector(0); }
            set { this.Lengths.SetVector(0, value); }
        }
        /// <summary>
        /// double: Lengths 正方向偏移 [成员属性][get][set]
        /// </summary>
        internal Vector3d OffsetPositive
        {
            get { return (Vector3d)this.Lengths.GetVector(3); }
            set { this.Lengths.SetVector(3, value); }
        }
        /// <summary>
        /// double: Lengths 毛坯精度 [成员属性][get][set]
        /// </summary>
        internal Vector3d BlankPrecision
        {
            get { return (Vector3d)this.Lengths.GetVector(6); }
            set { this.Lengths.SetVector(6, value); }
        }
        /// <summary>
        /// double: Lengths 最小坐标点 [成员属性][get][set]
        /// </summary>
        internal Point3d MinCorner
        {
            // MinCorner and MaxCorner are the corners of the bounding box measured by Calculate in
            // the local axes of CSys, not in world coordinates.
            get { return (Point3d)this.Lengths.GetPoint(9); }
            set { this.Lengths.SetPoint(9, value); }
        }
        /// <summary>
        /// double: Lengths 最大坐标点 [成员属性][get][set]
        /// </summary>
        internal Point3d MaxCorner
        {
            get { return (Point3d)this.Lengths.GetPoint(12); }
            set { this.Lengths.SetPoint(12, value); }
        }
        /// <summary>
        /// double: Lengths 直径 [成员属性][get]
        /// </summary>
        internal double Diameter
        {
            // The setter is private and only Calculate writes the diameter, storing 0 for blocks.
            // GetLinearRounds replaces any value below 1e-9 with the larger X or Y extent.
            get { return this.Lengths[15]; }
            private set { this.Lengths[15] = value; }
        }

        #endregion

        #region Event Method

        /// <summary>
        /// 编辑方法
        /// </summary>
        /// <param name="eventObject"></param>
        protected override void OnEdit(UserDefinedEvent eventObject)
        {
            // The event can refer to another object, so only events for this instance open the
            // dialog. Display is on while the dialog is open and is turned off again once
            // Edit_PartBlankBox returns.
            if (this.Equals(eventObject.UserDefinedObject))
            {
                this.AllowDisplay = true;
                PartBlankBoxEditUI.Edit_PartBlankBox(this);
                this.AllowDisplay = false;
            }
        }

        /// <summary>
        /// 更新方法
        /// </summary>
        /// <param name="eventObject"></param>
        protected override void OnUpdate(UserDefinedLinkEvent eventObject)
        {
            // Only Type1 link updates trigger a recalculation. PartInfo is tested first because
            // its Calculate overload also adopts the part's orientation and writes the blank size
            // back to it.
            if (this.Equals(eventObject.UserDefinedObject) && eventObject.LinkType == UserDefinedObject.LinkType.Type1)
            {
                var associatedObject = eventObject.AssociatedObject;
                if (associatedObject is PartInfo partInfo)
                {
                    this.Calculate(partInfo);
                }
                else if (associatedObject is DisplayableObject displayableObject)
                {
                    this.Calculate(new DisplayableObject[] { displayableObject });
                }
            }
        }

        #endregion

        #region Display Method

        /// <summary>
        /// 显示方法
        /// </summary>
        /// <param name="eventObject"></param>
        protected override void OnDisplay(UserDefinedDisplayEvent eventObject)
        {
            // 过滤显示对象
            var displayObject = eventObject.UserDefinedObject;
            // When AllowDisplay is false, nothing is drawn. OnEdit sets it false after the dialog
            // closes.
            if (this.Equals(displayObject) && this.AllowDisplay)
            {
                #region 块对象

                if (this.Type == Types.Block)
                {
                    LinearRound[] lineRounds = this.GetLinearRounds();
                    // All three stock extents must exceed 0.001, so a flat, empty or unmeasured
                    // box draws no outline.
                    if (lineRounds[0].SizeValue > 1.0E-03 && lineRounds[1].SizeValue > 1.0E-03 && lineRounds[2].SizeValue > 1.0E-03)
                    {
                        // 计算最小顶点与坐标系
                        CSys valueCSys = this.CSys.ToCSys();
                        Point3 origin = valueCSys.Origin;
                        Matrix3 matrix = valueCSys.Orientation;
                        // BlankMin values are local coordinates that already include the negative
                        // allowance. Example: origin 0, MinCorner.X = -5 and an allowance of 1.4
                        // with no rounding excess give BlankMin = -6.4, so the corner sits 6.4
                        // along -X.
                        Point3 ptMin = origin + matrix.XAxis * lineRounds[0].BlankMin + matrix.YAxis * lineRounds[1].BlankMin + matrix.ZAxis * lineRounds[2].BlankMin;
                        // 开始显示
                        this.DisplayBlock(eventObject.DisplayContext, ptMin, matrix, lineRounds[0].BlankValue, lineRounds[1].BlankValue, lineRounds[2].BlankValue);
                    }
                }

                #endregion

                #region 圆柱对象

                else if (this.Type == Types.Cylinder)
                {
                    LinearRound[] lineRounds = this.GetLinearRounds();
                    // The cylinder path also requires non-zero X and Y extents, even though it
                    // draws with the diameter entry.
                    if (lineRounds[0].SizeValue > 1.0E-03 && lineRounds[1].SizeValue > 1.0E-03 && lineRounds[2].SizeValue > 1.0E-03)
                    {
                        // 计算最小顶点与坐标系
                        CSys valueCSys = this.CSys.ToCSys();
                        Point3 origin = valueCSys.Origin;
                        Matrix3 matrix = valueCSys.Orientation;
                        // Only Z is shifted. BlankMin minus MinCorner.Z equals minus the Z
                        // allowance and its rounding share, so with the default 1.5 and no excess,
                        // the base sits 1.5 below the origin. The circle centre keeps the
                        // coordinate system's X and Y.
                        Point3 ptMin = origin + matrix.ZAxis * (lineRounds[2].BlankMin - this.MinCorner.Z);
                        // 开始显示
                        this.DisplayCylinder(eventObject.DisplayContext, new CSys(ptMin, matrix), lineRounds[3].BlankValue, lineRounds[2].BlankValue);
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// 长方体显示
        /// </summary>
        /// <param name="displayContext">长方体显示上下文</param>
        /// <param name="minCorner">长方体最小顶点(WCS)</param>
        /// <param name="matrix">坐标轴: X轴长度, Y轴盘片厚度, Z轴 高度</param>
        /// <param name="length">长度</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        private void DisplayBlock(UserDefinedObjectDisplayContext displayContext, Point3 minCorner, Matrix3 matrix, double length, double width, double height)
        {
            // A zero-sized or negative dimension draws nothing.
            if (length < 1.0E-9 || width < 1.0E-9 || height < 1.0E-9) return;
            // Corners 0 to 3 run around the bottom face (origin, +X, +X+Y, +Y), and corners 4 to 7
            // lie directly above them at +Z·height.
            Point3[] corners = new Point3[8];
            corners[0] = minCorner;
            corners[1] = minCorner + matrix.XAxis * length;
            corners[2] = minCorner + matrix.XAxis * length + matrix.YAxis * width;
            corners[3] = minCorner + matrix.YAxis * width;
            corners[4] = minCorner + matrix.ZAxis * height;
            corners[5] = minCorner + matrix.XAxis * length + matrix.ZAxis * height;
            corners[6] = minCorner + matrix.XAxis * length + matrix.YAxis * width + matrix.ZAxis * height;
            corners[7] = minCorner + matrix.YAxis * width + matrix.ZAxis * height;
            // 显示
            displayContext.DisplayPolyline(new Point3d[] { (Point3d)corners[0], (Point3d)corners[1], (Point3d)corners[5], (Point3d)corners[4] });
            displayContext.DisplayPolyline(new Point3d[] { (Point3d)corners[1], (Point3d)corners[2], (Point3d)corners[6], (Point3d)corners[5] });
            displayContext.DisplayPolyline(new Point3d[] { (Point3d)corners[2], (Point3d)corners[3], (Point3d)corners[7], (Point3d)corners[6] });
            displayContext.DisplayPolyline(new Point3d[] { (Point3d)corners[3], (Point3d)corners[0], (Point3d)corners[4], (Point3d)corners[7] });
        }
        /// <summary>
        /// 圆柱显示
        /// </summary>
        /// <param name="displayContext"></param>
        /// <param name="cylinderCSys">坐标系，用于显示圆柱体</param>
        /// <param name="diameter">圆柱体直径</param>
        /// <param name="height">圆柱体高度</param>
        private void DisplayCylinder(UserDefinedObjectDisplayContext displayContext, CSys cylinderCSys, double diameter, double height)
        {
            double radius = diameter / 2;
            // A radius or height below 1e-9 draws nothing.
            if (radius < 1.0E-09 || height < 1.0E-09) return;
            // 点
            Point3 pt1 = cylinderCSys.Origin;
            Point3 pt2 = cylinderCSys.Origin + cylinderCSys.ZAxis * height;
            // Points at +X, +Y, -X and -Y on each end circle. Points 0 to 3 are at the base and 4
            // to 7 at the top.
            Point3[] linePoints = new Point3[8];
            linePoints[0] = pt1 + cylinderCSys.XAxis * radius;
            linePoints[1] = pt1 + cylinderCSys.YAxis * radius;
            linePoints[2] = pt1 - cylinderCSys.XAxis * radius;
            linePoints[3] = pt1 - cylinderCSys.YAxis * radius;
            linePoints[4] = pt2 + cylinderCSys.XAxis * radius;
            linePoints[5] = pt2 + cylinderCSys.YAxis * radius;
            linePoints[6] = pt2 - cylinderCSys.XAxis * radius;
            linePoints[7] = pt2 - cylinderCSys.YAxis * radius;

            // 显示
            CSys tempCSys = new CSys(new Point3(new double[3]), cylinderCSys.Orientation);
            // The orientation matrix passed to DisplayCircle puts both circles in the cylinder's
            // local XY plane, at the base and top centres.
            displayContext.DisplayCircle((Point3d)pt1.ToWcs(tempCSys), (Matrix3x3)cylinderCSys.Orientation, radius, false);
            displayContext.DisplayCircle((Point3d)pt2.ToWcs(tempCSys), (Matrix3x3)cylinderCSys.Orientation, radius, false);
            // Four straight lines join matching points on the two circles (0 to 4, 1 to 5, and so
            // on) to outline the sides.
            displayContext.DisplayPolyline(new Point3d[] { (Point3d)linePoints[0], (Point3d)linePoints[4] });
            displayContext.DisplayPolyline(new Point3d[] { (Point3d)linePoints[1], (Point3d)linePoints[5] });
            displayContext.DisplayPolyline(new Point3d[] { (Point3d)linePoints[2], (Point3d)linePoints[6] });
            displayContext.DisplayPolyline(new Point3d[] { (Point3d)linePoints[3], (Point3d)linePoints[7] });
        }

        #endregion

        #region 成员方法

        /// <summary>
        /// 库存尺寸字符
        /// </summary>
        internal string StringStock
        {
            get
            {
                var connector = this.ConnectionString;
                if (string.IsNullOrWhiteSpace(connector)) connector = "X";
                if (this.Type == Types.Block)
                {
                    LinearRound[] lineRounds = this.GetLinearRounds();
                    // Example: stock sizes 100, 50.5 and 20 with precision 3 and "*" give
                    // "100.000*50.500*20.000".
                    return lineRounds[0].GetSizeString() + connector + lineRounds[1].GetSizeString() + connector + lineRounds[2].GetSizeString();
                }
                else if (this.Type == Types.Cylinder)
                {
                    LinearRound[] lineRounds = this.GetLinearRounds();
                    // Cylinders are written as diameter then height, e.g. "D40.000*60.000", using
                    // the stock diameter from index 3 and the Z extent.
                    return "D" + lineRounds[3].GetSizeString() + connector + lineRounds[2].GetSizeString();
                }
                return "";
            }
        }
        /// <summary>
        /// 库存长度
        /// </summary>
        internal double Length
        {
            get
            {
                if (this.Type == Types.Block) return this.GetLinearRounds()[0].SizeValue;
                // For cylinders, both Length and Width report the stock diameter.
                if (this.Type == Types.Cylinder) return this.GetLinearRounds()[3].SizeValue;
                return 0;
            }
        }
        /// <summary>
        /// 库存宽度
        /// </summary>
        internal double Width
        {
            get
            {
                if (this.Type == Types.Block) return this.GetLinearRounds()[1].SizeValue;
                if (this.Type == Types.Cylinder) return this.GetLinearRounds()[3].SizeValue;
                return 0;
            }
        }
        /// <summary>
        /// 库存高度
        /// </summary>
        internal double High
        {
            get
            {
                if (this.Type == Types.Block) return this.GetLinearRounds()[2].SizeValue;
                // High is the Z extent for both shapes.
                if (this.Type == Types.Cylinder) return this.GetLinearRounds()[2].SizeValue;
                return 0;
            }
        }

        /// <summary>
        /// 毛坯尺寸字符
        /// </summary>
        internal string BlankSize
        {
            get
            {
                var connector = this.ConnectionString;
                if (string.IsNullOrWhiteSpace(connector)) connector = "X";
                if (this.Type == Types.Block)
                {
                    LinearRound[] lineRounds = this.GetLinearRounds();
                    // Same layout as StringStock, but using the rounded blank sizes, which include
                    // allowances and step rounding.
                    return lineRounds[0].GetBlankString() + connector + lineRounds[1].GetBlankString() + connector + lineRounds[2].GetBlankString();
                }
                else if (this.Type == Types.Cylinder)
                {
                    LinearRound[] lineRounds = this.GetLinearRounds();
                    // The cylinder blank uses a "Ø" prefix where the stock string uses "D".
                    return "Ø" + lineRounds[3].GetBlankString() + connector + lineRounds[2].GetBlankString();
                }
                return "";
            }
        }
        /// <summary>
        /// Rebuilds the sizes from stored slots on every call. Entries 0 to 2 are the X, Y and Z
        /// extents; entry 3 is the diameter. The diameter allowance uses OffsetPositive.X on both
        /// sides and the X blank step.
        /// </summary>
        internal LinearRound[] GetLinearRounds()
        {
            var minCorner = this.MinCorner;
            var maxCorner = this.MaxCorner;
            var offsetNegative = this.OffsetNegative;
            var offsetPositive = this.OffsetPositive;
            var sizePrecision = this.SizePrecision;
            var blankPrecision = this.BlankPrecision;
            var diameter = this.Diameter;
            LinearRound[] lineRounds = new LinearRound[] 
            {
                new LinearRound(minCorner.X, maxCorner.X, sizePrecision, offsetNegative.X, offsetPositive.X, blankPrecision.X),
                new LinearRound(minCorner.Y, maxCorner.Y, sizePrecision, offsetNegative.Y, offsetPositive.Y, blankPrecision.Y),
                new LinearRound(minCorner.Z, maxCorner.Z, sizePrecision, offsetNegative.Z, offsetPositive.Z, blankPrecision.Z),
                null
            };
            // Fallback example: an X extent of 30 and a Y extent of 40 with no stored diameter
            // give 40.
            if (diameter < 1.0E-9) diameter = Math.Max(maxCorner.X - minCorner.X, maxCorner.Y - minCorner.Y);
            lineRounds[3] = new LinearRound(diameter, sizePrecision, offsetPositive.X, blankPrecision.X);
            return lineRounds;
        }

        #endregion

        #region 分析方法

        /// <summary>
        /// [方法]重建
        /// </summary>
        internal void ReCalculate()
        {
            DisplayableObject[] bodies = this.SelectBody;
            // If any linked object is a PartInfo, the first one decides the result and the
            // remaining linked objects are not measured.
            PartInfo partInfo = bodies.OfType<PartInfo>().FirstOrDefault();
            if (partInfo != null)
            {
                this.Calculate(partInfo);
            }
            else
            {
                this.Calculate(bodies);
            }
        }
        /// <summary>
        /// [方法]按尺寸和坐标系重新计算最小最大值
        /// </summary>
        internal void Calculate(params DisplayableObject[] bodies)
        {
            // An empty array, or a type other than Block or Cylinder, resets both corners and the
            // diameter to zero.
            if (bodies.Length > 0)
            {
                var tempCSys = this.CSys.ToCSys();
                if (this.Type == Types.Block)
                {
                    // The box is measured in the stored coordinate system, so the corners are
                    // local coordinates.
                    BoundingBox bodySize = new BoundingBox(bodies, tempCSys, true);
                    this.MinCorner = new Point3d(bodySize.MinX, bodySize.MinY, bodySize.MinZ);
                    this.MaxCorner = new Point3d(bodySize.MaxX, bodySize.MaxY, bodySize.MaxZ);
                    this.Diameter = 0;
                    return;
                }
                else if (this.Type == Types.Cylinder)
                {
                    BoundingBox bodySize = new BoundingBox(bodies, tempCSys, true);
                    // For cylinders, the box's own orientation replaces the stored coordinate
                    // system. The diameter is the larger of the box's Length and Width, e.g. 40
                    // for a 30 by 40 footprint.
                    this.CSys.SetOrientation(bodySize.Orientation);
                    this.MinCorner = new Point3d(bodySize.MinX, bodySize.MinY, bodySize.MinZ);
                    this.MaxCorner = new Point3d(bodySize.MaxX, bodySize.MaxY, bodySize.MaxZ);
                    this.Diameter = bodySize.Length > bodySize.Width ? bodySize.Length : bodySize.Width;
                    return;
                }
            }
            this.MinCorner = new Point3d(0, 0, 0);
            this.MaxCorner = new Point3d(0, 0, 0);
            this.Diameter = 0;
        }
        internal void Calculate(PartInfo partInfo)
        {
            if (partInfo != null)
            {
                // The part's orientation is stored first so the bodies are measured in it.
                // BlankSize is copied back only after Calculate, so it reflects the new corners.
                this.CSys.SetOrientation(partInfo.ToCSys());
                this.Calculate(partInfo.GetSelectObject());
                partInfo.BlankSize = this.BlankSize;
            }
            else
            {
                // A null PartInfo clears the measured values but leaves the orientation unchanged.
                this.MinCorner = new Point3d(0, 0, 0);
                this.MaxCorner = new Point3d(0, 0, 0);
                this.Diameter = 0;
            }
        }
        /// <summary>
        /// [类]线性进料
        /// </summary>
        internal class LinearRound
        {
            /// <summary>
            /// Example: min 0, max 10.2, precision 3, allowances 1.4 and 1.0, step 0.5. The stock
            /// size is 10.2 and the raw blank is 12.6, which steps up to 13.0, leaving an excess of
            /// 0.4.
            /// </summary>
            internal LinearRound(double minimumValue, double maximumValue, int sizePrecision, double offsetNegative, double offsetPositive, double blankPrecision)
            {
                // 中心值
                this.Center = (minimumValue + maximumValue) / 2.0;
                // 尺寸精度
                this.SizePrecision = sizePrecision;
                // 毛坯精度
                this.BlankPrecision = blankPrecision;
                // 库存大小值
                var valueNumber = maximumValue - minimumValue;
                this.SizeValue = AskMathRound(valueNumber, sizePrecision);
                // 毛坯大小值
                var blankNumber = valueNumber + offsetNegative + offsetPositive;
                this.BlankValue = AskMathRound(blankNumber, sizePrecision, blankPrecision);
                // 分摊补偿值
                var excess = this.BlankValue - blankNumber;
                double o1 = 0.0, o2 = 0.0;
                if (!IsZero(excess))
                {
                    // Excess goes to whichever side already has an allowance, is halved when
                    // neither has one, and is otherwise split in proportion. Continuing the
                    // example: o1 = 0.4·1.4/2.4 ≈ 0.233 and o2 ≈ 0.167, so BlankMin ≈ -1.633 and
                    // BlankMax ≈ 11.367.
                    if (IsZero(offsetNegative))
                    {
                        if (IsZero(offsetPositive))
                        {
                            o1 = excess / 2;
                            o2 = excess / 2;
                        }
                        else
                        {
                            o1 = 0;
                            o2 = excess;
                        }
                    }
                    else
                    {
                        if (IsZero(offsetPositive))
                        {
                            o1 = excess;
                            o2 = 0;
                        }
                        else
                        {
                            o1 = excess * offsetNegative / (offsetNegative + offsetPositive);
                            o2 = excess * offsetPositive / (offsetNegative + offsetPositive);
                        }
                    }
                }
                // 最小和最大值
                this.BlankMin = minimumValue - (offsetNegative + o1);
                this.BlankMax = maximumValue + (offsetPositive + o2);
            }

            /// <summary>
            /// Diameter form: the allowance is added on both sides, and Center, BlankMin and
            /// BlankMax stay 0. Example: diameter 40, offset 1.0, step 0.001 gives a blank of
            /// 42.000.
            /// </summary>
            internal LinearRound(double dimeter, int sizePrecision, double offset, double blankPrecision)
            {
                // 尺寸精度
                this.SizePrecision = sizePrecision;
                // 毛坯精度
                this.BlankPrecision = blankPrecision;
                // 库存大小值
                var valueNumber = dimeter;
                this.SizeValue = AskMathRound(valueNumber, sizePrecision);
                // 毛坯大小值
                var blankNumber = valueNumber + offset * 2;
                this.BlankValue = AskMathRound(blankNumber, sizePrecision, blankPrecision);
            }
            /// <summary>
            /// double: 中心值 [成员属性][get]
            /// </summary>
            internal double Center { get; private set; }
            /// <summary>
            /// int: 尺寸精度 [成员属性][get]
            /// </summary>
            internal int SizePrecision { get; private set; }
            /// <summary>
            /// double: 毛坯精度 [成员属性][get]
            /// </summary>
            internal double BlankPrecision { get; private set; }
            
            /// <summary>
            /// 库存大小值
            /// </summary>
            internal double SizeValue { get; private set; }
            /// <summary>
            /// 毛坯大小值
            /// </summary>
            internal double BlankValue { get; private set; }
            /// <summary>
            /// 毛坯最小存储点
            /// </summary>
            internal double BlankMin { get; private set; }
            /// <summary>
            /// 毛坯最大存储点
            /// </summary>
            internal double BlankMax { get; private set; }

            internal string GetString(double d)
            {
                int digit = this.SizePrecision;
                // A precision outside 0 to 15 is displayed with 3 decimals, although the stored
                // values were left unrounded in that case.
                if (digit < 0 || digit > 15) digit = 3;
                // The "f" format always prints exactly digit decimals, so 12.6 with precision 3
                // becomes "12.600".
                return Math.Round(d, digit).ToString($"f{digit}");
            }
            internal string GetSizeString()
            {
                return this.GetString(this.SizeValue);
            }
            internal string GetBlankString()
            {
                return this.GetString(this.BlankValue);
            }

            /// <summary>
            /// 是否为零
            /// </summary>
            private static bool IsZero(double d)
            {
                // Tolerance used when deciding how to distribute the rounding excess.
                return Math.Abs(d) < 1.0E-9;
            }
            /// <summary>
            /// 按小数位数取整
            /// </summary>
            private static double AskMathRound(double d, int digit)
            {
                // Math.Round accepts only 0 to 15 digits, so other precisions return the value
                // unchanged instead of throwing.
                if (digit >= 0 && digit <= 15) return Math.Round(d, digit);
                return d;
            }
            /// <summary>
            /// 按精度向上取整
            /// </summary>
            private static double AskMathRound(double d, double precision)
            {
                // A zero or NaN step fails both comparisons and returns the value without step
                // rounding.
                if (!(precision > 0 || precision < 0)) return d;
                // Always rounds up to the next step, so the blank never ends up smaller than stock
                // plus allowances. Example: 13.2 with step 0.5 -> 13.5. The quotient is rounded to
                // six decimals first, so a value on a step (32.7 / 0.001 = 32700.000000000004)
                // stays on it.
                return Math.Ceiling(Math.Round(d / precision, 6)) * precision;
            }
            /// <summary>
            /// 先按小数位数再按精度取整
            /// </summary>
            private static double AskMathRound(double d, int digit, double precision)
            {
                // Decimal rounding is applied first, then the step ceiling.
                return AskMathRound(AskMathRound(d, digit), precision);
            }

            public override string ToString()
            {
                // Prints the stock size then the blank size, separated by a space, e.g. "10.200
                // 13.000".
                return $"{this.GetSizeString()} {this.GetBlankString()}";
            }
        }

        #endregion

        #region 成员方法

        /// <summary>
        /// 链接所有体
        /// </summary>
        internal DisplayableObject[] SelectBody
        {
            get
            {
                // Keeps only Link1 targets that are DisplayableObject; any other linked objects
                // are dropped.
                return this.Link1.Select(obj => obj.AssociatedObject).OfType<DisplayableObject>().ToArray();
            }
            set
            {
                // Null clears the link by passing an empty array. Values that are not TaggedObject
                // are filtered out.
                this.Link1.SetTaggedObjects(value?.OfType<TaggedObject>()?.ToArray() ?? new NXOpen.TaggedObject[] { });
            }
        }

        /// <summary>
        /// [方法][规则]用配置对象尺寸重新定义对象
        /// </summary>
        internal PartBlankBox CopyPartBlankBox()
        {
            // [规则]
            var part = this.OwningPart as NXOpen.Part;
            // Returns null when the owner is not an NXOpen.Part.
            if (part != null)
            {
                // [方法]
                PartBlankBox newtPartBlankBox = UserObjectManager.CreateUserObject<PartBlankBox>(part);

                // Every writable property, public or not (the blank data is internal), is copied
                // by reflection; properties that throw are skipped and the rest still copied.
                var properties = newtPartBlankBox.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                foreach (var item in properties)
                {
                    try
                    {
                        if (item.CanWrite)
                        {
                            // CSys has no setter, so CanWrite is false and the coordinate system
                            // is not copied by this loop. Inherited writable properties such as
                            // Color and LineFont are copied along with the blank data.
                            item.SetValue(newtPartBlankBox, item.GetValue(this, null), null);
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Data.Clear();
                    }
                }
                return newtPartBlankBox;
            }
            return null;
        }

        #endregion

        #region 枚举

        /// <summary>
        /// None is 0, the default integer value, and gives empty strings, zero sizes and no
        /// display.
        /// </summary>
        internal enum Types { None, Block, Cylinder }

        #endregion
    }
}
