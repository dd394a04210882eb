/*
 * Holds the values of one scenario option as strings and round-trips them through XML
 * serialization. A value can be a number, the N/A marker or formula text. ScenarioOptionValue
 * works out which from its string each time it is asked, so changing Value changes IsNumber,
 * IsNotAvailable and IsFormula together. ScenarioOption wraps an array of these values and exposes
 * it by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Equality and hashing both go by Value under culture-aware string rules, so two values with
    /// the same text compare equal and hash alike.
    /// </summary>
    public class ScenarioOptionValue : IEqualityComparer<ScenarioOptionValue>
    {
        public string Value { get; set; }

        public double NumericValue
        {
            get
            {
                if (this.IsFormula)
                {
                    throw new Exception("The value contains a formula and cannot be converted to a number.");
                }

                if (this.IsNotAvailable)
                {
                    return Double.Epsilon;
                }

                return Convert.ToDouble(this.Value);
            }
            set
            {
                if (value == Double.Epsilon)
                {
                    this.Value = ScenarioOptionValue.NotAvailable;
                    return;
                }
                this.Value = value.ToString();
            }
        }

        public bool IsNumber
        {
            get { Double dVal; return Double.TryParse(this.Value, out dVal); }
        }

        public bool IsNotAvailable
        {
            get { return this.Value == ScenarioOptionValue.NotAvailable; }
        }

        public bool IsFormula
        {
            // The regex is not anchored, so any word followed by parenthesized text anywhere in
            // Value counts, not only a whole-string formula.
            get { return ScenarioOptionValue.FormulaExpression.IsMatch(this.Value); }
        }

        public ScenarioOptionValue()
        {
            this.Value = string.Empty;
        }

        public override bool Equals(object obj)
        {
            return ((obj is ScenarioOptionValue) && this.Equals(this, obj as ScenarioOptionValue));
        }

        public bool Equals(ScenarioOptionValue x, ScenarioOptionValue y)
        {
            return x.Value.CompareTo(y.Value) == 0;
        }

        public override int GetHashCode()
        {
            return StringComparer.CurrentCulture.GetHashCode(this.Value);
        }

        public int GetHashCode(ScenarioOptionValue obj)
        {
            return StringComparer.CurrentCulture.GetHashCode(obj.Value);
        }

        /// <summary>
        /// Normalizes formula text: " sum( a,b  c ) " gives the name "SUM" and the arguments a, b
        /// and c. Arguments are split on commas and spaces with empty entries dropped, so the
        /// result is "SUM(a, b, c)". Text that does not match the formula pattern yields an empty
        /// string.
        /// </summary>
        public static string FormatFormula(string strFormula)
        {
            if (!ScenarioOptionValue.FormulaExpression.IsMatch(strFormula))
            {
                return string.Empty;
            }

            int iOpen = strFormula.IndexOf('(');
            int iClose = strFormula.LastIndexOf(')');
            string strName = strFormula.Substring(0, iOpen).Trim().ToUpper();
            string[] astrArgs = strFormula.Substring(iOpen + 1, iClose - iOpen - 1).Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Format("{0}({1})", strName, string.Join(", ", astrArgs));
        }

        public static readonly string NotAvailable = "N/A";
        public static readonly Regex FormulaExpression = new Regex(@"\s*\w+\s*\(.*\)\s*");
    }

    public class ScenarioOption
    {
        /// <summary>
        /// Returns the stored object, so setting its Value changes this option in place.
        /// </summary>
        public ScenarioOptionValue this[int idx]
        {
            get { return this.Variables[idx]; }
        }

        [XmlIgnore]
        public ScenarioOptionValue[] Variables
        {
            get;
            set;
        }

        /// <summary>
        /// Serialization sees only strings; when reading, the setter builds fresh value objects and
        /// replaces the whole array.
        /// </summary>
        [XmlElementAttribute("Variable")]
        public string[] XmlVariables
        {
            get { return this.Variables.Select(v => v.Value).ToArray(); }
            set { this.Variables = value.Select(s => new ScenarioOptionValue() { Value = s }).ToArray(); }
        }

        /// <summary>
        /// Creates a scenario option with the given number of values, all initialized to empty strings.
        /// </summary>
        public static ScenarioOption Create(int iNumVariables)
        {
            // Filling every slot keeps the indexer and XmlVariables from meeting null entries.
            ScenarioOption so = new ScenarioOption() { Variables = new ScenarioOptionValue[iNumVariables] };
            for (int i = 0; i < iNumVariables; ++i)
            {
                so.Variables[i] = new ScenarioOptionValue();
            }
            return so;
        }
    }
}
