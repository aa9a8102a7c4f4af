/*
 * Lets the user pick one piece part from the mold part library inside a parent Block Styler
 * dialog. OnShown loads the library and fills three list boxes: part collections, every steel
 * part, and the distinct search terms of those parts. Typing in the text box, choosing a
 * collection or choosing a search term each refills the part list. When the selected part differs
 * from LastedPiece, that field is updated and three labels show the part's ID, part code and
 * global name. OnUpdate and RecognizeBody clear IsUpdate first and set it only when the shown part
 * changed, so a parent that reads it right after either call learns whether the choice moved.
 * _moldPartLibrary is set only in OnShown, so searching, recognition and PartCodes rely on the
 * dialog having been shown first.
 */
using System;
using System.Linq;
using NXOpen;
using NXOpen.BlockStyler;
using OBRELIN.FileFormat;
using UFum = NXOpen.UF.UFSession;

namespace OBRELIN.BOM.BOM
{
    internal class MY_PartCategory2 : BaseUserDefinedBlock
    {
        private static UFum theUfSession;
        private static Session theSession;
        private static NXOpen.UI theUI;

        [BlockAttribute("string0")]
        private StringEx string0;
        [BlockAttribute("list_box0")]
        private NXOpen.BlockStyler.ListBoxEx<PiecePartCollection> list_box0;
        [BlockAttribute("list_box02")]
        private NXOpen.BlockStyler.ListBoxEx<string> list_box02;
        [BlockAttribute("list_box01")]
        private NXOpen.BlockStyler.ListBoxEx<PiecePart> list_box01;
        [BlockAttribute("separator0")]
        private NXOpen.BlockStyler.SeparatorEx separator0;
        [BlockAttribute("label0")]
        private NXOpen.BlockStyler.LabelEx label0;
        [BlockAttribute("label01")]
        private NXOpen.BlockStyler.LabelEx label01;
        [BlockAttribute("label02")]
        private NXOpen.BlockStyler.LabelEx label02;
        [BlockAttribute("label03")]
        private NXOpen.BlockStyler.LabelEx label03;
        [BlockAttribute("label04")]
        private NXOpen.BlockStyler.LabelEx label04;
        [BlockAttribute("label05")]
        private NXOpen.BlockStyler.LabelEx label05;


        /// <summary>
        /// Hands the dialog layout file name to the base block, which owns the Dialog that
        /// RegisterUserDefinedUIBlock later registers with the parent.
        /// </summary>
        internal MY_PartCategory2()
        : base("MY_PartCategory.dlx")
        {
        }

        #region

        protected override void OnInitialize()
        {
        }

        //------------------------------------------------------------------------------
        // Dialog Shown Function
        //------------------------------------------------------------------------------
        MoldPartLibrary _moldPartLibrary;

        protected override void OnShown()
        {
            // Every later handler reads this field, so the library is fetched once here, when the
            // dialog appears.
            _moldPartLibrary = MoldPartLibrary.GetCurrentLibrary(false);

            list_box0.ListItems = _moldPartLibrary.GetCollections();

            var lsPiecePart = _moldPartLibrary.SteelParts.ToArray();
            list_box01.ListItems = lsPiecePart;
            // The term list is the union of all parts' search lists with repeats removed, so two
            // parts that both list the same term give a single entry.
            list_box02.ListItems = lsPiecePart.SelectMany(obj => obj.GetSearchLists).Distinct().ToArray();
            // Seeds the comparison value with whatever the list box selected after filling, so the
            // first user change is measured against it.
            LastedPiece = list_box01.SelectedItem;
            UpdateDisplay();
        }

        /// <summary>
        /// Re-runs the string search for the current text and then tries to put back the parts that
        /// were selected before. An empty text does nothing. If restoring the old selection throws,
        /// the error is swallowed and the refreshed list stays as it is.
        /// </summary>
        internal void UpdateSearch()
        {
            if (!string.IsNullOrEmpty(string0.Value))
            {
                var searchItems = list_box01.SelectedItems;
                OnUpdate(string0);
                try
                {
                    list_box01.SelectedItems = searchItems;
                }
                catch (Exception ex)
                {
                    ex.Data.Clear();
                }
            }
        }

