/*
 * Builds a three-part hint from the text typed so far: the helper text before the highlight, the
 * highlighted argument, and the rest. Text that ends in its only "(" highlights the first argument
 * of a single matching helper. Text typed past that point asks ScenarioSpecExpressionParser which
 * argument is being typed and highlights that one. When several helpers match, they are listed
 * whole, one per line, with nothing highlighted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BRASATEC.Analysis.Simulation.Expressions;

namespace BRASATEC.Analysis.ScenarioScript.Core
{
    /// <summary>
    /// The hints shown while a scenario formula is typed into a cell: which functions match the
    /// text so far and which argument of the one being typed comes next.
    /// </summary>
    public static class ScenarioScriptSyntaxHighlighting
    {
        /// <summary>
        /// Each text starts with "=", so the typed text is compared as a prefix including the sign.
        /// Bracketed arguments are optional.
        /// </summary>
        public static readonly string[] HelperTexts =
        {
            "=RANGE(start, end, [increment], [default])",
            "=DEFAULTVALUE(value)",
            "=SOLVEFORSHARE(value)",
            "=PERCENTRANGE(value, percent)"
        };
        /// <summary>
        /// When this null is passed as nomatchtext, a no-match result has all three entries null.
        /// </summary>
        public static readonly string NoMatchText = null;

        public static string[] GetHelperHighlighting(IEnumerable<string> helpertexts, string typedtext, string nomatchtext, IDictionary<string, double> valuemappings, CultureInfo locale)
        {
            if (string.IsNullOrWhiteSpace(typedtext))
            { return new string[] { nomatchtext, null, null }; }

            // Uses the first character of the culture's list separator, for example ',' under
            // en-US, to find argument boundaries in the helper texts.
            var listseparator = locale.TextInfo.ListSeparator[0];

            string helper = null;
            string highlightedtext = null;
            string otherhelpertext = null;

            if (typedtext == "=")
            {
                helper = string.Join("\n", helpertexts);
            }
            else if (!typedtext.Contains("("))
            {
                var potentials = helpertexts.Where(t => t.StartsWith(typedtext, StringComparison.InvariantCultureIgnoreCase)).ToArray();
                if (potentials?.Length > 0)
                {
                    helper = string.Join("\n", potentials);
                }
                else { helper = nomatchtext; }
            }
            else
            {
                // The cursor is just past the opening parenthesis, with no arguments typed yet.
                if (typedtext.EndsWith("(")
                    && typedtext.Count(c => c == '(') == 1)
                {
                    var potentials = helpertexts.Where(t => t.StartsWith(typedtext, StringComparison.InvariantCultureIgnoreCase)).ToArray();
                    if (potentials == null || potentials.Length == 0)
                    {
                        helper = nomatchtext;
                    }
                    else
                    {
                        if (potentials.Length > 1)
                        {
                            helper = string.Join("\n", potentials);
                        }
                        else
                        {
                            // For example, "=RANGE(" has length 7, so the helper is "=RANGE(". The
                            // next ',' is at 12, so "start" is highlighted and ", end,
                            // [increment], [default])" follows.
                            string potential = potentials.Single();
                            int index = typedtext.Length;
                            helper = potential.Substring(0, index);
                            int comma = potential.IndexOfAny(new[] { listseparator, ')' }, index);

                            highlightedtext = potential.Substring(index, comma - index);
                            otherhelpertext = potential.Substring(comma);
                        }
                    }
                }
                else
                {
                    var start = typedtext.IndexOf('(');
                    var functionname = typedtext.Substring(0, start);
                    var highlightindex = ScenarioSpecExpressionParser.ParseSyntaxHighlighting(typedtext, valuemappings, locale);
                    var towrite = helpertexts.Where(t => t.StartsWith(functionname, StringComparison.InvariantCultureIgnoreCase)).ToArray();
                    if (towrite == null || towrite.Length == 0)
                    {
                        helper = nomatchtext;
                    }
                    else if (towrite.Length > 1)
                    {
                        helper = string.Join("\n", towrite);
                    }
                    else
                    {
                        var w = towrite.Single();
                        // For example, "=RANGE(start, end, [increment], [default])" splits into
                        // "=RANGE", "start", " end", " [increment]", " [default]" and "". Argument
                        // index 1 therefore maps to split[2], " end", found at 13, which gives the
                        // helper "=RANGE(start," and the rest ", [increment], [default])".
                        var split = w.Split('(', listseparator, ')');
                        // A result of -1 from the parser shows the whole helper with nothing
                        // highlighted.
                        if (highlightindex == -1)
                        { helper = w; }
                        else
                        {
                            highlightedtext = split[highlightindex + 1];
                            var l = w.IndexOf(highlightedtext);
                            helper = w.Substring(0, l);

                            otherhelpertext = w.Substring(l + highlightedtext.Length);
                        }
                    }
                }
            }

            return new string[] { helper, highlightedtext, otherhelpertext };
        }
    }
}
