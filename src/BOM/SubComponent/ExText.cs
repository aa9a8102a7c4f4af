using System.Collections.Generic;
using System.Linq;

namespace OBRELIN.BOM.BOM.SubComponent
{
    /// <summary>
    /// A parenthesised group of a rule text, such as "{X}>10" in "({X}>10 &amp; ({D1}&lt;5))".
    /// </summary>
    internal class ExText
    {
        private ExText(string value, int layer)
        {
            GetValue = value;
            Layer = layer;
        }

        /// <summary>
        /// The text between the parentheses, without them.
        /// </summary>
        internal string GetValue { get; }

        /// <summary>
        /// How deep the group is nested: 0 for a group in no other.
        /// </summary>
        internal int Layer { get; }

        /// <summary>
        /// Every group whose parentheses match, the innermost layer first; none when the text has
        /// no matching pair.
        /// </summary>
        internal static ExText[] GetExtexts(string text)
        {
            var groups = new List<ExText>();
            var opened = new Stack<int>();
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '(')
                {
                    opened.Push(i);
                }
                else if (text[i] == ')' && opened.Count > 0)
                {
                    var start = opened.Pop();
                    groups.Add(new ExText(text.Substring(start + 1, i - start - 1), opened.Count));
                }
            }
            return groups.OrderByDescending(obj => obj.Layer).ToArray();
        }
    }
}
