/*
 * Lets the user set an orientation, an origin and a 3x3 matrix held by the manip0 block, by
 * dragging the manipulator, by picking a coordinate system, or by picking faces in three
 * selectors. It works as a small state machine over Modes. In Default the two buttons enter CSYS
 * or face picking; in either picking mode the same two buttons become Apply and Cancel, and
 * SetButtonState swaps their icons, tooltips and the visible selectors. Applying writes the result
 * into manip0 through Origin and Matrix and sets IsUpdate, which a parent dialog reads after each
 * update. The constructor registers all callbacks, and initialize_cb looks up the blocks that
 * every later handler and helper uses.
 */
using System;
using System.Linq;
using NXOpen;
using NXOpen.BlockStyler;
using NXOpen.UF;
using NXUO = UGS.UISelection;


namespace OBRELIN.BOM.BOM
{
    internal class MY_SpecifyOrientation
    {
        private static Session theSession;
        private static UI theUI;

        /// <summary>
        /// Name of the layout file the dialog is built from.
        /// </summary>
        private string theDlxFileName;
        /// <summary>
        /// Handle of the dialog built from the layout; after Dispose it is null and TopBlock
        /// returns null.
        /// </summary>
        private BlockDialog theUserDefinedUIBlock;

        private SpecifyOrientationEx manip0;
        private ButtonEx button0;
        private ButtonEx button01;
        private SpecifyCsysEx coord_system0;
        private SelectionEx selection0;
        private SelectionEx selection01;
        private SelectionEx selection02;

