/*
 * Runs a block-styler sub-dialog that sizes a stock blank around selected bodies or components and
 * shows it as a PartBlankBox user object. DoShowDown creates the box from the dialog's current
 * values. After that, OnUpdate routes each widget change to a handler that writes the new value
 * into both the widgets and the box and then calls RefreshDisplay. RefreshDisplay can recalculate
 * the box, repositions the six offset handles and copies the box's stock and blank strings back
 * into the dialog. UpdatePiecePart and UpdateAllowances load orientation mode, blank type and
 * clearances from a PiecePart. OnFilter limits what can be picked according to SelectMode and the
 * parts already listed in PartInfos.
 */
using MyNX;
using MyNX.Numerics;
using MyNX.Obsolete;
using MyNX.Report;
using NXOpen;
using NXOpen.Assemblies;
using NXOpen.BlockStyler;
using NXOpen.Features;
using NXOpen.Grips;
using NXOpen.MissingFeatures;
using NXOpen.OverridabilityCustomization;
using NXOpen.UF;
using NXOpen.UserDefinedObjects;
using NXOpen.Utilities;
using NXOpenUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static NXOpen.UserDefinedObjects.UserObject;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// Several widgets are exposed through typed properties below (ReferenceCSys, Oriention,
    /// BlankType, the offset vectors), so handlers read and write the dialog through those
    /// properties rather than the raw blocks.
    /// </summary>
    class MY_BlankSize : NXOpen.BlockStyler.BaseUserBlockForm
    {
        /// <summary>
        /// Piece part last applied by UpdatePiecePart; compared by Equals to skip repeat updates
        /// and passed to PieceAnalysis when deriving an orientation.
        /// </summary>
        PiecePart? _piecePart;
        /// <summary>
        /// Orientation last accepted by OnUpdateCSys or DoShowDown; OnUpdateCSys writes it back
        /// into the orientation block when that block is disabled.
        /// </summary>
        protected CSys? theLastCSys;
        /// <summary>
        /// Backing store for PartInfos; its items' selections drive the duplicate checks in
        /// OnFilter.
        /// </summary>
        private NXOpen.PartInfoBase[]? _partInfos;
        /// <summary>
        /// Component occurrences, in the displayed part, of every part already picked through
        /// PartInfos; rebuilt by the PartInfos setter and read by OnFilter.
        /// </summary>
        internal NXOpen.DisplayableObject[]? _listedComponents;
        private int _selectMode;
        /// <summary>
        /// Backing store for MultipleMaxCount; 0 means no count limit in OnFilter.
        /// </summary>
        private int _multipleMaxCount;
        protected static UFSession theUfSession;

        protected static Session theSession;

        protected static UI theUI;
        // This is the automatically generated data

        #region UI Block Declarations
        // Block declarations
        [BlockAttribute("group1")]
        protected GroupEx group1;
        [BlockAttribute("selection0")]
        protected SelectionEx selection0;
        [BlockAttribute("group3")]
        protected GroupEx group3;
        [BlockAttribute("enum1")]
        protected EnumerationEx enum1;
        [BlockAttribute("mY_SpecifyOrientation0")]
        protected MY_SpecifyOrientation mY_SpecifyOrientation0;
        [BlockAttribute("group2")]
        protected GroupEx group2;
        [BlockAttribute("enum2")]
        protected EnumerationEx enum2;
        [BlockAttribute("double06")]
        protected DoubleEx double06;
        [BlockAttribute("double07")]
        protected DoubleEx double07;
        [BlockAttribute("double08")]
        protected DoubleEx double08;
        [BlockAttribute("group4")]
        protected GroupEx group4;
        [BlockAttribute("string0")]
        protected StringEx string0;
        [BlockAttribute("string01")]
        protected StringEx string01;
        [BlockAttribute("group")]
        protected GroupEx group;
        [BlockAttribute("expression0")]
        protected ExpressionEx expression0;
        [BlockAttribute("integer0")]
        protected IntegerEx integer0;
        [BlockAttribute("double09")]
        protected DoubleEx double09;
        [BlockAttribute("string02")]
        protected StringEx string02;
        [BlockAttribute("toggle0")]
        protected ToggleEx toggle0;
        [BlockAttribute("toggle01")]
        protected ToggleEx toggle01;
        [ComboBlockAttribute(new string[] { "double0", "linear_dim0" })]
        protected DoubleDimensionBlock doubleDimension0;
        [ComboBlockAttribute(new string[] { "double01", "linear_dim01" })]
        protected DoubleDimensionBlock doubleDimension01;
        [ComboBlockAttribute(new string[] { "double02", "linear_dim02" })]
        protected DoubleDimensionBlock doubleDimension02;
        [ComboBlockAttribute(new string[] { "double03", "linear_dim03" })]
        protected DoubleDimensionBlock doubleDimension03;
        [ComboBlockAttribute(new string[] { "double04", "linear_dim04" })]
        protected DoubleDimensionBlock doubleDimension04;
        [ComboBlockAttribute(new string[] { "double05", "linear_dim05" })]
        protected DoubleDimensionBlock doubleDimension05;
        #endregion
        /// <summary>
        /// Setting this replaces the selection filter, so it has to be assigned before the user
        /// picks anything, as OnInitialize does.
        /// </summary>
        internal int SelectMode
        {
            get => _selectMode;
            set
            {
                _selectMode = value;
                // Any value other than Single or Combination, including 3, which OnFilter handles
                // separately, installs the component-only mask.
                if (_selectMode == PartInfoBase.BodySelectModes.Single)
                {
                    // 只选择实体
                    selection0.SetSelectionFilter(Selection.SelectionAction.ClearAndEnableSpecific, new Selection.MaskTriple[]{new() { Type = UFConstants.UF_solid_type, Subtype = UFConstants.UF_solid_body_subtype, SolidBodySubtype = UFConstants.UF_UI_SEL_FEATURE_SOLID_BODY }});
                }
                else if (_selectMode == PartInfoBase.BodySelectModes.Combination)
                {
                    // 只选择部件或实体 //实体
                    selection0.SetSelectionFilter(Selection.SelectionAction.ClearAndEnableSpecific, new Selection.MaskTriple[]{new() { Type = UFConstants.UF_component_type, Subtype = 0, SolidBodySubtype = -1 },
                        new() { Type = UFConstants.UF_solid_type, Subtype = UFConstants.UF_solid_body_subtype, SolidBodySubtype = UFConstants.UF_UI_SEL_FEATURE_SOLID_BODY }});
                }
                else
                {
                    // 只选择部件
                    selection0.SetSelectionFilter(Selection.SelectionAction.ClearAndEnableSpecific, new Selection.MaskTriple[]{new() { Type = UFConstants.UF_component_type, Subtype = 0, SolidBodySubtype = -1 }});
                }

            }
        }

        /// <summary>
        /// The setter also rebuilds _listedComponents: for each selected object whose Prototype is
        /// a Part, it collects every occurrence of that part in the display part, so OnFilter can
        /// reject repeats.
        /// </summary>
        internal NXOpen.PartInfoBase[]? PartInfos
        {
            get => _partInfos;
            set
            {
                _partInfos = value;
                _listedComponents = PartInfos.SelectMany(obj => obj.GetSelectObject().SelectMany(selected =>
                {
                    // Objects without a Part prototype contribute nothing; a null result from
                    // Components is turned into an empty array.
                    var prototype = selected.Prototype as NXOpen.Part;
                    if (prototype is null) return new DisplayableObject[0];
                    return (OBRELIN.BOM.BOM.MY_BlankSize.Components(theSession.Parts.Display, prototype) ?? new Component[0]).OfType<DisplayableObject>().ToArray();
                })).ToArray();
            }
        }

        /// <summary>
        /// User object that holds the blank's frame, type, offsets and precisions; created by
        /// DoShowDown and null before that.
        /// </summary>
        internal PartBlankBox? PartBlankBox { get; set; }

        /// <summary>
        /// Directly selected bodies take precedence; body occurrences of selected components are
        /// used only when no body is selected. Unlike GetSelectedBodys, no blanked or hidden-layer
        /// filtering is done here. Returns null when neither yields a body.
        /// </summary>
        internal PieceAnalysis? GetPieceAnalysis()
        {
            var bodies = SelectedObjects.OfType<NXOpen.Body>().ToArray();

            if (!bodies.Any())
            {
                bodies = SelectedObjects.OfType<NXOpen.Assemblies.Component>().SelectMany(obj => obj.GetBodyOccurrences("", "FALSE")).ToArray();
            }

            if (!bodies.Any())
            {
                return null;
            }

            return new PieceAnalysis(bodies, Oriention, _piecePart);
        }

        /// <summary>
        /// Reset to false on every OnUpdate call and set to true only after selection,
        /// reference-mode or orientation changes.
        /// </summary>
        internal bool IsUpdate { get; set; }

        /// <summary>
        /// Creates the box in the work part and seeds it from the current widget values. Several
        /// handlers use PartBlankBox without a null check, so this needs to have run before them.
        /// </summary>
        internal virtual void DoShowDown()
        {
            Part displayPart = theSession.Parts.Work;
            PartBlankBox = UserObjectManager.CreateUserObject<PartBlankBox>(displayPart);
            PartBlankBox.CSys.Origin = mY_SpecifyOrientation0.Origin;
            PartBlankBox.CSys.Matrix = mY_SpecifyOrientation0.Matrix;
            PartBlankBox.Type = (PartBlankBox.Types)enum2.Value;
            PartBlankBox.SizePrecision = 2;
            PartBlankBox.OffsetPositive = OffsetPositive;
            PartBlankBox.OffsetNegative = OffsetNegative;
            PartBlankBox.BlankPrecision = BlankPrecision;
            PartBlankBox.SizePrecision = integer0.Value;
            PartBlankBox.ConnectionString = string02.Value;
            PartBlankBox.AddItemToDisplay();
            // Records the starting frame so OnUpdateCSys has something to restore while the
            // orientation block is disabled.
            theLastCSys = Oriention;
        }

        /// <summary>
        /// Stores the reference mode in the dialog and returns the orientation implied by it. Mode
        /// 2 uses the first selected body; modes 0 (WCS) and 1 (absolute), as in
        /// OnUpdateReferenceCSys, give their frame only when the mode changes. Null means no
        /// orientation could be derived.
        /// </summary>
        private CSys? AskInferCSys(int reference)
        {
            // The previous mode is captured before the store, because the change test for modes 0
            // and 1 compares against it.
            var previous = ReferenceCSys;
            ReferenceCSys = reference;
            if (reference == 2)
            {
                // The body analysed here uses _piecePart as it stands at call time;
                // UpdatePiecePart assigns the new piece part only after this call.
                var body = GetSelectedBodys().FirstOrDefault();
                if (body != null)
                {
                    var pieceAnalysis = new PieceAnalysis(body,_piecePart);
                    return pieceAnalysis.CalculateOrientation();
                }
            }
            else if (reference != previous)
            {
                switch (reference)
                {
                    case 1:
                        return new CSys();
                    case 0:
                        var coordinateSystem = theSession.Parts.Display.WCS.CoordinateSystem;
                        return new CSys(coordinateSystem.Origin, coordinateSystem.Orientation.Element);
                }
            }
            return null;
        }

        /// <summary>
        /// Process margins looked up by process name and box dimension in UpdateAllowances; when
        /// null, margins are skipped.
        /// </summary>
        internal MarginCollection? Margins { get; set; }

        /// <summary>
        /// Skips work when there is no box or piece part, or when the piece part is unchanged and
        /// update is false. Pass update true to reapply clearances for the same piece part with a
        /// new process or material.
        /// </summary>
        internal void UpdateAllowances(PiecePart? piecePart, string process= "", Material? material= null, bool update = false)
        {
            if (PartBlankBox == null) return;
            if (piecePart == null) return;
            if (piecePart.Equals(_piecePart) && !update) return;
            var clearances = piecePart.GetClearances();
            // Index 0 holds the positive-side clearance and index 1 the negative side. A shorter
            // array is padded with zero vectors, so a piece part with no clearances starts from
            // zero on both sides.
            if (clearances.Length < 2)
            {
                Array.Resize(ref clearances, 2);
            }
            var precisions = piecePart.GetPrecisions();
            if (Margins != null && !String.IsNullOrEmpty(process))
            {
                // Redisplays first so the box's Length, Width and High reflect current settings
                // before they are used as lookup keys.
                RefreshDisplay();
                var marginLen = Margins.Find(process, PartBlankBox.Length);
                var marginWid = Margins.Find(process, PartBlankBox.Width);
                var marginHigh = Margins.Find(process, PartBlankBox.High);
                if (marginLen != null)
                {
                    // The margin gap is split evenly between the two sides of an axis. For a gap
                    // of 4 on length, +X and -X each grow by 2, so the total length grows by 4.
                    clearances[0].X += marginLen.Gap / 2.0;
                    clearances[1].X += marginLen.Gap / 2.0;
                }
                if (marginWid != null)
                {
                    clearances[0].Y += marginWid.Gap / 2.0;
                    clearances[1].Y += marginWid.Gap / 2.0;
                }
                if (marginHigh != null)
                {
                    clearances[0].Z += marginHigh.Gap / 2.0;
                    clearances[1].Z += marginHigh.Gap / 2.0;
                }
            }
            // Compensations with a magnitude of 0.001 or less are ignored. Otherwise half is added
            // to every side, so each of the three dimensions grows by the full compensation.
            if (material != null && Math.Abs(material.GapCompensation) > 0.001)
            {
                RefreshDisplay();
                clearances[0].X += material.GapCompensation / 2.0;
                clearances[1].X += material.GapCompensation / 2.0;
                clearances[0].Y += material.GapCompensation / 2.0;
                clearances[1].Y += material.GapCompensation / 2.0;
                clearances[0].Z += material.GapCompensation / 2.0;
                clearances[1].Z += material.GapCompensation / 2.0;
            }
            // Writes the results to both the dialog fields and the box, so the widgets and the
            // display stay consistent.
            OffsetPositive = clearances[0];
            OffsetNegative = clearances[1];
            BlankPrecision = precisions;
            PartBlankBox.OffsetPositive = clearances[0];
            PartBlankBox.OffsetNegative = clearances[1];
            PartBlankBox.BlankPrecision = precisions;
            if (PartBlankBox != null) RefreshDisplay();
        }
        /// <summary>
        /// Applies a piece part's settings in order: selection mode, reference frame, auto-type
        /// toggle, blank type, then clearances. It recalculates the box only when the frame or type
        /// actually changed.
        /// </summary>
        internal void UpdatePiecePart(PiecePart? piecePart, string process = "")
        {

            if (piecePart == null) return;
            if (piecePart.Equals(_piecePart)) return;
            var whetherToUpdate = false;
            SelectMode = piecePart.SelectMode;
            // 数据参考模式
            var inferCSys = AskInferCSys(piecePart.ReferenceCSYS > 2 ? 2 : piecePart.ReferenceCSYS);
            if (inferCSys is not null && !inferCSys.Equals(Oriention))
            {
                Oriention = inferCSys;
                PartBlankBox.CSys.SetOrientation(inferCSys);
                whetherToUpdate = true;
            }

            // The auto-detect toggle is on only when the piece part's GetBlankType is All;
            // OnUpdateSlection then classifies the body itself.
            toggle01.Value = piecePart.GetBlankType == BlankTypes.All;

            // 是否只更新状态
            if (piecePart.BlankType != BlankType)
            {
                BlankType = piecePart.BlankType;
                PartBlankBox.Type = (PartBlankBox.Types)piecePart.BlankType;
                whetherToUpdate = true;
            }
            // _piecePart still holds the previous piece part here, so UpdateAllowances' equality
            // check does not skip the new one.
            UpdateAllowances(piecePart, "");
            MultipleMaxCount = piecePart.Multiple;
            RefreshDisplay(whetherToUpdate);
            // Assigned last so the early return at the top fires only for a piece part that was
            // fully applied.
            _piecePart = piecePart;
        }

        /// <summary>
        /// Returns directly selected bodies if any. Otherwise it returns body occurrences of
        /// selected components that are neither blanked nor on a hidden layer of the display part.
        /// Returns an empty array when nothing is selected.
        /// </summary>
        private NXOpen.Body[] GetSelectedBodys()
        {
            var myBodys = new NXOpen.Body[0];
            var selectedObjects = SelectedObjects;
            if (selectedObjects.Length != 0)
            {
                myBodys = selectedObjects.OfType<NXOpen.Body>().ToArray();
                if (!myBodys.Any())
                {
                    myBodys = selectedObjects.OfType<NXOpen.Assemblies.Component>().ToArray()
                        .SelectMany(obj => obj.GetBodyOccurrences("", "FALSE")).ToArray();
                    myBodys = myBodys.Where(obj => !obj.IsBlanked
                                                   && theSession.Parts.Display.Layers.GetState(obj.Layer) !=
                                                   Layer.State.Hidden).ToArray();
                }
            }
            return myBodys;
        }


        /// <summary>
        /// Handles a selection change. In reference mode 2 it re-derives the frame from the bodies.
        /// When auto-detect is on, it chooses a cylinder or block type from the first body. It then
        /// recalculates the box from the bodies. The final redisplay also runs when nothing usable
        /// is selected.
        /// </summary>
        private void OnUpdateSlection()
        {
            var myBodys = GetSelectedBodys();
            if (myBodys.Length != 0)
            {
                // 数据参考模式
                if (ReferenceCSys == 2 && IsOriginSpecified)
                {
                    if (myBodys.Any())
                    {
                        var analysis = new PieceAnalysis(myBodys, Oriention,_piecePart);
                        var orientation = analysis.CalculateOrientation();
                        Oriention = orientation;
                        PartBlankBox.CSys.SetOrientation(orientation);
                    }
                    else
                    {
                        // Collects solid occurrences of each body of the component's prototype
                        // that belong to this component; occurrences whose type query throws are
                        // skipped.
                        var component = SelectedObjects.OfType<NXOpen.Assemblies.Component>().FirstOrDefault();
                        if (component is not null)
                        {
                            var part = (NXOpen.Part)component.Prototype;
                            var list = new List<NXOpen.Body>();
                            foreach (var myBody in UpGlobal.Bodys(part))
                            {
                                theUfSession.Assem.AskOccsOfEntity(myBody.Tag, out var occTags);
                                foreach (var occTag in occTags)
                                {
                                    try
                                    {
                                        int type, subtype;
                                        theUfSession.Obj.AskTypeAndSubtype(occTag, out type, out subtype);
                                        if (type == UFConstants.UF_solid_type)
                                        {
                                            if (NXObjectManager.Get(occTag) is NXOpen.Body body &&
                                                    ReferenceEquals(body.OwningComponent, component))
                                            {
                                                list.Add(body);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        e.Data.Clear();
                                        continue;
                                    }
                                }
                            }

                            if (list.Any())
                            {
                                var analysis = new PieceAnalysis(list.ToArray(), Oriention, _piecePart);
                                var orientation = analysis.CalculateOrientation();
                                Oriention = orientation;
                                PartBlankBox.CSys.SetOrientation(orientation);
                            }
                        }
                    }
                }
                // 是否自动判断 工件类型
                if (toggle01.Value && myBodys.Any())
                {
                    var attribute = new BodyAttribute(myBodys.First());
                    // 如果没有指定坐标系，也没有指定参考坐标系时才重新解析坐标系
                    if (ReferenceCSys != 2 || !IsOriginSpecified)
                    {
                        var analysis = new PieceAnalysis(myBodys);
                        var orientation = analysis.CalculateOrientation();
                    }

                    // Any body attribute other than Cylinder is sized as a block.
                    if (attribute.BlankType == BodyAttribute.BlankTypes.Cylinder)
                    {
                        BlankType = (int)PartBlankBox.Types.Cylinder;
                        PartBlankBox.Type = PartBlankBox.Types.Cylinder;
                    }
                    else
                    {
                        BlankType = (int)PartBlankBox.Types.Block;
                        PartBlankBox.Type = PartBlankBox.Types.Block;
                    }
                }
                // Calculates from the resolved bodies rather than the raw selection, so component
                // picks are reduced to their visible bodies.
                PartBlankBox.Calculate(myBodys);
            }
            RefreshDisplay();
        }

        /// <summary>
        /// Applies a new reference mode: 0 takes the display part's WCS, 1 the absolute frame and 2
        /// a frame derived from the selected bodies. It does nothing while the orientation block is
        /// disabled.
        /// </summary>
        private void OnUpdateReferenceCSys()
        {
            if (!IsOriginSpecified) return;
            var referenceCSys = ReferenceCSys;
            CSys? cSys = null;
            if (referenceCSys == 0)
            {
                var coordinateSystem = theSession.Parts.Display.WCS.CoordinateSystem;
                cSys = new CSys(coordinateSystem.Origin, coordinateSystem.Orientation.Element);
                Oriention = cSys;
                PartBlankBox.CSys.SetOrientation(cSys);
                RefreshDisplay(true);
            }
            else if (referenceCSys == 1)
            {
                cSys = new CSys();
                Oriention = cSys;
                PartBlankBox.CSys.SetOrientation(cSys);
                RefreshDisplay(true);
            }
            else if (referenceCSys == 2)
            {
                var bodies = GetSelectedBodys();
                if (bodies.Length != 0)
                {
                    var pieceAnalysis = new PieceAnalysis(bodies, Oriention,_piecePart);
                    cSys = pieceAnalysis.CalculateOrientation();
                    PartBlankBox.CSys.SetOrientation(cSys);
                    RefreshDisplay(true);
                    // The frame is read back after Calculate, so the orientation block shows the
                    // box's frame as it stands after the recalculation.
                    Oriention = cSys = PartBlankBox.CSys.ToCSys();
                }
            }
        }

        /// <summary>
        /// While the orientation block is disabled, any edit is undone by restoring theLastCSys.
        /// Otherwise the edited frame becomes the new last frame, and the box is recalculated only
        /// if the frame differs from the box's own.
        /// </summary>
        private void OnUpdateCSys()
        {
            if (!IsOriginSpecified)
            {
                Oriention = theLastCSys;
                return;
            }

            var csys = Oriention;
            theLastCSys = csys;
            var csysBuilder = PartBlankBox.CSys;
            if (!Equals(csys, csysBuilder.ToCSys()))
            {
                csysBuilder.SetOrientation(csys);
                RefreshDisplay(true);
                // In mode 2 the frame is read back from the box after recalculation, as in
                // OnUpdateReferenceCSys.
                if (ReferenceCSys == 2)
                {
                    Oriention = csysBuilder.ToCSys();
                }
            }
        }

        /// <summary>
        /// Block and cylinder types trigger a recalculation; any other type only redisplays, and
        /// UpdateLinear then disables every offset field.
        /// </summary>
        private void OnUpdateBlankType()
        {
            var blankType = BlankType;
            PartBlankBox.Type = (PartBlankBox.Types)blankType;
            switch (blankType)
            {
                case (int)PartBlankBox.Types.Block:
                    RefreshDisplay(true);
                    break;
                case (int)PartBlankBox.Types.Cylinder:
                    RefreshDisplay(true);
                    if (ReferenceCSys == 2 && IsOriginSpecified)
                    {
                        Oriention = PartBlankBox.CSys.ToCSys();
                    }
                    break;
                default:
                    RefreshDisplay();
                    break;
            }
        }

        /// <summary>
        /// Pass isReCal true after a change to the frame, type or selection, because only that path
        /// calls Calculate. UpdateLinear must follow any recalculation because it reads the box's
        /// new corners.
        /// </summary>
        internal void RefreshDisplay(bool isReCal = false)
        {
            if (isReCal)
                PartBlankBox.Calculate(SelectedObjects);
            UpdateLinear();
            PartBlankBox.RedisplayObject();
            StockString = PartBlankBox.StringStock;
            BlankString = PartBlankBox.BlankSize;
        }

        /// <summary>
        /// The getter returns a fresh array on each read, so changes to it do not reach the
        /// selection block; assign the property to replace the selection.
        /// </summary>
        internal NXOpen.DisplayableObject[] SelectedObjects
        {
            get => selection0.SelectedObjects.OfType<NXOpen.DisplayableObject>().ToArray();
            set => selection0.SelectedObjects =
                value.OfType<NXOpen.TaggedObject>().ToArray();
        }


        /// <summary>
        /// Values 0 and 1 switch the selection block to single pick; anything larger allows
        /// multiple picks, and OnFilter caps them at this count in Single mode.
        /// </summary>
        internal int MultipleMaxCount
        {
            get => _multipleMaxCount;
            set
            {
                selection0.SelectMode = value is 0 or 1 ? (int)selectMode0.One : (int)selectMode0.More;
                _multipleMaxCount = value;
            }
        }

        /// <summary>
        /// Reference frame mode held in enum1: 0 is the WCS, 1 is absolute and 2 is derived from
        /// bodies.
        /// </summary>
        internal int ReferenceCSys
        {
            get => enum1.Value;
            set => enum1.Value = value;
        }

        /// <summary>
        /// Each read builds a new CSys from the orientation block, so compare values with Equals
        /// rather than by reference.
        /// </summary>
        internal CSys Oriention
        {
            get => new CSys(mY_SpecifyOrientation0.Origin, mY_SpecifyOrientation0.Matrix);
            set
            {
                mY_SpecifyOrientation0.Origin = value.Origin;
                mY_SpecifyOrientation0.Matrix = value.Orientation;
            }
        }

        internal int BlankType
        {
            get => enum2.Value;
            set => enum2.Value = value;
        }

        internal string StockString
        {
            get => string0.Value;
            set => string0.Value = value;
        }

        internal string BlankString
        {
            get => string01.Value;
            set => string01.Value = value;
        }

        /// <summary>
        /// Positive-side clearances along the box's X, Y and Z axes, held in the first three
        /// dimension blocks.
        /// </summary>
        internal NXOpen.Vector3d OffsetPositive
        {
            get => new(doubleDimension0.Value, doubleDimension01.Value, doubleDimension02.Value);
            set
            {
                doubleDimension0.Value = value.X;
                doubleDimension01.Value = value.Y;
                doubleDimension02.Value = value.Z;
            }
        }

        /// <summary>
        /// Negative-side clearances, held in the last three dimension blocks in X, Y, Z order.
        /// </summary>
        internal NXOpen.Vector3d OffsetNegative
        {
            get => new(doubleDimension03.Value, doubleDimension04.Value, doubleDimension05.Value);
            set
            {
                doubleDimension03.Value = value.X;
                doubleDimension04.Value = value.Y;
                doubleDimension05.Value = value.Z;
            }
        }

        /// <summary>
        /// Per-axis blank precision held in double06 to double08.
        /// </summary>
        internal NXOpen.Vector3d BlankPrecision
        {
            get => new(double06.Value, double07.Value, double08.Value);
            set
            {
                double06.Value = value.X;
                double07.Value = value.Y;
                double08.Value = value.Z;
            }
        }


        /// <summary>
        /// Enables the offset fields that apply to the current blank type and places each dimension
        /// handle on the box face it controls.
        /// </summary>
        private void UpdateLinear()
        {
            switch (BlankType)
            {
                // 长方体
                case (int)PartBlankBox.Types.Block:
                    {
                        doubleDimension0.Enable = true;
                        doubleDimension01.Enable = true;
                        doubleDimension02.Enable = true;
                        doubleDimension03.Enable = true;
                        doubleDimension04.Enable = true;
                        doubleDimension05.Enable = true;
                        double06.Enable = true;
                        double07.Enable = true;
                        double08.Enable = true;
                    }
                    break;
                // 圆柱体
                case (int)PartBlankBox.Types.Cylinder:
                    {
                        doubleDimension0.Enable = true;
                        doubleDimension01.Enable = false;
                        doubleDimension02.Enable = true;
                        doubleDimension03.Enable = false;
                        doubleDimension04.Enable = false;
                        doubleDimension05.Enable = true;
                        double06.Enable = true;
                        double07.Enable = true;
                        double08.Enable = true;
                    }
                    break;
                default:
                    {
                        doubleDimension0.Enable = false;
                        doubleDimension01.Enable = false;
                        doubleDimension02.Enable = false;
                        doubleDimension03.Enable = false;
                        doubleDimension04.Enable = false;
                        doubleDimension05.Enable = false;
                        double06.Enable = false;
                        double07.Enable = false;
                        double08.Enable = false;
                    }
                    break;
            }

            // Corners are in the box frame's local coordinates, so each handle is placed by
            // scaling that frame's axes from its origin.
            if (PartBlankBox == null) return;
            var cSys = PartBlankBox.CSys.ToCSys();
            var minc = PartBlankBox.MinCorner;
            var maxc = PartBlankBox.MaxCorner;
            doubleDimension0.HandleOrientation = cSys.XAxis;
            doubleDimension01.HandleOrientation = cSys.YAxis;
            doubleDimension02.HandleOrientation = cSys.ZAxis;
            doubleDimension03.HandleOrientation = -cSys.XAxis;
            doubleDimension04.HandleOrientation = -cSys.YAxis;
            doubleDimension05.HandleOrientation = -cSys.ZAxis;

            var midX = (minc.X + maxc.X) / 2.0;
            var midY = (minc.Y + maxc.Y) / 2.0;
            var midZ = (minc.Z + maxc.Z) / 2.0;
            // Each handle sits at the centre of its face and points outward. For corners (0,0,0)
            // and (100,40,20), the +X handle is at origin + 100·X + 20·Y + 10·Z and points along
            // +X.
            doubleDimension0.HandleOrigin = cSys.Origin + cSys.XAxis * maxc.X + cSys.YAxis * midY + cSys.ZAxis * midZ;
            doubleDimension01.HandleOrigin = cSys.Origin + cSys.XAxis * midX + cSys.YAxis * maxc.Y + cSys.ZAxis * midZ;
            doubleDimension02.HandleOrigin = cSys.Origin + cSys.XAxis * midX + cSys.YAxis * midY + cSys.ZAxis * maxc.Z;
            doubleDimension03.HandleOrigin = cSys.Origin + cSys.XAxis * minc.X + cSys.YAxis * midY + cSys.ZAxis * midZ;
            doubleDimension04.HandleOrigin = cSys.Origin + cSys.XAxis * midX + cSys.YAxis * minc.Y + cSys.ZAxis * midZ;
            doubleDimension05.HandleOrigin = cSys.Origin + cSys.XAxis * midX + cSys.YAxis * midY + cSys.ZAxis * minc.Z;
        }

        protected override void OnInitialize()
        {
            // Installs the initial selection filter before the first pick.
            SelectMode = 0;
        }

        /// <summary>
        /// Dispatches each widget change. Offset, precision and text changes push the new value
        /// into the box and redisplay without recalculating, while selection, frame and type
        /// changes go through handlers that recalculate.
        /// </summary>
        protected override void OnUpdate(NXOpen.BlockStyler.UIBlock block)
        {
            IsUpdate = false;
            if (block == this.selection0)
            {
                OnUpdateSlection();
                IsUpdate = true;
            }
            else if (block == toggle01)
            {
                // The toggle already holds the user's choice; OnUpdateSlection reads it.
            }
            else if (block == this.enum1)
            {
                OnUpdateReferenceCSys();
                IsUpdate = true;
            }
            else if (block == this.mY_SpecifyOrientation0.TopBlock)
            {
                // The orientation block reports changes through its top block; only changes it
                // flags as updates are applied.
                if (mY_SpecifyOrientation0.IsUpdate)
                {
                    OnUpdateCSys();
                    IsUpdate = true;
                }
            }
            else if (block == this.enum2)
            {
                OnUpdateBlankType();
            }
            else if (block == this.doubleDimension0)
            {
                // Lets the combined dimension block sync its field and handle first, so
                // OffsetPositive reads the new value.
                doubleDimension0.DoUpdate(block);
                if (this.PartBlankBox != null)
                {
                    this.PartBlankBox.OffsetPositive = OffsetPositive;
                    RefreshDisplay();
                }
            }
            else if (block == this.doubleDimension01)
            {
                doubleDimension01.DoUpdate(block);
                if (this.PartBlankBox != null)
                {
                    this.PartBlankBox.OffsetPositive = OffsetPositive;
                    RefreshDisplay();
                }
            }
            else if (block == this.doubleDimension02)
            {
                doubleDimension02.DoUpdate(block);
                if (this.PartBlankBox != null)
                {
                    this.PartBlankBox.OffsetPositive = OffsetPositive;
                    RefreshDisplay();
                }
            }
            else if (block == this.doubleDimension03)
            {
                doubleDimension03.DoUpdate(block);
                if (this.PartBlankBox != null)
                {
                    this.PartBlankBox.OffsetNegative = OffsetNegative;
                    RefreshDisplay();
                }
            }
            else if (block == this.doubleDimension04)
            {
                doubleDimension04.DoUpdate(block);
                if (this.PartBlankBox != null)
                {
                    this.PartBlankBox.OffsetNegative = OffsetNegative;
                    RefreshDisplay();
                }
            }
            else if (block == this.doubleDimension05)
            {
                doubleDimension05.DoUpdate(block);
                if (this.PartBlankBox != null)
                {
                    this.PartBlankBox.OffsetNegative = OffsetNegative;
                    RefreshDisplay();
                }
            }
            else if (block == this.double06 || block == this.double07 || block == this.double08)
            {
                if (this.PartBlankBox != null)
                {
                    this.PartBlankBox.BlankPrecision = BlankPrecision;
                    RefreshDisplay();
                }
            }
            else if (block == expression0)
            {
                // Applies one uniform clearance to all six sides, overwriting any per-side values.
                var value = expression0.Value;
                var vector3D = new NXOpen.Vector3d(value, value, value);
                OffsetNegative = vector3D;
                OffsetPositive = vector3D;
                if (PartBlankBox != null)
                {
                    PartBlankBox.OffsetNegative = vector3D;
                    PartBlankBox.OffsetPositive = vector3D;
                    RefreshDisplay();
                }
            }
            else if (block == integer0)
            {
                if (PartBlankBox != null)
                {
                    PartBlankBox.SizePrecision = integer0.Value;
                    RefreshDisplay();
                }
            }
            else if (block == double09)
            {
                // Applies one precision to all three axes, overwriting per-axis values.
                var value = double09.Value;
                var vector3D = new Vector3d(value, value, value);
                BlankPrecision = vector3D;
                if (this.PartBlankBox != null)
                {
                    this.PartBlankBox.BlankPrecision = vector3D;
                    RefreshDisplay();
                }
            }
            else if (block == string02)
            {
                if (this.PartBlankBox != null)
                {
                    this.PartBlankBox.ConnectionString = string02.Value;
                    RefreshDisplay();
                }
            }
        }

        /// <summary>
        /// Disposes the nested orientation block this dialog registered in its constructor.
        /// </summary>
        protected override void OnDispose()
        {
            this.mY_SpecifyOrientation0?.Dispose();
        }


        /// <summary>
        /// Returns every occurrence of targetPart within part as a component, or null when the
        /// occurrence query returns no array.
        /// </summary>
        internal static NXOpen.Assemblies.Component[] Components(NXOpen.Part part, NXOpen.Part targetPart)
        {
            if (targetPart is null) throw new ArgumentNullException(nameof(targetPart));
            NXOpen.UF.UFSession.GetUFSession().Assem.AskOccsOfPart(part.Tag, targetPart.Tag, out var occs);
            if (occs is null)
            {
                return null;
            }

            return occs.ToList()
                .ConvertAll(obj => NXObjectManager.Get(obj)).OfType<Component>().ToArray();
        }


        /// <summary>
        /// Returning false rejects the candidate for the selection block; other blocks always
        /// accept.
        /// </summary>
        protected override bool OnFilter(UIBlock block, TaggedObject selectedObject)
        {
            if (block == selection0)
            {
                if (SelectMode == PartInfoBase.BodySelectModes.Single)
                {
                    // The count cap applies only in multi-pick mode with a positive
                    // MultipleMaxCount. For example, with a cap of 3, the fourth body is refused
                    // once three are selected.
                    if (selection0.SelectMode == (int)selectMode0.More && MultipleMaxCount > 0 &&
                        selection0.SelectedObjects.Length >= MultipleMaxCount)
                    {
                        return false;
                    }

                    if (selectedObject is not NXOpen.Body body)
                    {
                        return false;
                    }

                    // Bodies already picked through PartInfos are refused, so the same body is not
                    // sized twice.
                    if (PartInfos != null &&
                        PartInfos.SelectMany(obj => obj.GetSelectObject()).OfType<NXOpen.Body>().Contains(body))
                    {
                        return false;
                    }
                }
                else if (SelectMode == PartInfoBase.BodySelectModes.Combination)
                {
                    // Combination mode works the other way round: it accepts only leaf components
                    // or bodies that are already in PartInfos, and refuses everything when
                    // PartInfos is null.
                    if (selectedObject is not NXOpen.Body body)
                    {
                        var component = selectedObject as Component;
                        if (component != null && !component.GetChildren().Any())
                        {
                            if (PartInfos != null && _listedComponents.Contains(component))
                            {
                                return true;
                            }
                        }
                        return false;
                    }

                    if (PartInfos != null && PartInfos.SelectMany(obj => obj.GetSelectObject()).OfType<NXOpen.Body>().ToArray().Contains(body))
                    {
                        return true;
                    }
                    return false;
                }
                else if (SelectMode == 3)
                {
                    if (selectedObject is not Component component)
                    {
                        return false;
                    }
                    if (!component.GetChildren().Any())
                    {
                        return false;
                    }
                    if (PartInfos != null && _listedComponents.Contains(component))
                    {
                        return false;
                    }
                }
                else
                {
                    // The remaining modes accept only leaf components, those without children,
                    // that are not yet listed.
                    if (selectedObject is not Component component)
                    {
                        return false;
                    }
                    if (component.GetChildren().Any())
                    {
                        return false;
                    }
                    if (PartInfos != null && _listedComponents.Contains(component))
                    {
                        return false;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Reads the orientation block's enabled state; setting it enables or disables both the
        /// reference-mode enum and the orientation block.
        /// </summary>
        internal bool IsOriginSpecified { get => mY_SpecifyOrientation0.Enable; set { enum1.Enable = value; mY_SpecifyOrientation0.Enable = value; } }

        /// <summary>
        /// Loads the dialog layout and embeds the orientation block under its block ID, so it
        /// exists before any property that reads it.
        /// </summary>
        protected MY_BlankSize() : base($"MY_BlankSize.dlx")
        {
            mY_SpecifyOrientation0 = MY_SpecifyOrientation.RegisterUserDefinedUIBlock(Dialog, "mY_SpecifyOrientation0");
        }

        /// <summary>
        /// Creates the dialog and embeds it into the parent dialog under blockID; the caller keeps
        /// the returned instance to drive it.
        /// </summary>
        internal static MY_BlankSize RegisterUserDefinedUIBlock(BlockDialog parentDialog, string blockID)
        {
            var blankSize = new MY_BlankSize();
            parentDialog.RegisterUserDefinedUIBlock(blankSize.Dialog, blockID);
            return blankSize;
        }
    }
}
