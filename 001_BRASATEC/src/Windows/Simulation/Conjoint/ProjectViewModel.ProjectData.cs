/*
 * Holds the save-as, close and folder-choice commands, the project-level options, the
 * client-permission flags, exercise selection and scenario creation for the conjoint simulator's
 * project view model. Project holds the loaded IConjointProject. Most other properties read from
 * it and raise change notifications by name so bindings refresh. Setting SelectedExerciseLabel
 * writes the current scenarios back into the outgoing exercise, loads the new exercise
 * synchronously, rebuilds Scenarios, and picks a scenario and a utility run. Each of the three
 * scenario-creation commands (blank, CSV import, WTP) makes a unique label, creates the scenario
 * through ScenarioViewModel.CreateNew, wires its dirty and simulating handlers, copies shared
 * settings from the first scenario, adds it, and marks the project dirty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.XmlSerialization;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Licensing;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using BRASATEC.Files.Readers.Csv;
using BRASATEC.Shared.UniqueLabelManager;
using BRASATEC.Data.Conjoint.Attributes.Core;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal partial class ProjectViewModel : BindableBase, IEditableTextLabelValidationInfoProvider
    {
        #region Properties

        #region Commands

        /// <summary>
        /// Does nothing until a project source is loaded. Cancelling the dialog changes nothing.
        /// After SaveAsAsync the path is added to the recent-project list and the RecentProjects
        /// binding is refreshed.
        /// </summary>
        private async void SaveAsProject(object parameter)
        {
            if (ProjectDataSource == ProjectDataSource.None)
            {
                return;
            }

            SaveFileDialog dlgSave = new SaveFileDialog
            {
                Title = "Save Project",
                DefaultExt = ".sim",
                Filter = SimulatorApp.SaveFileFilter
            };

            // InitialDirectory is left at its default empty value here, so Path.Combine gives just
            // the project label as the suggested file name.
            dlgSave.FileName = Path.Combine(dlgSave.InitialDirectory, Project.ProjectLabel);

            if (dlgSave.ShowDialog().GetValueOrDefault())
            {
                // The busy cursor is set before the await, so it covers the save and the reopen
                // below.
                UIServices.SetBusyState();
                await SaveAsAsync(dlgSave.FileName);
                MostRecentProjectManager.AddRecentProject(dlgSave.FileName);
                RaisePropertyChanged(nameof(RecentProjects));
                IsDirty = false;

                //When we are saving as, we want to open what was just saved.  This is so
                //we make sure the project filename gets reset based on what just got saved.
                await OpenProjectFileAsync(dlgSave.FileName);
            }
        }

        public BasicCommand CloseProjectCommand { get; private set; }
        /// <summary>
        /// Saving is allowed unless the parameter is exactly the string "nosave". The comparison is
        /// case-sensitive, so null, a non-string or any other text such as "NoSave" still allows
        /// the save.
        /// </summary>
        private void CloseProject(object parameter)
        {
            bool allowsave = true;
            if (parameter != null)
            {
                string param = parameter as string;
                if (param != null)
                {
                    allowsave = (string.Compare(param, "nosave") != 0);
                }
            }

            if (IsDirty && allowsave)
            {
                // The state reset below runs only if CancelViewClosing is false after this save
                // attempt has finished.
                SaveProject(false);
            }

            if (!CancelViewClosing)
            {
                // ProjectDataSource goes to None first, which turns SaveAsProject into a no-op
                // while no project is loaded.
                ProjectDataSource = ProjectDataSource.None;
                Project = null;
                ProjectFile = string.Empty;
                // _selectedUtilityRuns holds the chosen utility run for each exercise label. It is
                // cleared so a later project does not reuse these choices.
                _selectedUtilityRuns.Clear();
                _selectedScenarios.Clear();
                // Exercise is nulled before SelectedExerciseLabel is set to null. This makes the
                // label setter skip writing the scenario list back into the exercise being
                // discarded, and then return early on the null label.
                Exercise = null;
                SelectedExerciseLabel = null;
                Scenarios = null;
                SelectedScenario = null;
                IsDirty = false;
                // This must come after the ProjectFile assignment, because that setter writes " -
                // " plus the default title for an empty file name.
                WindowTitle = DefaultWindowTitle;
                DemographicsVM = null;
                ProjectDataSelectedTabIdx = 0;

                // These names all derive from Project or the exercise. The Project setter raises
                // only Project, HasProject and PermissionsManager, so the rest are raised here by
                // hand.
                RaisePropertyChanged("PermissionsManager");
                RaisePropertyChanged("ClientModeButtonVisibility");
                RaisePropertyChanged("IsClientMode");
                RaisePropertyChanged("ExerciseLabels");
                RaisePropertyChanged("SelectedExerciseLabel");
                RaisePropertyChanged("SelectedUtilityRun");
                RaisePropertyChanged("UtilityRunLabels");
                RaisePropertyChanged("Scenarios");
                RaisePropertyChanged("SelectedScenario");
                RaisePropertyChanged("DemographicsVM");
                RaisePropertyChanged("BrandingColor");
                RaisePropertyChanged("BrandingImage");
                
                // Other listeners learn through the system event aggregator that the project is
                // gone. The event is published only when the close was not cancelled.
                SystemEvents.Events.GetEvent<ProjectClosedEvent>().Publish();
            }
        }

        public BasicCommand BrowseNewProjectDefaultFolderCommand { get; private set; }
        /// <summary>
        /// Uses the WinForms folder browser, starting from the current default folder. The setting
        /// changes only when the user confirms with OK.
        /// </summary>
        private void BrowseNewProjectDefaultFolder(object parameter)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                SelectedPath = ApplicationSettings.DefaultNewProjectDirectory,
                Description = "Select the default folder for new projects"
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ApplicationSettings.DefaultNewProjectDirectory = dlg.SelectedPath;
            }
        }

        #endregion

        #region Project Options

        public IEnumerable<string> AvailableSimulationMethods
        {
            // Gives one description string per SimulationMethod value. These are the same strings
            // that DefaultSimulationMethod stores and that FromDescription converts back when a
            // scenario is created.
            get => EnumerationExtensions.GetValues<SimulationMethod>().Select(m => m.ToDescription());
        }

        public string DefaultSimulationMethod
        {
            // Stored as a description string in the project's AdditionalSettings under
            // "DefaultSimulationMethod". With no project, or with the key absent, it falls back to
            // the FirstChoice description.
            get => Project == null
                ? SimulationMethod.FirstChoice.ToDescription()
                : Project.AdditionalSettings.GetValueAsType("DefaultSimulationMethod",
                    SimulationMethod.FirstChoice.ToDescription());
            set
            {
                // With no project the value is discarded, yet IsDirty is still set and the change
                // raised. The getter then keeps returning the FirstChoice description.
                if (Project != null)
                {
                    Project.AdditionalSettings["DefaultSimulationMethod"] = value;
                }

                IsDirty = true;
                RaisePropertyChanged(nameof(DefaultSimulationMethod));
            }
        }

        #endregion

        #region Project Internals

        internal IConjointProject Project
        {
            get => _project;
            // Only HasProject and PermissionsManager are raised as dependents here. Other derived
            // properties, such as ClientModeButtonVisibility or ExerciseLabels, are raised by the
            // callers that change Project.
            set
            {
                _project = value;
                RaisePropertyChanged("Project");
                RaisePropertyChanged("HasProject");
                RaisePropertyChanged("PermissionsManager");
            }
        }

        public bool HasProject => Project != null;

        public string ProjectFile
        {
            get => _projectfile;
            // Also rewrites the window title from the file name alone. For example,
            // "C:\Data\Study.sim" gives "Study.sim - " followed by DefaultWindowTitle.
            private set
            {
                _projectfile = value;
                RaisePropertyChanged("ProjectFile");
                WindowTitle = Path.GetFileName(_projectfile) + " - " + DefaultWindowTitle;
            }
        }

        /// <summary>
        /// Gets the project data source.
        /// </summary>
        public ProjectDataSource ProjectDataSource { get; private set; }

        public bool IsDirty
        {
            get => _isdirty;
            // Raises IsDirty on every assignment, even when the value has not changed.
            set
            {
                _isdirty = value;
                RaisePropertyChanged("IsDirty");
            }
        }

        #endregion

        #region Stakeholder Options

        /// <summary>
        /// Null whenever no project is loaded.
        /// </summary>
        public IDemographicProvider DemographicProvider => Project?.DemographicProvider;

        public DemographicsViewModel DemographicsVM
        {
            get => _demographicsvm;
            set
            {
                _demographicsvm = value;
                RaisePropertyChanged("DemographicsVM");
            }
        }

        /// <summary>
        /// Gets a value that represents the <see cref="ISimulatorPermissions"/> object 
        /// (or null if not a client project).
        /// </summary>
        public ISimulatorPermissions PermissionsManager
        {
            // Only SimulatorArchive projects carry permissions; any other project type, or no
            // project, yields null.
            get => (Project as SimulatorArchive)?.Permissions;
        }

        /// <summary>
        /// Gets a value that indicates whether the client project read-only checkbox is visible `or collapsed).
        /// </summary>
        public Visibility ClientModeButtonVisibility
        {
            get
            {
                // Visible only when all five conditions hold: the project is an archive, it has
                // permissions, its ClientLicense is non-empty, the user is signed in, and the
                // ClientStakeholder product is licensed.
                if (Project is SimulatorArchive archive &&
                    archive.Permissions != null && 
                    !string.IsNullOrEmpty(archive.ClientLicense) &&
                    IsUserSignedIn &&
                    GlobalApplicationProperties.LicenseManager.IsProductLicensed(
                        LicenseManager.ProductCode.ClientStakeholder))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets whether the client project read-only checkbox is checked.
        /// </summary>
        public bool IsClientMode
        {
            // False unless the project is an archive with permissions and a non-empty
            // ClientLicense. The setter uses the same guard.
            get => Project is SimulatorArchive archive && 
                   archive.Permissions != null &&
                   !String.IsNullOrEmpty(archive.ClientLicense) &&
                   archive.Permissions.IsClientMode;
            // Outside a licensed archive the value is ignored, but the notifications still fire,
            // so a bound checkbox reads false again. DemographicsVM must be set before this setter
            // runs.
            set
            {
                if (Project is SimulatorArchive archive &&
                    archive.Permissions != null && !String.IsNullOrEmpty(archive.ClientLicense))
                {
                    archive.Permissions.IsClientMode = value;
                }
                RaisePropertyChanged("IsClientMode");
                RaisePropertyChanged("PermissionsManager");
                DemographicsVM.RaisePropertyChanged("PermissionsManager");
                DemographicsVM.RaisePropertyChanged("IsReadOnly");
            }
        }

        #endregion

        #region Exercise Properties

        /// <summary>
        /// Gets a value that indicates whether the project contains more than one exercise.
        /// </summary>
        public bool HasMultipleExercises
        {
            get
            {
                // With no project the answer is false. For an ExternalApplication source it is
                // always true, whatever the label count.
                if (Project == null)
                {
                    return false;
                }

                if (ProjectDataSource == ProjectDataSource.ExternalApplication)
                {
                    return true;
                }

                return Project.ExerciseLabels.Count > 1;
            }
        }

        /// <summary>
        /// Gets an observable collection of exercise labels that the user can select from.
        /// </summary>
        public ObservableCollection<string> ExerciseLabels
        {
            // Builds a new collection on every read, so each change notification hands the binding
            // a fresh snapshot of the project's labels.
            get => Project == null ? null : new ObservableCollection<string>(Project.ExerciseLabels);
        }

        /// <summary>
        /// Gets the exercise corresponding to the selected exercise label.
        /// </summary>
        public IConjointExerciseInfo Exercise
        {
            get => _exercise;
            // SetProperty raises the change only when the reference actually changes.
            private set => SetProperty(ref _exercise, value);
        }

        public string SelectedExerciseLabel
        {
            get => _selectedexerciselabel;
            set
            {
                // Assigning the label that is already selected does nothing, so it does not reload
                // the exercise.
                if (value != _selectedexerciselabel)
                {
                    // Save the old exercise label
                    var oldExerciseLabel = _selectedexerciselabel;

                    // Save the scenario settings in case the user cancels the label change

                    if (Exercise != null)
                    {
                        // The scenario view models are converted back with ToScenario and stored
                        // on the outgoing exercise. Their edits are then kept if the user returns
                        // to that exercise.
                        Exercise.Scenarios = _scenarios.Select((s, i) => s.ToScenario(AttributeInfo, false)).ToArray();
                    }

                    // Save the scenario label

                    var oldscenariolabel = SelectedScenario?.Label;

                    // Set the new value

                    _selectedexerciselabel = value;

                    // A null label only clears the stored selection. Exercise, the scenario list
                    // and the utility run are left as they were.
                    if (_selectedexerciselabel == null)
                    {
                        return;
                    }

                    // Ensure the selected exercise label is still valid and if not revert to the first

                    if (!Project.ExerciseLabels.Contains(_selectedexerciselabel))
                    {
                        // An unknown label falls back to the project's first exercise label.
                        _selectedexerciselabel = Project.ExerciseLabels.FirstOrDefault();
                    }

                    // Load the exercise

                    Exercise = Project
                        .GetExerciseAsync(_selectedexerciselabel, System.Threading.CancellationToken.None)
                        .GetAwaiter().GetResult();

                    // Update the currently selected exercise label

                    _project.SelectedExerciseLabel = _selectedexerciselabel;

                    // Update the scenarios

                    if (Exercise.Scenarios != null)
                    {
                        // Each rebuilt scenario gets two handlers. The dirty handler ORs the
                        // scenario's flag into IsDirty, so a clean scenario never clears the
                        // project flag. The simulating handler re-raises AnyScenarioRunning.
                        _scenarios = new ObservableCollection<ScenarioViewModel>(
                            Exercise.Scenarios.Select(s => ScenarioViewModel.FromScenario(
                                s,
                                Project,
                                Exercise,
                                DemographicProvider,
                                PermissionsManager,
                                (sender, e) => { IsDirty |= ((ScenarioViewModel) sender).IsDirty; },
                                (sender, e) => { RaisePropertyChanged("AnyScenarioRunning"); })));
                    }
                    else
                    {
                        _scenarios = new ObservableCollection<ScenarioViewModel>();
                    }

                    // The handler is attached to each newly built collection, so removing an item
                    // from it triggers ScenariosOnCollectionChanged.
                    _scenarios.CollectionChanged += ScenariosOnCollectionChanged;
                    RaisePropertyChanged("Scenarios");

                    // Select the same scenario as the old exercise if it has the same label, otherwise select the first scenario

                    //if the scenario label exists in the old selected exercise, then keep that sceanrio selected too:
                    if (_scenarios.Any())
                    {
                        // The previous scenario label is kept only when the project counts as
                        // multi-exercise. For example, if both exercises have a scenario named
                        // "Base", "Base" stays selected. Otherwise the first scenario is chosen.
                        if (HasMultipleExercises && oldscenariolabel != null &&
                            _scenarios.IndexOf(v => v.Label == oldscenariolabel) != -1)
                        {
                            SelectedScenario = _scenarios.First(v => v.Label == oldscenariolabel);
                        }
                        else
                        {
                            SelectedScenario = _scenarios.First();
                        }
                    }
                    else
                    {
                        SelectedScenario = null;
                    }

                    RaisePropertyChanged("SelectedScenario");

                    // An exercise with no utility runs is rejected by assigning the old label
                    // again. That nested call runs this whole setter for the old exercise.
                    // Afterwards _selectedexerciselabel holds the old label; if the old label was
                    // null, the nested call stored null and this call stops.
                    if (Exercise.UtilityManager.RunCount == 0)
                    {
                        _userInteraction?.Present(
                            $"No utilities found for exercise '{_selectedexerciselabel}'. Reverting to previously selected exercise.",
                            SimulatorApp.MessageBoxTitle, UserInteractionOption.Ok, UserInteractionIcon.None);
                        SelectedExerciseLabel = oldExerciseLabel;
                        if (_selectedexerciselabel == null)
                        {
                            return;
                        }
                    }

                    // A utility run already chosen for this exercise label is restored from
                    // _selectedUtilityRuns. If there is none, the exercise's own selected run is
                    // used, or else its first run label.
                    if (!_selectedUtilityRuns.ContainsKey(_selectedexerciselabel))
                    {
                        var oldUtilRun = SelectedUtilityRun;
                        SelectedUtilityRun = Exercise.UtilityManager.SelectedUtilityRun ??
                                             Exercise.UtilityManager.RunLabels.FirstOrDefault();

                        // If the exercise offers no run at all, the user is told, and the
                        // previously selected run is kept, or the first run label is used.
                        if (SelectedUtilityRun == null)
                        {
                            _userInteraction?.Present(
                                $"No utilities found for run '{SelectedUtilityRun}'. Reverting to previously selected utility run.",
                                SimulatorApp.MessageBoxTitle, UserInteractionOption.Ok, UserInteractionIcon.None);
                            SelectedUtilityRun = oldUtilRun ?? Exercise.UtilityManager.RunLabels.FirstOrDefault();
                        }
                    }
                    else
                    {
                        SelectedUtilityRun = _selectedUtilityRuns[_selectedexerciselabel];
                    }
                    
                    // Update UI:

                    RaisePropertyChanged("SelectedExerciseLabel");
                    RaisePropertyChanged("Exercise");
                    RaisePropertyChanged("UtilityRunLabels");
                    RaisePropertyChanged("SelectedUtilityRun");

                    // The project is marked dirty only if the final label differs from the
                    // starting one. A change reverted to the old label therefore leaves IsDirty
                    // untouched.
                    if (oldExerciseLabel != _selectedexerciselabel)
                    {
                        IsDirty = true;
                    }
                }
            }
        }
        
        private void ScenariosOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Remove actions call DeleteScenario, passing null. Add, Replace, Move and Reset
            // are ignored.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                DeleteScenario(null);
            }
        }

        #endregion

        #region Scenarios

        public ObservableCollection<ScenarioViewModel> Scenarios
        {
           // The setter swaps the backing collection and raises Scenarios. CloseProject uses it to
           // clear the list to null.
           get => _scenarios == null ? null : _scenarios;
           set
           {
                _scenarios = value;
                RaisePropertyChanged("Scenarios");
            }
        }

        #endregion

        #region Scenario Commands 

        public BasicCommand NewScenarioCommand { get; private set; }

        /// <summary>
        /// Expects a loaded exercise, because Scenarios and Exercise are read without null checks.
        /// </summary>
        private void NewScenario(object parameter)
        {
            UIServices.SetBusyState();

            // Get all of the existing scenario labels

            UniqueLabelManager umngr = new UniqueLabelManager(false, false);

            // The existing scenario labels are registered so that Uniqueify can return a label
            // that none of them uses yet.
            if (Scenarios.Count > 0)
            {
                umngr.AddRange(Scenarios.Select(s => s.Label), true);
            }

            // Create a new scenario
            ScenarioViewModel scenario = ScenarioViewModel.CreateNew(Project, Exercise, DemographicProvider, PermissionsManager);
            // Gets the same dirty and simulating wiring that scenarios receive when an exercise
            // loads.
            scenario.IsDirtyChanged += (sender, e) => { IsDirty |= scenario.IsDirty; };
            scenario.IsSimulatingChanged += (sender, args) => { RaisePropertyChanged("AnyScenarioRunning"); };
            // The default label is passed through Uniqueify, so a new scenario does not reuse an
            // existing scenario label.
            scenario.Label = umngr.Uniqueify("My Scenario", true);

            //Ensure the simulation method matches this project's default sim method:
            scenario.Settings.SimulationMethod = DefaultSimulationMethod.FromDescription<SimulationMethod>();

            // When there is a New Scenario, pre-fill its values based on the existing settings, 
            // in the case that the parameters are shared (defaulted to 'true')
            if (Scenarios.Count > 0)
            {
                //these share settings if they are not specified in Exercise.AdditionalSettings
                if (Exercise.AdditionalSettings.GetValueAsType("ShareRFCSettings", true))
                {
                    // Each share flag defaults to true when the exercise's AdditionalSettings
                    // lacks the key. Values come from Scenarios[0], the first scenario in the
                    // list, not the selected one. Clone and Copy give the new scenario its own
                    // objects, while Exponent is assigned directly.
                    scenario.Settings.RFCSettings = Scenarios[0].Settings.RFCSettings.Clone();
                }

                if (Exercise.AdditionalSettings.GetValueAsType("ShareSoPSettings", true))
                {
                    scenario.Settings.SoPSettings = Scenarios[0].Settings.SoPSettings.Clone();
                }

                if (Exercise.AdditionalSettings.GetValueAsType("ShareExponent", true))
                {
                    scenario.Settings.Exponent = Scenarios[0].Settings.Exponent;
                }

                if (Exercise.AdditionalSettings.GetValueAsType("ShareReportingObjectives", true))
                {
                    scenario.Settings.ReportObjectives = Scenarios[0].Settings.ReportObjectives.Copy();
                }
            }
            else //Default the RFC error settings to 'Use random error from utility run' if this is the first scenario:
            {
                // The first scenario applies correlated error to every non-price attribute. For
                // example, attributes [Brand, Price, Size] give indices [0, 2].
                scenario.Settings.RFCSettings.AttributesUsingCorrelatedError = Exercise.AttributeInfo.IndicesOf(x => !x.IsPrice).ToArray();
            }

            // Adding raises CollectionChanged with Add, which the scenarios handler ignores.
            Scenarios.Add(scenario);

            // select the first newly added scenario
            if (Scenarios.Count == 1)
            {
                // Only the first scenario in an empty list gets selected. Later additions leave
                // the current selection alone.
                SelectedScenario = scenario;
            }

            IsDirty = true;

            RaisePropertyChanged("Scenarios");
            RaisePropertyChanged("SelectedScenario");
            RaisePropertyChanged("HasScenarios");
        }

        public DelegateCommand<Window> ImportScenarioCommand { get; private set; }

        /// <summary>
        /// Builds one scenario whose options are the product rows of a CSV file. Any exception from
        /// the dialog, the reader or the checks is reported through the catch below, and then no
        /// scenario is added.
        /// </summary>
        private void ImportScenario(Window window)
        {
            UIServices.SetBusyState();

            try
            {
                // Create a dynamic option list which will represent the scenario

                var options = new DynamicDictionaryCollection();

                // The row template holds a "Selected" flag, a "LABEL@INTERNAL" key for the row
                // label, and one key per attribute label. Each imported row is an EmptyCopy of it.
                var template = new BindableDynamicDictionary();
                template["Selected"] = false;
                template["LABEL@INTERNAL"] = string.Empty;

                for (int i = 0; i < AttributeInfo.Count; i++)
                {
                    template[AttributeInfo[i].Label] = string.Empty;
                }

                options.ItemTemplate = template;

                // Get the import file reader

                OpenFileDialog dlgOpen = new OpenFileDialog
                {
                    Title = "Select Starting Product Definitions File",
                    DefaultExt = ".csv",
                    Filter = SimulatorApp.CSVFileFilter
                };

                if (dlgOpen.ShowDialog(window).GetValueOrDefault())
                {
                    // Open the CSV file and parse it into the dynamic option list 
                    using (CsvFileReader reader = new CsvFileReader(dlgOpen.FileName, false, ApplicationSettings.Locale))
                    {
                        // Verify that the number of columns match

                        var row = reader.ReadRecord();

                        // Only the first record's width is checked. It must equal the attribute
                        // count plus one label column, so 3 attributes need 4 columns.
                        if (row.Length != AttributeInfo.Count + 1)
                        {
                            throw new Exception(
                                string.Format(
                                    "The CSV file '{0}' was expected to have {1} columns, but the file contains {2} columns.  The number of columns should be the number attributes plus one for the label field.",
                                    dlgOpen.FileName, AttributeInfo.Count + 1, row.Length));
                        }

                        // Determine whether or not there is a header row
                        if (_userInteraction?.Present("Does the file contain a header row?",
                                SimulatorApp.MessageBoxTitle, UserInteractionOption.YesNo,
                                UserInteractionIcon.None) == UserInteractionResult.Yes)
                        {
                            // The header question comes after the first record has been read, and
                            // answering Yes discards that record. With no _userInteraction the
                            // answer counts as No, so the first record is imported.
                            row = reader.ReadRecord();
                        }

                        // Iterate over each of the product rows, parse them into a template row (containing
                        // the labels), and finally add the read product row to the importedOptions list.

                        while (row != null)
                        {
                            // Only add the row to the option list if it's not empty

                            if (row.Any(s => !string.IsNullOrWhiteSpace(s)))
                            {
                                // Rows whose cells are all empty or whitespace are skipped. For
                                // the other rows, column 0 becomes the label and column i+1 fills
                                // attribute i.
                                var newRow = template.EmptyCopy();

                                newRow["LABEL@INTERNAL"] = row[0];

                                // Convert each of the attributes

                                for (int i = 0; i < AttributeInfo.Count; i++)
                                {
                                    newRow[AttributeInfo[i].Label] = row[i + 1];
                                }

                                options.Add(newRow);
                            }

                            row = reader.ReadRecord();
                        }
                    }

                    // Create a new scenario from the imported scenario

                    UniqueLabelManager umngr = new UniqueLabelManager(false, false);

                    // The scenario's own label comes from "My Scenario" made unique. The CSV row
                    // labels stay only on the individual options.
                    if (Scenarios.Count > 0)
                    {
                        umngr.AddRange(Scenarios.Select(s => s.Label), true);
                    }

                    // Create a new scenario
                    ScenarioViewModel scenario = ScenarioViewModel.CreateNew(Project, Exercise, DemographicProvider, PermissionsManager);
                    scenario.IsDirtyChanged += (sender, e) => { IsDirty |= scenario.IsDirty; };
                    scenario.IsSimulatingChanged += (sender, args) => { RaisePropertyChanged("AnyScenarioRunning"); };
                    scenario.Label = umngr.Uniqueify("My Scenario", true);
                    //Ensure the simulation method matches this project's default sim method:
                    scenario.Settings.SimulationMethod = DefaultSimulationMethod.FromDescription<SimulationMethod>();

                    // Add the new option
                    foreach (var option in options)
                    {
                        scenario.Options.Add(option);
                    }

                    // The same share flags as NewScenario apply. Unlike NewScenario, an import
                    // into an empty list leaves the correlated-error attributes at whatever
                    // CreateNew set.
                    if (Scenarios.Count > 0)
                    {
                        if (Exercise.AdditionalSettings.GetValueAsType("ShareRFCSettings", true))
                        {
                            scenario.Settings.RFCSettings = Scenarios[0].Settings.RFCSettings.Clone();
                        }

                        if (Exercise.AdditionalSettings.GetValueAsType("ShareSoPSettings", true))
                        {
                            scenario.Settings.SoPSettings = Scenarios[0].Settings.SoPSettings.Clone();
                        }

                        if (Exercise.AdditionalSettings.GetValueAsType("ShareExponent", true))
                        {
                            scenario.Settings.Exponent = Scenarios[0].Settings.Exponent;
                        }

                        if (Exercise.AdditionalSettings.GetValueAsType("ShareReportingObjectives", true))
                        {
                            scenario.Settings.ReportObjectives = Scenarios[0].Settings.ReportObjectives.Copy();
                        }
                    }

                    Scenarios.Add(scenario);

                    // select the first newly added scenario

                    if (Scenarios.Count == 1)
                    {
                        // Only the first scenario in an empty list gets selected. Later additions
                        // leave the current selection alone.
                        SelectedScenario = scenario;
                    }

                    IsDirty = true;

                    RaisePropertyChanged("Scenarios");
                    RaisePropertyChanged("SelectedScenario");
                    RaisePropertyChanged("HasScenarios");
                }
            }
            catch (Exception e)
            {
                // The exception message is shown as an error dialog; nothing is rethrown.
                _userInteraction?.Present(e.Message, SimulatorApp.MessageBoxTitle, UserInteractionOption.Ok, UserInteractionIcon.Error);
            }
        }

        public DelegateCommand<Window> NewWtpScenarioCommand { get; private set; }

        /// <summary>
        /// Opens the WTP creation window modally over the given window. It proceeds only if that
        /// view model reports Success, and then builds the options against the current exercise.
        /// </summary>
        private void NewWtpScenario(Window window)
        {
            try
            {
                var createscenariovm = new CreateWtpScenarioViewModel(AttributeInfo, ApplicationSettings.Locale);

                WindowViewLoadService.ShowWindow(createscenariovm, true, window);
                if (createscenariovm.Success)
                {
                    // Create a dynamic option list which will represent the scenario
                    DynamicDictionaryCollection options = createscenariovm.CreateOptions(Exercise);

                    // Create a new scenario from the created scenario
                    UniqueLabelManager umngr = new UniqueLabelManager(false, false);

                    if (Scenarios.Count > 0)
                    {
                        umngr.AddRange(Scenarios.Select(s => s.Label), true);
                    }

                    ScenarioViewModel scenario = ScenarioViewModel.CreateNew(Project, Exercise, DemographicProvider, PermissionsManager);
                    scenario.IsDirtyChanged += (sender, e) => { IsDirty |= scenario.IsDirty; };
                    scenario.IsSimulatingChanged += (sender, args) => { RaisePropertyChanged("AnyScenarioRunning"); };
                    // Unlike the other creation commands, the method is fixed to WTP and the
                    // search algorithm to WTP, instead of using the project default.
                    scenario.Label = umngr.Uniqueify("My WTP Scenario", true);
                    scenario.Settings.SimulationMethod = SimulationMethod.WTP;

                    // Add the new scenario items
                    foreach (var o in options)
                    {
                        scenario.Options.Add(o);
                    }

                    scenario.SelectedSearchAlgorithm = SearchAlgorithm.WTP;

                    // Settings are shared only when other scenarios exist, using the same exercise
                    // flags and the first scenario as the other creation commands.
                    if (Scenarios.Any())
                    {
                        if (Exercise.AdditionalSettings.GetValueAsType("ShareRFCSettings", true))
                        {
                            scenario.Settings.RFCSettings = Scenarios[0].Settings.RFCSettings.Clone();
                        }

                        if (Exercise.AdditionalSettings.GetValueAsType("ShareSoPSettings", true))
                        {
                            scenario.Settings.SoPSettings = Scenarios[0].Settings.SoPSettings.Clone();
                        }

                        if (Exercise.AdditionalSettings.GetValueAsType("ShareExponent", true))
                        {
                            scenario.Settings.Exponent = Scenarios[0].Settings.Exponent;
                        }

                        if (Exercise.AdditionalSettings.GetValueAsType("ShareReportingObjectives", true))
                        {
                            scenario.Settings.ReportObjectives = Scenarios[0].Settings.ReportObjectives.Copy();
                        }
                    }

                    Scenarios.Add(scenario);

                    // select the first newly added scenario
                    if (Scenarios.Count == 1)
                    {
                        // Only the first scenario in an empty list gets selected. Later additions
                        // leave the current selection alone.
                        SelectedScenario = scenario;
                    }

                    IsDirty = true;

                    RaisePropertyChanged("Scenarios");
                    RaisePropertyChanged("SelectedScenario");
                    RaisePropertyChanged("HasScenarios");
                }
            }
            catch (Exception e)
            {
                // Errors from the creation window or from option building are shown as an error
                // dialog.
                _userInteraction?.Present(e.Message, SimulatorApp.MessageBoxTitle, UserInteractionOption.Ok, UserInteractionIcon.Error);
            }
        }

        public BasicCommand DuplicateScenarioCommand { get; private set; }

        #endregion

        #endregion
    }
}