        internal MY_SpecifyOrientation()
        {
            try
            {
                theSession = NXOpen.SessionEx.GetSession();
                theUI = NXOpen.UIEx.GetUI();

                theDlxFileName = "MY_SpecifyOrientation.dlx";

                // The dialog is created before any handler is added, because each Add call is made
                // on it.
                theUserDefinedUIBlock = theUI.CreateDialog(theDlxFileName);

                theUserDefinedUIBlock.AddUpdateHandler(new BlockDialog.Update(update_cb));
                theUserDefinedUIBlock.AddFilterHandler(new BlockDialog.Filter(filter_cb));
                theUserDefinedUIBlock.AddInitializeHandler(new BlockDialog.Initialize(initialize_cb));
                theUserDefinedUIBlock.AddFocusNotifyHandler(new BlockDialog.FocusNotify(focusNotify_cb));
                theUserDefinedUIBlock.AddKeyboardFocusNotifyHandler(new BlockDialog.KeyboardFocusNotify(keyboardFocusNotify_cb));
                theUserDefinedUIBlock.AddEnableOKButtonHandler(new BlockDialog.EnableOKButton(enableOKButton_cb));
                theUserDefinedUIBlock.AddDialogShownHandler(new BlockDialog.DialogShown(dialogShown_cb));
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Releases the dialog and clears the field, so a second call does nothing.
        /// </summary>
        internal void Dispose()
        {
            if (theUserDefinedUIBlock != null)
            {
                theUserDefinedUIBlock.Dispose();
                theUserDefinedUIBlock = null;
            }
        }
        #region Callback Handlers

        internal void initialize_cb()
        {
            try
            {
                // Blocks are found by their IDs in the layout; if one is missing or of another
                // type, the cast throws and the error goes to the message box.
                manip0 = (SpecifyOrientationEx)theUserDefinedUIBlock.TopBlock.FindBlock("manip0");
                button0 = (ButtonEx)theUserDefinedUIBlock.TopBlock.FindBlock("button0");
                button01 = (ButtonEx)theUserDefinedUIBlock.TopBlock.FindBlock("button01");
                coord_system0 = (SpecifyCsysEx)theUserDefinedUIBlock.TopBlock.FindBlock("coord_system0");
                selection0 = (SelectionEx)theUserDefinedUIBlock.TopBlock.FindBlock("selection0");
                selection01 = (SelectionEx)theUserDefinedUIBlock.TopBlock.FindBlock("selection01");
                selection02 = (SelectionEx)theUserDefinedUIBlock.TopBlock.FindBlock("selection02");
                // ClearAndEnableSpecific with one mask triple limits each face selector to the
                // face kind in that mask, and all three selectors get the same filter.
                var scope = Selection.SelectionAction.ClearAndEnableSpecific;
                var mask = new Selection.MaskTriple[] { new Selection.MaskTriple(UFConstants.UF_solid_type, UFConstants.UF_solid_face_subtype, 21) };
                selection0.SetSelectionFilter(scope, mask);
                selection01.SetSelectionFilter(scope, mask);
                selection02.SetSelectionFilter(scope, mask);
            }
            catch (System.Exception ex)
            {
                theUI.NXMessageBox.Show("Block Styler", NXMessageBox.DialogType.Error, ex.ToString());
            }
        }

        internal void dialogShown_cb()
        {
            try
            {
                // Puts the block in Default state at start, which also hides and empties all
                // selectors.
                SetButtonState(true);
            }
            catch (Exception ex)
            {
                theUI.NXMessageBox.Show("Block Styler", NXMessageBox.DialogType.Error, ex.ToString());
            }
        }

        //------------------------------------------------------------------------------
        //Callback Name: update_cb
        //------------------------------------------------------------------------------
        internal int update_cb(UIBlock block)
        {
            // Cleared on every update; it becomes true here only when the manipulator itself is
            // moved, and otherwise only through ApplyCsys or ApplyFace.
            IsUpdate = false;

            try
            {

                #region
                if (block == manip0)
                {
                    IsUpdate = true;
                }
                else if (block == button0)
                {
                    // button0 has two roles: in Default it enters CSYS picking, and while picking
                    // it applies the current mode.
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
                    // button01 enters face picking in Default; while picking it calls the apply
                    // method with false, which only returns to Default and changes no values.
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
                    // Apply is enabled only while EnableApply finds the input the current mode
                    // needs.
                    button0.Enable = EnableApply();
                }
                else if (block == selection0)
                {
                    // Each face selector holds at most two faces. After the second face, e.g. a
                    // length of 2, focus jumps to the next selector; with one face it stays, so a
                    // second face can be added.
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
                    // The last selector has no next block, so it only refreshes Apply.
                    button0.Enable = EnableApply();
                }
                #endregion
            }
            catch (System.Exception ex)
            {
                theUI.NXMessageBox.Show("Block Styler", NXMessageBox.DialogType.Error, ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Only in face mode are picks checked. A selector that already holds more than one face,
        /// or a face already held by one of the other two selectors, gets 0; every other pick,
        /// including every pick outside face mode, gets 1. This keeps the three planes built from
        /// different faces.
        /// </summary>
        internal int filter_cb(UIBlock block, TaggedObject selectedObject)
        {
            if (Mode == Modes.SpecifyFace)
            {
                if (block == selection0)
                {
                    if (selection0.SelectedObjects.Length > 1)
                    {
                        return 0;
                    }
                    if (selection01.SelectedObjects.Contains(selectedObject))
                    {
                        return 0;
                    }
                    if (selection02.SelectedObjects.Contains(selectedObject))
                    {
                        return 0;
                    }
                }
                else if (block == selection01)
                {
                    if (selection01.SelectedObjects.Length > 1)
                    {
                        return 0;
                    }
                    if (selection0.SelectedObjects.Contains(selectedObject))
                    {
                        return 0;
                    }
                    if (selection02.SelectedObjects.Contains(selectedObject))
                    {
                        return 0;
                    }
                }
                else if (block == selection02)
                {
                    if (selection02.SelectedObjects.Length > 1)
                    {
                        return 0;
                    }
                    if (selection0.SelectedObjects.Contains(selectedObject))
                    {
                        return 0;
                    }
                    if (selection01.SelectedObjects.Contains(selectedObject))
                    {
                        return 0;
                    }
                }
            }
            return 1;
        }

        internal void focusNotify_cb(UIBlock block, bool focus)
        {
            try
            {
                // When the manipulator gets focus, the default selection scope is set to follow
                // the assembly preference.
                if (block == manip0)
                {
                    NXUO.CurrentSelectionContext.SetDefaultScope(NXUO.SelectionScope.UseAssemPreference);
                }
            }
            catch (System.Exception ex)
            {
                theUI.NXMessageBox.Show("Block Styler", NXMessageBox.DialogType.Error, ex.ToString());
            }
        }

        internal void keyboardFocusNotify_cb(UIBlock block, bool focus)
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                theUI.NXMessageBox.Show("Block Styler", NXMessageBox.DialogType.Error, ex.ToString());
            }
        }


        internal bool enableOKButton_cb()
        {
            // OK stays off while CSYS or face picking is open, so the user must apply or cancel it
            // first.
            return Mode == Modes.Default;
        }
        /// <summary>
        /// Creates the block and registers its dialog in the parent under blockID; the caller keeps
        /// the instance to read Origin, Matrix and IsUpdate.
        /// </summary>
        internal static MY_SpecifyOrientation RegisterUserDefinedUIBlock(BlockDialog parentDialog, string blockID)
        {
            MY_SpecifyOrientation parSpecifyOrientation = new MY_SpecifyOrientation();
            parentDialog.RegisterUserDefinedUIBlock(parSpecifyOrientation.theUserDefinedUIBlock, blockID);
            return parSpecifyOrientation;
        }

        #endregion

        #region Helper Getter Setter

        /// <summary>
        /// Returns null once Dispose has run, so Show can be used only before that.
        /// </summary>
        internal CompositeBlock TopBlock
        {
            get
            {
                if (theUserDefinedUIBlock != null)
                    return theUserDefinedUIBlock.TopBlock;
                else
                    return null;
            }
        }

        /// <summary>
        /// Changed only by EntryCsys, EntryFace, the two apply methods and SetButtonState(true).
        /// </summary>
        Modes Mode { get; set; }

        /// <summary>
        /// SetButtonState(false) leaves Mode and visibility to the caller, so the mode is set
        /// before it and only the CSYS block is shown after it. Apply starts off until a coordinate
        /// system is picked.
        /// </summary>
        void EntryCsys()
        {
            Mode = Modes.SpecifyCsys;
            SetButtonState(false);
            coord_system0.Show = true;
            selection0.Show = false;
            selection01.Show = false;
            selection02.Show = false;
        }

        /// <summary>
        /// The mode goes back to Default whether or not a value is applied. Only the first picked
        /// CoordinateSystem is used; with none, manip0 keeps its values and IsUpdate stays false.
        /// SetButtonState(true) then clears the picks, so the next entry starts empty.
        /// </summary>
        void ApplyCsys(bool isApply)
        {
            Mode = Modes.Default;
            if (isApply)
            {
                var select = coord_system0.SelectedObjects.OfType<CoordinateSystem>().FirstOrDefault();
                if (select != null)
                {
                    IsUpdate = true;
                    Origin = select.Origin;
                    Matrix = select.Orientation.Element;
                }
            }
            SetButtonState(true);
        }


        /// <summary>
        /// Same order as EntryCsys, but shows the three face selectors and hides the CSYS block.
        /// </summary>
        void EntryFace()
        {
            Mode = Modes.SpecifyFace;
            SetButtonState(false);
            coord_system0.Show = false;
            selection0.Show = true;
            selection01.Show = true;
            selection02.Show = true;
        }

        /// <summary>
        /// Builds one plane from each selector and a transform from the three planes, inside an
        /// undo mark. Origin and orientation are copied into locals before the finally block undoes
        /// back to the mark, so the temporary planes and transform are not left in the work part.
        /// </summary>
        void ApplyFace(bool isApply)
        {

            Mode = Modes.Default;
            if (isApply)
            {
                Part workPart = theSession.Parts.Work;
                var mark = theSession.SetUndoMark(Session.MarkVisibility.Visible, "Start");
                // No faces gives null. One face gives a plane made by the Distance method on that
                // face. Two or more faces give a TwoFaces plane from the first two, and any
                // further faces are not used. The start point and Z normal are only initial values
                // before the method and geometry are set.
                Func<SelectionEx, Plane> getPlane = (selection) =>
                {
                    var faces = selection.SelectedObjects.OfType<Face>().ToArray();
                    switch (faces.Length)
                    {
                        case 0:
                            {
                                return null;
                            }
                        case 1:
                            {
                                var plane = workPart.Planes.CreatePlane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1),
                                        SmartObject.UpdateOption.WithinModeling);
                                plane.SetMethod(PlaneTypes.MethodType.Distance);
                                plane.SetGeometry(new NXObject[] { faces[0] });
                                plane.SetFlip(false);
                                plane.SetReverseSide(true);
                                plane.SetAlternate(PlaneTypes.AlternateType.Location1);
                                plane.Evaluate();
                                plane.SetVisibility(SmartObject.VisibilityOption.Visible);
                                return plane;
                            }
                        default:
                            {
                                var plane = workPart.Planes.CreatePlane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1),
                                    SmartObject.UpdateOption.WithinModeling);
                                plane.SetMethod(PlaneTypes.MethodType.TwoFaces);
                                plane.SetGeometry(new NXObject[] { faces[0], faces[1] });
                                plane.SetFlip(false);
                                plane.SetReverseSide(true);
                                plane.SetAlternate(PlaneTypes.AlternateType.Location1);
                                plane.Evaluate();
                                plane.SetVisibility(SmartObject.VisibilityOption.Visible);
                                return plane;
                            }
                    }
                };
                Point3d origin;
                Matrix3x3 orientation;
                try
                {
                    // EnableApply keeps Apply off until all three selectors hold a face, so none
                    // of the planes is null when the transform is made.
                    var plane0 = getPlane(selection0);
                    var plane1 = getPlane(selection01);
                    var plane2 = getPlane(selection02);
                    var xform = workPart.Xforms.CreateXform(plane0, plane1, plane2, SmartObject.UpdateOption.WithinModeling, 1.0);
                    origin = xform.Origin;
                    orientation = xform.Orientation;
                }
                catch
                {
                    // When no frame can be made the block still goes back to idle, and the error
                    // is shown by the caller.
                    SetButtonState(true);
                    throw;
                }
                finally
                {
                    // Runs after success and after failure, so the part is rolled back to the mark
                    // either way.
                    theSession.UndoToMark(mark, "End");
                }

                // Reached only when the transform was made; manip0 then takes the new frame.
                IsUpdate = true;
                Origin = origin;
                Matrix = orientation;
            }
            SetButtonState(true);
        }

