/*
 * Edits a scenario's search engine settings in a WPF dialog. Create copies SearchEngineSettings
 * into bindable text and checkbox state, the user edits that state, and ToModel writes the edited
 * values back into a settings object. Numeric inputs are held as strings so any text can be typed.
 * CanCloseWindowSave parses and range-checks them, puts the first problem found in ErrorText, and
 * gates the save command. Every edit sets IsDirty, including edits in the nested item classes
 * through their callbacks, and each change to IsDirty makes the save command re-run that
 * validation. ToModel relies on that validation having passed, since it converts the strings
 * without checking them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using BRASATEC;
using BRASATEC.Analysis.Simulation;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  /// <summary>
  /// Implements IPersistUIStateInfo so the selected tab survives between openings of the dialog;
  /// SelectedTabIndex is the only value persisted.
  /// </summary>
  internal class SearchSettingsViewModel : BindableBase, IPersistUIStateInfo
  {
    /// <summary>
    /// Set once in Create. When true, the save command can never execute, and the flag is also
    /// passed on to the custom initial population dialog.
    /// </summary>
    private bool _isreadonly;
    private IConjointExerciseInfo _exercise;
    private IConjointScenario _scenario;
    /// <summary>
    /// Starts as the population stored in the scenario settings and is replaced by the result of
    /// the custom population dialog. ToModel stores it only if it has at least one entry and
    /// otherwise writes null.
    /// </summary>
    private MultikeyDictionary<int, double>[] _custominitialpopulation;
    private CultureInfo _locale = CultureInfo.InvariantCulture;

    private ObservableCollection<ObjectiveItem> _objectives;
    private ObservableCollection<ObjectiveLimitItem> _objectivelimits;

    public string VolumeInfo { get; private set; } = "Market Size (total volume) is using a formula which cannot currently be evaluated.  This can be changed in the Revenue &mp; Costs window.";
    private bool _limitresults = true;
    /// <summary>
    /// These field defaults only apply until Create overwrites them from the scenario's settings.
    /// </summary>
    private string _numberlimit = "100";
    /// <summary>
    /// Taken from the scenario in Create and never changed here. It decides whether the Grid
    /// single-objective rule and the population-size warning apply.
    /// </summary>
    private SearchAlgorithm _algorithm = SearchAlgorithm.Exhaustive;

    private ObservableCollection<StaticIncludeItem> _staticincludes;

    /// <summary>
    /// Numeric settings are kept as the raw text of their input boxes; CanCloseWindowSave validates
    /// that text and ToModel converts it.
    /// </summary>
    private string _gridreplications = SearchLimits.GridReplications_Default.ToString();

    private string _geneticmingenerations = 3.ToString();
    private string _geneticmaxgenerations = SearchLimits.GeneticMaxGenerations_Default.ToString();
    private string _geneticconvgenerations = 3.ToString();
    private string _geneticconvimp = "0.5";
    private string _geneticpopulationsize = SearchLimits.GeneticPopulationSize_Default.ToString();
    private string _geneticmutationrate = "0.5";
    private string _geneticrandseed = SearchLimits.GeneticRandomSeed_Default.ToString();
    private bool _geneticusecustominitialpop;
    private bool _geneticusetargetedpop;

    /// <summary>
    /// Private so that instances only come from Create, which fills the state after the commands
    /// exist.
    /// </summary>
    private SearchSettingsViewModel()
    {
      // Commands take the dialog's Window as their parameter so they can close it or use it as the
      // owner of a child dialog.
      CustomInitialPopulationCommand = new DelegateCommand<Window>(CustomInitialPopulation);

      RestoreDefaultsCommand = new DelegateCommand(RestoreDefaults);

      CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave);
      CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
      // Makes the save command re-query CanCloseWindowSave, and so refresh ErrorText, every time
      // IsDirty raises a change, which every edit path does.
      CloseWindowSaveCommand.ObservesProperty(() => IsDirty);


    }

    /// <summary>
    /// Builds a view model from the scenario's current search settings. Item callbacks and property
    /// setters mark the model dirty while it is being filled, so IsDirty is cleared as the last
    /// step. Any further filling must come before that reset.
    /// </summary>
    public static SearchSettingsViewModel Create(IConjointExerciseInfo exercise, IConjointScenario scenario, CultureInfo locale, bool isreadonly)
    {
      SearchSettingsViewModel vm = new SearchSettingsViewModel()
      {
        _isreadonly = isreadonly,
        _exercise = exercise,
        _scenario = scenario,
        _locale = locale,
        _algorithm = scenario.Settings.SearchSettings.SearchAlgorithm,
      };

      SearchEngineSettings mymodelsettings = scenario.Settings.SearchSettings;

      // Share is labelled with the scenario's simulation method report title, and the other three
      // with their enum descriptions. Setting Checked to true in an initializer fires the dirty
      // callback; the reset at the end of Create undoes it.
      var objectivelist = new ObservableCollection<ObjectiveItem>
      {
        new ObjectiveItem(() => vm.IsDirty = true) {
          Objective = ObjectiveFunction.Share,
          Label = scenario.Settings.SimulationMethod.ToReportTitle(true),
          Checked = mymodelsettings.Objectives.Contains(ObjectiveFunction.Share)
        },
        new ObjectiveItem(() => vm.IsDirty = true) {
          Objective = ObjectiveFunction.Revenue,
          Label = ObjectiveFunction.Revenue.ToDescription(),
          Checked = mymodelsettings.Objectives.Contains(ObjectiveFunction.Revenue)
        },
        new ObjectiveItem(() => vm.IsDirty = true) {
          Objective = ObjectiveFunction.Profit,
          Label = ObjectiveFunction.Profit.ToDescription(),
          Checked = mymodelsettings.Objectives.Contains(ObjectiveFunction.Profit)
        },
        new ObjectiveItem(() => vm.IsDirty = true) {
          Objective = ObjectiveFunction.Cost,
          Label = ObjectiveFunction.Cost.ToDescription(),
          Checked = mymodelsettings.Objectives.Contains(ObjectiveFunction.Cost)
        }
      };
      vm.Objectives = objectivelist;

      var objectivelimitlist = new ObservableCollection<ObjectiveLimitItem>();
      // A null limit list yields an empty collection. Each limit is copied into an editable item,
      // so edits do not touch the settings until ToModel.
      if (mymodelsettings.ObjectiveLimits != null)
      {
        foreach (SearchEngineSettings.ObjectiveLimit ol in mymodelsettings.ObjectiveLimits)
        {
          objectivelimitlist.Add(new ObjectiveLimitItem() { Objective = ol.Objective, PerUnit = ol.PerUnit, Minimum = ol.Minimum, Maximum = ol.Maximum });
        }
      }

      // Adding or removing rows marks the model dirty; edits inside a row go through ChangeAction
      // below instead.
      objectivelimitlist.CollectionChanged += (sender, e) => vm.IsDirty = true;
      // ChangeAction is static, so it is shared by every ObjectiveLimitItem in the process; each
      // call to Create replaces the handler rather than adding another one.
      ObjectiveLimitItem.ChangeAction = () => 
      {
        vm.IsDirty = true;
        // Raising ObjectiveLimits lets bindings re-read the rows after a field inside one changes,
        // and setting IsDirty makes the save command re-validate them.
        vm.RaisePropertyChanged("ObjectiveLimits");
      };

      vm.ObjectiveLimits = objectivelimitlist;

      // The market size is stored as text. It is parsed with the application's culture, and
      // NumberStyles.Number allows group separators, so "1,000" under an English culture gives
      // 1000. If parsing fails, the default VolumeInfo text stays.
      var volumestr = exercise.PricingInfo.UserDefinedVariables["Reserved_Market_Size"];
      double? mktsize = null;
      double tmp;
      if (double.TryParse(volumestr, NumberStyles.Number, GlobalApplicationProperties.AppSettings.CurrentCulture, out tmp))
      {
        mktsize = tmp;
      }

      if (mktsize != null)
      {
        vm.VolumeInfo = string.Format("Market Size (total volume) is currently set to {0}.  This can be changed in the Revenue & Costs window.", mktsize);
      }

      vm.LimitResults = mymodelsettings.LimitResults;
      // SetsToReport is shown as text; going through the NumberLimit setter also raises the
      // population warning.
      vm.NumberLimit = mymodelsettings.SetsToReport.ToString();

      var includelist = new ObservableCollection<StaticIncludeItem>();

      // Only options none of whose values is a range are offered as static includes, and each one
      // starts unchecked and marked valid.
      foreach (ScenarioOption opt in scenario.Options)
      {
        // option values that the user has set as *not* ranges
        if (opt.ToOptionValues(exercise, locale, false).Any(x => x.IsRange)) continue;

        includelist.Add(new StaticIncludeItem(() => vm.IsDirty = true) { Label = opt.Label, Checked = false, Valid = true });
      }

      // Items that are set as included that don't show up in the list of "doesn't have ranges... they have to be checked...
      if (mymodelsettings.IncludedStaticOptions != null)
      {
        // A saved include that matches an offered option checks it. A saved include with no match,
        // because its option now has a range or is absent from the scenario, is added checked with
        // Valid false; it stays visible and, unless unchecked, is saved again by ToModel.
        foreach (var include in mymodelsettings.IncludedStaticOptions)
        {
          if (includelist.Any(x => x.Label == include))
          {
            // Single throws if two offered options share this label, so option labels are expected
            // to be unique.
            includelist.Where(x => x.Label == include).Single().Checked = true;
          }
          else
          {
            includelist.Add(new StaticIncludeItem(() => vm.IsDirty = true) { Label = include, Checked = true, Valid = false });
          }
        }
      }

      vm.StaticIncludes = includelist;

      vm.GridReplications = mymodelsettings.GridReplications.ToString();

      vm.GeneticMinGenerations = mymodelsettings.MinGenerations.ToString();
      vm.GeneticMaxGenerations = mymodelsettings.MaxGenerations.ToString();
      vm.GeneticConvergenceGenerations = mymodelsettings.ConvergenceGenerations.ToString();
      // The stored value is a fraction and the dialog shows a percentage, so 0.005 displays as
      // 0.5; ToModel divides by 100 again.
      vm.GeneticConvergenceImprovement = (mymodelsettings.ConvergenceImprovementPercent * 100).ToString();
      vm.GeneticPopulationSize = mymodelsettings.PopulationSize.ToString();
      vm.GeneticMutationRate = mymodelsettings.MutationRate.ToString();
      vm.GeneticRandomSeed = mymodelsettings.RandomSeed.ToString();
      vm.GeneticUseCustomInitialPopulation = mymodelsettings.UseCustomInitialPopulation;
      vm._custominitialpopulation = mymodelsettings.CustomInitialPopulation;
      vm.GeneticUseTargetedPopulation = mymodelsettings.UseTargetedInitialPopulation;

      // Clears the dirty state set by the initializers and setters above, so a freshly opened
      // dialog reports no pending changes. The assignment also re-queries the save command, which
      // fills ErrorText.
      vm.IsDirty = false;

      return vm;
    }

    /// <summary>
    /// Writes the edited state into settings. The integer and double conversions throw on text that
    /// is not a number, so this should only be called after CanCloseWindowSave has returned true.
    /// Unchecked objectives and unchecked static includes are dropped, while checked includes are
    /// written whether or not they are Valid.
    /// </summary>
    internal void ToModel(SearchEngineSettings settings)
    {
      settings.Objectives = Objectives.Where(o => o.Checked).Select(o => o.Objective).ToArray();

      // Limits are copied out as new objects, so later edits in the dialog do not reach the
      // settings.
      settings.ObjectiveLimits = ObjectiveLimits.Select(o => new SearchEngineSettings.ObjectiveLimit()
      {
        Objective = o.Objective,
        PerUnit = o.PerUnit,
        Minimum = o.Minimum,
        Maximum = o.Maximum
      }).ToArray();

      settings.LimitResults = LimitResults;
      // Conversion uses the current thread culture, as the IsInteger check in CanCloseWindowSave
      // does; while the limit is off that check is skipped, so a number that is not an integer
      // leaves the stored count as it was.
      if (NumberLimit.IsInteger())
      {
        settings.SetsToReport = Convert.ToInt32(NumberLimit);
      }
      settings.IncludedStaticOptions = StaticIncludes.Where(x => x.Checked).Select(x => x.Label).ToArray();

      settings.GridReplications = Convert.ToInt32(GridReplications);

      settings.MinGenerations = Convert.ToInt32(GeneticMinGenerations);
      settings.MaxGenerations = Convert.ToInt32(GeneticMaxGenerations);
      settings.ConvergenceGenerations = Convert.ToInt32(GeneticConvergenceGenerations);
      // Typed as a percentage, so "0.5" is stored as 0.005.
      settings.ConvergenceImprovementPercent = Convert.ToDouble(GeneticConvergenceImprovement) / 100.0;
      settings.PopulationSize = Convert.ToInt32(GeneticPopulationSize);
      settings.MutationRate = Convert.ToDouble(GeneticMutationRate);
      settings.RandomSeed = Convert.ToInt32(GeneticRandomSeed);
      settings.UseCustomInitialPopulation = GeneticUseCustomInitialPopulation;
      // An empty custom population is stored as null, the same as having none.
      if (_custominitialpopulation != null && _custominitialpopulation.Any())
      {
        settings.CustomInitialPopulation = _custominitialpopulation;
      }
      else
      {
        settings.CustomInitialPopulation = null;
      }
      settings.UseTargetedInitialPopulation = GeneticUseTargetedPopulation;
    }

    #region Local Objects

    /// <summary>
    /// A row for one objective checkbox. The callback runs only when Checked actually changes, so
    /// setting the same value twice marks the model dirty once.
    /// </summary>
    public class ObjectiveItem
    {
      private readonly Action _checkaction;

      public ObjectiveItem(Action action)
      {
        _checkaction = action;
      }

      public ObjectiveFunction Objective { get; set; }
      public string Label { get; set; }

      private bool _ischecked;
      public bool Checked
      {
        get 
        { 
          return _ischecked; 
        }
        set
        {
          if (value != _ischecked)
          {
            _ischecked = value;
            _checkaction?.Invoke();
          }
        }
      }
    }

    /// <summary>
    /// An editable row of the objective limits grid. Change reporting uses the static ChangeAction
    /// set by the latest Create, not a callback held by each row.
    /// </summary>
    public class ObjectiveLimitItem : BindableBase
    {
      public static Action ChangeAction { get; set; }

      private ObjectiveFunction _objective = ObjectiveFunction.Share;
      public ObjectiveFunction Objective
      {
        get { return _objective; }
        set
        {
          // Switching a row to Share forces PerUnit off, because Share limits cannot be per-unit.
          // That goes through the PerUnit setter, so ChangeAction runs there and again on the next
          // line.
          if (SetProperty(ref _objective, value, "Objective"))
          {
            if (_objective == ObjectiveFunction.Share && PerUnit)
            {
              PerUnit = false;
            }
            ChangeAction?.Invoke();
          }
        }
      }

      private bool _isperunit;
      public bool PerUnit
      {
        get {  return _isperunit; }
        set
        {
          // While the objective is Share, the value is forced to false and the change is raised
          // even when it was already false, so a checkbox bound to it is set back to unticked.
          if (Objective == ObjectiveFunction.Share)
          {
            _isperunit = false;
            RaisePropertyChanged("PerUnit");
            ChangeAction?.Invoke();
            return;
          }

          if (SetProperty(ref _isperunit, value, "PerUnit"))
          {
            ChangeAction?.Invoke();
          }
        }
      }

      /// <summary>
      /// Minimum and Maximum are kept as text and copied unchanged into the model by ToModel;
      /// nothing here parses them.
      /// </summary>
      private string _minimum;
      public string Minimum
      {
        get { return _minimum; }
        set
        {
          if (SetProperty(ref _minimum, value, "Minimum"))
          {
            ChangeAction?.Invoke();
          }
        }
      }

      private string _maximum;
      public string Maximum
      {
        get { return _maximum; }
        set
        {
          if (SetProperty(ref _maximum, value, "Maximum"))
          {
            ChangeAction?.Invoke();
          }
        }
      }
    }

    /// <summary>
    /// A row for one static option include. Unlike ObjectiveItem, setting Checked always runs the
    /// callback, even when the value is the same. Valid is false for saved includes that match no
    /// offered option.
    /// </summary>
    public class StaticIncludeItem
    {
      private readonly Action _checkaction;

      public StaticIncludeItem(Action action)
      {
        _checkaction = action;
      }

      public string Label { get; set; }

      private bool _ischecked;
      public bool Checked
      {
        get 
        { 
          return _ischecked; 
        }
        set
        {
          _ischecked = value;
          _checkaction?.Invoke();
        }
      }
      public bool Valid { get; set; }
    }
    #endregion

    #region Public Bound Properties

    /// <summary>
    /// A plain auto property with no change notification; LoadStateInfo sets it and SaveStateInfo
    /// reads it.
    /// </summary>
    public int SelectedTabIndex { get; set; }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public ObservableCollection<ObjectiveItem> Objectives
    {
      get { return _objectives; }
      set
      {
        SetProperty(ref _objectives, value, "Objectives");
      }
    }

    /// <summary>
    /// Descriptions in the same order as the objectives offered. Here Share uses its enum
    /// description, whereas the Share checkbox in Objectives uses the simulation method title.
    /// </summary>
    public IEnumerable<string> ObjectiveLabels
    {
      get
      {
        return new ObjectiveFunction[] { ObjectiveFunction.Share, ObjectiveFunction.Revenue, ObjectiveFunction.Profit, ObjectiveFunction.Cost }.Select(o => o.ToDescription());
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public ObservableCollection<ObjectiveLimitItem> ObjectiveLimits
    {
      get { return _objectivelimits; }
      set
      {
        // Replacing the whole collection marks the model dirty; during Create, the reset at the
        // end clears this.
        if (SetProperty(ref _objectivelimits, value, "ObjectiveLimits"))
        {
          IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public bool LimitResults
    {
      get { return _limitresults; }
      set
      {
        if (SetProperty(ref _limitresults, value, "LimitResults"))
        {
          IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public string NumberLimit
    {
      get { return _numberlimit; }
      set
      {
        if (SetProperty(ref _numberlimit, value, "NumberLimit"))
        {
          IsDirty = true;
          // The warning depends on this value, so it is raised here and also from
          // GeneticPopulationSize.
          RaisePropertyChanged("ShowNumberLimitGreaterThanPopulationWarning");
        }
      }
    }

    public bool ShowNumberLimitGreaterThanPopulationWarning
    {
      get
      {
        // True only for the Genetic algorithm, when both texts are integers and the result limit
        // exceeds the population size: 150 against 100 shows it, 100 against 100 does not. It does
        // not depend on LimitResults.
        return _algorithm == SearchAlgorithm.Genetic && NumberLimit.IsInteger() && GeneticPopulationSize.IsInteger() && Convert.ToInt32(NumberLimit) > Convert.ToInt32(GeneticPopulationSize);
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public ObservableCollection<StaticIncludeItem> StaticIncludes
    {
      get { return _staticincludes; }
      set
      {
        SetProperty(ref _staticincludes, value, "StaticIncludes");
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public string GridReplications
    {
      get { return _gridreplications; }
      set
      {
        if (SetProperty(ref _gridreplications, value, "GridReplications"))
        {
          IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public string GeneticMinGenerations
    {
      get { return _geneticmingenerations; }
      set
      {
        if (SetProperty(ref _geneticmingenerations, value, "GeneticMinGenerations"))
        {
          IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public string GeneticMaxGenerations
    {
      get { return _geneticmaxgenerations; }
      set
      {
        if (SetProperty(ref _geneticmaxgenerations, value, "GeneticMaxGenerations"))
        {
          IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public string GeneticConvergenceGenerations
    {
      get { return _geneticconvgenerations; }
      set
      {
        if (SetProperty(ref _geneticconvgenerations, value, "GeneticConvergenceGenerations"))
        {
          IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public string GeneticConvergenceImprovement
    {
      get { return _geneticconvimp; }
      set
      {
        if (SetProperty(ref _geneticconvimp, value, "GeneticConvergenceImprovement"))
        {
          IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public string GeneticPopulationSize
    {
      get { return _geneticpopulationsize; }
      set
      {
        if (SetProperty(ref _geneticpopulationsize, value, "GeneticPopulationSize"))
        {
          IsDirty = true;
          RaisePropertyChanged("ShowNumberLimitGreaterThanPopulationWarning");
        }
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public string GeneticMutationRate
    {
      get { return _geneticmutationrate; }
      set
      {
        if (SetProperty(ref _geneticmutationrate, value, "GeneticMutationRate"))
        {
          IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public string GeneticRandomSeed
    {
      get { return _geneticrandseed; }
      set
      {
        if (SetProperty(ref _geneticrandseed, value, "GeneticRandomSeed"))
        {
          IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public bool GeneticUseCustomInitialPopulation
    {
      get { return _geneticusecustominitialpop; }
      set
      {
        if (SetProperty(ref _geneticusecustominitialpop, value, "GeneticUseCustomInitialPopulation"))
        {
          IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Included in <see cref="ToModel"/>...
    /// </summary>
    public bool GeneticUseTargetedPopulation
    {
      get { return _geneticusetargetedpop; }
      set
      {
        if (SetProperty(ref _geneticusetargetedpop, value, "GeneticUseTargetedPopulation"))
        {
          IsDirty = true;
        }
      }
    }

    #endregion

    #region Commands

    public DelegateCommand<Window> CustomInitialPopulationCommand { get; private set; }
    /// <summary>
    /// Opens the custom initial population dialog with the current population, and takes the result
    /// only if that dialog reports changes. A dialog closed without changes leaves the held
    /// population as it was. Exceptions are shown in a message box instead of propagating.
    /// </summary>
    private void CustomInitialPopulation(Window window)
    {
      UIServices.SetBusyState();
      try
      {
        CustomInitialPopulationViewModel vm = CustomInitialPopulationViewModel.Create(_exercise, _scenario, _custominitialpopulation, _locale, _isreadonly);

        WindowViewLoadService.ShowWindow(vm, true, window);

        if (vm.IsDirty)
        {
          _custominitialpopulation = vm.ToModel();

          // Inside this branch vm.IsDirty is true, so this always sets the dirty flag.
          IsDirty |= vm.IsDirty;
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
    }

    public DelegateCommand RestoreDefaultsCommand { get; private set; }
    /// <summary>
    /// Asks for confirmation, then resets the genetic settings to the SearchLimits defaults through
    /// the property setters, so each one raises its change and marks the model dirty. Grid
    /// replications, objectives, limits, the custom population and its use flag are left alone.
    /// </summary>
    private void RestoreDefaults()
    {
      try
      {
        if (MessageBox.Show("This will restore the default genetic settings.  Do you want to continue?", "Restore Defaults", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
        {
          return;
        }

        GeneticMinGenerations = SearchLimits.GeneticMinGenerations_Default.ToString();
        GeneticMaxGenerations = SearchLimits.GeneticMaxGenerations_Default.ToString();
        GeneticConvergenceGenerations = SearchLimits.GeneticConvergenceGenerations_Default.ToString();
        GeneticConvergenceImprovement = SearchLimits.GeneticConvergenceImprovementPercent_Default.ToString();
        GeneticPopulationSize = SearchLimits.GeneticPopulationSize_Default.ToString();
        GeneticMutationRate = SearchLimits.GeneticMutationRate_Default.ToString();
        GeneticRandomSeed = SearchLimits.GeneticRandomSeed_Default.ToString();
        GeneticUseTargetedPopulation = true;

        IsDirty = true;
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
    }

    private string _errortext = string.Empty;
    /// <summary>
    /// Holds the message from the last failed check in CanCloseWindowSave, and is empty once all
    /// checks pass.
    /// </summary>
    public string ErrorText
    {
      get { return _errortext; }
      private set
      {
        _errortext = value;
        RaisePropertyChanged("ErrorText");
      }
    }

    public event EventHandler IsDirtyChanged;

    private bool _isdirty;
    /// <summary>
    /// The setter raises both notifications on every assignment, even when the value is unchanged,
    /// so any assignment re-queries the save command.
    /// </summary>
    public bool IsDirty
    {
      get { return _isdirty; }
      private set
      {
        _isdirty = value;
        RaisePropertyChanged("IsDirty");
        IsDirtyChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }
    private void CloseWindowSave(Window window)
    {
      UIServices.SetBusyState();

      window.Close();
    }
    /// <summary>
    /// Validates in a fixed order and stops at the first failure, leaving its message in ErrorText.
    /// Because it runs as CanExecute, it runs again on each IsDirty change. The Grid and Genetic
    /// fields are checked whichever algorithm is selected.
    /// </summary>
    private bool CanCloseWindowSave(Window window)
    {
      if (_isreadonly)
      {
        ErrorText = "Settings are read only.  Changes cannot be saved.";
        return false;
      }

      int objectivecount = Objectives.Count(o => o.Checked);
      if (objectivecount == 0)
      {
        ErrorText = "At least one objective must be selected.";
        return false;
      }

      // More than one objective is rejected only for the Grid algorithm; the other algorithms
      // accept several objectives.
      if (objectivecount > 1 && _algorithm == SearchAlgorithm.Grid)
      {
        ErrorText = "The Grid algorithm can only optimize using a single objective.";
        return false;
      }

      if (ObjectiveLimits.Any(x => x.Objective == ObjectiveFunction.Share && x.PerUnit == true))
      {
        ErrorText = "Objective limits on Share cannot be per-unit.";
        return false;
      }

      // For each objective, at most one per-unit row and one non-per-unit row are allowed. For
      // example, two Revenue rows that are both not per-unit give one distinct PerUnit value
      // against two rows and are rejected.
      foreach (var group in ObjectiveLimits.GroupBy(x => x.Objective))
      {
        if (group.Count() > 2)
        {
          ErrorText = "You may have a maximum of two rows for any one Objective, one per-unit and one not per-unit.";
          return false;
        }

        if (group.Count() >= 2) // don't check distinct if only one to check
        {
          var distinct = group.Select(x => x.PerUnit).Distinct();
          if (group.Count() != distinct.Count())
          {
            ErrorText = "Multiple objective limits on the same objective and per-unit type are not allowed.";
            return false;
          }
        }
      }

      // The result count is checked only when limiting is on; otherwise any text passes here.
      if (LimitResults)
      {
        if (string.IsNullOrWhiteSpace(NumberLimit) || !NumberLimit.IsInteger())
        {
          ErrorText = "'Limit the number of results to the top N' must be a number.";
          return false;
        }
      }

      // Each numeric field is first checked for form, then converted and compared with its
      // SearchLimits range; the form check keeps Convert from throwing. Fields checked only with
      // IsInteger pass zero and negatives on to the range check.
      if (string.IsNullOrWhiteSpace(GridReplications) || !GridReplications.IsIntegerGreaterThanZero())
      {
        ErrorText = string.Format("The number of replications to use in the Grid algorithm must be an integer between {0} and {1}.", SearchLimits.GridReplications_Min, SearchLimits.GridReplications_Max);
        return false;
      }
      var gridreplications = Convert.ToInt32(GridReplications);
      if (gridreplications < SearchLimits.GridReplications_Min || gridreplications > SearchLimits.GridReplications_Max)
      {
        ErrorText = string.Format("The number of replications to use in the Grid algorithm must be an integer between {0} and {1}.", SearchLimits.GridReplications_Min, SearchLimits.GridReplications_Max);
        return false;
      }

      if (string.IsNullOrWhiteSpace(GeneticMinGenerations) || !GeneticMinGenerations.IsInteger())
      {
        ErrorText = string.Format("The minimum number of generations to use in the Genetic algorithm must be an integer between {0} and {1}.", SearchLimits.GeneticMinGenerations_Min, SearchLimits.GeneticMinGenerations_Max);
        return false;
      }
      var mingenerations = Convert.ToInt32(GeneticMinGenerations);
      if (mingenerations < SearchLimits.GeneticMinGenerations_Min || mingenerations > SearchLimits.GeneticMinGenerations_Max)
      {
        ErrorText = string.Format("The minimum number of generations to use in the Genetic algorithm must be an integer between {0} and {1}.", SearchLimits.GeneticMinGenerations_Min, SearchLimits.GeneticMinGenerations_Max);
        return false;
      }

      if (string.IsNullOrWhiteSpace(GeneticMaxGenerations) || !GeneticMaxGenerations.IsIntegerGreaterThanZero())
      {
        ErrorText = string.Format("The maximum number of generations to use in the Genetic algorithm must be an integer between {0} and {1}.", SearchLimits.GeneticMaxGenerations_Min, SearchLimits.GeneticMaxGenerations_Max);
        return false;
      }
      var maxgenerations = Convert.ToInt32(GeneticMaxGenerations);
      if (maxgenerations < SearchLimits.GeneticMaxGenerations_Min || maxgenerations > SearchLimits.GeneticMaxGenerations_Max)
      {
        ErrorText = string.Format("The maximum number of generations to use in the Genetic algorithm must be an integer between {0} and {1}.", SearchLimits.GeneticMaxGenerations_Min, SearchLimits.GeneticMaxGenerations_Max);
        return false;
      }

      if (string.IsNullOrWhiteSpace(GeneticConvergenceGenerations) || !GeneticConvergenceGenerations.IsIntegerGreaterThanZero())
      {
        ErrorText = string.Format("The number of generations to stop after if no improvement in the Genetic algorithm must be an integer between {0} and {1}.", SearchLimits.GeneticConvergenceGenerations_Min, SearchLimits.GeneticConvergenceGenerations_Max);
        return false;
      }
      var convergencegenerations = Convert.ToInt32(GeneticConvergenceGenerations);
      if (convergencegenerations < SearchLimits.GeneticConvergenceGenerations_Min || convergencegenerations > SearchLimits.GeneticConvergenceGenerations_Max)
      {
        ErrorText = string.Format("The number of generations to stop after if no improvement in the Genetic algorithm must be an integer between {0} and {1}.", SearchLimits.GeneticConvergenceGenerations_Min, SearchLimits.GeneticConvergenceGenerations_Max);
        return false;
      }

      // Double fields are checked as numbers in the application's culture. The range is compared
      // against the percentage as typed, before ToModel divides it by 100.
      if (string.IsNullOrWhiteSpace(GeneticConvergenceImprovement) || !GeneticConvergenceImprovement.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
      {
        ErrorText = string.Format("The convergence improvement percentage in the Genetic algorithm must be an number between {0} and {1}.", SearchLimits.GeneticConvergenceImprovementPercent_Min, SearchLimits.GeneticConvergenceImprovementPercent_Max);
        return false;
      }
      var convergenceimprovementpercent = Convert.ToDouble(GeneticConvergenceImprovement);
      if (convergenceimprovementpercent < SearchLimits.GeneticConvergenceImprovementPercent_Min || convergenceimprovementpercent > SearchLimits.GeneticConvergenceImprovementPercent_Max)
      {
        ErrorText = string.Format("The convergence improvement percentage in the Genetic algorithm must be an number between {0} and {1}.", SearchLimits.GeneticConvergenceImprovementPercent_Min, SearchLimits.GeneticConvergenceImprovementPercent_Max);
        return false;
      }

      if (string.IsNullOrWhiteSpace(GeneticPopulationSize) || !GeneticPopulationSize.IsIntegerGreaterThanZero())
      {
        ErrorText = string.Format("The population size to use in the Genetic algorithm must be an integer between {0} and {1}.", SearchLimits.GeneticPopulationSize_Min, SearchLimits.GeneticPopulationSize_Max);
        return false;
      }
      var populationsize = Convert.ToInt32(GeneticPopulationSize);
      if (populationsize < SearchLimits.GeneticPopulationSize_Min || populationsize > SearchLimits.GeneticPopulationSize_Max)
      {
        ErrorText = string.Format("The population size to use in the Genetic algorithm must be an integer between {0} and {1}.", SearchLimits.GeneticPopulationSize_Min, SearchLimits.GeneticPopulationSize_Max);
        return false;
      }

      if (string.IsNullOrWhiteSpace(GeneticMutationRate) || !GeneticMutationRate.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
      {
        ErrorText = string.Format("The mutation rate in the Genetic algorithm must be an number between {0} and {1}.", SearchLimits.GeneticMutationRate_Min, SearchLimits.GeneticMutationRate_Max);
        return false;
      }
      var mutationrate = Convert.ToDouble(GeneticMutationRate);
      if (mutationrate < SearchLimits.GeneticMutationRate_Min || mutationrate > SearchLimits.GeneticMutationRate_Max)
      {
        ErrorText = string.Format("The mutation rate in the Genetic algorithm must be an number between {0} and {1}.", SearchLimits.GeneticMutationRate_Min, SearchLimits.GeneticMutationRate_Max);
        return false;
      }

      if (string.IsNullOrWhiteSpace(GeneticRandomSeed) || !GeneticRandomSeed.IsInteger())
      {
        ErrorText = string.Format("The random seed to use in the Genetic algorithm must be an integer between {0} and {1}.", SearchLimits.GeneticRandomSeed_Min, SearchLimits.GeneticRandomSeed_Max);
        return false;
      }
      var randomseed = Convert.ToInt32(GeneticRandomSeed);
      if (randomseed < SearchLimits.GeneticRandomSeed_Min || randomseed > SearchLimits.GeneticRandomSeed_Max)
      {
        ErrorText = string.Format("The random seed to use in the Genetic algorithm must be an integer between {0} and {1}.", SearchLimits.GeneticRandomSeed_Min, SearchLimits.GeneticRandomSeed_Max);
        return false;
      }

      ErrorText = string.Empty;
      return true;
    }

    public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }
    /// <summary>
    /// Clears the dirty flag before closing, so code that reads IsDirty after the window closes
    /// sees no pending changes from a cancelled dialog.
    /// </summary>
    private void CloseWindowCancel(Window window)
    {
      IsDirty = false;
      window.Close();
    }

    #endregion

    #region Persist State Info
    /// <summary>
    /// Restores the tab index from a key built from the breadcrumbs and the type name: breadcrumbs
    /// "Main" and "Sim" give "Main.Sim.SearchSettingsViewModel.SelectedTabIndex". Without
    /// breadcrumbs nothing is read, and a missing key leaves the index as it is.
    /// </summary>
    void IPersistUIStateInfo.LoadStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
    {
      if (breadcrumbs != null && breadcrumbs.Any())
      {
        var breadcrumb = string.Join(".", breadcrumbs) + "." + GetType().Name;
        string key;

        key = breadcrumb + ".SelectedTabIndex";
        if (stateinfostore.ContainsKey(key))
        {
          SelectedTabIndex = Convert.ToInt32(stateinfostore[key]);
        }
      }
    }

    /// <summary>
    /// Writes the index under the same key that LoadStateInfo reads, overwriting any earlier value;
    /// without breadcrumbs nothing is written.
    /// </summary>
    void IPersistUIStateInfo.SaveStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
    {
      if (breadcrumbs != null && breadcrumbs.Any())
      {
        var breadcrumb = string.Join(".", breadcrumbs) + "." + GetType().Name;
        string key;

        key = breadcrumb + ".SelectedTabIndex";
        stateinfostore[key] = SelectedTabIndex.ToString();
      }
    }

    #endregion
  }
}
