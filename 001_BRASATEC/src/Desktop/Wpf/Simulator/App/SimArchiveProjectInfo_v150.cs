/*
 * Defines the v150 archive shape and upgrades v140 data with explicit casts. Compared with v140,
 * permissions, conditional prices, holdout tasks and design constraints move from their _pre150
 * types to current types, each through an explicit cast on that type. The project cast converts
 * every exercise via the nested cast, builds a new permissions manager and copies the settings
 * dictionary key by key.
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
	public class SimArchiveProjectInfo_v150
	{
		#region Properties

		public string ProjectLabel { get; set; }
		public bool HasDemographics { get; set; }
		public SimArchiveExerciseInfo[] Exercises { get; set; }
		public string SelectedExerciseLabel { get; set; }
		/// <summary>
		/// Unlike the earlier shapes, this holds a SimulatorPermissionsManager rather than the
		/// _pre150 permissions info.
		/// </summary>
		public SimulatorPermissionsManager Permissions { get; set; }
		public byte[] BrandingImage { get; set; }
		public Color BrandingColor { get; set; }
		public string ClientLicense { get; set; }
		public SerializableDictionary<string, string> AdditionalSettings { get; set; } = new SerializableDictionary<string, string>();

		#endregion

		#region Casting

		public static explicit operator SimArchiveProjectInfo_v150(SimArchiveProjectInfo_v140 source)
		{
			// Throws if source.Exercises is null; branding and license are assigned after the
			// initializer.
			var result = new SimArchiveProjectInfo_v150()
			{
				ProjectLabel = source.ProjectLabel,
				HasDemographics = source.HasDemographics,
				Exercises = source.Exercises.Select(x => (SimArchiveExerciseInfo)x).ToArray(),
				SelectedExerciseLabel = source.SelectedExerciseLabel
			};

			// Null permissions stay null; otherwise the v140 value is cast to
			// SimulatorPermissionsManager and passed to a new manager's constructor.
			if (source.Permissions != null)
				result.Permissions = new SimulatorPermissionsManager((SimulatorPermissionsManager)source.Permissions);

			result.BrandingImage = source.BrandingImage;
			result.BrandingColor = source.BrandingColor;
			result.ClientLicense = source.ClientLicense;

			// Replaces the initializer's dictionary; a null source leaves it empty, otherwise
			// every entry is copied.
			result.AdditionalSettings = new SerializableDictionary<string, string>();
			if (source.AdditionalSettings != null)
			{
				foreach (var key in source.AdditionalSettings.Keys)
					result.AdditionalSettings[key] = source.AdditionalSettings[key];
			}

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
			public Analysis.Simulation.Conjoint.ConditionalPriceInfo ConditionalPriceInfo { get; set; }
			public PricingInfo PricingInfo { get; set; }
			public HoldoutTaskInfo HoldoutTasks { get; set; }
			public DesignConstraintInfo DesignConstraints { get; set; }
			public SimArchiveUtilityRunInfo[] UtilityRuns { get; set; }
			public string SelectedUtilityRun { get; set; }
			public ConjointScenario[] Scenarios { get; set; }
			public SerializableDictionary<string, string> AdditionalSettings { get; set; }

			#endregion

			#region Cast

			/// <summary>
			/// ConditionalPriceInfo, HoldoutTasks and DesignConstraints go through explicit casts
			/// to the current types, while AttributeInfo and PricingInfo are assigned directly from
			/// the source.
			/// </summary>
			public static explicit operator SimArchiveExerciseInfo(SimArchiveProjectInfo_v140.SimArchiveExerciseInfo source)
			{
				var result = new SimArchiveExerciseInfo
				{
					SelectedUtilityRun = source.SelectedUtilityRun,
					AttributeInfo = source.AttributeInfo,
					ConditionalPriceInfo = (Analysis.Simulation.Conjoint.ConditionalPriceInfo)source.ConditionalPriceInfo,
					PricingInfo = source.PricingInfo,
					HoldoutTasks = (HoldoutTaskInfo)source.HoldoutTasks,
					Label = source.Label,
					NoneParameter = source.NoneParameter,
					DesignConstraints = (DesignConstraintInfo)source.DesignConstraints,
					Scenarios = source.Scenarios?.Select(x => new ConjointScenario
					{
						IncludeNoneOption = x.IncludeNoneOption,
						Label = x.Label,
						Options = x.Options.Select(y => new Analysis.Simulation.ScenarioOption
						{
							Label = y.Label,
							Variables = y.Variables.ToArray()
						}).ToArray(),
						Settings = x.Settings.Clone()
					}).ToArray(),
					AdditionalSettings = new SerializableDictionary<string, string>()
				};

				// Entries are copied into the new dictionary, so adding or removing keys in one
				// dictionary later does not change the other.
				if (source.AdditionalSettings != null)
				{
					foreach (var key in source.AdditionalSettings.Keys)
						result.AdditionalSettings[key] = source.AdditionalSettings[key];
				}

				// The utility run array is shared with the source.
				result.UtilityRuns = source.UtilityRuns;
				return result;
			}

			#endregion
		}

		#endregion
	}
}