        /// <summary>
        /// Same plane construction as the local getPlane, but with the reverse side set to false.
        /// It needs at least one selected face, since faces[0] is read on both branches.
        /// </summary>
        DisplayableObject GetPlane(SelectionEx selection)
        {
            var faces = selection.SelectedObjects.OfType<Face>().ToArray();
            var plane = theSession.Parts.Work.Planes.CreatePlane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1),
                SmartObject.UpdateOption.WithinModeling);
            if (faces.Length > 1)
            {
                plane.SetMethod(PlaneTypes.MethodType.TwoFaces);
                plane.SetGeometry(new NXObject[] { faces[0], faces[1] });
            }
            else
            {
                plane.SetMethod(PlaneTypes.MethodType.Distance);
                plane.SetGeometry(new NXObject[] { faces[0] });
            }
            plane.SetFlip(false);
            plane.SetReverseSide(false);
            plane.SetAlternate(PlaneTypes.AlternateType.Location1);
            plane.Evaluate();
            plane.SetVisibility(SmartObject.VisibilityOption.Visible);
            return plane;
        }

        /// <summary>
        /// In CSYS mode, Apply needs one picked coordinate system; in face mode, each of the three
        /// selectors must hold at least one face. In Default it always returns true.
        /// </summary>
        bool EnableApply()
        {
            if (Mode == Modes.SpecifyCsys)
            {
                return coord_system0.SelectedObjects.Length != 0;
            }
            if (Mode == Modes.SpecifyFace)
            {
                return selection0.SelectedObjects.Length != 0
                    && selection01.SelectedObjects.Length != 0
                    && selection02.SelectedObjects.Length != 0;
            }
            return true;
        }

        //------------------------------------------------------------------------------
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
        /// Reads and writes the Show property of the whole user-defined block.
        /// </summary>
        internal bool Show
        {
            get
            {
                return TopBlock.GetProperties().GetLogical("Show");
            }
            set
            {
                TopBlock.GetProperties().SetLogical("Show", value);
            }
        }

        /// <summary>
        /// Passes straight through to manip0, so the parent can preset the frame before showing and
        /// read it after an update.
        /// </summary>
        internal Point3d Origin
        {
            get
            {
                return manip0.Origin;
            }
            set
            {
                manip0.Origin = value;
            }
        }

        internal Matrix3x3 Matrix
        {
            get
            {
                return manip0.Matrix;
            }
            set
            {
                manip0.Matrix = value;
            }
        }

        /// <summary>
        /// True only when the last update or apply changed the frame; it is cleared at the start of
        /// each update callback.
        /// </summary>
        internal bool IsUpdate
        {
            get;
            private set;
        }

        internal bool IsSpecifying
        {
            get
            {
                // True while CSYS or face picking is open.
                return Mode!= Modes.Default;
            }
        }

        /// <summary>
        /// The getter reports button01, which stays on during picking even when button0 is off. The
        /// setter is ignored during picking, so the parent cannot switch off Apply or Cancel in the
        /// middle of a pick.
        /// </summary>
        internal bool Enable
        {
            get
            {
                return button01.Enable;
            }
            set
            {
                if (!IsSpecifying)
                {
                    button0.Enable = value;
                    button01.Enable = value;
                }
            }
        }
 
        #endregion
        /// <summary>
        /// Default is idle; the other two values mark which picking is open and decide what the two
        /// buttons do.
        /// </summary>
        enum Modes
        {
            Default,
            SpecifyCsys,
            SpecifyFace
        }
    }
}
