// Replacement of the MyNX helper library: writing to NX's listing window.
using System;

namespace NXOpen
{
    public static class ListingWindowEx
    {
        /// <summary>The exception (its message and where it was thrown) on lines of its own, opening the window if closed.</summary>
        public static void WriteToListingWindow(this Exception exception)
        {
            var ui = SessionEx.GetUFSession().Ui;
            ui.IsListingWindowOpen(out bool open);
            if (!open) ui.OpenListingWindow();
            ui.WriteListingWindow(exception + "\n");
        }
    }
}
