using System.Linq;
using BRASATEC.Analysis.Simulation.Conjoint;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    public class SimArchiveProjectInfo_v101
    {
        public string ProjectLabel { get; set; }

        public bool HasDemographics { get; set; }

        public SimArchiveExerciseInfo[] Exercises { get; set; }

        /// <summary>
        /// Picks an exercise by its Label, so when labels repeat it cannot tell those exercises
        /// apart. After an upgrade from v100 it is null only when the project has no exercises.
        /// </summary>
        public string SelectedExerciseLabel { get; set; }

        public SimulatorPermissionsInfo_pre150 Permissions { get; set; }

        public byte[] BrandingImage { get; set; }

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

            public SimArchiveUtilityRunInfo[] UtilityRuns { get; set; }

            /// <summary>
            /// Null after an upgrade from v100, whether or not the old exercise had one chosen.
            /// </summary>
            public string SelectedUtilityRun { get; set; }

            public ConjointScenario[] Scenarios { get; set; }

            public bool ShareRFCSettings { get; set; }

            public bool ShareSoPSettings { get; set; }

            public bool ShareExponent { get; set; }

            public bool ShowErrorForProhibitions { get; set; }

            public bool ExcludeProhibitionsFromSearch { get; set; }

            public bool ShowRFCAttributeCorrelatedErrorWarning { get; set; }

            /// <summary>
            /// Required because old exercise infos are not upgradeable. ForcedChoice.SelectedUtilityRun can be null, for example, which does not happen with these new exercise infos.
            /// </summary>
            public static explicit operator SimArchiveExerciseInfo(SimArchiveProjectInfo_v100.SimArchiveExerciseInfo source)
            {
                // Every field is copied from the source except SelectedUtilityRun, which is always
                // left null so the upgraded exercise starts with no chosen run. Scenarios are
                // rebuilt as new ConjointScenario and ScenarioOption objects, so edits to the
                // upgraded project do not touch the source arrays; UtilityRuns and the attribute,
                // price, holdout and prohibition infos are assigned as the same references.
                return new SimArchiveExerciseInfo()
                {
                    SelectedUtilityRun = null, // This is important. There may already be one set, but, the way it worked for previous exercises was that it was not used for forced choice. In fact, the logic determined for all exercise types, which utility run should really be selected.
                    AttributeInfo = source.AttributeInfo,
                    ConditionalPriceInfo = source.ConditionalPriceInfo,
                    ExcludeProhibitionsFromSearch = source.ExcludeProhibitionsFromSearch,
                    HoldoutTasks = source.HoldoutTasks,
                    Label = source.Label,
                    NoneParameter = source.NoneParameter,
                    Prohibitions = source.Prohibitions,
                    Scenarios = source.Scenarios?.Select(x => new ConjointScenario()
                    {
                        IncludeNoneOption = x.IncludeNoneOption,
                        Label = x.Label,
                        Options = x.Options.Select(y => new BRASATEC.Analysis.Simulation.ScenarioOption()
                        {
                            Label = y.Label,
                            Variables = y.Variables.ToArray()
                        }).ToArray(),
                        Settings = x.Settings.Clone()
                    }).ToArray(),
                    ShareExponent = source.ShareExponent,
                    ShareSoPSettings = source.ShareSoPSettings,
                    ShareRFCSettings = source.ShareRFCSettings,
                    ShowErrorForProhibitions = source.ShowErrorForProhibitions,
                    ShowRFCAttributeCorrelatedErrorWarning = source.ShowRFCAttributeCorrelatedErrorWarning,
                    UtilityRuns = source.UtilityRuns
                };
            }
        }

        /// <summary>
        /// Required because old exercise infos are not upgradeable because they take in a list of exercise infos. This means it are not in-place replacements.
        /// </summary>
        public static explicit operator SimArchiveProjectInfo_v101(SimArchiveProjectInfo_v100 source)
        {
            // Upgrades a v100 project by converting each exercise in order through the explicit
            // exercise operator. Exercises must not be null here, since both Select and Length
            // read it. The selected exercise becomes the first exercise's label, or null when
            // there are no exercises; for example, exercises labelled "A" and "B" give
            // SelectedExerciseLabel "A".
            return new SimArchiveProjectInfo_v101()
            {
                ProjectLabel = source.ProjectLabel,
                HasDemographics = source.HasDemographics,
                Exercises = source.Exercises.Select(x => (SimArchiveExerciseInfo)x).ToArray(),
                SelectedExerciseLabel = source.Exercises.Length > 0 ? source.Exercises[0].Label : null,
                Permissions = source.Permissions,
                BrandingImage = source.BrandingImage,
                BrandingColor = source.BrandingColor,
                ClientLicense = source.ClientLicense
            };
        }
    }
}
