using System.Collections.Generic;
using System.Globalization;
using BRASATEC.Analysis.ScenarioScript.Core;
using Xunit;

namespace BRASATEC.Tests
{
	/// <summary>
	/// The hints of a scenario cell while it is typed into: the highlighting of a formula.
	/// </summary>
	public class ScenarioScriptTests
	{
		[Fact]
		public void GetHelperHighlighting_AfterFirstArgument_HighlightsTheSecondArgumentOfTheFunction()
		{
			var levels = new Dictionary<string, double> { { "Low", 1 }, { "High", 3 } };

			var sections = ScenarioScriptSyntaxHighlighting.GetHelperHighlighting(ScenarioScriptSyntaxHighlighting.HelperTexts, "=range(Low,",
				ScenarioScriptSyntaxHighlighting.NoMatchText, levels, CultureInfo.InvariantCulture);

			Assert.Equal(new[] { "=RANGE(start,", " end", ", [increment], [default])" }, sections);
		}
	}
}
