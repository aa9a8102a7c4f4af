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

        /// <summary>The value as the dialog prints it and as the user types it; null for a block without one.</summary>
        protected internal virtual string ValueText { get => null; set => throw new ArgumentException($"{Name} takes no value"); }

        /// <summary>The values the user may choose from, printed beside the value.</summary>
        protected internal virtual string[] Choices => null;
    }

    public class BlockDialog : IDisposable
    {
        public enum DialogResponse { Invalid, Ok, Apply, Cancel, Back, Close }

        public delegate void Initialize();
        public delegate void DialogShown();
        public delegate int Apply();
        public delegate int Ok();
        public delegate int Update(UIBlock block);
        public delegate int Cancel();

        private Initialize initialize;
        private DialogShown dialogShown;
        private Apply apply;
        private Ok ok;
        private Update update;
        private Cancel cancel;

        internal BlockDialog(string title) { Title = title; }

        public string Title { get; }

        internal readonly List<UIBlock> Blocks = new List<UIBlock>();

        public void AddInitializeHandler(Initialize handler) => initialize = handler;
        public void AddDialogShownHandler(DialogShown handler) => dialogShown = handler;
        public void AddApplyHandler(Apply handler) => apply = handler;
        public void AddOkHandler(Ok handler) => ok = handler;
        public void AddUpdateHandler(Update handler) => update = handler;
        public void AddCancelHandler(Cancel handler) => cancel = handler;

        /// <summary>
        /// Initializes, shows, then takes the user's actions from standard input: <c>id=value</c> sets a block's
        /// value and calls the update handler, <c>id</c> presses a button, then <c>apply</c>, <c>ok</c> or
        /// <c>cancel</c>; the end of input is cancel.
        /// </summary>
        public DialogResponse Show()
        {
            initialize?.Invoke();
            dialogShown?.Invoke();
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
                    if ((ok != null ? ok() : apply?.Invoke() ?? 0) == 0) return DialogResponse.Ok;
                }
                else if (line.Length > 0)
                {
                    int eq = line.IndexOf('=');
                    string id = eq < 0 ? line : line.Substring(0, eq);
                    var block = Blocks.FirstOrDefault(b => b.Name == id);
                    if (block == null)
                    {
                        Console.WriteLine($"No block '{id}' in {Title}");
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
                    update?.Invoke(block);
                }
            }
        }

        private void Print()
        {
            Console.WriteLine($"== {Title} ==");
            foreach (var block in Blocks.Where(b => b.Show))
            {
                var value = block.ValueText;
                var choices = block.Choices;
                Console.WriteLine($"  [{block.Name}] {block.Label}" + (value == null ? "" : $" = {value}")
                                  + (choices == null ? "" : $"  ({string.Join(" | ", choices)})"));
            }
        }

        public void Dispose() { }
    }
}
