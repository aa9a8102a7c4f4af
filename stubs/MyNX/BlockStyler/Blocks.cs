// Replacement of the MyNX helper library: the *Ex blocks that wrap NX's Block Styler blocks.
using System;
using System.Linq;

namespace NXOpen.BlockStyler
{
    public class GroupEx : UIBlock
    {
        /// <summary>The user may hide the group: <c>id=false</c>.</summary>
        protected internal override string ValueText
        {
            get => null;
            set => Show = bool.TryParse(value, out var b) ? b : throw new ArgumentException($"'{value}' is neither true nor false for {Name}");
        }
    }

    public class EnumerationEx : UIBlock
    {
        private string[] members = new string[0];

        public void SetEnumMembers(string[] enumMembers) => members = enumMembers;
        public string[] GetEnumMembers() => members;

        public int Value { get; set; }
        public string ValueAsString => Value >= 0 && Value < members.Length ? members[Value] : "";

        /// <summary>Per member, 1 shown and 0 hidden; a hidden member cannot be chosen.</summary>
        public int[] EnumVisibility { get; set; }

        private bool Visible(int index) => EnumVisibility == null || index >= EnumVisibility.Length || EnumVisibility[index] != 0;

        protected internal override string ValueText
        {
            get => ValueAsString;
            set
            {
                int index = Array.IndexOf(members, value);
                if (index < 0 && !(int.TryParse(value, out index) && index >= 0 && index < members.Length) || !Visible(index))
                    throw new ArgumentException($"'{value}' is no member of {Name}");
                Value = index;
            }
        }

        protected internal override string[] Choices => members.Where((m, i) => Visible(i)).ToArray();
    }
}

namespace NXOpen.BlockStyler
{
    public enum PresentationStyle { File }

    public class StringEx : UIBlock
    {
        public string Value { get; set; } = "";
        /// <summary>The values offered beside the text, which the user may still type freely.</summary>
        public string[] ListItems { get; set; }
        public string Tooltip { get; set; }
        public PresentationStyle PresentationStyle { get; set; }

        protected internal override string ValueText { get => Value; set => Value = value; }
        protected internal override string[] Choices => ListItems;
    }

    public enum StepStatus { Optional }

    public enum SelectMode { One }

    /// <summary>A selection's mode, given as SelectMode, as NX's SelectObject.SelectModeType or as its number (0 one, 1 several).</summary>
    public struct SelectionMode
    {
        private readonly int value;

        private SelectionMode(int value) { this.value = value; }

        public static implicit operator SelectionMode(int value) => new SelectionMode(value);
        public static implicit operator SelectionMode(SelectMode mode) => new SelectionMode((int)mode);
        public static implicit operator SelectionMode(SelectObject.SelectModeType mode) => new SelectionMode((int)mode);
        public static implicit operator int(SelectionMode mode) => mode.value;
    }

    public enum MaximumScope { TopLevel }

    public class SelectionEx : UIBlock
    {
        /// <summary>The object types the user may pick.</summary>
        internal Selection.MaskTriple[] Filter { get; private set; } = new Selection.MaskTriple[0];

        public StepStatus StepStatus { get; set; }
        /// <summary>Several objects unless the form says one: the .dlx the stand-in does not read sets it.</summary>
        public SelectionMode SelectMode { get; set; } = 1;
        public MaximumScope MaximumScope { get; set; }
        public string MaximumScopeAsString { get; set; }
        public bool AutomaticProgression { get; set; }
        public TaggedObject[] SelectedObjects { get; set; } = new TaggedObject[0];

        /// <summary>The NX block this one wraps: in the stand-in, itself.</summary>
        public UIBlock ower => this;

        public void SetSelectionFilter(Selection.SelectionAction action, Selection.MaskTriple[] masks) => Filter = masks;

        /// <summary>
        /// The picked objects' names, comma-separated (none printed while nothing is picked): the display part's
        /// objects of those names that the filter types and the dialog's filter let through (the last one alone
        /// when one object is picked).
        /// </summary>
        protected internal override string ValueText
        {
            get => SelectedObjects.Length == 0 ? null : string.Join(",", SelectedObjects.OfType<NXObject>().Select(o => o.Name));
            set
            {
                var objects = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim())
                    .Select(n => Session.GetSession().Parts.Display.Objects.FirstOrDefault(o => o.Name == n) ?? throw new ArgumentException($"No object '{n}'"))
                    .Where(o => (Filter.Length == 0 || Filter.Any(m => m.Type == o.UFType && m.Subtype == o.UFSubtype)) && (Dialog?.Accepts(this, o) ?? true))
                    .ToArray<TaggedObject>();
                SelectedObjects = SelectMode == 0 ? objects.Reverse().Take(1).ToArray() : objects;
            }
        }
    }
}
