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
