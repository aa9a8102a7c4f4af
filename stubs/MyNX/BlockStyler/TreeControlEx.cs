// Replacement of the MyNX helper library: TreeControlEx, the Tree List block with columns numbered as they are
// inserted and top-level nodes. The dialog prints its rows; the user edits a cell as tree_control0=ROW,COLUMN,TEXT
// (the row by its first column's text, the column by its title or number): the block asks the form for the cell's
// control, and the form's edit callback decides whether the cell takes the text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NXOpen.BlockStyler
{
    public class TreeControlEx : Tree
    {
        private OnEditOptionSelectedCallback onEditOptionSelected;
        private AskEditControlCallback askEditControl;
        private readonly List<Node> nodes = new List<Node>();

        public void SetOnEditOptionSelectedHandler(OnEditOptionSelectedCallback callback) => onEditOptionSelected = callback;

        public void SetAskEditControlHandler(AskEditControlCallback callback) => askEditControl = callback;

        public TreeColumns Columns { get; } = new TreeColumns();

        public Node CreateNode(string displayText) => new Node(displayText);

        /// <summary>Inserts the node after <paramref name="afterNode"/>, else as the option says; the tree has only top-level nodes.</summary>
        public void InsertNode(Node node, Node parentNode, Node afterNode, NodeInsertOption insertOption) =>
            nodes.Insert(afterNode == null ? 0 : nodes.IndexOf(afterNode) + 1, node);

        public void ClearNodes() => nodes.Clear();

        protected internal override string ValueText
        {
            get => string.Concat(new[] { Columns.Titles }.Concat(nodes.Select(n => Columns.Titles.Select((t, i) => n.GetColumnDisplayText(i)).ToList()))
                .Select(row => "\n    " + string.Join(" | ", row)));
            set
            {
                var cell = value.Split(new[] { ',' }, 3);
                var node = nodes.FirstOrDefault(n => n.GetColumnDisplayText(0) == cell[0]) ?? throw new ArgumentException($"No row '{cell[0]}' in {Name}");
                int column = cell.Length < 3 ? -1 : Columns.Titles.IndexOf(cell[1]);
                if (column < 0 && !(cell.Length == 3 && int.TryParse(cell[1], out column) && column >= 0 && column < Columns.Titles.Count))
                    throw new ArgumentException($"{Name} takes ROW,COLUMN,TEXT");
                var type = askEditControl?.Invoke(this, node, column) ?? ControlType.None;
                if (type == ControlType.None) throw new ArgumentException($"Column {cell[1]} of {cell[0]} cannot be edited");
                if (onEditOptionSelected?.Invoke(this, node, column, Array.IndexOf(EditOptions, cell[2]), cell[2], type) == EditControlOption.Accept)
                    node.SetColumnDisplayText(column, cell[2]);
            }
        }

        /// <summary>The tree's columns, numbered 0, 1, 2... in the order they are inserted.</summary>
        public class TreeColumns
        {
            internal readonly List<string> Titles = new List<string>();

            public void InsertColumn(string title, int width) => Titles.Add(title);
        }
    }
}
