// Stand-in for the NX host (NXOpen UI and NXOpen.BlockStyler): no .dlx is read; a dialog prints its blocks
// and reads the user's actions from standard input, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NXOpen
{
    public class UI
    {
        private static readonly UI theUI = new UI();

        public static UI GetUI() => theUI;

        public NXMessageBox NXMessageBox { get; } = new NXMessageBox();

        public MenuBar.MenuBarManager MenuBarManager { get; } = new MenuBar.MenuBarManager();

        public BlockStyler.BlockDialog CreateDialog(string dialogName) => new BlockStyler.BlockDialog(Path.GetFileNameWithoutExtension(dialogName));
    }
}

namespace NXOpen.BlockStyler
{
    public class UIBlock
    {
        /// <summary>The block's id, as the .dlx would name it.</summary>
        public string Name { get; internal set; }
        public string Label { get; set; }
        public bool Show { get; set; } = true;
        public bool Enable { get; set; } = true;

        /// <summary>The dialog the block is in.</summary>
        internal BlockDialog Dialog;

        /// <summary>The value as the dialog prints it and as the user types it; null for a block without one.</summary>
        protected internal virtual string ValueText { get => null; set => throw new ArgumentException($"{Name} takes no value"); }

        /// <summary>The values the user may choose from, printed beside the value.</summary>
        protected internal virtual string[] Choices => null;

        /// <summary>Gives the block the focus: the dialog's focus handler hears of it.</summary>
        public void Focus() => Dialog?.focusNotify?.Invoke(this, true);

        public PropertyList GetProperties() => new PropertyList(this);
    }

    /// <summary>A block's properties by name (the block's own public properties).</summary>
    public class PropertyList : IDisposable
    {
        private readonly UIBlock block;

        internal PropertyList(UIBlock block) { this.block = block; }

        public bool GetLogical(string propertyName) => (bool)block.GetType().GetProperty(propertyName).GetValue(block);
        public void SetLogical(string propertyName, bool value) => block.GetType().GetProperty(propertyName).SetValue(block, value);

        public void Dispose() { }
    }

    /// <summary>The dialog's top block, which holds the others.</summary>
    public class CompositeBlock : UIBlock
    {
        /// <summary>
        /// The dialog's block of that id. No .dlx is read: a block the dialog does not hold yet is made, of the kind
        /// the id names (as Block Styler numbers ids per kind), by the maker MyNX hands the stand-in; else null.
        /// </summary>
        public UIBlock FindBlock(string blockId)
        {
            var block = Dialog.Blocks.FirstOrDefault(b => b.Name == blockId);
            if (block == null && BlockDialog.NewBlock?.Invoke(blockId.TrimEnd("0123456789".ToCharArray())) is UIBlock made)
                block = Dialog.Add(made, blockId);
            return block;
        }
    }

    public class BlockDialog : IDisposable
    {
        public enum DialogResponse { Ok, Cancel }

        public delegate void Initialize();
        public delegate void DialogShown();
        public delegate int Apply();
        public delegate int Update(UIBlock block);
        public delegate int Cancel();
        /// <summary>1 accepts the object for the block, 0 rejects it.</summary>
        public delegate int Filter(UIBlock block, TaggedObject selectedObject);
        public delegate void FocusNotify(UIBlock block, bool focus);
        public delegate void KeyboardFocusNotify(UIBlock block, bool focus);
        public delegate bool EnableOKButton();

        /// <summary>Makes a block of a kind ("selection", "button", ...); set by MyNX, whose *Ex types the blocks are.</summary>
        internal static Func<string, UIBlock> NewBlock;

        private Initialize initialize;
        private DialogShown dialogShown;
        private Apply apply;
        private Update update;
        private Cancel cancel;
        private Filter filter;
        internal FocusNotify focusNotify;
        private EnableOKButton enableOKButton;

        internal BlockDialog(string title)
        {
            Title = title;
            TopBlock = new CompositeBlock { Name = title, Dialog = this };
        }

        public string Title { get; }

        public CompositeBlock TopBlock { get; }

        internal readonly List<UIBlock> Blocks = new List<UIBlock>();

        /// <summary>The user-defined blocks registered into this dialog, each a dialog of its own.</summary>
        private readonly List<BlockDialog> userDefinedBlocks = new List<BlockDialog>();

        internal UIBlock Add(UIBlock block, string name)
        {
            block.Name = name;
            block.Label = block.Label ?? name;
            block.Dialog = this;
            Blocks.Add(block);
            return block;
        }

        public void AddInitializeHandler(Initialize handler) => initialize = handler;
        public void AddDialogShownHandler(DialogShown handler) => dialogShown = handler;
        public void AddApplyHandler(Apply handler) => apply = handler;
        public void AddUpdateHandler(Update handler) => update = handler;
        public void AddCancelHandler(Cancel handler) => cancel = handler;
        public void AddFilterHandler(Filter handler) => filter = handler;
        public void AddFocusNotifyHandler(FocusNotify handler) => focusNotify = handler;
        /// <summary>The stand-in has no keyboard, so no keyboard focus to report.</summary>
        public void AddKeyboardFocusNotifyHandler(KeyboardFocusNotify handler) { }
        public void AddEnableOKButtonHandler(EnableOKButton handler) => enableOKButton = handler;

