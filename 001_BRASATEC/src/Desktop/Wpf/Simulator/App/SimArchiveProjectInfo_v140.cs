/*
 * Defines the v140 archive shape and upgrades v130 data with explicit casts for the project and
 * for each exercise. Settings dictionaries are copied entry by entry, and the v130 prohibition
 * info is wrapped in a new DesignConstraintInfo_pre150. The main work is rebuilding every
 * conditional price table: the exercise cast reads each source table, enumerates level tuples over
 * the table's attributes and writes a new table with a row for each enumerated tuple, filling gaps
 * with a placeholder adjustment. The result feeds the v150 cast.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Application;
using BRASATEC;
using BRASATEC.Analysis.Simulation;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using static BRASATEC.Extensions.Core.CollektionExtensions;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	public class SimArchiveProjectInfo_v140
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
		public SerializableDictionary<string, string> AdditionalSettings { get; set; } = new SerializableDictionary<string, string>();

		#endregion

		#region Casting

		public static explicit operator SimArchiveProjectInfo_v140(SimArchiveProjectInfo_v130 source)
		{
			var result = new SimArchiveProjectInfo_v140
			{
				ProjectLabel = source.ProjectLabel,
				HasDemographics = source.HasDemographics,
				Exercises = source.Exercises.Select(x => (SimArchiveExerciseInfo)x).ToArray(),
				SelectedExerciseLabel = source.SelectedExerciseLabel,
				Permissions = source.Permissions,
				BrandingImage = source.BrandingImage,
				BrandingColor = source.BrandingColor,
				ClientLicense = source.ClientLicense,
				AdditionalSettings = new SerializableDictionary<string, string>()
			};

			// A null source dictionary leaves the empty one from the initializer; otherwise every
			// key is copied with its value.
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
			public ConditionalPriceInfo_pre150 ConditionalPriceInfo { get; set; }
			public PricingInfo PricingInfo { get; set; }
			public HoldoutTaskInfo_pre150 HoldoutTasks { get; set; }
			public DesignConstraintInfo_pre150 DesignConstraints { get; set; }
			public SimArchiveUtilityRunInfo[] UtilityRuns { get; set; }
			public string SelectedUtilityRun { get; set; }
			public ConjointScenario[] Scenarios { get; set; }
			public SerializableDictionary<string, string> AdditionalSettings { get; set; }

			#endregion

			#region Cast

			public static explicit operator SimArchiveExerciseInfo(SimArchiveProjectInfo_v130.SimArchiveExerciseInfo source)
			{
				// ConditionalPriceInfo starts as a new object here and receives its tables from
				// the loop below.
				var result = new SimArchiveExerciseInfo
				{
					SelectedUtilityRun = source.SelectedUtilityRun,
					AttributeInfo = source.AttributeInfo,
					ConditionalPriceInfo = new ConditionalPriceInfo_pre150(),
					PricingInfo = source.PricingInfo,
					HoldoutTasks = source.HoldoutTasks,
					Label = source.Label,
					NoneParameter = source.NoneParameter,
					DesignConstraints = new DesignConstraintInfo_pre150() { ProhibitionInfo = source.Prohibitions },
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

				// calculate all level combinations and their price adjustments
				for (int index = 0; index < source.ConditionalPriceInfo.TableCount; ++index)
				{
					// These are placeholders only, needed because GetTable takes them by ref and
					// fills them with the table's settings, attribute ids, level tuples,
					// adjustments and labels.
					var neededPriceAdjustment = 0;
					var attrIds = new int[0];
					var levels = new int[0][];
					var priceAdjustment = new double[0];
					var label = new string[0];
					source.ConditionalPriceInfo.GetTable(index, ref neededPriceAdjustment, ref attrIds, ref levels, ref priceAdjustment, ref label);

					// number of levels (plus one) for each attribute of the table
					var tupleValues = new List<int>();

					// Each attribute contributes its level count plus one, so an attribute with 3
					// levels gives the value 4 to the enumerator; an id outside Attributes throws.
					foreach (var id in attrIds)
						tupleValues.Add(result.AttributeInfo.Attributes[id].Levels.Length + 1);

					var enumerator = CombinationEnumerator<int>.Create(tupleValues.ToArray());
					var tempLevels = new List<int[]>();
					var tempPriceAdjustment = new List<double>();
					var tempLabels = new List<string>();

					foreach (var tuple in enumerator.GetCombinations())
					{
						// Looks up the generated tuple among the stored level tuples; a match
						// keeps that row's price adjustment and label.
						var tempIndex = levels.IndexOf(t => t.CompareTo(tuple));
						if (tempIndex >= 0)
						{
							tempLevels.Add(tuple);
							tempPriceAdjustment.Add(priceAdjustment[tempIndex]);
							tempLabels.Add(label[tempIndex]);
						}
						else
						{
							// Tuples with no stored row are still added, with double.Epsilon as
							// the adjustment and an empty label, so the new table has one row for
							// each enumerated tuple.
							tempLevels.Add(tuple);
							tempPriceAdjustment.Add(double.Epsilon);
							tempLabels.Add(string.Empty);
						}
					}

					// SetTableEnabled uses the source index, which matches the table just added as
					// long as tables are appended in the loop's order.
					result.ConditionalPriceInfo.AddTable(neededPriceAdjustment, attrIds, tempLevels.ToArray(), tempPriceAdjustment.ToArray(), tempLabels.ToArray());
					result.ConditionalPriceInfo.SetTableEnabled(index, source.ConditionalPriceInfo.IsTableEnabled(index));
				}

				if (source.AdditionalSettings != null)
				{
					foreach (var key in source.AdditionalSettings.Keys)
						result.AdditionalSettings[key] = source.AdditionalSettings[key];
				}

				// Shared by reference with the source.
				result.UtilityRuns = source.UtilityRuns;
				return result;
			}

			#endregion
		}

		#endregion
	}
}
