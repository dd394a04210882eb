using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using BRASATEC.Analysis.Simulation.Expressions;

namespace BRASATEC.Analysis.Simulation
{
    public class ScenarioOptionValue
    {
        /// <summary>
        /// Not Available constant.  Represents missing value.
        /// </summary>
        public static readonly string NotAvailable = "N/A";

        public double? Default { get; private set; }

        public double? Value { get; private set; }

        public IEnumerable<double> Values { get; private set; }

        public double? Increment { get; private set; }

        /// <summary>
        /// The function the field's formula calls, in upper case, e.g. "RANGE" for
        /// "=RANGE(1,5,1)"; null for a value, a simple range or N/A.
        /// </summary>
        public string ExpressionType { get; private set; }

        /// <summary>
        /// The smallest value of a range; null for a single value.
        /// </summary>
        public double? LowerBound { get { return this.Values?.Min(); } }

        /// <summary>
        /// The largest value of a range; null for a single value.
        /// </summary>
        public double? UpperBound { get { return this.Values?.Max(); } }

        /// <summary>
        /// A range is any value without a single Value, including one built only from Values.
        /// </summary>
        public bool IsRange { get { return !this.Value.HasValue; } }

        private ScenarioOptionValue() { }

        public static ScenarioOptionValue Create(double value)
        {
            return new ScenarioOptionValue { Value = value, };
        }

        public static ScenarioOptionValue Parse(string field, IDictionary<string, double> labelvalues, CultureInfo locale, bool blankisna = false)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                if (blankisna == false) { throw new Exception("A field may not be blank.  A field must contain a valid value or 'N/A'."); }
                // A blank field allowed as N/A becomes Double.Epsilon, a tiny positive value used
                // as its marker.
                return Create(Double.Epsilon);
            }

            var result = ScenarioSpecExpressionParser.Evaluate(field, labelvalues, locale);

            if (string.IsNullOrEmpty(result.Error) == false)
            {
                throw new Exception(result.Error);
            }

            // A default alone is rejected; it must accompany a value or a range.
            if (result.Default != null)
            {
                if (result.Value == null && result.Values == null)
                {
                    throw new Exception(string.Format("The field '{0}' contains a default value, but no value or range has been specified.", field));
                }
            }

            var op = new ScenarioOptionValue { ExpressionType = result.ExpressionType };

            if (result.Value != null)
            {
                op.Value = result.Value;
            }

            // An empty range list is treated as no range at all.
            if (result.Values != null && result.Values.Count() > 0)
            {
                op.Values = result.Values;
            }

            if (result.Increment != null)
            {
                op.Increment = result.Increment;
            }

            // Without an explicit default, a range defaults to the smallest value in the range.
            if (result.Default != null)
            {

                op.Default = result.Default;
            }
            else if (op.Values != null)
            {
                // default is min value
                op.Default = op.Values.Min();
            }

            return op;
        }
    }
}
