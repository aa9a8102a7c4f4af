// Stand-in for the NX host (UGS.UISelection): the scope a selection starts with by default.
namespace UGS.UISelection
{
    public enum SelectionScope { UseAssemPreference }

    public static class CurrentSelectionContext
    {
        /// <summary>The stand-in's selections pick objects by name, in no scope, so there is none to set.</summary>
        public static void SetDefaultScope(SelectionScope scope) { }
    }
}
