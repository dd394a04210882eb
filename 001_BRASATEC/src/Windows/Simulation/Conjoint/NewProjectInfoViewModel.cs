/*
 * Drives a two-step wizard for a new project. The first step loads a utility file. A .hbu file is
 * read through a legacy reader and can be completed by a .val file with the same name. A .csv file
 * first needs the user to describe its attributes, and their dialog's callback finishes the
 * import. The second step can load a demographics CSV together with a .labels file of the same
 * name. The loaded utility provider, the chosen file paths and the attribute view model are shared
 * by the error properties, the step commands and the demographics load. Instances come only from
 * Create, and Clear returns everything to step 0.
 */
using Microsoft.Win32;
using Prism.Commands;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Core;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Data.Demographics;
using BRASATEC.Desktop.Licensing.LicenseManager;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Data.CSVUtilities;
using BRASATEC.Desktop.Wpf.Progress;
using BRASATEC.Extensions.Core;
using BRASATEC.Files.Readers.Conjoint.LegacyVal;
using BRASATEC.Files.Readers.Csv;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class NewProjectInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// The commands are wired here, but ProjectVM is assigned only in Create, and the browse
        /// handlers dereference it for settings.
        /// </summary>
        private NewProjectInfoViewModel() 
        {
            BrowseUtilitiesCommand = new DelegateCommand<object>(BrowseUtilitiesAsync);
            // Moving to the demographics step is enabled only while UtilityErrors is empty. Moving
            // back has no condition.
            MoveToDemographicsStepCommand = new BasicCommand(MoveToDemographicsStep, CanMoveToDemographicsStep);
            MoveToUtilityFileStepCommand = new BasicCommand(MoveToUtilityFileStep);
            BrowseDemographicsCommand = new DelegateCommand<object>(BrowseDemographicsAsync);
            // Clearing the demographics file is possible only while a demographics path is set.
            ClearDemographicsFileCommand = new BasicCommand(ClearDemographicsFile, (o) => { return HasSelectedDemographicsFile; });
        }

        /// <summary>
        /// This is the only way to build the view model. It sets ProjectVM and seeds LicensingTier
        /// from the license manager's current mode.
        /// </summary>
        public static NewProjectInfoViewModel Create(ProjectViewModel projectvm)
        {
            NewProjectInfoViewModel vm = new NewProjectInfoViewModel() { ProjectVM = projectvm };

            vm.LicensingTier = GlobalApplicationProperties.LicenseManager.CurrentLicensingMode;

            return vm;
        }

        /// <summary>
        /// Resets the wizard to an empty first step. ErrorMessage is raised last, so bound error
        /// text is recomputed only after every field has been reset.
        /// </summary>
        public void Clear()
        {
            UtilitiesFile = string.Empty;
            if (_utilityProvider != null)
            {
                // The provider is disposed only if it implements IDisposable. Otherwise the
                // reference is just dropped.
                if (_utilityProvider is IDisposable) ((IDisposable)_utilityProvider).Dispose();
                _utilityProvider = null;
            }
            AttributeInfoVM = null;
            HasDefaultAttributeLabels = false;
            RespondentCountReport = string.Empty;
            WizardStepIdx = 0;
            DemographicsFile = string.Empty;
            DemographicsVM = null;
            // Re-reading the current mode discards any tier the user picked before the reset.
            LicensingTier = GlobalApplicationProperties.LicenseManager.CurrentLicensingMode;
            RaisePropertyChanged(nameof(ErrorMessage));
        }

        /// <summary>
        /// Remove any fields that were not included in the model from the demographic model.
        /// </summary>
        internal void RemoveUnincludedDemographics()
        {
            // If no demographics file was loaded, there is nothing to prune.
            if (DemographicsVM != null)
                DemographicsVM.RemoveUnincludedDemographics();
        }

        public ProjectViewModel ProjectVM { get; private set; }

        #region Browse for Utilities
        public DelegateCommand<object> BrowseUtilitiesCommand { get; private set; }
        /// <summary>
        /// Browse For Utilities
        /// </summary>
        /// <param name="parameter"></param>
        private async void BrowseUtilitiesAsync(object parameter)
        {
            OpenFileDialog dlg = new OpenFileDialog()
            {
                Title = "Select Utility File",
                DefaultExt = ".hbu",
                Filter = SimulatorApp.NewFileFilter,
                InitialDirectory = ProjectVM.ApplicationSettings.DefaultNewProjectDirectory
            };

            // GetValueOrDefault treats a null dialog result the same as Cancel, so nothing
            // changes.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                UIServices.SetBusyState();
                string file = dlg.FileName;

                if(File.Exists(file))
                {
                    // The path is stored before branching, because both loaders read
                    // UtilitiesFile. Its setter also raises HasSelectedUtilitiesFile and
                    // RequiresAdditionalAttributeInfo. Any other extension leaves the provider and
                    // attribute info as they were.
                    UtilitiesFile = file;

                    // hbu
                    if (UtilitiesFile.ToLower().EndsWith(".hbu"))
                    {
                        await HbuUtilitiesAsync(parameter);
                    }
                    // csv
                    else if (UtilitiesFile.ToLower().EndsWith(".csv"))
                    {
                        // Clearing the provider and AttributeInfoVM makes
                        // RequiresAdditionalAttributeInfo true for a .csv path. It is raised
                        // explicitly because the AttributeInfoVM setter does not raise it.
                        _utilityProvider = null;
                        AttributeInfoVM = null;
                        RaisePropertyChanged(nameof(RequiresAdditionalAttributeInfo));
                        CsvUtilities(parameter);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the .hbu metadata, finds attributes whose levels the file cannot describe, and
        /// fills labels and level values from a compatible .val file. Any failure is shown in a
        /// message box owned by the parameter window.
        /// </summary>
        private async Task HbuUtilitiesAsync(object parameter)
        {
            try
            {
                var utilityProvider = new LegacyUtilityFileDataProvider(UtilitiesFile);
                var metaData = await utilityProvider.GetConjointMetaDataAsync();

                var attmodel = metaData.Model;
                // The provider is stored before validation, so it stays referenced even if one of
                // the checks below throws.
                _utilityProvider = utilityProvider;

                // Collects attributes coded Ignored, or Continuous with no levels. For example,
                // three attributes where index 2 is Continuous with zero levels gives [2]. These
                // attributes can only get their levels from a .val file.
                var useradded = new List<int>();
                for (int i = 0; i < attmodel.Count; i++)
                {
                    if ((attmodel.AttributeCodingMethods[i] == AttributeCodingMethod.Ignored)
                        || ((attmodel.AttributeCodingMethods[i] == AttributeCodingMethod.Continuous)
                        && (attmodel[i].Count == 0)))
                    {
                        useradded.Add(i);
                    }
                }

                // The .val file must sit next to the utilities file with the same base name, for
                // example run.hbu and run.val.
                var valfilename = Path.ChangeExtension(UtilitiesFile, ".val");
                if (File.Exists(valfilename))
                {
                    var levelval = new LegacyLevelValuesFileReader(valfilename);
                    // The .val file is compatible only if three things hold. The attribute counts
                    // match. Each attribute not collected above has as many .val values as model
                    // levels. Every pair of .val attribute labels differs when compared
                    // case-insensitively.
                    bool correct = attmodel.Count == levelval.LevelValues.Length;
                    if (correct)
                    {
                        for (int i = 0; i < attmodel.Count; i++)
                        {
                            // Collected attributes skip the level-count check because their levels
                            // are built from the .val values below.
                            if ((!useradded.Contains(i)) && (attmodel[i].Count != levelval.LevelValues[i].Length))
                            {
                                correct = false;
                            }

                            for (int j = i + 1; j < attmodel.Count; j++)
                            {
                                // This pairwise comparison ignores case, so "Price" and "price"
                                // count as duplicate labels and reject the file.
                                if (string.Compare(levelval.AttributeLabels[i], levelval.AttributeLabels[j], true) == 0)
                                {
                                    correct = false;
                                }
                            }
                        }
                    }
                    // When the file is compatible, every attribute takes its label from the .val
                    // file.
                    if (correct)
                    {
                        for (int i = 0; i < attmodel.Count; i++)
                        {
                            attmodel[i].Label = levelval.AttributeLabels[i];
                            // A collected attribute gets exactly two levels, from the minimum and
                            // maximum of its .val values. For values 1.5, 3 and 10, the levels are
                            // valued 1.5 and 10, labelled without scientific notation in the app
                            // culture.
                            if (useradded.Contains(i))
                            {
                                //if it is continuous and the user does not specify any level information (auto detect)
                                var minvalue = levelval.LevelValues[i].Min();
                                var maxvalue = levelval.LevelValues[i].Max();

                                attmodel[i].Add(new AttributeLevel(minvalue.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture), minvalue));
                                attmodel[i].Add(new AttributeLevel(maxvalue.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture), maxvalue));
                            }
                            else
                            {
                                // Level values are overwritten by position. The level-count check
                                // above keeps j inside the .val row.
                                for (int j = 0; j < attmodel[i].Count; j++)
                                {
                                    attmodel[i][j].Value = levelval.LevelValues[i][j];
                                }
                            }
                        }
                    }
                    else if (useradded.Any())
                    {
                        var msg = $"The utilities file '{UtilitiesFile}' contains one or more user-specified attributes.  A .val file was found, but it is not compatible with the utilities file.  For more information, please contact Valletec Software.";
                        UtilitiesFile = null;
                        AttributeInfoVM = null;
                        throw new Exception(msg);
                    }
                    // This is set false whenever a .val file exists, including when its contents
                    // were rejected above without a throw.
                    HasDefaultAttributeLabels = false;
                }
                else
                {
                    if (useradded.Any())
                    {
                        var msg = $"The utilities file '{UtilitiesFile}' contains one or more user-specified attributes.  In order to use this within the simulator, a compatible .val file must be present.  This file can be created Valletec Software products such as CBC/HB.  For more information, please contact Valletec Software.";
                        UtilitiesFile = null;
                        AttributeInfoVM = null;
                        throw new Exception(msg);
                    }
                    // This is reached only when there is no .val file and no collected attributes,
                    // so the model's defaults stand.
                    HasDefaultAttributeLabels = true;
                }


                // The report and AttributeInfoVM are set only after every check has passed. A
                // non-null AttributeInfoVM is what UtilityErrors treats as a loaded file.
                RespondentCountReport = "Respondent Count: " + metaData.RespondentCount.ToString();
                AttributeInfoVM = AttributeInfoViewModel.CreateForFileMenu(attmodel);
            }
            catch (Exception ex)
            {
                MessageBox.Show((System.Windows.Window)parameter, ex.Message,
                            SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            finally
            {
                // The error text is refreshed after both success and failure.
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Reads only the first CSV record to get column names. It then hands them to a CSV
        /// attribute model view model whose callback completes the import later, once the user has
        /// described the attributes.
        /// </summary>
        private void CsvUtilities(object parameter)
        {
            UIServices.SetBusyState();

            try
            {
                //load first record from csv
                using (var tmpreader = new CsvFileReader(UtilitiesFile, false, ProjectVM.ApplicationSettings.Locale))
                {
                    // The reader is disposed by the using block right after this first record,
                    // because the provider opened later reads the file itself.
                    var fields = tmpreader.ReadRecord();

                    //check if all the fields are numeric, if so, add a header to avoid CSV read errors.
                    if (fields.Where((s, i) => i > 0).All(s => double.TryParse(s, NumberStyles.Number, ProjectVM.ApplicationSettings.Locale, out double num)))
                    {
                        fields = Enumerable.Range(1, fields.Length).Select(x => $"Variable{x}").ToArray();
                    }

                    //set up the csv attribute model
                    CSVAttModelVM = new CSVAttributeModelViewModel(fields, async () => { await FinishCsvUtilityImportAsync(parameter as Window); });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show((System.Windows.Window)parameter, ex.Message,
                            SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            finally
            {
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Builds the attribute model from the user's CSV input and opens the CSV utility provider
        /// with the locale and the none flag. It then stores the provider, the respondent report
        /// and the attribute info.
        /// </summary>
        private async Task FinishCsvUtilityImportAsync(Window window)
        {
            UIServices.SetBusyState();

            try
            {
                var model = CSVAttModelVM.GetAttributeModel();

                var utilityProvider = CSVIndividualUtilityProvider.Open(UtilitiesFile, ProjectVM.ApplicationSettings.Locale, 
                            model, CSVAttModelVM.HasNone());
                var metaData = await utilityProvider.GetProviderMetaDataAsync();

                _utilityProvider = utilityProvider;
                RespondentCountReport = "Respondent Count: " + metaData.RespondentCount.ToString();
                // A non-null AttributeInfoVM turns RequiresAdditionalAttributeInfo false, which
                // ends the "more information" state.
                AttributeInfoVM = AttributeInfoViewModel.CreateForFileMenu(model);

                RaisePropertyChanged(nameof(RequiresAdditionalAttributeInfo));
            }
            catch (Exception ex)
            {
                MessageBox.Show(window, ex.Message,
                            SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            finally
            {
                RaisePropertyChanged(nameof(ErrorMessage));
                // This is raised again in finally so that a failed import also refreshes the
                // state.
                RaisePropertyChanged(nameof(RequiresAdditionalAttributeInfo));
            }
        }

        /// <summary>
        /// Whether we need to request additional information from the user about the attributes
        /// (i.e. for CSV files)
        /// </summary>
        public bool RequiresAdditionalAttributeInfo
        {
            get
            {
                // A null or empty path gives false, because the null-conditional comparison with
                // true fails.
                return UtilitiesFile?.ToLower().EndsWith(".csv") == true && AttributeInfoVM == null;
            }
        }

        /// <summary>
        /// View model used for importing csv files
        /// </summary>
        public CSVAttributeModelViewModel CSVAttModelVM
        {
            get
            {
                return _csvAttModelVM;
            }
            set
            {
                // The setter calls RefreshVariables on the new value, so it requires a non-null
                // view model.
                _csvAttModelVM = value;
                RaisePropertyChanged(nameof(CSVAttModelVM));

                _csvAttModelVM.RefreshVariables();
            }
        }

        /// <summary>
        /// The attribute model provided by the user for a csv import.
        /// </summary>
        public IAttributeModel CSVAttributeModel
        {
            get
            {
                // This and CSVHasNone dereference CSVAttModelVM, so they are usable only after a
                // CSV file has been browsed.
                return CSVAttModelVM.GetAttributeModel();
            }
        }

        /// <summary>
        /// Whether the csv utilities provided by the user has a none
        /// </summary>
        public bool CSVHasNone
        {
            get
            {
                return CSVAttModelVM.HasNone();
            }
        }
        #endregion

        public string UtilitiesFile
        {
            get
            {
                return _utilitiesfile;
            }
            private set
            {
                // Notifications fire only on a real change, and they cover the two properties
                // derived from the path.
                if (value != _utilitiesfile)
                {
                    _utilitiesfile = value;
                    RaisePropertyChanged(nameof(UtilitiesFile));
                    RaisePropertyChanged(nameof(HasSelectedUtilitiesFile));
                    RaisePropertyChanged(nameof(RequiresAdditionalAttributeInfo));
                }
            }
        }

        public bool HasSelectedUtilitiesFile
        {
            get
            {
                return !string.IsNullOrEmpty(UtilitiesFile);
            }
        }

        public AttributeInfoViewModel AttributeInfoVM
        {
            get
            {
                return _attributeinfovm;
            }
            set
            {
                _attributeinfovm = value;
                RaisePropertyChanged(nameof(AttributeInfoVM));
            }
        }

        /// <summary>
        /// Whether the user input attribute label and attribute level values manually.  Otherwise, the defaults were used.
        /// </summary>
        /// <remarks>
        /// Defaults are as follows for a standard import.  Not sure how this translates for a csv import.
        /// Attribute levels are labeled A, B, C, etc.
        /// Attribute labels are Attribute 1, Attribute 2, etc.
        /// 
        /// Levels are as follows:
        /// If none coded, lowest level is assigned a 0, other levels as incremented by 1.
        /// </remarks>
        public bool HasDefaultAttributeLabels
        {
            get
            {
                return _hasdefaultattributelabels;
            }
            set
            {
                _hasdefaultattributelabels = value;
                RaisePropertyChanged(nameof(HasDefaultAttributeLabels));
            }
        }

        public string RespondentCountReport
        {
            get
            {
                return _respondentcountreport;
            }
            set
            {
                _respondentcountreport = value;
                RaisePropertyChanged(nameof(RespondentCountReport));
            }
        }


        public int WizardStepIdx
        {
            // Step 0 is the utility file step and step 1 is the demographics step. Button
            // visibility is derived from this value and raised with it.
            get { return _wizardstepidx; }
            set
            {
                _wizardstepidx = value;
                RaisePropertyChanged(nameof(WizardStepIdx));
                RaisePropertyChanged(nameof(ShowDemographicsStepButton));
                RaisePropertyChanged(nameof(ShowBackButton));
            }
        }

        public bool ShowDemographicsStepButton
        {
            get
            {
                return WizardStepIdx == 0;
            }
        }

        public bool ShowBackButton
        {
            get
            {
                return WizardStepIdx > 0;
            }
        }

        /// <summary>
        /// Returns the first failing check in a fixed order, and an empty string means the utility
        /// step is valid. The CSV check comes before the null check so that a CSV awaiting input
        /// gets the more specific message. The last check uses the attribute dialog's save command
        /// and returns its error text.
        /// </summary>
        private string UtilityErrors
        {
            get
            {
                var ret = string.Empty;
                if (!HasSelectedUtilitiesFile)
                {
                    ret = "Please specify a utility file to import a utility run.";
                }
                else if (RequiresAdditionalAttributeInfo)
                {
                    ret = "Please provide more information about the attributes.";
                }
                else if (AttributeInfoVM == null)
                {
                    ret = "There were errors in your utility file.";
                }
                else if (!AttributeInfoVM.CloseWindowSaveCommand.CanExecute(null))
                {
                    ret = AttributeInfoVM.ErrorText;
                }
                return ret;
            }
        }

        private string DemographicsErrors
        {
            get
            {
                // Demographics errors count only while both a file path and a loaded view model
                // exist.
                if (HasSelectedDemographicsFile && DemographicsVM != null)
                {
                    return DemographicsVM.Error;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Utility errors take precedence over demographics errors, so only one message is shown at
        /// a time. An empty string means none.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                RaisePropertyChanged(nameof(HasErrors));
                if (!string.IsNullOrEmpty(UtilityErrors))
                {
                    return UtilityErrors;
                }
                else if (!string.IsNullOrEmpty(DemographicsErrors))
                {
                    return DemographicsErrors;
                }
                return string.Empty;
            }
        }

        public bool HasErrors
        {
            get
            {
                // HasErrors is derived from ErrorMessage each time it is read, so it carries no
                // stored state.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    return true;
                }

                return false;
            }
        }

        public BasicCommand MoveToDemographicsStepCommand { get; private set; }

        private void MoveToDemographicsStep(object parameter)
        {
            WizardStepIdx = 1;
        }

        private bool CanMoveToDemographicsStep(object parameter)
        {
            // The error message is raised each time the command's availability is evaluated, so
            // the displayed text follows the enabled state. Only utility errors block the move.
            RaisePropertyChanged(nameof(ErrorMessage));
            return string.IsNullOrEmpty(UtilityErrors);
        }

        public BasicCommand MoveToUtilityFileStepCommand { get; private set; }

        private void MoveToUtilityFileStep(object parameter)
        {
            WizardStepIdx = 0;
        }

        public string DemographicsFile
        {
            get
            {
                return _demographicsfile;
            }
            private set
            {
                _demographicsfile = value;
                RaisePropertyChanged(nameof(DemographicsFile));
                RaisePropertyChanged(nameof(HasSelectedDemographicsFile));
            }
        }

        public bool HasSelectedDemographicsFile
        {
            get
            {
                return !string.IsNullOrEmpty(DemographicsFile);
            }
        }

        public DemographicsViewModel DemographicsVM
        {
            get
            {
                return _demographicsvm;
            }
            private set
            {
                _demographicsvm = value;
                RaisePropertyChanged(nameof(DemographicsVM));
            }
        }

        public DelegateCommand<object> BrowseDemographicsCommand { get; private set; }

        private async void BrowseDemographicsAsync(object parameter)
        {
            // The dialog starts in the directory of the utilities file, where demographics are
            // expected to sit.
            OpenFileDialog dlg = new OpenFileDialog()
            {
                Title = "Select Demographics File",
                DefaultExt = ".csv",
                Filter = SimulatorApp.CSVFileFilter,
                InitialDirectory = Path.GetDirectoryName(UtilitiesFile)
            };

            if (dlg.ShowDialog().GetValueOrDefault())
            {
                UIServices.SetBusyState();
                // The path is set before loading. Cancellation and failures below clear it again
                // through ClearDemographicsFile.
                DemographicsFile = dlg.FileName;

                Window window = (Window)parameter;
                ProgressWindow progressWindow = new ProgressWindow() { Owner = window };
                progressWindow.Title = "Read Demographics";
                try
                {
                    progressWindow.Show();
                    // An optional .labels file beside the CSV is read first. If reading it fails,
                    // the message is kept as text and passed on instead of aborting the load.
                    string filename = Path.ChangeExtension(dlg.FileName, ".labels");
                    OnlineSimulatorLabelsFileInfo onlineSimulatorLabelsFileinfo = null;
                    string labelinfoerror = string.Empty;
                    if (File.Exists(filename))
                    {
                        try
                        {
                            onlineSimulatorLabelsFileinfo = OnlineSimulatorLabelsFileInfo.ReadFromFile(filename);
                        }
                        catch (Exception ex)
                        {
                            labelinfoerror = ex.Message;
                        }
                    }

                    // The provider reports to the progress window and observes its cancellation
                    // token. Cancellation is checked afterwards and turned into
                    // OperationCanceledException, so both paths clear the selection the same way.
                    var provider = CsvDemographicProvider.Open(DemographicsFile, ProjectVM.ApplicationSettings.Locale, null, progressWindow.Progress, progressWindow.CancellationToken);

                    if (progressWindow.CancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    // The loaded utility provider and utilities path are passed in, so the
                    // demographics view model is built against the utility run from step 0.
                    DemographicsViewModel demogvm = await DemographicsViewModel.CreateForNewProjectAsync(provider, ProjectVM.PermissionsManager, _utilityProvider, UtilitiesFile, labelinfoerror, onlineSimulatorLabelsFileinfo);
                    DemographicsVM = demogvm;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation clears the selection silently. Other errors are shown first and
                    // then cleared.
                    ClearDemographicsFile(parameter);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(window, ex.Message,
                        SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    ClearDemographicsFile(parameter);
                }
                finally
                {
                    // The progress window is hidden in finally, whatever the outcome.
                    progressWindow.Hide();
                }
            }
        }

        public BasicCommand ClearDemographicsFileCommand { get; private set; }

        private void ClearDemographicsFile(object parameter)
        {
            DemographicsFile = string.Empty;
            DemographicsVM = null;
        }

        #region Licensing
        public bool HasMultipleLicensingTiers
        {
            get
            {
                // The result is false when there are zero or one licensing modes, and also when
                // LicensingModes is null, because the lifted comparison with null is false.
                return GlobalApplicationProperties.LicenseManager.LicensingModes?.Count > 1;
            }
        }


        public IEnumerable<string> LicensingTiers
        {
            get
            {
                var licensingModes = GlobalApplicationProperties.LicenseManager.LicensingModes;

                // Returns null when the license manager has no modes. Otherwise it returns the
                // description strings that SelectedLicensingTier converts back.
                return licensingModes?.Select(t => t.ToDescription());
            }
        }

        /// <summary>
        /// Used to track the licensing tier selection for a new project.
        /// This is setting is controlled by the user using the UI.
        /// Setting this property will only become effective once it is saved to "Settings.LicensingTier"
        /// </summary>
        public LicensingMode LicensingTier { get; set; }

        /// <summary>
        /// The UI binds through this string form. LicensingTier itself raises no change
        /// notification, so setting it directly does not update bound controls.
        /// </summary>
        public string SelectedLicensingTier
        {
            get
            {
                return this.LicensingTier.ToDescription();
            }
            set
            {
                this.LicensingTier = value.FromDescription<LicensingMode>();

                RaisePropertyChanged(nameof(SelectedLicensingTier));
            }
        }
        #endregion

        #region Internal Variables

        /// <summary>
        /// Holds the provider from whichever import last succeeded. It is read by the demographics
        /// load and disposed in Clear.
        /// </summary>
        private IConjointUtilityProvider _utilityProvider;
        private CSVAttributeModelViewModel _csvAttModelVM;

        private string _utilitiesfile = String.Empty;
        private AttributeInfoViewModel _attributeinfovm;
        private bool _hasdefaultattributelabels = false; 
        private string _respondentcountreport = String.Empty;

        private int _wizardstepidx = 0;

        private string _demographicsfile = String.Empty;
        private DemographicsViewModel _demographicsvm;
        #endregion
    }
}
