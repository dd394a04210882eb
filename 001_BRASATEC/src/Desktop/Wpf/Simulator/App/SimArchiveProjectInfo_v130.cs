/*
 * Defines the v130 archive shape and converts v120 data into it with explicit casts at project and
 * exercise level. The project cast maps every exercise through the nested cast and then starts a
 * fresh AdditionalSettings dictionary that holds only a default Precision entry. The exercise cast
 * replaces the six boolean flags of v120 with string entries in its own AdditionalSettings,
 * rebuilds scenarios and assigns the remaining members directly from the source.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC;
using BRASATEC.Analysis.Simulation;
using System.Linq;
using System.Windows.Media;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	public class SimArchiveProjectInfo_v130
	{
		#region Properties

		public string ProjectLabel { get; set; }
		public bool HasDemographics { get; set; }
		public SimArchiveExerciseInfo[] Exercises { get; set; }
		public string SelectedExerciseLabel { get; set; }
		public SimulatorPermissionsInfo_pre150 Permissions { get; set; }
		public byte[] BrandingImage { get; set; }
		public Color BrandingColor { get; set; }
		public string ClientLicense { get; set; }
		/// <summary>
		/// Starts as an empty dictionary, so an instance created without the cast does not begin
		/// with null settings.
		/// </summary>
		public SerializableDictionary<string, string> AdditionalSettings { get; set; } = new SerializableDictionary<string, string>();

		#endregion

		#region Casting

		public static explicit operator SimArchiveProjectInfo_v130(SimArchiveProjectInfo_v120 source)
		{
			var result = new SimArchiveProjectInfo_v130
			{
				ProjectLabel = source.ProjectLabel,
				HasDemographics = source.HasDemographics
			};

			// Throws when source.Exercises is null; each element goes through the nested exercise
			// cast.
			result.Exercises = source.Exercises.Select(x => (SimArchiveExerciseInfo)x).ToArray();

			result.SelectedExerciseLabel = source.SelectedExerciseLabel;
			result.Permissions = source.Permissions;
			result.BrandingImage = source.BrandingImage;
			result.BrandingColor = source.BrandingColor;
			result.ClientLicense = source.ClientLicense;

			// v120 projects carry no settings dictionary, so the upgraded project gets exactly one
			// entry: Precision with the string value 2.
			result.AdditionalSettings = new SerializableDictionary<string, string>();
			result.AdditionalSettings["Precision"] = "2";

			return result;
		}

		#endregion

		#region Exercise Info

		public class SimArchiveExerciseInfo
		{
			#region Properties

			public string Label { get; set; }
			public AttributeTable AttributeInfo { get; set; }
			public bool NoneParameter { get; set; }
			public ConditionalPriceInfo_pre150 ConditionalPriceInfo { get; set; }
			public PricingInfo PricingInfo { get; set; }
			public HoldoutTaskInfo_pre150 HoldoutTasks { get; set; }
			public ProhibitedCombinationInfo_pre150 Prohibitions { get; set; }
			public SimArchiveUtilityRunInfo[] UtilityRuns { get; set; }
			public string SelectedUtilityRun { get; set; }
			public ConjointScenario[] Scenarios { get; set; }
			public SerializableDictionary<string, string> AdditionalSettings { get; set; }

			#endregion

			#region Cast

			public static explicit operator SimArchiveExerciseInfo(SimArchiveProjectInfo_v120.SimArchiveExerciseInfo source)
			{
				var result = new SimArchiveExerciseInfo
				{
					SelectedUtilityRun = source.SelectedUtilityRun,
					AttributeInfo = source.AttributeInfo,
					ConditionalPriceInfo = source.ConditionalPriceInfo,
					PricingInfo = source.PricingInfo,
					HoldoutTasks = source.HoldoutTasks,
					Label = source.Label,
					NoneParameter = source.NoneParameter,
					Prohibitions = source.Prohibitions
				};
				// Same rebuild as in the v120 cast: a null Scenarios stays null, options and their
				// Variables arrays are new, and Settings is cloned.
				result.Scenarios = source.Scenarios?.Select(x => new ConjointScenario
				{
					IncludeNoneOption = x.IncludeNoneOption,
					Label = x.Label,
					Options = x.Options.Select(y => new Analysis.Simulation.ScenarioOption
					{
						Label = y.Label,
						Variables = y.Variables.ToArray()
					}).ToArray(),
					Settings = x.Settings.Clone()
				}).ToArray();

				// Flags become strings through bool.ToString, so true is stored as True and false
				// as False; ShareReportingObjectives has no source flag and is always set to True.
				result.AdditionalSettings = new SerializableDictionary<string, string>();
				result.AdditionalSettings["ShareReportingObjectives"] = true.ToString();
				result.AdditionalSettings["ShareExponent"] = source.ShareExponent.ToString();
				result.AdditionalSettings["ShareSoPSettings"] = source.ShareSoPSettings.ToString();
				result.AdditionalSettings["ShareRFCSettings"] = source.ShareRFCSettings.ToString();
				result.AdditionalSettings["ShowErrorForProhibitions"] = source.ShowErrorForProhibitions.ToString();
				result.AdditionalSettings["ExcludeProhibitionsFromSearch"] = source.ExcludeProhibitionsFromSearch.ToString();
				result.AdditionalSettings["ShowRFCAttributeCorrelatedErrorWarning"] = source.ShowRFCAttributeCorrelatedErrorWarning.ToString();

				// Shared with the source by reference.
				result.UtilityRuns = source.UtilityRuns;
				return result;
			}

			#endregion
		}

		#endregion
	}
}
