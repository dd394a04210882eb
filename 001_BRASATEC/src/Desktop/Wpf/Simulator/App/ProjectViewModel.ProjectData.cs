/*
 * Holds the open conjoint project's state for the simulator window and drives saving, closing,
 * exercise switching and scenario creation. Project, ProjectDataSource and IsDirty are the shared
 * state: edits set IsDirty, SaveProject chooses a save path from the data source, and CloseProject
 * runs that save first and then resets everything unless the save was cancelled. Setting
 * SelectedExerciseLabel loads that exercise, rebuilds the scenario view models from its stored
 * scenarios and picks a utility run. SaveExistingScenarios writes the view models back into the
 * exercise before a switch or save. Many properties here are computed from Project, so changes to
 * it are followed by change notifications for those dependents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using BRASATEC.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    // this is primarily here to prevent the double nest of BRASATEC.Desktop.Wpf.Simulator.App.ViewModels
    // ideally this becomes "UIModel", to cover other UI requirements, but that generates a lot of
    // cleanup work so will become a version 2 item
    internal partial class ProjectViewModel : BindableBase, IEditableTextLabelValidationInfoProvider
    {
            #region Project Data

            #region Project File
            /// <summary>
            /// The setter also raises notifications for HasProject and PermissionsManager, because
            /// both are computed from this value and have no setters of their own to announce a
            /// change.
            /// </summary>
            internal IConjointProject Project
            {
                get => _project;
                set
                {
                    _project = value;
                    RaisePropertyChanged(nameof(Project));
                    RaisePropertyChanged(nameof(HasProject));
                    RaisePropertyChanged(nameof(PermissionsManager));
                }
            }

            public bool HasProject => Project != null;

            /// <summary>
            /// Setting the path also rebuilds the window title from its file name, so a path ending
            /// in study.sim gives "study.sim - " followed by DefaultWindowTitle.
            /// </summary>
            public string ProjectFile
            {
                get => _projectfile;
                private set
                {
                    _projectfile = value;
                    RaisePropertyChanged(nameof(ProjectFile));
                    WindowTitle = $"{Path.GetFileName(_projectfile)} - {DefaultWindowTitle}";
                }
            }

            /// <summary>
            /// Records where the loaded project came from; SaveProject, SaveAsProject and
            /// HasMultipleExercises branch on it, and None means no project is open.
            /// </summary>
            public ProjectDataSource ProjectDataSource { get; private set; }

            /// <summary>
            /// Set by edits across the view model and by scenario dirty handlers, and cleared only
            /// after a completed save or a close; SaveProject does nothing while it is false.
            /// </summary>
            public bool IsDirty
            {
                get => _isdirty;
                set
                {
                    _isdirty = value;
                    RaisePropertyChanged(nameof(IsDirty));
                }
            }

            /// <summary>
            /// Saves the project according to its data source. A bool parameter marks a save made
            /// while closing, so true skips reopening the saved file. The string "UserClick" marks
            /// an explicit save, which skips the confirmation prompt. Any other value, or null,
            /// prompts first. On cancel it sets ShouldStillOpen false and CancelViewClosing true so
            /// callers can stop the close or open that is waiting on it.
            /// </summary>
            private async void SaveProject(object parameter)
            {
                bool userClicked = false;
                bool isclosing = false;
                if (parameter != null)
                {
                    if (parameter is bool)
                    {
                        isclosing = (bool)parameter;
                    }
                    else
                    {
                        string source = parameter as string;
                        if (source != null)
                        {
                            // The match is exact and case sensitive, so "userclick" still gets the
                            // prompt.
                            userClicked = String.Compare(source, "UserClick") == 0;
                        }
                    }
                }

                // Both flags are reset on every call so a result left from an earlier save cannot
                // cancel this close or open. The cancel paths below set them again before any
                // await, which lets CloseProject read them right after calling this method.
                CancelViewClosing = false;
                ShouldStillOpen = true;
                if( ProjectDataSource == ProjectDataSource.None )
                {
                    // Shouldn't get here, we're disabling the Save Command when no project open,
                    // but just to make sure
                    return;
                }

                // A clean project needs no save, so nothing is written and the flags keep their
                // reset values.
                if (IsDirty)
                {
                    // External application projects are not written to a file here. The current
                    // scenarios are pushed into each exercise object of the project, and IsDirty
                    // is left as it is.
                    if (ProjectDataSource == ProjectDataSource.ExternalApplication)
                    {
                        // attempt save from lightweight simulator to external app
                        foreach (string exLabel in Project.ExerciseLabels)
                        {
                            IConjointExerciseInfo oExInfo = await Project.GetExercise(exLabel, CancellationToken.None);

                            if (oExInfo != null)
                            {
                                // SaveExistingScenarios writes the view models into the currently
                                // selected exercise. The same list is then converted again with
                                // this exercise's attribute info and assigned to it, so every
                                // exercise gets the same scenarios.
                                SaveExistingScenarios();
                                oExInfo.Scenarios = Scenarios?.Select(v => v.ToScenario(oExInfo.AttributeInfo, false)).ToList<IConjointScenario>();
                            }
                        }
                    }
                    else
                    {
                        // Starting from Yes means an explicit user save goes straight to saving.
                        // With no interaction service the result is null, which matches neither
                        // Cancel nor Yes, and a No answer does the same: nothing is saved and
                        // IsDirty stays set.
                        UserInteractionResult? result = UserInteractionResult.Yes;
                        if( !userClicked )
                        {
                            result = _userInteraction?.Present(
                                $"Project '{Path.GetFileName(ProjectFile)}' has unsaved changes. Would you like to save the changes?", "Save project",
                            UserInteractionOption.YesNoCancel);
                        }

                        if (result == UserInteractionResult.Cancel)
                        {
                            ShouldStillOpen = false;
                            CancelViewClosing = true;
                        }
                        else if (result == UserInteractionResult.Yes)
                        {
                            // HBU and CSV sources have no archive of their own, so they are saved
                            // by creating a new .sim archive at a path the user picks.
                            if (ProjectDataSource.IsOneOf(ProjectDataSource.HbuFile, ProjectDataSource.CsvFile))
                            {
                                SaveFileDialog dlgSave = new SaveFileDialog()
                                {
                                    Title = "Save Project",
                                    DefaultExt = ".sim",
                                    // Some clients complained that their tools were blocked by the zip extension, so projects are saved as .sim
                                    Filter = SimulatorApp.SaveFileFilter,
                                    InitialDirectory = this.ApplicationSettings.DefaultNewProjectDirectory,
                                    // For existing projects, this names the project with a .sim and saves it in the project's directory (overwriting the previous outdated open project file).
                                    // It is better to force the user to save with a new name.
                                    FileName = Path.Combine(this.ApplicationSettings.DefaultNewProjectDirectory, Project.ProjectLabel),
                                };
                                if (dlgSave.ShowDialog().GetValueOrDefault())
                                {
                                    UIServices.SetBusyState();
                                    // Before the archive is created from Project, the current
                                    // scenario view models are written into the selected exercise
                                    // and the selected label is stored on the project.
                                    if( Exercise != null)
                                    {
                                        Exercise.Scenarios = _scenarios.Select((v, i) => v.ToScenario(AttributeInfo, true)).ToArray();

                                        Project.SelectedExerciseLabel = SelectedExerciseLabel;
                                    }
                                    await SimulatorArchive.CreateAsync(dlgSave.FileName,
                                    Project,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null, null
                                    );

                                    // The new archive is added to the recent list, and the list
                                    // binding is refreshed.
                                    MostRecentProjectManager.AddRecentProject(dlgSave.FileName);
                                    RaisePropertyChanged(nameof(RecentProjects));

                                    IsDirty = false;

                                    // Reopening the saved archive switches the window to the newly
                                    // written file. During a close this is skipped, because the
                                    // project is about to be discarded.
                                    if (!isclosing)
                                    {
                                        await OpenProjectFileAsync(dlgSave.FileName);
                                    }
                                }
                                else
                                {
                                    // Cancelling the file dialog also cancels the close, and the
                                    // open that waits on it, so unsaved changes are kept.
                                    ShouldStillOpen = false;
                                    CancelViewClosing = true;
                                }
                            }
                            else if (ProjectDataSource == ProjectDataSource.SimPackageFile)
                            {
                                // A project from a .sim archive is saved in place; the cast below
                                // expects Project to be a SimulatorArchive for this source.
                                UIServices.SetBusyState();
                                if( Exercise != null )
                                {
                                    // Unlike the import path, the exercise label is not copied to
                                    // the project here, because SelectedExerciseLabel already
                                    // stores it on the project whenever it changes.
                                    Exercise.Scenarios = _scenarios.Select((s, i) => s.ToScenario(AttributeInfo, true)).ToArray();
                                }
                                await ((SimulatorArchive)Project).SaveAsync();
                                IsDirty = false;
                            }
                        }
                    }
                }
            }
            #endregion Project File

            #region Save As...
            /// <summary>
            /// Enabled only while a project is loaded, through CanSaveAsProject.
            /// </summary>
            public DelegateCommand SaveAsProjectCommand { get; private set; }
            private bool CanSaveAsProject()
            {
                return HasProject;
            }
            /// <summary>
            /// Writes the project to a new file chosen by the user, records it as recent, clears
            /// IsDirty and reopens the new file, so later saves go to that copy. Cancelling the
            /// dialog changes nothing and leaves IsDirty as it was.
            /// </summary>
            private async void SaveAsProject()
            {
                if (ProjectDataSource == ProjectDataSource.None)
                {
                    // Shouldn't get here, we're disabling the Save As Command when no project open
                    return;
                }

                SaveFileDialog dlgSave = new SaveFileDialog()
                {
                    Title = "Save Project",
                    DefaultExt = ".sim",
                    // Some clients complained that their tools were blocked by the zip extension, so projects are saved as .sim
                    Filter = SimulatorApp.SaveFileFilter,
                };

                // The suggested name is the project's label placed in the dialog's initial
                // directory.
                dlgSave.FileName = Path.Combine(dlgSave.InitialDirectory, Project.ProjectLabel);

                if (dlgSave.ShowDialog().GetValueOrDefault())
                {
                    UIServices.SetBusyState();
                    await SaveAsAsync(dlgSave.FileName);

                    MostRecentProjectManager.AddRecentProject(dlgSave.FileName);
                    RaisePropertyChanged(nameof(RecentProjects));

                    IsDirty = false;
                    await OpenProjectFileAsync(dlgSave.FileName);
                }
            }

            #endregion Save As...

            #region Close Project
            /// <summary>
            /// The string parameter selects whether unsaved changes are saved first;
            /// CanCloseProject ignores it and depends only on HasProject.
            /// </summary>
            public DelegateCommand<string> CloseProjectCommand { get; private set; }
            private bool CanCloseProject(string a)
            {
                return HasProject;
            }

            /// <summary>
            /// Closes the current project. An empty or null parameter saves first when the project
            /// is dirty, while exactly "nosave" discards unsaved changes. For example, "nosave"
            /// gives saveFile false, so a dirty project is dropped with no prompt.
            /// </summary>
            private void CloseProject(string parameter)
            {
                bool saveFile = true;
                if (!string.IsNullOrEmpty(parameter))
                {
                    saveFile = string.Compare(parameter, "nosave") != 0;
                }

                if (IsDirty && saveFile)
                {
                    // Passing true marks this as a close, so saving an imported project does not
                    // reopen the file that is being closed. Choosing Cancel in the prompt or the
                    // save dialog sets CancelViewClosing, and the project stays open.
                    SaveProject(true);
                }

                // All project state is cleared and every dependent binding is notified, since many
                // of these properties read Project or the exercise and would otherwise show stale
                // values.
                if (!CancelViewClosing)
                {
                    ProjectDataSource = ProjectDataSource.None;
                    Project = null;
                    ProjectFile = string.Empty;
                    // The utility runs remembered for each exercise are cleared, so a later
                    // project does not reuse labels from this one.
                    this._selectedUtilityRuns.Clear();
                    _selectedScenarios.Clear();

                    Exercise = null;
                    SelectedExerciseLabel = null;
                    Scenarios = null;
                    SelectedScenario = null;
                    IsDirty = false;
                    WindowTitle = DefaultWindowTitle;
                    DemographicsVM = null;
                    ProjectDataSelectedTabIdx = 0;

                    RaisePropertyChanged(nameof(PermissionsManager));
                    RaisePropertyChanged(nameof(ClientModeButtonVisibility));
                    RaisePropertyChanged(nameof(IsClientMode));
                    RaisePropertyChanged(nameof(ExerciseLabels));
                    RaisePropertyChanged(nameof(SelectedExerciseLabel));
                    RaisePropertyChanged(nameof(SelectedUtilityRun));
                    RaisePropertyChanged(nameof(UtilityRunLabels));
                    RaisePropertyChanged(nameof(Scenarios));
                    RaisePropertyChanged(nameof(SelectedScenario));
                    RaisePropertyChanged(nameof(DemographicsVM));
                    RaisePropertyChanged(nameof(BrandingColor));
                    RaisePropertyChanged(nameof(BrandingImage));

                    // Other parts of the application learn of the close through this event, which
                    // is published only after the state has been reset.
                    SystemEvents.Events.GetEvent<ProjectClosedEvent>().Publish();
                }
            }

            #endregion Close Project
            public DelegateCommand BrowseNewProjectDefaultFolderCommand { get; private set; }

            /// <summary>
            /// Lets the user pick the folder that the new-project save dialog starts in; the
            /// setting changes only when the dialog returns OK.
            /// </summary>
            private void BrowseNewProjectDefaultFolder()
            {
                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                fbd.ShowNewFolderButton = true;
                fbd.SelectedPath = this.ApplicationSettings.DefaultNewProjectDirectory;
                fbd.Description = "Select the default folder for new projects";
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.ApplicationSettings.DefaultNewProjectDirectory = fbd.SelectedPath;
                }
            }

            #region General Project Settings
            /// <summary>
            /// Lists the description text of every SimulationMethod value, the same form
            /// DefaultSimulationMethod stores, so a picked entry can be saved as it is.
            /// </summary>
            public IEnumerable<string> AvailableSimulationMethods
            {
                get
                {
                    return Analysis.EnumerationExtensions.GetValues<SimulationMethod>()
                        .Select(m => m.ToDescription());
                }
            }

            /// <summary>
            /// CreateNewScenario converts this text back to a SimulationMethod with
            /// FromDescription, so the stored value is expected to be one of the descriptions from
            /// AvailableSimulationMethods.
            /// </summary>
            public string DefaultSimulationMethod
            {
                get
                {
                    if( Project == null )
                    {
                        return SimulationMethod.RandomizedFirstChoice.ToDescription();
                    }
                    // The method is stored as its description text in AdditionalSettings, and
                    // Randomized First Choice is used when no value is present.
                    return Project.AdditionalSettings.GetValueAsType<string>(nameof(DefaultSimulationMethod), SimulationMethod.RandomizedFirstChoice.ToDescription());
                }
                // The value is stored only when a project is open, but IsDirty is set either way.
                set
                {
                    if( Project != null)
                    {
                        Project.AdditionalSettings[nameof(DefaultSimulationMethod)] = value;
                    }
                    IsDirty = true;
                    RaisePropertyChanged(nameof(DefaultSimulationMethod));
                }
            }
            #endregion General Project Settings

            #region Project Demographics
            /// <summary>
            /// Null when no project is open; it is passed to each new or loaded scenario view
            /// model.
            /// </summary>
            public IDemographicProvider DemographicProvider => Project?.DemographicProvider;
            /// <summary>
            /// Set to null on close. The IsClientMode setter calls methods on it directly, so it
            /// needs to be set whenever that setter runs.
            /// </summary>
            public DemographicsViewModel DemographicsVM
            {
                get => _demographicsvm;
                set
                {
                    _demographicsvm = value;
                    RaisePropertyChanged(nameof(DemographicsVM));
                }
            }

            #endregion Project Demographics

            #region Access Controls
            /// <summary>
            /// Only archive-based projects carry permissions; for other sources, or with no
            /// project, this is null.
            /// </summary>
            public ISimulatorPermissions PermissionsManager => (Project as SimulatorArchive)?.Permissions;

            /// <summary>
            /// The client-mode button shows only for an archive with permissions and a non-empty
            /// client license, and only while the user is signed in and the required product is
            /// licensed. If any check fails, the button is collapsed.
            /// </summary>
            public Visibility ClientModeButtonVisibility
            {
                get
                {
                    if( Project is SimulatorArchive archive &&
                        archive.Permissions != null &&
                        !string.IsNullOrEmpty(archive.ClientLicense) &&
                        IsUserSignedIn &&
                        GlobalApplicationProperties.LicenseManager.IsProductLicensed(BRASATEC.Desktop.Licensing.LicenseManager.ProductCode.AcbcQuants) )
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
            }

            /// <summary>
            /// Reads true only when the archive passes the same permission and license checks as
            /// the button and its permissions are in client mode. The button's sign-in and product
            /// checks do not apply here.
            /// </summary>
            public bool IsClientMode
            {
                get
                {
                    return Project is SimulatorArchive archive &&
                         archive.Permissions != null &&
                         !string.IsNullOrEmpty(archive.ClientLicense) &&
                         archive.Permissions.IsClientMode;
                }
                // The value is stored only when the archive checks pass, yet notifications are
                // always raised, so a rejected change makes bindings re-read the getter and show
                // the real state.
                set
                {
                    if( Project is SimulatorArchive archive &&
                        archive.Permissions != null &&
                        !string.IsNullOrEmpty(archive.ClientLicense))
                    {
                        archive.Permissions.IsClientMode = value;
                    }
                    RaisePropertyChanged(nameof(IsClientMode));
                    RaisePropertyChanged(nameof(PermissionsManager));
                    // The demographics view model is told to re-read its permissions and read-only
                    // state, so its bindings refresh with the new mode.
                    DemographicsVM.RaisePropertyChanged(nameof(PermissionsManager));
                    DemographicsVM.RaisePropertyChanged(nameof(DemographicsViewModel.IsReadOnly));
                }
            }
            #endregion Access Controls

            #region Exercise 
            /// <summary>
            /// External application projects always report true without counting. Other projects
            /// need more than one exercise label, so one label or none gives false.
            /// </summary>
            public bool HasMultipleExercises
            {
                get
                {
                    if( Project == null)
                    {
                        return false;
                    }
                    if (ProjectDataSource == ProjectDataSource.ExternalApplication)
                    {
                        // Requires extra calls to decode external applications
                        return true;
                    }
                    return Project.ExerciseLabels.Count > 1;
                }
            }
            /// <summary>
            /// Builds a fresh collection on each read, so the bound list shows project changes only
            /// after ExerciseLabels is notified, as CloseProject does.
            /// </summary>
            public ObservableCollection<string> ExerciseLabels => Project == null ? null : new ObservableCollection<string>(Project.ExerciseLabels);

            /// <summary>
            /// Set only from SelectedExerciseLabel and on close; SetProperty raises the
            /// notification only when the value actually changes.
            /// </summary>
            public IConjointExerciseInfo Exercise { get => _exercise; private set => SetProperty(ref _exercise, value); }

            /// <summary>
            /// Switching exercises saves the current scenarios into the old exercise, loads the new
            /// one, rebuilds the scenario view models from it, and then restores the scenario and
            /// utility-run selections. The steps run synchronously and block on GetExercise, so
            /// callers see the finished state when the setter returns.
            /// </summary>
            public string SelectedExerciseLabel
            {
                get => _selectedExerciseLabel;
                set
                {
                    if (value != _selectedExerciseLabel)
                    {
                        var oldExerciseLabel = _selectedExerciseLabel;
                        // This must run before _selectedExerciseLabel changes, because it writes
                        // into the Exercise that is still current.
                        SaveExistingScenarios();
                        // Save off current selection so if label doesn't exist, just set back the previous one....
                        var oldScenarioLabel = SelectedScenario?.Label;
                        _selectedExerciseLabel = value;
                        // A null label stops here, leaving Exercise and the scenarios as they were
                        // and raising no notification.
                        if (_selectedExerciseLabel == null)
                        {
                            return;
                        }
                        // An unknown label falls back to the first label, or to null when the
                        // project has none.
                        if (!Project.ExerciseLabels.Contains(_selectedExerciseLabel))
                        {
                            _selectedExerciseLabel = Project.ExerciseLabels.FirstOrDefault();
                        }

                        Exercise = Project.GetExercise(_selectedExerciseLabel, CancellationToken.None).GetAwaiter().GetResult();
                        // On the first selection, when the chosen exercise has no utility manager,
                        // every exercise is checked in order and the first one with utilities
                        // becomes selected. For example, with labels A, B and C where only C has
                        // utilities, the message names A and B, adds the support line, and C is
                        // selected.
                        if (oldExerciseLabel == null && Exercise.UtilityManager == null)
                        {
                            // Validating while not selected, show message
                            StringBuilder sb = new StringBuilder();
                            foreach (string key in Project.ExerciseLabels)
                            {
                                Exercise = Project.GetExercise(key, CancellationToken.None).GetAwaiter().GetResult();
                                if (Exercise.UtilityManager == null)
                                {
                                    // If a project has multiple exercises, utilities should exist for each, but currently does not validate all
                                    // This will warn a bit earlier than validating after the scenario is updated as well.
                                    sb.AppendLine("Utilities expected for Exercise: " + key + " but were not found.");
                                }
                                else
                                {
                                    _selectedExerciseLabel = key;
                                    if (sb.Length > 0)
                                    {
                                        sb.AppendLine("Please contact Customer Support about this error and be prepared with Project files.");
                                    }
                                    break;
                                }
                            }
                            // When the loop finds no exercise with utilities, Exercise is left as
                            // the last exercise checked and the label stays as requested.
                            if (Exercise.UtilityManager == null)
                            {
                                sb.AppendLine("Unable to find Utilities for any exercise.  Please contact Customer Support.");
                            }
                            _userInteraction?.Present(sb.ToString(), SimulatorApp.MessageBoxTitle, UserInteractionOption.Ok);
                        }
                        // Keeps the project's own selected label in step with this property, so
                        // saves carry it along with the project.
                        _project.SelectedExerciseLabel = _selectedExerciseLabel;

                        if (Exercise.Scenarios != null)
                        {
                            // Each stored scenario becomes a view model wired to the project. Its
                            // dirty handler ORs into IsDirty, so a scenario turning clean never
                            // clears the project flag, and its simulating handler refreshes
                            // AnyScenarioRunning.
                            _scenarios = new ObservableCollection<ScenarioViewModel>(Exercise.Scenarios
                                .Select(s => ScenarioViewModel.FromScenario(
                                    s, 
                                    Project,
                                    Exercise,
                                    DemographicProvider, 
                                    PermissionsManager,
                                    (sender, e) => { 
                                        IsDirty |= ((ScenarioViewModel)sender).IsDirty; 
                                    },
                                    (sender, e) => {
                                        RaisePropertyChanged(nameof(AnyScenarioRunning));
                                    }
                                    )));
                        }
                        else
                        {
                            _scenarios = new ObservableCollection<ScenarioViewModel>();
                        }
                        // Removals from the new collection are forwarded through
                        // ScenariosOnCollectionChanged.
                        _scenarios.CollectionChanged += ScenariosOnCollectionChanged;

                        RaisePropertyChanged(nameof(Scenarios));
                        if (_scenarios.Any())
                        {
                            // When there are several exercises, the scenario with the same label
                            // as before stays selected if the new exercise has one; otherwise the
                            // first scenario is selected.
                            if( HasMultipleExercises && oldScenarioLabel != null && _scenarios.IndexOf(v => v.Label == oldScenarioLabel) != -1)
                            {
                                SelectedScenario = _scenarios.First(v => v.Label == oldScenarioLabel);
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

                        // A run count of zero counts as having no utilities. The recursive call
                        // sets the label back to the previous one. When that is null, the
                        // recursion returns straight after storing null, and this frame stops
                        // too.
                        if (Exercise.UtilityManager == null || Exercise.UtilityManager.RunCount == 0)
                        {
                            _userInteraction?.Present($"No utilities found for exercise '{_selectedExerciseLabel}'. Reverting to previously selected exercise.", SimulatorApp.MessageBoxTitle, UserInteractionOption.Ok);
                            SelectedExerciseLabel = oldExerciseLabel;
                            if (_selectedExerciseLabel == null)
                            {
                                return;
                            }
                        }

                        // Each exercise remembers its utility run in _selectedUtilityRuns. An
                        // exercise not yet seen takes the manager's selected run, or else its
                        // first run label. If that is null, the previous run is restored, or the
                        // first label is tried again.
                        if (!_selectedUtilityRuns.ContainsKey(_selectedExerciseLabel))
                        {
                            var savedSelectedUtilityRun = SelectedUtilityRun;
                            SelectedUtilityRun = Exercise.UtilityManager.SelectedUtilityRun ??
                                Exercise.UtilityManager.RunLabels.FirstOrDefault();
                            if (SelectedUtilityRun == null)
                            {
                                _userInteraction?.Present($"No utilities found for run '{SelectedUtilityRun}'. Reverting to previously selected utility run.", SimulatorApp.MessageBoxTitle, UserInteractionOption.Ok);
                                SelectedUtilityRun = savedSelectedUtilityRun ?? Exercise.UtilityManager.RunLabels.FirstOrDefault();
                            }
                        }
                        else
                        {
                            SelectedUtilityRun = _selectedUtilityRuns[_selectedExerciseLabel];
                        }

                        RaisePropertyChanged(nameof(SelectedExerciseLabel));
                        RaisePropertyChanged(nameof(Exercise));

                        RaisePropertyChanged(nameof(UtilityRunLabels));
                        RaisePropertyChanged(nameof(SelectedUtilityRun));
                        // IsDirty is set only when the final label differs from the starting one,
                        // so a fallback or revert that lands back on the old exercise leaves it
                        // unchanged.
                        if (oldExerciseLabel != _selectedExerciseLabel)
                        {
                            IsDirty = true;
                        }
                    }
                }
            }
            #endregion Exercise

            #region Scenario Definition
            /// <summary>
            /// Any removal from the scenario list is handed to DeleteScenario with a null
            /// parameter; additions and other changes are ignored.
            /// </summary>
            private void ScenariosOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (e.Action == NotifyCollectionChangedAction.Remove )
                {
                    DeleteScenario(null);
                }
            }
            /// <summary>
            /// Writes the scenario view models back into the current exercise, passing false as the
            /// second argument of ToScenario where the file saves pass true. It does nothing before
            /// an exercise is loaded.
            /// </summary>
            private void SaveExistingScenarios()
            {
                if (Exercise != null)
                {
                    Exercise.Scenarios = _scenarios.Select((v, i) => v.ToScenario(AttributeInfo, false)).ToArray();
                }
            }
            #region Scenario List tab
            /// <summary>
            /// The setter also notifies HasScenarios. Code that assigns _scenarios directly, as
            /// SelectedExerciseLabel does, raises only Scenarios.
            /// </summary>
            public ObservableCollection<ScenarioViewModel> Scenarios
            {
                get
                {
                    if( _scenarios == null )
                    {
                        return null;
                    }
                    return _scenarios;
                }
                set
                {
                    _scenarios = value;
                    RaisePropertyChanged(nameof(Scenarios));
                    RaisePropertyChanged(nameof(HasScenarios));
                }
            }
            #endregion Scenario List tab
            /// <summary>
            /// Enabled whenever a project is loaded; CreateNewScenario also expects an exercise to
            /// be selected and Scenarios to be non-null.
            /// </summary>
            public DelegateCommand CreateNewScenarioCommand { get; private set; }
            private bool CanCreateNewScenario()
            {
                return HasProject;
            }

            /// <summary>
            /// Adds a scenario with a label unique among the current scenarios, the project's
            /// default simulation method, and shared settings copied from the first scenario. It
            /// then selects the new scenario if it is the only one and marks the project dirty.
            /// </summary>
            private void CreateNewScenario()
            {
               UIServices.SetBusyState();

                // The existing labels are registered so Uniqueify can return a "My Scenario" label
                // that no current scenario uses.
                var labelMgr = new UniqueLabelManager();
                if (Scenarios.Count > 0)
                {
                    labelMgr.AddRange(Scenarios.Select(s => s.Label), true);
                }
                var scenario = ScenarioViewModel.CreateNew(Project, Exercise, DemographicProvider, PermissionsManager);
                scenario.IsDirtyChanged += (sender, e) => {
                    // On closing a scenario, dirty status may change, so need to listen for change of "Dirty" and respond.
                    this.IsDirty |= scenario.IsDirty;
                };
                scenario.IsSimulatingChanged += (s, args) =>
                {
                    RaisePropertyChanged(nameof(AnyScenarioRunning));
                };

                scenario.Label = labelMgr.Uniqueify("My Scenario");
                scenario.Settings.SimulationMethod = DefaultSimulationMethod.FromDescription<SimulationMethod>();
                // Each setting is shared unless the exercise's AdditionalSettings has the matching
                // key set to false; a missing key counts as true. RFC, SoP and reporting settings
                // are taken through Clone or Copy, while the exponent is assigned directly.
                if (Scenarios.Count > 0)
                {
                    // Check for settings shared between scenarios
                    if (Exercise.AdditionalSettings.GetValueAsType<bool>("ShareRFCSettings", true))
                    {
                        scenario.Settings.RFCSettings = Scenarios[0].Settings.RFCSettings.Clone();
                    }
                    if (Exercise.AdditionalSettings.GetValueAsType<bool>("ShareSoPSettings", true))
                    {
                        scenario.Settings.SoPSettings = Scenarios[0].Settings.SoPSettings.Clone();
                    }
                    if (Exercise.AdditionalSettings.GetValueAsType<bool>("ShareExponent", true))
                    {
                        scenario.Settings.Exponent = Scenarios[0].Settings.Exponent;
                    }
                    if (Exercise.AdditionalSettings.GetValueAsType<bool>("ShareReportingObjectives", true))
                    {
                        scenario.Settings.ReportObjectives = Scenarios[0].Settings.ReportObjectives.Copy();
                    }
                }
                else
                {
                    // The first scenario in an exercise applies correlated error to the non-price
                    // attributes, identified by their positions in the attribute list.
                    scenario.Settings.RFCSettings.AttributesUsingCorrelatedError = Exercise.AttributeInfo.Attributes.IndicesOf(x => !x.IsPrice).ToArray();
                }
                // Adding to Scenarios raises an Add change, which ScenariosOnCollectionChanged
                // ignores.
                Scenarios.Add(scenario);

                // Default to 1st simulation
                if (Scenarios.Count == 1)
                {
                    SelectedScenario = scenario;
                }
                IsDirty = true;
                RaisePropertyChanged(nameof(Scenarios));
                // The duplicate and delete commands re-check whether they can run now that the
                // list has changed.
                DuplicateScenarioCommand.RaiseCanExecuteChanged();
                DeleteScenarioCommand.RaiseCanExecuteChanged();
            }
            public DelegateCommand<System.Windows.Window> ImportScenarioCommand { get; private set; }
            #endregion Scenario Definition

            #endregion Project Data
        }
}
