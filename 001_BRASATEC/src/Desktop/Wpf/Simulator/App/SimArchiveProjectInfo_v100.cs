/*
 * Holds a saved simulator project as plain settable properties with no logic: project label,
 * demographics flag, permissions, branding and license, plus an array of exercises. Each exercise
 * bundles its attribute table, conditional prices, holdout tasks, prohibitions, utility runs and
 * scenarios with a set of behavior flags.
 */
using BRASATEC.Analysis.Simulation.Conjoint;
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    public class SimArchiveProjectInfo_v100
    {
        public string ProjectLabel { get; set; }

        public bool HasDemographics { get; set; }

        public SimArchiveExerciseInfo[] Exercises { get; set; }

        public SimulatorPermissionsInfo_pre150 Permissions { get; set; }

        public byte[] BrandingImage { get; set; }

        /// <summary>
        /// Color is a struct, so an unset BrandingColor holds the default all-zero color rather
        /// than null.
        /// </summary>
        public System.Windows.Media.Color BrandingColor { get; set; }

        public string ClientLicense { get; set; }

        public class SimArchiveExerciseInfo
        {
            public string Label { get; set; }

            public BRASATEC.Data.Conjoint.AttributeTable AttributeInfo { get; set; }

            public bool NoneParameter { get; set; }

            public ConditionalPriceInfo_pre150 ConditionalPriceInfo { get; set; }

            public HoldoutTaskInfo_pre150 HoldoutTasks { get; set; }

            public ProhibitedCombinationInfo_pre150 Prohibitions { get; set; }

            /// <summary>
            /// No member records which of these runs is selected.
            /// </summary>
            public SimArchiveUtilityRunInfo[] UtilityRuns { get; set; }

            public ConjointScenario[] Scenarios { get; set; }

            public bool ShareRFCSettings { get; set; }

            public bool ShareSoPSettings { get; set; }

            public bool ShareExponent { get; set; }

            public bool ShowErrorForProhibitions { get; set; }

            public bool ExcludeProhibitionsFromSearch { get; set; }

            public bool ShowRFCAttributeCorrelatedErrorWarning { get; set; }
        }
    }
}
