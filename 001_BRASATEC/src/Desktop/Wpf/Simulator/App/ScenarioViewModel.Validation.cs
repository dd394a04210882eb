/*
 * Checks whether the current scenario and its products can be simulated, and turns each problem
 * into a readable message. FileIsValidForSimulationRun builds a scenario from the attribute info
 * and uses GetError for the label and product list. It then checks each product's label and
 * levels, and for randomized first choice it also checks for extrapolation. The helpers size range
 * searches, put messages about identical products into a shared concurrent bag, and build column
 * labels for sensitivity runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Prism.Mvvm;

using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Abstractions;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Desktop.Wpf.Simulator.App {
	internal partial class ScenarioViewModel : BindableBase {

		/// <summary>
		/// Returns true with errors left null when nothing is wrong. Otherwise it returns false
		/// with every collected message, so callers must check the result before reading errors.
		/// </summary>
		private bool FileIsValidForSimulationRun(out string[] errors) {
			errors = null;
			IConjointScenario scenario = ToScenario(AttributeInfo, false);

			//	hold the initial set of validation errors
			var errs = new List<String>();
			if (scenario == null) {
				errs.Add("A scenario and a stockpile must be loaded before a simulation can be run.");
			} else {
				//	validate the stockpile
				var error1 = this.GetError(new[] { "Label" });
				if (!String.IsNullOrEmpty(error1)) errs.Add(error1);
				var error2 = this.GetError(new[] { "Options" });
				if (!String.IsNullOrEmpty(error2)) errs.Add(error2);

				//	validate the scenario
				var bCheckForExtrapolation = SelectedSimulationMethod == SimulationMethod.RandomizedFirstChoice;
				for (int i = 0; i < scenario.Options.Count; i++) {
					var option = scenario.Options[i];
					// The product number shown to the user is the position of the row whose
					// LABEL@INTERNAL matches this option's label. If no row matches, the scenario
					// position is used instead, so index 2 gives "Product #3".
					var optionidx = this.Options.IndexOf(v => v.ContainsKey("LABEL@INTERNAL") && v["LABEL@INTERNAL"] != null && v["LABEL@INTERNAL"].Equals(option.Label));
					optionidx = (optionidx == -1 ? i : optionidx) + 1;
					if (string.IsNullOrEmpty(option.Label)) {
						// A missing label is reported only when at most two unlabelled products
						// have any level filled in. With three or more such products, none of them
						// gets this message.
						if (scenario.Options.Where(o => string.IsNullOrEmpty(o.Label) && o.Variables.Any(v => !string.IsNullOrEmpty(v))).Count() <= 2) {
							errs.Add($"Product #{optionidx} does not have a label.");
						}
					}
					// A level count that differs from the attribute count is reported the same way
					// as an empty level.
					if (option.Variables.Length != this.AttributeInfo.Count || option.Variables.Any(String.IsNullOrEmpty)) {
						errs.Add($"Product #{optionidx} contains an attribute with no level defined. If the attribute is not to include any level, please specify 'N/A'.");
					}
					// Extrapolation is checked only for randomized first choice, and only when the
					// level count matches, because the loop below indexes option values and
					// variables by attribute position.
					if (bCheckForExtrapolation && option.Variables.Length == this.AttributeInfo.Count) {
						var optionvalues = option.ToOptionValues(this.Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, true).AsArray();
						// A product with any range skips the extrapolation check entirely. Within
						// the loop, SOLVE attributes and empty levels are skipped one at a time.
						if (!optionvalues.Any(x => x.IsRange)) {
							for (int a = 0; a < this.AttributeInfo.Count; a++) {
								if (optionvalues[a].ExpressionType == "SOLVE") continue;
								if (String.IsNullOrEmpty(option.Variables[a])) continue;
								if (option.IsExtrapolated(a, this.Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture)) {
									errs.Add($"Product #{optionidx} has an extrapolated value for attribute '{this.AttributeInfo[a].Label}'.  Extrapolation is not permitted when running {this.SelectedSimulationMethod.ToDescription()}.");
								}
							}
						}
					}
				}
			}
			if (errs.Any()) {
				errors = errs.ToArray();
				return false;
			}

			return true;
		}
		/// <summary>
		/// The first problem with the named properties: a blank scenario label, or no products.
		/// </summary>
		private string GetError(IEnumerable<string> properties) {
			foreach (var property in properties) {
				if (property == nameof(Label) && String.IsNullOrWhiteSpace(Label)) return "The scenario label cannot be blank.";
				if (property == nameof(Options) && !Options.Any()) return "No products have been added.";
			}
			return null;
		}

		/// <summary>
		/// Multiplies together the value counts of every range across all products, so ranges of 3
		/// and 4 values give 12. Fixed values and empty ranges leave the total unchanged, and with
		/// no ranges the result is 1.
		/// </summary>
		private double CalculateSampleSize(BRASATEC.Analysis.Simulation.ScenarioOptionValue[][] optionvalues) {
			var samplesize = 1d;
			foreach (var optionvalue in optionvalues) {
				foreach (var val in optionvalue) {
					if (val.IsRange && val.Values != null && val.Values.Any()) samplesize *= val.Values.Count();
				}
			}
			return samplesize;
		}

		/// <summary>
		/// Compares product i only with later products, so each pair is reported once, using
		/// one-based numbers. Only pairs where neither product has a range are compared, value by
		/// value, and the loop stops at the first difference.
		/// </summary>
		void IdentifyDuplicate(int i, BRASATEC.Analysis.Simulation.ScenarioOptionValue[][] optionvalues, ConcurrentBag<string> duplicatewarnings) {
			var o1 = optionvalues[i];
			if (o1.All(v => !v.IsRange)) {
				for (var j = i + 1; j < optionvalues.Length; j++) {
					var o2 = optionvalues[j];
					if (!o2.Any(v => v.IsRange)) {
						//	compare every value
						var duplicates = true;
						for (var v = 0; duplicates && v < o1.Count(); v++) {
							if (o1[v].Value != o2[v].Value) {
								duplicates = false;
							}
						}
						if (duplicates) {
							duplicatewarnings.Add($"Products #{i + 1} and #{j + 1} are identical products.  Please review the product specifications.");
						}
					}
				}
			}
		}

		/// <summary>
		/// Compares a product that has at least one range with each later product that also has
		/// one. Range positions are compared with CompareTo on their value lists, and fixed
		/// positions are compared by Value.
		/// </summary>
		void IdentifyDuplicateWithRanges(int i, BRASATEC.Analysis.Simulation.ScenarioOptionValue[][] optionvalues, ConcurrentBag<string> duplicatewarnings) {
			var o1 = optionvalues[i];
			if (o1.Any(v => v.IsRange)) {
				for (var j = i + 1; j < optionvalues.Length; j++) {
					var o2 = optionvalues[j];
					if (!o2.All(v => !v.IsRange)) {
						//	compare every value
						var duplicates = true;
						for (var v = 0; duplicates && v < o1.Count(); v++) {
							if (o1[v].IsRange) {
								if (!o1[v].Values.CompareTo(o2[v].Values)) {
									duplicates = false;
								}
							} else if (o1[v].Value != o2[v].Value) {
								duplicates = false;
							}
						}
						if (duplicates) {
							duplicatewarnings.Add($"Products #{i + 1} and #{j + 1} have identical fixed attribute and range specifications.  You may wish to keep searched products mutually exclusive.  See the documentation for more information.");
						}
					}
				}
			}
		}

		#region Sensitivity Analysis

		/// <summary>
		/// Labels default to each run item's value as text.
		/// </summary>
		private IList<string> GetSensitivityColumnLabels(IList<ScenarioViewModel.SensitivityRunItem> senrunitems, IAttributeTable attinfo, IConjointScenario scenario, int att, bool singletable) {
			var labels = senrunitems.Select(x => x.Value.ToString()).ToList();
			if (attinfo[att].VariableType == BRASATEC.Data.VariableDataType.Categorical) {
				//	use the level labels where we know them
				var levellabels = new List<string>();
				// The level-label mapping is inverted so each value can find its label. Values
				// that have no label keep their number as text.
				IDictionary<double, string> mapping = attinfo.GetAttributeLevelLabelValueMapping(att).ToDictionary(k => k.Value, v => v.Key);
				foreach (var value in senrunitems.Select(x => x.Value)) {
					if (mapping.ContainsKey(value)) {
						levellabels.Add(mapping[value]);
					} else {
						levellabels.Add(value.ToString());
					}
				}
				labels = levellabels;
			}
			// With the parallel sensitivity method across several tables, numbered simulation labels
			// replace the value-based ones, keeping the same count.
			if (!singletable && scenario.Settings.SearchSettings.SensitivityMethod == SensitivityMethod.Parallel) {
				labels = Enumerable.Range(1, labels.Count()).Select(x => $"Simulation {x}").ToList();
			}
			return labels;
		}

		#endregion //	Sensitivity Analysis
	}
}
