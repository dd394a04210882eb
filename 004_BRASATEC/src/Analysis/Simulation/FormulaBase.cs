/*
 * Splits a call-style formula such as " sum(1,2) " into an upper-cased name and its raw parameter
 * strings. It cuts at the first '(' and the last ')', so inner parentheses stay inside the
 * parameters.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace BRASATEC.Analysis.Simulation
{
    [Obsolete]
    public abstract class FormulaBase
    {
        protected static readonly Regex FormulaExpression = new Regex(@"\s*\w+\s*\(.*\)\s*");
        public static bool IsMatch(string formula)
        {
            return FormulaExpression.IsMatch(formula);
        }
        protected static void ParseFormula(string formula, CultureInfo locale, ref string name, ref string[] parameters)
        {
            if (!IsMatch(formula))
            {
                throw new Exception("The formula is not formatted correctly.");
            }

            int iLeftIndex = formula.IndexOf('(');
            int iRightIndex = formula.LastIndexOf(')');
            name = formula.Substring(0, iLeftIndex).Trim().ToUpper();
            var sParameterString = formula.Substring(iLeftIndex + 1, iRightIndex - iLeftIndex - 1);
            // Splits on the locale's list separator: with "," the text "1,2" gives {"1","2"}, and
            // empty parentheses give a single empty string.
            parameters = sParameterString.Split(new[] { locale.TextInfo.ListSeparator }, StringSplitOptions.None);
        }
    }
}
