using System.Linq;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Application;
using Xunit;

namespace BRASATEC.Tests
{
	/// <summary>
	/// Rules of the shared library that the engine and the app rest on: how labels are made
	/// unique, how a scenario is duplicated through XML, how a versioned XML file reads back, and
	/// the order of combinations.
	/// </summary>
	public class ApplicationRulesTests
	{
		private static ConjointScenarioManager ManagerWith(params string[] labels)
		{
			var manager = new ConjointScenarioManager();
			foreach (string label in labels)
			{
				manager.AddScenario(new ConjointScenario { Label = label });
			}
			return manager;
		}

		[Theory]
		[InlineData(new string[0], "", "Scenario1")]
		[InlineData(new[] { "Scenario1" }, "", "Scenario2")]
		[InlineData(new[] { "Scenario1", "Scenario2" }, "Scenario1", "Scenario3")]
		[InlineData(new[] { "Base" }, "Base", "Base2")]
		[InlineData(new[] { "BASE" }, "base", "base2")]
		[InlineData(new[] { "Base" }, "Other", "Other")]
		public void SuggestLabel_CountsUpTheTrailingNumberUntilUnique(string[] existing, string candidate, string expected)
		{
			var manager = ManagerWith(existing);

			Assert.Equal(expected, manager.SuggestLabel(candidate));
			// A suggestion does not take the label.
			Assert.False(manager.DoesScenarioExist(expected));
		}

		[Fact]
		public void RemoveScenario_FreesItsLabel()
		{
			var manager = ManagerWith("Scenario1", "Scenario2");

			manager.RemoveScenario("Scenario1");

			Assert.False(manager.DoesScenarioExist("Scenario1"));
			Assert.Equal("Scenario1", manager.SuggestLabel(""));
		}

		[Fact]
		public void Uniqueify_TakesEachLabelItGives()
		{
			var manager = new UniqueLabelManager();

			// Duplicate respondent IDs read from a file each get a label of their own.
			Assert.Equal("R1", manager.Uniqueify("R1"));
			Assert.Equal("R2", manager.Uniqueify("R1"));
			Assert.Equal("R3", manager.Uniqueify("R1"));
		}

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
			Assert.Equal(1.5, copy.Settings.SearchSettings.CustomInitialPopulation.Single()[new[] { 0, 2 }]);
			Assert.NotSame(scenario.Settings.SegmentationVariables, copy.Settings.SegmentationVariables);
		}

		[Fact]
		public void ConditionalPriceInfo_XmlRoundTrip_KeepsTuples()
		{
			var info = new ConditionalPriceInfo();
			info.AddTable(2, new[] { 0, 2 }, new[] { new[] { 1, 1 }, new[] { 2, 1 } }, new[] { 9.5, 12.0 }, new[] { "low", "high" });

			var copy = Data.XmlSerializer<ConditionalPriceInfo>.ReadFromString(Data.XmlSerializer<ConditionalPriceInfo>.WriteToString(info));

			int priceattribute = 0;
			int[] participating = null;
			int[][] tuples = null;
			double[] values = null;
			string[] labels = null;
			copy.GetTable(0, ref priceattribute, ref participating, ref tuples, ref values, ref labels);
			Assert.Equal(2, priceattribute);
			Assert.Equal(new[] { 0, 2 }, participating);
			Assert.Equal(new[] { new[] { 1, 1 }, new[] { 2, 1 } }, tuples);
			Assert.Equal(new[] { 9.5, 12.0 }, values);
			Assert.Equal(new[] { "low", "high" }, labels);
		}

		public class Settings_v1_0_0
		{
			public string Name;
		}

		[Fact]
		public void ReadVersionedObject_ReadsTheVersionTheFileWasWrittenIn()
		{
			string file = System.IO.Path.GetTempFileName();
			try
			{
				Data.XmlSerializer<Settings_v1_0_0>.WriteToFile(file, new Settings_v1_0_0 { Name = "old" });

				object read = Data.XmlSerialization.ReadVersionedObjectFromFile(file);

				Assert.Equal("old", Assert.IsType<Settings_v1_0_0>(read).Name);
			}
			finally
			{
				System.IO.File.Delete(file);
			}
		}

		[Fact]
		public void CombinationEnumerator_LastDimensionChangesFastest()
		{
			int[] counts = { 2, 3 };

			var combinations = CombinationEnumerator<int>.Create(counts).GetCombinations().ToList();

			Assert.Equal(CombinationEnumerator<int>.GetTotalCombinations(counts), combinations.Count);
			Assert.Equal(new[] { 0, 0 }, combinations[0]);
			Assert.Equal(new[] { 0, 1 }, combinations[1]);
			Assert.Equal(new[] { 1, 0 }, combinations[3]);
			Assert.Equal(new[] { 1, 2 }, combinations[5]);
		}
	}
}
