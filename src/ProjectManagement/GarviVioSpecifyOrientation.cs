/*
 * Provides a Block Styler user-defined block that lets a parent dialog edit an orientation, an
 * origin plus matrix, through a manipulator, and set it from geometry in two ways. A small mode
 * machine drives it: in Default mode the two buttons enter CSYS or face mode, and in those modes
 * they act as Apply and Cancel while the manipulator is disabled. Applying a CSYS copies its
 * frame. Applying faces builds temporary datum planes, derives a transform from them, then rolls
 * the part back to an undo mark. IsUpdate tells the caller whether the current update callback
 * changed the orientation.
 */
namespace OBRELIN.BOM.ProjectManagement
{
    using System;
    using System.Linq;
    using NXOpen;
    using static NXOpen.Selection;
    using NXOpen.BlockStyler;
    using NXOpen.UF;
    using NXOpen.Utilities;

    internal class GarviVioSpecifyOrientation
    {
        // class members
        static Session theSession;
        static NXOpen.UI theUI;
        private string theDlxFileName;
        private BlockDialog theUserDefinedUIBlock;

        private SpecifyOrientationEx manip0;
        private ButtonEx button0;
        private ButtonEx button01;
        private SpecifyCsysEx coord_system0;
        private SelectionEx selection0;
        private SelectionEx selection01;
        private SelectionEx selection02;

