/*
 * xUnit tests that build scenario managers, scenarios and conditional price tables in memory, then
 * check label suggestion, cloning and an XML round trip. Each test makes its own objects, so no
 * state is shared between tests and they may run in any order.
 */
using System.Linq;
using BRASATEC.Analysis.Simulation.Conjoint;
using Xunit;

namespace BRASATEC.Tests
{
	/// <summary>
	/// Rules of the shared library that the engine and the app rest on: how a scenario label is
	/// suggested, how a scenario is duplicated and how conditional prices read back from XML.
	/// </summary>
	public class ApplicationRulesTests
	{
		/// <summary>
		/// Adds one scenario per label, in the order given; with no labels the manager stays empty,
		/// which the first InlineData case relies on.
		/// </summary>
		private static ConjointScenarioManager ManagerWith(params string[] labels)
		{
			var manager = new ConjointScenarioManager();
			foreach (string label in labels)
			{
				manager.AddScenario(new ConjointScenario { Label = label });
			}
			return manager;
		}

		/// <summary>
		/// Traced cases: an empty manager turns an empty candidate into "Scenario1"; with
		/// "Scenario1" and "Scenario2" taken, "Scenario1" becomes "Scenario3"; a free candidate
		/// such as "Other" comes back unchanged.
		/// </summary>
		[Theory]
		[InlineData(new string[0], "", "Scenario1")]
		[InlineData(new[] { "Scenario1", "Scenario2" }, "Scenario1", "Scenario3")]
		[InlineData(new[] { "Base" }, "Other", "Other")]
		public void SuggestLabel_CountsUpTheTrailingNumberUntilUnique(string[] existing, string candidate, string expected)
		{
			var manager = ManagerWith(existing);

			Assert.Equal(expected, manager.SuggestLabel(candidate));
			// A suggestion does not take the label.
			Assert.False(manager.DoesScenarioExist(expected));
		}

		/// <summary>
		/// The three nested collections are filled with non-default values so that a copy which
		/// dropped any of them would fail an Equal check.
		/// </summary>
		[Fact]
		public void Clone_KeepsDictionariesAndCustomPopulation()
		{
			var scenario = new ConjointScenario { Label = "Base" };
			scenario.Settings.SegmentationVariables["Region"] = new[] { "North", "South" };
			scenario.Settings.ExternalEffectsSettings.RespondentProductAwareness["R1"] = new[] { true, false };
			var solution = new MultikeyDictionary<int, double>();
			solution[0, 2] = 1.5;
			scenario.Settings.SearchSettings.CustomInitialPopulation = new[] { solution };

			ConjointScenario copy = scenario.Clone();

			Assert.Equal("Base", copy.Label);
			Assert.Equal(new[] { "North", "South" }, copy.Settings.SegmentationVariables["Region"]);
			Assert.Equal(new[] { true, false }, copy.Settings.ExternalEffectsSettings.RespondentProductAwareness["R1"]);
			// The population entry set through the two-index indexer [0, 2] is read back with the
			// int[] key { 0, 2 }.
			Assert.Equal(1.5, copy.Settings.SearchSettings.CustomInitialPopulation.Single()[new[] { 0, 2 }]);
			// Only the SegmentationVariables dictionary is checked for being a separate instance.
			Assert.NotSame(scenario.Settings.SegmentationVariables, copy.Settings.SegmentationVariables);
		}

		[Fact]
		public void ConditionalPriceInfo_XmlRoundTrip_KeepsTuples()
		{
			var info = new ConditionalPriceInfo();
			// Price attribute 2, participating attributes 0 and 2; each tuple has one entry per
			// participating attribute, and each tuple has its own value and label.
			info.AddTable(2, new[] { 0, 2 }, new[] { new[] { 1, 1 }, new[] { 2, 1 } }, new[] { 9.5, 12.0 }, new[] { "low", "high" });

			var copy = Data.XmlSerializer<ConditionalPriceInfo>.ReadFromString(Data.XmlSerializer<ConditionalPriceInfo>.WriteToString(info));

			int priceattribute = 0;
			int[] participating = null;
			int[][] tuples = null;
			double[] values = null;
			string[] labels = null;
			// Table index 0 is the only table added; the ref locals start at 0 or null, so every
			// asserted value must come from the copy.
			copy.GetTable(0, ref priceattribute, ref participating, ref tuples, ref values, ref labels);
			Assert.Equal(2, priceattribute);
			Assert.Equal(new[] { 0, 2 }, participating);
			Assert.Equal(new[] { new[] { 1, 1 }, new[] { 2, 1 } }, tuples);
			Assert.Equal(new[] { 9.5, 12.0 }, values);
			Assert.Equal(new[] { "low", "high" }, labels);
		}
	}
}
