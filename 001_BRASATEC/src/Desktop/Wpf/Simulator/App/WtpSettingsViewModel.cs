/*
 * Backs the willingness-to-pay settings dialog. The constructor copies a WillingnessToPaySettings
 * object into bindable text fields, flags and a one-row grid of custom reference levels, and
 * SaveSettings writes those values back, parsing the text into integers and the level cells into
 * numbers. Property setters set IsDirty only when a value actually changes. CloseWindowSaveCommand
 * observes IsDirty, so CanCloseWindowSave runs again after edits: it checks each field against the
 * WtpLimits bounds and puts the first problem it finds into ErrorText. The binary search tolerance
 * is shown as a percentage, multiplied by 100 on load and divided by 100 on save.
 */
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Application;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Extensions.Core;
using BRASATEC;
using BRASATEC.Analysis.Simulation;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class WtpSettingsViewModel : BindableBase, IPersistUIStateInfo
    {
        /// <summary>
        /// Culture used to format unmatched reference-level numbers in the constructor and to parse
        /// the grid cells in SaveSettings.
        /// </summary>
        private readonly CultureInfo _locale;
        /// <summary>
        /// When true, CanCloseWindowSave always returns false, so the Save command stays disabled
        /// whatever is entered.
        /// </summary>
        private readonly bool _isReadOnly;
        private bool _isDirty;

        #region Constructor
        /// <summary>
        /// Runs first through this() from the public constructor, so every command exists before
        /// any property is assigned. Save's CanExecute is re-queried whenever IsDirty raises a
        /// change notification.
        /// </summary>
        private WtpSettingsViewModel()
        {
            this.CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave).ObservesProperty(() => this.IsDirty);
            this.CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
            this.SwapOrientationCommand = new DelegateCommand(SwapOrientation);
            this.CustomReferenceLevelsEditModeEndedCommand = new DelegateCommand(CustomReferenceLevelsEditModeEnded);
            this.RestoreDefaultsCommand = new DelegateCommand(RestoreDefaults);
        }

        #region Convenience Constructors
        /// <summary>
        /// Expects a non-empty options array and a non-null exerciseInfo; an empty options array
        /// makes options.First() throw when the stored index is not found.
        /// </summary>
        public WtpSettingsViewModel(WillingnessToPaySettings settings, ScenarioOption[] options, IConjointExerciseInfo exerciseInfo, CultureInfo locale, bool isReadOnly)
            : this()
        {
            this._locale = locale;
            this._isReadOnly = isReadOnly;

            this.Exercise = exerciseInfo;
            // Only attributes flagged IsPrice are offered, by label, in the price drop-down.
            this.PriceAttributes = new ObservableCollection<string>(this.Exercise.AttributeInfo.Attributes.Where(x => x.IsPrice).Select(x => x.Label));

            // Each item receives ScenarioOptionClicked as its callback, which gives the list
            // one-checked-at-a-time behaviour.
            this.ScenarioOptions = new ObservableCollection<SelectableItemViewModel>(options.Select(o => new SelectableItemViewModel(o.Label, ScenarioOptionClicked)));
            // Falls back when the stored index has no matching option: with WtpProductIndex 5 and
            // three options, ElementAtOrDefault returns null and the first option is checked.
            var selectedScenarioOption = options.ElementAtOrDefault(settings.WtpProductIndex);
            if (selectedScenarioOption == null)
            {
                this.SelectedScenarioOption = options.First().Label;
            }
            else
            {
                this.SelectedScenarioOption = selectedScenarioOption.Label;
            }

            // This and the later setters may set IsDirty to true; the final line of the
            // constructor overwrites that.
            this.UseCustomReferenceLevels = settings.UseCustomReferenceLevels;
            BindableDynamicDictionary bdd = new BindableDynamicDictionary();

            // Builds the grid cells keyed by attribute label, so two attributes with the same
            // label would share one cell.
            for (int i = 0; i < this.Exercise.AttributeInfo.Count; i++)
            {
                if (settings.CustomReferenceLevels.TryGetValue(i, out double value))
                {
                    // A stored value equal to double.Epsilon is displayed as "N/A" rather than as
                    // a number.
                    if (value == double.Epsilon)
                    {
                        bdd[this.Exercise.AttributeInfo[i].Label] = "N/A";
                    }
                    else
                    {
                        // Maps the stored number back to a level label by exact equality: with
                        // levels Low=1 and High=2, a stored 2 shows "High", while 1.5 matches
                        // nothing and is formatted with _locale ("1.5" in en-US, "1,5" in de-DE).
                        var label = this.Exercise.AttributeInfo[i].Levels.Where(attr => attr.Value == value).FirstOrDefault()?.Label;
                        bdd[this.Exercise.AttributeInfo[i].Label] = label ?? value.ToString(_locale);
                    }
                }
                else
                {
                    // An attribute with no stored level gets an empty cell, which SaveSettings
                    // drops again on save.
                    bdd[this.Exercise.AttributeInfo[i].Label] = string.Empty;
                }
            }

            // The grid's single row is a clone of bdd, with bdd itself passed to the collection
            // constructor. SaveSettings and the validation both read that row back as index 0.
            DynamicDictionaryCollection ddc = new DynamicDictionaryCollection(bdd)
            {
                bdd.Clone(),
            };
            this.CustomReferenceLevels = ddc;

            this.NumberOfCompetitiveSets = settings.NumberOfCompetitiveSets.ToString();
            this.UseBootstrapSamples = settings.UseBootstrapSamples;
            this.BootstrapSampleCount = settings.BootstrapSampleCount.ToString();
            this.BootstrapCompetitiveSetsPerSample = settings.BootstrapCompetitiveSetsPerSample.ToString();
            this.RandomSeed = settings.RandomSeed.ToString();
            this.ExtrapolationAttemptCount = settings.ExtrapolationAttemptCount.ToString();
            this.ExtrapolationStrategy = settings.ExtrapolationStrategy;
            this.RejectionFaultLimitMultiple = settings.RejectionFaultLimitMultiple.ToString();
            this.BinarySearchMaxIterations = settings.BinarySearchMaxIterations;
            // The view edits the tolerance as a percentage; for example, a stored 0.0005 is shown
            // as 0.05.
            this.BinarySearchTolerance = settings.BinarySearchTolerance * 100;

            // Must come last, after the setters above have marked the form dirty. The form starts
            // clean unless the stored product index was invalid, in which case the fallback option
            // counts as an unsaved change.
            this.IsDirty = selectedScenarioOption == null;
        }
        #endregion

        /// <summary>
        /// Save settings for WTP
        /// </summary>
        /// <param name="settings"></param>
        public void SaveSettings(WillingnessToPaySettings settings)
        {
            // Scenario options
            settings.WtpProductIndex = this.ScenarioOptions.IndexOf(o => o.Label == this.SelectedScenarioOption);

            // CRLs
            settings.UseCustomReferenceLevels = this.UseCustomReferenceLevels;

            // There should be precisely one CRL for WTP
            var bdd = this.CustomReferenceLevels[0];
            // Reads the row-0 cell for each attribute label; a cell value that is not a string
            // becomes an empty string.
            string[] vector = new string[this.Exercise.AttributeInfo.Count];
            for (int i = 0; i < this.Exercise.AttributeInfo.Count; i++)
            {
                vector[i] = (bdd[this.Exercise.AttributeInfo[i].Label] as string) ?? string.Empty;
            }
            // The temporary option, labelled "converting", only carries the cell texts through
            // ToOptionValues, which parses them with _locale and treats blank cells as N/A.
            var options = new ScenarioOption() { Label="converting", Variables=vector}.ToOptionValues(this.Exercise, _locale, blankisna: true).ToArray();
            SerializableDictionary<int, double> customReferenceLevels = new SerializableDictionary<int, double>();
            for (int i = 0; i < this.Exercise.AttributeInfo.Count; i++)
            {
                // Keeps an index only when the parsed value is non-null and the cell text is not
                // blank. For example, if cells 0 and 2 are filled and cell 1 is empty, only keys 0
                // and 2 are written.
                if (options[i].Value != null && !string.IsNullOrWhiteSpace(vector[i]))
                {
                    customReferenceLevels[i] = options[i].Value.Value;
                }
            }
            // Replaces the whole dictionary, so levels for attributes that were cleared in the
            // grid are removed.
            settings.CustomReferenceLevels = customReferenceLevels;

            // Advanced options
            settings.NumberOfCompetitiveSets = Convert.ToInt32(this.NumberOfCompetitiveSets);
            // Convert.ToInt32 throws on non-numeric text. These fields are expected to have passed
            // CanCloseWindowSave first; the sample count, validated only when bootstrapping is on,
            // is saved only then.
            settings.UseBootstrapSamples = UseBootstrapSamples;
            if (UseBootstrapSamples)
            {
                settings.BootstrapSampleCount = Convert.ToInt32(this.BootstrapSampleCount);
            }
            settings.BootstrapCompetitiveSetsPerSample = Convert.ToInt32(this.BootstrapCompetitiveSetsPerSample);
            settings.RandomSeed = Convert.ToInt32(this.RandomSeed);
            settings.ExtrapolationAttemptCount = Convert.ToInt32(this.ExtrapolationAttemptCount);
            settings.ExtrapolationStrategy = this.ExtrapolationStrategy;
            settings.RejectionFaultLimitMultiple = Convert.ToInt32(this.RejectionFaultLimitMultiple);
            settings.BinarySearchMaxIterations = this.BinarySearchMaxIterations;
            // Converts back from the percentage shown in the view: an entry of 1 is stored as
            // 0.01.
            settings.BinarySearchTolerance = this.BinarySearchTolerance / 100;
        }
        #endregion
        #region Conjoint
        /// <summary>
        /// List of all of the available attributes information
        /// </summary>
        public IConjointExerciseInfo Exercise { get; }

        /// <summary>
        /// Drop down selection of attributes
        /// </summary>
        public ObservableCollection<string> PriceAttributes { get; }
        #endregion Conjoint

        #region Binding variables
        /// <summary>
        /// Do we display a special character asking the user to save their work before leaving
        /// the WTP window?
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            // The extra RaisePropertyChanged sends a notification even when the value is
            // unchanged, and each notification makes the Save command re-evaluate
            // CanCloseWindowSave.
            set { this.SetProperty(ref _isDirty, value); this.RaisePropertyChanged(nameof(IsDirty)); }
        }
        private string _errorText;
        /// <summary>
        /// If this changes to non-null, then it will hide the Save checkmark
        /// </summary>
        public string ErrorText
        {
            get { return _errorText; }
            // CanCloseWindowSave is the only code here that sets ErrorText: it sets the message on
            // failure and string.Empty on success.
            private set { this.SetProperty(ref _errorText, value); }
        }

        /// <summary>
        /// AT present, not used since only one tab
        /// </summary>
        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// The name of the currently checked Product Concept
        /// </summary>
        public string SelectedScenarioOption
        {
            // Uses First, so this getter throws if no item is checked.
            get { return this.ScenarioOptions.Where(x => x.IsChecked).First().Label; }
            internal set
            {
                // Checks every item whose label equals value and leaves all other items as they
                // are; it never unchecks anything.
                foreach (SelectableItemViewModel subitem in this.ScenarioOptions)
                {
                    if (subitem.Label == value)
                    {
                        subitem.IsChecked = true;
                    }
                }
                this.RaisePropertyChanged(nameof(SelectedScenarioOption));
            }
        }

        public ObservableCollection<SelectableItemViewModel> ScenarioOptions { get; set; } = new ObservableCollection<SelectableItemViewModel>();

        /// <summary>
        /// Unchecks every item except the one clicked. IsDirty is set inside the loop, so with a
        /// single option a click never marks the form dirty.
        /// </summary>
        private void ScenarioOptionClicked(SelectableItemViewModel sender)
        {
            foreach (SelectableItemViewModel subitem in this.ScenarioOptions)
            {
                if (subitem != sender)
                {
                    subitem.IsChecked = false;
                    IsDirty = true;
                }
            }
        }

        private bool _useCustomReferenceLevels;
        /// <summary>
        /// Checkbox to "Use custom reference variables".  Otherwise CRLs are generated automatically.
        /// </summary>
        /// <seealso cref="CustomReferenceLevels"/>
        public bool UseCustomReferenceLevels
        {
            get { return _useCustomReferenceLevels; }
            set
            {
                // Same pattern as the other editable properties: IsDirty is set only on a real
                // change, so assigning the current value again leaves the form clean.
                if (_useCustomReferenceLevels != value)
                {
                    this.SetProperty(ref _useCustomReferenceLevels, value);
                    IsDirty = true;
                }
            }
        }
        /// <summary>
        /// The custom reference levels grid starts vertical, and SwapOrientation flips it.
        /// </summary>
        private Orientation _customReferenceLevelsOrientation = Orientation.Vertical;
        /// <summary>
        /// The orientation of custom reference levels grid.
        /// </summary>
        public Orientation CustomReferenceLevelsOrientation
        {
            get { return _customReferenceLevelsOrientation; }
            private set { this.SetProperty(ref _customReferenceLevelsOrientation, value); }
        }

        private DynamicDictionaryCollection _customReferenceLevels;
        /// <summary>
        /// The custom reference levels.
        /// </summary>
        public DynamicDictionaryCollection CustomReferenceLevels
        {
            get { return _customReferenceLevels; }
            set { this.SetProperty(ref _customReferenceLevels, value); }
        }
        /// <summary>
        /// Command for swapping the orientation of the CRL grid.
        /// </summary>
        public DelegateCommand SwapOrientationCommand { get; private set; }
        /// <summary>
        /// Swap the orientation of the CRL grid.
        /// </summary>
        public void SwapOrientation()
        {
            // A plain toggle between Vertical and Horizontal; this does not mark the form dirty.
            if (CustomReferenceLevelsOrientation == Orientation.Vertical)
            {
                this.CustomReferenceLevelsOrientation = Orientation.Horizontal;
            }
            else
            {
                this.CustomReferenceLevelsOrientation = Orientation.Vertical;
            }
        }
        /// <summary>
        /// Command for processing the end to editing a cell
        /// </summary>
        public DelegateCommand CustomReferenceLevelsEditModeEndedCommand { get; private set; }
        /// <summary>
        /// Is called when the editing of a cell ends.
        /// </summary>
        public void CustomReferenceLevelsEditModeEnded()
        {
            // Grid cells are edited directly inside the DynamicDictionaryCollection without going
            // through a setter here, so the end of each cell edit marks the form dirty, even if
            // the value is unchanged.
            this.IsDirty = true;
        }

        private bool _useBootstrapSamples;
        /// <summary>
        /// Controls whether the bootstrap sample count is validated in CanCloseWindowSave and
        /// written in SaveSettings.
        /// </summary>
        public bool UseBootstrapSamples
        {
            get { return _useBootstrapSamples; }
            set
            {
                if (_useBootstrapSamples != value)
                {
                    this.SetProperty(ref _useBootstrapSamples, value);
                    IsDirty = true;
                }
            }
        }
        private string _bootstrapSampleCount;
        /// <summary>
        /// If <see cref="UseBootstrapSamples"/>, this is how many will be used
        /// </summary>
        public string BootstrapSampleCount
        {
            get { return _bootstrapSampleCount; }
            set
            {
                if (_bootstrapSampleCount != value)
                {
                    this.SetProperty(ref _bootstrapSampleCount, value);
                    IsDirty = true;
                }
            }
        }
        private string _bootstrapCompetitiveSetsPerSample;
        /// <summary>
        /// If <see cref="UseBootstrapSamples"/>, this is how many competitive sets will be used per sample
        /// </summary>
        public string BootstrapCompetitiveSetsPerSample
        {
            get { return _bootstrapCompetitiveSetsPerSample; }
            set
            {
                if (_bootstrapCompetitiveSetsPerSample != value)
                {
                    this.SetProperty(ref _bootstrapCompetitiveSetsPerSample, value);
                    IsDirty = true;
                }
            }
        }
        private string _numberOfCompetitiveSets;
        public string NumberOfCompetitiveSets
        {
            get { return _numberOfCompetitiveSets; }
            set
            {
                if (_numberOfCompetitiveSets != value)
                {
                    this.SetProperty(ref _numberOfCompetitiveSets, value);
                    IsDirty = true;
                }
            }
        }
        private string _randomSeed;
        public string RandomSeed
        {
            get { return _randomSeed; }
            set
            {
                if (_randomSeed != value)
                {
                    this.SetProperty(ref _randomSeed, value);
                    IsDirty = true;
                }
            }
        }

        private string _extrapolationAttemptCount;
        public string ExtrapolationAttemptCount
        {
            get { return _extrapolationAttemptCount; }
            set
            {
                if (value != _extrapolationAttemptCount)
                {
                    this.SetProperty(ref _extrapolationAttemptCount, value);
                    IsDirty = true;
                }
            }
        }

        private WtpExtrapolationStrategy _extrapolationStrategy;
        public WtpExtrapolationStrategy ExtrapolationStrategy
        {
            get { return _extrapolationStrategy; }
            set
            {
                if (value != _extrapolationStrategy)
                {
                    this.SetProperty(ref _extrapolationStrategy, value);
                    // IsRejectionSampling is derived from the strategy, so its change is raised
                    // here.
                    this.RaisePropertyChanged(nameof(IsRejectionSampling));
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Drop-down items in the fixed order Standard, RejectionSampling, BinarySearch, each
        /// paired with its ToDescription text.
        /// </summary>
        public IReadOnlyList<KeyValuePair<WtpExtrapolationStrategy, string>> ExtrapolationStrategies { get; } =
            new[] { WtpExtrapolationStrategy.Standard, WtpExtrapolationStrategy.RejectionSampling, WtpExtrapolationStrategy.BinarySearch }
            .Select(x => new KeyValuePair<WtpExtrapolationStrategy, string>(x, x.ToDescription())).ToArray();

        public bool IsRejectionSampling { get => ExtrapolationStrategy == WtpExtrapolationStrategy.RejectionSampling; }

        private string _rejectionFaultLimitMultiple;
        public string RejectionFaultLimitMultiple
        {
            get { return _rejectionFaultLimitMultiple; }
            set { if (value != _rejectionFaultLimitMultiple) { this.SetProperty(ref _rejectionFaultLimitMultiple, value); IsDirty = true; } }
        }

        /// <summary>
        /// This starting value and the tolerance below are always overwritten by the public
        /// constructor.
        /// </summary>
        private int _binarySearchMaxIterations = 10;
        public int BinarySearchMaxIterations
        {
            get { return _binarySearchMaxIterations; }
            set { if (value != _binarySearchMaxIterations) { this.SetProperty(ref _binarySearchMaxIterations, value); IsDirty = true; } }
        }

        private double _binarySearchTolerance = 0.01;
        public double BinarySearchTolerance
        {
            get { return _binarySearchTolerance; }
            set { if (value != _binarySearchTolerance) { this.SetProperty(ref _binarySearchTolerance, value); IsDirty = true; } }
        }

        /// <summary>
        /// Command for restoring the default settings and isDirty to be true
        /// </summary>
        public DelegateCommand RestoreDefaultsCommand { get; private set; }
        /// <summary>
        /// Restores the default settings and sets isDirty
        /// </summary>
        private void RestoreDefaults()
        {
            try
            {
                // Answering No returns before any property changes. The scenario option and the
                // custom reference levels are never reset here.
                if (MessageBox.Show("This will restore the default settings.  Do you want to continue?", "Restore Defaults", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) { return; }
                this.UseBootstrapSamples = false;
                this.NumberOfCompetitiveSets = WtpLimits.NumberOfCompetitiveSets_Default.ToString();
                this.BootstrapSampleCount = WtpLimits.BootstrapSamples_Default.ToString();
                this.BootstrapCompetitiveSetsPerSample = WtpLimits.CompetitiveSetsPerBootstrap_Default.ToString();
                this.RandomSeed = WtpLimits.RandomSeed_Default.ToString();
                this.ExtrapolationAttemptCount = WtpLimits.ExtrapolationAttemptCount_Default.ToString();
                this.ExtrapolationStrategy = WtpExtrapolationStrategy.Standard;
                this.RejectionFaultLimitMultiple = WtpLimits.RejectionFaultLimitMultiple_Default.ToString();
                // The binary search defaults come from a freshly constructed settings object
                // rather than from WtpLimits; the tolerance is scaled to a percentage as in the
                // constructor.
                WillingnessToPaySettings settings = new WillingnessToPaySettings();
                this.BinarySearchMaxIterations = settings.BinarySearchMaxIterations;
                this.BinarySearchTolerance = settings.BinarySearchTolerance * 100;
                // Set explicitly because the setters mark the form dirty only when a value
                // changes, and the defaults may already be in place.
                this.IsDirty = true;
            }catch (Exception ex)
            {
                // Any exception raised while resetting is shown to the user, and the values
                // assigned before it stay in place.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion
        #region Closing window
        /// <summary>
        /// Callback for OK button closing the window.
        /// </summary>
        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }
        /// <summary>
        /// Ensures that the CRLs are correct format and all of the other properties
        /// are valid.
        /// If not, then ErrorText describes the problem.
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public bool CanCloseWindowSave(Window a)
        {
            // Checks run in a fixed order and stop at the first failure, so ErrorText always
            // describes a single problem.
            if (_isReadOnly)
            {
                ErrorText = "Settings are read only. Changes cannot be saved.";
                return false;
            }

            // N. competitive sets, must be an integer
            if (string.IsNullOrWhiteSpace(NumberOfCompetitiveSets) || !NumberOfCompetitiveSets.IsIntegerGreaterThanZero())
            {
                ErrorText = $"'Number of competitive sets' must be an integer between {WtpLimits.NumberOfCompetitiveSets_Min} and {WtpLimits.NumberOfCompetitiveSets_Max}.";
                return false;
            }

            // The range check runs only after the format check has passed; for example, "0" fails
            // the first check and a value above the maximum fails here.
            var n_alt_sets = System.Convert.ToInt32(NumberOfCompetitiveSets);
            if (n_alt_sets < WtpLimits.NumberOfCompetitiveSets_Min || n_alt_sets > WtpLimits.NumberOfCompetitiveSets_Max)
            {
                ErrorText = $"'Number of competitive sets' must be an integer between {WtpLimits.NumberOfCompetitiveSets_Min} and {WtpLimits.NumberOfCompetitiveSets_Max}.";
                return false;
            }

            // When bootstrapping is off, the sample count is not checked at all, matching
            // SaveSettings, which does not write it in that case.
            if (UseBootstrapSamples)
            {
                // N. bootstrap samples, must be an integer
                if (string.IsNullOrWhiteSpace(BootstrapSampleCount) || !BootstrapSampleCount.IsIntegerGreaterThanZero())
                {
                    ErrorText = $"'Number of bootstrap samples' must be an integer between {WtpLimits.BootstrapSamples_Min} and {WtpLimits.BootstrapSamples_Max}.";
                    return false;
                }

                var n_samples = System.Convert.ToInt32(BootstrapSampleCount);
                if (n_samples < WtpLimits.BootstrapSamples_Min || n_samples > WtpLimits.BootstrapSamples_Max)
                {
                    ErrorText = $"'Number of bootstrap samples' must be an integer between {WtpLimits.BootstrapSamples_Min} and {WtpLimits.BootstrapSamples_Max}.";
                    return false;
                }
            }

            // Sets per 1k sample, must be an integer
            if (string.IsNullOrWhiteSpace(BootstrapCompetitiveSetsPerSample) || !BootstrapCompetitiveSetsPerSample.IsIntegerGreaterThanZero())
            {
                ErrorText = $"'Competitive sets per sample' must be an integer between {WtpLimits.CompetitiveSetsPerBootstrap_Min} and {WtpLimits.CompetitiveSetsPerBootstrap_Max}.";
                return false;
            }

            // This field is validated and saved whether or not bootstrapping is on.
            var n_alt_sets_per_sample = System.Convert.ToInt32(BootstrapCompetitiveSetsPerSample);
            if (n_alt_sets_per_sample < WtpLimits.CompetitiveSetsPerBootstrap_Min || n_alt_sets_per_sample > WtpLimits.CompetitiveSetsPerBootstrap_Max)
            {
                ErrorText = $"'Competitive sets per sample' must be an integer between {WtpLimits.CompetitiveSetsPerBootstrap_Min} and {WtpLimits.CompetitiveSetsPerBootstrap_Max}.";
                return false;
            }

            // If using CRLs, check that the values are correct format and check
            // that if the attribute in question is a transformed attribute,
            // that the input value is between the transform limits.
            if (UseCustomReferenceLevels)
            {
                // A local helper that runs the same conversion as SaveSettings and returns the
                // exception message, or null when conversion succeeds. The converted values are
                // discarded.
                string validateCustomReferenceLevels()
                {
                    try
                    {
                        var bdd = this.CustomReferenceLevels[0];
                        var attributeTable = this.Exercise.AttributeInfo;
                        var vector = new string[attributeTable.Count];
                        for (var i = 0; i < attributeTable.Count; i++)
                        {
                            var name = attributeTable[i].Label;
                            vector[i] = (string)(bdd.ContainsKey(name) && bdd[name] != null ? bdd[name] : string.Empty);
                        }
                        // Parses with the application's current culture from
                        // GlobalApplicationProperties, not with _locale.
                        var attributes = new ScenarioOption() { Label = "converting", Variables = vector }.ToOptionValues(this.Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, blankisna: true).ToArray();
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return ex.Message;
                    }
                }
                var CRLErrors = validateCustomReferenceLevels();
                if (!string.IsNullOrEmpty(CRLErrors))
                {
                    ErrorText = CRLErrors;
                    return false;
                }
            }

            // Random seed
            if (string.IsNullOrWhiteSpace(RandomSeed) || !RandomSeed.IsInteger())
            {
                ErrorText = $"'Random seed' must be an integer between {WtpLimits.RandomSeed_Min} and {WtpLimits.RandomSeed_Max}.";
                return false;
            }

            // The seed, attempt count and discard limit are checked with IsInteger rather than
            // IsIntegerGreaterThanZero, so only their WtpLimits bounds restrict negative values.
            int n_seed = System.Convert.ToInt32(RandomSeed);
            if(n_seed < WtpLimits.RandomSeed_Min || n_seed > WtpLimits.RandomSeed_Max)
            {
                ErrorText = $"'Random seed' must be an integer between {WtpLimits.RandomSeed_Min} and {WtpLimits.RandomSeed_Max}.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(ExtrapolationAttemptCount) || !ExtrapolationAttemptCount.IsInteger())
            {
                ErrorText = $"'Extrapolation attempt count' must be an integer between {WtpLimits.ExtrapolationAttemptCount_Min} and {WtpLimits.ExtrapolationAttemptCount_Max}.";
                return false;
            }

            var n_attempts = System.Convert.ToInt32(ExtrapolationAttemptCount);
            if (n_attempts < WtpLimits.ExtrapolationAttemptCount_Min || n_attempts > WtpLimits.ExtrapolationAttemptCount_Max)
            {
                ErrorText = $"'Extrapolation attempt count' must be an integer between {WtpLimits.ExtrapolationAttemptCount_Min} and {WtpLimits.ExtrapolationAttemptCount_Max}.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(RejectionFaultLimitMultiple) || !RejectionFaultLimitMultiple.IsInteger())
            {
                ErrorText = $"'Discard limit' must be an integer between {WtpLimits.RejectionFaultLimitMultiple_Min} and {WtpLimits.RejectionFaultLimitMultiple_Max}.";
                return false;
            }

            int discardLimit = System.Convert.ToInt32(RejectionFaultLimitMultiple);
            if (discardLimit < WtpLimits.RejectionFaultLimitMultiple_Min || discardLimit > WtpLimits.RejectionFaultLimitMultiple_Max)
            {
                ErrorText = $"'Discard limit' must be an integer between {WtpLimits.RejectionFaultLimitMultiple_Min} and {WtpLimits.RejectionFaultLimitMultiple_Max}.";
                return false;
            }

            // On success ErrorText is set to an empty string, not null.
            ErrorText = string.Empty;
            return true;
        }
        /// <summary>
        /// Called after CanExecute.  Closes the window.
        /// </summary>
        /// <param name="window"></param>
        public void CloseWindowSave(Window window)
        {
            // Only closes the window; the values are written by a separate SaveSettings call, and
            // IsDirty is left unchanged.
            window?.Close();
        }
        /// <summary>
        /// Command for clicking "cancel".
        /// </summary>
        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }

        /// <summary>
        /// Called on the Cancel button callback.  Closes the dialog without saving.
        /// </summary>
        /// <param name="window"></param>
        public void CloseWindowCancel(Window window)
        {
            // Clears IsDirty before closing, so the edits are reported as discarded.
            this.IsDirty = false;
            window?.Close();
        }
        #endregion

        /// <summary>
        /// Persists only SelectedTabIndex. Nothing is loaded or saved when breadcrumbs is null or
        /// empty.
        /// </summary>
        void IPersistUIStateInfo.LoadStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                // For example, breadcrumbs "Main" and "Wtp" give the key
                // "Main.Wtp.WtpSettingsViewModel.SelectedTabIndex".
                string prefix = String.Join(".", breadcrumbs) + ".WtpSettingsViewModel";
                if (stateinfostore.ContainsKey(prefix + ".SelectedTabIndex"))
                {
                    // Convert.ToInt32 throws if the stored text is not a valid integer.
                    this.SelectedTabIndex = System.Convert.ToInt32(stateinfostore[prefix + ".SelectedTabIndex"]);
                }
            }
        }

        void IPersistUIStateInfo.SaveStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                string prefix = String.Join(".", breadcrumbs) + ".WtpSettingsViewModel";
                // Uses the same key format as LoadStateInfo and overwrites any earlier entry.
                stateinfostore[prefix + ".SelectedTabIndex"] = this.SelectedTabIndex.ToString();
            }
        }
    }
}
