/*
 * Holds one conjoint simulation scenario for the UI and converts it to and from a stored scenario.
 * The state covers option rows as dynamic dictionaries keyed by attribute label, settings, segment
 * and weighting checkboxes, and any saved results. CreateNew builds an empty instance with a row
 * template and dirty tracking. FromScenario builds on CreateNew: it turns dirty events off, copies
 * the scenario, restores checkbox selections and loads stored .xlsx and .bin results, then turns
 * dirty events back on and runs a simulation precheck. ToScenario and Clone read the same state
 * back out, and edits from every source flow into IsDirty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Infragistics.Documents.Excel;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Mathematics.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Diagnostics.Core;
using BRASATEC.Extensions.Core;
using BRASATEC.Files.Writers.Conjoint.LegacyHbu;
using BRASATEC.Shared.SpecializedDictionaries;
using BRASATEC.Shared.UniqueLabelManager;
using BRASATEC.Windows.Simulation.Conjoint.Utils;
using BRASATEC.Desktop.Wpf.Progress;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using SimulatorApplication.Views;
using SimulatorApplication.SimulationSettings;


namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// Internal view model that contains all the data needed to
    /// define a simulation scenario.
    /// </summary>
    internal partial class ScenarioViewModel : BindableBase
    {
        /// <summary>
        /// While true, the IsDirty setter returns at once, so restoring a stored scenario does not
        /// mark it dirty or raise IsDirtyChanged.
        /// </summary>
        private bool _suppressDirtyEvents;
        private bool _isdirty;
        private IConjointProject _project;
        private IDemographicProvider _demographicProvider;
        private ISimulatorPermissions _permissionsManager;
        private ProgressViewModel _progressViewModel;
        private SimulationResult _simulationresult;
        private Workbook _resultsworkbook;
        private ResultGraphsViewModel _resultgraphs;
        private bool _suppressprecheck;
        /// <summary>
        /// Starts true so the first SimulationPreCheck always runs. It is set true again by a
        /// licensing tier change and whenever IsDirty becomes true.
        /// </summary>
        private bool _readytoautosimulate;
        private bool _needssimulationprecheck = true;

        #region Constructors / Destructors

        /// <summary>
        /// Private so instances come only from CreateNew, which fills in the project, exercise,
        /// demographics and permissions before any command can run.
        /// </summary>
        private ScenarioViewModel()
        {
            // Simulate command
            SimulateScenarioCommand = new DelegateCommand<SimulationRunInfo>(SimulateScenarioAsync, CanSimulateScenario)
                                          .ObservesProperty(() => IsDirty);

            // Reports
            SaveExcelReportCommand = new BasicCommand(SaveExcelReport, 
                o => HasResults);
            // Report and close commands are enabled only when HasResults is true, which needs both
            // a workbook and a simulation result.
            CloseResultsCommand = new BasicCommand(CloseResults, o => HasResults);

            // Scenario events
            RecordAddedCommand = new EventCommand(RecordAdded);

            // Grid menu options
            InsertRowAboveCommand = new BasicCommand(InsertRowAbove, CanInsertRowAbove);
            InsertRowBelowCommand = new BasicCommand(InsertRowBelow, CanInsertRowBelow);
            DeleteRowCommand = new BasicCommand(DeleteRow, CanDeleteRow);
            MoveRowUpCommand = new BasicCommand(MoveRowUp, CanMoveRowUp);
            MoveRowDownCommand = new BasicCommand(MoveRowDown, CanMoveRowDown);

            // Scenario settings
            ShowSimMethodSettingsCommand = new BasicCommand(ShowSimMethodSettings, o => Exercise != null && (SelectedSimulationMethod == SimulationMethod.BTLChoice || SelectedSimulationMethod == SimulationMethod.FirstChoice));
            ShowSearchMethodSettingsCommand = new BasicCommand(ShowSearchMethodSettings, o => Exercise != null);
            MetricsSettingsCommand = new BasicCommand(MetricsSettings);
            NettedSharesCommand = new BasicCommand(NettedShares,o => Exercise != null);
            MultistoreSettingsCommand = new BasicCommand(MultistoreSettings,
                 o => Exercise != null );

            ProductAwarenessSettingsCommand = new BasicCommand(ProductAwarenessSettings,
                o => Exercise != null);

            ShareAdjustmentSettingsCommand = new BasicCommand(ShareAdjustmentSettings, o => Exercise != null);

            // ObservesProperty on Exercise re-evaluates the can-execute predicate when Exercise
            // changes; the BasicCommand instances above get no such notification here.
            ExponentSettingsCommand = new DelegateCommand<WindowAndProjectObject>(ExponentSettings,
                o => Exercise != null).ObservesProperty(() => Exercise);

            GraphOptionsCommand = new BasicCommand(GraphOptions, o => Exercise != null);

            // Settings must exist before the shared exponent handler below can run. The handler
            // reads the Settings property at call time, so it writes into whatever Settings object
            // FromScenario or Clone assigns later.
            Settings = new ConjointScenarioSettings();

            // Subscribe to events
            SystemEvents.Events.GetEvent<LicensingTierChangedEvent>().Subscribe(
                () => {
                    // A new licensing tier can change what is allowed, so the next precheck is
                    // forced without marking the scenario dirty.
                    _needssimulationprecheck = true;
                });
            SystemEvents.Events.GetEvent<DemographicsChangedEvent>().Subscribe( _ => { SegmentationViewModel.UpdateDemographicsSource(); });
            SystemEvents.Events.GetEvent<ConfidenceIntervalChangedEvent>().Subscribe(() => { IsDirty = true; });
            // A shared exponent change is copied into this scenario's settings and marks it dirty,
            // so a re-simulation picks up the new exponent.
            SystemEvents.Events.GetEvent<SharedExponentChangedEvent>().Subscribe(exponent =>
                {
                    Settings.Exponent = exponent;
                    IsDirty = true;
                });
        }

        /// <summary>
        /// Drops the reference to the simulation result when the instance is finalized.
        /// </summary>
        ~ScenarioViewModel()
        {
            // Clear the data
            SimulationResult = null;
        }
        #endregion Constructors / Destructors

        #region Methods

        #region Factory methods

        /// <summary>
        /// Utility method to create a new scenario view model instance.
        /// </summary>
        /// <param name="project">The current active project.</param>
        /// <param name="exercise">The exercise object.</param>
        /// <param name="demographics">The demographics being used for this project.</param>
        /// <param name="permissions">The simulator permissions.</param>
        /// <returns></returns>
        public static ScenarioViewModel CreateNew(IConjointProject project, IConjointExerciseInfo exercise, IDemographicProvider demographics, ISimulatorPermissions permissions)
        {
            // Exercise must not be null: AttributeInfo is read from it just below, and
            // AttributeInfo returns null without an exercise. A new random GUID is assigned as ID;
            // assigning ID does not touch IsDirty.
            ScenarioViewModel vm = new ScenarioViewModel
                                      {
                                          _project = project,
                                          Exercise = exercise,
                                          _demographicProvider = demographics,
                                          _permissionsManager = permissions,
                                          _suppressDirtyEvents = false,

                                          // New scenarios are initialized with new guids for ID, scenario number
                                          // is then determined by the order in the GUI.
                                          ID = Guid.NewGuid().ToString(),
                                      };


            // Template for new grid rows: an unchecked "Selected" flag, an empty internal label
            // and one empty string per attribute label. For example, attributes Brand and Price
            // give keys Selected, LABEL@INTERNAL, Brand and Price.
            BindableDynamicDictionary template = new BindableDynamicDictionary();
            template["Selected"] = false;
            template["LABEL@INTERNAL"] = string.Empty;
            for (int j = 0; j < vm.AttributeInfo.Count; j++)
                {
                template[vm.AttributeInfo[j].Label] = string.Empty;
                }
            vm.Options.ItemTemplate = template;

            ((ObservableCollection<BindableDynamicDictionary>)vm.Options).CollectionChanged += (sender, e) =>
                {
                    vm.IsDirty = true;
                };
            vm.Options.DictionaryValueChanged += (sender, e) =>
                {
                    // This is a reference comparison. Assigning the same object again is ignored,
                    // but a new string instance with equal text still counts as a change.
                    if (!ReferenceEquals(e.OldValue, e.NewValue))
                    {
                        vm.IsDirty = true;
                    }
                };

            // The segmentation view model is created per scenario, and its segment, weighting and
            // dirty events all funnel into this scenario's IsDirty.
            vm.SegmentationViewModel = SegmentationViewModel.Create(exercise, demographics);
            vm.SegmentationViewModel.Events.GetEvent<SegmentsChangedEvent>().Subscribe(() =>
                {
                    vm.IsDirty = true;
                });

            vm.SegmentationViewModel.Events.GetEvent<WeightingVariableChangedEvent>().Subscribe(() =>
                {
                    vm.IsDirty = true;
                });

            vm.SegmentationViewModel.Events.GetEvent<SegmentationDirtyEvent>().Subscribe(() =>
                {
                    vm.IsDirty = true;
                });

            return vm;
        }

        /// <summary>
        /// This method creates a view model from an existing <see cref="IConjointScenario"/>.
        /// </summary>
        /// <param name="scenario">The scenario the view model will be build on. </param>
        /// <param name="project">The current active project.</param>
        /// <param name="exercise">The exercise the project is using.</param>
        /// <param name="demographics">The demographics being for this project.</param>
        /// <param name="dirtychanged">Event that can be attached to if any part of the view model gets changed.</param>
        /// <param name="simulatingchanged">Event that can be attached to for when a simulation starts and stops.</param>
        /// <returns>The view model for an existing <see cref="IConjointScenario"/>.</returns>
        /// <remarks>
        /// Method sets _suppressDirtyEvents to false to initialize IsDirty event.
        /// </remarks>
        public static ScenarioViewModel FromScenario(IConjointScenario scenario, 
                                                     IConjointProject project,
                                                     IConjointExerciseInfo exercise, 
                                                     IDemographicProvider demographics, 
                                                     ISimulatorPermissions permissions,
                                                     EventHandler dirtychanged,
                                                     EventHandler simulatingchanged)
        {
            ScenarioViewModel vm = CreateNew(project, exercise, demographics, permissions);


            // Dirty events are suppressed from here until near the end, so copying the stored data
            // below does not mark the freshly loaded scenario as changed.
            vm._suppressDirtyEvents = true;
            vm.ID = scenario.ID.Copy();
            vm.Label = scenario.Label.Copy();
            vm.IncludeNoneOption = scenario.IncludeNoneOption;
            // Settings is cloned so later edits in the UI do not alter the source scenario's
            // settings object.
            vm.Settings = scenario.Settings.Clone();

            // Create the options
            if (scenario.Options != null)
            {
                // Clears any rows before rebuilding them, one row per stored option.
                vm.Options.Clear();

                foreach (ScenarioOption so in scenario.Options)
                {
                    BindableDynamicDictionary option = new BindableDynamicDictionary();
                    option["LABEL@INTERNAL"] = so.Label;
                    option["Selected"] = false;
                    // Each stored variable is matched to an attribute by position: Variables[k]
                    // goes under the label of AttributeInfo[k]. So Variables must not be longer
                    // than the attribute table.
                    for (int k = 0; k < so.Variables.Length; k++)
                    {
                        string variable = so.Variables[k];
                        string att_label = vm.AttributeInfo[k].Label;
                         option[att_label] = variable;
                    }
                    vm.Options.Add(option);
                }
            }
            ((ObservableCollection<BindableDynamicDictionary>)vm.Options).CollectionChanged += (sender, e) =>
            {
                vm.IsDirty = true;
            };
            vm.Options.DictionaryValueChanged += (sender, e) =>
            {
                if (!ReferenceEquals(e.OldValue, e.NewValue))
                {
                    vm.IsDirty = true;
                }
            };


            // Re-checks stored segment selections by name. For example, {"Region": ["North",
            // "South"]} checks the North and South subcategories under the Region field. Keys or
            // values with no matching name are skipped silently.
            foreach (KeyValuePair<string, string[]> p in vm.Settings.SegmentationVariables)
            {
                foreach (SegmentsViewModel field in vm.SegmentationViewModel.SegmentOptions)
                {
                    if (field.Name == p.Key)
                    {
                        foreach (string s in p.Value)
                        {
                            foreach (SegmentsViewModel s2 in field.SubCategories)
                            {
                                if (s2.Name == s)
                                {
                                    s2.IsChecked = true;
                                }
                            }
                        }
                    }
                }

            }

            // An empty weighting variable checks the first weight option, so WeightOptions must
            // hold at least one entry. Otherwise exactly the options whose name matches are
            // checked and all others are cleared. ToScenario writes "None" when nothing is
            // checked, and since that is not empty it goes through the name-match branch on
            // reload.
            if (String.IsNullOrEmpty(vm.Settings.WeightingVariable))
            {
                vm.SegmentationViewModel.WeightOptions[0].IsChecked = true;
            }
            else
            {
                foreach (var of in vm.SegmentationViewModel.WeightOptions)
                {
                    of.IsChecked = of.Name == vm.Settings.WeightingVariable;
                }
            }
            vm.IsDirty = false;

            // The caller's dirty handler is attached only after the restore steps above, so it
            // hears only later edits.
            vm.IsDirtyChanged += dirtychanged;
            foreach (SegmentsViewModel options in vm.SegmentationViewModel.SegmentOptions)
            {
                if (options.SubCategories != null)
                {
                    foreach (SegmentsViewModel sOptions in options.SubCategories)
                    {
                        // These handlers use |=, so a sub-item becoming clean never clears the
                        // scenario's dirty flag; only a dirty sub-item can set it.
                        sOptions.IsDirtyChanged += (sender, e) =>
                            {
                                vm.IsDirty |= ((SegmentsViewModel)sender).IsDirty; // Check if field IsDirty prior to setting.
                            };
                    }
                }
                options.IsDirtyChanged += (sender, e) =>
                    {
                        vm.IsDirty |=((SegmentsViewModel)sender).IsDirty;
                    };
            }
            foreach (CheckBoxOption options in vm.SegmentationViewModel.WeightOptions)
            {
                options.IsDirtyChanged += (sender, e) =>
                    {
                        vm.IsDirty |= ((CheckBoxOption)sender).IsDirty;
                    };
            }


            // Load the results if they exist
            if (project.ResultsProvider?.DoResultsExist(vm.ID, vm.ID + ".xlsx") ?? false )
            {
                byte[] data = project.ResultsProvider.LoadResults(vm.ID, vm.ID + ".xlsx");

                // Load the XLSX
                using (MemoryStream ms = new MemoryStream(data))
                {
                    // Moves to the start of the stream so Workbook.Load reads the whole buffer.
                    ms.Seek(0, SeekOrigin.Begin);

                    vm.ResultsWorkbook = Workbook.Load(ms);
                }
            }

            // The binary result is loaded separately from the workbook, and HasResults needs both.
            // Graphs are built only when this file exists.
            if (project.ResultsProvider?.DoResultsExist(vm.ID, vm.ID + ".bin") ?? false)
            {
                byte[] data = project.ResultsProvider.LoadResults(vm.ID, vm.ID + ".bin");

                // Load the simulation result
                using (MemoryStream ms = new MemoryStream(data))
                {
                    ms.Seek(0, SeekOrigin.Begin);

                    vm.SimulationResult = SimulationResult.Deserialize(ms);
                }

                // Graphs!!
                vm.GenerateGraphs(scenario, vm.AttributeInfo); // Only display graphs if results exist
            }


            // Dirty tracking is switched back on only after all restore work is done. The
            // simulating handler is attached next, and the precheck runs last against the restored
            // state.
            vm._suppressDirtyEvents = false;

            vm.IsSimulatingChanged += simulatingchanged;
            vm.SimulationPreCheck();
            return vm;
        }

        /// <summary>
        /// Utility method to convert this viewmodel into an IConjointScenario object.
        /// </summary>
        /// <returns>A reference to the SimulatorAPI's IConjointScenario interface.</returns>
        public ConjointScenario ToScenario(IAttributeTable attinfo, bool bForceAtLeastOneProduct = false)
        {

            ConjointScenario scenario = new ConjointScenario()
                                                        {
                                                            ID = ID.Copy(),
                                                            Label = Label.Copy(),
                                                            IncludeNoneOption = IncludeNoneOption,
                                                            Settings = Settings.Clone()
                                                        };

            // The segmentation map is rebuilt from the current checkboxes rather than kept from
            // the cloned settings. A field is written only when at least one of its subcategories
            // is checked, and it lists just the checked names.
            scenario.Settings.SegmentationVariables = new SerializableDictionary<string, string[]>();
            


            foreach (SegmentsViewModel field in SegmentationViewModel.SegmentOptions)
            {
                
                if (field.SubCategories.Any(v => v.IsChecked == true))
                {
                    scenario.Settings.SegmentationVariables.Add(
                        field.Name,
                        field.SubCategories.Where(v => v.IsChecked == true)
                        .Select(v => v.Name).ToArray());
                }
            }
            // SingleOrDefault throws if more than one weight option is checked, so at most one may
            // be selected. If none is checked, "None" is written.
            CheckBoxOption weightVar = SegmentationViewModel.WeightOptions.SingleOrDefault(v => v.IsChecked == true);
            scenario.Settings.WeightingVariable = weightVar == null ? "None" : weightVar.Name;

            scenario.Settings.SegmentationAnalysisMethod = SegmentationViewModel.SegmentAnalysisMethod;
            List<ScenarioOption> options = new List<ScenarioOption>();
            foreach (var row in Options)
            {
                // Empty rows are left out. In each kept row every attribute label is read, and a
                // missing key or null value becomes an empty string, so Variables always has
                // attinfo.Count entries.
                if (!row.IsEmpty())
                {
                    string[] variables = new string[attinfo.Count];
                    for (int j = 0; j < attinfo.Count; j++)
                    {
                        string attlabel = attinfo[j].Label;
                        variables[j] = (string)((row.ContainsKey(attlabel) && row[attlabel] != null) ? row[attlabel] : System.String.Empty);


                    }

                    options.Add(new ScenarioOption()
                    {
                        Label = (string)(row.ContainsKey("LABEL@INTERNAL") && row["LABEL@INTERNAL"] != null ? row["LABEL@INTERNAL"] : ""),
                        Variables = variables
                    });
                }
            }
            // When every row was empty and the caller asks for it, one blank option is added. For
            // example, three attributes give Label "" and Variables ["", "", ""], so the scenario
            // never has zero options.
            if (bForceAtLeastOneProduct)
            {
                if (options.Count == 0)
                {
                    options.Add(new ScenarioOption()
                    {
                        Label = "",
                        Variables = Enumerable.Repeat("", attinfo.Count).ToArray()
                    });
                }
            }
            scenario.Options = options.ToArray();

            return scenario;
        }

        /// <summary>
        /// Creates a duplicate of the ViewModel, except data that is stored between simulations.
        /// </summary>
        /// <returns></returns>
        public ScenarioViewModel Clone()
        {
            // The clone comes from CreateNew, so it gets a new GUID and no results, workbook or
            // graphs. Only the editable definition is copied.
            ScenarioViewModel clone = CreateNew(_project, Exercise, _demographicProvider, _permissionsManager);
            // Assigning Label can set the clone dirty through the Label setter. That is
            // overwritten at the end when the source's IsDirty is copied.
            clone.Label = Label.Copy();
            // Each row is cloned, along with the row template, so edits to the clone's grid do not
            // reach this scenario. Because this replaces the collection CreateNew wired up, the
            // dirty handlers are attached again below.
            clone.Options = new DynamicDictionaryCollection(Options.Select(v => v.Clone() as BindableDynamicDictionary), null)
            {
                ItemTemplate = (Options.ItemTemplate.Clone() as BindableDynamicDictionary)
            };

            ((ObservableCollection<BindableDynamicDictionary>)clone.Options).CollectionChanged += (sender, e) =>
                {
                    clone.IsDirty = true;
                };
            clone.Options.DictionaryValueChanged += (sender, e) =>
                {
                    if (!ReferenceEquals(e.OldValue, e.NewValue))
                    {
                        clone.IsDirty = true;
                    }
                };
            clone.IncludeNoneOption = IncludeNoneOption;
            // Segment and weight options are rebuilt as new objects carrying the same names and
            // check states, then given dirty handlers that feed the clone.
            clone.SegmentationViewModel.SegmentOptions = new ObservableCollection<SegmentsViewModel>( new List<SegmentsViewModel>(
                SegmentationViewModel.SegmentOptions.Select(v => 
                v.Clone())));

            clone.SegmentationViewModel.WeightOptions = new ObservableCollection<CheckBoxOption>(new List<CheckBoxOption>(
                SegmentationViewModel.WeightOptions.Select(v => 
                new CheckBoxOption(v.Name, v.IsChecked, -1, true))));


            foreach (SegmentsViewModel options in clone.SegmentationViewModel.SegmentOptions)
            {
                if (options.SubCategories != null)
                {
                    foreach (SegmentsViewModel sOptions in options.SubCategories)
                    {
                        sOptions.IsDirtyChanged += (sender, e) =>
                        {
                            clone.IsDirty |= ((SegmentsViewModel)sender).IsDirty;
                        };
                    }
                }
                options.IsDirtyChanged += (sender, e) =>
                {
                    clone.IsDirty |= ((SegmentsViewModel)sender).IsDirty;
                };
            }
            foreach (CheckBoxOption options in clone.SegmentationViewModel.WeightOptions)
            {
                options.IsDirtyChanged += (sender, e) =>
                {
                    clone.IsDirty |= ((CheckBoxOption)sender).IsDirty;
                };
            }
            clone.Settings = Settings.Clone();
            // Copied last so the clone's dirty state matches the source, regardless of what the
            // setup steps above set.
            clone.IsDirty = IsDirty;
               
            return clone;
        }
        #endregion Factory methods

        #region IsDirty
        public event EventHandler IsDirtyChanged;
        /// <summary>
        /// Setting IsDirty also sets DirtySinceSimulation to the same value. A true value forces
        /// the next precheck, while false leaves the precheck flag as it was. IsDirtyChanged is
        /// raised on every set, even when the value is unchanged, unless suppressed.
        /// </summary>
        public bool IsDirty
        {
            get { return _isdirty; }
            set
            {
                if (_suppressDirtyEvents) return;

                _isdirty = value;
                DirtySinceSimulation = value; // Used for secondary determination if scenario needs to be re-simulated when restoring a project.
                if (_isdirty)
                {
                    _needssimulationprecheck = true;
                }

                RaisePropertyChanged("IsDirty");

                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Separate from IsDirty so it can record a change since the last simulation even when the
        /// dirty flag is driven in other ways, such as through SetDirty.
        /// </summary>
        public bool DirtySinceSimulation { get; private set; } // Used to determine if scenario needs to be re-sim
        /// <summary>
        /// Sets the dirty flag, the precheck flag and DirtySinceSimulation independently and
        /// ignores _suppressDirtyEvents, then raises the same notifications as the IsDirty setter.
        /// </summary>
        private void SetDirty(bool dirty = true, bool needssimulationprecheck=true, bool dirtysincesimulation = true)
        {
            
            _isdirty = dirty;
            _needssimulationprecheck = needssimulationprecheck;
            DirtySinceSimulation = dirtysincesimulation; // Used for secondary determination if scenario needs to be re-simulated when restoring a project.

            RaisePropertyChanged("IsDirty");

            IsDirtyChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion IsDirty

        #region Properties

        public event EventHandler IsSimulatingChanged;


        public IConjointExerciseInfo Exercise { get; private set; }
        /// <summary>
        /// Null when no exercise is set, so callers that index it need a non-null Exercise.
        /// </summary>
        public IAttributeTable AttributeInfo => Exercise == null ? null : Exercise.AttributeInfo;
        
        internal string ID { get; private set; }

        #endregion Properties

        #endregion Methods

        #region Properties

        #region Label

        string _label = string.Empty;
        public string Label
        {
            get { return _label; }
            set
            {
                // The flag is always true, so any real change of text marks the scenario dirty.
                // Assigning the same text raises nothing.
                bool _valueChanged = true;
                if (_label != value)
                {

                    _label = value;
                    IsDirty |= _valueChanged;
                    RaisePropertyChanged("Label");
                }
            }
        }

        bool _iseditinglabel = false;
        public bool IsEditingLabel
        {
            get
            {
                return _iseditinglabel;
            }
            set
            {
                _iseditinglabel = value;
                RaisePropertyChanged("IsEditingLabel");
            }
        }
        #endregion Label


        #region Options

        /// <summary>
        /// Starts as an empty collection so the grid and the factory code always have a non-null
        /// Options.
        /// </summary>
        DynamicDictionaryCollection _options = new DynamicDictionaryCollection(null);
        public DynamicDictionaryCollection Options
        {
            get
            {
                return _options;
            }
            set
            {
                _options = value;
                RaisePropertyChanged("Options");
            }
        }

        #endregion

        #region Settings)

        public ConjointScenarioSettings Settings { get; set; }
        #endregion

        #region IncludeNone

        /// <summary>
        /// Backing value for including the none option; it defaults to true.
        /// </summary>
        bool _includenone = true;

        #endregion

        #region HasResults

        public bool HasResults
        {
            get
            {
                // Both the deserialized result and the report workbook must be present. A scenario
                // with only one of them shows no results.
                return SimulationResult != null && ResultsWorkbook != null;
            }
        }

        #endregion HasResults

        #region IsSimulating
        bool _issimulating = false;

        public bool IsSimulating
        {
            get { return _issimulating; }
            set
            {
                // A change from true to false sets SimulationJustFinished, which keeps
                // IsSimulatingOrNotClickedYet true after the run ends until something clears it.
                if (_issimulating && !value)
                {
                    SimulationJustFinished = true;
                }
                _issimulating = value;
                RaisePropertyChanged("IsSimulating");
                RaisePropertyChanged("IsSimulatingOrNotClickedYet");
                // IsSimulatingChanged is raised on every assignment, not only when the value
                // changes.
                IsSimulatingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool _simulationjustfinished = false;

        public bool SimulationJustFinished
        {
            get { return _simulationjustfinished; }
            set
            {
                _simulationjustfinished = value;
                RaisePropertyChanged("SimulationJustFinished");
                RaisePropertyChanged("IsSimulatingOrNotClickedYet");
            }
        }

        public bool IsSimulatingOrNotClickedYet
        {
            // True while a run is in progress and also once one has just finished.
            get { return SimulationJustFinished || IsSimulating; }
        }


        #endregion IsSimulating

        private bool _showgraphpanel = true;



        #region Warnings and Errors
        public ObservableCollection<string> ScenarioWarnings { get; private set; }
        public ObservableCollection<string> ScenarioErrors { get; private set; }

        public bool ShowErrorsAndWarnings
        {
            get
            {
                // The error and warning panel is hidden while a simulation runs, and otherwise
                // shown if any error or any warning exists.
                if (IsSimulating) { return false; }

                if (ScenarioErrors!=null && ScenarioErrors.Any())
                {
                    return true;
                }
                if (ScenarioWarnings!=null && ScenarioWarnings.Any())
                {
                    return true;
                }
                return false;
            }
        }


        public string FirstError
        {
            get
            {
                // Errors take priority over warnings. With neither present, the result is an empty
                // string rather than null.
                if (ScenarioErrors != null && ScenarioErrors.Any())
                {
                    return ScenarioErrors.First();
                }
                if (ScenarioWarnings != null && ScenarioWarnings.Any())
                {
                    return ScenarioWarnings.First();
                }
                return string.Empty;
            }
        }
        #endregion Warnings and Errors

        #region HasUIProblem

        private bool _hasuiproblem = false;
        public bool HasUIProblem
        {
            get { return _hasuiproblem; }
            set
            {
                _hasuiproblem = value;
                RaisePropertyChanged("HasUIProblem");
            }
        }
        public IEnumerable<string> SimulationMethods
        {
            // Yields the description text of every SimulationMethod value, in the order the
            // enumeration extension returns them.
            get { return BRASATEC.Extensions.Core.EnumerationExtensions.GetValues<SimulationMethod>().Select(e => e.ToDescription()); }
        }
        #endregion HasUIProblem




        #endregion Properties

    }
}
