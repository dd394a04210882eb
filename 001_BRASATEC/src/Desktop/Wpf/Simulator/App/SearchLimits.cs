/*
 * Holds a default, a lower bound and an upper bound for each grid and genetic search setting, and
 * every default lies inside its own range.
 */
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	internal static class SearchLimits
	{
		public const int GridReplications_Default = 10;
		public const int GridReplications_Min = 1;
		public const int GridReplications_Max = 1000000;

		public const int GeneticMinGenerations_Default = 5;
		/// <summary>
		/// Minimum generations may be zero, while maximum and convergence generations must be at
		/// least one.
		/// </summary>
		public const int GeneticMinGenerations_Min = 0;
		public const int GeneticMinGenerations_Max = 1000000;
		public const int GeneticMaxGenerations_Default = 100;
		public const int GeneticMaxGenerations_Min = 1;
		public const int GeneticMaxGenerations_Max = 1000000;

		public const int GeneticConvergenceGenerations_Default = 5;
		public const int GeneticConvergenceGenerations_Min = 1;
		public const int GeneticConvergenceGenerations_Max = 1000000;

		/// <summary>
		/// The improvement threshold runs from 0 to 100 as a percent, so its default of 0.5 sits
		/// near the bottom of that range.
		/// </summary>
		public const double GeneticConvergenceImprovementPercent_Default = 0.5;
		public const double GeneticConvergenceImprovementPercent_Min = 0;
		public const double GeneticConvergenceImprovementPercent_Max = 100;

		public const int GeneticPopulationSize_Default = 300;
		public const int GeneticPopulationSize_Min = 25;
		public const int GeneticPopulationSize_Max = 1000;

		/// <summary>
		/// Mutation rate is bounded between 0 and 1, unlike the percent-based convergence threshold
		/// above.
		/// </summary>
		public const double GeneticMutationRate_Default = 0.5;
		public const double GeneticMutationRate_Min = 0;
		public const double GeneticMutationRate_Max = 1;

		public const int GeneticRandomSeed_Default = 1;
		public const int GeneticRandomSeed_Min = 0;
		public const int GeneticRandomSeed_Max = 10000;
	}
}
