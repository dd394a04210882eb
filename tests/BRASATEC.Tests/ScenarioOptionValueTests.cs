using System.Collections.Generic;
using System.Globalization;
using BRASATEC.Analysis.Simulation;
using Xunit;

namespace BRASATEC.Tests
{
	/// <summary>
	/// What ScenarioOptionValue.Parse tells of a scenario cell besides its values: the function
	/// its formula calls.
	/// </summary>
	public class ScenarioOptionValueTests
	{
		private static readonly Dictionary<string, double> Levels = new Dictionary<string, double> { { "Low", 1 }, { "Mid", 2 }, { "High", 3 } };

		[Theory]
		[InlineData("=RANGE(1,3,0.5)", "RANGE")]
		[InlineData("=2,RANGE(1,3,1,2)", "RANGE")]
		[InlineData("=range(1,3)", "RANGE")]
		[InlineData("1-3", null)]
		[InlineData("=1,3", null)]
		[InlineData("Mid", null)]
		public void Parse_GivesTheFunctionTheFormulaCalls(string spec, string expressiontype)
		{
			Assert.Equal(expressiontype, ScenarioOptionValue.Parse(spec, Levels, CultureInfo.InvariantCulture).ExpressionType);
		}
	}
}
