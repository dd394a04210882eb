/*
 * Turns scenario option cells into option values: a label is looked up in a level dictionary, a
 * plain number is read in the given culture, and a cell starting with '=' is read as a formula
 * such as RANGE or DEFAULTVALUE. Each theory takes a culture name, so one test body covers both
 * readings. Malformed cells must throw a plain Exception whose message is matched exactly, so any
 * change to the parser's wording breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BRASATEC.Analysis.Simulation;
using Xunit;

namespace BRASATEC.Tests
{
	/// <summary>
	/// Scenario cells read through ScenarioOptionValue.Parse and the ScenarioSpec grammar under
	/// the invariant culture, and, where a cell holds a decimal or list separator, under a culture
	/// with a comma decimal separator (where the list separator is ';').
	/// </summary>
	public class ScenarioSpecTests
	{
		/// <summary>
		/// Low, Mid and High map to 1, 2 and 3; the expected ranges and defaults below are these
		/// numbers.
		/// </summary>
		private static readonly Dictionary<string, double> Levels = new Dictionary<string, double> { { "Low", 1 }, { "Mid", 2 }, { "High", 3 } };

		private static CultureInfo Culture(string name)
		{
			// An empty name stands for the invariant culture, since attribute arguments must be
			// constants; any other name builds that culture.
			return name == "" ? CultureInfo.InvariantCulture : new CultureInfo(name);
		}

		[Theory]
		[InlineData("", "2.5")]
		[InlineData("de-DE", "2,5")]
		public void ToOptionValues_LevelLabelAndPlainValue_GiveSingleValues(string culture, string decimalvalue)
		{
			var option = ScenarioOption.Create(2);
			option.Variables[0] = "Mid";
			option.Variables[1] = decimalvalue;

			// One dictionary per variable, in order; "Mid" resolves to 2, and "2.5" or "2,5" reads
			// as 2.5 under its culture.
			var values = option.ToOptionValues(new[] { Levels, Levels }, Culture(culture)).ToArray();

			Assert.Equal(2.0, values[0].Value);
			Assert.Equal(2.5, values[1].Value);
			Assert.False(values[1].IsRange);
		}

		[Theory]
		[InlineData("")]
		public void Parse_SimpleRange_TakesTheBoundsAndTheLevelsBetween(string culture)
		{
			var value = ScenarioOptionValue.Parse("1-3", Levels, Culture(culture));

			Assert.True(value.IsRange);
			Assert.Equal(new double[] { 1, 2, 3 }, value.Values);
			// The range 1-3 takes every level from 1 to 3, and with no default given, its smallest
			// value, 1, becomes the default.
			Assert.Equal(1.0, value.Default);
		}

		[Theory]
		[InlineData("", "=RANGE(1,3,0.5)")]
		[InlineData("de-DE", "=RANGE(1;3;0,5)")]
		public void Parse_RangeWithIncrement_StepsFromStartToEnd(string culture, string spec)
		{
			var value = ScenarioOptionValue.Parse(spec, Levels, Culture(culture));

			// Steps of 0.5 from 1 to 3 give five values, with the end included.
			Assert.Equal(new double[] { 1, 1.5, 2, 2.5, 3 }, value.Values);
			Assert.Equal(0.5, value.Increment);
			Assert.Equal(1.0, value.Default);
		}

		[Theory]
		[InlineData("2-3")]
		[InlineData("=RANGE(2,3,0.5)")]
		public void Parse_RangeWithoutADefault_DefaultsToItsSmallestValue(string spec)
		{
			var value = ScenarioOptionValue.Parse(spec, Levels, CultureInfo.InvariantCulture);

			// Not to Low (1), the smallest level, which lies outside the range.
			Assert.Equal(2.0, value.Default);
		}

		/// <summary>
		/// The de-DE row also shows that the function name is matched in lower case.
		/// </summary>
		[Theory]
		[InlineData("", "=1-3,DEFAULTVALUE(2)")]
		[InlineData("de-DE", "=1-3;defaultvalue(2)")]
		public void Parse_DefaultValueAfterRange_SetsTheDefault(string culture, string spec)
		{
			var value = ScenarioOptionValue.Parse(spec, Levels, Culture(culture));

			Assert.Equal(new double[] { 1, 2, 3 }, value.Values);
			Assert.Equal(2.0, value.Default);
		}

		[Theory]
		[InlineData("")]
		public void Parse_DefaultValueAlone_IsRejected(string culture)
		{
			// DEFAULTVALUE with no value or range beside it has nothing to pick a default from, so
			// parsing throws.
			var ex = Assert.Throws<Exception>(() => ScenarioOptionValue.Parse("=DEFAULTVALUE(2)", Levels, Culture(culture)));

			Assert.Equal("The field '=DEFAULTVALUE(2)' contains a default value, but no value or range has been specified.", ex.Message);
		}

		[Theory]
		[InlineData("")]
		public void Parse_NotAvailable_GivesTheEpsilonMarker(string culture)
		{
			var value = ScenarioOptionValue.Parse(ScenarioOptionValue.NotAvailable, Levels, Culture(culture));

			// The marker reads as double.Epsilon, not as a level value.
			Assert.Equal(double.Epsilon, value.Value);
		}

		/// <summary>
		/// Rows cover a function or a list without '=', a blank argument, an unclosed paren, too
		/// few RANGE arguments and a label missing from the dictionary.
		/// </summary>
		[Theory]
		[InlineData("", "RANGE(1,3)", "'RANGE(1,3)' could not be recognized.  Function names must be preceded by '='.")]
		[InlineData("", "1,2", "'1,2' could not be recognized.  Fields with multiple declarations must be preceded by '='.")]
		[InlineData("", "=RANGE(1,)", "The formula '=RANGE(1,)' has a blank value as an argument.")]
		[InlineData("de-DE", "=RANGE(1;3", "The formula '=RANGE(1;3' has a missing closing paren.")]
		[InlineData("", "=RANGE(3)", "The Range function requires at least 2 arguments.")]
		[InlineData("", "Large", "'Large' could not be recognized as a label, value or function.  Function names must be preceded by '='.")]
		public void Parse_MalformedSpec_GivesTheFormattedMessage(string culture, string spec, string message)
		{
			var ex = Assert.Throws<Exception>(() => ScenarioOptionValue.Parse(spec, Levels, Culture(culture)));

			Assert.Equal(message, ex.Message);
		}
	}
}
