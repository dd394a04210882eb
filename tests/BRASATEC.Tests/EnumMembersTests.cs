using BRASATEC.Analysis.Simulation.Conjoint;
using Xunit;

namespace BRASATEC.Tests
{
	/// <summary>
	/// Rules carried by the simulator's enum members: which search algorithms need a search
	/// objective.
	/// </summary>
	public class EnumMembersTests
	{
		[Theory]
		[InlineData(SearchAlgorithm.Exhaustive, true)]
		[InlineData(SearchAlgorithm.WillingnessToPay, false)]
		public void RequiresObjective_OnlyForOptimizationSearches(SearchAlgorithm algorithm, bool expected)
		{
			Assert.Equal(expected, algorithm.RequiresObjective());
		}
	}
}
