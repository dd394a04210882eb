/*
 * Defines the v120 archive shape for a project and its exercises, and upgrades v101 data into it
 * through explicit cast operators. The project cast converts each exercise with the nested
 * exercise cast, so both run together in one conversion. Most members are assigned directly from
 * the source, while scenarios are rebuilt into new objects and pricing info is created afresh. The
 * result is the input that the v130 cast takes.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Analysis.Simulation;
using System.Linq;
using System.Windows.Media;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	public class SimArchiveProjectInfo_v120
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

		#endregion

		#region Casting

		/// <summary>
		/// Throws if source.Exercises is null, since Select is called on it directly; BrandingImage
		/// refers to the same byte array as the source.
		/// </summary>
		public static explicit operator SimArchiveProjectInfo_v120(SimArchiveProjectInfo_v101 source)
		{
			return new SimArchiveProjectInfo_v120()
			{
				ProjectLabel = source.ProjectLabel,
				HasDemographics = source.HasDemographics,
				Exercises = source.Exercises.Select(x => (SimArchiveExerciseInfo)x).ToArray(),
				SelectedExerciseLabel = source.SelectedExerciseLabel,
				Permissions = source.Permissions,
				BrandingImage = source.BrandingImage,
				BrandingColor = source.BrandingColor,
				ClientLicense = source.ClientLicense
			};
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

			// flags used to deserialize old projects
			public bool ShareRFCSettings { get; set; }
			public bool ShareSoPSettings { get; set; }
			public bool ShareExponent { get; set; }
			public bool ShowErrorForProhibitions { get; set; }
			public bool ExcludeProhibitionsFromSearch { get; set; }
			public bool ShowRFCAttributeCorrelatedErrorWarning { get; set; }

			#endregion

			#region Casting

			public static explicit operator SimArchiveExerciseInfo(SimArchiveProjectInfo_v101.SimArchiveExerciseInfo source)
			{
				// PricingInfo is not taken from the source: every exercise upgraded from v101 gets
				// a new instance from PricingInfo.CreateNew().
				var result = new SimArchiveExerciseInfo
				{
					SelectedUtilityRun = source.SelectedUtilityRun,
					AttributeInfo = source.AttributeInfo,
					ConditionalPriceInfo = source.ConditionalPriceInfo,
					PricingInfo = PricingInfo.CreateNew(),
					HoldoutTasks = source.HoldoutTasks,
					Label = source.Label,
					NoneParameter = source.NoneParameter,
					Prohibitions = source.Prohibitions
				};

				// A null Scenarios stays null; otherwise each scenario and option is a new object,
				// Variables is copied into a fresh array and Settings is cloned, while a null
				// Options or Variables inside would throw.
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

				// These six flags are kept as plain booleans here; the v130 cast turns them into
				// string entries of AdditionalSettings.
				result.ShareExponent = source.ShareExponent;
				result.ShareSoPSettings = source.ShareSoPSettings;
				result.ShareRFCSettings = source.ShareRFCSettings;
				result.ShowErrorForProhibitions = source.ShowErrorForProhibitions;
				result.ExcludeProhibitionsFromSearch = source.ExcludeProhibitionsFromSearch;
				result.ShowRFCAttributeCorrelatedErrorWarning = source.ShowRFCAttributeCorrelatedErrorWarning;

				// The utility run array is shared with the source object.
				result.UtilityRuns = source.UtilityRuns;
				return result;
			}

			#endregion
		}

		#endregion
	}
}
