/*
 * Holds compile-time constants for licensing identifiers and for the allowed ranges of search and
 * willingness-to-pay settings, where each numeric setting comes as a Default, Min and Max triple.
 * Because these are const fields, their values are copied into every compiled caller, so changing
 * one only takes effect in code rebuilt against it.
 */
namespace BRASATEC.Windows.Simulation.Conjoint {
    public static class LicensingConstants {
        public const string SimulatorProductID = "SIMS";
        public const string ClientSimBuilderProductID = "CLIENTSIMBLDRS";
        public const string DemoSizeID = "Demonstration";
        public const string StandardSizeID = "Standard";
        public const string AdvancedSizeID = "Advanced";
        public const string AcademicSizeID = "Academic";
        public const string AcademicResearchSizeID = "Academic Research";
        /// <summary>
        /// The integer sizes run 1 to 4 in an order different from the string IDs above (Advanced
        /// is 4, Academic is 2), and the demonstration size has no integer.
        /// </summary>
        public const int StandardSize = 1;
        public const int AcademicSize = 2;
        public const int AcademicResearchSize = 3;
        public const int AdvancedSize = 4;
    }

    /// <summary>
    /// None is 0, so an uninitialized field or default(ProjectDataSource) reads as None.
    /// </summary>
    enum ProjectDataSource { None, HbuFile, CsvFile, SimPackageFile, ExternalApplication }

    internal static class SearchLimits {
        // Grid limits
        public const int GridReplications_Default = 10;
        public const int GridReplications_Min = 1;
        public const int GridReplications_Max = 1000000;

        // Genetic parameters
        public const int GeneticMinGenerations_Default = 5;
        /// <summary>
        /// Minimum and maximum generations have separate ranges and nothing here ties them, so a
        /// minimum of 50 with a maximum of 10 lies within both ranges.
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
        /// This is on a 0 to 100 scale, so the default 0.5 means half a percent, whereas the
        /// mutation rate below uses 0 to 1, where 0.5 means half.
        /// </summary>
        public const double GeneticConvergenceImprovementPercent_Default = 0.5;
        public const double GeneticConvergenceImprovementPercent_Min = 0;
        public const double GeneticConvergenceImprovementPercent_Max = 100;

        public const int GeneticPopulationSize_Default = 300;
        public const int GeneticPopulationSize_Min = 25;
        public const int GeneticPopulationSize_Max = 1000;

        public const double GeneticMutationRate_Default = 0.5;
        public const double GeneticMutationRate_Min = 0;
        public const double GeneticMutationRate_Max = 1;

        public const int GeneticRandomSeed_Default = 1;
        public const int GeneticRandomSeed_Min = 0;
        public const int GeneticRandomSeed_Max = 10000;
    }
    
    internal static class WtpLimits {
        // Willingness to pay calculations parameters
        public const int NumberOfCompetitiveSets_Default = 1000;
        public const int NumberOfCompetitiveSets_Min = 1;
        public const int NumberOfCompetitiveSets_Max = 1000000;

        public const int BootstrapSamples_Default = 300;
        public const int BootstrapSamples_Min = 30;
        public const int BootstrapSamples_Max = 1000000;

        public const int CompetitiveSetsPerBootstrap_Default = 30;
        public const int CompetitiveSetsPerBootstrap_Min = 1;
        public const int CompetitiveSetsPerBootstrap_Max = 1000000;

        public const int RandomSeed_Default = 1;
        public const int RandomSeed_Min = 0;
        public const int RandomSeed_Max = 10000;

        /// <summary>
        /// The default equals the maximum, so the default count of 100 cannot be raised.
        /// </summary>
        public const int ExtrapolationAttemptCount_Default = 100;
        public const int ExtrapolationAttemptCount_Min = 1;
        public const int ExtrapolationAttemptCount_Max = 100;
    }

}
