/*
 * Backs the share adjustment dialog of a conjoint scenario. Create builds two parallel lists, one
 * row of adjustments and one target share per product. Rows come from the scenario's options, plus
 * a final None row when the exercise and scenario both allow it, and their values are seeded by
 * position from the stored external effects settings. The user picks utility adjustment (index 0)
 * or multiplier adjustment (index 1) and can solve the adjustments from target shares with the
 * external effect calculator. FromViewModel writes the method, adjustments and targets back, and
 * cancelling clears IsDirty.
 */
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Weighting;
using BRASATEC.Desktop.Application;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Data.CSVUtilities;
using BRASATEC.Analysis.Simulation;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class ShareAdjustmentSettingsViewModel : BindableBase
    {
        private IConjointScenario _scenario;
        private IConjointExerciseInfo _exercise;
        private IRespondentWeightingProvider _weightprovider;

        private bool _isreadonly;
        private bool _showexponentwarning;

        public bool ShowExponentWarning
        {
            get
            {
                return _showexponentwarning;
            }
            set
            {
                _showexponentwarning = value;
                RaisePropertyChanged();
            }
        }

        public string ExponentUnchangedWarning
        {
            get
            {
                // The wording follows AdjustmentTypeIndex, which is why that setter re-raises this
                // property.
                return $"Warning: prior to making {(AdjustmentTypeIndex == 1 ? "aggregate share adjustments" : "utility adjustments")} to make simulated shares match target shares, it is recommended to consider whether tuning the Exponent to be different from 1.0 could improve predictions for target shares.  Currently, the Exponent is at the default 1.0 setting.";
            }
        }

        private int _adjustmenttypeindex;

        public int AdjustmentTypeIndex
        {
            get
            {
                return _adjustmenttypeindex;
            }
            set
            {
                // Every assignment marks the settings dirty, including the one in Create. Choosing
                // 1 also shows a modal notice, so opening settings stored with the multiplier
                // method shows it immediately.
                _adjustmenttypeindex = value;

                if (_adjustmenttypeindex == 1)
                {
                    MessageBox.Show(
                        "Aggregate Share Adjustment has weaknesses and is provided for legacy purposes only.  Previous software such as SMRT referred to this as the 'External Effect' adjustment.\n\nThese superior methods should be preferred in adjusting for external effects:\n   Product Availability (Multi-store)\n   Product Awareness\n   Utility Adjustment\n\nPlease see the documentation for more information.",
                        SimulatorApp.MessageBoxTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                }

                IsDirty = true;

                // Each of these values is computed from the index, so each needs its own
                // notification.
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ExponentUnchangedWarning));
                RaisePropertyChanged(nameof(ShareAdjustments));
                RaisePropertyChanged(nameof(ExpanderLabel));
                RaisePropertyChanged(nameof(UtilityAdjustmentVisibility));
                RaisePropertyChanged(nameof(ShareMultiplierVisibility));
            }
        }


        /// <summary>
        /// Only index 0 shows the utility column and only index 1 the multiplier column; any other
        /// value hides both.
        /// </summary>
        public Visibility UtilityAdjustmentVisibility
        {
            get
            {
                if (AdjustmentTypeIndex == 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility ShareMultiplierVisibility
        {
            get
            {
                if (AdjustmentTypeIndex == 1)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        private ObservableCollection<ShareAdjustment> _shareadjustments;

        public ObservableCollection<ShareAdjustment> ShareAdjustments
        {
            get
            {
                return _shareadjustments;
            }
            // Replacing the whole list marks the settings dirty; edits to a row's values do not
            // pass through here.
            set
            {
                _shareadjustments = value;
                IsDirty = true;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<ProductTargetShare> ProductTargetShares { get; set; }

        /// <summary>
        /// A plain property with no change notification; the constructor sets it to open.
        /// </summary>
        public bool IsExpanded { get; set; }

        public string ExpanderLabel
        {
            // Any index other than 0 is labelled as multiplier, whereas the visibility properties
            // treat only 1 that way.
            get { return string.Format("Solve for {0} adjustment to match shares", AdjustmentTypeIndex == 0 ? "utility" : "multiplier"); }
        }

        private string _utilityrunlabel = string.Empty;
        private string _errortext = string.Empty;

        public string ErrorText
        {
            get
            {
                return _errortext;
            }

            private set
            {
                _errortext = value;
                RaisePropertyChanged();
            }
        }

        private bool _isdirty;

        public event EventHandler IsDirtyChanged;

        public bool IsDirty
        {
            get
            {
                return _isdirty;
            }
            // Every assignment, changed or not, notifies IsDirtyChanged listeners.
            internal set
            {
                _isdirty = value;
                RaisePropertyChanged();
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private ShareAdjustmentSettingsViewModel()
        {
            IsExpanded = true;
            ErrorText = string.Empty;

            CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
            SolveShareAdjustmentsCommand = new DelegateCommand<Window>(SolveShareAdjustmentsAsync);
        }

        /// <summary>
        /// Scenario and exercise must be non-null, since their settings and options are read at
        /// once. Both the AdjustmentTypeIndex and ShareAdjustments setters set IsDirty, so the
        /// returned view model is always dirty.
        /// </summary>
        public static ShareAdjustmentSettingsViewModel Create(IConjointScenario scenario, IConjointExerciseInfo exercise, IRespondentWeightingProvider weightprovider, string selectedutilityrun, bool isreadonly)
        {
            ShareAdjustmentSettingsViewModel vm = new ShareAdjustmentSettingsViewModel
            {
                _scenario = scenario,
                _exercise = exercise,
                _weightprovider = weightprovider,
                _utilityrunlabel = selectedutilityrun,

                _isreadonly = isreadonly
            };

            // The comparison is exact: an exponent of 1.0 shows the warning, 0.99 does not.
            vm.ShowExponentWarning = vm._scenario.Settings.Exponent == 1;

            var settings = vm._scenario.Settings.ExternalEffectsSettings;

            vm.AdjustmentTypeIndex = settings.ShareAdjustmentMethod == ShareAdjustmentMethod.Multiplier ? 1 : 0;

            // The None row exists only when the exercise's NoneParameter and the scenario's
            // IncludeNoneOption are both true, and it is always last. Example: three options with
            // None give a count of 4, with rows 0 to 2 from the options and row 3 named None.
            bool hasnone = vm._exercise.NoneParameter && vm._scenario.IncludeNoneOption;

            int count = vm._scenario.Options.Count() + (hasnone ? 1 : 0);

            vm.ShareAdjustments = new ObservableCollection<ShareAdjustment>();

            for (int n = 0; n < count; n++)
            {
                string productname = null;

                if (hasnone && n == count - 1)
                {
                    productname = "None";
                }
                else
                {
                    productname = vm._scenario.Options[n].Label;

                    // A blank label falls back to a one-based name, so a blank second option
                    // becomes "Product 2".
                    if (string.IsNullOrWhiteSpace(productname))
                    {
                        productname = $"Product {n + 1}";
                    }
                }

                // Stored arrays are matched by position, not by name. A missing array or index
                // gives the neutral defaults, multiplier 1 and utility 0; for example, a stored
                // multiplier array of length 2 with a count of 4 gives 1 for rows 2 and 3.
                vm.ShareAdjustments.Add(new ShareAdjustment(productname)
                {
                    Multiplier = settings.MultiplierAdjustments == null || n >= settings.MultiplierAdjustments.Length ? 1 : settings.MultiplierAdjustments[n],
                    Utility = settings.UtilityAdjustments == null || n >= settings.UtilityAdjustments.Length ? 0 : settings.UtilityAdjustments[n]
                });
            }

            // Subscribed after the list is filled, so the initial adds do not fire it. It reacts
            // only to rows being added, removed, replaced or moved, not to changes in a row's
            // values.
            vm.ShareAdjustments.CollectionChanged += (sender, args) =>
            {
                vm.IsDirty = true;
            };

            vm.ProductTargetShares = new ObservableCollection<ProductTargetShare>();

            // Repeats the naming rule so target shares line up index for index with
            // ShareAdjustments; the solver loops rely on both lists having the same length.
            for (int n = 0; n < count; n++)
            {
                string productname = null;

                if (hasnone && n == count - 1)
                {
                    productname = "None";
                }
                else
                {
                    productname = vm._scenario.Options[n].Label;

                    if (string.IsNullOrWhiteSpace(productname))
                    {
                        productname = $"Product {n + 1}";
                    }
                }

                // A missing stored target share starts at 0 percent.
                vm.ProductTargetShares.Add(new ProductTargetShare(productname)
                {
                    TargetShare = settings.TargetShares == null || n >= settings.TargetShares.Length ? 0 : settings.TargetShares[n]
                });
            }

            vm.ProductTargetShares.CollectionChanged += (sender, args) =>
            {
                vm.IsDirty = true;
            };

            return vm;
        }

        public DelegateCommand<Window> SolveShareAdjustmentsCommand { private set; get; }

        /// <summary>
        /// This is an async void command handler, so the exception rethrown below surfaces on the
        /// WPF dispatcher rather than reaching a caller. Target shares are entered as percentages;
        /// they are checked, converted to fractions, passed to the calculator, and the results are
        /// written into the rows.
        /// </summary>
        private async void SolveShareAdjustmentsAsync(Window window)
        {
            var sum = ProductTargetShares.Sum(v => v.TargetShare);

            // A total of zero or less cannot be scaled to 100, so solving stops here.
            if (sum <= 0)
            {
                MessageBox.Show(
                    window,
                    "The Target Share Percentages must sum to greater than zero.",
                    SimulatorApp.MessageBoxTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);

                return;
            }

            // Totals within half a point of 100 pass silently, such as 99.6. A total of 99.4 or
            // 101 asks first, and answering No stops without solving.
            if (Math.Abs(sum - 100) > 0.5)
            {
                if (MessageBox.Show(
                        window,
                        "The Target Share Percentages do not sum to 100 %.  If you continue, the Target Share Percentages will be normalized to sum to 100 %.  Would you like to continue?",
                        SimulatorApp.MessageBoxTitle,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }

            IConjointUtilityProvider utilityProvider = null;

            try
            {
                // Loaded before the busy state is set. If this throws, utilityProvider stays null
                // and the finally block has nothing to dispose.
                utilityProvider = await _exercise.UtilityManager.GetRunAsync(_utilityrunlabel);

                UIServices.SetBusyState();

                if (AdjustmentTypeIndex == 0)
                {
                    //Utility
                    double[] targets = ProductTargetShares.Select(v => v.TargetShare / 100).ToArray();

                    // The targets are fractions, so shares of 30, 30 and 40 become 0.3, 0.3 and
                    // 0.4; the scenario's exponent is passed through unchanged.
                    double exponent = _scenario.Settings.Exponent;

                    // Only the utility path shows progress and can be cancelled through the
                    // window's token.
                    Progress.ProgressWindow progressWindow = new Progress.ProgressWindow
                    {
                        Owner = window,
                        Title = "Utility Adjustment"
                    };

                    try
                    {
                        progressWindow.Show();

                        var result = await BRASATEC.Analysis.Simulation.Conjoint.Core.ExternalEffectAdjustmentCalculator.ComputeUtilityAdjustmentAsync(targets, _scenario.Settings.ExternalEffectsSettings.UseMultistore, _scenario, utilityProvider, exponent, _exercise, _weightprovider,
                        GlobalApplicationProperties.AppSettings.CurrentCulture, GlobalApplicationProperties.SimulatorConfiguration,
                        progressWindow.Progress, progressWindow.CancellationToken);

                        // The adjustments are still applied after this notice, so the user keeps
                        // whatever the calculator returned.
                        if (!result.Converged)
                        {
                            MessageBox.Show(
                                window,
                                "The utility adjustment calculation did not converge, and the resulting adjustments may not produce the desired shares.  It may be that a set of adjustments for the desired shares does not exist.",
                                SimulatorApp.MessageBoxTitle,
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
                        }

                        // Assumes result.Adjustments holds at least one value per row. Utility has
                        // no notification of its own, hence the explicit raise.
                        for (int n = 0; n < ShareAdjustments.Count(); n++)
                        {
                            ShareAdjustments[n].Utility = result.Adjustments[n];
                            ShareAdjustments[n].RaisePropertyChanged(nameof(ShareAdjustment.Utility));


                            // Formatting with F2 and parsing back in the same culture rounds the
                            // displayed share to two decimals, so 0.333333 gives 33.33.
                            ProductTargetShares[n].TargetShare = double.Parse((targets[n] * 100).ToString("F2", GlobalApplicationProperties.AppSettings.CurrentCulture), GlobalApplicationProperties.AppSettings.CurrentCulture);
                            ProductTargetShares[n].RaisePropertyChanged(nameof(ProductTargetShare.TargetShare));
                        }
                    }
                    finally
                    {
                        // Hidden in finally so a cancelled or failed run does not leave the
                        // progress window open.
                        progressWindow.Hide();
                    }
                }
                else if (AdjustmentTypeIndex == 1)
                {
                    //Multiplier
                    double[] targets = ProductTargetShares.Select(v => v.TargetShare / 100).ToArray();

                    double exponent = _scenario.Settings.Exponent;
 
                    // The multiplier path takes no progress reporter or cancellation token.
                    double[] adjustments = await BRASATEC.Analysis.Simulation.Conjoint.Core.ExternalEffectAdjustmentCalculator.ComputeMultiplierAdjustmentAsync(targets, _scenario.Settings.ExternalEffectsSettings.UseMultistore, _scenario, utilityProvider, exponent, _exercise, _weightprovider,
                        GlobalApplicationProperties.AppSettings.CurrentCulture, GlobalApplicationProperties.SimulatorConfiguration);

                    for (int n = 0; n < ShareAdjustments.Count(); n++)
                    {
                        ShareAdjustments[n].Multiplier = adjustments[n];
                        ShareAdjustments[n].RaisePropertyChanged(nameof(ShareAdjustment.Multiplier));

                        ProductTargetShares[n].TargetShare = double.Parse((targets[n] * 100).ToString("F2", GlobalApplicationProperties.AppSettings.CurrentCulture), GlobalApplicationProperties.AppSettings.CurrentCulture);
                        ProductTargetShares[n].RaisePropertyChanged(nameof(ProductTargetShare.TargetShare));
                    }
                }

                // Raised without reassigning the lists, so the ShareAdjustments setter and its
                // IsDirty update do not run here.
                RaisePropertyChanged(nameof(ShareAdjustments));
                RaisePropertyChanged(nameof(ProductTargetShares));
            }
            catch (Exception xc)
            {
                // Logs only the message, and the bare rethrow keeps the original stack trace.
                Trace.WriteLine(xc.Message);
                throw;
            }
            finally
            {
                (utilityProvider as IDisposable)?.Dispose();
            }
        }

        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }

        /// <summary>
        /// In read-only mode Save is disabled and ErrorText explains why; the check runs whenever
        /// the command is queried.
        /// </summary>
        private bool CanCloseWindowSave(Window a)
        {
            if (_isreadonly)
            {
                ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }

            return true;
        }

        private void CloseWindowSave(Window window)
        {
            Application.UIServices.SetBusyState();
            window.Close();
        }

        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }

        /// <summary>
        /// Both adjustment arrays are written whichever method is chosen, so switching methods
        /// later keeps the other set of values. An array that is null or the wrong length is
        /// replaced; for example, a stored array of length 3 with 4 rows becomes a new array of 4,
        /// and then every element is filled.
        /// </summary>
        public void FromViewModel(ExternalEffectsSettings settings)
        {
            settings.ShareAdjustmentMethod = AdjustmentTypeIndex == 1 ? ShareAdjustmentMethod.Multiplier
                : ShareAdjustmentMethod.Utility;

            if (settings.MultiplierAdjustments == null || settings.MultiplierAdjustments.Length != ShareAdjustments.Count())
            {
                settings.MultiplierAdjustments = new double[ShareAdjustments.Count()];
            }

            if (settings.UtilityAdjustments == null || settings.UtilityAdjustments.Length != ShareAdjustments.Count())
            {
                settings.UtilityAdjustments = new double[ShareAdjustments.Count()];
            }

            for (int n = 0; n < ShareAdjustments.Count(); n++)
            {
                settings.MultiplierAdjustments[n] = ShareAdjustments[n].Multiplier;
                settings.UtilityAdjustments[n] = ShareAdjustments[n].Utility;
            }

            // Target shares are saved as entered percentages, not as fractions.
            if (settings.TargetShares == null || settings.TargetShares.Length != ProductTargetShares.Count())
            {
                settings.TargetShares = new double[ProductTargetShares.Count()];
            }
            for (int n = 0; n < ProductTargetShares.Count(); n++)
            {
                settings.TargetShares[n] = ProductTargetShares[n].TargetShare;
            }
        }

        private void CloseWindowCancel(Window window)
        {
            // Clearing IsDirty tells listeners to drop the pending change; Save leaves the flag
            // set.
            IsDirty = false;
            window.Close();
        }
    }
}
