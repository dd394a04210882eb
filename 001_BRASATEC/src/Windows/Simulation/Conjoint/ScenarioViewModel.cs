/*
 * Binds a conjoint scenario's simulation options to the UI and opens the dialogs that edit them.
 * The bool and enum properties write straight into the shared Settings object (or a backing field)
 * and mark the scenario dirty only when the value really changes. Most settings commands follow
 * one path: set the busy state, require a WindowAndProjectObject, work out a permission flag,
 * build a dialog view model from Settings or Exercise, show it, and write back only if the dialog
 * reports IsDirty. Several dialogs also store a sharing choice in Exercise.AdditionalSettings and
 * push their result to every scenario in the project. The last properties hold the simulation
 * output, graph availability and an Excel workbook.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;

using Prism.Commands;
using Prism.Mvvm;

using Infragistics.Documents.Excel;

using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Progress;

using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;

using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Demographics.Abstractions;

using BRASATEC.Desktop.Wpf.Data.Segmentation;

using BRASATEC.Extensions.Core;

namespace BRASATEC.Windows.Simulation.Conjoint
{
	internal partial class ScenarioViewModel : BindableBase
	{
		#region Method Properties

		/// <summary>
		/// Reads and writes Settings.SimulationMethod directly, so there is no separate field to
		/// keep in step; notification and the dirty flag fire only when the new value differs, so
		/// re-selecting the current method leaves the scenario clean.
		/// </summary>
		public SimulationMethod SelectedSimulationMethod
		{
			get => Settings.SimulationMethod;
			set
			{
				// Always true, so the OR below just sets IsDirty and can never clear a flag that
				// is already set; the same pattern repeats in every toggle in this file.
				bool isDirty = true;
				if (Settings.SimulationMethod != value)
				{
					Settings.SimulationMethod = value;
					RaisePropertyChanged();
					IsDirty |= isDirty;
				}
			}
		}
		public BasicCommand ShowSimMethodSettingsCommand { get; private set; }
		/// <summary>
		/// Opens the settings dialog for the selected simulation method; only RandomizedFirstChoice
		/// and ShareOfPreference have one, so any other method does nothing past the busy state and
		/// permission lookup.
		/// </summary>
		private void ShowSimMethodSettings(object parameter)
		{
			// Busy state is set before validation, so it is already on when the parameter check
			// throws.
			UIServices.SetBusyState();

			// The check sits outside the try, so a wrong or null parameter escapes as an
			// ArgumentException instead of reaching the error message box below.
			if (parameter == null || (parameter is WindowAndProjectObject) == false)
			{
				throw new ArgumentException();
			}

			WindowAndProjectObject parameterValue = parameter as WindowAndProjectObject;
			try
			{
				bool readOnly = false;

				if (_permissionsManager != null)
				{
					// Client mode starts as true, so a permissions manager of any type other than
					// SimulatorPermissionsManager is handled as if in client mode.
					bool inClientMode = true;
					var testPermissions = _permissionsManager as SimulatorPermissionsManager;
					if (testPermissions != null)
					{
						inClientMode = testPermissions.IsClientMode;
					}
					if (inClientMode)
					{
						readOnly = _permissionsManager[SimulatorPermission.SimulationMethod].HasPermission
						           && !_permissionsManager[SimulatorPermission.SimulationMethod].IsReadOnly;
					}
				}

				// The RFC dialog gets the attribute info, this scenario's RFC settings and two
				// flags read from the exercise's AdditionalSettings, with true passed as the
				// default for both.
				if (this.SelectedSimulationMethod == SimulationMethod.RandomizedFirstChoice)
				{
					//show rfc parameters
					RandomizedFirstChoiceSettingsViewModel settingsViewModel = RandomizedFirstChoiceSettingsViewModel
						.Create(this.AttributeInfo,
						Settings.RFCSettings,
						Exercise
						.AdditionalSettings.GetValueAsType<bool>("ShareRFCSettings", true),
						Exercise.AdditionalSettings.GetValueAsType<bool>("ShowRFCAttributeCorrelatedErrorWarning", true),
						readOnly
						);
					WindowViewLoadService.ShowWindow(settingsViewModel, true, parameterValue.Window);
					// Nothing is written back unless the dialog reports a change once ShowWindow
					// returns; an unchanged dialog leaves Settings and AdditionalSettings as they
					// were.
					if (settingsViewModel.IsDirty)
					{
						settingsViewModel.FromViewModel(Settings.RFCSettings);
						this.IsDirty = true;
						// Flags are stored as text through the invariant culture, giving "True" or
						// "False", so they read back the same whatever the user's culture is.
						Exercise.AdditionalSettings["ShareRFCSettings"] = settingsViewModel.ShareRFCSettings.ToString(CultureInfo.InvariantCulture);
						if (settingsViewModel.ShareRFCSettings)
						{
							// Each scenario in the project, this one too if it is in the list,
							// gets the result of Clone() on this scenario's RFC settings rather
							// than the same reference, and is marked dirty.
							foreach (ScenarioViewModel scenario in parameterValue.ProjectVM.Scenarios)
							{
								scenario.Settings.RFCSettings = Settings.RFCSettings.Clone();
								scenario.IsDirty = true;
							}
						}

						Exercise.AdditionalSettings["ShowRFCAttributeCorrelatedErrorWarning"] = settingsViewModel.ShowCorrelatedErrorWarning.ToString(CultureInfo.InvariantCulture);

						IsDirty |= settingsViewModel.IsDirty;
					}
				}
				else if (this.SelectedSimulationMethod == SimulationMethod.ShareOfPreference)
				{
					//show sop parameters
					ShareOfPreferenceSettingsViewModel settingsViewModel = new ShareOfPreferenceSettingsViewModel(Settings.SoPSettings,
						Exercise.AdditionalSettings.GetValueAsType<bool>("ShareSoPSettings", true), readOnly);
					WindowViewLoadService.ShowWindow(settingsViewModel, true, parameterValue.Window);
					if (settingsViewModel.IsDirty)
					{
						// Only the product limit switch and its value are copied into the existing
						// SoPSettings object; unlike the RFC branch there is no FromViewModel
						// call.
						Settings.SoPSettings.UseProductLimit = settingsViewModel.UseProductLimit;
						Settings.SoPSettings.ProductLimit = settingsViewModel.ProductLimit;
						this.IsDirty = true;
						Exercise.AdditionalSettings["ShareSoPSettings"] = settingsViewModel.ShareSettings.ToString(CultureInfo.InvariantCulture);
						if (settingsViewModel.ShareSettings)
						{
							// Sharing works as in the RFC branch: each project scenario receives a
							// Clone() of this scenario's SoP settings and is marked dirty.
							foreach (ScenarioViewModel scenario in parameterValue.ProjectVM.Scenarios)
							{
								scenario.Settings.SoPSettings = Settings.SoPSettings.Clone();
								scenario.IsDirty = true;
							}
						}
						IsDirty |= settingsViewModel.IsDirty;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		/// <summary>
		/// Stored inside Settings.SearchSettings, the same object the search dialogs below read and
		/// write.
		/// </summary>
		public SearchAlgorithm SelectedSearchAlgorithm
		{
			get => Settings.SearchSettings.SearchAlgorithm;
			set
			{
				bool isDirty = true;
				if (Settings.SearchSettings.SearchAlgorithm != value)
				{
					Settings.SearchSettings.SearchAlgorithm = value;
					RaisePropertyChanged();
					IsDirty |= isDirty;
				}
			}
		}
		public BasicCommand ShowSearchMethodSettingsCommand { get; private set; }
		/// <summary>
		/// Opens the dialog for the selected search algorithm: GoalRecommender and WillingnessToPay
		/// have their own dialogs, and every other algorithm uses the general search settings
		/// dialog.
		/// </summary>
		private void ShowSearchMethodSettings(object parameter)
		{
			UIServices.SetBusyState();

			if (parameter == null || (parameter is WindowAndProjectObject) == false)
			{
				throw new ArgumentException();
			}

			WindowAndProjectObject parameterValue = parameter as WindowAndProjectObject;
			try
			{
				bool readOnly = false;

				if (_permissionsManager != null)
				{
					bool inClientMode = true;
					var testPermissions = _permissionsManager as SimulatorPermissionsManager;
					if (testPermissions != null)
					{
						inClientMode = testPermissions.IsClientMode;
					}
					if (inClientMode)
					{
						readOnly = _permissionsManager[SimulatorPermission.RangeBehaviorSettings].HasPermission
						           && !_permissionsManager[SimulatorPermission.RangeBehaviorSettings].IsReadOnly;
					}
				}

				// Built once from the current products before branching, so the WTP checks and
				// both WTP and general dialogs see the scenario as it stands; it is built for
				// GoalRecommender too, and any exception from it is caught and shown below.
				ConjointScenario testScenario = ToScenario(AttributeInfo, false);

				if (this.SelectedSearchAlgorithm == SearchAlgorithm.GoalRecommender)
				{
					SensitivitySettingsViewModel settingsViewModel = SensitivitySettingsViewModel.Create(Settings.SearchSettings, readOnly);
					WindowViewLoadService.ShowWindow(settingsViewModel, true, parameterValue.Window);
					if (settingsViewModel.IsDirty)
					{
						settingsViewModel.FromViewModel(Settings.SearchSettings);
						this.IsDirty |= settingsViewModel.IsDirty;
					}
				}
				else if (this.SelectedSearchAlgorithm == SearchAlgorithm.WillingnessToPay)
				{
					// Checks the exercise's attributes; with no price attribute the user may jump
					// to the Attribute Information window, and the method returns either way
					// without opening the WTP dialog.
					if (!Exercise.AttributeInfo.Any(a => a.IsPrice))
					{
						if (MessageBox.Show(
								"Willingness to Pay requires at least one price attribute. Would you like to open the Attribute Information window to select price attributes?",
								"Willingness To Pay", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
						{
							parameterValue.ProjectVM.ShowAttributeInfoCommand.Execute(parameterValue.Window);
						}
						return;
					}

					// A scenario with zero options also stops here, since the WTP dialog is built
					// from those options.
					if (testScenario.Options.Length == 0)
					{
						MessageBox.Show("Willingness to Pay requires at least one product to be defined in the scenario.", "Willingness To Pay", MessageBoxButton.OK, MessageBoxImage.Information);
						return;
					}

					WtpSettingsViewModel settingsViewModel = new WtpSettingsViewModel(Settings.WtpSettings, testScenario.Options, Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, readOnly);
					// The WTP and general search dialogs also receive the project's
					// AdditionalSettings and the selected exercise label.
					WindowViewLoadService.ShowWindow(settingsViewModel, true, parameterValue.Window, _project.AdditionalSettings, parameterValue.ProjectVM.SelectedExerciseLabel);
					if (settingsViewModel.IsDirty)
					{
						// SaveSettings writes into the existing WtpSettings object; no other
						// scenario is touched by a WTP change.
						settingsViewModel.SaveSettings(Settings.WtpSettings);
						this.IsDirty |= settingsViewModel.IsDirty;
					}
				}
				else
				{
					// Any algorithm not matched above ends here, built from the exercise, the
					// scenario snapshot and the user's culture.
					SearchSettingsViewModel settingsViewModel = SearchSettingsViewModel.Create(Exercise, testScenario, GlobalApplicationProperties.AppSettings.CurrentCulture, readOnly);
					WindowViewLoadService.ShowWindow(settingsViewModel, true, parameterValue.Window, _project.AdditionalSettings, parameterValue.ProjectVM.SelectedExerciseLabel);
					if (settingsViewModel.IsDirty)
					{
						settingsViewModel.ToModel(Settings.SearchSettings);
						this.IsDirty |= settingsViewModel.IsDirty;

						//mark all scenarios in the project as changed
						foreach (ScenarioViewModel scenario in parameterValue.ProjectVM.Scenarios)
						{
							// Inside this branch IsDirty is already true, so each project scenario
							// is flagged changed even though only this scenario's SearchSettings
							// were written.
							scenario.IsDirty |= settingsViewModel.IsDirty;
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		#endregion

		#region Save Results Properties

		/// <summary>
		/// Backed by the _includenone field rather than by Settings, unlike the other toggles in
		/// this file.
		/// </summary>
		public bool IncludeNoneOption
		{
			get => _includenone;
			set
			{
				bool isDirty = true;
				if (value != _includenone)
				{
					_includenone = value;
					RaisePropertyChanged();
					IsDirty |= isDirty;
				}
			}
		}

		public BasicCommand MetricsSettingsCommand { get; private set; }

		/// <summary>
		/// Edits the reporting objectives, passing the current simulation method, the sharing flag
		/// and an optional market size from the exercise's user-defined variables.
		/// </summary>
		private void MetricsSettings(object parameter)
		{
			UIServices.SetBusyState();

			if (parameter == null || (parameter is WindowAndProjectObject) == false)
			{
				throw new ArgumentException();
			}

			WindowAndProjectObject parameterValue = parameter as WindowAndProjectObject;
			try
			{
				bool readOnly = false;

				if (_permissionsManager != null)
				{
					bool inClientMode = true;
					var testPermissions = _permissionsManager as SimulatorPermissionsManager;
					if (testPermissions != null)
					{
						inClientMode = testPermissions.IsClientMode;
					}

					if (inClientMode)
					{
						readOnly = _permissionsManager[SimulatorPermission.Metrics].HasPermission
						           && !_permissionsManager[SimulatorPermission.Metrics].IsReadOnly;
					}
				}

				string reservedMarketSizeVariable = Exercise.PricingInfo.UserDefinedVariables["Reserved_Market_Size"];
				double? marketSizeVariableValue = null;
				double result;
				// Parsed with the user's culture and NumberStyles.Number, which allows thousands
				// separators: "1,500.5" under an en-US culture becomes 1500.5. A null, blank or
				// non-numeric value fails TryParse and the market size stays null.
				if (double.TryParse(reservedMarketSizeVariable, NumberStyles.Number, GlobalApplicationProperties.AppSettings.CurrentCulture, out result))
				{
					marketSizeVariableValue = result;
				}

				ReportingMetricsViewModel viewModel = ReportingMetricsViewModel.Create(Settings.ReportObjectives, Settings.SimulationMethod, Exercise.AdditionalSettings.GetValueAsType<bool>("ShareReportingObjectives", true), marketSizeVariableValue, readOnly);
				WindowViewLoadService.ShowWindow(viewModel, true, parameterValue.Window);
				if (viewModel.IsDirty)
				{
					// ToModel's result replaces the objectives; shared scenarios each get Copy()
					// of it rather than this same reference.
					this.Settings.ReportObjectives = viewModel.ToModel();
					Exercise.AdditionalSettings["ShareReportingObjectives"] = viewModel.ShareSettings.ToString(CultureInfo.InvariantCulture);
					if (viewModel.ShareSettings)
					{
						foreach (ScenarioViewModel scenario in parameterValue.ProjectVM.Scenarios)
						{
							scenario.Settings.ReportObjectives = Settings.ReportObjectives.Copy();
							scenario.IsDirty = true;
						}
					}
					IsDirty |= viewModel.IsDirty;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		public BasicCommand NettedSharesCommand { get; private set; }
		/// <summary>
		/// Lets the user pick netted share variables from the labels of the scenario's current
		/// options; the dialog's set replaces Settings.NettedShareVariables only when it reports a
		/// change.
		/// </summary>
		private void NettedShares(object parameter)
		{
			UIServices.SetBusyState();

			if (parameter == null || (parameter is WindowAndProjectObject) == false)
			{
				throw new ArgumentException();
			}

			WindowAndProjectObject parameterValue = parameter as WindowAndProjectObject;
			try
			{
				bool readOnly = false;

				if (_permissionsManager != null)
				{
					bool inClientMode = true;
					var testPermissions = _permissionsManager as SimulatorPermissionsManager;
					if (testPermissions != null)
					{
						inClientMode = testPermissions.IsClientMode;
					}
					if (inClientMode)
					{
						readOnly = _permissionsManager[SimulatorPermission.NettedShares].HasPermission
						           && !_permissionsManager[SimulatorPermission.NettedShares].IsReadOnly;
					}
				}

				ConjointScenario currentScenario = ToScenario(AttributeInfo, false);

				NettedSharesViewModel viewModel = NettedSharesViewModel.Create(currentScenario.Options.Select(o => o.Label), currentScenario.Settings.NettedShareVariables, readOnly);
				WindowViewLoadService.ShowWindow(viewModel, true, parameterValue.Window);
				if (viewModel.IsDirty)
				{
					this.Settings.NettedShareVariables = viewModel.NettedShareVariables;
					IsDirty |= viewModel.IsDirty;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		/// <summary>
		/// Its WeightOptions supply the respondent weighting handed to the share adjustment dialog.
		/// </summary>
		public SegmentationViewModel SegmentationViewModel { get; private set; }

		/// <summary>
		/// Maps to UseMultistore in ExternalEffectsSettings, the same object whose
		/// MultiStoreSettings the command below replaces.
		/// </summary>
		public bool ApplyProductAvailability
		{
			get => Settings.ExternalEffectsSettings.UseMultistore;
			set
			{
				bool isDirty = true;
				if (value != Settings.ExternalEffectsSettings.UseMultistore)
				{
					Settings.ExternalEffectsSettings.UseMultistore = value;
					RaisePropertyChanged();
					IsDirty |= isDirty;
				}
			}
		}
		public BasicCommand MultistoreSettingsCommand { get; private set; }
		/// <summary>
		/// Product availability works per labelled product, so two guards run before any permission
		/// or dialog work.
		/// </summary>
		private void MultistoreSettings(object parameter)
		{
			UIServices.SetBusyState();

			if (parameter == null || (parameter is WindowAndProjectObject) == false)
			{
				throw new ArgumentException();
			}

			WindowAndProjectObject parameterValue = parameter as WindowAndProjectObject;
			try
			{
				// With zero options a warning is shown and the method returns.
				if (!Options.Any())
				{
					MessageBox.Show("The Product Availability settings require at least one product to be defined.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				// A label counts only when the option has the LABEL@INTERNAL key holding a
				// non-empty string; a value of another type fails the as-string cast and counts as
				// missing.
				if (!Options.All(o => o.ContainsKey("LABEL@INTERNAL") && !string.IsNullOrEmpty(o["LABEL@INTERNAL"] as string)))
				{
					MessageBox.Show("The Product Availability settings require all products to have labels.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				bool readOnly = false;
				if (_permissionsManager != null)
				{
					bool inClientMode = true;
					var testPermissions = _permissionsManager as SimulatorPermissionsManager;
					if (testPermissions != null)
					{
						inClientMode = testPermissions.IsClientMode;
					}
					if (inClientMode)
					{
						readOnly = _permissionsManager[SimulatorPermission.ProductAvailability].HasPermission
						           && !_permissionsManager[SimulatorPermission.ProductAvailability].IsReadOnly;
					}
				}

				// The dialog is built from this whole view model, and its ToModel result replaces
				// MultiStoreSettings in the external effects settings.
				MultistoreSettingsViewModel viewmodel = MultistoreSettingsViewModel.Create(this, readOnly);
				WindowViewLoadService.ShowWindow(viewmodel, true, parameterValue.Window);
				if (viewmodel.IsDirty)
				{
					Settings.ExternalEffectsSettings.MultiStoreSettings = viewmodel.ToModel();
					IsDirty |= viewmodel.IsDirty;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		/// <summary>
		/// Maps to UseProductAwareness; the command below writes the rest of the awareness settings
		/// into the same ExternalEffectsSettings object.
		/// </summary>
		public bool ApplyProductAwareness
		{
			get => Settings.ExternalEffectsSettings.UseProductAwareness;
			set
			{
				bool isDirty = true;
				if (value != Settings.ExternalEffectsSettings.UseProductAwareness)
				{
					Settings.ExternalEffectsSettings.UseProductAwareness = value;
					RaisePropertyChanged();
					IsDirty |= isDirty;
				}
			}
		}
		public BasicCommand ProductAwarenessSettingsCommand { get; private set; }
		/// <summary>
		/// Same product and label guards as product availability, but the messages use the
		/// Information icon; the dialog writes back through FromViewModel on
		/// ExternalEffectsSettings.
		/// </summary>
		private void ProductAwarenessSettings(object parameter)
		{
			UIServices.SetBusyState();

			if (parameter == null || (parameter is WindowAndProjectObject) == false)
			{
				throw new ArgumentException();
			}

			WindowAndProjectObject parameterValue = parameter as WindowAndProjectObject;
			try
			{
				if (!Options.Any())
				{
					MessageBox.Show("The Product Awareness settings require at least one product defined.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}
				if (!Options.All(o => o.ContainsKey("LABEL@INTERNAL") && !string.IsNullOrEmpty(o["LABEL@INTERNAL"] as string)))
				{
					MessageBox.Show("The Product Awareness settings require all products to have labels.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}

				bool readOnly = false;
				if (_permissionsManager != null)
				{
					bool inClientMode = true;
					var testPermissions = _permissionsManager as SimulatorPermissionsManager;
					if (testPermissions != null)
					{
						inClientMode = testPermissions.IsClientMode;
					}

					if (inClientMode)
					{
						readOnly = _permissionsManager[SimulatorPermission.ProductAwareness].HasPermission
						           && !_permissionsManager[SimulatorPermission.ProductAwareness].IsReadOnly;
					}
				}

				ProductAwarenessSettingsViewModel viewmodel = ProductAwarenessSettingsViewModel.Create(
					Exercise,
					this,
					readOnly);
				WindowViewLoadService.ShowWindow(viewmodel, true, parameterValue.Window);
				if (viewmodel.IsDirty)
				{
					viewmodel.FromViewModel(Settings.ExternalEffectsSettings);
					IsDirty |= viewmodel.IsDirty;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		/// <summary>
		/// Maps to UseShareAdjustment; its details are edited by the command below.
		/// </summary>
		public bool ApplyShareAdjustment
		{
			get => Settings.ExternalEffectsSettings.UseShareAdjustment;
			set
			{
				bool isDirty = true;
				if (value != Settings.ExternalEffectsSettings.UseShareAdjustment)
				{
					Settings.ExternalEffectsSettings.UseShareAdjustment = value;
					RaisePropertyChanged();
					IsDirty |= isDirty;
				}
			}
		}
		public BasicCommand ShareAdjustmentSettingsCommand { get; private set; }
		private void ShareAdjustmentSettings(object parameter)
		{
			UIServices.SetBusyState();

			if (parameter == null || (parameter is WindowAndProjectObject) == false)
			{
				throw new ArgumentException();
			}

			WindowAndProjectObject parameterValue = parameter as WindowAndProjectObject;
			try
			{
				if (!Options.Any())
				{
					MessageBox.Show("The Share Adjustment settings require at least one product defined.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				if (!Options.All(o => o.ContainsKey("LABEL@INTERNAL") && !string.IsNullOrEmpty(o["LABEL@INTERNAL"] as string)))
				{
					MessageBox.Show("The Share Adjustment settings require all products to have labels.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				var readOnly = false;
				if (_permissionsManager != null)
				{
					bool inClientMode = true;
					var testPermissions = _permissionsManager as SimulatorPermissionsManager;
					if (testPermissions != null)
					{
						inClientMode = testPermissions.IsClientMode;
					}
					if (inClientMode)
					{
						readOnly = _permissionsManager[SimulatorPermission.ShareAdjustment].HasPermission
						           && !_permissionsManager[SimulatorPermission.ShareAdjustment].IsReadOnly;
					}
				}

				// Weights stay null when there are no weight options or the checked option is
				// named "None".
				IRespondentWeightingProvider weights = null;
				if (SegmentationViewModel.WeightOptions != null && SegmentationViewModel.WeightOptions.Count > 0)
				{
					// Single throws if zero or more than one option is checked; that exception is
					// caught below and shown in the error box.
					var selectedWeight = SegmentationViewModel.WeightOptions.Single(v => v.IsChecked);
					if (!(selectedWeight.Name == "None"))
					{
						// The provider is built from the demographics provider, the checked
						// weight's name and the user's culture.
						weights = RespondentWeightingProvider.Create(_demographicProvider, SegmentationViewModel.WeightOptions.Single(v => v.IsChecked).Name, GlobalApplicationProperties.AppSettings.CurrentCulture);
					}
				}

				// The scenario passed here is built from Exercise.AttributeInfo, and the dialog
				// also gets the project's selected utility run.
				ShareAdjustmentSettingsViewModel viewmodel = ShareAdjustmentSettingsViewModel.Create(
					ToScenario(Exercise.AttributeInfo, false),
					Exercise,
					weights,
					parameterValue.ProjectVM.SelectedUtilityRun,
					readOnly);
				WindowViewLoadService.ShowWindow(viewmodel, true, parameterValue.Window);
				if (viewmodel.IsDirty)
				{
					viewmodel.FromViewModel(Settings.ExternalEffectsSettings);
					IsDirty |= viewmodel.IsDirty;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		public DelegateCommand<WindowAndProjectObject> ExponentSettingsCommand { get; private set; }
		/// <summary>
		/// Bound through a typed DelegateCommand, so there is no parameter check; a null argument
		/// fails inside the try when Window is read and ends in the error box.
		/// </summary>
		private void ExponentSettings(WindowAndProjectObject windowAndProjectObject)
		{
			UIServices.SetBusyState();

			try
			{
				bool readOnly = false;

				if (_permissionsManager != null)
				{
					bool inClientMode = true;
					var testPermissions = _permissionsManager as SimulatorPermissionsManager;
					if (testPermissions != null)
					{
						inClientMode = testPermissions.IsClientMode;
					}
					if (inClientMode)
					{
						readOnly = _permissionsManager[SimulatorPermission.Exponent].HasPermission
						           && !_permissionsManager[SimulatorPermission.Exponent].IsReadOnly;
					}
				}

				ExponentViewModel viewModel = ExponentViewModel.Create(Exercise.AdditionalSettings.GetValueAsType<bool>("ShareExponent", true),
					Settings.Exponent,
					readOnly);
				WindowViewLoadService.ShowWindow(viewModel, true, windowAndProjectObject.Window);
				if (viewModel.IsDirty)
				{
					// Converted with the user's culture; when Exponent holds text, "1,5" under a
					// comma-decimal culture gives 1.5, and a non-numeric entry throws, which the
					// catch shows.
					double exponentValue = Convert.ToDouble(viewModel.Exponent, GlobalApplicationProperties.AppSettings.CurrentCulture);
					// The sharing choice is saved even if the conversion above had failed it would
					// never be reached, so a bad exponent leaves the stored flag unchanged.
					Exercise.AdditionalSettings["ShareExponent"] = viewModel.ShareExponent.ToString(CultureInfo.InvariantCulture);
					// When shared, the value goes out only through SharedExponentChangedEvent and
					// this method sets neither Settings.Exponent nor IsDirty; when not shared,
					// only this scenario takes the value.
					if (viewModel.ShareExponent)
					{
						SystemEvents.Events.GetEvent<SharedExponentChangedEvent>().Publish(exponentValue);
					}
					else
					{
						this.Settings.Exponent = exponentValue;
						this.IsDirty = true;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		/// <summary>
		/// Same change-only pattern as the other toggles, on Settings.SaveIndividualResults.
		/// </summary>
		public bool SaveIndividualResults
		{
			get => Settings.SaveIndividualResults;
			set
			{
				bool isDirty = true;
				if (value != Settings.SaveIndividualResults)
				{
					Settings.SaveIndividualResults = value;
					RaisePropertyChanged();
					IsDirty |= isDirty;
				}
			}
		}

		#endregion

		public ProgressViewModel ProgressVM
		{
			get => _progressViewModel;
			// Prism's SetProperty raises PropertyChanged only when the new view model differs from
			// the stored one.
			set => SetProperty(ref _progressViewModel, value);
		}

		public SimulationResult SimulationResult
		{
			get
			{
				return _simulationresult;
			}
			set
			{
				// The previous result is disposed before the new one is stored, so any earlier
				// holder must not keep using it; assigning null just disposes and clears.
				if (_simulationresult != null)
				{
					_simulationresult.Dispose();
					_simulationresult = null;
				}
				_simulationresult = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// True as soon as ResultGraphs holds any non-null value, whatever it contains.
		/// </summary>
		public bool AnyGraphsAvailable => ResultGraphs != null;

		public bool ShowGraphPanel
		{
			get => _showgraphpanel;
			// Raises PropertyChanged on every assignment, even when the value is unchanged, and
			// does not touch IsDirty.
			set
			{
				_showgraphpanel = value;
				RaisePropertyChanged();
			}
		}

		public Workbook ResultsWorkbook
		{
			get => _resultsworkbook;
			// Same as ShowGraphPanel: every assignment notifies, and the workbook never marks the
			// scenario dirty.
			set
			{
				_resultsworkbook = value;
				RaisePropertyChanged();
			}
		}
	}

}
