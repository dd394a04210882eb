/*
 * Backs a WPF demographics editor with a respondent grid tab and a variable list tab, and keeps
 * three stores in step: the IDemographicProvider model, the Variables collection of per-variable
 * view models, and RespondentData, a collection of per-respondent dictionaries that the grid binds
 * to. Grid cell edits reach the provider through DictionaryValueChanged, and variable edits
 * (label, type, categories) reach it through DemographicVariablePropertyChanged. Commands for
 * converting, importing, adding, deleting, clearing and generating data update all three stores
 * and then rebind the grid. Bulk loads set _initializingRespData so that grid writes are not
 * echoed back to the provider. Each change ends in SetDirty, which raises DirtyChanged.
 */
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Data.Demographics;
using BRASATEC.Desktop.Wpf.Progress;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Extensions.Core;
using BRASATEC.Application;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BRASATEC.Data.Abstractions;
using BRASATEC.Desktop.Application;
using BRASATEC.Desktop.Wpf.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    class DemographicsViewModel : BindableBase, ISupportDirtyEvents
    {
        /// <summary>
        /// Only the Create path sets this. CreateForNewProjectAsync passes null, which disables
        /// random data generation and skips the connection to the project's dirty notifications.
        /// </summary>
        readonly ProjectViewModel _projectViewModel;

        /// <summary>
        /// The constructor replaces this empty initial collection with view models built from the
        /// provider's variables.
        /// </summary>
        public ObservableCollection<DemographicVariableViewModel> Variables { get; } 
            = new ObservableCollection<DemographicVariableViewModel>();

        /// <summary>
        /// The order matters here. Commands come first, then the provider and permissions, then
        /// Variables and the ID label, and only then the respondent grid, because NewCollection
        /// reads both the provider's variables and RespondentIDLabel to build the row template.
        /// Variable PropertyChanged handlers are attached last, so that loading does not trigger
        /// provider writes.
        /// </summary>
        private DemographicsViewModel(IDemographicProvider demographics, ISimulatorPermissions permissions, ProjectViewModel projectvm)
        {
            // Each conversion command observes Variables, so its CanExecute is re-evaluated
            // whenever the handlers below raise PropertyChanged("Variables") after a type change.
            ConvertToTextCommand = new DelegateCommand<object>(ConvertToText, CanConvertToText)
                .ObservesProperty(() => Variables);
            ConvertToCategoricalCommand = new DelegateCommand<object>(ConvertToCategorical, CanConvertToCategorical)
                .ObservesProperty(() => Variables);
            ConvertToContinuousCommand = new DelegateCommand<object>(ConvertToContinuous, CanConvertToContinuous)
                .ObservesProperty(() => Variables);
            ConvertToCategoricalLogicCommand = new DelegateCommand<object>(ConvertToCategoricalLogic, CanConvertToCategoricalLogic)
                .ObservesProperty(() => Variables);
            ConvertToContinuousLogicCommand = new DelegateCommand<object>(ConvertToContinuousLogic, CanConvertToContinuousLogic)
                .ObservesProperty(() => Variables);

            RefreshCategoriesCommand = new DelegateCommand<object>(RefreshCategories);            
            RespondentSelectionChangedCommand = new DelegateCommand<object>(RespondentSelectionChanged);
            ImportAdditionalDemographicsCommand = new DelegateCommand<object>(ImportAdditionalDemographics);
            AddDemographicVariableCommand = new DelegateCommand<object>(AddDemographicVariable);
            // Re-evaluated when the selected respondent-grid column changes, because a
            // respondent-view delete depends on which column is selected.
            DeleteDemographicVariableCommand = new DelegateCommand<object>(DeleteDemographicVariable, CanDeleteDemographicVariable)
                .ObservesProperty(() => SelectedDemographicVariableInRespView);
            DeleteRespondentsCommand = new DelegateCommand<object>(DeleteRespondents, CanDeleteRespondents)
                .ObservesProperty(() => SelectedRespondents);
            ClearDataCommand = new DelegateCommand(ClearData);
            // Not tied to any property, because its condition depends only on _projectViewModel,
            // which is fixed at construction.
            GenerateRandomDataCommand = new DelegateCommand(GenerateRandomData, CanGenerateRandomData);
            EditInVariableViewCommand = new DelegateCommand(EditInVariableView, CanEditInVariableView)
                .ObservesProperty(() => SelectedRespDataCell);

            DemographicProvider = demographics;
            PermissionsManager = permissions;
            IsNewProject = false;
            DemographicRespondentCount = null;
            //  Needed to refresh the variables on changing a test exercise, since the provider has already been updated:
            Variables = new ObservableCollection<DemographicVariableViewModel>(
                DemographicProvider.DemographicVariables.Select(v => DemographicVariableViewModel.Create(v, true)));

            // Set the label for ID before creating the data collection,
            // in case a variable being iterated over is called 'Respondent ID'.
            RespondentIDLabel = "Respondent ID";
            // A file-backed provider supplies its own ID column label, which replaces the default
            // "Respondent ID" wherever rows are keyed.
            if (DemographicProvider is IDemographicFileProvider)
            {
                RespondentIDLabel = ((IDemographicFileProvider)DemographicProvider).RespondentIDLabel;
            }

            // Initialize resp data.  Share collection between all 3 dictionary item controls.
            _initializingRespData = true;
            _respdata = NewCollection();
            using (new TraceTimer("DemographicsViewModel.InitializeRespondentData"))
            {
                // Each provider respondent becomes one grid row keyed by RespondentIDLabel. Only
                // values whose variable is a template column (Categorical, Continuous or String)
                // are copied, so logic variables and unknown keys never appear in the grid.
                foreach (string id in DemographicProvider.RespondentIDs.AsArray())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>() { { RespondentIDLabel, id } };
                    foreach (KeyValuePair<string, string> kvp in DemographicProvider.GetRespondent(id))
                    {
                        if (_respdata.ItemTemplate.ContainsKey(kvp.Key))
                        {
                            row[kvp.Key] = kvp.Value;
                        }
                    }

                    BindableDynamicDictionary respondent = new BindableDynamicDictionary(row);
                    _respdata.Add(respondent);
                }
            }
            // Cleared here so that later user edits in the grid are written through to the
            // provider.
            _initializingRespData = false;

            _projectViewModel = projectvm;
            if (projectvm != null)
            {
                ConnectToProjectVM(projectvm);
            }
            // Subscribed only after the grid is built, so label, type and category changes from
            // now on are mirrored into the provider.
            foreach (DemographicVariableViewModel v in Variables)
            {
                v.PropertyChanged += DemographicVariablePropertyChanged;
            }
        }

        public static DemographicsViewModel Create(IDemographicProvider demographicProvider, ISimulatorPermissions permissionsManager, ProjectViewModel simulatorVM)
        {
            DemographicsViewModel vm = new DemographicsViewModel(demographicProvider, permissionsManager, simulatorVM);
            return vm;
        }

        /// <summary>
        /// Builds the view model for a project being created, with no project connection. For
        /// individual-level utilities it writes a respondent match report. Example: 200 demographic
        /// IDs of which 150 also appear in the utility run gives 150/200 = 0.75, formatted with
        /// "P0" and stripped of spaces as "75%". The Replace call removes the space some cultures
        /// put before the percent sign.
        /// </summary>
        public static async Task<DemographicsViewModel> CreateForNewProjectAsync(IDemographicProvider demographics, ISimulatorPermissions permissions,
            IConjointUtilityProvider utilityProvider, string utilitiesfile, string labelsfilewarningmsg, OnlineSimulatorLabelsFileInfo labelsfileinfo = null)
        {
            DemographicsViewModel vm = new DemographicsViewModel(demographics, permissions, null)
            {
                IsNewProject = true,
                LabelsFileWarningMessage = labelsfilewarningmsg
            };

            if (utilityProvider.UtilityType == UtilityType.Individual)
            {
                List<string> uids = (await utilityProvider.GetRespondentIdsAsync()).ToList();
                // Intersect removes duplicate IDs, so a repeated ID counts as one match.
                double respondentmatchcount = demographics.RespondentIDs.Intersect(uids).Count();
                double percentmatch = respondentmatchcount / demographics.RespondentIDs.Count();
                vm.DemographicRespondentCount = 
                    $"Demographic Respondent Report: Of {demographics.RespondentIDs.Count()} records, {respondentmatchcount} match records in utility run '{utilitiesfile}' ({percentmatch.ToString("P0").Replace(" ", "")} matched).";
            }

            // Types are applied before labels, because the category pass below filters on the
            // updated types. Setting Type runs DemographicVariablePropertyChanged, which updates
            // the provider and rebuilds categories from the data.
            if (labelsfileinfo != null)
            {
                // If a new vm was created for the first load, there will be no demographic
                // variables.  Update for variable types and labels from a labels file
                // for any variables that are loaded later.

                if (labelsfileinfo.VariableTypes != null)
                {
                    foreach (DemographicVariableViewModel v in vm.Variables)
                    {
                        if (labelsfileinfo.VariableTypes.ContainsKey(v.Label))
                        {
                            v.Type = labelsfileinfo.VariableTypes[v.Label];
                        }
                    }
                }

                if (labelsfileinfo.CategoryLabels != null)
                {
                    // Continuous variables have no categories to relabel. A category whose value
                    // is not in the labels file keeps its value as its label.
                    foreach (DemographicVariableViewModel v in vm.Variables.Where(v => v.Type != VariableType.Continuous))
                    {
                        foreach (DemographicVariableViewModel.CategoryViewModel c in v.Categories)
                        {
                            // Re-label categories using the label file
                            c.Label = ExtractLabel(labelsfileinfo.CategoryLabels,
                                v.Label, c.Value);
                        }
                    }
                }
            }

            return vm;
        }

        /// <summary>
        /// Drops every variable not marked IncludeInImport from Variables and from the provider,
        /// then removes their columns from the grid, and leaves new-project mode.
        /// </summary>
        public void RemoveUnincludedDemographics()
        {
            List<string> removevars = new List<string>();

            // Walks backwards so that RemoveAt does not shift indexes that have not been visited
            // yet.
            for(int i = Variables.Count() - 1; i >= 0; i--)
            {
                if (!Variables[i].IncludeInImport)
                {
                    removevars.Add(Variables[i].Label);
                    DemographicProvider.RemoveVariable(Variables[i].Label);
                    Variables.RemoveAt(i);
                }
            }
            
            // Make a pass to fix the respondent data collection:
            foreach(string v in removevars)
            {
                RespondentData.RemoveKey(v);
            }

            IsNewProject = false;
        }

        /// <summary>
        /// Forwards each dirty-state change of this view model as a DemographicsChangedEvent
        /// carrying the IsDirty flag, which the comment says is used for the title.
        /// </summary>
        public void ConnectToProjectVM(ProjectViewModel projectvm)
        {
            // Just so changes get reported in the title
            DirtyChanged += delegate(object sender, DirtyEventArgs e) { SystemEvents.Events.GetEvent<DemographicsChangedEvent>().Publish(e.IsDirty); };
        }

        public IDemographicProvider DemographicProvider { get; private set; }

        public ISimulatorPermissions PermissionsManager { get; private set; }

        /// <summary>
        /// Read-only only when the permission check applies and the ProjectData permission has its
        /// first tuple item true and its second false. The check applies in client mode. A
        /// permissions object that is not a SimulatorPermissionsManager is treated as client mode,
        /// and a null permissions object never makes the view read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                bool isreadonly = false;
                if (PermissionsManager != null)
                {
                    bool isclient = true;
                    if (PermissionsManager is SimulatorPermissionsManager manager)
                    {
                        isclient = manager.IsClientMode;
                    }

                    if (isclient)
                    {
                        isreadonly = PermissionsManager[SimulatorPermission.ProjectData].Item1 && !PermissionsManager[SimulatorPermission.ProjectData].Item2;
                    }
                }
                return isreadonly;
            }
        }

        /// <summary>
        /// Public wrapper so that members and callers can raise change notifications by property
        /// name.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public bool IsNewProject { get; private set; }

        private int _selectedtabindex;
        /// <summary>
        /// Tab 0 is the respondent view and tab 1 is the variable view. Switching tabs also
        /// re-raises the collections and derived flags, so that the newly shown view rebinds to the
        /// current data.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedtabindex; }
            set
            {
                _selectedtabindex = value;
                RaisePropertyChanged("SelectedTabIndex");
                RaisePropertyChanged("ShowRespondentView");
                RaisePropertyChanged("ShowVariableView");
                RaisePropertyChanged("Variables");
                RaisePropertyChanged("HasVariables");
                RaisePropertyChanged("RespondentData");
            }
        }

        public bool ShowRespondentView { get { return SelectedTabIndex == 0; } }
        public bool ShowVariableView { get { return SelectedTabIndex == 1; } }

        /// <summary>
        /// Set only for a new project with individual-level utilities; otherwise it stays null.
        /// </summary>
        public string DemographicRespondentCount { get; private set; }

        private string _labelsfilewarningmessage = string.Empty;
        public string LabelsFileWarningMessage
        {
            get { return _labelsfilewarningmessage; }
            set
            {
                _labelsfilewarningmessage = value;
                RaisePropertyChanged("LabelsFileWarningMessage");
            }
        }

        /// <summary>
        /// Backing field shared by all the grid controls. The refresh pattern elsewhere sets the
        /// property to null and back to force bindings to re-read it.
        /// </summary>
        private DynamicDictionaryCollection _respdata;
        public DynamicDictionaryCollection RespondentData
        {
            get { return _respdata; }
            private set
            {
                _respdata = value;
                RaisePropertyChanged("RespondentData");
            }
        }

        public string RespondentIDLabel { get; private set; }

        /// <summary>
        /// Positions of the selected grid records, which DeleteRespondents uses as indexes into
        /// RespondentData. It stays null until the first selection event.
        /// </summary>
        public ObservableCollection<int> SelectedRespondents { get; private set; }
        public DelegateCommand<object> RespondentSelectionChangedCommand { get; private set; }
        /// <summary>
        /// Expects the grid's SelectedItemHolder and replaces the whole collection. The
        /// DeleteRespondents command observes this property, so raising its change refreshes that
        /// command's CanExecute.
        /// </summary>
        void RespondentSelectionChanged(object parameter)
        {
            IEnumerable<Record> selecteditems = ((DataPresenterBase.SelectedItemHolder)parameter).Records.Cast<Record>();
            SelectedRespondents = new ObservableCollection<int>(selecteditems.Select(r => r.Index));
            RaisePropertyChanged("SelectedRespondents");
        }

        public bool HasVariables
        {
            get { return Variables.Any(); }
        }

        private int _selectedvariableindex;
        public int SelectedVariableIndex
        {
            get { return _selectedvariableindex; }
            set
            {
                _selectedvariableindex = value;
                RaisePropertyChanged("SelectedVariableIndex");
            }
        }


        public bool HasError { get { return !string.IsNullOrEmpty(Error); } }
        /// <summary>
        /// Returns the first failing rule, or null when every rule passes. The blank-label check
        /// must come before the "none" check, because ToLower would throw on a null label. Example:
        /// labels Age, Region, Age give 2 distinct out of 3, so "Age" is reported as the duplicate.
        /// Category checks apply only to Categorical variables.
        /// </summary>
        public string Error
        {
            get
            {
                // A grid with rows but no variables usually means the file was parsed with the
                // wrong delimiter or culture.
                if (RespondentData != null && RespondentData.Any() && !HasVariables)
                {
                    return "The demographics file does not appear to have any variables.  Please check the formatting or region settings.";
                }

                List<string> varlabels = Variables.Select(v => v.Label).ToList();
                if (varlabels.Distinct().Count() != varlabels.Count())
                {
                    string duplicate = varlabels.Where(s => varlabels.Count(c => c == s) > 1).First();
                    return "There are multiple demographic variables with the label '" + duplicate + "'.  Segments and weights are unavailable while errors exist.";
                }

                if (varlabels.Any(x => string.IsNullOrEmpty(x)))
                {
                    return "Every demographic variable must have a label.  Segments and weights are unavailable while errors exist.";
                }

                // The comparison is case-insensitive, so "None" and "NONE" are both rejected.
                if (varlabels.Any(x => x.ToLower() == "none"))
                {
                    return "A demographic variable has the label 'None', which is not allowed.  Segments and weights are unavailable while errors exist.";
                }

                foreach (DemographicVariableViewModel v in Variables.Where(x => x.Type == VariableType.Categorical))
                {
                    if (v.Categories.Any(x => string.IsNullOrEmpty(x.Label)))
                    {
                        return "Demographic variable '" + v.Label + "' has a category with a blank label.  Segments and weights are unavailable while errors exist.";
                    }
                    if (v.Categories.Select(x => x.Label).Distinct().Count() != v.Categories.Count())
                    {
                        string duplicate = v.Categories.Where(s => v.Categories.Count(c => c.Label == s.Label) > 1).First().Label;
                        return "Demographic variable '" + v.Label + "' has categories with the same label '" + duplicate + "'.  Segments and weights are unavailable while errors exist.";
                    }
                }

                return null;
            }
        }

        public DelegateCommand<object> ConvertToCategoricalCommand { get; private set; }
        /// <summary>
        /// Allowed only from Continuous or String. Logic types have their own pair of conversions.
        /// </summary>
        bool CanConvertToCategorical(object parameter)
        {
            return parameter is DemographicVariableViewModel v
                   && (v.Type == VariableType.Continuous || v.Type == VariableType.String);
        }
        void ConvertToCategorical(object parameter)
        {
            // Setting Type raises PropertyChanged on the variable, and the handler writes the new
            // type and recomputed categories to the provider.
            UIServices.SetBusyState();
            ((DemographicVariableViewModel)parameter).Type = VariableType.Categorical;
            SetDirty();
            RaisePropertyChanged("Variables");
        }

        public DelegateCommand<object> ConvertToContinuousCommand { get; private set; }
        bool CanConvertToContinuous(object parameter)
        {
            return parameter is DemographicVariableViewModel v
                   && (v.Type == VariableType.Categorical || v.Type == VariableType.String);
        }
        /// <summary>
        /// Asks the provider whether every value is numeric. A null answer aborts without any
        /// message, and false shows an explanation and leaves the type unchanged.
        /// </summary>
        void ConvertToContinuous(object parameter)
        {
            DemographicVariableViewModel v = (DemographicVariableViewModel)parameter;
            bool? canbecontinuous = DemographicProvider.CanBeContinuousVariable(v.Label);
            if (!canbecontinuous.HasValue)
            {
                return;
            }
            else if (!canbecontinuous.Value)
            {
                MessageBox.Show(string.Format("Variable '{0}' cannot be converted to a continuous variable because it contains non-numeric values.", v.Label), SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return; 
            }
            v.Type = VariableType.Continuous;

            SetDirty();
            RaisePropertyChanged("Variables");
        }

        public DelegateCommand<object> ConvertToTextCommand { get; private set; }
        bool CanConvertToText(object parameter)
        {
            return parameter is DemographicVariableViewModel v
                   && (v.Type == VariableType.Continuous || v.Type == VariableType.Categorical);
        }
        /// <summary>
        /// The handler updates the provider type as with the other conversions. This path does not
        /// call SetBusyState.
        /// </summary>
        void ConvertToText(object parameter)
        {
            ((DemographicVariableViewModel)parameter).Type = VariableType.String;

            SetDirty();
            RaisePropertyChanged("Variables");
        }

        /// <summary>
        /// Logic variables switch only between their categorical and continuous forms, never to the
        /// plain types.
        /// </summary>
        public DelegateCommand<object> ConvertToCategoricalLogicCommand { get; private set; }
        bool CanConvertToCategoricalLogic(object parameter)
        {
            return parameter is DemographicVariableViewModel v
                && v.Type == VariableType.ContinuousLogic;
        }
        void ConvertToCategoricalLogic(object parameter)
        {
            UIServices.SetBusyState();
            ((DemographicVariableViewModel)parameter).Type = VariableType.CategoricalLogic;
            SetDirty();
            RaisePropertyChanged("Variables");
        }

        public DelegateCommand<object> ConvertToContinuousLogicCommand { get; private set; }
        bool CanConvertToContinuousLogic(object parameter)
        {
            return parameter is DemographicVariableViewModel v
                   && v.Type == VariableType.CategoricalLogic;
        }
        void ConvertToContinuousLogic(object parameter)
        {
            UIServices.SetBusyState();
            ((DemographicVariableViewModel)parameter).Type = VariableType.ContinuousLogic;
            SetDirty();
            RaisePropertyChanged("Variables");
        }

        public DelegateCommand<object> RefreshCategoriesCommand { get; private set; }
        /// <summary>
        /// Re-reads the distinct categories for this variable from the provider's data and replaces
        /// the view model's list, for example after grid edits introduce new values.
        /// </summary>
        void RefreshCategories(object parameter)
        {
            UIServices.SetBusyState();
            DemographicVariableViewModel v = (DemographicVariableViewModel)parameter;
            v.SetCategories(DemographicProvider.GetCategories(v.Label), true);
            SetDirty();
            RaisePropertyChanged("Variables");
        }

        public DelegateCommand<object> ImportAdditionalDemographicsCommand { get; private set; }
        /// <summary>
        /// Merges a second CSV into the project. Variables whose labels are new are added to all
        /// three stores. Respondents present in both files get the new values laid over their
        /// current ones, and unknown respondents are appended. Cancelling ends silently, and any
        /// other failure is shown in a message box.
        /// </summary>
        void ImportAdditionalDemographics(object parameter)
        {
            Window parentwindow = (Window)parameter;

            OpenFileDialog dlg = new OpenFileDialog()
            {
                Title = "Select Demographics File",
                DefaultExt = ".csv",
                Filter = "Comma-separated values (*.csv)|*.csv",
            };

            bool? result = dlg.ShowDialog(parentwindow);
            if (result == true)
            {
                UIServices.SetBusyState();
                ProgressWindow progresswindow = new ProgressWindow()
                {
                    Owner = parentwindow
                };
                progresswindow.Title = "Read Demographics";
                try
                {
                    progresswindow.Show();

                    string file = dlg.FileName;
                    // Parsed with the application's current culture, which decides delimiters and
                    // number formats, and reports progress and cancellation through the progress
                    // window.
                    CsvDemographicProvider provider = CsvDemographicProvider.Open(file, GlobalApplicationProperties.AppSettings.CurrentCulture, null, progresswindow.Progress, progresswindow.CancellationToken);
                    if (progresswindow.CancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    // An empty variable list usually means a wrong delimiter or locale, so this is
                    // reported as an error and nothing is merged.
                    if (provider.DemographicVariables == null || !provider.DemographicVariables.Any())
                    {
                        throw new Exception(string.Format("The file '{0}' does not appear to contain demographic variables.  The file may not be formatted correctly, or it may be formatted for a different locale.  Please check the file or the locale settings (using File | Preferences).", file));
                    }

                    // Only labels absent from the current provider are added. A variable that
                    // already exists keeps its definition, although its respondent values may
                    // still be overwritten below.
                    List<string> newvars = DemographicExtensions.GetVariableLabels(provider).ToList().Except(DemographicExtensions.GetVariableLabels(DemographicProvider)).ToList();

                    // Set so the grid writes below do not echo back to the provider. It is
                    // cleared again in the finally block, even if an exception is thrown.
                    _initializingRespData = true;
                    foreach (string label in newvars)
                    {
                        DemographicVariable v = provider.DemographicVariables.First(x => x.Label == label);

                        DemographicVariableViewModel vm = DemographicVariableViewModel.Create(v, true);
                        vm.PropertyChanged += DemographicVariablePropertyChanged;
                        Variables.Add(vm);
                        DemographicProvider.AddVariable(v);
                        // Adds the new column to every grid row and to the row template, with
                        // empty values.
                        RespondentData.AddKey(label, string.Empty);
                    }

                    IEnumerable<string> currentids = DemographicProvider.RespondentIDs;
                    foreach (string id in provider.RespondentIDs)
                    {
                        Dictionary<string, string> newr = provider.GetRespondent(id);
                        // Merge example: current {Age:"30", Region:"N"} with new {Region:"S",
                        // Income:"5"} becomes {Age:"30", Region:"S", Income:"5"}. The merged
                        // record is saved and then copied into the matching grid row by ID.
                        if (currentids.Contains(id))
                        {
                            Dictionary<string, string> currentr = DemographicProvider.GetRespondent(id);

                            foreach (string key in newr.Keys)
                            {
                                currentr[key] = newr[key];
                            }

                            DemographicProvider.SetRespondent(id, currentr);

                            // Update view

                            int index = RespondentData.IndexOf(r => (string)r[RespondentIDLabel] == id);
                            if (index != -1)
                            {
                                foreach (string key in currentr.Keys)
                                {
                                    RespondentData[index][key] = currentr[key];
                                }
                            }
                            // NOTE: If for some reason the respondent index was not found,
                            // no need to do anything, not even to update the view.
                        }
                        else
                        {
                            DemographicProvider.SetRespondent(id, newr);

                            // A new grid row carries only the ID and the keys present in the
                            // imported file.
                            BindableDynamicDictionary respondent = new BindableDynamicDictionary();
                            respondent[RespondentIDLabel] = id;
                            foreach (string key in newr.Keys)
                            {
                                respondent[key] = newr[key];
                            }
                            RespondentData.Add(respondent);
                        }
                    }

                    // The assignment to null and back makes bound grids rebuild their columns and
                    // rows from the modified collection.
                    DynamicDictionaryCollection temp = RespondentData;
                    RespondentData = null;
                    RespondentData = temp;
                    RaisePropertyChanged("RespondentData");

                    // Categories are recomputed after all values have been merged, because
                    // imported values may add new categories to existing variables.
                    foreach (DemographicVariableViewModel v in Variables.Where(v => v.Type == VariableType.Categorical))
                    {
                        v.SetCategories(DemographicProvider.GetCategories(v.Label), true);
                    }

                    RaisePropertyChanged("Variables");
                    RaisePropertyChanged("HasVariables");

                    // Cleared before SetDirty, and cleared again in finally for the failure and
                    // cancellation paths.
                    _initializingRespData = false;
                    SetDirty();
                }
                catch(OperationCanceledException) { }
                catch(Exception ex)
                {
                    MessageBox.Show(parentwindow, ex.Message, SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                finally
                {
                    _initializingRespData = false;
                    progresswindow.Hide();
                }
            }
        }

        public DelegateCommand<object> AddDemographicVariableCommand { get; private set; }
        /// <summary>
        /// The optional string parameter names the VariableType. Without it the new variable is a
        /// String. Categorical and both logic types start with an empty category array.
        /// </summary>
        void AddDemographicVariable(object parameter)
        {
            UIServices.SetBusyState();
            UniqueLabelManager labelmanager = new UniqueLabelManager(null, false);
            labelmanager.AddRange(Variables.Select(v => v.Label), true);

            // The label manager is seeded with every existing label so that the default
            // "Variable1" is adjusted to one not yet used.
            string label = labelmanager.Uniqueify("Variable1", true);
            VariableType variableType = VariableType.String;
            string vartypename = parameter as string;
            if (vartypename != null)
            {
                variableType = vartypename.FromString<VariableType>();
            }

            DemographicVariable var = new DemographicVariable()
            {
                Label = label,
                VariableType = variableType
            };

            if (var.VariableType.IsOneOf(VariableType.Categorical, VariableType.CategoricalLogic, VariableType.ContinuousLogic))
            {
                var.Categories = new DemographicVariable.Category[0];
            }

            DemographicVariableViewModel vm = DemographicVariableViewModel.Create(var, true);
            vm.PropertyChanged += DemographicVariablePropertyChanged;
            Variables.Add(vm);

            DemographicProvider.AddVariable(var);

            RaisePropertyChanged("Variables");
            RaisePropertyChanged("HasVariables");

            // Add demographic to respondent ICollectionView
            if (var.VariableType.IsOneOf(VariableType.Categorical, VariableType.Continuous, VariableType.String))
            {
                RespondentData.AddKey(label, string.Empty);
                // An empty grid gets one blank row cloned from the template, so the new column is
                // visible and editable.
                if (!RespondentData.Any())
                {
                    RespondentData.Add(RespondentData.ItemTemplate.Clone());
                }
                DynamicDictionaryCollection temp = RespondentData;
                RespondentData = null;
                RespondentData = temp;
                RaisePropertyChanged("RespondentData");
            }

            SetDirty();

            // Because a logic variable gets no grid column, a user on the respondent tab is
            // offered a switch to the variable view.
            if(var.VariableType.IsOneOf(VariableType.CategoricalLogic, VariableType.ContinuousLogic)
                && SelectedTabIndex == 0 && 
                MessageBox.Show("Logic variables do not appear in the Respondent view.  Would you like to switch to the Variable view?", "New Variable", MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes)
            {
                SelectedTabIndex = 1;
            }
        }

        public string SelectedDemographicVariableInRespView { get; private set; }
        public DelegateCommand<object> DeleteDemographicVariableCommand { get; private set; }
        /// <summary>
        /// A DemographicVMAggregator parameter comes from the variable view and is always allowed.
        /// From the respondent view, a non-ID column must be selected.
        /// </summary>
        bool CanDeleteDemographicVariable(object parameter)
        {
            if (parameter is DemographicVMAggregator)
            {
                return true;
            }

            return !string.IsNullOrEmpty(SelectedDemographicVariableInRespView) && SelectedDemographicVariableInRespView != RespondentIDLabel;
        }
        /// <summary>
        /// Both grids route here. The parameter is either an aggregator carrying its window and
        /// variable, or a bare Window, in which case the selected respondent-grid column names the
        /// variable. After confirmation the variable is removed from Variables, the provider and
        /// the grid columns.
        /// </summary>
        void DeleteDemographicVariable(object parameter)
        {
            UIServices.SetBusyState();

            Window window = null;
            // Because this bubbles up from two datagrid contexts, there has to be a way to distinguish.
            // It might have to just be the string for the demographic variable in the respondent view,
            // and going from label only to a demographic variable VM in the variable view.
            string label = null;

            if (parameter is DemographicVMAggregator)
            {
                DemographicVMAggregator vmAggregator = parameter as DemographicVMAggregator;
                window = vmAggregator.Window;
                label = (vmAggregator.VariableVM).Label;
            }
            else
            {
                window = (Window)parameter;
                label = SelectedDemographicVariableInRespView;
            }
            string message = string.Format("Are you sure you want to remove the variable '{0}'?", label);
            if(MessageBox.Show(window, message, SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            int index = Variables.IndexOf(x => x.Label == label);
            Variables.RemoveAt(index);
            DemographicProvider.RemoveVariable(label);
            RaisePropertyChanged("Variables");
            RaisePropertyChanged("HasVariables");

            RespondentData.RemoveKey(label);
            // If removing the column leaves no rows, a blank template row is re-added so the grid
            // still shows.
            if (!RespondentData.Any())
            {  // Re-add template so that users can add yet another demographic and see the respondent data grid
                RespondentData.Add(RespondentData.ItemTemplate.Clone());
            }
            DynamicDictionaryCollection temp = RespondentData;
            RespondentData = null;
            RespondentData = temp;
            RaisePropertyChanged("RespondentData");

            SetDirty();
        }

        public DelegateCommand<object> DeleteRespondentsCommand { get; private set; }
        /// <summary>
        /// Enabled only while at least one grid record is selected.
        /// </summary>
        bool CanDeleteRespondents(object a)
        {
            return SelectedRespondents != null && SelectedRespondents.Any();
        }
        void DeleteRespondents(object parameter)
        {
            if (SelectedRespondents == null || !SelectedRespondents.Any())
            {
                return;
            }

            Window window = (Window)parameter;

            try
            {
                int count = SelectedRespondents.Count();
                if (MessageBox.Show(window, string.Format("Are you sure you want to delete {0} respondent{1}?", count, count > 1 ? "s" : ""), SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                // Removing from the highest index down keeps the remaining indexes valid. Example:
                // a selection of 2 and 5 removes row 5 and then row 2.
                foreach (int index in SelectedRespondents.OrderByDescending(x => x))
                {
                    // Remove from DemographicProvider store if possible (if ID label is still defined, not all CSV files require IDs)
                    if (RespondentData[index].ContainsKey(RespondentIDLabel))
                    {
                        DemographicProvider.RemoveRespondent(RespondentData[index][RespondentIDLabel] as string);
                    }
                    // Remove from respondents collection
                    RespondentData.RemoveAt(index);
                }
                
                RaisePropertyChanged("RespondentData");
                SetDirty();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("The following error occurred trying to remove respondent(s):\n{0}", ex.Message), SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        public DelegateCommand ClearDataCommand { get; private set; }
        /// <summary>
        /// Removes every variable, then every row, from both the provider and the grid. SetDirty is
        /// called once per removed variable, so clearing a project that has rows but no variables
        /// does not mark it dirty.
        /// </summary>
        void ClearData()
        {
            UIServices.SetBusyState();

            for (int i = Variables.Count - 1; i >= 0; i--)
            {
                string label = Variables[i].Label;
                Variables.RemoveAt(i);
                DemographicProvider.RemoveVariable(label);
                RespondentData.RemoveKey(label);
                // Re-adding a template row here keeps the grid usable between variable removals.
                // The row loop below then removes it along with the rest.
                if (!RespondentData.Any())
                {  // Re-add template so that users can add yet another demographic and see the respondent data grid
                    RespondentData.Add(RespondentData.ItemTemplate.Clone());
                }

                // Still save a project even if we're clearing data on a new project, as if pressing
                // new again will clear anyway.
                SetDirty();
            }
            // Iterates backwards so that RemoveAt does not shift unvisited rows.
            for (int i = RespondentData.Count - 1; i >= 0; i--)
            {
                // Remove from DemographicProvider store if possible (if ID label is still defined, not all CSV files require IDs)
                if (RespondentData[i].ContainsKey(RespondentIDLabel))
                {
                    DemographicProvider.RemoveRespondent(RespondentData[i][RespondentIDLabel] as string);
                }

                // Remove from respondents collection
                RespondentData.RemoveAt(i);
            }

            DynamicDictionaryCollection temp = RespondentData;
            RespondentData = null;
            RespondentData = temp;
            RaisePropertyChanged("RespondentData");
            RaisePropertyChanged("Variables");
            RaisePropertyChanged("HasVariables");
        }

        public DelegateCommand GenerateRandomDataCommand { get; private set; }

        /// <summary>
        /// Random data needs a project connection, which the new-project path does not provide.
        /// </summary>
        bool CanGenerateRandomData()
        {
            return _projectViewModel != null;
        }

        /// <summary>
        /// Adds two Categorical test variables, with 2 and 3 categories labelled Category1 through
        /// CategoryN and valued "1" through "N". Each respondent of the selected utility run gets a
        /// random value in that range. Existing respondents are updated, and unknown IDs are
        /// created with only the new variable. The async utility lookups are waited on
        /// synchronously.
        /// </summary>
        void GenerateRandomData()
        {
            if (_projectViewModel == null)
            {
                return;
            }

            UIServices.SetBusyState();

            string utilitiesname = _projectViewModel.SelectedUtilityRun;

            IConjointUtilityProvider utilityProvider = Task.Run(async () => await _projectViewModel.Exercise.UtilityManager.GetRunAsync(utilitiesname)).GetAwaiter().GetResult();
            IEnumerable<string> ids = Task.Run(async () => await utilityProvider.GetRespondentIdsAsync()).GetAwaiter().GetResult();

            int[] numvalues = new int[] { 2, 3 };

            UniqueLabelManager labelmanager = new UniqueLabelManager(null, false);
            labelmanager.AddRange(Variables.Select(v => v.Label), true);

            foreach (int numValue in numvalues)
            {
                string label = labelmanager.Uniqueify("Variable1", true);
                VariableType variableType = VariableType.Categorical;

                DemographicVariable var = new DemographicVariable()
                {
                    Label = label,
                    VariableType = variableType
                };

                List<DemographicVariable.Category> cats = new List<DemographicVariable.Category>();
                for (int i = 0; i < numValue; i++)
                {
                    cats.Add(new DemographicVariable.Category() { Label = $"Category{i + 1}", Value = $"{i + 1}" });
                }
                var.Categories = cats.ToArray();

                DemographicVariableViewModel vm = DemographicVariableViewModel.Create(var, true);
                vm.PropertyChanged += DemographicVariablePropertyChanged;
                Variables.Add(vm);

                DemographicProvider.AddVariable(var);

                RaisePropertyChanged("Variables");
                RaisePropertyChanged("HasVariables");

                // Add Demographic to respondent ICollectionView (for this var)
                RespondentData.AddKey(label, string.Empty);

                // Seeding with the category count makes every run produce the same value sequence
                // for each variable. For example, seed 2 always draws values from 1 to 2 in the
                // same order.
                Random r = new Random(numValue);
                foreach (string id in ids)
                {
                    if (DemographicProvider.RespondentIDs.Contains(id))
                    {
                        Dictionary<string, string> r1 = DemographicProvider.GetRespondent(id);
                        r1[label] = $"{r.Next(numValue) + 1}";
                        DemographicProvider.SetRespondent(id, r1);

                        // Update view
                        int index = RespondentData.IndexOf(r2 => (string)r2[RespondentIDLabel] == id); // e.g. "Respondent ID" key in dict
                        if (index != -1)
                        {
                            foreach (string key in r1.Keys)
                            {
                                RespondentData[index][key] = r1[key];
                            }
                        }
                        // NOTE: If for some reason the respondent index was not found,
                        // no need to do anything, not even to update the view.
                    }
                    else
                    {
                        // Update model
                        Dictionary<string, string> r1 = new Dictionary<string, string>();
                        r1[label] = $"{r.Next(numValue) + 1}";
                        DemographicProvider.SetRespondent(id, r1);

                        // Update view
                        BindableDynamicDictionary r2 = new BindableDynamicDictionary();
                        r2[RespondentIDLabel] = id;
                        foreach (string key in r1.Keys)
                        {
                            r2[key] = r1[key];
                        }
                        RespondentData.Add(r2);
                    }
                }

                // Rebinds after each variable so the grid shows the new column.
                DynamicDictionaryCollection temp = RespondentData;
                RespondentData = null;
                RespondentData = temp;
                RaisePropertyChanged("RespondentData");

                SetDirty();
            }

            // The utility provider is disposed only when it implements IDisposable.
            IDisposable disposable = utilityProvider as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Set from the selected grid cell. For the ID column it is a String-typed placeholder that
        /// is not part of Variables.
        /// </summary>
        public DemographicVariableViewModel SelectedVariable { get; private set; }

        private Cell _selectedrespdatacell;
        public Cell SelectedRespDataCell
        {
            get { return _selectedrespdatacell; }
            set
            {
                // The work runs only when the value actually changes. Column 0 is treated as the
                // ID column; other columns are matched to a variable by their header label, which
                // gives null when no variable has that label.
                if (SetProperty(ref _selectedrespdatacell, value))
                {
                    if (_selectedrespdatacell != null)
                    {
                        string label = (string)_selectedrespdatacell.Field.Label;

                        if (_selectedrespdatacell.Field.Index == 0)
                        {
                            // Doing this inside the SelectedVariable prop caused some lockups and needing
                            // to reselect the ID cell to enable the button.
                            DemographicVariable v = DemographicVariable.Create(VariableType.String, label);
                            SelectedVariable = DemographicVariableViewModel.Create(v, true);
                        }
                        else
                        {
                            SelectedVariable = Variables.Where(v => v.Label == label).FirstOrDefault();
                        }

                        // Used for delete demographic command eligibility
                        SelectedDemographicVariableInRespView = (string)_selectedrespdatacell.Field.Label;
                    }
                    else
                    {
                        SelectedVariable = null;
                        SelectedDemographicVariableInRespView = string.Empty;
                    }
                    RaisePropertyChanged("SelectedVariable");
                    RaisePropertyChanged("SelectedDemographicVariableInRespView");
                    RaisePropertyChanged("EditInVariableViewVisibility");
                }
            }
        }

        public DelegateCommand EditInVariableViewCommand { get; private set; }

        /// <summary>
        /// Enabled only for a cell outside the ID column, which is always index 0.
        /// </summary>
        bool CanEditInVariableView()
        {
            if (SelectedRespDataCell == null)
                return false;

            return SelectedRespDataCell.Field.Index > 0;
        }
        /// <summary>
        /// Switches to the variable tab and selects the matching variable, but only when
        /// SelectedVariable belongs to Variables; the ID placeholder never does.
        /// </summary>
        void EditInVariableView()
        {
            SelectedTabIndex = 1;
            if (Variables.IndexOf(SelectedVariable) >= 0)
            {
                SelectedVariableIndex = Variables.IndexOf(SelectedVariable);
            }
        }

        /// <summary>
        /// Mirrors CanEditInVariableView, so the button is visible exactly when the command can
        /// run.
        /// </summary>
        public Visibility EditInVariableViewVisibility
        {
            get
            {
                if (SelectedRespDataCell == null)
                {
                    return Visibility.Collapsed;
                }
                if (SelectedRespDataCell.Field.Index <= 0)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Looks up a display label in a label map organised by variable and then by category
        /// value. Example: {"Region": {"1": "North"}} with key "Region" and s "1" returns "North";
        /// s "2" returns "2" unchanged, and a null map also returns s.
        /// </summary>
        static string ExtractLabel(Dictionary<string, Dictionary<string, string>> dict, string key, string s)
        {
            if (dict != null && dict.ContainsKey(key) && dict[key].ContainsKey(s))
            {
                return dict[key][s];
            }
            return s;
        }

        #region Internal

        /// <summary>
        /// While true, DictionaryValueChanged ignores grid writes. It is set during bulk row
        /// loading and imports.
        /// </summary>
        bool _initializingRespData;
        /// <summary>
        /// Mirrors variable view-model edits into the provider. A label change renames the variable
        /// in the provider and in every grid row. A type change stores the type and recomputes
        /// categories from the data. A category edit copies the view model's categories back.
        /// </summary>
        void DemographicVariablePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UIServices.SetBusyState();
            if (e.PropertyName == "Label")
            {
                // The old label is found as the first provider label that no view model still
                // uses. Example: provider {Age, Region} and view models {Age, Area} give Region,
                // which is renamed to Area. If nothing is missing, nothing is renamed.
                string oldlabel = DemographicExtensions.GetVariableLabels(DemographicProvider).Except(Variables.Select(v => v.Label)).FirstOrDefault();
                if (!string.IsNullOrEmpty(oldlabel))
                {
                    string newlabel = ((DemographicVariableViewModel)sender).Label;

                    DemographicProvider.RenameVariable(oldlabel, newlabel);
                    foreach (BindableDynamicDictionary r in RespondentData)
                    {
                        r.ChangeKey(oldlabel, newlabel);
                    }
                    DynamicDictionaryCollection temp = RespondentData;
                    RespondentData = null;
                    RespondentData = temp;
                    RaisePropertyChanged("RespondentData");
                    RaisePropertyChanged("HasError");
                    SetDirty();
                }

            }
            else if(e.PropertyName == "Type")
            {
                DemographicVariableViewModel v = sender as DemographicVariableViewModel;
                string label = v.Label;
                VariableType type = v.Type;

                DemographicProvider[label].VariableType = type;
                DemographicProvider[label].Categories = DemographicProvider.GetCategories(label);

                // SetCategories raises a "Categories" change. The flag makes the branch below
                // ignore it, so the freshly computed categories are not written straight back to
                // the provider.
                _preventeventlooping = true;

                v.SetCategories(DemographicProvider[label].Categories, true);
                _preventeventlooping = false;

                SetDirty();
            }
            else if(e.PropertyName == "Categories")
            {
                if (_preventeventlooping)
                {
                    return;
                }

                DemographicVariableViewModel v = sender as DemographicVariableViewModel;
                string label = v.Label;
                // Null category labels or values are stored as empty strings.
                DemographicProvider[label].Categories = v.Categories.Select(c => new DemographicVariable.Category() { Label = c.Label ?? string.Empty, Value = c.Value ?? string.Empty }).ToArray();
                SetDirty();
            }
        }

        /// <summary>
        /// Creates the grid collection with a row template made of the ID column plus one empty
        /// column per Categorical, Continuous or String variable. It hooks DictionaryValueChanged,
        /// so every row added later reports its edits.
        /// </summary>
        DynamicDictionaryCollection NewCollection()
        {
            DynamicDictionaryCollection collection = new DynamicDictionaryCollection(null);
            collection.DictionaryValueChanged += DictionaryValueChanged;
            BindableDynamicDictionary template = new BindableDynamicDictionary();

            // Make it the (settable) ID. (Hook in here for save if that is ever supported.)
            template[RespondentIDLabel] = string.Empty;
            
            // Add each column to the dictionary template
            foreach (DemographicVariable v in DemographicProvider.DemographicVariables.Where(v => v.VariableType.IsOneOf(VariableType.Categorical, VariableType.Continuous, VariableType.String)))
            {
                template[v.Label] = string.Empty;
            }

            collection.ItemTemplate = template;
            return collection;
        }

        /// <summary>
        /// Writes one grid edit to the provider. An edit in the ID column renames the respondent.
        /// Any other edit rebuilds the respondent's whole record from the row, and rows without an
        /// ID key are not saved.
        /// </summary>
        void DictionaryValueChanged(object sender, DictionaryValueChangedEventArgs e)
        {
            if (_initializingRespData)
            {
                return;
            }

            if (e.Key == RespondentIDLabel)
            {
                DemographicProvider.RenameRespondent((e.OldValue as string), (e.NewValue as string));
            }
            else
            {
                BindableDynamicDictionary r = sender as BindableDynamicDictionary;
                // These are variable labels, and they are paired in order with the row's values.
                // Example: labels [Age, Region] and row values ["30", "S"] become {Age:"30",
                // Region:"S"}. Non-string values become null through the as cast.
                string[] ids = DemographicExtensions.GetVariableLabels(DemographicProvider).ToArray();
                Dictionary<string, object> temp = (Dictionary<string, object>)r;
                if (temp.ContainsKey(RespondentIDLabel))
                {
                    string respid = temp[RespondentIDLabel] as string;
                    string[] vals = temp.GetValuesAsOrderedArray(ids).Select(x => x as string).ToArray();

                    Dictionary<string, string> respondentdata = ids.Zip(vals, (first, second) => new { first, second }).ToDictionary(k => k.first, v => v.second);
                    DemographicProvider.SetRespondent(respid, respondentdata);
                }
            }
            SetDirty();
        }

        #endregion

        #region ISupportDirtyEvents

        /// <summary>
        /// A handler that is already in the invocation list is not added a second time, so repeated
        /// subscription of the same delegate fires only once.
        /// </summary>
        public event DirtyEventHandler DirtyChanged
        {
            add
            {
                if (EventDirtyChanged == null || !EventDirtyChanged.GetInvocationList().Contains(value))
                {
                    EventDirtyChanged += value;
                }
            }
            remove { EventDirtyChanged -= value; }
        }
        event DirtyEventHandler EventDirtyChanged;

        /// <summary>
        /// Setting the flag also refreshes HasError, because SetDirty runs after every edit that
        /// could change the validation result.
        /// </summary>
        public bool IsDirty
        {
            get { return _isdirty; }
            private set
            {
                _isdirty = value;
                // Make sure that bindings refresh the HasError computed property
                // after any call to SetDirty() through demographic variable property changes
                RaisePropertyChanged("HasError");
            }
        }

        /// <summary>
        /// Always leaves IsDirty true and raises DirtyChanged with the Dirty argument to any
        /// subscribers.
        /// </summary>
        public void SetDirty()
        {
            IsDirty |= true;
            if (EventDirtyChanged != null)
            {
                EventDirtyChanged(this, IsDirty ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty);
            }
        }
        bool _isdirty;
        /// <summary>
        /// While true, the Categories branch of DemographicVariablePropertyChanged returns
        /// immediately. It is set only around SetCategories in the Type branch.
        /// </summary>
        bool _preventeventlooping = false;

        /// <summary>
        /// Resets the flag and notifies subscribers with NotDirty, for example after the project
        /// has been saved.
        /// </summary>
        public void ClearDirty()
        {
            IsDirty = false;
            if (EventDirtyChanged != null)
            {
                EventDirtyChanged(this, IsDirty ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty);
            }
        }
        #endregion
    }
}
