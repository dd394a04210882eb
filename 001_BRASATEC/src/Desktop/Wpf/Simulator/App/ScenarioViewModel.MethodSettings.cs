/*
 * Hosts one scenario's settings dialogs and result-display state. Each dialog handler follows the
 * same path: mark the UI busy, reject a null argument, work out a read-only flag from the
 * permissions manager, build a dialog view model from the current settings, show it modally, and
 * copy the edits back only if the dialog reports IsDirty. Some handlers also write a Share… flag
 * into Exercise.AdditionalSettings and push copies of the settings to every scenario in the
 * project. The simple properties change one field of Settings, raise a change notification and set
 * IsDirty. Any exception thrown inside a handler's try block is shown in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using Infra = Infragistics.Controls.Grids;
using System.Windows.Controls;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Events;
using BRASATEC.Extensions.Core;
using Application_ = BRASATEC.Desktop.Wpf.Application;

using Analysis_ = BRASATEC.Analysis.Simulation.Conjoint;
using Attributes_ = BRASATEC.Data.Conjoint.Attributes;
using System.Globalization;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Desktop.Wpf.Data.CSVUtilities;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    // Place all scenario specific code in this class. Do not scatter scenario code all over ProjectViewModel.cs.
    internal partial class ScenarioViewModel : BindableBase
    {
        # region Simulation Settings
        /// <summary>
        /// Opens the settings dialog for the scenario's current simulation method. Only
        /// RandomizedFirstChoice and ShareOfPreference have a dialog here; for any other method
        /// nothing is shown. SetBusyState runs before the null check, and the ArgumentException is
        /// thrown outside the try block, so it reaches the caller instead of a message box.
        /// </summary>
        private void ShowSimMethodSettings(WindowAndProjectObject wapObject)
        {
            Application_::UIServices.SetBusyState();
            if (wapObject == null)
            {
                throw new ArgumentException();
            }

            try
            {
                // The flag is true only when a permissions manager exists, the client-mode check
                // passes, and the SimulationMethod permission has Item1 true and Item2 false. For
                // a manager of any other type the permission is always checked. With no manager
                // the dialog is editable.
                bool simmethodReadyOnly = false;
                if (_permissionsManager != null)
                {
                    bool isMaster = true;
                    if (_permissionsManager is SimulatorPermissionsManager)
                    {
                        isMaster = ((SimulatorPermissionsManager)_permissionsManager).IsClientMode;
                    }
                    if (isMaster)
                    {
                        simmethodReadyOnly = _permissionsManager[SimulatorPermission.SimulationMethod].Item1 && !_permissionsManager[SimulatorPermission.SimulationMethod].Item2;
                    }
                }

                if (SelectedSimulationMethod == Analysis_::SimulationMethod.RandomizedFirstChoice)
                {
                    // Both sharing flags are read from the exercise's AdditionalSettings with true
                    // as the default, so a new exercise starts with sharing and the warning
                    // switched on.
                    RandomizedFirstChoiceSettingsViewModel randomizedFirstChoiceSettingsView = RandomizedFirstChoiceSettingsViewModel.Create(AttributeInfo, Settings.RFCSettings, Exercise.AdditionalSettings.GetValueAsType<bool>("ShareRFCSettings", true), Exercise.AdditionalSettings.GetValueAsType<bool>("ShowRFCAttributeCorrelatedErrorWarning", true), simmethodReadyOnly);

                    // The window is modal, so the dirty check below runs only after the user
                    // closes the dialog.
                    Application_::WindowViewLoadService.ShowWindow(randomizedFirstChoiceSettingsView, true, wapObject.Window);
                    if (randomizedFirstChoiceSettingsView.IsDirty)
                    {
                        // FromViewModel writes the dialog's values into this scenario's RFC
                        // settings object. This has to happen before the loop below clones that
                        // object.
                        randomizedFirstChoiceSettingsView.FromViewModel(Settings.RFCSettings);
                        IsDirty = true;
                        // The flag is stored as text in InvariantCulture ("True" or "False"), so
                        // it reads back the same whatever culture the user runs.
                        Exercise.AdditionalSettings["ShareRFCSettings"] = randomizedFirstChoiceSettingsView.ShareRFCSettings.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        if (randomizedFirstChoiceSettingsView.ShareRFCSettings)
                        {
                            // When sharing is on, each scenario in the project is assigned
                            // Settings.RFCSettings.Clone() and marked dirty. Scenarios are given a
                            // clone rather than this scenario's object.
                            foreach (ScenarioViewModel scenarioVM in wapObject.ProjectVM.Scenarios)
                            {
                                scenarioVM.Settings.RFCSettings = Settings.RFCSettings.Clone();
                                scenarioVM.IsDirty = true;
                            }
                        }
                        Exercise.AdditionalSettings["ShowRFCAttributeCorrelatedErrorWarning"] = randomizedFirstChoiceSettingsView.ShowCorrelatedErrorWarning.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        IsDirty |= randomizedFirstChoiceSettingsView.IsDirty;

                    }
                }
                else if (SelectedSimulationMethod == Analysis_::SimulationMethod.ShareOfPreference)
                {
                    // Only UseProductLimit and ProductLimit are copied back below, so those are
                    // the only share-of-preference values this dialog can change.
                    ShareOfPreferenceSettingsViewModel soPsettingsViewModel = new ShareOfPreferenceSettingsViewModel(Settings.SoPSettings, Exercise.AdditionalSettings.GetValueAsType<bool>("ShareSoPSettings", true), simmethodReadyOnly);
                    Application_::WindowViewLoadService.ShowWindow(soPsettingsViewModel, true, wapObject.Window);
                    if (soPsettingsViewModel.IsDirty)
                    {
                        Settings.SoPSettings.UseProductLimit = soPsettingsViewModel.UseProductLimit;
                        Settings.SoPSettings.ProductLimit = soPsettingsViewModel.ProductLimit;
                        IsDirty = true;
                        Exercise.AdditionalSettings["ShareSoPSettings"] = soPsettingsViewModel.ShareSettings.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // Same sharing pattern as the RFC branch: each scenario in the project
                        // gets a clone of this scenario's SoP settings and is marked dirty.
                        if (soPsettingsViewModel.ShareSettings)
                        {
                            foreach (ScenarioViewModel scenarioVM in wapObject.ProjectVM.Scenarios)
                            {
                                scenarioVM.Settings.SoPSettings = Settings.SoPSettings.Clone();
                                scenarioVM.IsDirty = true;
                            }
                        }
                        IsDirty |= soPsettingsViewModel.IsDirty;
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion

        #region Search Settings
        /// <summary>
        /// Reads and writes Settings.SearchSettings directly. The setter does nothing when the
        /// value is unchanged, so reselecting the same algorithm does not mark the scenario dirty.
        /// </summary>
        public Analysis_::SearchAlgorithm SelectedSearchAlgorithm
        {
            get
            {
                return Settings.SearchSettings.SearchAlgorithm;
            }
            set
            {
                if (Settings.SearchSettings.SearchAlgorithm != value)
                {
                    Settings.SearchSettings.SearchAlgorithm = value;
                    this.RaisePropertyChanged(nameof(SelectedSearchAlgorithm));
                    IsDirty = true;
                }
            }
        }

        public DelegateCommand<WindowAndProjectObject> ShowSearchMethodSettingsCommand { get; private set; }
        /// <summary>
        /// Opens the dialog for the selected search algorithm. There are three paths: Sensitivity,
        /// WillingnessToPay, and a general search dialog for every other value. The read-only flag
        /// uses the RangeBehaviorSettings permission under the same rules as the simulation method
        /// dialog.
        /// </summary>
        private void ShowSearchMethodSettings(WindowAndProjectObject wapObject)
        {
            Application_::UIServices.SetBusyState();
            if (wapObject == null)
            {
                throw new ArgumentException();
            }

            try
            {
                bool searchmethodReadyOnly = false;
                if (_permissionsManager != null)
                {
                    bool isMaster = true;
                    if (_permissionsManager is SimulatorPermissionsManager)
                    {
                        isMaster = ((SimulatorPermissionsManager)_permissionsManager).IsClientMode;
                    }
                    if (isMaster)
                    {
                        searchmethodReadyOnly = _permissionsManager[SimulatorPermission.RangeBehaviorSettings].Item1 && !_permissionsManager[SimulatorPermission.RangeBehaviorSettings].Item2;
                    }
                }
                // The scenario is built from the current attribute info before the branch is
                // chosen. The willingness-to-pay and general branches use it, and the Sensitivity
                // branch ignores it.
                ConjointScenario scenario = this.ToScenario(this.AttributeInfo, false);
                if (SelectedSearchAlgorithm == BRASATEC.Analysis.Simulation.Conjoint.SearchAlgorithm.Sensitivity)
                {
                    SensitivitySettingsViewModel sensitivitySettingsViewModel = SensitivitySettingsViewModel.Create(Settings.SearchSettings, searchmethodReadyOnly);
                    Application_::WindowViewLoadService.ShowWindow(sensitivitySettingsViewModel, true, wapObject.Window);
                    if (sensitivitySettingsViewModel.IsDirty)
                    {
                        // The sensitivity dialog writes its values straight into
                        // Settings.SearchSettings. Nothing is copied to other scenarios.
                        sensitivitySettingsViewModel.FromViewModel(Settings.SearchSettings);
                        IsDirty |= sensitivitySettingsViewModel.IsDirty;
                    }
                }
                else if (SelectedSearchAlgorithm == BRASATEC.Analysis.Simulation.Conjoint.SearchAlgorithm.WillingnessToPay)
                {
                    // Willingness to pay needs at least one price attribute. If there is none, the
                    // user may open the attribute information window. Either way the method
                    // returns without showing the WTP dialog, so the user has to start it again
                    // after setting a price attribute.
                    bool hasPriceAttributes = Exercise.AttributeInfo.Attributes.Any(a => a.IsPrice);
                    if (hasPriceAttributes == false)
                    {
                        MessageBoxResult mbr = System.Windows.MessageBox.Show("Willingness to Pay requires at least one price attribute. Would you like to open the Attribute Information window to select price attributes?", "Willingness To Pay", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (mbr == MessageBoxResult.Yes)
                        {
                            wapObject.ProjectVM.ShowAttributeInfoCommand.Execute(wapObject.Window);
                        }
                        return;
                    }
                    // A scenario whose Options array is empty is also refused here, before any
                    // dialog view model is built.
                    if (scenario.Options.Length == 0)
                    {
                        System.Windows.MessageBox.Show("Willingness to Pay requires at least one product to be defined in the scenario.", "Willingness To Pay", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    WtpSettingsViewModel wtpSettingsViewModel = new WtpSettingsViewModel(Settings.WtpSettings, scenario.Options, Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, searchmethodReadyOnly);
                    // Unlike the other dialogs, the project's AdditionalSettings and the selected
                    // exercise label are also passed to ShowWindow.
                    Application_::WindowViewLoadService.ShowWindow(wtpSettingsViewModel, true, wapObject.Window, _project.AdditionalSettings, wapObject.ProjectVM.SelectedExerciseLabel);
                    if (wtpSettingsViewModel.IsDirty)
                    {
                        wtpSettingsViewModel.SaveSettings(Settings.WtpSettings);
                        IsDirty |= wtpSettingsViewModel.IsDirty;
                    }
                }
                else
                {
                    SearchSettingsViewModel searchsettingsview = SearchSettingsViewModel.Create(Exercise, scenario, GlobalApplicationProperties.AppSettings.CurrentCulture, searchmethodReadyOnly);
                    Application_::WindowViewLoadService.ShowWindow(searchsettingsview, true, wapObject.Window, _project.AdditionalSettings, wapObject.ProjectVM.SelectedExerciseLabel);
                    if (searchsettingsview.IsDirty)
                    {
                        // ToModel writes only into this scenario's SearchSettings.
                        searchsettingsview.ToModel(Settings.SearchSettings);
                        IsDirty |= searchsettingsview.IsDirty;

                        // Every scenario in the project is marked dirty, but none of them has its
                        // search settings copied. Only the dirty flags spread.
                        foreach (var scenarioVM in wapObject.ProjectVM.Scenarios)
                        {
                            scenarioVM.IsDirty |= searchsettingsview.IsDirty;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// The backing field _includenone is declared outside this file. A change raises a
        /// notification and sets IsDirty, and setting the same value does nothing.
        /// </summary>
        public bool IncludeNoneOption
        {
            get
            {
                return _includenone;
            }

            set
            {
                if (value != _includenone)
                {
                    _includenone = value;
                    this.RaisePropertyChanged(nameof(IncludeNoneOption));
                    IsDirty = true;
                }
            }
        }
        #endregion

        #region reporting settings

        public DelegateCommand<WindowAndProjectObject> MetricsSettingsCommand { get; private set; }
        /// <summary>
        /// Opens the reporting metrics dialog. Its read-only flag comes from the Metrics
        /// permission, and it optionally shares the resulting objectives across all scenarios.
        /// </summary>
        private void MetricsSettings(WindowAndProjectObject wapObject)
        {
            Application_::UIServices.SetBusyState();
            if (wapObject == null)
            {
                throw new ArgumentException();
            }

            try
            {
                bool metricsReadyOnly = false;
                if (_permissionsManager != null)
                {
                    bool isMaster = true;
                    if (_permissionsManager is SimulatorPermissionsManager)
                    {
                        isMaster = ((SimulatorPermissionsManager)_permissionsManager).IsClientMode;
                    }
                    if (isMaster)
                    {
                        metricsReadyOnly = _permissionsManager[SimulatorPermission.Metrics].Item1 && !_permissionsManager[SimulatorPermission.Metrics].Item2;
                    }
                }

                // The market size is stored as text in the pricing info's user-defined variables
                // under a reserved key.
                string marketSizeString = Exercise.PricingInfo.UserDefinedVariables["Reserved_Market_Size"];
                double? marketSize = null;

                double parsedMarketSize;
                // The text is parsed with the user's current culture and NumberStyles.Number,
                // which accepts group separators and a decimal separator. For example,
                // "1,250,000.5" parses to 1250000.5 under an en-US culture. If parsing fails,
                // marketSize stays null rather than becoming 0.
                if (double.TryParse(marketSizeString, System.Globalization.NumberStyles.Number, GlobalApplicationProperties.AppSettings.CurrentCulture, out parsedMarketSize))
                {
                    marketSize = parsedMarketSize;
                }

                ReportingMetricsViewModel vm = new ReportingMetricsViewModel(Settings.ReportObjectives, Settings.SimulationMethod, Exercise.AdditionalSettings.GetValueAsType<bool>("ShareReportingObjectives", true), marketSize, metricsReadyOnly);

                Application_::WindowViewLoadService.ShowWindow(vm, true, wapObject.Window);
                if (vm.IsDirty)
                {
                    // ToModel returns a new objectives object that replaces
                    // Settings.ReportObjectives. The sharing loop below must run after this
                    // assignment so that it copies the new objectives.
                    Settings.ReportObjectives = vm.ToModel();
                    Exercise.AdditionalSettings["ShareReportingObjectives"] = vm.ShareSettings.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    if (vm.ShareSettings)
                    {
                        foreach (ScenarioViewModel scenarioVM in wapObject.ProjectVM.Scenarios)
                        {
                            // Here the shared copy comes from Copy() where the other dialogs use
                            // Clone(). Each scenario, including any matching this one, is assigned
                            // that copy and marked dirty.
                            scenarioVM.Settings.ReportObjectives = Settings.ReportObjectives.Copy();
                            scenarioVM.IsDirty = true;
                        }
                    }
                    IsDirty |= vm.IsDirty;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }
        }

        public DelegateCommand<WindowAndProjectObject> NettedSharesCommand { get; private set; }
        /// <summary>
        /// Edits the netted-share variables. The dialog lists the labels of the scenario's options.
        /// </summary>
        private void NettedShares(WindowAndProjectObject wapObject)
        {
            Application_::UIServices.SetBusyState();
            if (wapObject == null)
            {
                throw new ArgumentException();
            }

            try
            {

                bool nettedShareReadyOnly = false;

                if (_permissionsManager != null)
                {
                    bool isMaster = true;
                    if (_permissionsManager is SimulatorPermissionsManager)
                    {
                        isMaster = ((SimulatorPermissionsManager)_permissionsManager).IsClientMode;
                    }
                    if (isMaster)
                    {
                        nettedShareReadyOnly = _permissionsManager[SimulatorPermission.NettedShares].Item1 && !_permissionsManager[SimulatorPermission.NettedShares].Item2;
                    }
                }

                // The existing variables shown in the dialog come from this freshly built
                // scenario's settings, but the edited result is assigned to this view model's
                // Settings.NettedShareVariables.
                ConjointScenario scenario = this.ToScenario(this.AttributeInfo, false);
                NettedSharesViewModel nettedSharesView = NettedSharesViewModel.Create(scenario.Options.Select(o => o.Label), scenario.Settings.NettedShareVariables, nettedShareReadyOnly);
                Application_::WindowViewLoadService.ShowWindow(nettedSharesView, true, wapObject.Window);
                if (nettedSharesView.IsDirty)
                {
                    // The dialog's collection is assigned directly rather than copied.
                    Settings.NettedShareVariables = nettedSharesView.NettedShareVariables;
                    IsDirty |= nettedSharesView.IsDirty;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        #endregion

        # region Segmentation Settings
        public SegmentMenuToolViewModel SegmentationViewModel { get; private set; }
        #endregion

        #region External Reality Settings
        /// <summary>
        /// Reads and writes ExternalEffectsSettings.UseMultistore. Any actual change sets IsDirty
        /// to true.
        /// </summary>
        public bool ApplyProductAvailability
        {
            get
            {
                return Settings.ExternalEffectsSettings.UseMultistore;
            }

            set
            {
                if (value != Settings.ExternalEffectsSettings.UseMultistore)
                {
                    Settings.ExternalEffectsSettings.UseMultistore = value;
                    this.RaisePropertyChanged(nameof(ApplyProductAvailability));
                    IsDirty |= true;
                }
            }
        }

        public DelegateCommand<WindowAndProjectObject> MultistoreSettingsCommand { get; private set; }
        /// <summary>
        /// Opens the product availability dialog. Two checks on Options come first, and each
        /// returns after a message without reading permissions.
        /// </summary>
        private void MultistoreSettings(WindowAndProjectObject wapObject)
        {
            Application_::UIServices.SetBusyState();

            if (wapObject == null)
            {
                throw new ArgumentException();
            }

            try
            {
                if (!Options.Any())
                {
                    System.Windows.MessageBox.Show("The Product Availability settings require at least one product to be defined.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // Every option needs a non-empty string under "LABEL@INTERNAL". Because of the
                // as-string cast, a key that holds a non-string value counts the same as a missing
                // label.
                if (!Options.All(o => o.ContainsKey("LABEL@INTERNAL") && !string.IsNullOrEmpty(o["LABEL@INTERNAL"] as string)))
                {
                    System.Windows.MessageBox.Show("The Product Availability settings require all products to have labels.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                bool studyAvailabilityReadyOnly = false;
                if (_permissionsManager != null)
                {
                    bool isMaster = true;
                    if (_permissionsManager is SimulatorPermissionsManager)
                    {
                        isMaster = ((SimulatorPermissionsManager)_permissionsManager).IsClientMode;
                    }
                    if (isMaster)
                    {
                        studyAvailabilityReadyOnly = _permissionsManager[SimulatorPermission.ProductAvailability].Item1 && !_permissionsManager[SimulatorPermission.ProductAvailability].Item2;
                    }
                }

                // The dialog view model is built from this whole scenario view model, and its
                // ToModel result replaces MultiStoreSettings outright.
                MultistoreSettingsViewModel vm = MultistoreSettingsViewModel.Create(this, studyAvailabilityReadyOnly);
                Application_::WindowViewLoadService.ShowWindow(vm, true, wapObject.Window);
                if (vm.IsDirty)
                {
                    Settings.ExternalEffectsSettings.MultiStoreSettings = vm.ToModel();
                    IsDirty |= vm.IsDirty;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }
        }

        /// <summary>
        /// Reads and writes ExternalEffectsSettings.UseProductAwareness. Any actual change sets
        /// IsDirty to true.
        /// </summary>
        public bool ApplyProductAwareness
        {
            get
            {
                return Settings.ExternalEffectsSettings.UseProductAwareness;
            }

            set
            {
                if (value != Settings.ExternalEffectsSettings.UseProductAwareness)
                {
                    Settings.ExternalEffectsSettings.UseProductAwareness = value;
                    this.RaisePropertyChanged(nameof(ApplyProductAwareness));
                    IsDirty |= true;
                }
            }
        }

        public DelegateCommand<WindowAndProjectObject> ProductAwarenessSettingsCommand { get; private set; }
        /// <summary>
        /// Opens the product awareness dialog after the same product and label checks as product
        /// availability. Its read-only flag comes from the ProductAwareness permission.
        /// </summary>
        private void ProductAwarenessSettings(WindowAndProjectObject wapObject)
        {
            Application_::UIServices.SetBusyState();
            if (wapObject == null)
            {
                throw new ArgumentException();
            }

            try
            {
                if (!Options.Any())
                {
                    System.Windows.MessageBox.Show("The Product Awareness settings require at least one product defined.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (!Options.All(o => o.ContainsKey("LABEL@INTERNAL") && !string.IsNullOrEmpty(o["LABEL@INTERNAL"] as string)))
                {
                    System.Windows.MessageBox.Show("The Product Awareness settings require all products to have labels.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                bool awarenessSettingsReadyOnly = false;
                if (_permissionsManager != null)
                {
                    bool isMaster = true;
                    if (_permissionsManager is SimulatorPermissionsManager)
                    {
                        isMaster = ((SimulatorPermissionsManager)_permissionsManager).IsClientMode;
                    }
                    if (isMaster)
                    {
                        awarenessSettingsReadyOnly = _permissionsManager[SimulatorPermission.ProductAwareness].Item1 && !_permissionsManager[SimulatorPermission.ProductAwareness].Item2;
                    }
                }

                ProductAwarenessSettingsViewModel settingsvm = ProductAwarenessSettingsViewModel.Create(Exercise, this, awarenessSettingsReadyOnly);
                Application_::WindowViewLoadService.ShowWindow(settingsvm, true, wapObject.Window);
                if (settingsvm.IsDirty)
                {
                    // FromViewModel writes into the whole ExternalEffectsSettings object, not into
                    // a sub-object.
                    settingsvm.FromViewModel(Settings.ExternalEffectsSettings);
                    IsDirty |= settingsvm.IsDirty;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }
        }

        /// <summary>
        /// Reads and writes ExternalEffectsSettings.UseShareAdjustment. Any actual change sets
        /// IsDirty to true.
        /// </summary>
        public bool ApplyShareAdjustment
        {
            get
            {
                return Settings.ExternalEffectsSettings.UseShareAdjustment;
            }

            set
            {
                if (value != Settings.ExternalEffectsSettings.UseShareAdjustment)
                {
                    Settings.ExternalEffectsSettings.UseShareAdjustment = value;
                    this.RaisePropertyChanged(nameof(ApplyShareAdjustment));
                    IsDirty |= true;
                }
            }
        }

        public DelegateCommand<WindowAndProjectObject> ShareAdjustmentSettingsCommand { get; private set; }
        /// <summary>
        /// Opens the share adjustment dialog. Before building it, the method works out an optional
        /// respondent weighting provider from the segmentation weight options.
        /// </summary>
        private void ShareAdjustmentSettings(WindowAndProjectObject wapObject)
        {
            Application_::UIServices.SetBusyState();
            if (wapObject == null)
            {
                throw new ArgumentException();
            }

            try
            {
                if (!Options.Any())
                {
                    System.Windows.MessageBox.Show("The Share Adjustment settings require at least one product defined.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (!Options.All(o => o.ContainsKey("LABEL@INTERNAL") && !string.IsNullOrEmpty(o["LABEL@INTERNAL"] as string)))
                {
                    System.Windows.MessageBox.Show("The Share Adjustment settings require all products to have labels.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                bool shareAdjustReadyOnly = false;
                if (_permissionsManager != null)
                {
                    bool isMaster = true;
                    if (_permissionsManager is SimulatorPermissionsManager)
                    {
                        isMaster = ((SimulatorPermissionsManager)_permissionsManager).IsClientMode;
                    }
                    if (isMaster)
                    {
                        shareAdjustReadyOnly = _permissionsManager[SimulatorPermission.ShareAdjustment].Item1 && !_permissionsManager[SimulatorPermission.ShareAdjustment].Item2;
                    }
                }

                Analysis.Simulation.IRespondentWeightingProvider weightingProvider = null;
                // The weighting provider stays null when there are no weight options or when the
                // checked option's label is "None".
                if (SegmentationViewModel.WeightOptions != null && SegmentationViewModel.WeightOptions.Count > 0)
                {
                    // Single requires exactly one checked option. If none or more than one is
                    // checked, it throws InvalidOperationException, and the catch block shows that
                    // as the error message.
                    Application_::CheckBoxOption selectedWeightOption = SegmentationViewModel.WeightOptions.Single(v => v.IsChecked);
                    if (selectedWeightOption.Label != "None")
                    {
                        // Builds the weighting provider from the demographic provider and the
                        // chosen option's label, using the current culture.
                        weightingProvider = Analysis.Weighting.RespondentWeightingProvider.Create(_demographicProvider, selectedWeightOption.Label, GlobalApplicationProperties.AppSettings.CurrentCulture);
                    }
                }

                // This scenario is built from Exercise.AttributeInfo, where the other handlers use
                // this.AttributeInfo. The dialog also receives the project's selected utility run.
                ShareAdjustmentSettingsViewModel vm = ShareAdjustmentSettingsViewModel.Create(
                    ToScenario(Exercise.AttributeInfo, false),
                    Exercise,
                    weightingProvider,
                    wapObject.ProjectVM.SelectedUtilityRun,
                    shareAdjustReadyOnly);
                Application_::WindowViewLoadService.ShowWindow(vm, true, wapObject.Window);
                if (vm.IsDirty)
                {
                    vm.FromViewModel(Settings.ExternalEffectsSettings);
                    IsDirty |= vm.IsDirty;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }
        }
        #endregion

        #region Exponent 
        public DelegateCommand<WindowAndProjectObject> ExponentSettingsCommand { get; private set; }
        /// <summary>
        /// Unlike the other handlers, this one has no null check on its argument. The read-only
        /// flag comes from the Exponent permission.
        /// </summary>
        private void ExponentSettings(WindowAndProjectObject windowAndProjectObject)
        {
            Application_::UIServices.SetBusyState();

            try
            {
                bool exponentReadOnly = false;
                if (_permissionsManager != null)
                {
                    bool isMaster = true;
                    if (_permissionsManager is SimulatorPermissionsManager)
                    {
                        isMaster = ((SimulatorPermissionsManager)_permissionsManager).IsClientMode;
                    }
                    if (isMaster)
                    {
                        exponentReadOnly = _permissionsManager[SimulatorPermission.Exponent].Item1 && !_permissionsManager[SimulatorPermission.Exponent].Item2;
                    }
                }

                // The share flag defaults to true when the exercise has no stored value.
                ExponentViewModel exponentView = ExponentViewModel.Create(
                    Exercise.AdditionalSettings.GetValueAsType<bool>("ShareExponent", true),
                    Settings.Exponent,
                    exponentReadOnly);
                Application_::WindowViewLoadService.ShowWindow(exponentView, true, windowAndProjectObject.Window);
                if (exponentView.IsDirty)
                {
                    // The dialog's exponent is converted using the user's current culture. For
                    // example, "1,5" becomes 1.5 under a culture that uses a comma as the decimal
                    // separator.
                    double exponent = Convert.ToDouble(exponentView.Exponent, GlobalApplicationProperties.AppSettings.CurrentCulture);
                    // The share choice is saved before the branch, so it persists whichever path
                    // is taken.
                    Exercise.AdditionalSettings["ShareExponent"] = exponentView.ShareExponent.ToString(CultureInfo.InvariantCulture);

                    if (exponentView.ShareExponent)
                    {
                        // When the exponent is shared, this method neither sets Settings.Exponent
                        // nor IsDirty. The value is only published on SharedExponentChangedEvent,
                        // and the subscribers of that event decide what changes.
                        SystemEvents.Events.GetEvent<SharedExponentChangedEvent>().Publish(exponent);
                    }
                    else
                    {
                        Settings.Exponent = exponent;
                        IsDirty = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion

        #region Output Options
        /// <summary>
        /// Reads and writes Settings.SaveIndividualResults. Setting the same value does nothing.
        /// </summary>
        public bool SaveIndividualResults
        {
            get
            {
                return Settings.SaveIndividualResults;
            }

            set
            {
                if (value != Settings.SaveIndividualResults)
                {
                    Settings.SaveIndividualResults = value;
                    this.RaisePropertyChanged(nameof(SaveIndividualResults));
                    IsDirty = true;
                }
            }
        }

        #endregion

        public Progress.ProgressViewModel ProgressVM
        {
            get { return _progressViewModel; }
            // SetProperty raises the change notification only when the new reference differs from
            // the old one.
            private set { SetProperty(ref _progressViewModel, value); }
        }

        /// <summary>
        /// This view model owns the result. Assigning a new value disposes the previous result
        /// before storing the new one, so code must not keep using an old result after it has been
        /// replaced.
        /// </summary>
        public Analysis_::SimulationResult SimulationResult
        {
            get
            {
                return _simulationresult;
            }

            set
            {
                if (_simulationresult != null)
                {
                    _simulationresult.Dispose();
                    _simulationresult = null;
                }
                _simulationresult = value;
                this.RaisePropertyChanged("SimulationResult");
            }
        }

        /// <summary>
        /// This is derived from ResultGraphs, which is why the ResultGraphs setter raises a
        /// notification for this property.
        /// </summary>
        public bool AnyGraphsAvailable
        {
            get
            {
                return ResultGraphs != null;
            }
        }

        public bool ShowGraphPanel
        {
            get
            {
                return _showgraphpanel;
            }

            // Notifies on every assignment, even when the value is unchanged.
            set
            {
                _showgraphpanel = value;
                this.RaisePropertyChanged("ShowGraphPanel");
            }
        }

        public Infragistics.Documents.Excel.Workbook ResultsWorkbook
        {
            get
            {
                return _resultsworkbook;
            }

            set
            {
                _resultsworkbook = value;
                this.RaisePropertyChanged("ResultsWorkbook");
            }
        }

        public ResultGraphsViewModel ResultGraphs
        {
            get
            {
                return _resultgraphs;
            }

            // The notification is raised once with null and then again with the new value.
            // Bindings therefore drop the old graphs and rebind even when the same instance is
            // assigned again.
            set
            {
                _resultgraphs = null;
                this.RaisePropertyChanged("ResultGraphs");
                _resultgraphs = value;
                this.RaisePropertyChanged("ResultGraphs");
                this.RaisePropertyChanged("AnyGraphsAvailable");
            }
        }

        /// <summary>
        /// The settings keys are prefixed with the scenario Label, so renaming a scenario changes
        /// which stored values are read. Auto defaults to true, which yields NaN. For a scenario
        /// labelled "Base" with "Base.ResultGraphMinimumValue.Auto" set to False and
        /// "Base.ResultGraphMinimumValue" set to 0.2, the result is 0.2. If the value key is
        /// absent, the default is 0.0.
        /// </summary>
        public double ResultGraphMinimumValue
        {
            get
            {
                return Exercise.AdditionalSettings.GetValueAsType<bool>(this.Label + ".ResultGraphMinimumValue.Auto", true) ? double.NaN : Exercise.AdditionalSettings.GetValueAsType<double>(this.Label + ".ResultGraphMinimumValue", 0.0);
            }
        }

        /// <summary>
        /// This is the same scheme as the minimum, with keys ending in ResultGraphMaximumValue.
        /// When auto is off and no value is stored, the default is 1.0.
        /// </summary>
        public double ResultGraphMaximumValue
        {
            get
            {
                return Exercise.AdditionalSettings.GetValueAsType<bool>(this.Label + ".ResultGraphMaximumValue.Auto", true) ? double.NaN : Exercise.AdditionalSettings.GetValueAsType<double>(this.Label + ".ResultGraphMaximumValue", 1.0);
            }
        }

        public DelegateCommand<WindowAndProjectObject> GraphOptionsCommand { get; private set; }
        /// <summary>
        /// Opens the graph options dialog, which both reads from and writes to the exercise and
        /// this scenario. There is no permission check here.
        /// </summary>
        private void GraphOptions(WindowAndProjectObject wapObject)
        {
            Application_::UIServices.SetBusyState();

            if (wapObject == null)
            {
                throw new ArgumentException();
            }

            try
            {
                GraphOptionsViewModel graphoptions = GraphOptionsViewModel.Create(Exercise, this);
                Application_::WindowViewLoadService.ShowWindow(graphoptions, true, wapObject.Window);
                if (graphoptions.IsDirty)
                {
                    // ToModel writes into the exercise and this scenario. The two notifications
                    // that follow make bindings re-read the minimum and maximum, because those
                    // getters compute their values from the stored settings.
                    graphoptions.ToModel(Exercise, this);
                    this.RaisePropertyChanged("ResultGraphMinimumValue");
                    this.RaisePropertyChanged("ResultGraphMaximumValue");
                    IsDirty = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }
}
