// Replacement of the MyNX helper library: the base of the Block Styler forms. No .dlx is read: a block of the
// declared type is made for each [BlockAttribute] field (a field of another type, such as a user-defined block the
// form registers itself, is left to the form), a double and a dimension for each [ComboBlockAttribute] field, and
// handed to the stand-in dialog.
using System;
using System.Linq;
using System.Reflection;
using NXOpen.UF;

namespace NXOpen.BlockStyler
{
    [AttributeUsage(AttributeTargets.Field)]
    public class BlockAttribute : Attribute
    {
        public BlockAttribute(string blockName) { BlockName = blockName; }

        public string BlockName { get; }
    }

    public abstract class BaseUserBlockForm : IDisposable
    {
        /// <summary>How many objects a selection block takes (SelectionEx.SelectMode).</summary>
        protected enum selectMode0 { One, More }

        private const BindingFlags AllFields = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly BlockDialog dialog;

        protected BaseUserBlockForm(string dlxFileName)
        {
            dialog = UI.GetUI().CreateDialog(dlxFileName);
            for (var type = GetType(); type != typeof(BaseUserBlockForm); type = type.BaseType)
            {
                foreach (var field in type.GetFields(AllFields | BindingFlags.DeclaredOnly))
                {
                    var name = field.GetCustomAttribute<BlockAttribute>()?.BlockName;
                    var names = field.GetCustomAttribute<ComboBlockAttribute>()?.BlockNames;
                    if (name != null && !field.IsStatic && typeof(UIBlock).IsAssignableFrom(field.FieldType))
                        field.SetValue(this, dialog.Add((UIBlock)Activator.CreateInstance(field.FieldType, true), name));
                    else if (names != null)
                        field.SetValue(this, new DoubleDimensionBlock((DoubleEx)dialog.Add(new DoubleEx(), names[0]), (LinearDimensionEx)dialog.Add(new LinearDimensionEx(), names[1])));
                    // The static session fields the forms declare but never assign.
                    else if (field.IsStatic && field.GetValue(null) == null)
                    {
                        if (field.FieldType == typeof(Session)) field.SetValue(null, Session.GetSession());
                        else if (field.FieldType == typeof(UFSession)) field.SetValue(null, UFSession.GetUFSession());
                        else if (field.FieldType == typeof(UI)) field.SetValue(null, UI.GetUI());
                    }
                }
            }
            AddHandlers();
        }

        /// <summary>A dialog described in code: each of its blocks is created and numbered per kind.</summary>
        protected BaseUserBlockForm(MyNX.CreateDlx.UICompDialog compDialog)
        {
            dialog = UI.GetUI().CreateDialog(compDialog.Title);
            foreach (var item in compDialog.GetAllBlocks())
            {
                var block = item.CreateBlock();
                block.Label = item.Label;
                item.Block = dialog.Add(block, item.Kind + dialog.Blocks.Count(b => b.GetType() == block.GetType()));
            }
            AddHandlers();
        }

        private void AddHandlers()
        {
            dialog.AddInitializeHandler(OnInitialize);
            dialog.AddDialogShownHandler(OnShown);
            dialog.AddApplyHandler(OnApply);
            dialog.AddUpdateHandler(block => { OnUpdate(block); return 0; });
            dialog.AddCancelHandler(OnCancel);
            dialog.AddFilterHandler((block, selected) => OnFilter(block, selected) ? 1 : 0);
        }

        protected BlockDialog Dialog => dialog;

        /// <summary>The dialog's top block: the block that a user-defined block's updates reach its host as.</summary>
        public CompositeBlock TopBlock => dialog.TopBlock;

        protected virtual void OnInitialize() { }
        protected virtual void OnShown() { }
        protected virtual int OnApply() => 0;
        protected virtual void OnUpdate(UIBlock block) { }
        protected virtual int OnCancel() => 0;
        protected virtual bool OnFilter(UIBlock block, TaggedObject selectedObject) => true;
        protected virtual void OnDispose() { }

        public BlockDialog.DialogResponse Show()
        {
            try
            {
                return dialog.Show();
            }
            finally
            {
                Dispose();
            }
        }

        /// <summary>Shows the dialog to edit an object; the caller disposes of the form.</summary>
        public Selection.Response ShowAsEdit() => dialog.Show() == BlockDialog.DialogResponse.Ok ? Selection.Response.Ok : Selection.Response.Cancel;

        public void Dispose()
        {
            OnDispose();
            dialog.Dispose();
        }
    }
}
