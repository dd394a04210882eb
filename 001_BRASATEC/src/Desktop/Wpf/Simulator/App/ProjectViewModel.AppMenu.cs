/*
 * Partial view-model code for the application menu: sign-in and sign-out, licensing tiers,
 * branding, utility run management, and creating or opening projects from the new-project form,
 * the open dialog, the recent list or bundled samples. Most actions are command handlers that read
 * or replace the current Project and Exercise and then raise property-change notifications so
 * bound views refresh. Async void handlers report failures through _userInteraction rather than
 * throwing. RecentProject and SampleProject share the _recentprojectloadinprogress flag, so only
 * one of them can be loading a project at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

using Win32 = Microsoft.Win32;

using Prism.Commands;
using Prism.Mvvm;

using BRASATEC.Desktop.Licensing.Abstractions;
using BRASATEC.Desktop.Licensing.LicenseManager;

using BRASATEC.Extensions.Core;

using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Licensing;
using BRASATEC.Desktop.Wpf.NotificationBanners;
using System.Globalization;
using System.Reflection;
using System.Security.Policy;

using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Data.Conjoint;

using BRASATEC.Files.Writers.Conjoint.LegacyHbu;
using BRASATEC.Files.Readers.Conjoint.LegacyVal;
using BRASATEC.Files.Readers.Csv;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;

using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal partial class ProjectViewModel : BindableBase, IEditableTextLabelValidationInfoProvider
    {
        /// <summary>
        /// Shows the sign-in dialog owned by the given window, then refreshes licenses. Raising
        /// PermissionsManager afterwards makes bindings that depend on the new licenses re-read it.
        /// Being async void, exceptions from either call are not caught here.
        /// </summary>
        private async void SignInAsync(Window window)
        {
            var signInWindow = new RequestSignInWindow() { Owner = window };
            await GlobalApplicationProperties.LicenseManager.SignInAsync(signInWindow);
            await GlobalApplicationProperties.LicenseManager.UpdateLicensesAsync();
            RaisePropertyChanged(nameof(PermissionsManager));
        }


        #region ---------------User Signin/Licensing-------------------
        

 
        /// <summary>
        /// Read straight from the shared license manager on each get, so it is only as current as
        /// the last notification raised for it.
        /// </summary>
        public bool IsUserSignedIn => GlobalApplicationProperties.LicenseManager.IsUserSignedIn;

        /// <summary>
        /// Used to determine visibility of licensing tiers section
        /// </summary>
        public bool HasMultipleLicensingTiers => (GlobalApplicationProperties.LicenseManager.LicensingModes?.Count ?? 0) > 1;


        /// <summary>
        /// used for display and set current licensing tier
        /// </summary>
        public IEnumerable<string> LicensingTiers => GlobalApplicationProperties.LicenseManager.LicensingModes?.Select(t => t.ToDescription());


        /// <summary>
        /// Handles a sign-out request and sets args.Cancel to keep the user signed in. With a dirty
        /// project: Yes saves and then closes, No closes without saving, Cancel keeps everything.
        /// With a clean project, only an explicit No cancels. With no project open, the user is
        /// just asked to confirm.
        /// </summary>
        private void Licensing_UserSigningOut(object sender, CancelEventArgs args)
        {
            if (HasProject)
            {
                if (HasProject && IsDirty)
                {
                    // If _userInteraction is null, result is null, neither branch below runs, and
                    // the project is closed without saving.
                    UserInteractionResult? result = _userInteraction?.Present("Before signing out the current project must be closed, however the project has unsaved changes.  Would you like to save the changes and close the project before signing out?\n\n   Select Yes to save and close the project before signing out\n   Select No to close the project without saving and sign out\n   Select Cancel to return to the project without signing out", "Sign Out", UserInteractionOption.YesNoCancel, UserInteractionIcon.None);

                    if (result != null)
                    {
                        if (result == UserInteractionResult.Cancel)
                            args.Cancel = true;

                        // The save runs before the close below, so the close with "nosave"
                        // discards nothing new.
                        if (result == UserInteractionResult.Yes)
                            SaveProject("UserClick");
                    }

                    if (!args.Cancel)
                        CloseProject("nosave");
                }
                else
                {
                    if (_userInteraction?.Present("Before signing out the current project must be closed.  Are you sure you want to sign out?", "Sign Out", UserInteractionOption.YesNo, UserInteractionIcon.None) == UserInteractionResult.No)
                        args.Cancel = true;

                    if (!args.Cancel)
                        CloseProject("nosave");
                }
            }
            else if (_userInteraction?.Present("Are you sure you want to sign out?", "Sign Out", UserInteractionOption.YesNo, UserInteractionIcon.None) == UserInteractionResult.No)
            {
                args.Cancel = true;
            }

            // Sign-in availability depends on sign-in state, so the command is told to re-query
            // whether it can run, whether or not sign-out was cancelled.
            SignInCommand.RaiseCanExecuteChanged();
        }

        #endregion

        public ApplicationSettingsViewModel ApplicationSettings { get; set; }

        public NotificationBannersViewModel NotificationBanners { get; }

        /// <summary>
        /// Only SimulatorArchive projects carry branding; any other project, or none, gives null.
        /// </summary>
        public BitmapImage BrandingImage
        {
            get
            {
                if (Project is not null && Project is SimulatorArchive)
                    return (Project as SimulatorArchive).BrandingImage;
                return null;
            }
        }
        /// <summary>
        /// A new brush is built on every get from the archive's colour. Without a branded archive
        /// the colour falls back to black.
        /// </summary>
        public Brush BrandingColor
        {
            get
            {
                if (Project is not null && Project is SimulatorArchive)
                    return new SolidColorBrush((Project as SimulatorArchive).BrandingColor);
                return Brushes.Black;
            }
        }

        public DelegateCommand OpenProjectFolderCommand { get; private set; }

        /// <summary>
        /// Opens the folder containing the project file with the shell. It does nothing if the file
        /// is no longer on disk.
        /// </summary>
        private void OpenProjectFolder()
        {
            if (File.Exists(ProjectFile))
            {
                System.Diagnostics.Process.Start(Path.GetDirectoryName(ProjectFile));
            }
        }

        /// <summary>
        /// Enabled whenever a project is open, even though OpenProjectFolder also checks that the
        /// file exists.
        /// </summary>
        private bool CanOpenProjectFolder()
        {
            return HasProject;
        }

        public Visibility AppMenuVisibility { get; private set; }

        public string VersionText
        {
            get
            {
                // If the assembly has no version, only the "Version: " prefix is returned.
                return "Version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
            }
        }

        /// <summary>
        /// The year comes from the local clock at each read, not from the build.
        /// </summary>
        public string CopyrightNotice => String.Format("Copyright © {0} Example Analytics, Inc.  All Rights Reserved", DateTime.Now.Year);

        public bool CancelViewClosing
        {
            get;
            private set;
        }

        public DelegateCommand CloseWindowCommand { get; private set; }
        /// <summary>
        /// Closes the main window through the normal closing path, so any closing handlers on that
        /// window still run.
        /// </summary>
        private void CloseWindow()
        {
            System.Windows.Application.Current.MainWindow.Close();
        }

        #region Utility Run Commands
        /// <summary>
        /// The setter replaces the whole collection and notifies, which is how
        /// UpdateUtilityRunSummariesAsync publishes a rebuilt list.
        /// </summary>
        public ObservableCollection<UtilityRunSummaryInfo> UtilityRunSummaries
        {
            get
            {
                return _utilityrunsummaries;
            }
            set
            {
                _utilityrunsummaries = value;
                RaisePropertyChanged(nameof(UtilityRunSummaries));
            }
        }

        /// <summary>
        /// The delete button is shown only when more than one run label exists, so the last
        /// remaining run cannot be deleted from the view.
        /// </summary>
        public Visibility DeleteUtilityRunButtonVisibility
        {
            get
            {
                if (UtilityRunLabels != null && UtilityRunLabels.Count() > 1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Rebuilds the summaries by loading each run in turn, reading its counts into a name/value
        /// dictionary, and disposing the provider if it is disposable. The new collection is
        /// assigned only after every run succeeds. If any run throws, including the
        /// unsupported-type case, the previous summaries stay in place.
        /// </summary>
        public async Task UpdateUtilityRunSummariesAsync()
        {
            var summaries = new ObservableCollection<UtilityRunSummaryInfo>();
            foreach (var runlabel in Exercise.UtilityManager.RunLabels)
            {
                IConjointUtilityProvider provider = await Exercise.UtilityManager.GetRunAsync(runlabel, CancellationToken.None);

                using (provider as IDisposable)
                {
                    // Every run gets a parameter count. Individual runs also get a respondent
                    // count, while aggregate runs have no respondents.
                    var propertydbase = new Dictionary<string, string>
                    {
                        { "Parameter Count", provider.UtilityCount.ToString() }
                    };

                    switch (provider.UtilityType)
                    {
                        case UtilityType.Individual:
                            propertydbase.Add("Respondent Count", provider.RespondentCount.ToString());
                            break;
                        case UtilityType.Aggregate:
                            break;
                        default:
                            throw new Exception("Unsupported utility type");
                    }

                    var model = provider.Model;
                    if (model is not null)
                    {
                        // Tallies attributes per coding method. For example, three attributes
                        // coded as method A, A and B give two entries, "A Attributes" = 2 and "B
                        // Attributes" = 1, each using the method's description text.
                        var attributecodes = new Dictionary<AttributeCodingMethod, int>();
                        for (int ai = 0; ai < model.Count; ai++)
                        {
                            AttributeCodingMethod att = model.AttributeCodingMethods[ai];
                            if (!attributecodes.ContainsKey(att))
                                attributecodes.Add(att, 1);
                            else
                                ++attributecodes[att];
                        }

                        foreach (var attributegrp in attributecodes)
                        {
                            propertydbase.Add(attributegrp.Key.ToDescription() + " Attributes", attributegrp.Value.ToString());
                        }

                        // Interaction count is added only when it is non-zero, so models without
                        // interactions show no such row.
                        if (model.InteractionCount > 0)
                        {
                            propertydbase.Add("Interaction Count", model.InteractionCount.ToString());
                        }
                    }

                    summaries.Add(UtilityRunSummaryInfo.Create(runlabel, propertydbase));
                }
            }

            UtilityRunSummaries = summaries;

            // The delete button's visibility depends on the run count, so it is re-read after each
            // rebuild.
            RaisePropertyChanged(nameof(DeleteUtilityRunButtonVisibility));
        }

        public DelegateCommand<Window> AddUtilityRunCommand { get; private set; }

        /// <summary>
        /// For each attribute index in labelmismatches, copies level labels from newAttInfo onto
        /// the exercise's attribute table, one level at a time. The loop runs over the old level
        /// count, so the new attribute must have at least that many levels.
        /// </summary>
        private void ReplaceLevelLabels(int[] labelmismatches, IAttributeTable newAttInfo)
        {
            for (int i = 0; i < labelmismatches.Length; i++)
            {
                int attributeindex = labelmismatches[i];
                List<string> oldLabels = Exercise.AttributeInfo[attributeindex].GetLevelLabels().ToList();
                List<string> newLabels = newAttInfo[attributeindex].GetLevelLabels().ToList();
                for (int l = 0; l < oldLabels.Count; l++)
                {
                    Exercise.AttributeInfo[attributeindex][l].Label = newLabels[l];
                }
            }
        }
        /// <summary>
        /// Same as ReplaceLevelLabels but for numeric level values, read with GetLevelValues(false)
        /// on both sides. The new attribute must have at least as many levels as the old one.
        /// </summary>
        private void ReplaceLevelValues(int[] valuemismatches, IAttributeTable newAttInfo)
        {
            for (int i = 0; i < valuemismatches.Length; i++)
            {
                int attributeindex = valuemismatches[i];
                List<double> oldValues = Exercise.AttributeInfo[attributeindex].GetLevelValues(false).ToList();
                List<double> newValues = newAttInfo[attributeindex].GetLevelValues(false).ToList();
                for (int l = 0; l < oldValues.Count; l++)
                {
                    Exercise.AttributeInfo[attributeindex][l].Value = newValues[l];
                }
            }
        }



        public DelegateCommand<DeleteUtilityRunInfo> DownloadUtilityRunCommand { get; private set; }
        /// <summary>
        /// Exports a utility run to a legacy utility file chosen by the user. Nothing happens if
        /// the dialog is cancelled. Errors from loading or writing are shown in a message box
        /// instead of propagating.
        /// </summary>
        private async void DownloadUtilityRunAsync(DeleteUtilityRunInfo deleteruninfo)
        {
            UtilityRunSummaryInfo runinfo = deleteruninfo.RunInfo;

            Win32.SaveFileDialog dlgSave = new Win32.SaveFileDialog()
            {
                Title = "Save Utility File",
                DefaultExt = ".hbu",
                Filter = SimulatorApp.NewFileFilter
            };
            // Pre-fills the save dialog with the run label as the file name.
            dlgSave.FileName = Path.Combine(dlgSave.InitialDirectory, runinfo.RunLabel);

            if (dlgSave.ShowDialog().GetValueOrDefault())
            {
                UIServices.SetBusyState();

                try
                {
                    IConjointUtilityProvider utilityProvider = await Exercise.UtilityManager.GetRunAsync(runinfo.RunLabel, CancellationToken.None);

                    using (utilityProvider as IDisposable)
                    using (var writer = new LegacyUtilityFileWriter(dlgSave.FileName))
                    {
                        // The header is written from the model first; every respondent record
                        // written after it uses the same none-parameter flag.
                        writer.WriteHeader(utilityProvider.Model, utilityProvider.ContainsNoneParameter);
                        if (utilityProvider.UtilityType == UtilityType.Aggregate)
                        {
                            // An aggregate run has one utility vector, fetched with a null
                            // respondent id and written as respondent 1 with a fit of -1.
                            UtilityRecord rec = await utilityProvider.GetUtilitiesAsync(null);
                            writer.WriteRespondent(ID: 1, Fit: -1d, hasNoneParameter: utilityProvider.ContainsNoneParameter, utilities: rec.Utilities);
                        }
                        else if (utilityProvider.UtilityType == UtilityType.Individual)
                        {
                            string[] respondentIds = (await utilityProvider.GetRespondentIdsAsync(CancellationToken.None)).AsArray();
                            // Iterates RespondentCount times over the fetched id array, so the
                            // provider's id list must hold at least that many entries.
                            for (int i = 0; i < utilityProvider.RespondentCount; i++)
                            {
                                UtilityRecord rec = await utilityProvider.GetUtilitiesAsync(respondentIds[i]);

                                int ID = i + 1;
                                // Numeric record ids are kept. Otherwise the one-based position is
                                // used, so record "1007" is written as 1007, while a non-numeric
                                // id at index 4 is written as 5.
                                if (rec.ID.IsInteger())
                                {
                                    ID = Convert.ToInt32(rec.ID);
                                }

                                writer.WriteRespondent(ID: ID, Fit: rec.Fit, hasNoneParameter: utilityProvider.ContainsNoneParameter, utilities: rec.Utilities);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _userInteraction?.Present(ex.Message, "Save Utility File", UserInteractionOption.Ok, UserInteractionIcon.Error);
                }
            }
        }

        public DelegateCommand<DeleteUtilityRunInfo> DeleteUtilityRunCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation, removes the run, moves the selection off it if needed, rebuilds
        /// the summaries and marks the project dirty. Only an explicit No aborts, so with no
        /// _userInteraction the run is deleted without asking.
        /// </summary>
        private async void DeleteUtilityRunAsync(DeleteUtilityRunInfo deleteUtilityRunInfo)
        {
            UtilityRunSummaryInfo runinfo = deleteUtilityRunInfo.RunInfo;

            if (_userInteraction?.Present("Are you sure you want to delete this utility run (" + runinfo.RunLabel + ")?", SimulatorApp.MessageBoxTitle, UserInteractionOption.YesNo, UserInteractionIcon.None, owner: deleteUtilityRunInfo.Window) == UserInteractionResult.No)
                return;

            await Exercise.UtilityManager.RemoveRunAsync(runinfo.RunLabel, CancellationToken.None);

            if (SelectedUtilityRun == runinfo.RunLabel)
            {
                // The summaries have not been rebuilt yet, so they still contain the deleted run.
                // Its neighbour is chosen from that old list: for runs [A,B,C], deleting B or C
                // selects the entry before it, and deleting A (index 0) selects index 1, which is
                // B.
                int index = UtilityRunSummaries.IndexOf(runinfo);
                SelectedUtilityRun = UtilityRunSummaries[index > 0 ? index - 1 : Math.Min(1, UtilityRunSummaries.Count - 1)].RunLabel;
                RaisePropertyChanged(nameof(SelectedUtilityRun));
            }

            await UpdateUtilityRunSummariesAsync();

            // Run labels changed, so bindings on UtilityRunLabels and, through the rebuild, on the
            // delete button are refreshed.
            RaisePropertyChanged(nameof(UtilityRunLabels));

            IsDirty = true;
        }

        #endregion

        #region Layout Properties

        /// <summary>
        /// When the ProjectDataUtilityRuns permission is denied and the user is in client mode, the
        /// getter always returns tab 1 and ignores the stored index.
        /// </summary>
        public int ProjectDataSelectedTabIdx
        {
            get
            {
                if (PermissionsManager is not null && !PermissionsManager[SimulatorPermission.ProjectDataUtilityRuns].Item1)
                 {
                    bool isClientMode = true;
                        
                    // A permissions manager of any other type is treated as client mode, so the
                    // denied permission alone forces tab 1.
                    if (PermissionsManager is SimulatorPermissionsManager spm)
                    {
                        isClientMode = spm.IsClientMode;
                    }

                    if (isClientMode)
                        return 1;
                }

                return _projectdataselectedtabidx;
            }
            set
            {
                _projectdataselectedtabidx = value;
                RaisePropertyChanged(nameof(ProjectDataSelectedTabIdx));
            }
        }

        #endregion


        #region NEW --------------------------------------------

        public NewProjectInfoViewModel NewProjectVM { get; private set; }

        #region CREATE PROJECT
        public DelegateCommand CreateNewProjectCommand { get; private set; }
        /// <summary>
        /// The create command is enabled only while the new-project form has no validation errors.
        /// </summary>
        private bool CanCreateNewProject()
        {
            return !NewProjectVM.HasErrors;
        }

        /// <summary>
        /// Builds a new project from the new-project form. It closes any open project, loads
        /// utilities according to the file extension, creates the first scenario with default
        /// settings, records tier and flag settings, and then clears the form.
        /// </summary>
        private async void CreateNewProject()
        {
            UIServices.SetBusyState();

            // Reset to true before closing, so creation continues unless the CloseProject call
            // sets it back to false.
            ShouldStillOpen = true;

            if (HasProject)
            {
                CloseProject(null);
            }

            if (ShouldStillOpen)
            {
                NewProjectVM.RemoveUnincludedDemographics();


                // The extension check ignores case. A file that ends in neither .hbu nor .csv
                // loads no utilities, but the scenario and settings are still created.
                if (NewProjectVM.UtilitiesFile.ToLower().EndsWith(".hbu"))
                {
                    await LoadFromLegacyUtilityFileAsync(NewProjectVM.UtilitiesFile, NewProjectVM.AttributeInfoVM, NewProjectVM.DemographicsVM);
                }
                else if (NewProjectVM.UtilitiesFile.ToLower().EndsWith(".csv"))
                {
                    await LoadFromCSVUtilityFileAsync(
                        NewProjectVM.UtilitiesFile,
                        NewProjectVM.CSVAttributeModel,
                        NewProjectVM.AttributeInfoVM,
                        NewProjectVM.CSVHasNone,
                        NewProjectVM.DemographicsVM);
                }

                // The scenario list is replaced, so CreateNewScenario adds the only scenario and
                // Scenarios[0] below refers to it.
                Scenarios = new ObservableCollection<ScenarioViewModel>();
                CreateNewScenario();

                // When a price attribute exists, the correlated-error attribute set for the first
                // scenario is every non-price attribute index; for attributes [Brand, Price, Size]
                // that gives [0, 2].
                if (!NewProjectVM.AttributeInfoVM.HasNoPriceAttribute)
                    Scenarios[0].Settings.RFCSettings.AttributesUsingCorrelatedError = NewProjectVM.AttributeInfoVM.Attributes.IndicesOf(a => !a.IsPrice).ToArray();

                // Stored as the invariant text of a bool, "True" or "False", so it can be read
                // back regardless of the user's culture.
                Exercise.AdditionalSettings["ShowRFCAttributeCorrelatedErrorWarning"] = (!NewProjectVM.AttributeInfoVM.HasNoPriceAttribute).ToString(CultureInfo.InvariantCulture);

                if (HasMultipleLicensingTiers)
                {
                    // The tier is saved into the project and also made the active licensing mode,
                    // but only when more than one tier is available to choose from.
                    Project.AdditionalSettings["LicensingTier"] = NewProjectVM.LicensingTier.ToString();

                    // set current tier
                    GlobalApplicationProperties.LicenseManager.CurrentLicensingMode = NewProjectVM.LicensingTier;
                }

                // Resets the form for the next project after everything above has used its values.
                NewProjectVM.Clear();
            }
        }

        #endregion

        #region OPEN PROJECT
        public DelegateCommand OpenProjectCommand { get; private set; }
        /// <summary>
        /// Opens a project picked in a file dialog. Cancelling the dialog does nothing, and any
        /// error from opening is shown in a message box.
        /// </summary>
        private async void OpenProject()
        {
            try
            {
                Win32.OpenFileDialog dlgOpen = new Win32.OpenFileDialog()
                {
                    Title = "Open Project",
                    DefaultExt = ".sim",
                    Filter = SimulatorApp.OpenFileFilter
                };
                if (dlgOpen.ShowDialog().GetValueOrDefault())
                {
                    await OpenProjectFileAsync(dlgOpen.FileName);
                }
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, "Open Project", UserInteractionOption.Ok, UserInteractionIcon.Error);
            }
        }

        #endregion

        #region MRU

        /// <summary>
        /// Read from the shared recent-project manager on each get. Callers raise a change
        /// notification for it after opening or removing entries.
        /// </summary>
        public RecentProjectInfo[] RecentProjects => MostRecentProjectManager.RecentProjects;

        public DelegateCommand<string> RecentProjectCommand { get; private set; }
        /// <summary>
        /// Opens a recent project and closes the backstage view on success. Calls made while
        /// another recent or sample load is in progress return at once.
        /// </summary>
        private async void RecentProject(string filename)
        {
            if (_recentprojectloadinprogress)
                return;

            _recentprojectloadinprogress = true;

            UIServices.SetBusyState();

            if (File.Exists(filename))
            {
                try
                {
                    await OpenProjectFileAsync(filename);

                    MainWindowViewModelHelpers.SetBackstageOpen(false);
                }
                catch (Exception ex)
                {
                    _userInteraction?.Present(ex.Message, "Open Project", UserInteractionOption.Ok, UserInteractionIcon.Error);
                }
            }
            else
            {
                // If the file is missing, the user may drop it from the recent list. Only an
                // explicit Yes removes it.
                if (_userInteraction?.Present(
                    messageBoxText: "The file '" + filename + "' could not be found in the specified location.  Would you like to remove it from the list of recent projects?",
                    caption: "Project not found",
                    UserInteractionOption.YesNo, UserInteractionIcon.None) == UserInteractionResult.Yes)
                {
                    MostRecentProjectManager.RemoveRecentProject(filename);
                }
            }

            // The flag is cleared on every path, including a failed open.
            _recentprojectloadinprogress = false;

            // Refreshes the recent list, which may have changed order or lost an entry.
            RaisePropertyChanged(nameof(RecentProjects));
        }

        #endregion

        #region Sample Projects

        public DelegateCommand<string> SampleProjectCommand { get; private set; }
        /// <summary>
        /// Opens a named bundled sample project, first copying it into the user's documents folder
        /// if it is not already there. Shares the load-in-progress guard with RecentProject, and
        /// every early return clears that flag.
        /// </summary>
        private async void SampleProject(string sampleName)
        {
            if (_recentprojectloadinprogress)
                return;
            _recentprojectloadinprogress = true;

            UIServices.SetBusyState();

            // Samples are expected under the user's Personal (Documents) folder, with analyst and
            // client packages in separate subfolders.
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                @"Example Analytics\Choice Simulator\Samples");

            string sampleFile = string.Empty;
            switch (sampleName)
            {
                case "Cruise":
                    sampleFile = @"Analyst Packages\Cruise.sim";
                    break;
                case "CruiseClient":
                    sampleFile = @"Client Packages\Cruise Sample.sim";
                    break;
                case "Golf":
                    sampleFile = @"Analyst Packages\Golf.sim";
                    break;
                case "GolfClient":
                    sampleFile = @"Client Packages\Golf Sample.sim";
                    break;
                case "HDTV":
                    sampleFile = @"Analyst Packages\HDTV.sim";
                    break;
                case "HDTVClient":
                    sampleFile = @"Client Packages\HDTV Sample.sim";
                    break;
                case "Vacation":
                    sampleFile = @"Analyst Packages\Vacation Packages.sim";
                    break;
                case "VacationClient":
                    sampleFile = @"Client Packages\Vacation Packages Sample.sim";
                    break;
                default:
                    // An unrecognised sample name shows an error and clears the guard before
                    // returning.
                    _userInteraction?.Present("unknown sample", "unknown sample", UserInteractionOption.Ok, UserInteractionIcon.Error);
                    _recentprojectloadinprogress = false;
                    return;
            }

            string fullSplePath = Path.Combine(root, sampleFile);
            if (!File.Exists(fullSplePath))
            {
                // Falls back to the copy shipped in the application's own Samples folder, using
                // the same relative path.
                string relocatedIfExists = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    @$"Samples\{sampleFile}");

                if (!File.Exists(relocatedIfExists))
                {
                    _userInteraction?.Present("The file '" + relocatedIfExists + "' could not be found.", "Sample file not available", UserInteractionOption.Ok, UserInteractionIcon.Error);
                    _recentprojectloadinprogress = false;
                    return;
                }

                try
                {
                    // Creates any missing folders, copies the file, and sets its attributes to
                    // Normal so that a read-only shipped file becomes an editable working copy.
                    Directory.CreateDirectory(Path.GetDirectoryName(fullSplePath));
                    File.Copy(relocatedIfExists, fullSplePath);
                    File.SetAttributes(fullSplePath, FileAttributes.Normal);
                }
                catch (Exception ex)
                {
                    // The exception text goes to the trace output, while the user only sees which
                    // path could not be created.
                    Trace.WriteLine(ex.Message);
                    _userInteraction?.Present("The file '" + fullSplePath + "' could not be created.", "Sample file not available", UserInteractionOption.Ok, UserInteractionIcon.Error);
                    _recentprojectloadinprogress = false;
                    return;
                }
            }

            try
            {
                await OpenProjectFileAsync(fullSplePath);

                MainWindowViewModelHelpers.SetBackstageOpen(false);
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, "Open Project", UserInteractionOption.Ok, UserInteractionIcon.Error);
            }

            // Reached after both a successful and a failed open, so later loads are not blocked.
            _recentprojectloadinprogress = false;

            RaisePropertyChanged(nameof(RecentProjects));
        }

        #endregion

        #region Save Project

        #region Save Operations
        /// <summary>
        /// Set to true by CreateNewProject just before it may close the current project; creation
        /// goes ahead only if it is still true afterwards.
        /// </summary>
        private bool ShouldStillOpen { get; set; }
        #endregion

        #endregion

      
      

        #region Save Project Command
        public DelegateCommand<object> SaveProjectCommand { get; private set; }
        /// <summary>
        /// The command parameter is ignored; saving is allowed only when a project is open and has
        /// unsaved changes.
        /// </summary>
        private bool CanSaveProject(object a)
        {
            return HasProject && IsDirty;
        }

        #endregion


        #endregion
    }
}
