// Replacement of the MyNX helper library: the list box, label, separator, scrolled window, the enumeration of items
// (IEnumItem), the object selection block, and the user-defined block base (a form of its own that a dialog
// registers as one of its blocks).
using System;
using System.Linq;

namespace NXOpen.BlockStyler
{
    public class ScrolledWindowEx : UIBlock
    {
    }

    public class SeparatorEx : UIBlock
    {
    }

    /// <summary>A label: the dialog prints its Label.</summary>
    public class LabelEx : UIBlock
    {
    }

    public class SelectObjectEx : SelectionEx
    {
    }

    /// <summary>An item of an enumeration: its text, image and tooltip.</summary>
    public interface IEnumItem
    {
        string ItemText { get; }
        string ItemImage { get; }
        string BalloonTooltipText { get; }
        string BalloonTooltipImage { get; }
    }

    /// <summary>An enumeration whose members are items, shown by their ItemText.</summary>
    public class EnumerationEx<T> : EnumerationEx where T : IEnumItem
    {
        private T[] items = new T[0];

        public void SetEnumMembers(T[] enumMembers)
        {
            items = enumMembers;
            SetEnumMembers(enumMembers.Select(m => m.ItemText).ToArray());
        }

        public int SelectedIndex => Value;

        public T SelectedItem
        {
            get => Value >= 0 && Value < items.Length ? items[Value] : default(T);
            set => Value = Array.IndexOf(items, value);
        }
    }

    /// <summary>
    /// A list box: its items print by ToString; the user picks items by their text or index, comma-separated.
    /// New items clear the selection.
    /// </summary>
    public class ListBoxEx<T> : UIBlock
    {
        private T[] listItems = new T[0];
        private T[] selectedItems = new T[0];

        public T[] ListItems
        {
            get => listItems;
            set
            {
                listItems = value ?? new T[0];
                selectedItems = new T[0];
            }
        }

        /// <summary>NX selects by place in the list: an item that is not listed is not selected.</summary>
        public T[] SelectedItems
        {
            get => selectedItems;
            set => selectedItems = value.Where(v => listItems.Contains(v)).ToArray();
        }

        public T SelectedItem
        {
            get => selectedItems.FirstOrDefault();
            set => SelectedItems = value == null ? new T[0] : new[] { value };
        }

        protected internal override string ValueText
        {
            get => string.Join(",", selectedItems.Select(i => i?.ToString()));
            set => SelectedItems = value.Split(',').Select(w => w.Trim()).Select(w =>
                    listItems.FirstOrDefault(i => i?.ToString() == w) is T item ? item
                    : int.TryParse(w, out int index) && index >= 0 && index < listItems.Length ? listItems[index]
                    : throw new ArgumentException($"'{w}' is not in {Name}")).ToArray();
        }

        protected internal override string[] Choices => listItems.Select(i => i?.ToString()).ToArray();
    }

    /// <summary>A block made of a dialog of its own, which a form registers into its dialog (RegisterUserDefinedUIBlock).</summary>
    public abstract class BaseUserDefinedBlock : BaseUserBlockForm
    {
        protected BaseUserDefinedBlock(string dlxFileName) : base(dlxFileName)
        {
            Dialog.AddEnableOKButtonHandler(OnEnableOKButton);
        }

        protected virtual bool OnEnableOKButton() => true;
    }
}