        /// <summary>Places the dialog <paramref name="block"/> in this one as its block <paramref name="blockId"/>.</summary>
        public void RegisterUserDefinedUIBlock(BlockDialog block, string blockId)
        {
            block.TopBlock.Name = blockId;
            userDefinedBlocks.Add(block);
        }

        /// <summary>Whether the dialog's filter lets the object be picked for the block.</summary>
        internal bool Accepts(UIBlock block, TaggedObject selectedObject) => filter == null || filter(block, selectedObject) != 0;

        private void Initialized()
        {
            userDefinedBlocks.ForEach(b => b.Initialized());
            initialize?.Invoke();
        }

        private void Shown()
        {
            userDefinedBlocks.ForEach(b => b.Shown());
            dialogShown?.Invoke();
        }

        private bool OkEnabled() => (enableOKButton?.Invoke() ?? true) && userDefinedBlocks.All(b => b.OkEnabled());

        /// <summary>
        /// The dialog holding the block of that id: this one or a user-defined block in it. An id may name the
        /// user-defined block first ("mY_BlankSize0.selection0"), as the dialog prints the blocks of one.
        /// </summary>
        private BlockDialog Holding(string id)
        {
            int dot = id.IndexOf('.');
            if (dot > 0) return userDefinedBlocks.FirstOrDefault(b => b.TopBlock.Name == id.Substring(0, dot))?.Holding(id.Substring(dot + 1));
            return Blocks.Any(b => b.Name == id) ? this : userDefinedBlocks.Select(b => b.Holding(id)).FirstOrDefault(d => d != null);
        }

        private bool Holds(BlockDialog dialog) => dialog == this || userDefinedBlocks.Any(b => b.Holds(dialog));

        /// <summary>A block's update: its own dialog's handler, then each enclosing dialog's with the user-defined block.</summary>
        private void Updated(BlockDialog holder, UIBlock block)
        {
            if (holder != this)
            {
                var inner = userDefinedBlocks.First(b => b.Holds(holder));
                inner.Updated(holder, block);
                block = inner.TopBlock;
            }
            update?.Invoke(block);
        }

        /// <summary>
        /// Initializes, shows, then takes the user's actions from standard input: <c>id=value</c> sets a block's
        /// value and calls the update handler, <c>id</c> presses a button, then <c>apply</c>, <c>ok</c> or
        /// <c>cancel</c>; the end of input is cancel. A hidden or disabled block takes no action, and OK none
        /// while a block's handler holds it disabled.
        /// </summary>
        public DialogResponse Show()
        {
            Initialized();
            Shown();
            while (true)
            {
                Print();
                var line = Console.In.ReadLine()?.Trim();
                if (line == null || line == "cancel")
                {
                    cancel?.Invoke();
                    return DialogResponse.Cancel;
                }
                if (line == "apply") apply?.Invoke();
                else if (line == "ok")
                {
                    if (!OkEnabled()) Console.WriteLine("OK is not available");
                    else if ((apply?.Invoke() ?? 0) == 0) return DialogResponse.Ok;
                }
                else if (line.Length > 0)
                {
                    int eq = line.IndexOf('=');
                    string id = eq < 0 ? line : line.Substring(0, eq);
                    var holder = Holding(id);
                    var block = holder?.Blocks.First(b => b.Name == id.Substring(id.LastIndexOf('.') + 1));
                    if (block == null || !block.Show || !block.Enable)
                    {
                        Console.WriteLine(block == null ? $"No block '{id}' in {Title}" : $"{id} is not available");
                        continue;
                    }
                    try
                    {
                        if (eq >= 0) block.ValueText = line.Substring(eq + 1);
                    }
                    catch (ArgumentException ex)
                    {
                        Console.WriteLine(ex.Message);
                        continue;
                    }
                    Updated(holder, block);
                }
            }
        }

        private void Print()
        {
            Console.WriteLine($"== {Title} ==");
            PrintBlocks("");
        }

        /// <summary>The blocks, a user-defined block's named after it (e.g. [mY_BlankSize0.selection0]).</summary>
        private void PrintBlocks(string path)
        {
            foreach (var block in Blocks.Where(b => b.Show))
            {
                var value = block.ValueText;
                var choices = block.Choices;
                Console.WriteLine($"  [{path}{block.Name}] {block.Label}" + (value == null ? "" : $" = {value}")
                                  + (choices == null ? "" : $"  ({string.Join(" | ", choices)})"));
            }
            foreach (var block in userDefinedBlocks.Where(b => b.TopBlock.Show)) block.PrintBlocks(path + block.TopBlock.Name + ".");
        }

        public void Dispose() { }
    }

    public class SelectObject : UIBlock
    {
        public enum SelectModeType { Single, Multiple }
    }
}
