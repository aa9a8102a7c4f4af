// Stand-in for the NX host (UGS.UISelection): the scope a selection starts with by default.
namespace UGS.UISelection
{
    public enum SelectionScope { UseAssemPreference, WorkPart, EntireAssembly, WorkPartAndComponents }

    public static class CurrentSelectionContext
    {
        public static SelectionScope DefaultScope { get; private set; } = SelectionScope.UseAssemPreference;

        public static void SetDefaultScope(SelectionScope scope) => DefaultScope = scope;
    }
}
