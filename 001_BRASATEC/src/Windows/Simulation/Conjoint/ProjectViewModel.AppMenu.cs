/*
 * Backs the simulator window's application menu and project lifecycle. It builds summaries of the
 * current exercise's utility runs, exports a run to a legacy utility file and deletes runs. It
 * also creates, opens and saves projects from dialogs, recent-file entries or bundled samples.
 * Each command property routes into a private handler, and most handlers are async void methods
 * that show failures through _userInteraction. ShouldStillOpen and CancelViewClosing are shared
 * flags that the save path clears or sets when the user cancels, and CreateNewProject checks
 * ShouldStillOpen after CloseProject to decide whether to go on. _recentprojectloadinprogress
 * stops the recent-project and sample handlers from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Mathematics.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis.Utilities.UtilityConversion.Abstractions;
using BRASATEC.Data.Abstractions.MetaData;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Data.Demographics;
using BRASATEC.Desktop.Licensing;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.CSVUtilities;
using BRASATEC.Desktop.Wpf.NotificationBanners;
using BRASATEC.Desktop.Wpf.Progress;
using BRASATEC.Desktop.Wpf.Progress.Cancelation;
using BRASATEC.Extensions.Core;
using BRASATEC.Files.Readers.Conjoint.LegacyVal.HBU;
using BRASATEC.Files.Readers.Csv;
using BRASATEC.Files.Writers.Conjoint.LegacyHbu;
using BRASATEC.MostRecentProjectManager;
using BRASATEC.Shared.Progress.Abstractions;
using BRASATEC.Utilities.Providers.Individual.Hbu;
using BRASATEC.Web.VersionChecker.DesktopClient.Abstractions;
using BRASATEC.Windows.Design;
using BRASATEC.Windows.Licensing.AddUtilityData;
using BRASATEC.Windows.Licensing.DemographicsWizard;
using BRASATEC.Windows.Lock;
using BRASATEC.Windows.Units.Data.Segmentation;
using System.Runtime.CompilerServices;

namespace BRASATEC.Windows.Simulation.Conjoint;

internal partial class ProjectViewModel :
    BindableBase,
    IEditableTextLabelValidationInfoProvider
{
    #region Notification Banners

    public NotificationBannersViewModel NotificationBanners { get; }

    #endregion

    #region Branding

    /// <summary>
    /// Only archive-backed projects carry branding; any other project yields null, so no branding
    /// image is bound.
    /// </summary>
    public BitmapImage BrandingImage =>
        Project is SimulatorArchive archive
            ? archive.BrandingImage
            : null;

    /// <summary>
    /// Builds a new brush from the archive's colour on every read, and falls back to black for
    /// projects that are not archives.
    /// </summary>
    public Brush BrandingColor =>
        Project is SimulatorArchive archive
            ? new SolidColorBrush(archive.BrandingColor)
            : Brushes.Black;

    #endregion

    #region Open Project Folder Command

    public BasicCommand OpenProjectFolderCommand { get; private set; }

    private void OpenProjectFolder(object parameter)
    {
        // Does nothing when the project file path does not exist on disk.
        if (File.Exists(ProjectFile))
        {
            // UseShellExecute is needed so the shell opens the directory in its file browser;
            // without it, Process.Start would try to run the folder as an executable.
            Process.Start(new ProcessStartInfo(System.IO.Path.GetDirectoryName(ProjectFile)) { UseShellExecute = true });
        }
    }

    #endregion

    #region Application Menu

    public Visibility AppMenuVisibility { get; private set; }

    /// <summary>
    /// When the assembly version is null, the text is just the prefix.
    /// </summary>
    public string VersionText =>
        "Version: " + Assembly.GetExecutingAssembly().GetName().Version?.ToString();

    /// <summary>
    /// The year comes from the current clock on each read, so the notice follows the running date
    /// rather than a fixed year.
    /// </summary>
    public string CopyrightNotice =>
        string.Format("Copyright © {0} Example Analytics, Inc.  All Rights Reserved", DateTime.Now.Year);

    #endregion

    #region Close Window Command

    /// <summary>
    /// Reset to false at the start of every SaveProject call and set to true when the user cancels
    /// the save prompt or the save dialog, so window-closing logic can stop the close.
    /// </summary>
    public bool CancelViewClosing { get; private set; }

    public BasicCommand CloseWindowCommand { get; private set; }

    private void CloseWindow(object parameter)
    {
        // Any parameter that is not a Window, null included, falls back to the application's main
        // window.
        Window window = parameter as Window ?? System.Windows.Application.Current.MainWindow;
        window.Close();
    }

    #endregion

    #region UtilityRunSummaries

    /// <summary>
    /// The setter swaps in a whole new collection and raises the change, so bindings rebind to the
    /// rebuilt list rather than tracking item edits.
    /// </summary>
    public ObservableCollection<UtilityRunSummaryInfo> UtilityRunSummaries
    {
        get => _utilityrunsummaries;
        set
        {
            _utilityrunsummaries = value;
            RaisePropertyChanged("UtilityRunSummaries");
        }
    }

    /// <summary>
    /// Shown only when there are at least two run labels, so the last remaining run cannot be
    /// deleted from the UI; with one run the button collapses.
    /// </summary>
    public Visibility DeleteUtilityRunButtonVisibility =>
        UtilityRunLabels != null && UtilityRunLabels.Count() > 1
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Rebuilds the summaries from scratch in RunLabels order, fetching each run's provider and
    /// metadata and turning them into a label-to-text dictionary. The new collection is assigned
    /// only after every run succeeds, so a failure part way leaves the previous summaries in place.
    /// </summary>
    public async Task UpdateUtilityRunSummariesAsync()
    {
        ObservableCollection<UtilityRunSummaryInfo> summaries = [];

        foreach (string runlabel in Exercise.UtilityManager.RunLabels)
        {
            IConjointUtilityProvider utilityProvider = await Exercise.UtilityManager.GetRunAsync(runlabel, CancellationToken.None);
            ConjointUtilityProviderMetaData utilityMetaData = await utilityProvider.GetConjointMetaDataAsync();
            try
            {
                #region Build utility run summary info

                // "Parameter Count" is added first for every run, whatever its utility type.
                Dictionary<string, string> info = new()
                {
                    { "Parameter Count", utilityMetaData.UtilityCount.ToString() }
                };

                IAttributeModel model = utilityMetaData.Model;

                // Individual runs also report their respondent count, aggregate runs add nothing
                // more, and any other type throws. That aborts the whole rebuild after the finally
                // block disposes the current provider.
                switch (utilityMetaData.UtilityType)
                {
                    case UtilityType.IndividualCounts:
                        info.Add("Respondent Count", utilityMetaData.RespondentCount.ToString());
                        break;
                    case UtilityType.Aggregate:
                        break;
                    default:
                        throw new Exception("Unsupported utility type");
                }

                if (model != null)
                {
                    // coding
                    Dictionary<AttributeCodingMethod, int> codeCount = [];

                    // Counts attributes per coding method. If three attributes share one method
                    // and one uses another, the dictionary ends with two keys holding 3 and 1.
                    for (int i = 0; i < model.Count; i++)
                    {
                        AttributeCodingMethod coding = model.AttributeCodingMethods[i];
                        if (!codeCount.ContainsKey(coding))
                        {
                            codeCount.Add(coding, 1);
                        }
                        else
                        {
                            codeCount[coding]++;
                        }
                    }

                    foreach (KeyValuePair<AttributeCodingMethod, int> kv in codeCount)
                    {
                        // Each coding method becomes its own row, keyed by the method's
                        // description followed by " Attributes".
                        info.Add(kv.Key.ToDescription() + " Attributes", kv.Value.ToString());
                    }

                    // interaction
                    if (model.Interactions.Count > 0)
                    {
                        info.Add("Interaction Count", model.Interactions.Count.ToString());
                    }
                }

                var summary = UtilityRunSummaryInfo.Create(runlabel, info);
                summaries.Add(summary);
                #endregion
            }
            finally
            {
                // Runs for each run, even when building its summary throws, so no provider opened
                // in this loop stays undisposed after its iteration.
                if (utilityProvider is IDisposable uDisposable)
                {
                    uDisposable.Dispose();
                }
            }
        }

        UtilityRunSummaries = summaries;
        // The visibility depends on the run labels, which may have changed since the last rebuild,
        // so it is re-raised together with the new collection.
        RaisePropertyChanged("DeleteUtilityRunButtonVisibility");
    }

    public DelegateCommand<Window> AddUtilityRunCommand { get; private set; }

    /// <summary>
    /// For each attribute index in labelmismatches, copies the level labels from newAttInfo onto
    /// the exercise's attribute by level position. The new attribute must have at least as many
    /// levels as the current one, or newLabels[b] goes out of range.
    /// </summary>
    private void ReplaceLevelLabels(int[] labelmismatches, IAttributeTable newAttInfo)
    {
        for (int a = 0; a < labelmismatches.Length; a++)
        {
            int mismatch = labelmismatches[a];
            List<string> labels = Exercise.AttributeInfo[mismatch].GetLevelLabels().ToList();
            List<string> newLabels = newAttInfo[mismatch].GetLevelLabels().ToList();
            for (int b = 0; b < labels.Count; b++)
            {
                Exercise.AttributeInfo[mismatch].ToList()[b].Label = newLabels[b];
            }
        }
    }

    /// <summary>
    /// Same positional copy as ReplaceLevelLabels, but for the numeric level values. It has the
    /// same precondition that the replacement attribute has at least as many levels.
    /// </summary>
    private void ReplaceLevelValues(int[] valuemismatches, IAttributeTable newAttInfo)
    {
        for (int a = 0; a < valuemismatches.Length; a++)
        {
            int mismatch = valuemismatches[a];
            List<double> values = Exercise.AttributeInfo[mismatch].GetLevelValues().ToList();
            List<double> newValues = newAttInfo[mismatch].GetLevelValues().ToList();
            for (int b = 0; b < values.Count; b++)
            {
                Exercise.AttributeInfo[mismatch].ToList()[b].Value = newValues[b];
            }
        }
    }

    #endregion

    #region Download utility run

    public DelegateCommand<DeleteUtilityRunInfo> DownloadUtilityRunCommand { get; private set; }

    /// <summary>
    /// Exports one utility run to a legacy utility file chosen by the user. It writes a header from
    /// the run's model and then one record per respondent, or a single record for aggregate runs.
    /// The parameter's type is shared with the delete command; only its RunInfo is used here.
    /// </summary>
    private async void DownloadUtilityRunAsync(DeleteUtilityRunInfo deleteruninfo)
    {
        UtilityRunSummaryInfo runinfo = deleteruninfo.RunInfo;
        //save utils to file
        SaveFileDialog dlgSave =
            new()
            {
                Title = "Save Utility File",
                DefaultExt = ".hbu",
                Filter = SimulatorApp.NewFileFilter,
            };
        // InitialDirectory is not set, so combining it with the run label leaves the label alone
        // as the suggested file name.
        dlgSave.FileName = System.IO.Path.Combine(dlgSave.InitialDirectory, runinfo.RunLabel);
        if (dlgSave.ShowDialog() == true)
        {
            UIServices.SetBusyState();

            IConjointUtilityProvider utilityProvider =
                await Exercise.UtilityManager.GetRunAsync(runinfo.RunLabel, CancellationToken.None);
            // Failures while reading metadata or utilities, or while writing, are shown to the
            // user, and the provider is disposed in every case once the try starts.
            try
            {
                ConjointUtilityProviderMetaData conjointMetaData = await utilityProvider.GetConjointMetaDataAsync();
                using LegacyUtilityFileWriter writer = new(dlgSave.FileName);
                writer.WriteHeader(conjointMetaData.Model, conjointMetaData.ContainsNoneParameter);

                switch (conjointMetaData.UtilityType)
                {
                    case UtilityType.Aggregate:
                        UtilityRecord utilrecord = await utilityProvider.GetUtilitiesAsync();
                        //write the record and close it
                        writer.WriteRespondent(1, -1, conjointMetaData.ContainsNoneParameter, utilrecord.Utilities);
                        break;
                    case UtilityType.IndividualCounts:
                        // Respondent IDs are fetched once, and the loop runs RespondentCount
                        // times, looking each record up by its ID.
                        string[] respondentIds = (await utilityProvider.GetRespondentIdsAsync(CancellationToken.None)).AsArray();
                        for (var i = 0; i < conjointMetaData.RespondentCount; i++)
                        {
                            UtilityRecord record = await utilityProvider.GetUtilitiesAsync(respondentIds[i]);

                            //write the record
                            int respId = i + 1;
                            // Integer IDs are kept as the respondent number; any other ID falls
                            // back to the 1-based position. For IDs "1001" and "R7" at positions 0
                            // and 1, the numbers written are 1001 and 2.
                            if (record.ID.IsInteger())
                            {
                                respId = Convert.ToInt32(record.ID);
                            }
                            writer.WriteRespondent(respId, record.Fit, conjointMetaData.ContainsNoneParameter, record.Utilities);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                _ = _userInteraction?.Present(e.Message, "Save Utility File", UserInteractionOption.OK,
                    UserInteractionIcon.Error);
            }
            finally
            {
                if (utilityProvider is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }
    }

    #endregion

    #region Delete UtilityRun

    public DelegateCommand<DeleteUtilityRunInfo> DeleteUtilityRunCommand { get; private set; }

    /// <summary>
    /// Asks for confirmation, removes the run, moves the selection off it if needed, then rebuilds
    /// the summaries and marks the project dirty. Only an explicit No cancels, so when
    /// _userInteraction is null the run is removed without asking.
    /// </summary>
    private async void DeleteUtilityRunAsync(DeleteUtilityRunInfo deleteUtilityRunInfo)
    {
        UtilityRunSummaryInfo runinfo = deleteUtilityRunInfo.RunInfo;
        if (_userInteraction?.Present($"Are you sure you want to delete this utility run ({runinfo.RunLabel})?", SimulatorApp.MessageBoxTitle,
            UserInteractionOption.YesNo, UserInteractionIcon.Question, deleteUtilityRunInfo.Window) == UserInteractionResult.No)
        {
            return;
        }

        _ = await Exercise.UtilityManager.RemoveRunAsync(runinfo.RunLabel, CancellationToken.None);

        // UtilityRunSummaries still holds the pre-delete list here, because the rebuild happens
        // later. Deleting index 2 selects index 1, and deleting index 0 selects index 1, the next
        // run. This needs at least two runs, which the delete button's visibility rule enforces.
        if (SelectedUtilityRun == runinfo.RunLabel)
        {
            //notify the view that the selected utility run has changed. 
            int indexdeleted = UtilityRunSummaries.IndexOf(runinfo);
            int indexToSelect = indexdeleted > 0 ? indexdeleted - 1 : 1;
            SelectedUtilityRun = UtilityRunSummaries[indexToSelect].RunLabel;
            RaisePropertyChanged("SelectedUtilityRun");
        }

        // Rebuilds only after the selection has moved, then announces the new label list and flags
        // the project as unsaved.
        await UpdateUtilityRunSummariesAsync();

        RaisePropertyChanged("UtilityRunLabels");
        IsDirty = true;
    }

    #endregion

    #region Project Data Tab

    /// <summary>
    /// When permissions deny the utility-runs view, the getter forces tab 1 in client mode, or when
    /// the manager is not a SimulatorPermissionsManager. Otherwise it returns the stored index.
    /// </summary>
    public int ProjectDataSelectedTabIdx
    {
        get
        {
            if (PermissionsManager != null && !PermissionsManager[SimulatorPermission.ProjectDataUtilityRuns].Item1)
            {
                bool isClientMode = true;
                if (PermissionsManager is SimulatorPermissionsManager permissionsManager)
                {
                    isClientMode = permissionsManager.IsClientMode;
                }
                if (isClientMode)
                {
                    return 1;
                }
            }
            return _projectdataselectedtabidx;
        }
        set
        {
            // The setter always stores the value, even while the getter is overriding it, so the
            // stored tab comes back once the permission allows it.
            _projectdataselectedtabidx = value;
            RaisePropertyChanged("ProjectDataSelectedTabIdx");
        }
    }

    #endregion Project Data Tab

    #region Create New Project

    public NewProjectInfoViewModel NewProjectVM { get; private set; }

    public BasicCommand CreateNewProjectCommand { get; private set; }

    /// <summary>
    /// Enabled only while the new-project form reports no validation errors.
    /// </summary>
    private bool CanCreateNewProject(object parameter) => !NewProjectVM.HasErrors;

    /// <summary>
    /// Closes any open project first and stops if that close was cancelled. It then loads the
    /// chosen utilities file into the exercise, seeds one scenario, applies the price-related
    /// defaults and licensing tier, and clears the form.
    /// </summary>
    private async void CreateNewProject(object parameter)
    {
        UIServices.SetBusyState();
        // Set to true before closing, so only a cancel during the close can turn it off and stop
        // the new project.
        ShouldStillOpen = true;

        if (HasProject)
        {
            CloseProject(null);
        }

        // if they didn't cancel the closing of the project, then create a new one.
        if (!ShouldStillOpen)
        {
            return;
        }

        //remove the hidden demographics 
        _ = NewProjectVM.RemoveUnincludedDemographics();

        // The loader is picked by a case-insensitive file extension. A file with any other
        // extension loads nothing, but the remaining setup still runs.
        if (NewProjectVM.UtilitiesFile.ToLower().EndsWith(".hbu"))
        {
            await LoadFromLegacyUtilityFileAsync(NewProjectVM.UtilitiesFile, NewProjectVM.AttributeInfoVM,
                NewProjectVM.DemographicsVM);
        }
        else if (NewProjectVM.UtilitiesFile.ToLower().EndsWith(".csv"))
        {
            await LoadFromCSVUtilityFileAsync(NewProjectVM.UtilitiesFile, NewProjectVM.CSVAttributeModel, NewProjectVM.AttributeInfoVM, NewProjectVM.CSVHasNone, NewProjectVM.DemographicsVM);
        }

        //create a new scenario so they don't have to
        Scenarios = [];
        _ = NewScenario(null);

        //set the default price to FCE if the AttributeInfo has Price, if not, don't
        if (NewProjectVM.AttributeInfoVM.HasNoPriceAttribute == false)
        {
            // Correlated error is applied to every non-price attribute. For attributes Brand,
            // Price and Size with only Price marked as price, the array is [0, 2].
            Scenarios[0].Settings.RFCSettings.AttributesUsingCorrelatedError = NewProjectVM.AttributeInfoVM.Attributes.IndicesOf(a => !a.IsPrice).ToArray();
        }
        // Stored as the invariant string "True" when the model has a price attribute and "False"
        // when it does not.
        Exercise.AdditionalSettings["ShowRFCAttributeCorrelatedErrorWarning"] = (!NewProjectVM.AttributeInfoVM
            .HasNoPriceAttribute).ToString(CultureInfo.InvariantCulture);

        // update the view model for licensing
        if (HasMultipleLicensingTiers)
        {
            // The chosen tier is saved with the project and also made the current licensing mode
            // for this session.
            Project.AdditionalSettings["LicensingTier"] = NewProjectVM.LicensingTier.ToString();
            GlobalApplicationProperties.LicenseManager.CurrentLicensingMode = NewProjectVM.LicensingTier;
        }

        //clear old scenario labels and rules settings
        NewProjectVM.Clear();
    }

    #endregion Create a new project

    #region Open Project File Command

    public BasicCommand OpenProjectCommand { get; private set; }

    /// <summary>
    /// Errors from the dialog or from opening the file are shown as a message rather than escaping
    /// the async void handler.
    /// </summary>
    private async void OpenProject(object parameter)
    {
        try
        {
            OpenFileDialog dlgOpen =
                new()
                {
                    Title = "Open Project",
                    DefaultExt = ".sim",
                    Filter = SimulatorApp.OpenFileFilter,
                };

            if (dlgOpen.ShowDialog() == true)
            {
                await OpenProjectFileAsync(dlgOpen.FileName);
            }
        }
        catch (Exception e)
        {
            _ = _userInteraction?.Present(e.Message, "Open Project", UserInteractionOption.OK,
                UserInteractionIcon.Error);
        }
    }

    #endregion Open Project File Command

    #region Recent Project Command

    /// <summary>
    /// Read from the static manager on every access, so after the list changes the property must be
    /// re-raised for the menu to refresh.
    /// </summary>
    public RecentProjectInfo[] RecentProjects => MostRecentProjectManager.MostRecentProjectManager.RecentProjects;

    public BasicCommand RecentProjectCommand { get; private set; }

    /// <summary>
    /// A click that arrives while an earlier async load is still awaiting returns at once. Every
    /// exit path below resets the flag.
    /// </summary>
    private async void RecentProject(object parameter)
    {
        if (_recentprojectloadinprogress)
        {
            return;
        }
        _recentprojectloadinprogress = true;
        UIServices.SetBusyState();

        string filepath = (string)parameter;

        // A missing file is not opened; instead the user may remove it from the recent list, and
        // the list is refreshed afterwards.
        if (File.Exists(filepath))
        {
            try
            {
                await OpenProjectFileAsync(filepath);
            }
            catch (Exception e)
            {
                _ = _userInteraction?.Present(e.Message, "Open Project", UserInteractionOption.OK,
                    UserInteractionIcon.Error);
                _recentprojectloadinprogress = false;
                return;
            }
            // The backstage view is closed only after the project has opened successfully.
            MainWindowViewModelHelpers.SetBackstageOpen(false);
        }
        else
        {
            if (_userInteraction?.Present(
                $"The file '{filepath}' could not be found in the specified location.  Would you like to remove it from the list of recent projects?",
                "Project not found", UserInteractionOption.YesNo, UserInteractionIcon.Question,
                null) == UserInteractionResult.Yes)
            {
                MostRecentProjectManager.MostRecentProjectManager.RemoveRecentProject(filepath);
            }
        }
        _recentprojectloadinprogress = false;
        RaisePropertyChanged("RecentProjects");
    }

    #endregion Recent Project Command

    #region CSOnline Sample Command

    public BasicCommand SampleProjectCommand { get; private set; }
#pragma warning disable CA1416
    /// <summary>
    /// Maps a sample key to a relative .sim path under the user's Personal folder. On first use it
    /// copies the sample from the application's Samples folder, then opens it like a recent project
    /// and shares the same re-entrancy flag.
    /// </summary>
    private async void SampleProject(object parameter)
    {
        if (_recentprojectloadinprogress)
        {
            return;
        }
        _recentprojectloadinprogress = true;
        UIServices.SetBusyState();

        string projectsDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            @"Example Analytics\Choice Simulator\Samples");

        string path2 = string.Empty;
        // Each analyst key and its Client variant point at the analyst and client package folders.
        // Any other key, null included, shows an error and clears the flag.
        switch (parameter as string)
        {
            case "Cruise":
                path2 = "Analyst Packages\\Cruise.sim";
                break;

            case "CruiseClient":
                path2 = "Client Packages\\Cruise Sample.sim";
                break;

            case "Golf":
                path2 = "Analyst Packages\\Golf.sim";
                break;

            case "GolfClient":
                path2 = "Client Packages\\Golf Sample.sim";
                break;

            case "HDTV":
                path2 = "Analyst Packages\\HDTV.sim";
                break;

            case "HDTVClient":
                path2 = "Client Packages\\HDTV Sample.sim";
                break;

            case "Vacation":
                path2 = "Analyst Packages\\Vacation Packages.sim";
                break;

            case "VacationClient":
                path2 = "Client Packages\\Vacation Packages Sample.sim";
                break;

            default:
                _recentprojectloadinprogress = false;
                _ = _userInteraction?.Present("unknown sample", "unknown sample",
                                              UserInteractionOption.OK, UserInteractionIcon.Error);
                return;
        }

        string testpath = System.IO.Path.Combine(projectsDirectory, path2);
        // Copies only when the sample is not already in the user folder, so an earlier copy,
        // including any saved changes, is opened as it is.
        if (!File.Exists(testpath))
        {
            // create the path and copy
            string pathtocopy = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Samples", path2);
            if (!File.Exists(pathtocopy))
            {
                _recentprojectloadinprogress = false;
                _ = _userInteraction?.Present(
                $"The file '{pathtocopy}' could not be found.",
                "Sample file not available", UserInteractionOption.OK, UserInteractionIcon.Error, null);
                return;
            }
            try
            {
                _ = Directory.CreateDirectory(Path.GetDirectoryName(testpath));
                File.Copy(pathtocopy, testpath);
                // File.Copy keeps the source file's attributes, so resetting them to Normal clears
                // flags such as read-only on the user's copy.
                File.SetAttributes(testpath, FileAttributes.Normal);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                _recentprojectloadinprogress = false;
                _ = _userInteraction?.Present(
                   $"The file '{testpath}' could not be created.",
                   "Sample file not available", UserInteractionOption.OK, UserInteractionIcon.Error, null);
                return;
            }
        }

        try
        {
            await OpenProjectFileAsync(testpath);
        }
        catch (Exception e)
        {
            _ = _userInteraction?.Present(e.Message, "Open Project", UserInteractionOption.OK,
                UserInteractionIcon.Error);
            _recentprojectloadinprogress = false;
            return;
        }
        MainWindowViewModelHelpers.SetBackstageOpen(false);
        _recentprojectloadinprogress = false;
        RaisePropertyChanged("RecentProjects");
    }

#pragma warning restore CA1416
    #endregion

    #region Supporting/Helper Methods

    /// <summary>
    /// Flag that determines whether the current operation should still open a different project.  
    /// This is set to false when the save operation is cancelled.
    /// </summary>
    private bool ShouldStillOpen { get; set; }

    #endregion Supporting/Helper Methods

    #region Save Project Command

    public BasicCommand SaveProjectCommand { get; private set; }

    /// <summary>
    /// Saves the current project if it has unsaved changes. A bool parameter marks the call as part
    /// of closing, and the string "UserClick" skips the save prompt. Any other value keeps both
    /// defaults.
    /// </summary>
    private async void SaveProject(object parameter)
    {
        bool byuserclick = false;
        bool isclosing = false;

        if (parameter is not null)
        {
            if (parameter is bool)
            {
                bool b = (bool)parameter;
                isclosing = b;
            }
            else if (parameter is string)
            {
                byuserclick = string.Compare(parameter as string, "UserClick") == 0;
            }
        }

        // Both flags are reset on every call, so only a cancel in this run can stop a close or a
        // pending open.
        CancelViewClosing = false;
        ShouldStillOpen = true;

        // With no project data source loaded there is nothing to save.
        if (ProjectDataSource == ProjectDataSource.None)
        {
            return;
        }

        if (IsDirty)
        {
            //not prompting the user to save the changes they made if they opened 
            //with from the Copernicus Toolbox. 
            if (ProjectDataSource == ProjectDataSource.ExternalApplication)
            {
                // Projects from an external application are never prompted for or written to a
                // file. Each exercise is selected in turn so its scenarios are converted against
                // that exercise's attribute info, then the original selection is restored. IsDirty
                // stays set.
                string oldexerciselabel = SelectedExerciseLabel;
                foreach (string label in Project.ExerciseLabels)
                {
                    IConjointExerciseInfo exInfo = await Project.GetExerciseAsync(label, CancellationToken.None);
                    if (exInfo == null)
                    {
                        continue;
                    }

                    SelectedExerciseLabel = exInfo.ExerciseLabel;
                    exInfo.Scenarios = Scenarios?.Select(v => v.ToScenario(exInfo.AttributeInfo)).ToList();
                }
                SelectedExerciseLabel = oldexerciselabel;
            }
            else
            {
                // Defaults to Yes so a user click saves without asking. If _userInteraction is
                // null, the prompt result is null and neither branch below runs.
                UserInteractionResult? result = UserInteractionResult.Yes;

                if (!byuserclick)
                {
                    result = _userInteraction?.Present(
                        $"Project '{System.IO.Path.GetFileName(ProjectFile)}' has unsaved changes. Would you like to save the changes?",
                        "Save project",
                        UserInteractionOption.YesNoCancel,
                        UserInteractionIcon.Question);
                }

                // Cancel stops both the window close and any pending open of another project.
                if (result == UserInteractionResult.Cancel)
                {
                    ShouldStillOpen = false;
                    CancelViewClosing = true;
                }
                else if (result == UserInteractionResult.Yes)
                {
                    // Projects built from a .hbu or .csv file have no package yet, so they always
                    // go through a Save As dialog that writes a new archive.
                    if (ProjectDataSource.IsOneOf(
                            ProjectDataSource.HbuFile,
                            ProjectDataSource.CsvFile))
                    {
                        SaveFileDialog dlgSave =
                            new()
                            {
                                Title = "Save Project",
                                DefaultExt = ".sim",
                                Filter = SimulatorApp.SaveFileFilter,
                                InitialDirectory = ApplicationSettings.DefaultNewProjectDirectory,
                                FileName = System.IO.Path.Combine(ApplicationSettings.DefaultNewProjectDirectory,
                                    Project.ProjectLabel)
                            };

                        if (dlgSave.ShowDialog() == true)
                        {
                            UIServices.SetBusyState();
                            if (Exercise != null)
                            {
                                Exercise.Scenarios = _scenarios.Select(s =>
                                    s.ToScenario(AttributeInfo, true)).ToArray();
                                Project.SelectedExerciseLabel = SelectedExerciseLabel;
                            }

                            await SimulatorArchive.CreateAsync(dlgSave.FileName, Project);

                            MostRecentProjectManager.MostRecentProjectManager.AddRecentProject(dlgSave.FileName);
                            RaisePropertyChanged("RecentProjects");
                            IsDirty = false;
                            // Unless the window is closing, the new archive is reopened so the
                            // session switches over to the saved package file.
                            if (!isclosing)
                            {
                                await OpenProjectFileAsync(dlgSave.FileName);
                            }
                        }
                        else
                        {
                            // Cancelling the dialog blocks the close but leaves ShouldStillOpen
                            // true.
                            CancelViewClosing = true;
                        }
                        return;
                    }
                    // Package-backed projects are saved in place after the scenarios are written
                    // back; this relies on Project being a SimulatorArchive for this source.
                    if (ProjectDataSource == ProjectDataSource.SimPackageFile)
                    {
                        UIServices.SetBusyState();
                        if (Exercise != null)
                        {
                            Exercise.Scenarios = _scenarios.Select((s, i) => 
                                s.ToScenario(AttributeInfo, true)).ToArray();
                        }

                        await ((SimulatorArchive)Project).SaveAsync();

                        IsDirty = false;
                    }
                }
            }
        }
    }

    public BasicCommand SaveAsProjectCommand { get; private set; }

    #endregion Save Project Command
}