        internal GarviVioSpecifyOrientation()
        {
            try
            {
                theSession = NXOpen.SessionEx.GetSession();
                theUI = NXOpen.UIEx.GetUI();
                theDlxFileName = "GarviVioSpecifyOrientation.dlx";
                // The dialog is loaded from the dlx file by name, and all callbacks are attached
                // before RegisterUserDefinedUIBlock hands it to a parent.
                theUserDefinedUIBlock = theUI.CreateDialog(theDlxFileName);
                theUserDefinedUIBlock.AddUpdateHandler(new BlockDialog.Update(update_cb));
                theUserDefinedUIBlock.AddFilterHandler(new BlockDialog.Filter(filter_cb));
                theUserDefinedUIBlock.AddInitializeHandler(new BlockDialog.Initialize(initialize_cb));
                theUserDefinedUIBlock.AddFocusNotifyHandler(new BlockDialog.FocusNotify(focusNotify_cb));
                theUserDefinedUIBlock.AddKeyboardFocusNotifyHandler(new BlockDialog.KeyboardFocusNotify(keyboardFocusNotify_cb));
                theUserDefinedUIBlock.AddEnableOKButtonHandler(new BlockDialog.EnableOKButton(enableOKButton_cb));
                theUserDefinedUIBlock.AddDialogShownHandler(new BlockDialog.DialogShown(dialogShown_cb));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        internal void Dispose()
        {
            if (theUserDefinedUIBlock != null)
            {
                theUserDefinedUIBlock.Dispose();
                theUserDefinedUIBlock = null;
            }
        }

        internal void initialize_cb()
        {
            try
            {
                // These IDs must match the block names in the dlx file.
                manip0 = (SpecifyOrientationEx)theUserDefinedUIBlock.TopBlock.FindBlock("manip0");
                button0 = (ButtonEx)theUserDefinedUIBlock.TopBlock.FindBlock("button0");
                button01 = (ButtonEx)theUserDefinedUIBlock.TopBlock.FindBlock("button01");
                coord_system0 = (SpecifyCsysEx)theUserDefinedUIBlock.TopBlock.FindBlock("coord_system0");
                selection0 = (SelectionEx)theUserDefinedUIBlock.TopBlock.FindBlock("selection0");
                selection01 = (SelectionEx)theUserDefinedUIBlock.TopBlock.FindBlock("selection01");
                selection02 = (SelectionEx)theUserDefinedUIBlock.TopBlock.FindBlock("selection02");

                // All three face pickers share one mask, so they accept the same kind of face.
                var select_mask = new MaskTriple[] { new MaskTriple(UFConstants.UF_solid_type, UFConstants.UF_solid_face_subtype, 21) };
                selection0.SetSelectionFilter(SelectionAction.ClearAndEnableSpecific, select_mask);
                selection01.SetSelectionFilter(SelectionAction.ClearAndEnableSpecific, select_mask);
                selection02.SetSelectionFilter(SelectionAction.ClearAndEnableSpecific, select_mask);
            }
            catch (Exception ex)
            {
                theUI.NXMessageBox.Show("Block Styler", NXMessageBox.DialogType.Error, ex.ToString());
            }
        }

        internal void dialogShown_cb()
        {
            try
            {
                // Starting in Default mode hides the pickers, clears their selections and enables
                // the manipulator.
                SetButtonState(true);
            }
            catch (Exception ex)
            {
                theUI.NXMessageBox.Show("Block Styler", NXMessageBox.DialogType.Error, ex.ToString());
            }
        }

        // ------------------------------------------------------------------------------
        // Callback Name: update_cb
        // ------------------------------------------------------------------------------
        internal int update_cb(UIBlock block)
        {
            // Reset on every callback, so IsUpdate is true only when this change moved the
            // orientation: a manipulator edit or an applied CSYS or face set.
            IsUpdate = false;
            try
            {
                if (block == manip0)
                {
                    IsUpdate = true;
                }
                else if (block == button0)
                {
                    // In CSYS or face mode button0 means Apply, and in Default mode it means
                    // Specify CSYS; button01 below means Cancel or Select Faces in the same way.
                    if (Mode == Modes.SpecifyCsys)
                    {
                        ApplyCsys(true);
                    }
                    else if (Mode == Modes.SpecifyFace)
                    {
                        ApplyFace(true);
                    }
                    else
                    {
                        EntryCsys();
                    }
                }
                else if (block == button01)
                {
                    if (Mode == Modes.SpecifyCsys)
                    {
                        ApplyCsys(false);
                    }
                    else if (Mode == Modes.SpecifyFace)
                    {
                        ApplyFace(false);
                    }
                    else
                    {
                        EntryFace();
                    }
                }
                else if (block == coord_system0)
                {
                    // Apply stays disabled until the current mode's required selections exist; see
                    // EnableApply.
                    button0.Enable = EnableApply();
                }
                else if (block == selection0)
                {
                    // Once a picker holds two faces, focus moves on to the next picker; with one
                    // face it stays, so a second face can still be added to get a mid-plane.
                    if (selection0.SelectedObjects.Length > 1)
                    {
                        selection0.AutomaticProgression = true;
                        selection01.ower.Focus();
                    }
                    else
                    {
                        selection0.AutomaticProgression = false;
                    }
                    button0.Enable = EnableApply();
                }
                else if (block == selection01)
                {
                    if (selection01.SelectedObjects.Length > 1)
                    {
                        selection01.AutomaticProgression = true;
                        selection02.ower.Focus();
                    }
                    else
                    {
                        selection01.AutomaticProgression = false;
                    }
                    button0.Enable = EnableApply();
                }
                else if (block == selection02)
                {
                    button0.Enable = EnableApply();
                }
            }
            catch (Exception ex)
            {
                theUI.NXMessageBox.Show("Block Styler", NXMessageBox.DialogType.Error, ex.ToString());
            }
            return 0;
        }

        // ------------------------------------------------------------------------------
        // Callback Name: filter_cb
        // This callback is used to expose selection filter
        // ------------------------------------------------------------------------------
        internal int filter_cb(UIBlock block, TaggedObject selectedObject)
        {
            // In face mode, a picker that already holds more than one face refuses further picks,
            // and a face already chosen in either other picker is refused, so the pickers never
            // share a face. Example: with faces A and B in selection0, picking C there is refused,
            // and picking A in selection01 is refused as well.
            if (Mode == Modes.SpecifyFace)
            {
                if (block == selection0)
                {
                    if (selection0.SelectedObjects.Length > 1)
                        return UFConstants.UF_UI_FILTER_REJECT;
                    if (selection01.SelectedObjects.Contains(selectedObject))
                        return UFConstants.UF_UI_FILTER_REJECT;
                    if (selection02.SelectedObjects.Contains(selectedObject))
                        return UFConstants.UF_UI_FILTER_REJECT;
                }
                else if (block == selection01)
                {
                    if (selection01.SelectedObjects.Length > 1)
                        return UFConstants.UF_UI_FILTER_REJECT;
                    if (selection0.SelectedObjects.Contains(selectedObject))
                        return UFConstants.UF_UI_FILTER_REJECT;
                    if (selection02.SelectedObjects.Contains(selectedObject))
                        return UFConstants.UF_UI_FILTER_REJECT;
                }
                else if (block == selection02)
                {
                    if (selection02.SelectedObjects.Length > 1)
                        return UFConstants.UF_UI_FILTER_REJECT;
                    if (selection0.SelectedObjects.Contains(selectedObject))
                        return UFConstants.UF_UI_FILTER_REJECT;
                    if (selection01.SelectedObjects.Contains(selectedObject))
                        return UFConstants.UF_UI_FILTER_REJECT;
                }
            }
            return UFConstants.UF_UI_FILTER_ACCEPT;
        }

        internal void focusNotify_cb(UIBlock block, bool focus)
        {
            try
            {

            }
            catch (Exception ex)
            {
                theUI.NXMessageBox.Show("Block Styler", NXMessageBox.DialogType.Error, ex.ToString());
            }
        }

        internal void keyboardFocusNotify_cb(UIBlock block, bool focus)
        {
            try
            {

            }
            catch (Exception ex)
            {
                theUI.NXMessageBox.Show("Block Styler", NXMessageBox.DialogType.Error, ex.ToString());
            }
        }

        /// <summary>
        /// OK is offered only in Default mode, so the parent cannot finish while a CSYS or face set
        /// is half specified.
        /// </summary>
        internal bool enableOKButton_cb()
        {
            return Mode == Modes.Default;
        }

        /// <summary>
        /// Creates the block and registers its dialog under blockID inside the parent; the returned
        /// object is how the parent reads Origin, Matrix and IsUpdate.
        /// </summary>
        internal static GarviVioSpecifyOrientation RegisterUserDefinedUIBlock(BlockDialog parentDialog, string blockID)
        {
            var specifyOrientation = new GarviVioSpecifyOrientation();
            parentDialog.RegisterUserDefinedUIBlock(specifyOrientation.theUserDefinedUIBlock, blockID);
            return specifyOrientation;
        }

        internal CompositeBlock TopBlock
        {
            get
            {
                if (theUserDefinedUIBlock != null)
                {
                    return theUserDefinedUIBlock.TopBlock;
                }
                return null;
            }
        }

        /// <summary>
        /// Current step of the specify workflow; SetButtonState(true) returns it to Default.
        /// </summary>
        Modes Mode { get; set; }

        enum Modes
        {
            Default = 0,
            SpecifyCsys,
            SpecifyFace
        }

        /// <summary>
        /// Enters CSYS mode: the buttons become Apply and Cancel with Apply disabled, and only the
        /// CSYS picker is shown and focused.
        /// </summary>
        void EntryCsys()
        {
            Mode = Modes.SpecifyCsys;
            SetButtonState(false);
            coord_system0.Show = true;
            coord_system0.ower.Focus();
            selection0.Show = false;
            selection01.Show = false;
            selection02.Show = false;
        }

        /// <summary>
        /// Both Cancel and Apply end in Default mode. Only Apply with a CoordinateSystem selected
        /// copies its origin and orientation into the manipulator and sets IsUpdate; otherwise the
        /// orientation stays unchanged.
        /// </summary>
        void ApplyCsys(bool isApply)
        {
            Mode = Modes.Default;
            if (isApply)
            {
                CoordinateSystem obj = coord_system0.SelectedObjects.OfType<CoordinateSystem>().FirstOrDefault();
                if (obj != null)
                {
                    IsUpdate = true;
                    manip0.Origin = obj.Origin;
                    manip0.Matrix = obj.Orientation.Element;
                }
            }
            // The reset also empties the CSYS selection, so the next entry starts blank.
            SetButtonState(true);
            manip0.ower.Focus();
        }

        /// <summary>
        /// Enters face mode with the three face pickers shown and the first one focused; the CSYS
        /// picker is hidden.
        /// </summary>
        void EntryFace()
        {
            Mode = Modes.SpecifyFace;
            SetButtonState(false);
            coord_system0.Show = false;
            selection0.Show = true;
            selection01.Show = true;
            selection02.Show = true;
            selection0.ower.Focus();
        }

        void ApplyFace(bool isApply)
        {
            Mode = Modes.Default;
            if (isApply)
            {
                // The undo mark lets every plane and transform made below be removed once the
                // origin and orientation have been read.
                Part workPart = theSession.Parts.Work;
                Session.UndoMarkId markId1 = theSession.SetUndoMark(Session.MarkVisibility.Visible, "Start");
                // Turns one picker into a datum plane. No face gives null, one face gives a plane
                // coincident with it, and two faces give the center plane between them; the filter
                // keeps each picker to at most two faces.
                Func<SelectionEx, Plane> funPlane = (selection) =>
                {
                    Face[] planes = selection.SelectedObjects.OfType<Face>().ToArray();
                    int faceCount = planes.Length;
                    if (faceCount == 0)
                    {
                        return null;
                    }
                    else if (faceCount > 1)
                    {
                        Plane plane = workPart.Planes.CreatePlane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1), SmartObject.UpdateOption.WithinModeling);
                        plane.SetMethod(PlaneTypes.MethodType.Center);
                        plane.SetGeometry(new NXObject[] { planes[0], planes[1] });
                        plane.SetFlip(false);
                        plane.SetReverseSide(true);
                        plane.SetAlternate(PlaneTypes.AlternateType.One);
                        plane.Evaluate();
                        plane.SetVisibility(SmartObject.VisibilityOption.Visible);
                        return plane;
                    }
                    else
                    {
                        Plane plane = workPart.Planes.CreatePlane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1), SmartObject.UpdateOption.WithinModeling);
                        plane.SetMethod(PlaneTypes.MethodType.Coincident);
                        plane.SetGeometry(new NXObject[] { planes[0] });
                        plane.SetFlip(false);
                        plane.SetReverseSide(true);
                        plane.SetAlternate(PlaneTypes.AlternateType.One);
                        plane.Evaluate();
                        plane.SetVisibility(SmartObject.VisibilityOption.Visible);
                        return plane;
                    }
                };
                Point3d origin;
                Matrix3x3 orientation;
                try
                {
                    Plane P1 = funPlane.Invoke(selection0);
                    Plane P2 = funPlane.Invoke(selection01);
                    Plane P3 = funPlane.Invoke(selection02);
                    // The three planes define a transform whose origin and orientation become the
                    // new manipulator frame; both are structs copied into locals, so they outlive
                    // the undo below.
                    var xform = workPart.Xforms.CreateXform(P1, P2, P3, SmartObject.UpdateOption.WithinModeling, 1.0);
                    origin = xform.Origin;
                    orientation = xform.Orientation;
                }
                catch
                {
                    // Planes that give no frame leave the dialog as Cancel would.
                    SetButtonState(true);
                    throw;
                }
                finally
                {
                    // Runs on success and failure alike and rolls the part back to the mark,
                    // removing the temporary planes and transform.
                    theSession.UndoToMark(markId1, "End");
                }
                // Set before the manipulator is written, so the caller sees this callback as an
                // orientation change.
                IsUpdate = true;
                manip0.Origin = origin;
                manip0.Matrix = orientation;
            }
            SetButtonState(true);
            manip0.ower.Focus();
        }

        DisplayableObject GetPlane(SelectionEx selection)
        {
            Face[] planes = selection.SelectedObjects.OfType<Face>().ToArray();
            Plane plane = theSession.Parts.Work.Planes.CreatePlane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1), SmartObject.UpdateOption.WithinModeling);
            if (planes.Length > 1)
            {
                plane.SetMethod(PlaneTypes.MethodType.Center);
                plane.SetGeometry(new NXObject[] { planes[0], planes[1] });
            }
            else
            {
                plane.SetMethod(PlaneTypes.MethodType.Coincident);
                plane.SetGeometry(new NXObject[] { planes[0] });
            }
            plane.SetFlip(false);
            plane.SetReverseSide(false);
            plane.SetAlternate(PlaneTypes.AlternateType.One);
            plane.Evaluate();
            plane.SetVisibility(SmartObject.VisibilityOption.Visible);
            return plane;
        }

        /// <summary>
        /// Apply is allowed in CSYS mode once a CSYS is picked, and in face mode only when all
        /// three pickers hold a face. In Default mode it is always allowed, since button0 then
        /// means Specify CSYS.
        /// </summary>
        bool EnableApply()
        {
            if (Mode == Modes.SpecifyCsys)
            {
                return coord_system0.SelectedObjects.Length != 0;
            }
            else if (Mode == Modes.SpecifyFace)
            {
                return selection0.SelectedObjects.Length != 0 && selection01.SelectedObjects.Length != 0 && selection02.SelectedObjects.Length != 0;
            }
            return true;
        }

        /// <summary>
        /// true restores Default mode: the manipulator is enabled, the buttons get their CSYS and
        /// face icons back, and the pickers are hidden and emptied. false switches the buttons to
        /// Apply and Cancel and disables the manipulator and Apply, leaving Mode to the caller.
        /// </summary>
        void SetButtonState(bool isDefault)
        {
            if (isDefault)
            {
                Mode = Modes.Default;
                manip0.IsOriginSpecified = true;
                manip0.Enable = true;
                button0.Bitmap = "infercsys";
                button0.Tooltip = "Specify CSYS";
                button01.Bitmap = "select_face";
                button01.Tooltip = "Select Faces";
                coord_system0.Show = false;
                selection0.Show = false;
                selection01.Show = false;
                selection02.Show = false;
                selection0.AutomaticProgression = false;
                selection01.AutomaticProgression = false;
                selection02.AutomaticProgression = false;
                coord_system0.SelectedObjects = new TaggedObject[0];
                selection0.SelectedObjects = new TaggedObject[0];
                selection01.SelectedObjects = new TaggedObject[0];
                selection02.SelectedObjects = new TaggedObject[0];
                button0.Enable = true;
            }
            else
            {
                manip0.IsOriginSpecified = false;
                manip0.Enable = false;
                button0.Bitmap = "ok";
                button0.Tooltip = "Apply";
                button01.Bitmap = "cancel";
                button01.Tooltip = "Cancel";
                button0.Enable = false;
            }
        }

        /// <summary>
        /// Visibility of the whole block through the top block's Show property; TopBlock is null
        /// after Dispose, so this throws then.
        /// </summary>
        internal bool Show
        {
            get { return TopBlock.GetProperties().GetLogical("Show"); }
            set { TopBlock.GetProperties().SetLogical("Show", value); }
        }

        /// <summary>
        /// These accessors pass straight through to the manipulator, so they work only after
        /// initialize_cb has found manip0.
        /// </summary>
        internal Point3d Origin
        {
            get { return manip0.Origin; }
            set { manip0.Origin = value; }
        }

        internal Matrix3x3 Matrix
        {
            get { return manip0.Matrix; }
            set { manip0.Matrix = value; }
        }

        internal Vector3d XAxis
        {
            get { return manip0.XAxis; }
            set { manip0.XAxis = value; }
        }

        internal Vector3d YAxis
        {
            get { return manip0.YAxis; }
            set { manip0.YAxis = value; }
        }

        internal void SetAxis(Vector3d xVec, Vector3d yVec)
        {
            manip0.XAxis = xVec;
            manip0.YAxis = yVec;
        }

        internal bool IsUpdate { get; private set; }

        /// <summary>
        /// True while the user is in CSYS or face mode and the frame has been neither applied nor
        /// cancelled.
        /// </summary>
        internal bool IsSpecifying
        {
            get { return Mode != Modes.Default; }
        }
    }
}
