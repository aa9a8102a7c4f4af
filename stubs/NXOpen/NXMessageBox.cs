// Stand-in for the NX host (NXOpen.NXMessageBox): NX's message box prints to standard output.
using System;

namespace NXOpen
{
    public class NXMessageBox
    {
        public enum DialogType { Error }

        internal NXMessageBox() { }

        public void Show(string title, DialogType type, string message) => Console.WriteLine($"[{title}] {type}: {message}");
    }
}
