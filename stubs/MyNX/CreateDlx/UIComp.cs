// Replacement of the MyNX helper library (MyNX.CreateDlx): a dialog described in code, whose blocks
// BaseUserBlockForm creates instead of reading a .dlx.
using System.Collections.Generic;
using System.Linq;
using NXOpen.BlockStyler;

namespace MyNX.CreateDlx
{
    public abstract class UICompBlock
    {
        protected UICompBlock(string label) { Label = label; }

        public string Label { get; }

        /// <summary>The live block, once the dialog is created.</summary>
        public UIBlock Block { get; internal set; }

        /// <summary>The block id's stem, numbered per kind as the dialog is created (string0, string1, ...).</summary>
        internal abstract string Kind { get; }

        internal abstract UIBlock CreateBlock();

        internal virtual IEnumerable<UICompBlock> GetAllBlocks() => new[] { this };
    }

    public class UICompGroup : UICompBlock
    {
        public UICompGroup(string label) : base(label) { }

        public List<UICompBlock> Items { get; } = new List<UICompBlock>();

        internal override string Kind => "group";
        internal override UIBlock CreateBlock() => new GroupEx();
        internal override IEnumerable<UICompBlock> GetAllBlocks() => new[] { this }.Concat(Items.SelectMany(item => item.GetAllBlocks()));
    }

    public class UICompSelection : UICompBlock
    {
        public UICompSelection(string label) : base(label) { }

        internal override string Kind => "selection";
        internal override UIBlock CreateBlock() => new SelectionEx();
    }

    public class UICompString : UICompBlock
    {
        public UICompString(string label) : base(label) { }

        internal override string Kind => "string";
        internal override UIBlock CreateBlock() => new StringEx();
    }

    public class UICompDialog
    {
        public UICompDialog(string title) { Title = title; }

        public string Title { get; }

        public List<UICompBlock> Items { get; } = new List<UICompBlock>();

        /// <summary>Every block of the dialog, groups first and then their members, in dialog order.</summary>
        public IEnumerable<UICompBlock> GetAllBlocks() => Items.SelectMany(item => item.GetAllBlocks());
    }
}
