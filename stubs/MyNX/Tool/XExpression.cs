// Replacement of the MyNX helper library (MyNX.Tool): an arithmetic expression evaluator: numbers, + - * / ^,
// unary signs and parentheses.
using System;
using System.Globalization;

namespace MyNX.Tool
{
    public class XExpression
    {
        private readonly string text;
        private int at;

        public XExpression(string expression) { text = expression ?? ""; }

        /// <summary>The expression's value; a FormatException when it is no arithmetic.</summary>
        public object Eval()
        {
            at = 0;
            var value = Sum();
            Skip();
            if (at < text.Length) throw new FormatException($"Unexpected '{text[at]}' in {text}");
            return value;
        }

        private void Skip()
        {
            while (at < text.Length && char.IsWhiteSpace(text[at])) at++;
        }

        private bool Take(char c)
        {
            Skip();
            if (at < text.Length && text[at] == c) { at++; return true; }
            return false;
        }

        private double Sum()
        {
            var value = Product();
            while (true)
            {
                if (Take('+')) value += Product();
                else if (Take('-')) value -= Product();
                else return value;
            }
        }

        private double Product()
        {
            var value = Power();
            while (true)
            {
                if (Take('*')) value *= Power();
                else if (Take('/')) value /= Power();
                else return value;
            }
        }

        private double Power()
        {
            var value = Unary();
            return Take('^') ? Math.Pow(value, Power()) : value;
        }

        private double Unary()
        {
            if (Take('-')) return -Unary();
            if (Take('+')) return Unary();
            if (Take('('))
            {
                var value = Sum();
                if (!Take(')')) throw new FormatException($"Missing ')' in {text}");
                return value;
            }
            Skip();
            int start = at;
            while (at < text.Length && (char.IsDigit(text[at]) || text[at] == '.')) at++;
            if (!double.TryParse(text.Substring(start, at - start), NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                throw new FormatException($"No number at {start} in {text}");
            return d;
        }
    }
}
