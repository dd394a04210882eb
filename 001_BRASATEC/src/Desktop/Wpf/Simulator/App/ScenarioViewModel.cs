/*
 * Holds the editable state of one conjoint simulation scenario and converts between that state and
 * a stored scenario. FromScenario is the load path. It fills the option rows, segment checks and
 * weight checks while dirty tracking is suppressed, then wires change handlers and restores any
 * saved report workbook and result data from the project's results provider. Finally it runs the
 * simulation pre-check. ToScenario goes the other way: it rebuilds a scenario from the current UI
 * state for saving or simulating. IsDirty is the shared hub: row edits, label and method changes,
 * segment and weight checkbox changes and several application-wide events all set it. IsSimulating
 * and SimulationJustFinished together drive what the view shows during and just after a run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Infragistics.Documents.Excel;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Desktop.Wpf.Progress;
using BRASATEC.Extensions.Core;
using BRASATEC;
using BRASATEC.Analysis.Simulation;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal partial class ScenarioViewModel : BindableBase
    {
        /// <summary>
        /// While true, the IsDirty setter returns at once, so the flag, DirtySinceSimulation, the
        /// pre-check need and both change notifications stay untouched. FromScenario holds it true
        /// while copying a loaded scenario in.
        /// </summary>
        private bool _suppressDirtyEvents;
        private bool _isdirty;

        private string _label = string.Empty;


        private IConjointProject _project;
        private IDemographicProvider _demographicProvider;
        private ISimulatorPermissions _permissionsManager;

        private bool _iseditinglabel;

        private bool _issimulating;
        private bool _simulationjustfinished;


        private bool _hasuiproblem;

        private ProgressViewModel _progressViewModel;
        private SimulationResult _simulationresult;
        private Workbook _resultsworkbook;
        private ResultGraphsViewModel _resultgraphs;

        private bool _suppressprecheck;
        private bool _readytoautosimulate;

        /// <summary>
        /// One bindable dictionary per product row, keyed by attribute label plus the reserved
        /// label and selection keys. FromScenario clears and refills it, while Clone replaces it
        /// with a new collection.
        /// </summary>
        private DynamicDictionaryCollection _options = new DynamicDictionaryCollection(null);
        private bool _includenone = true;
        private bool _showgraphpanel = true;
        /// <summary>
        /// Starts true so the first pre-check after construction runs. It is set back to true by
        /// every dirty marking and by a licensing tier change.
        /// </summary>
        private bool _needssimulationprecheck = true;

        private ScenarioViewModel()
        {
            // Observing IsDirty makes the simulate button re-query CanSimulateScenario whenever
            // the dirty flag is raised or cleared.
            SimulateScenarioCommand = new DelegateCommand<SimulationRunInfo>(SimulateScenarioAsync, CanSimulateScenario)
                .ObservesProperty(() => IsDirty);
            // The report can only be saved when HasResults is true, which needs both a
            // SimulationResult and a ResultsWorkbook. ObservesProperty re-queries the command
            // whenever a change notification for HasResults is raised.
            SaveExcelReportCommand = new DelegateCommand(SaveExcelReportExecute, () => HasResults);
            SaveExcelReportCommand.ObservesProperty(() => HasResults);
            CloseResultsCommand = new DelegateCommand(CloseResults, CanCloseResults);

            RecordAddedCommand = new EventCommand(RecordAdded);
            InsertRowAboveCommand = new DelegateCommand(InsertRowAbove, CanInsertRowAbove);
            InsertRowBelowCommand = new DelegateCommand(InsertRowBelow, CanInsertRowBelow);
            DeleteRowCommand = new DelegateCommand<object>(DeleteRow, CanDeleteRow);
            MoveRowUpCommand = new DelegateCommand(MoveRowUp, CanMoveRowUp);
            MoveRowDownCommand = new DelegateCommand(MoveRowDown, CanMoveRowDown);

            // Method settings are available only for Share of Preference and RFC; ObservesProperty re-evaluates
            // this when the method changes.
            ShowSimMethodSettingsCommand = new DelegateCommand<WindowAndProjectObject>(ShowSimMethodSettings, o => SelectedSimulationMethod == SimulationMethod.ShareOfPreference || SelectedSimulationMethod == SimulationMethod.RandomizedFirstChoice).ObservesProperty(() => SelectedSimulationMethod);
            ShowSearchMethodSettingsCommand = new DelegateCommand<WindowAndProjectObject>(ShowSearchMethodSettings);
            MetricsSettingsCommand = new DelegateCommand<WindowAndProjectObject>(MetricsSettings);
            NettedSharesCommand = new DelegateCommand<WindowAndProjectObject>(NettedShares);
            MultistoreSettingsCommand = new DelegateCommand<WindowAndProjectObject>(MultistoreSettings);
            ProductAwarenessSettingsCommand = new DelegateCommand<WindowAndProjectObject>(ProductAwarenessSettings);
            ShareAdjustmentSettingsCommand = new DelegateCommand<WindowAndProjectObject>(ShareAdjustmentSettings);
            ExponentSettingsCommand = new DelegateCommand<WindowAndProjectObject>(ExponentSettings);
            GraphOptionsCommand = new DelegateCommand<WindowAndProjectObject>(GraphOptions);

            Settings = new ConjointScenarioSettings();

            // These are application-wide events, so every scenario instance reacts to them. A
            // licensing tier change only demands a new pre-check without dirtying the scenario. A
            // demographics change refreshes the segmentation source. Confidence interval and
            // shared exponent changes mark the scenario dirty, and the exponent handler first
            // copies the new value into this scenario's Settings.
            SystemEvents.Events.GetEvent<LicensingTierChangedEvent>().Subscribe(() => { _needssimulationprecheck = true; });
            SystemEvents.Events.GetEvent<DemographicsChangedEvent>().Subscribe(_ => SegmentationViewModel.UpdateDemographicsSource());
            SystemEvents.Events.GetEvent<ConfidenceIntervalChangedEvent>().Subscribe(() => IsDirty = true);
            SystemEvents.Events.GetEvent<SharedExponentChangedEvent>().Subscribe(exponent =>
            {
                Settings.Exponent = exponent;
                IsDirty = true;
            });
        }

        ~ScenarioViewModel()
        {
            SimulationResult = null;
        }

        /// <summary>
        /// The order of steps is what keeps loading silent. Dirty events are suppressed while
        /// fields and rows are copied, and the caller's dirtychanged handler is attached before
        /// suppression is lifted. The simulatingchanged handler is attached last, just before the
        /// pre-check, so neither handler sees the loading itself.
        /// </summary>
        public static ScenarioViewModel FromScenario(IConjointScenario scenario, IConjointProject project, IConjointExerciseInfo exercise, IDemographicProvider demographics, ISimulatorPermissions permissions,
            EventHandler dirtychanged, EventHandler simulatingchanged)
        {
            var vm = CreateNew(project, exercise, demographics, permissions);
            vm._suppressDirtyEvents = true;

            vm.ID = scenario.ID;
            vm.Label = scenario.Label;
            vm.IncludeNoneOption = scenario.IncludeNoneOption;
            vm.Settings = scenario.Settings.Clone();
            if (scenario.Options != null)
            {
                vm.Options.Clear();
                foreach (var option in scenario.Options)
                {
                    var dictionary = new BindableDynamicDictionary();
                    // The row label sits under the reserved key "LABEL@INTERNAL" next to the
                    // attribute columns, and every row starts unselected. ToScenario reads the
                    // label back from the same key.
                    dictionary["LABEL@INTERNAL"] = option.Label;
                    dictionary["Selected"] = false;
                    // Values are matched to columns by position: variable i goes under the label
                    // of attribute i. For example, with attributes Brand and Price, Variables
                    // {"A","B"} becomes Brand=A and Price=B.
                    for (var i = 0; i < option.Variables.Length; i++)
                    {
                        var value = option.Variables[i];
                        var key = vm.AttributeInfo[i].Label;
                        dictionary[key] = value;
                    }
                    vm.Options.Add(dictionary);
                }
            }
            // These handlers are attached only after the rows are filled, so loading raises
            // nothing. From then on, adding or removing a row, or a cell change whose old and new
            // values compare unequal, marks the scenario dirty.
            vm.Options.CollectionChanged += (sender, e) => vm.IsDirty = true;
            vm.Options.DictionaryValueChanged += (sender, e) =>
            {
                if (e.OldValue != e.NewValue)
                {
                    vm.IsDirty = true;
                }
            };

            // Set the state of Segmentation variables from loaded scenario
            foreach (var segmentgroup in vm.Settings.SegmentationVariables)
            {
                foreach (var var in vm.SegmentationViewModel.SegmentOptions)
                {
                    if (var.Name == segmentgroup.Key)
                    {
                        foreach (var name in segmentgroup.Value)
                        {
                            foreach (var cat in var.SubCategories)
                            {
                                if (cat.Name == name)
                                {
                                    cat.IsChecked = true;
                                }
                            }
                        }
                    }
                }
            }

            // Set the state of weighting variables from loaded scenario
            if (string.IsNullOrEmpty(vm.Settings.WeightingVariable))
            {
                vm.SegmentationViewModel.WeightOptions[0].IsChecked = true;
            }
            else
            {
                foreach (var weight in vm.SegmentationViewModel.WeightOptions)
                {
                    weight.IsChecked = weight.Label == vm.Settings.WeightingVariable;
                }
            }


            vm.IsDirty = false;
            vm.IsDirtyChanged += dirtychanged;

            // Each segment variable and each of its subcategories ORs its own dirty state into the
            // scenario's. A child can set the scenario dirty, but a child becoming clean never
            // clears it. Variables whose SubCategories is null get only the variable-level
            // handler.
            foreach (var segmentvariable in vm.SegmentationViewModel.SegmentOptions)
            {
                if (segmentvariable.SubCategories != null)
                {
                    foreach (var segmentcategory in segmentvariable.SubCategories)
                    {
                        segmentcategory.IsDirtyChanged += (sender, e) => vm.IsDirty |= ((SegmentVariableViewModel)sender).IsDirty;
                    }
                }

                segmentvariable.IsDirtyChanged += (sender, e) => vm.IsDirty |= ((SegmentVariableViewModel)sender).IsDirty;
            }

            foreach (var weight in vm.SegmentationViewModel.WeightOptions)
            {
                weight.IsDirtyChanged += (sender, e) => vm.IsDirty |= ((CheckBoxOption)sender).IsDirty;
            }

            // Saved results are keyed by the scenario ID: the report is stored as "<ID>.xlsx" and
            // the result data as "<ID>.bin". The `is true` test treats a missing results provider
            // the same as missing data, so both loads are skipped.
            if (project.ResultsProvider?.ContainsData(vm.ID, vm.ID + ".xlsx") is true)
            {
                using (var stream = new MemoryStream(project.ResultsProvider.GetData(vm.ID, vm.ID + ".xlsx")))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    vm.ResultsWorkbook = Workbook.Load(stream);
                }
            }

            // Graphs are regenerated only when binary result data was found, so a saved workbook
            // on its own restores no graphs.
            if (project.ResultsProvider?.ContainsData(vm.ID, vm.ID + ".bin") is true)
            {
                using (var stream = new MemoryStream(project.ResultsProvider.GetData(vm.ID, vm.ID + ".bin")))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    vm.SimulationResult = SimulationResult.Deserialize(stream);
                }

                // Regenerate graphs
                vm.GenerateGraphs(scenario, vm.AttributeInfo);
            }

            vm._suppressDirtyEvents = false;

            vm.IsSimulatingChanged += simulatingchanged;

            // The pre-check runs after suppression is lifted and all handlers are wired, so any
            // state it changes is reported normally.
            vm.SimulationPreCheck();

            return vm;
        }



        /// <summary>
        /// Reads the live UI state rather than the loaded scenario: checked segment categories, the
        /// checked weight option, the analysis method and non-empty rows. attinfo decides which
        /// columns are written and in what order, so it should be the table the rows were keyed by.
        /// bForceAtLeastOneProduct adds one blank product when no rows survive.
        /// </summary>
        public ConjointScenario ToScenario(IAttributeTable attinfo, bool bForceAtLeastOneProduct = false)
        {
            var scenario = new ConjointScenario
            {
                ID = ID,
                Label = Label,
                IncludeNoneOption = IncludeNoneOption,
                Settings = Settings.Clone(),
            };

            // The dictionary is replaced so that only currently checked categories are saved. A
            // variable with no checked category is left out entirely rather than saved with an
            // empty list.
            scenario.Settings.SegmentationVariables = new SerializableDictionary<string, string[]>();
            foreach (var variable in SegmentationViewModel.SegmentOptions)
            {
                if (variable.SubCategories.Any(v => v.IsChecked == true))
                {
                    scenario.Settings.SegmentationVariables.Add(variable.Name,
                    variable.SubCategories.Where(v => v.IsChecked == true).Select(v => v.Name).ToArray());
                }
            }

            // At most one weight option may be checked, since SingleOrDefault throws
            // InvalidOperationException for two. When none is checked, the literal "None" is saved
            // as the weighting variable.
            var checkedWeightOp = SegmentationViewModel.WeightOptions.SingleOrDefault(v => v.IsChecked);
            scenario.Settings.WeightingVariable = checkedWeightOp != null ? checkedWeightOp.Label : "None";
            scenario.Settings.SegmentationAnalysisMethod =
                SegmentationViewModel.SegmentAnalysisMethod;

            var options = new List<ScenarioOption>();
            foreach (var option in Options)
            {
                // Rows that IsEmpty reports as empty are dropped. Missing or null cells become
                // empty strings, so each saved option has exactly attinfo.Count variables. For
                // example, with three attributes and only Brand filled, Variables is
                // {"Acme","",""}. Cells are cast to string, so a non-string cell value throws
                // InvalidCastException.
                if (!option.IsEmpty())
                {
                    var vars = new string[attinfo.Count];
                    for (var i = 0; i < attinfo.Count; i++)
                    {
                        var key = attinfo[i].Label;
                        vars[i] = (string)(option.ContainsKey(key) && option[key] != null ? option[key] : string.Empty);
                    }

                    options.Add(new ScenarioOption
                    {
                        Label = (string)(option.ContainsKey("LABEL@INTERNAL") && option["LABEL@INTERNAL"] != null ? option["LABEL@INTERNAL"] : ""),
                        Variables = vars
                    });
                }
            }

            // Add dummy product if none exists and is required (for the tester only).
            if (bForceAtLeastOneProduct == true && options.Count == 0)
            {
                options.Add(new ScenarioOption
                {
                    Label = "",
                    Variables = Enumerable.Repeat("", attinfo.Count).ToArray()
                });
            }

            scenario.Options = options.ToArray();

            return scenario;
        }

        /// <summary>
        /// Builds a new view model over the same project, exercise, demographic provider and
        /// permissions, then copies the label, rows, None flag, segment and weight states and
        /// settings. Dirty events are not suppressed here, so the copying assignments can raise
        /// IsDirty along the way. The final IsDirty assignment aligns the clone's flag with the
        /// source. The ID, results, workbook and event subscribers are not carried over.
        /// </summary>
        public ScenarioViewModel Clone()
        {
            var clone = CreateNew(_project, Exercise, _demographicProvider, _permissionsManager);


            clone.Label = Label;
            // The collection is replaced rather than refilled, so the row dirty handlers must be
            // attached to this new instance.
            clone.Options = new DynamicDictionaryCollection(Options.Select(v => v.Clone()))
            {
                ItemTemplate = Options.ItemTemplate.Clone(),
            };
            clone.Options.CollectionChanged += (sender, e) => clone.IsDirty = true;
            clone.Options.DictionaryValueChanged += (sender, e) =>
            {
                if (e.OldValue != e.NewValue)
                {
                    clone.IsDirty = true;
                }
            };
            clone.IncludeNoneOption = IncludeNoneOption;
            clone.SegmentationViewModel.SegmentOptions = new ObservableCollection<SegmentVariableViewModel>(new List<SegmentVariableViewModel>(SegmentationViewModel.SegmentOptions.Select(v => v.Clone())));
            // Weight options are rebuilt from label and checked state only.
            clone.SegmentationViewModel.WeightOptions = new ObservableCollection<CheckBoxOption>(new List<CheckBoxOption>(SegmentationViewModel.WeightOptions.Select(v => new CheckBoxOption(v.Label, v.IsChecked))));
            foreach (var variable in clone.SegmentationViewModel.SegmentOptions)
            {
                if (variable.SubCategories != null)
                {
                    foreach (var category in variable.SubCategories)
                    {
                        category.IsDirtyChanged += (sender, e) => clone.IsDirty |= ((SegmentVariableViewModel)sender).IsDirty;
                    }
                }

                variable.IsDirtyChanged += (sender, e) => clone.IsDirty |= ((SegmentVariableViewModel)sender).IsDirty;
            }

            foreach (var weight in clone.SegmentationViewModel.WeightOptions)
            {
                weight.IsDirtyChanged += (sender, e) => clone.IsDirty |= ((CheckBoxOption)sender).IsDirty;
            }

            clone.Settings = Settings.Clone();
            // Assigned after everything else so the clone ends with the source's flag. This also
            // sets DirtySinceSimulation to the same value and, if true, demands a new pre-check.
            clone.IsDirty = IsDirty;

            return clone;
        }

        public event EventHandler IsDirtyChanged;
        /// <summary>
        /// Any assignment, even of the current value, sets DirtySinceSimulation to that value and
        /// raises both notifications. Clearing the flag does not clear the pending pre-check need.
        /// </summary>
        public bool IsDirty
        {
            get { return _isdirty; }
            set
            {
                if (_suppressDirtyEvents)
                {
                    return;
                }

                _isdirty = value;

                DirtySinceSimulation = value;

                if (_isdirty)
                {
                    // Any dirty marking should require a new pre-check.
                    _needssimulationprecheck = true;
                }

                RaisePropertyChanged(nameof(IsDirty));
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Unlike the IsDirty setter, this ignores _suppressDirtyEvents and sets the three flags
        /// independently. For example, SetDirty(true, false) marks the scenario dirty without
        /// demanding a new pre-check.
        /// </summary>
        private void SetDirty(bool dirty = true, bool needssimulationprecheck = true, bool dirtysincesimulation = true)
        {
            _isdirty = dirty;
            _needssimulationprecheck = needssimulationprecheck;
            DirtySinceSimulation = dirtysincesimulation;
            RaisePropertyChanged(nameof(IsDirty));
            IsDirtyChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler IsSimulatingChanged;

        public bool DirtySinceSimulation { get; private set; }

        public IConjointExerciseInfo Exercise { get; private set; }

        public IAttributeTable AttributeInfo => Exercise?.AttributeInfo;

        public string ID { get; private set; }

        public string Label
        {
            get { return _label; }
            set
            {
                if (_label != value)
                {
                    _label = value;
                    // This only ever raises the dirty flag; renaming a scenario back to its old
                    // label does not clear it.
                    IsDirty = true;
                    RaisePropertyChanged(nameof(Label));
                }
            }
        }
        public bool IsEditingLabel
        {
            get { return _iseditinglabel; }
            set
            {
                _iseditinglabel = value;
                RaisePropertyChanged(nameof(IsEditingLabel));
            }
        }

        public DynamicDictionaryCollection Options
        {
            get { return _options; }
            set
            {
                _options = value;
                RaisePropertyChanged("Options");
            }
        }

        public ConjointScenarioSettings Settings { get; set; }

        /// <summary>
        /// Both the deserialized result and the report workbook must be present. After a load that
        /// found only one of them, saving the report stays disabled.
        /// </summary>
        public bool HasResults => SimulationResult != null && ResultsWorkbook != null;

        /// <summary>
        /// A true-to-false change sets SimulationJustFinished before the flag drops, so
        /// IsSimulatingOrNotClickedYet stays true across the end of a run until the view clears
        /// SimulationJustFinished. Setting false when already false leaves SimulationJustFinished
        /// alone.
        /// </summary>
        public bool IsSimulating
        {
            get { return _issimulating; }
            set
            {
                if (_issimulating && !value)
                {
                    SimulationJustFinished = true;
                }

                _issimulating = value;
                RaisePropertyChanged(nameof(IsSimulating));
                RaisePropertyChanged(nameof(IsSimulatingOrNotClickedYet));

                IsSimulatingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This is True just after the background work was done but until View refresh is donepdated. It must be set to False 
        /// by View at its latest convenience somewhere along the UI update
        /// </summary>
        public bool SimulationJustFinished
        {
            get { return _simulationjustfinished; }
            set
            {
                _simulationjustfinished = value;
                RaisePropertyChanged(nameof(SimulationJustFinished));
                RaisePropertyChanged(nameof(IsSimulatingOrNotClickedYet));
            }
        }

        public bool IsSimulatingOrNotClickedYet
        {
            get { return SimulationJustFinished || IsSimulating; }
        }

        // This could be null before the first simulation is ever tried
        public ObservableCollection<string> ScenarioWarnings { get; private set; }

        // This could be null before the first simulation is ever tried
        public ObservableCollection<string> ScenarioErrors { get; private set; }

        /// <summary>
        /// Hidden while a simulation runs. Otherwise it is shown as soon as either list exists and
        /// holds at least one entry.
        /// </summary>
        public bool ShowErrorsAndWarnings
        {
            get
            {
                if (IsSimulating) return false;
                if (ScenarioErrors != null && ScenarioErrors.Any())
                    return true;
                if (ScenarioWarnings != null && ScenarioWarnings.Any())
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Errors take precedence over warnings. The result is an empty string when both lists are
        /// null or empty.
        /// </summary>
        public string FirstError
        {
            get
            {
                if (ScenarioErrors != null && ScenarioErrors.Any())
                    return ScenarioErrors.First();
                if (ScenarioWarnings != null && ScenarioWarnings.Any())
                    return ScenarioWarnings.First();
                return String.Empty;
            }
        }

        public bool HasUIProblem
        {
            get { return _hasuiproblem; }
            set
            {
                _hasuiproblem = value;
                RaisePropertyChanged(nameof(HasUIProblem));
            }
        }

        public IEnumerable<string> SimulationMethods => Analysis.EnumerationExtensions.GetValues<SimulationMethod>().Select(e => e.ToDescription());
        /// <summary>
        /// Reads and writes go straight through Settings, so assigning a new Settings object
        /// changes the selected method without a change notification for this property. A real
        /// change marks the scenario dirty.
        /// </summary>
        public SimulationMethod SelectedSimulationMethod
        {
            get { return Settings.SimulationMethod; }
            set
            {
                if (Settings.SimulationMethod != value)
                {
                    Settings.SimulationMethod = value;
                    RaisePropertyChanged(nameof(SelectedSimulationMethod));
                    IsDirty = true;
                }
            }
        }



        public DelegateCommand<WindowAndProjectObject> ShowSimMethodSettingsCommand { get; private set; }
    }
}
