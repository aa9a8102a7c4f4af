// Stand-in for the NX host (NXOpen.BlockStyler): the Tree List block's callback types and edit options, and its
// nodes, each a row of texts by column.
using System.Collections.Generic;

namespace NXOpen.BlockStyler
{
    public class Tree : UIBlock
    {
        public enum EditControlOption { Accept, Reject }

        /// <summary>The control the user edits a cell with: none, or a combo box that takes an option or a typed text.</summary>
        public enum ControlType { None, ComboBox }

        /// <summary>First: at the top of the parent's nodes unless a node to follow is given.</summary>
        public enum NodeInsertOption { First }

        public delegate EditControlOption OnEditOptionSelectedCallback(Tree tree, Node node, int columnID, int selectedOptionID, string selectedOptionText, ControlType type);

        public delegate ControlType AskEditControlCallback(Tree tree, Node node, int columnID);

        /// <summary>The options of the cell being edited.</summary>
        protected internal string[] EditOptions { get; private set; } = new string[0];

        public void SetEditOptions(string[] options, int defaultOptionID) => EditOptions = options;
    }

    public class Node
    {
        private readonly Dictionary<int, string> texts = new Dictionary<int, string>();

        internal Node(string displayText) { texts[0] = displayText; }

        public string GetColumnDisplayText(int columnID) => texts.TryGetValue(columnID, out var text) ? text : "";

        public void SetColumnDisplayText(int columnID, string columnDisplayText) => texts[columnID] = columnDisplayText;
    }
}
