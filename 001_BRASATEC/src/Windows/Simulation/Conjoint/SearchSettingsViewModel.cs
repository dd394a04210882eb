/*
 * Edits the search settings of a conjoint scenario in a WPF window. Create copies a
 * SearchEngineSettings object into the string and collection properties the view binds to. The
 * user edits them, and ToModel writes them back into a settings object. Nearly every setter marks
 * the model dirty, and IsDirtyChanged reports each assignment. CanCloseWindowSave validates the
 * text fields, gates the save command and puts the first failure in ErrorText; ToModel converts
 * strings with Convert and so relies on that check having passed. The selected tab is persisted
 * through IPersistUIStateInfo under a key built from breadcrumbs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using BRASATEC.Shared.SpecializedDictionaries;
using System.Globalization;
using System;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// Built only through Create, since the constructor is private. Numeric inputs are kept as
    /// strings so the user can type anything; their validity is checked in CanCloseWindowSave
    /// rather than in the setters.
    /// </summary>
    class SearchSettingsViewModel : ViewModelBase, IPersistUIStateInfo
    {
        #region fields

        /// <summary>
        /// Set once in Create. When true, CanCloseWindowSave refuses every save, and the flag is
        /// passed on to the custom initial population editor.
        /// </summary>
        private bool _isreadonly;
        private IConjointExerciseInfo _exercise;
        private IConjointScenario _scenario;
        /// <summary>
        /// Replaced by Create. It is used to expand scenario options in Create and is passed to the
        /// custom population editor.
        /// </summary>
        private CultureInfo _locale = CultureInfo.InvariantCulture;

        /// <summary>
        /// Fixed by Create from the scenario's settings and never changed here. It decides whether
        /// the Grid single-objective rule and the population-size warning apply; ToModel does not
        /// write it back.
        /// </summary>
        private SearchAlgorithm _algorithm = SearchAlgorithm.Exhaustive;
        /// <summary>
        /// Keeps this text when the reserved market size variable does not parse as a number;
        /// otherwise Create replaces it.
        /// </summary>
        public string VolumeInfo { get; private set; } = "Market Size (total volume) is using a formula which cannot currently be evaluated.  This can be changed in the Revenue &mp; Costs window.";

        private bool _limitresults = true;

        /// <summary>
        /// Create overwrites the default strings in this block, so they only hold during
        /// construction.
        /// </summary>
        private string _numberlimit = "100";
        private string _gridreplications = "10";

        private string _geneticmingenerations = "3";
        private string _geneticmaxgenerations = "100";
        private string _geneticconvgenerations = "3";
        /// <summary>
        /// Percent as shown to the user; the model stores it as a fraction, so "0.5" here becomes
        /// 0.005.
        /// </summary>
        private string _geneticconvimp = "0.5";

        private string _geneticpopulationsize = "300";
        private string _geneticmutationrate = "0.5";
        private string _geneticrandseed = "1";
        private bool _geneticusecustominitialpop;
        /// <summary>
        /// Holds the custom initial population as returned by the custom population editor. It is
        /// passed through unchanged, except that ToModel stores an empty array as null.
        /// </summary>
        private MultiKeyDictionary<int, double>[] _custominitialpopulation;

        private bool _geneticusetargetedpop;

        /// <summary>
        /// Items in these collections call back into this instance to set IsDirty when they are
        /// edited.
        /// </summary>
        private ObservableCollection<ObjectiveItem> _objectives;
        private ObservableCollection<ObjectiveLimitItem> _objectivelimits;
        private ObservableCollection<StaticIncludeItem> _staticincludes;

        /// <summary>
        /// Set to true by nearly every setter. Create clears it as its last step, and
        /// CloseWindowCancel clears it on cancel.
        /// </summary>
        private bool _isdirty;
        private string _errortext = string.Empty;

        #endregion fields

        #region constructors

        /// <summary>
        /// Each command wraps a private handler. Only the save command has a can-execute check, and
        /// that check also fills ErrorText.
        /// </summary>
        private SearchSettingsViewModel()
        {
            this.CustomInitialPopulationCommand = new BasicCommand(this.CustomInitialPopulation);
            this.RestoreDefaultsCommand = new BasicCommand(this.RestoreDefaults);
            this.CloseWindowSaveCommand = new BasicCommand(this.CloseWindowSave, this.CanCloseWindowSave);
            this.CloseWindowCancelCommand = new BasicCommand(this.CloseWindowCancel);
        }

        /// <summary>
        /// Builds the view model from scenario.Settings.SearchSettings. Assigning properties here
        /// fires their change callbacks and marks the model dirty, so the flag is cleared as the
        /// final step; any new property must be set before that reset. Reads exercise.PricingInfo
        /// for the market size text and scenario.Options for the static include list.
        /// </summary>
        public static SearchSettingsViewModel Create(IConjointExerciseInfo exercise, IConjointScenario scenario, CultureInfo locale, bool isreadonly)
        {
            SearchSettingsViewModel vm = new SearchSettingsViewModel()
            {
                _isreadonly = isreadonly,
                _exercise = exercise,
                _scenario = scenario,
                _locale = locale,
                _algorithm = scenario.Settings.SearchSettings.SearchAlgorithm
            };

            SearchEngineSettings settings = scenario.Settings.SearchSettings;

            // All four objectives are always listed in a fixed order, each checked when the saved
            // objective array contains it. Their callbacks mark this instance dirty when a box is
            // toggled.
            ObservableCollection<ObjectiveItem> coll = new ObservableCollection<ObjectiveItem>()
            {
                new ObjectiveItem(delegate() { vm.IsDirty = true; })
                {
                    // Utility is labelled with the simulation method's report title rather than
                    // its description, unlike the other three objectives.
                    Objective = ObjectiveFunction.Utility,
                    Label = scenario.Settings.SimulationMethod.ToReportTitle(true),
                    Checked = settings.Objectives.Contains(ObjectiveFunction.Utility)
                },
                new ObjectiveItem(delegate() { vm.IsDirty = true; })
                {
                    Objective = ObjectiveFunction.Share,
                    Label = ObjectiveFunction.Share.ToDescription(),
                    Checked = settings.Objectives.Contains(ObjectiveFunction.Share)
                },
                new ObjectiveItem(delegate() { vm.IsDirty = true; })
                {
                    Objective = ObjectiveFunction.Profit,
                    Label = ObjectiveFunction.Profit.ToDescription(),
                    Checked = settings.Objectives.Contains(ObjectiveFunction.Profit)
                },
                new ObjectiveItem(delegate() { vm.IsDirty = true; })
                {
                    Objective = ObjectiveFunction.Revenue,
                    Label = ObjectiveFunction.Revenue.ToDescription(),
                    Checked = settings.Objectives.Contains(ObjectiveFunction.Revenue)
                }
            };
            vm.Objectives = coll;

            ObservableCollection<ObjectiveLimitItem> coll2 = new ObservableCollection<ObjectiveLimitItem>();
            // A null ObjectiveLimits array leaves the list empty. Each limit is copied into a new
            // row item, so edits in the list reach the settings only through ToModel.
            if (settings.ObjectiveLimits != null)
            {
                foreach (ObjectiveLimit item in settings.ObjectiveLimits)
                {
                    coll2.Add(new ObjectiveLimitItem()
                    {
                        Objective = item.Objective,
                        PerUnit = item.PerUnit,
                        Minimum = item.Minimum,
                        Maximum = item.Maximum
                    });
                }
            }

            // Adding or removing a limit row marks the model dirty; edits within a row go through
            // the static ChangeAction below instead.
            coll2.CollectionChanged += (sender, e) => { vm.IsDirty = true; };
            // ChangeAction is static and shared by every ObjectiveLimitItem, so any limit edit in
            // any instance runs this handler. Each call to Create replaces the previous handler.
            ObjectiveLimitItem.ChangeAction = delegate () { vm.IsDirty = true; vm.RaisePropertyChanged("ObjectiveLimits"); };
            vm.ObjectiveLimits = coll2;

            // The market size is read as text and parsed with the application culture. For
            // example, "1500" produces "currently set to 1500", while text that does not parse
            // leaves the default message about a formula.
            string var = exercise.PricingInfo.UserDefinedVariables["Reserved_Market_Size"];
            double? dvar = null;
            if (double.TryParse(var, NumberStyles.Number, GlobalApplicationProperties.AppSettings.CurrentCulture, out double tdvar))
            {
                dvar = tdvar;
            }
            if (dvar != null)
            {
                vm.VolumeInfo = $"Market Size (total volume) is currently set to {dvar}.  This can be changed in the Revenue & Costs window.";
            }

            // NumberLimit keeps the stored count as text even when LimitResults is false, so
            // turning the limit back on shows the previous number.
            vm.LimitResults = settings.LimitResults;
            vm.NumberLimit = settings.SetsToReport.ToString();

            // Only options whose values contain no range are offered as static includes, and each
            // starts unchecked and valid.
            ObservableCollection<StaticIncludeItem> coll3 = new ObservableCollection<StaticIncludeItem>();
            foreach (ScenarioOption option in scenario.Options)
            {
                if (!option.ToOptionValues(exercise, locale, false).Any(x => x.IsRange))
                {
                    coll3.Add(new StaticIncludeItem(delegate () { vm.IsDirty = true; })
                    {
                        Label = option.Label,
                        Checked = false,
                        Valid = true
                    });
                }
            }
            // Saved include labels are then matched back. A matching option is checked; a label
            // with no matching option is appended as checked with Valid false, so ToModel keeps
            // writing it until the user unchecks it. Single() expects exactly one option with that
            // label.
            if (settings.IncludedStaticOptions != null)
            {
                foreach (string include in settings.IncludedStaticOptions)
                {
                    if (coll3.Any(x => x.Label == include))
                    {
                        coll3.Where(x => x.Label == include).Single().Checked = true;
                    }
                    else
                    {
                        coll3.Add(new StaticIncludeItem(delegate () { vm.IsDirty = true; })
                        {
                            Label = include,
                            Checked = true,
                            Valid = false
                        });
                    }
                }
            }
            vm.StaticIncludes = coll3;

            vm.GridReplications = settings.GridReplications.ToString();

            vm.GeneticMinGenerations = settings.MinGenerations.ToString();
            vm.GeneticMaxGenerations = settings.MaxGenerations.ToString();
            vm.GeneticConvergenceGenerations = settings.ConvergenceGenerations.ToString();
            // The model keeps a fraction and the view a percent: 0.005 is shown as "0.5", and
            // ToModel divides by 100 again.
            vm.GeneticConvergenceImprovement = (settings.ConvergenceImprovementPercent * 100).ToString();

            vm.GeneticPopulationSize = settings.PopulationSize.ToString();
            vm.GeneticMutationRate = settings.MutationRate.ToString();
            vm.GeneticRandomSeed = settings.RandomSeed.ToString();
            vm.GeneticUseCustomInitialPopulation = settings.UseCustomInitialPopulation;
            // Assigned to the field, not through a property, so it raises no dirty flag; the array
            // reference is the same one held by the settings object.
            vm._custominitialpopulation = settings.CustomInitialPopulation;
            vm.GeneticUseTargetedPopulation = settings.UseTargetedInitialPopulation;

            // Clears the dirty flag raised by the property assignments above, so this must stay
            // the last step.
            vm.IsDirty = false;
            return vm;
        }

        /// <summary>
        /// Writes the edited values into settings. Apart from NumberLimit, each text field is
        /// converted without a check, so a non-numeric value throws from Convert; call this only
        /// after CanCloseWindowSave has returned true.
        /// </summary>
        internal void ToModel(SearchEngineSettings settings)
        {
            // Only checked objectives are written, in the fixed order of the Objectives list.
            settings.Objectives = Objectives.Where(o => o.Checked).Select(o => o.Objective).ToArray();
	        // Limits are rebuilt as new ObjectiveLimit objects in list order, replacing the
	        // previous array; an empty list writes an empty array rather than null.
	        settings.ObjectiveLimits = ObjectiveLimits.Select(o => new ObjectiveLimit()
	                                                               {
		                                                               Objective = o.Objective, 
		                                                               PerUnit = o.PerUnit,
		                                                               Minimum = o.Minimum,
		                                                               Maximum = o.Maximum
	                                                               }).ToArray();
            settings.LimitResults = this.LimitResults;
            // A blank or non-integer limit leaves the previous SetsToReport in place instead of
            // throwing.
            if (!string.IsNullOrWhiteSpace(this.NumberLimit) && this.NumberLimit.IsInteger())
            {
                settings.SetsToReport = Convert.ToInt32(this.NumberLimit);
            }
            // Unchecked includes are dropped, including invalid labels the user unticked; checked
            // invalid labels are written back.
            settings.IncludedStaticOptions = this.StaticIncludes.Where(x => x.Checked).Select(x => x.Label).ToArray();

            settings.GridReplications = Convert.ToInt32(this.GridReplications);
            settings.MinGenerations = Convert.ToInt32(this.GeneticMinGenerations);
            settings.MaxGenerations = Convert.ToInt32(this.GeneticMaxGenerations);
            settings.ConvergenceGenerations = Convert.ToInt32(this.GeneticConvergenceGenerations);
            // For example, "0.5" becomes 0.005.
            settings.ConvergenceImprovementPercent = Convert.ToDouble(this.GeneticConvergenceImprovement) / 100.0;

            settings.PopulationSize = Convert.ToInt32(this.GeneticPopulationSize);
            settings.MutationRate = Convert.ToDouble(this.GeneticMutationRate);
            settings.RandomSeed = Convert.ToInt32(this.GeneticRandomSeed);
            settings.UseCustomInitialPopulation = this.GeneticUseCustomInitialPopulation;
            // An empty custom population is stored as null, so the model is not given a
            // zero-length array here.
            if (this._custominitialpopulation != null && this._custominitialpopulation.Any())
            {
                settings.CustomInitialPopulation = this._custominitialpopulation;
            }
            else
            {
                settings.CustomInitialPopulation = null;
            }
            settings.UseTargetedInitialPopulation = this.GeneticUseTargetedPopulation;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Restored and saved through IPersistUIStateInfo under the key built from breadcrumbs.
        /// </summary>
        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// Replacing the whole collection raises change notification but does not mark the model
        /// dirty; changes to items reach IsDirty through their own callbacks.
        /// </summary>
        public ObservableCollection<ObjectiveItem> Objectives
        {
            get { return this._objectives; }
            set
            {
                if (value != this._objectives)
                {
                    this._objectives = value;
                    this.RaisePropertyChanged("Objectives");
                }
            }
        }
        /// <summary>
        /// Builds a new sequence on each read with the descriptions of all four objectives in a
        /// fixed order. Utility here uses its description, not the report title used in Objectives.
        /// </summary>
        public IEnumerable<string> ObjectiveLabels
        {
            get { return new ObjectiveFunction[] { ObjectiveFunction.Utility, ObjectiveFunction.Share, ObjectiveFunction.Profit, ObjectiveFunction.Revenue }.Select(o => o.ToDescription()); }
        }

        /// <summary>
        /// Unlike Objectives, assigning a new collection marks the model dirty; Create clears that
        /// flag afterwards.
        /// </summary>
        public ObservableCollection<ObjectiveLimitItem> ObjectiveLimits
        {
            get { return this._objectivelimits; }
            set
            {
                if (value != this._objectivelimits)
                {
                    this._objectivelimits= value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("ObjectiveLimits");
                }
            }
        }

        public bool LimitResults
        {
            get { return this._limitresults; }
            set
            {
                if (value != this._limitresults)
                {
                    this._limitresults = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("LimitResults");
                }
            }
        }

        /// <summary>
        /// Changing the count also re-evaluates the population-size warning, which depends on this
        /// value.
        /// </summary>
        public string NumberLimit
        {
            get { return this._numberlimit; }
            set
            {
                if (value != this._numberlimit)
                {
                    this._numberlimit = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("NumberLimit");
                    this.RaisePropertyChanged("ShowNumberLimitGreaterThanPopulationWarning");
                }
            }
        }

        /// <summary>
        /// True only for the Genetic algorithm when both texts are integers and the result count
        /// exceeds the population. For example, a limit of "500" with a population of "300" shows
        /// the warning, while "abc" or an equal value does not. It is recomputed on each read and
        /// notified from the NumberLimit and GeneticPopulationSize setters.
        /// </summary>
        public bool ShowNumberLimitGreaterThanPopulationWarning
        {
            get
            {
                return this._algorithm == SearchAlgorithm.Genetic && this.NumberLimit.IsInteger() && this.GeneticPopulationSize.IsInteger() && Convert.ToInt32(this.NumberLimit) > Convert.ToInt32(this.GeneticPopulationSize);
            }
        }

        /// <summary>
        /// Like Objectives, replacing the collection does not mark the model dirty.
        /// </summary>
        public ObservableCollection<StaticIncludeItem> StaticIncludes
        {
            get { return this._staticincludes; }
            set
            {
                if (value != this._staticincludes)
                {
                    this._staticincludes = value;
                    this.RaisePropertyChanged("StaticIncludes");
                }
            }
        }

        /// <summary>
        /// Stored as text and validated to the range 1 to 1000000 in CanCloseWindowSave.
        /// </summary>
        public string GridReplications
        {
            get { return this._gridreplications; }
            set
            {
                if (value != this._gridreplications)
                {
                    this._gridreplications = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("GridReplications");
                }
            }
        }

        public string GeneticMinGenerations
        {
            get { return this._geneticmingenerations; }
            set
            {
                if (value != this._geneticmingenerations)
                {
                    this._geneticmingenerations = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("GeneticMinGenerations");
                }
            }
        }

        public string GeneticMaxGenerations
        {
            get { return this._geneticmaxgenerations; }
            set
            {
                if (value != this._geneticmaxgenerations)
                {
                    this._geneticmaxgenerations = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("GeneticMaxGenerations");
                }
            }
        }

        public string GeneticConvergenceGenerations
        {
            get { return this._geneticconvgenerations; }
            set
            {
                if (value != this._geneticconvgenerations)
                {
                    this._geneticconvgenerations = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("GeneticConvergenceGenerations");
                }
            }
        }

        /// <summary>
        /// A percent in the range 0 to 100, checked in CanCloseWindowSave; ToModel divides it by
        /// 100.
        /// </summary>
        public string GeneticConvergenceImprovement
        {
            get { return this._geneticconvimp; }
            set
            {
                if (value != this._geneticconvimp)
                {
                    this._geneticconvimp = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("GeneticConvergenceImprovement");
                }
            }
        }

        /// <summary>
        /// Also notifies the warning property, since the warning compares this value with
        /// NumberLimit. Validated to the range 25 to 1000.
        /// </summary>
        public string GeneticPopulationSize
        {
            get { return this._geneticpopulationsize; }
            set
            {
                if (value != this._geneticpopulationsize)
                {
                    this._geneticpopulationsize = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("GeneticPopulationSize");
                    this.RaisePropertyChanged("ShowNumberLimitGreaterThanPopulationWarning");
                }
            }
        }

        /// <summary>
        /// Validated as a number from 0 to 1 inclusive.
        /// </summary>
        public string GeneticMutationRate
        {
            get { return this._geneticmutationrate; }
            set
            {
                if (value != this._geneticmutationrate)
                {
                    this._geneticmutationrate = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("GeneticMutationRate");
                }
            }
        }

        /// <summary>
        /// Validated as an integer from 0 to 10000.
        /// </summary>
        public string GeneticRandomSeed
        {
            get { return this._geneticrandseed; }
            set
            {
                if (value != this._geneticrandseed)
                {
                    this._geneticrandseed = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("GeneticRandomSeed");
                }
            }
        }

        /// <summary>
        /// Holds only the flag. The population itself is edited through
        /// CustomInitialPopulationCommand, and ToModel writes it even when this flag is false.
        /// </summary>
        public bool GeneticUseCustomInitialPopulation
        {
            get { return this._geneticusecustominitialpop; }
            set
            {
                if (value != this._geneticusecustominitialpop)
                {
                    this._geneticusecustominitialpop = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("GeneticUseCustomInitialPopulation");
                }
            }
        }

        /// <summary>
        /// RestoreDefaults sets this to true.
        /// </summary>
        public bool GeneticUseTargetedPopulation
        {
            get { return this._geneticusetargetedpop; }
            set
            {
                if (value != this._geneticusetargetedpop)
                {
                    this._geneticusetargetedpop = value;
                    this.IsDirty = true;
                    this.RaisePropertyChanged("GeneticUseTargetedPopulation");
                }
            }
        }

        #endregion public properties

        #region commands

        public BasicCommand CustomInitialPopulationCommand { get; private set; }
        /// <summary>
        /// Opens the custom initial population editor through WindowViewLoadService, with the
        /// window passed as parameter. Once ShowWindow returns, it copies the editor's result back
        /// only if the editor reports changes. A parameter that is not a Window throws
        /// InvalidCastException, which, like any error from the editor, is shown in a message box
        /// instead of propagating.
        /// </summary>
        private void CustomInitialPopulation(object parameter)
        {
            UIServices.SetBusyState();

            try
            {
                CustomInitialPopulationViewModel vm = CustomInitialPopulationViewModel.Create(this._exercise, this._scenario, this._custominitialpopulation, this._locale, this._isreadonly);
                WindowViewLoadService.ShowWindow(vm, true, (System.Windows.Window)parameter);
                // If the editor is unchanged, the stored population and the dirty flag stay as
                // they were; otherwise the model is marked dirty.
                if (vm.IsDirty)
                {
                    this._custominitialpopulation = vm.ToModel();
                    this.IsDirty |= vm.IsDirty;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        public BasicCommand RestoreDefaultsCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation, then resets only the genetic settings. Grid replications, the
        /// result limit, objectives, limits, includes and the custom-population flag are left as
        /// they are. Answering No returns without changes.
        /// </summary>
        private void RestoreDefaults(object parameter)
        {
            try
            {
                if (System.Windows.MessageBox.Show("This will restore the default genetic settings.  Do you want to continue?", "Restore Defaults", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }

                // Each assignment goes through its setter, so only values that differ from the
                // current text raise change notifications and mark the model dirty.
                this.GeneticMinGenerations = 5.ToString();
                this.GeneticMaxGenerations = 100.ToString();
                this.GeneticConvergenceGenerations = 5.ToString();
                this.GeneticConvergenceImprovement = 0.5.ToString();

                this.GeneticPopulationSize = 300.ToString();
                this.GeneticMutationRate = 0.5.ToString();
                this.GeneticRandomSeed = 1.ToString();
                this.GeneticUseTargetedPopulation = true;

                // Set explicitly because the setters above leave the flag untouched when every
                // value already equals its default.
                this.IsDirty = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Written only by CanCloseWindowSave: it holds the message for the first failed check, or
        /// is empty when all checks pass.
        /// </summary>
        public string ErrorText
        {
            get { return this._errortext; }
            private set
            {
                this._errortext = value;
                this.RaisePropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Raised on every assignment of IsDirty, even when the value does not change.
        /// </summary>
        public event System.EventHandler IsDirtyChanged;
        /// <summary>
        /// The setter notifies unconditionally, so each IsDirty = true call from a setter raises
        /// both PropertyChanged and IsDirtyChanged.
        /// </summary>
        public bool IsDirty
        {
            get { return _isdirty; }
            private set
            {
                this._isdirty = value;
                this.RaisePropertyChanged("IsDirty");
                IsDirtyChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public BasicCommand CloseWindowSaveCommand { get; private set; }
        /// <summary>
        /// Only closes the window passed as parameter. It does not call ToModel, and it leaves
        /// IsDirty set, so the flag still reports the edits after the window closes. A null or
        /// non-Window parameter does nothing beyond setting the busy state.
        /// </summary>
        private void CloseWindowSave(object parameter)
        {
            UIServices.SetBusyState();
            System.Windows.Window mw = parameter as System.Windows.Window;
            if (mw != null)
            {
                mw.Close();
            }
        }
        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, putting its message in
        /// ErrorText, so ErrorText changes as a side effect of each evaluation. Returns true only
        /// when every check passes.
        /// </summary>
        private bool CanCloseWindowSave(object parameter)
        {
            if (this._isreadonly)
            {
                this.ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }

            // At least one objective is required, and the Grid algorithm accepts only one; other
            // algorithms accept several.
            int ct = this.Objectives.Count(o => o.Checked);
            if (ct == 0)
            {
                this.ErrorText = "At least one objective must be selected.";
                return false;
            }
            else if (ct > 1 && this._algorithm == SearchAlgorithm.Grid)
            {
                this.ErrorText = "The Grid algorithm can only optimize using a single objective.";
                return false;
            }

            if (this.ObjectiveLimits.Any(x => x.Objective == ObjectiveFunction.Utility && x.PerUnit))
            {
                this.ErrorText = "Objective limits on Share cannot be per-unit.";
                return false;
            }
            // Limits are grouped by objective, and a group is rejected when it has more than one
            // limit and all of them share the same PerUnit value. For example, two Profit limits,
            // one per-unit and one total, pass, while two total Profit limits fail.
            foreach (IGrouping<ObjectiveFunction, ObjectiveLimitItem> group in this.ObjectiveLimits.GroupBy(x => x.Objective))
            {
                if (group.Count() > 1 && group.Select(x => x.PerUnit).Distinct().Count() == 1)
                {
                    this.ErrorText = "Multiple objective limits on the same objective and per-unit type are not allowed.";
                    return false;
                }
            }

            // The result count is checked only when limiting is on, matching ToModel, which skips
            // a non-integer count.
            if (this.LimitResults)
            {
                if (string.IsNullOrWhiteSpace(this.NumberLimit) || !this.NumberLimit.IsInteger())
                {
                    this.ErrorText = "'Limit the number of results to the top N' must be an integer.";
                    return false;
                }
            }

            // Each numeric field is checked twice, first the text format and then the converted
            // range, with the same message for both failures.
            if (string.IsNullOrWhiteSpace(this.GridReplications) || !this.GridReplications.IsIntegerGreaterThanZero())
            {
                this.ErrorText = "The number of replications to use in the Grid algorithm must be an integer between 1 and 1000000.";
                return false;
            }
            else
            {
                int t = Convert.ToInt32(this.GridReplications);
                if (t < 1 || t > 1000000)
                {
                    this.ErrorText = "The number of replications to use in the Grid algorithm must be an integer between 1 and 1000000.";
                    return false;
                }
            }

            // A minimum of zero generations is allowed, unlike the maximum and convergence counts,
            // which start at 1.
            if (string.IsNullOrWhiteSpace(this.GeneticMinGenerations) || !this.GeneticMinGenerations.IsInteger())
            {
                this.ErrorText = "The minimum number of generations to use in the Genetic algorithm must be an integer between 0 and 1000000.";
                return false;
            }
            else
            {
                int t = Convert.ToInt32(this.GeneticMinGenerations);
                if (t < 0 || t > 1000000)
                {
                    this.ErrorText = "The minimum number of generations to use in the Genetic algorithm must be an integer between 0 and 1000000.";
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(this.GeneticMaxGenerations) || !this.GeneticMaxGenerations.IsIntegerGreaterThanZero())
            {
                this.ErrorText = "The maximum number of generations to use in the Genetic algorithm must be an integer between 1 and 1000000.";
                return false;
            }
            else
            {
                int t = Convert.ToInt32(this.GeneticMaxGenerations);
                if (t < 1 || t > 1000000)
                {
                    this.ErrorText = "The maximum number of generations to use in the Genetic algorithm must be an integer between 1 and 1000000.";
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(this.GeneticConvergenceGenerations) || !this.GeneticConvergenceGenerations.IsIntegerGreaterThanZero())
            {
                this.ErrorText = "The number of generations to stop after if no improvement in the Genetic algorithm must be an integer between 1 and 1000000.";
                return false;
            }
            else
            {
                int t = Convert.ToInt32(this.GeneticConvergenceGenerations);
                if (t < 1 || t > 1000000)
                {
                    this.ErrorText = "The number of generations to stop after if no improvement in the Genetic algorithm must be an integer between 1 and 1000000.";
                    return false;
                }
            }

            // Decimal fields are checked with the application culture through IsNumber; the range
            // check then accepts 0 and 100 inclusive.
            if (string.IsNullOrWhiteSpace(this.GeneticConvergenceImprovement) || !this.GeneticConvergenceImprovement.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture, false))
            {
                this.ErrorText = "The convergence improvement percentage in the Genetic algorithm must be an number between 0 and 100.";
                return false;
            }
            else
            {
                double d = Convert.ToDouble(this.GeneticConvergenceImprovement);
                if (d < 0.0 || d > 100.0)
                {
                    this.ErrorText = "The convergence improvement percentage in the Genetic algorithm must be an number between 0 and 100.";
                    return false;
                }
            }

            // Population size has its own bounds of 25 to 1000.
            if (string.IsNullOrWhiteSpace(this.GeneticPopulationSize) || !this.GeneticPopulationSize.IsIntegerGreaterThanZero())
            {
                this.ErrorText = "The population size to use in the Genetic algorithm must be an integer between 25 and 1000.";
                return false;
            }
            else
            {
                int t = Convert.ToInt32(this.GeneticPopulationSize);
                if (t < 25 || t > 1000)
                {
                    this.ErrorText = "The population size to use in the Genetic algorithm must be an integer between 25 and 1000.";
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(this.GeneticMutationRate) || !this.GeneticMutationRate.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture, false))
            {
                this.ErrorText = "The mutation rate in the Genetic algorithm must be an number between 0 and 1.";
                return false;
            }
            else
            {
                double d = Convert.ToDouble(this.GeneticMutationRate);
                if (d < 0.0 || d > 1.0)
                {
                    this.ErrorText = "The mutation rate in the Genetic algorithm must be an number between 0 and 1.";
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(this.GeneticRandomSeed) || !this.GeneticRandomSeed.IsInteger())
            {
                this.ErrorText = "The random seed to use in the Genetic algorithm must be an integer between 0 and 10000.";
                return false;
            }
            else
            {
                int t = Convert.ToInt32(this.GeneticRandomSeed);
                if (t < 0 || t > 10000)
                {
                    this.ErrorText = "The random seed to use in the Genetic algorithm must be an integer between 0 and 10000.";
                    return false;
                }
            }

            // Reaching this point clears any earlier message.
            this.ErrorText = string.Empty;
            return true;
        }

        public BasicCommand CloseWindowCancelCommand { get; private set; }
        /// <summary>
        /// Clears the dirty flag before closing, so IsDirty reads false after a cancel, then closes
        /// the passed window if it is one. The edits stay in this instance; only the flag is reset.
        /// </summary>
        private void CloseWindowCancel(object parameter)
        {
            this.IsDirty = false;
            System.Windows.Window mw = parameter as System.Windows.Window;
            if (mw != null)
            {
                mw.Close();
            }
        }

        #endregion commands

        #region classes

        /// <summary>
        /// One checkbox row per objective. The callback runs only when Checked actually changes, so
        /// reassigning the same value is silent.
        /// </summary>
        public class ObjectiveItem
        {
            /// <summary>
            /// Supplied by the owner. If it is null, toggling is not reported.
            /// </summary>
            private readonly Action _checkaction;

            public ObjectiveFunction Objective { get; set; }
            public string Label { get; set; }
            private bool _ischecked;
            public bool Checked
            {
                get { return this._ischecked; }
                set
                {
                    if (value != this._ischecked)
                    {
                        this._ischecked = value;
                        this._checkaction?.Invoke();
                    }
                }
            }

            public ObjectiveItem(Action action)
            {
                this._checkaction = action;
            }
        }

        /// <summary>
        /// One editable limit row. It raises its own property notifications for the view and
        /// reports every edit through the static ChangeAction.
        /// </summary>
        public class ObjectiveLimitItem : ViewModelBase
        {
            private ObjectiveFunction _objective = ObjectiveFunction.Utility;
            private bool _isperunit;
            private string _minimum;
            private string _maximum;


            /// <summary>
            /// Switching to Utility first clears PerUnit, which itself notifies and calls
            /// ChangeAction, so one change can call ChangeAction twice.
            /// </summary>
            public ObjectiveFunction Objective
            {
                get { return this._objective; }
                set
                {
                    if (value != this._objective)
                    {
                        this._objective = value;
                        if (this._objective == ObjectiveFunction.Utility && this.PerUnit)
                        {
                            this.PerUnit = false;
                        }
                        this.RaisePropertyChanged("Objective");
                        ChangeAction?.Invoke();
                    }
                }
            }

            /// <summary>
            /// While the objective is Utility, the setter forces false and notifies on every
            /// assignment, even when nothing changed; for other objectives it notifies only on a
            /// real change.
            /// </summary>
            public bool PerUnit
            {
                get { return this._isperunit; }
                set
                {
                    // utility/share can't be per-unit
                    if (this.Objective == ObjectiveFunction.Utility)
                    {
                        this._isperunit = false;
                        this.RaisePropertyChanged("PerUnit");
                        ChangeAction?.Invoke();
                        return;
                    }

                    if (value != this._isperunit)
                    {
                        this._isperunit = value;
                        this.RaisePropertyChanged("PerUnit");
                        ChangeAction?.Invoke();
                    }
                }
            }

            /// <summary>
            /// Kept as text and copied into ObjectiveLimit by ToModel without parsing.
            /// </summary>
            public string Minimum
            {
                get { return this._minimum; }
                set
                {
                    if (value != this._minimum)
                    {
                        this._minimum = value;
                        this.RaisePropertyChanged("Minimum");
                        ChangeAction?.Invoke();
                    }
                }
            }

            public string Maximum
            {
                get { return this._maximum; }
                set
                {
                    if (value != this._maximum)
                    {
                        this._maximum = value;
                        this.RaisePropertyChanged("Maximum");
                        ChangeAction?.Invoke();
                    }
                }
            }

            /// <summary>
            /// May be null, in which case edits only raise PropertyChanged.
            /// </summary>
            public static Action ChangeAction { get; set; }
        }

        /// <summary>
        /// One row per static include candidate; Valid is false for saved labels that no current
        /// option matches.
        /// </summary>
        public class StaticIncludeItem
        {
            private readonly Action _checkaction;

            public string Label { get; set; }

            private bool _ischecked;
            public bool Checked
            {
                get { return this._ischecked; }
                set
                {
                    // Unlike ObjectiveItem, the callback runs on every assignment, even when the
                    // value is unchanged, so setting Checked in an initializer marks the owner
                    // dirty.
                    this._ischecked = value;
                    this._checkaction?.Invoke();
                }
            }

            public bool Valid { get; set; }

            public StaticIncludeItem(Action action)
            {
                this._checkaction = action;
            }
        }

        #endregion classes

        #region interface member implementations

        /// <summary>
        /// Restores the selected tab from the key built from breadcrumbs. With null or empty
        /// breadcrumbs, or no stored entry, the index stays as it is. For example, breadcrumbs
        /// "Main" and "Conjoint" read "Main.Conjoint.SearchSettingsViewModel.SelectedTabIndex". A
        /// stored value that is not an integer throws from Convert.
        /// </summary>
        void IPersistUIStateInfo.LoadStateInfo(System.Collections.Generic.IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                string key = string.Join(".", breadcrumbs) + ".SearchSettingsViewModel";

                if (stateinfostore.ContainsKey(key + ".SelectedTabIndex"))
                {
                    this.SelectedTabIndex = Convert.ToInt32(stateinfostore[key + ".SelectedTabIndex"]);
                }
            }
        }

        /// <summary>
        /// Writes the tab index under the same key that LoadStateInfo reads, overwriting any
        /// earlier value; nothing is written when there are no breadcrumbs.
        /// </summary>
        void IPersistUIStateInfo.SaveStateInfo(System.Collections.Generic.IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                string key = string.Join(".", breadcrumbs) + ".SearchSettingsViewModel";

                stateinfostore[key + ".SelectedTabIndex"] = this.SelectedTabIndex.ToString();
            }
        }

        #endregion interface member implementations
    }
}
