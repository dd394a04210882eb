/*
 * Holds the options for a search run: method and algorithm choices, objectives and their limits,
 * initial-population choices, and numeric controls for result count, generations, population size,
 * mutation and seeding. On each numeric setting, the first attribute argument repeats the
 * initialized value and two more numbers bracket it. Clone makes a copy by an XML round trip.
 */
using BRASATEC.Application;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public class SearchEngineSettings
    {
		public SensitivityMethod SensitivityMethod { get; set; }
        public SearchAlgorithm SearchAlgorithm { get; set; }

		/// <summary>
		/// Minimum and Maximum are kept as strings and stay null unless set.
		/// </summary>
		public class ObjectiveLimit
		{
			public ObjectiveFunction Objective { get; set; }
			public bool PerUnit { get; set; }
			public string Minimum { get; set; }
			public string Maximum { get; set; }
		}

		[BooleanSetting(true)]
		public bool UseTargetedInitialPopulation = true;

		[BooleanSetting(false)]
		public bool UseCustomInitialPopulation;
		/// <summary>
		/// Null until assigned.
		/// </summary>
		public MultikeyDictionary<int,double>[] CustomInitialPopulation;

		[BooleanSetting(true)]
		public bool LimitResults = true;
		[IntegerSetting(100, 1, 1000000)]
		public int SetsToReport { get; set; } = 100;

		[IntegerSetting(10, 1, 1000000)]
		public int GridReplications { get; set; } = 10;

		[IntegerSetting(5, 0, 1000000)]
		public int MinGenerations { get; set; } = 5;

		[IntegerSetting(100, 1, 1000000)]
		public int MaxGenerations { get; set; } = 100;

		[IntegerSetting(5, 1, 1000000)]
		public int ConvergenceGenerations { get; set; } = 5;

		[DoubleSetting(0.005, 0.0, 1.0)]
		public double ConvergenceImprovementPercent { get; set; } = 0.005;

		[IntegerSetting(300, 25, 1000)]
		public int PopulationSize { get; set; } = 300;

		[DoubleSetting(0.5, 0.0, 1.0)]
		public double MutationRate { get; set; } = 0.5;

		[IntegerSetting(1, 0, 10000)]
		public int RandomSeed { get; set; } = 1;

		public ObjectiveFunction[] Objectives { get; set; }
		public ObjectiveLimit[] ObjectiveLimits { get; set; }
		public string[] IncludedStaticOptions { get; set; }
		/// <summary>
		/// The default is a single Share objective with one matching limit, which has PerUnit false
		/// and no minimum or maximum.
		/// </summary>
		public SearchEngineSettings()
        {
			Objectives = new ObjectiveFunction[] { ObjectiveFunction.Share };
			ObjectiveLimits = new ObjectiveLimit[] { new ObjectiveLimit { Objective = ObjectiveFunction.Share, PerUnit = false } };
		}

		public SearchEngineSettings Clone()
        {
			// Writes this object to an XML string and reads it back, so only members the
			// serializer writes carry into the independent copy.
			return Data.XmlSerializer<SearchEngineSettings>.ReadFromString(Data.XmlSerializer<SearchEngineSettings>.WriteToString(this, ""), "");
        }

	}
}
