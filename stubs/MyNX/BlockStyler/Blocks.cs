// Replacement of the MyNX helper library: the *Ex blocks that wrap NX's Block Styler blocks.
using System;
using System.Linq;

namespace NXOpen.BlockStyler
{
    public class GroupEx : UIBlock
    {
    }

    public class EnumerationEx : UIBlock
    {
        private string[] members = new string[0];

        public void SetEnumMembers(string[] enumMembers) => members = enumMembers;
        public string[] GetEnumMembers() => members;

        public int Value { get; set; }
        public string ValueAsString => Value >= 0 && Value < members.Length ? members[Value] : "";

        protected internal override string ValueText
        {
            get => ValueAsString;
            set
            {
                int index = Array.IndexOf(members, value);
                if (index < 0 && !(int.TryParse(value, out index) && index >= 0 && index < members.Length))
                    throw new ArgumentException($"'{value}' is no member of {Name}");
                Value = index;
            }
        }

        protected internal override string[] Choices => members;
    }
}

namespace NXOpen.BlockStyler
{
    public enum PresentationStyle { Text, File }

    public class StringEx : UIBlock
    {
        public string Value { get; set; } = "";
        public string Tooltip { get; set; }
        public PresentationStyle PresentationStyle { get; set; }

        protected internal override string ValueText { get => Value; set => Value = value; }
    }

    public enum StepStatus { Required, Optional, Satisfied }

    public enum SelectMode { One, Multiple }

    public enum MaximumScope { TopLevel, EntireAssembly }

    public class SelectionEx : UIBlock
    {
        /// <summary>The object types the user may pick.</summary>
        internal Selection.MaskTriple[] Filter { get; private set; } = new Selection.MaskTriple[0];

        public StepStatus StepStatus { get; set; }
        public SelectMode SelectMode { get; set; }
        public MaximumScope MaximumScope { get; set; }

        public void SetSelectionFilter(Selection.SelectionAction action, Selection.MaskTriple[] masks) => Filter = masks;
    }
}