        //------------------------------------------------------------------------------
        //Callback Name: update_cb
        //------------------------------------------------------------------------------
        protected override void OnUpdate(UIBlock block)
        {
            // Cleared on every callback so that it reports only a change made by this call.
            IsUpdate = false;
            if (block == string0)
            {
                var steelcol = _moldPartLibrary.Search(string0.Value);
                list_box01.ListItems = steelcol.ToArray();
                var now = list_box01.SelectedItem;
                // Only a different selected part counts as a change; the same part coming back
                // after the refill leaves IsUpdate false and the labels untouched.
                if (LastedPiece != now)
                {
                    LastedPiece = now;
                    IsUpdate = true;
                    UpdateDisplay();
                }
            }
            else if (block == list_box01)
            {
                try
                {
                    var now = list_box01.SelectedItem;
                    // Choosing the part that is already shown selects its category instead, which
                    // replaces the part list with that collection, and then selects the part again
                    // within it. If both values are null, reading Category throws and the catch
                    // ends the handler quietly.
                    if (LastedPiece == now)
                    {
                        SelectedCategory = now.Category;
                        list_box01.SelectedItem = now;
                    }
                    else
                    {
                        LastedPiece = now;
                        IsUpdate = true;
                        UpdateDisplay();
                    }
                }
                catch (Exception ex)
                {
                    ex.Data.Clear();
                }
            }
            else if (block == list_box0)
            {
                // With no collection selected an empty collection is used, so the part list and
                // the term list are both emptied.
                PiecePartCollection list = list_box0.SelectedItem ?? new PiecePartCollection();

                list_box01.ListItems = list.ToArray();
                var lsPiecePart = list.ToArray();
                list_box02.ListItems = lsPiecePart.SelectMany(obj => obj.GetSearchLists).Distinct().ToArray();
                // Switching collection drops any chosen term and search text, so neither refers to
                // the previous collection.
                list_box02.SelectedItems = new string[0];
                string0.Value = "";

                var now = list_box01.SelectedItem;
                if (LastedPiece != now)
                {
                    LastedPiece = now;
                    IsUpdate = true;
                    UpdateDisplay();
                }
            }
            else if (block == list_box02)
            {
                // A chosen term is copied into the text box and run through the string branch
                // directly; the term list is then left with nothing selected after each pick.
                string0.Value = list_box02.SelectedItem;
                OnUpdate(string0);
                list_box02.SelectedItems = new string[0];
            }
        }

        /*----------------------------------------------------------------------------*/
        protected override bool OnEnableOKButton()
        {
            // OK is enabled only while a part is selected in the part list.
            return list_box01.SelectedItem != null;
        }

        /// <summary>
        /// True only when the last OnUpdate or RecognizeBody changed the shown part; setting
        /// SelectedPiecePart from code never sets it.
        /// </summary>
        internal bool IsUpdate
        {
            get; private set;
        }

        internal string[] PartCodes
        {
            get
            {
                return _moldPartLibrary.GetPartCodes();
            }
        }

        /// <summary>
        /// The setter records the part in LastedPiece first, so the list_box01 callback that may
        /// follow sees no change. Selecting its category replaces the part list, and only then is
        /// the part selected in it. The value must not be null, because its Category is read.
        /// </summary>
        internal PiecePart SelectedPiecePart
        {
            get
            {
                return list_box01.SelectedItem;
            }
            set
            {
                LastedPiece = value;
                SelectedCategory = value.Category;
                list_box01.SelectedItem = value;
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Selects the first listed part when nothing is selected and the list is not empty; it
        /// leaves LastedPiece and the labels as they are.
        /// </summary>
        internal void CheckSelection()
        {
            if (list_box01.SelectedItem == null && list_box01.ListItems.Any())
            {
                list_box01.SelectedItem = list_box01.ListItems.First();
            }
        }

        /// <summary>
        /// The getter needs a collection to be selected, since it calls ToString on it. The setter
        /// matches collections by their ToString text and takes the first match only; a value with
        /// no match changes nothing.
        /// </summary>
        internal string SelectedCategory
        {
            get
            {
                return list_box0.SelectedItem.ToString();
            }
            set
            {
                foreach (var piece in list_box0.ListItems)
                {
                    if (piece.ToString() == value)
                    {
                        list_box0.SelectedItem = piece;
                        list_box01.ListItems = piece.ToArray();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the fields of LastedPiece, not of the list's current selection, and blanks all
        /// three labels when it is null.
        /// </summary>
        void UpdateDisplay()
        {
            PiecePart now = LastedPiece;
            if (now != null)
            {
                label03.Label = now.ID;
                label04.Label = now.PartCode;
                label05.Label = now.GlobalName;
            }
            else
            {
                label03.Label = "";
                label04.Label = "";
                label05.Label = "";
            }
        }

        PiecePart LastedPiece;


        /// <summary>
        /// Asks the library for parts matching the body or component. With at least one match the
        /// part list is replaced and true is returned, with IsUpdate set only if the selected part
        /// changed. With no match the list is left untouched and false is returned.
        /// </summary>
        internal bool RecognizeBody(DisplayableObject bodyOrComponent)
        {
            IsUpdate = false;
            var steelcol = _moldPartLibrary.RecognizeBody(bodyOrComponent);
            if (steelcol.Count > 0)
            {
                list_box01.ListItems = steelcol.ToArray();
                var now = list_box01.SelectedItem;
                if (LastedPiece != now)
                {
                    LastedPiece = now;
                    IsUpdate = true;
                    UpdateDisplay();
                }
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Creates the block and registers its Dialog in the parent under blockID; the caller keeps
        /// the returned instance to read the selection later.
        /// </summary>
        internal static MY_PartCategory2 RegisterUserDefinedUIBlock(BlockDialog parentDialog, string blockID)
        {
            MY_PartCategory2 parPartCategory2 = new MY_PartCategory2();
            parentDialog.RegisterUserDefinedUIBlock(parPartCategory2.Dialog, blockID);
            return parPartCategory2;
        }


        #endregion
    }
}
