/*
 * Evaluates a market size formula stored among a pricing's user variables, with the other
 * variables as symbols, in the invariant and a German locale. It also checks that symbol, parser
 * and lexer failures each come out as a plain Exception carrying that stage's message. Each test
 * builds a fresh pricing through one helper, so no state is shared between tests.
 */
using System;
using System.Globalization;
using BRASATEC.Analysis.Simulation;
using Xunit;

namespace BRASATEC.Tests
{
	/// <summary>
	/// Pricing formulas evaluated the way PricingInfo evaluates its user variables: through the
	/// ExcelScript grammar, with the other variables as symbols.
	/// </summary>
	public class PricingFormulaTests
	{
		private static double EvaluateMarketSize(string formula, CultureInfo locale)
		{
			var pricing = PricingInfo.CreateNew();
			// With Units at 40, both formulas give 40 * 2.5 = 100, plus 10 because 40 > 30, so
			// 110.
			pricing.UserDefinedVariables["Units"] = "40";
			pricing.UserDefinedVariables[PricingInfo.MarketSizeKey] = formula;
			return pricing.EvaluateMarketSize(locale);
		}

		[Theory]
		[InlineData("", "=Units*2.5+IF(Units>30,10,0)")]
		[InlineData("de-DE", "=Units*2,5+IF(Units>30;10;0)")]
		public void EvaluateMarketSize_FormulaOverUserVariable_GivesTheNumber(string culture, string formula)
		{
			// InlineData cannot carry a CultureInfo, so an empty string stands for the invariant
			// culture.
			var locale = culture == "" ? CultureInfo.InvariantCulture : new CultureInfo(culture);

			Assert.Equal(110.0, EvaluateMarketSize(formula, locale));
		}

		[Fact]
		public void EvaluateMarketSize_UnknownVariable_GivesTheSymbolMessage()
		{
			// Assert.Throws<Exception> requires exactly Exception, so a subclass thrown here would
			// fail the test.
			var ex = Assert.Throws<Exception>(() => EvaluateMarketSize("=Units*Price", CultureInfo.InvariantCulture));

			Assert.Equal("The symbol could not be found, or the expression could not be evaluated.", ex.Message);
		}

		[Fact]
		public void EvaluateMarketSize_MalformedFormula_GivesTheParserMessage()
		{
			var ex = Assert.Throws<Exception>(() => EvaluateMarketSize("=(Units*2", CultureInfo.InvariantCulture));

			Assert.Equal("missing ')' at '<EOF>'", ex.Message);
		}

		[Fact]
		public void EvaluateMarketSize_UnrecognisedCharacter_GivesTheLexerMessage()
		{
			var ex = Assert.Throws<Exception>(() => EvaluateMarketSize("=Units*2$", CultureInfo.InvariantCulture));

			Assert.Equal("token recognition error at: '$'", ex.Message);
		}
	}
}
