/*
 * Runs a two-step wizard that gathers the inputs for a new simulator project: step 0 loads a
 * utility file and step 1 optionally loads a demographics CSV. A .hbu file is read at once, using
 * a sibling .val file where one exists. A .csv file first needs the user to describe its columns
 * in CSVAttModelVM, and only then is its provider opened. The loaded state sits in
 * _utilityProvider, AttributeInfoVM and DemographicsVM, and ErrorMessage reports utility errors
 * before demographic ones. Child view model changes are forwarded so the error text and the wizard
 * and create-project commands stay current, and Clear disposes and resets everything so the
 * instance can be reused.
 */
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Data.Demographics;
using BRASATEC.Desktop.Licensing.LicenseManager;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Data.CSVUtilities;
using BRASATEC.Desktop.Wpf.Progress;
using BRASATEC.Extensions.Core;
using BRASATEC.Files.Readers.Conjoint.LegacyVal;
using BRASATEC.Files.Readers.Csv;
using BRASATEC.Data.Conjoint;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    class NewProjectInfoViewModel : BindableBase
    {
        /// <summary>
        /// Supplies the locale, default directory, permissions manager and the create-project
        /// command that this wizard reads and requeries.
        /// </summary>
        public ProjectViewModel ProjectVM { get; private set; }

        /// <summary>
        /// Owned by this instance: it is disposed, if disposable, before being replaced in
        /// BrowseUtilities or dropped in Clear.
        /// </summary>
        private IConjointUtilityProvider _utilityProvider;

        private CSVAttributeModelViewModel _csvAttModelVM;
        private AttributeInfoViewModel _attributeInfoVM;

        private bool _hasdefaultattributelabels;
        /// <summary>
        /// 0 is the utility file step and 1 is the demographics step; the Show* properties are
        /// derived from it.
        /// </summary>
        private int _wizardstepidx;

        /// <summary>
        /// Chains to the private constructor so the commands exist before ProjectVM and the
        /// licensing tier are assigned.
        /// </summary>
        public NewProjectInfoViewModel (ProjectViewModel projectvm, BRASATEC.Desktop.Licensing.LicenseManager.LicensingMode licensingMode) : this () {
            this.ProjectVM = projectvm;
            this.LicensingTier = licensingMode;
        }

        private NewProjectInfoViewModel () {
            BrowseUtilitiesCommand = new DelegateCommand<Window>(BrowseUtilities);
            MoveToDemographicsStepCommand = new DelegateCommand (MoveToDemographicsStep, CanMoveToDemographicsStep);
            MoveToUtilityFileStepCommand = new DelegateCommand(MoveToUtilityFileStep);
            BrowseDemographicsCommand = new DelegateCommand<Window>(BrowseDemographicsAsync);
            ClearDemographicsFileCommand = new DelegateCommand(ClearDemographicsFile, CanClearDemographicsFile);
        }

        /// <summary>
        /// Resets every wizard input. LicensingTier goes back to the license manager's current
        /// mode, and ErrorMessage is raised explicitly because it is computed from the other
        /// properties.
        /// </summary>
        public void Clear () {
            UtilitiesFile = string.Empty;
            (_utilityProvider as IDisposable)?.Dispose ();
            _utilityProvider = null;
            AttributeInfoVM = null;
            HasDefaultAttributeLabels = false;
            RespondentCountReport = string.Empty;
            WizardStepIdx = 0;
            DemographicsFile = string.Empty;
            DemographicsVM = null;
            LicensingTier = GlobalApplicationProperties.LicenseManager.CurrentLicensingMode;
            RaisePropertyChanged ("ErrorMessage");
        }

        /// <summary>
        /// Does nothing when no demographics file has been loaded.
        /// </summary>
        internal void RemoveUnincludedDemographics() {
            DemographicsVM?.RemoveUnincludedDemographics ();
        }

        //
        // Utility
        //

        private string _utilitiesfile = string.Empty;

        public DelegateCommand<Window> BrowseUtilitiesCommand { get; }
        private void BrowseUtilities (Window window) {
            OpenFileDialog ofd = new OpenFileDialog () {
                Title = "Select Utility File",
                DefaultExt = ".hbu",
                Filter = SimulatorApp.NewFileFilter,
                InitialDirectory = ProjectVM.ApplicationSettings.DefaultNewProjectDirectory
            };

            // ShowDialog returns a nullable bool; cancelling returns false and leaves all existing
            // state untouched.
            if ((bool)ofd.ShowDialog ()) {
                UIServices.SetBusyState ();
                string filename = ofd.FileName;
                // Earlier import state is discarded only after the chosen file is confirmed to
                // exist, so the previous provider is never kept alongside a new file name.
                if (File.Exists (filename)) {
                    UtilitiesFile = filename;
                    (_utilityProvider as IDisposable)?.Dispose ();
                    _utilityProvider = null;
                    AttributeInfoVM = null;
                    RespondentCountReport = string.Empty;
                    // AttributeInfoVM is now null, so dependent properties and the next-step
                    // command must be requeried.
                    RaisePropertyChanged ("RequiresAdditionalAttributeInfo");
                    RaisePropertyChanged ("ErrorMessage");
                    MoveToDemographicsStepCommand.RaiseCanExecuteChanged ();

                    // The extension match ignores case. Any other extension leaves the file
                    // selected with nothing loaded, so UtilityErrors falls through to the
                    // AttributeInfoVM == null case: "There were errors in your utility file."
                    if (UtilitiesFile.ToLower ().EndsWith (".hbu")) {
                        HbuUtilities (window);
                    } else if (UtilitiesFile.ToLower ().EndsWith (".csv")) {
                        CsvUtilities (window);
                    }
                }
            }
        }

        private void HbuUtilities (Window window) {
            try {
                // The provider is stored before validation; AttributeInfoVM is only set at the
                // end, so an early throw still leaves the step failing its checks.
                LegacyUtilityFileDataProvider utilProvider = new LegacyUtilityFileDataProvider (UtilitiesFile);
                var attributeModel = utilProvider.Model;
                _utilityProvider = utilProvider;

                // Attributes coded MustHave (user-specified), or Linear with zero levels, carry no level values in the
                // utilities file and can only get them from a matching .val file; if the .val file
                // is absent or incompatible, the import fails.
                List<int> attributesWithoutLabelValues = new List<int>();
                // For example, if attribute 2 is coded MustHave, or is Linear with no levels,
                // index 2 is recorded as needing values from the .val file.
                for (int i = 0; i < attributeModel.Count; i++) {
                    if(attributeModel.AttributeCodingMethods[i] == BRASATEC.Data.Conjoint.AttributeCodingMethod.MustHave ||
                        (attributeModel.AttributeCodingMethods[i] == BRASATEC.Data.Conjoint.AttributeCodingMethod.Linear && attributeModel[i].Count == 0)) {

                        attributesWithoutLabelValues.Add(i);
                    }
                }

                // The .val file must share the utility file's base name, e.g. "study.hbu" looks
                // for "study.val" in the same folder.
                string valFilename = Path.ChangeExtension(UtilitiesFile, ".val");
                if(File.Exists(valFilename)) {
                    //Read file. Use .val file, but only for attributes without level values.
                    LegacyLevelValuesFileReader levelValuesFileReader = new LegacyLevelValuesFileReader(valFilename);
                    // A .val file with a different attribute count is rejected outright.
                    bool valFileValid = attributeModel.Count == levelValuesFileReader.LevelValues.Length;
                    if (valFileValid) { 
                        //Verify that label counts match. And that label values don't repeat within an attribute.
                        for (int i = 0; i < attributeModel.Count; i++) {
                            if (!attributesWithoutLabelValues.Contains(i)) {
                                // Level counts are compared only for attributes that already have
                                // levels; attributes without levels accept any number of values.
                                if (attributeModel[i].Count != levelValuesFileReader.LevelValues[i].Length) {
                                    valFileValid = false;
                                }
                            }

                            // Compares each pair of attribute labels from the .val file, ignoring
                            // case; any two equal labels reject the whole file.
                            for (int j = i + 1; j < attributeModel.Count; j++) {
                                if (string.Compare (levelValuesFileReader.AttributeLabels[i], levelValuesFileReader.AttributeLabels[j], true) == 0) {
                                    valFileValid = false;
                                }
                            }
                        }
                    }

                    if(valFileValid) {
                        //Labels count OK:
                        for (int i = 0; i < attributeModel.Count; i++) {
                            // A valid .val file always replaces the attribute label, even for
                            // attributes that keep their own levels.
                            attributeModel[i].Label = levelValuesFileReader.AttributeLabels[i];
                            if (attributesWithoutLabelValues.Contains (i)) {
                                // Such attributes get exactly two levels built from the extremes
                                // of their values, e.g. values {10, 20, 50} give levels "10" and
                                // "50". An empty value row makes Min throw, and the outer catch
                                // shows that message.
                                double min = levelValuesFileReader.LevelValues[i].Min ();
                                double max = levelValuesFileReader.LevelValues[i].Max ();
                                attributeModel[i].AddLevel (new BRASATEC.Data.Conjoint.AttributeLevel (min.NoScientificNotation (GlobalApplicationProperties.AppSettings.CurrentCulture), min));
                                attributeModel[i].AddLevel (new BRASATEC.Data.Conjoint.AttributeLevel (max.NoScientificNotation (GlobalApplicationProperties.AppSettings.CurrentCulture), max));
                            } else {
                                // Values are copied by position; the counts were already checked
                                // to be equal for these attributes.
                                for(int j = 0; j < attributeModel[i].Count; j++) {
                                    attributeModel[i][j].Value = levelValuesFileReader.LevelValues[i][j];
                                }
                            }
                        }
                    } else {
                        //Labels count is wrong. Valid for maxdiff or attributes that already have labels ... else, ERROR.
                        if (attributesWithoutLabelValues.Any ()) {
                            string str = $"The utilities file '{UtilitiesFile}' contains one or more user-specified attributes.  A .val file was found, but it is not compatible with the utilities file.  For more information, please contact Contoso Research.";
                            // Nulling the file name makes HasSelectedUtilitiesFile false, so after
                            // the message the error text asks for a utility file again.
                            UtilitiesFile = null;
                            AttributeInfoVM = null;
                            throw new Exception (str);
                        }
                    }

                    // Set to false whenever a .val file exists, even if it was rejected and
                    // ignored.
                    HasDefaultAttributeLabels = false;
                } else {
                    //File doesn't exist. OK if all attributes have labels, otherwise Error:
                    if (attributesWithoutLabelValues.Any()) {
                        string str = $"The utilities file '{UtilitiesFile}' contains one or more user-specified attributes.  In order to use this within the simulator, a compatible .val file must be present.  This file can be created Contoso Research products such as CBC/HB.  For more information, please contact Contoso Research.";
                        UtilitiesFile = null;
                        AttributeInfoVM = null;
                        throw new Exception (str);
                    }
                    // Without a .val file, labels come only from the utility file itself.
                    HasDefaultAttributeLabels = true;
                }

                RespondentCountReport = "Respondent Count: " + utilProvider.RespondentCount;
                // Assigned last, so only a fully successful import gets past the AttributeInfoVM
                // == null check in UtilityErrors.
                AttributeInfoVM = AttributeInfoViewModel.CreateForFileMenu (attributeModel);
            } catch (Exception ex) {
                // Errors are shown and swallowed; the finally block refreshes ErrorMessage on
                // success or failure.
                MessageBox.Show (window, ex.Message, SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            } finally {
                RaisePropertyChanged ("ErrorMessage");
            }
        }

        private void CsvUtilities (Window window) {
            UIServices.SetBusyState ();

            try {
                using (CsvFileReader csvFileReader = new CsvFileReader (UtilitiesFile, false, ProjectVM.ApplicationSettings.Locale)) {

                    // Only the first record is read here, to name the columns; the reader is
                    // disposed before the user describes them.
                    string[] attributeNames = csvFileReader.ReadRecord ();

                    // When every cell after the first parses as a number in the project locale,
                    // the row is taken as data, not a header. For example, "1,0.5,0.2" becomes
                    // Variable1, Variable2, Variable3. A single-column file always takes this
                    // branch, because All on an empty sequence is true.
                    if(attributeNames.Skip(1).All(s => Double.TryParse(s, NumberStyles.Number, ProjectVM.ApplicationSettings.Locale, out _))) {
                        attributeNames = Enumerable.Range(1, attributeNames.Length).Select(x => string.Format("Variable{0}", x)).ToArray();
                    }

                    // The callback runs later, when the user finishes describing the columns, and
                    // only then is the file opened as a utility provider.
                    CSVAttModelVM = new CSVAttributeModelViewModel (attributeNames, () => {
                        FinishCsvUtilityImport (window);
                    });
                }
            } catch (Exception ex) {
                MessageBox.Show (window, ex.Message, SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            } finally {
                RaisePropertyChanged ("ErrorMessage");
            }
        }

        /// <summary>
        /// Builds the attribute model from the user's column choices and opens the provider with
        /// the None setting. A non-null AttributeInfoVM then makes RequiresAdditionalAttributeInfo
        /// false.
        /// </summary>
        private void FinishCsvUtilityImport (Window window) {
            UIServices.SetBusyState();
            try {
                var csvAttributeModel = CSVAttModelVM.GetAttributeModel ();
                this._utilityProvider = CSVIndividualUtilityProvider.Open (UtilitiesFile, ProjectVM.ApplicationSettings.Locale, csvAttributeModel, CSVAttModelVM.HasNone ());
                RespondentCountReport = "Respondent Count: " + _utilityProvider.RespondentCount;
                AttributeInfoVM = AttributeInfoViewModel.CreateForFileMenu (csvAttributeModel);
                RaisePropertyChanged ("RequiresAdditionalAttributeInfo");
            } catch (Exception ex) {
                MessageBox.Show (window, ex.Message, SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            } finally {
                RaisePropertyChanged ("ErrorMessage");
                RaisePropertyChanged ("RequiresAdditionalAttributeInfo");
            }
        }

        public bool RequiresAdditionalAttributeInfo {
            get {
                // True only after a CSV file is chosen and before FinishCsvUtilityImport succeeds;
                // the null fallback covers UtilitiesFile being set to null by a failed .hbu
                // import.
                return (UtilitiesFile ?? string.Empty).ToLower().EndsWith(".csv") && AttributeInfoVM == null;
            }
        }

        public CSVAttributeModelViewModel CSVAttModelVM {
            get { return _csvAttModelVM; }
            // Each new instance is refreshed and subscribed. Any property change other than
            // ErrorText re-raises ErrorMessage and requeries the wizard and create-project
            // commands.
            set {
                if (SetProperty(ref _csvAttModelVM, value) && _csvAttModelVM != null) {
                    _csvAttModelVM.RefreshVariables ();
                    _csvAttModelVM.PropertyChanged += (s, e) => {
                        if (e.PropertyName != "ErrorText") {
                            RaisePropertyChanged ("ErrorMessage");
                            MoveToUtilityFileStepCommand.RaiseCanExecuteChanged ();
                            MoveToDemographicsStepCommand.RaiseCanExecuteChanged ();
                            ProjectVM.CreateNewProjectCommand.RaiseCanExecuteChanged ();
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Builds a fresh model from CSVAttModelVM on every read, so CSVAttModelVM must already be
        /// set.
        /// </summary>
        public BRASATEC.Data.Conjoint.IAttributeModel CSVAttributeModel {
            get {
                return CSVAttModelVM.GetAttributeModel ();
            }
        }

        //If CSV, user may have specified None (warn below attribute list)
        public bool CSVHasNone {
            get {
                return CSVAttModelVM.HasNone ();
            }
        }

        public string UtilitiesFile {
            get { return _utilitiesfile; }
            // Notifies only on a real change, and also notifies the two properties derived from
            // the file name.
            private set {
                if (value != _utilitiesfile) {
                    _utilitiesfile = value;
                    RaisePropertyChanged ("UtilitiesFile");
                    RaisePropertyChanged ("HasSelectedUtilitiesFile");
                    RaisePropertyChanged ("RequiresAdditionalAttributeInfo");
                }
            }
        }

        public bool HasSelectedUtilitiesFile {
            get { return !String.IsNullOrEmpty (UtilitiesFile); }
        }

        public AttributeInfoViewModel AttributeInfoVM {
            get { return _attributeInfoVM; }
            set {
                // Same forwarding as CSVAttModelVM: edits in the attribute view model keep the
                // error text and commands in step.
                if (SetProperty(ref _attributeInfoVM, value) && _attributeInfoVM != null) {
                    _attributeInfoVM.PropertyChanged += (s, e) => {
                        if (e.PropertyName != "ErrorText") {
                            RaisePropertyChanged ("ErrorMessage");
                            MoveToUtilityFileStepCommand.RaiseCanExecuteChanged ();
                            MoveToDemographicsStepCommand.RaiseCanExecuteChanged ();
                            ProjectVM.CreateNewProjectCommand.RaiseCanExecuteChanged ();
                        }
                    };
                }
            }
        }

        public bool HasDefaultAttributeLabels { 
            get { return _hasdefaultattributelabels; }
            // Raises a change notification on every set, even when the value is the same.
            set {
                _hasdefaultattributelabels = value;
                RaisePropertyChanged ("HasDefaultAttributeLabels");
            }
        }

        private string _respondentcountreport = string.Empty;
        public string RespondentCountReport {
            get { return _respondentcountreport; }
            set {
                _respondentcountreport = value;
                RaisePropertyChanged ("RespondentCountReport");
            }
        }

        public int WizardStepIdx {
            get { return _wizardstepidx; }
            // Raises the dependent button-visibility properties along with the index.
            set {
                _wizardstepidx = value;
                RaisePropertyChanged ("WizardStepIdx");
                RaisePropertyChanged ("ShowDemographicsStepButton");
                RaisePropertyChanged ("ShowBackButton");
            }
        }
        public bool ShowDemographicsStepButton {
            get {
                return WizardStepIdx == 0;
            }
        }
        public bool ShowBackButton {
            get {
                return WizardStepIdx > 0;
            }
        }
        
        /// <summary>
        /// The checks run in order and the first failure wins. A chosen CSV file that is not yet
        /// described reports the attribute message, not the parse error.
        /// </summary>
        private string UtilityErrors {
            get {
                string retval = string.Empty;

                if (!HasSelectedUtilitiesFile) {
                    retval = "Please specify a utility file to import a utility run.";
                } else if (RequiresAdditionalAttributeInfo) {
                    retval = "Please provide more information about the attributes.";
                } else if (AttributeInfoVM == null) {
                    retval = "There were errors in your utility file.";
                }else if (!AttributeInfoVM.CloseWindowSaveCommand.CanExecute (null)) {
                    retval = AttributeInfoVM.ErrorText;
                }

                return retval;
            }
        }

        /// <summary>
        /// Demographics are optional: with no file chosen, or none loaded yet, there is no
        /// demographic error.
        /// </summary>
        private string DemographicsErrors {
            get {
                if(HasSelectedDemographicsFile && DemographicsVM != null) {
                    return DemographicsVM.Error;
                }

                return string.Empty;
            }
        }

        public string ErrorMessage {
            get {
                // Reading ErrorMessage also raises HasErrors, so bindings on HasErrors refresh
                // whenever the message is read.
                RaisePropertyChanged ("HasErrors");

                if (!String.IsNullOrEmpty (UtilityErrors)) {
                    return UtilityErrors;
                } else if (!string.IsNullOrEmpty(DemographicsErrors)) {
                    return DemographicsErrors;
                }

                return string.Empty;
            }
        }
        public bool HasErrors {
            get {
                if (!String.IsNullOrEmpty (ErrorMessage)) {
                    return true;
                }
                return false;
            }
        }

        public DelegateCommand MoveToDemographicsStepCommand { get; private set; }
        private void MoveToDemographicsStep () {
            WizardStepIdx = 1;
        }
        /// <summary>
        /// Raising ErrorMessage here refreshes the shown error every time the command is requeried;
        /// the step is allowed whenever UtilityErrors is empty, whatever the demographics state.
        /// </summary>
        private bool CanMoveToDemographicsStep () {
            RaisePropertyChanged ("ErrorMessage");
            return String.IsNullOrEmpty (UtilityErrors);
        }

        public DelegateCommand MoveToUtilityFileStepCommand { get; private set; }
        private void MoveToUtilityFileStep () {
            WizardStepIdx = 0;
        }

        private string _demographicsfile = string.Empty;
        public string DemographicsFile {
            get { return _demographicsfile; }
            // Always notifies and requeries the clear command, since that command's CanExecute
            // depends on the file name.
            private set {
                _demographicsfile = value;
                RaisePropertyChanged ("DemographicsFile");
                RaisePropertyChanged ("HasSelectedDemographicsFile");
                ClearDemographicsFileCommand?.RaiseCanExecuteChanged ();
            }
        }
        public bool HasSelectedDemographicsFile {
            get { return !String.IsNullOrEmpty (DemographicsFile); }
        }
        private DemographicsViewModel _demographicsvm;
        public DemographicsViewModel DemographicsVM {
            get { return _demographicsvm; }
            private set {
                _demographicsvm = value;
                RaisePropertyChanged ("DemographicsVM");
            }
        }

        public DelegateCommand<Window> BrowseDemographicsCommand { get; private set; }
        /// <summary>
        /// async void because it is a command handler; exceptions are handled inside, so none
        /// escape to the caller.
        /// </summary>
        private async void BrowseDemographicsAsync (Window window) {
            OpenFileDialog ofd = new OpenFileDialog () {
                Title = "Select Demographics File",
                DefaultExt = ".csv",
                Filter = "Comma-separated values (*.csv)|*.csv",
                InitialDirectory = Path.GetDirectoryName(UtilitiesFile)
            };

            if ((bool)ofd.ShowDialog ()) {
                UIServices.SetBusyState ();
                // The file name is set before loading, so every failure path below clears it again
                // through ClearDemographicsFile.
                DemographicsFile = ofd.FileName;

                ProgressWindow progressWindow = new ProgressWindow {
                    Owner = window,
                    Title = "Read Demographics"
                };

                try {
                    progressWindow.Show ();

                    //If there are existing labels, use them if the column names match.
                    string demographicLabelFile = Path.ChangeExtension (ofd.FileName, ".labels");
                    OnlineSimulatorLabelsFileInfo demographicLabels = null;
                    string labelErrors = string.Empty;
                    if (File.Exists (demographicLabelFile)) {
                        try {
                            demographicLabels = OnlineSimulatorLabelsFileInfo.ReadFromFile (demographicLabelFile);
                        } catch (Exception ex) {
                            // A bad labels file does not stop the import; its message is passed to
                            // the demographics view model instead.
                            labelErrors = ex.Message;
                        }
                    }

                    CsvDemographicProvider provider = CsvDemographicProvider.Open (DemographicsFile, 
                        ProjectVM.ApplicationSettings.Locale, null, 
                        progressWindow.Progress, progressWindow.CancellationToken);

                    // Cancellation is checked after Open returns, so cancelling during the read
                    // clears the file without showing a message.
                    if (progressWindow.CancellationToken.IsCancellationRequested) {
                        throw new OperationCanceledException ();
                    }

                    // Gets the loaded utility provider and file path along with any labels and
                    // label errors read above.
                    DemographicsVM = await DemographicsViewModel.CreateForNewProjectAsync (provider, 
                        ProjectVM.PermissionsManager, 
                        _utilityProvider, UtilitiesFile, 
                        labelErrors, demographicLabels);
                } catch (OperationCanceledException) {
                    ClearDemographicsFile ();
                } catch (Exception ex) {
                    MessageBox.Show (window, ex.Message, SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    ClearDemographicsFile ();
                } finally {
                    // The progress window is hidden on success, cancel and failure alike.
                    progressWindow.Hide ();
                }
            }
        }

        public DelegateCommand ClearDemographicsFileCommand { get; private set; }
        private bool CanClearDemographicsFile () {
            return HasSelectedDemographicsFile;
        }
        private void ClearDemographicsFile () {
            DemographicsFile = string.Empty;
            DemographicsVM = null;
        }

        public bool HasMultipleLicensingTiers { 
            get {
                // With no modes list the comparison is against null and yields false, so the tier
                // choice is hidden.
                return GlobalApplicationProperties.LicenseManager.LicensingModes?.Count > 1;
            } 
        }
        public IEnumerable<string> LicensingTiers {
            get {
                var licensingTiers = GlobalApplicationProperties.LicenseManager.LicensingModes;
                // Returns null, not an empty list, when the license manager has no modes.
                return licensingTiers?.Select(t => t.ToDescription());
            }
        }
        /// <summary>
        /// Plain property with no change notification; UI changes go through SelectedLicensingTier,
        /// which does notify.
        /// </summary>
        public BRASATEC.Desktop.Licensing.LicenseManager.LicensingMode LicensingTier { get; set; }
        public string SelectedLicensingTier {
            get { return LicensingTier.ToDescription (); }
            set {
                // Maps the chosen description string back to its enum value.
                this.LicensingTier = value.FromDescription<BRASATEC.Desktop.Licensing.LicenseManager.LicensingMode>();
                RaisePropertyChanged ("SelectedLicensingTier");
            }
        }
    }
}
