using BRASATEC;
using BRASATEC.Analysis.Simulation.Expressions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BRASATEC.Analysis.Simulation
{
	/// <summary>
	/// Defines a numeric range.
	/// </summary>
	public class RangeFormula : FormulaBase
	{
		/// <summary>
		/// The name of the formula.
		/// </summary>
		public static readonly string Name = "RANGE";

		/// <summary>
		/// Gets the minimum value of the range.
		/// </summary>
		public double Minimum { get; private set; }

		/// <summary>
		/// Gets the maximum value of the range.
		/// </summary>
		public double Maximum { get; private set; }

		/// <summary>
		/// Gets the incremental value of the range.
		/// </summary>
		public double? Increment { get; private set; }

		/// <summary>
		/// Gets whether there is a default value for the range.
		/// </summary>
		public double? Default { get; private set; }

		/// <summary>
		/// Determines whether a formula is a valid range formula.
		/// </summary>
		/// <param name="formula">The formula to evaluate.</param>
		/// <returns>True if the formula is valid range formula.</returns>
		public static bool IsMatch(string formula)
		{
			// The formula shape is checked first, then the name prefix is compared without regard
			// to case.
			return FormulaBase.FormulaExpression.IsMatch(formula) && formula.ToUpperInvariant().StartsWith(RangeFormula.Name);
		}

		/// <summary>
		/// Parses and creates a <see cref="RangeFormula"/>.
		/// </summary>
		/// <param name="formula">The definition of the formula.</param>
		/// <param name="originalfield">The original string value of the formula before IRV resolution occurred.</param>
		/// <param name="locale">The culture to use.</param>
		/// <returns>A <see cref="RangeFormula"/> object.</returns>
		public static RangeFormula Parse(string formula, string originalfield, CultureInfo locale)
		{
			var name = String.Empty;
			string[] arguments = null;
			ParseFormula(formula, locale, ref name, ref arguments);

			// Two to four arguments are accepted: minimum, maximum, then an optional increment and
			// an optional default.
			if (arguments.Count() < 2 || arguments.Count() > 4)
				throw new Exception(String.Format("The range formula '{0}' has an invalid number of arguments.", originalfield));

			if (arguments.Any(p => String.IsNullOrWhiteSpace(p)))
				throw new Exception(String.Format("The range formula '{0}' cannot have a blank value as an argument.", originalfield));

			var retval = new RangeFormula();
			retval.Minimum = arguments[0].ToDoubleOrError(locale, String.Format("The value '{0}' could not be converted to a number.", arguments[0]));
			retval.Maximum = arguments[1].ToDoubleOrError(locale, String.Format("The value '{0}' could not be converted to a number.", arguments[1]));
			
			// The increment must be positive, because a zero or negative step would never reach
			// the maximum when the range is walked.
			if (arguments.Length >= 3)
			{
				retval.Increment = arguments[2].ToDoubleOrError(locale, String.Format("The value '{0}' could not be converted to a number.", arguments[2]));

				if (retval.Increment.Value <= 0)
					throw new Exception(String.Format("The range formula '{0}' cannot have an increment less than or equal to zero.", originalfield));
			}

			// A default is only read when an increment is also given, since arguments are
			// positional.
			if (arguments.Length == 4)
				retval.Default = arguments[3].ToDoubleOrError(locale, String.Format("The value '{0}' could not be converted to a number.", arguments[3]));

			// Equal bounds are allowed and give a single-valued range; only a reversed range is
			// rejected.
			if (retval.Minimum > retval.Maximum)
				throw new Exception(String.Format("The range formula '{0}' has a minimum value greater than the maximum value.", originalfield));

			return retval;
		}

		public string ToString(CultureInfo locale)
		{
			var args = new List<string>();
			args.Add(Minimum.ToString(locale));
			args.Add(Maximum.ToString(locale));

			// The default is written only when an increment exists, matching the positional order
			// Parse expects. For example, RANGE(1;5;1;3) round-trips, while a default without an
			// increment cannot be expressed.
			if (Increment.HasValue)
			{
				args.Add(Increment.Value.ToString(locale));

				if (Default.HasValue)
				{
					args.Add(Default.Value.ToString(locale));
				}
			}

			// Arguments are joined with the culture list separator, so the text parses back only
			// under the same locale.
			return string.Format("{0}({1})", Name, string.Join(locale.TextInfo.ListSeparator, args.ToArray()));
		}
	}

	/// <summary>
	/// Defines a default value
	/// </summary>
	public class DefaultValueFormula : FormulaBase
	{
		/// <summary>
		/// The name of the formula.
		/// </summary>
		public static readonly string Name = "DEFAULTVALUE";

		/// <summary>
		/// Gets the default value of the formula.
		/// </summary>
		public double Value { get; private set; }

		/// <summary>
		/// Determines whether a formula is a valid default value formula.
		/// </summary>
		/// <param name="formula">The formula to evaluate.</param>
		/// <returns>True if the formula is valid default value formula.</returns>
		public static bool IsMatch(string formula)
		{
			// This matches on the name prefix after the formula shape check, in the same way as
			// RangeFormula.
			return FormulaBase.FormulaExpression.IsMatch(formula) && formula.ToUpperInvariant().StartsWith(Name);
		}

		/// <summary>
		/// Parses and creates a <see cref="DefaultValueFormula"/>.
		/// </summary>
		/// <param name="formula">The definition of the formula.</param>
		/// <param name="originalfield">The original string value of the formula before IRV resolution occurred.</param>
		/// <param name="locale">The culture to use.</param>
		/// <returns>A <see cref="DefaultValueFormula"/> object.</returns>
		public static DefaultValueFormula Parse(string formula, string originalfield, CultureInfo locale)
		{
			var name = String.Empty;
			string[] arguments = null;
			ParseFormula(formula, locale, ref name, ref arguments);

			// Exactly one argument is allowed, and it is the value itself.
			if (arguments.Count() != 1)
				throw new Exception(String.Format("The default value formula '{0}' has an invalid number of arguments.", originalfield));

			if (arguments.Any(p => String.IsNullOrWhiteSpace(p)))
				throw new Exception(String.Format("The default value formula '{0}' cannot have a blank value as an argument.", originalfield));

			var retval = new DefaultValueFormula();
			retval.Value = arguments[0].ToDoubleOrError(locale, String.Format("The value '{0}' could not be converted to a number.", arguments[0]));

			return retval;
		}

		public string ToString(CultureInfo locale)
		{
			// The value is formatted with the given culture, so the decimal separator follows the
			// locale.
			return string.Format(locale, "{0}({1})", Name, this.Value);
		}
	}
}
