/*
 * Edits the external-effect share adjustments of one conjoint scenario and can solve for the
 * adjustments that reproduce target shares. Create builds two parallel row lists, ShareAdjustments
 * and ProductTargetShares, with one row per scenario option plus a trailing None row when both the
 * exercise and the scenario include it, and fills them from the scenario's stored arrays.
 * AdjustmentTypeIndex chooses between utility adjustment (0) and aggregate multiplier adjustment
 * (1) and drives which columns and texts the window shows. SolveShareAdjustmentsAsync loads the
 * selected utility run, passes the target shares to ExternalEffectAdjustmentCalculator and writes
 * the solved values back into the rows. The save command only closes the window; the caller
 * applies the edited rows through FromViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Progress;
using Prism.Commands;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// A view model for window to view and modify share adjustments settings for a scenario.
    /// </summary>
    internal class ShareAdjustmentSettingsViewModel : ViewModelBase
    {
        private ShareAdjustmentSettingsViewModel()
        {
            this.IsExpanded = true;
            this.ErrorText = string.Empty;
            this.CloseWindowSaveCommand = new BasicCommand(CloseWindowSave, CanCloseWindowSave);
            this.CloseWindowCancelCommand = new BasicCommand(CloseWindowCancel);
            // Typed on Window, so the solve handler receives the owning window and uses it as the
            // owner for its message boxes and progress window.
            this.SolveShareAdjustmentsCommand = new DelegateCommand<Window>(SolveShareAdjustmentsAsync);

        }

        /// <summary>
        /// Creates an instance for the input scenario.
        /// </summary>
        /// <param name="scenario">The scenario.</param>
        /// <param name="exercise">The exercise the scenario belongs to.</param>
        /// <param name="weightprovider">The respondent weighting provider.</param>
        /// <param name="selectedutilityrun">The label of the selected utility run.</param>
        /// <param name="isreadonly">Indicates whether the settings are read only.</param>
        /// <returns>The view model instance.</returns>
        public static ShareAdjustmentSettingsViewModel Create(IConjointScenario scenario, IConjointExerciseInfo exercise, IRespondentWeightingProvider weightprovider, string selectedutilityrun, bool isreadonly)
        {
            var result = new ShareAdjustmentSettingsViewModel
            {
               _scenario = scenario,
               _exercise = exercise,
               _weightprovider = weightprovider,
               _utilityrunlabel = selectedutilityrun,
               _isreadonly = isreadonly
            };
            // The warning shows only while the exponent is exactly 1, the default value named in
            // ExponentUnchangedWarning.
            result.ShowExponentWarning = result._scenario.Settings.Exponent == 1;
            var external = result._scenario.Settings.ExternalEffectsSettings;
            // Assigning through the property runs its setter, so a scenario that already uses
            // Standard shows the informational message box during Create, and IsDirty gets set.
            // Every method other than Standard maps to index 0.
            result.AdjustmentTypeIndex = (external.ShareAdjustmentMethod == ShareAdjustmentMethod.Standard) ? 1 : 0;
            // A None row is added only when the exercise has a None parameter and the scenario
            // includes the None option, and it is always the last row. Example: three options with
            // None give n = 4, with rows 0 to 2 for products and row 3 for None.
            var includenone = result._exercise.NoneParameter && result._scenario.IncludeNoneOption;
            var n = result._scenario.Options.Count() + ((includenone) ? 1 : 0);
            result.ShareAdjustments = new ObservableCollection<ShareAdjustment>();
            for (int x = 0; x < n; x++)
            {
                string label = null;
                if (includenone && x == n - 1)
                {
                    label = "None";
                }
                else
                {
                    label = result._scenario.Options[x].Label;
                    // A blank product label gets a one-based placeholder, so an unlabelled option
                    // at index 1 shows as "Product 2".
                    if (string.IsNullOrWhiteSpace(label))
                    {
                        label = $"Product {x + 1}";
                    }
                }

                // Missing stored values fall back to neutral ones, multiplier 1 and utility 0.
                // With n = 4 and a stored multiplier array of length 2, rows 2 and 3 get a
                // multiplier of 1.
                result.ShareAdjustments.Add(new ShareAdjustment(label)
                {
                     Multiplier = (external.MultiplierAdjustments == null || x >= external.MultiplierAdjustments.Length) ? 1 : external.MultiplierAdjustments[x],
                     Utility = (external.UtilityAdjustments == null || x >= external.UtilityAdjustments.Length) ? 0 : external.UtilityAdjustments[x],                    
                });
            }

            // Attached after the rows are added, so filling the list does not count as an edit.
            // ObservableCollection raises this event only for changes to the list itself, not for
            // edits to a row's values.
            result.ShareAdjustments.CollectionChanged += new NotifyCollectionChangedEventHandler((object sender, NotifyCollectionChangedEventArgs args) =>
            {                
                result.IsDirty = true;
            });

            result.ProductTargetShares = new ObservableCollection<ProductTargetShare>();
            for (int x = 0; x < n; x++)
            {
                string label = null;
                if (includenone && x == n - 1)
                {
                    label = "None";
                }
                else
                {
                    label = result._scenario.Options[x].Label;
                    if (string.IsNullOrWhiteSpace(label))
                    {
                        label = $"Product {x + 1}";
                    }
                }

                // Target shares are kept as percentages, and a missing stored value becomes 0.
                result.ProductTargetShares.Add(new ProductTargetShare(label)
                {
                    TargetShare = (external.TargetShares == null || x >= external.TargetShares.Length) ? 0 : external.TargetShares[x],
                });
            }
            result.ProductTargetShares.CollectionChanged += new NotifyCollectionChangedEventHandler((object sender, NotifyCollectionChangedEventArgs args) =>
            {
                result.IsDirty = true;
            });

            return result;
        }
        
        public bool ShowExponentWarning
        {
            get
            {
                return _showexponentwarning;
            }
            set
            {
                _showexponentwarning = value;
                RaisePropertyChanged(nameof(ShowExponentWarning));
            }
        }

        public string ExponentUnchangedWarning
        {
            get
            {
                // Index 1 names aggregate share adjustments; any other index names utility
                // adjustments.
                var label = AdjustmentTypeIndex == 1 ? "aggregate share adjustments" : "utility adjustments";
                var result = $"Warning: prior to making {label} to make simulated shares match target shares, it is recommended to consider whether tuning the Exponent to be different from 1.0 could improve predictions for target shares.  Currently, the Exponent is at the default 1.0 setting.";
                return result;
            }
        }

        public int AdjustmentTypeIndex
        {
            get
            {
                return _adjustmenttypeindex;
            }
            set
            {
                _adjustmenttypeindex = value;
                // Choosing index 1 shows the informational message box every time the index is set
                // to 1, including when Create restores a Standard scenario.
                if(_adjustmenttypeindex == 1)
                {
                    var msg =
@"Aggregate Share Adjustment has weaknesses and is provided for legacy purposes only.  Previous software such as SMRT referred to this as the 'External Effect' adjustment.

These superior methods should be preferred in adjusting for external effects:
   Product Availability (Multi-store)
   Product Awareness
   Utility Adjustment

Please see the documentation for more information.";
                    MessageBox.Show(msg, SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // Every dependent property is refreshed because the labels, the warning text and
                // the column visibility all derive from this index.
                IsDirty = true;
                RaisePropertyChanged(nameof(AdjustmentTypeIndex));
                RaisePropertyChanged(nameof(ExponentUnchangedWarning));
                RaisePropertyChanged(nameof(ShareAdjustments));
                RaisePropertyChanged(nameof(ExpanderLabel));
                RaisePropertyChanged(nameof(UtilityAdjustmentVisibility));
                RaisePropertyChanged(nameof(ShareMultiplierVisibility));
            } 
        }

        public Visibility UtilityAdjustmentVisibility
        {
            get
            {
                // Only index 0 shows the utility column and only index 1 shows the multiplier
                // column; any other index hides both.
                if(AdjustmentTypeIndex != 0)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility ShareMultiplierVisibility
        {
            get
            {
                if (AdjustmentTypeIndex != 1)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }


        public ObservableCollection<ShareAdjustment> ShareAdjustments
        {
            get
            {
                return _shareadjustments;
            }
            set
            {
                // Replacing the whole list marks the instance dirty and notifies the binding.
                this._shareadjustments = value;
                this.IsDirty = true;
                RaisePropertyChanged(nameof(this.ShareAdjustments));
            }
        }
        
        /// <summary>
        /// A plain auto-property: replacing this list raises no notification. Its rows must line up
        /// index for index with ShareAdjustments, because the solve and save paths walk both lists
        /// with the same index.
        /// </summary>
        public ObservableCollection<ProductTargetShare> ProductTargetShares
        {
            get; 
            set;
        }

        public bool IsExpanded
        {
            get;
            set;
        }

        public string ExpanderLabel
        {
            get
            {
                // Follows the same index rule as ExponentUnchangedWarning: 0 reads "utility" and
                // any other value reads "multiplier".
                var label = AdjustmentTypeIndex == 0 ? "utility" : "multiplier";
                var result = $"Solve for {label} adjustment to match shares";
                return result;
            }
        }
        public string ErrorText
        {
            get
            {
                return this._errortext;
            }
            private set
            {
                this._errortext = value;
                RaisePropertyChanged(nameof(this.ErrorText));
            }
        }

        public event EventHandler IsDirtyChanged;

        public bool IsDirty
        {
            get
            {
                return this._isdirty;
            }

            // Settable from inside the assembly. Each assignment raises both the notification and
            // IsDirtyChanged, even when the value does not change.
            internal set
            {
                this._isdirty = value;
                RaisePropertyChanged(nameof(this.IsDirty));
                this.IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public DelegateCommand<Window> SolveShareAdjustmentsCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Validates the target total, loads the utility run, solves with the method that
        /// AdjustmentTypeIndex selects, then copies the results back row by row. The provider is
        /// fetched before the branch so the finally block can dispose it on every path, failures
        /// included. An index other than 0 or 1 solves nothing, but the provider is still disposed
        /// and the lists are still notified.
        /// </summary>
        private async void SolveShareAdjustmentsAsync(Window window)
        {
            // Targets are percentages at this point, and a total of zero or less stops with a
            // message.
            var targetsum = ProductTargetShares.Sum(v => v.TargetShare);
            if (targetsum <= 0)
            {
                MessageBox.Show(window, "The Target Share Percentages must sum to greater than zero.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A total within 0.5 of 100 passes without a question: 99.6 continues at once, while
            // 99.4 or 150 needs the user's Yes to go on.
            if (Math.Abs(targetsum - 100) > 0.5)
            {
                var result = MessageBox.Show(window, "The Target Share Percentages do not sum to 100 %.  If you continue, the Target Share Percentages will be normalized to sum to 100 %.  Would you like to continue?", SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }

            IConjointUtilityProvider utilityProvider = null;

            try
            {
                utilityProvider = await _exercise.UtilityManager.GetRunAsync(_utilityrunlabel, CancellationToken.None);
                UIServices.SetBusyState();
                if (AdjustmentTypeIndex == 0)
                {
                    // Converts percentages to fractions, so 25 becomes 0.25; this array goes to
                    // the calculator and is also the source of the values written back below.
                    var targets = ProductTargetShares.Select(v => v.TargetShare / 100).ToArray();
                    double exponent = this._scenario.Settings.Exponent;
                    // Only the utility path shows a progress window. Its Progress and
                    // CancellationToken are passed to the calculator.
                    var progressWindow = new ProgressWindow { Owner = window };
                    progressWindow.Title = "Utility Adjustment";
                    try
                    {
                        progressWindow.Show();
                        var utilitysolution = await ExternalEffectAdjustmentCalculator.ComputeUtilityAdjustmentAsync(targets, this._scenario.Settings.ExternalEffectsSettings.UseMultistore, _scenario, utilityProvider, exponent, this._exercise, this._weightprovider, GlobalApplicationProperties.AppSettings.CurrentCulture, GlobalApplicationProperties.SimulatorConfiguration, progressWindow.Progress, progressWindow.CancellationToken);
                        // A result that did not converge is reported, but its adjustments are
                        // still copied into the rows.
                        if (!utilitysolution.Converged)
                        {
                            MessageBox.Show(window, "The utility adjustment calculation did not converge, and the resulting adjustments may not produce the desired shares.  It may be that a set of adjustments for the desired shares does not exist.", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                        // Requires the solution, targets and ProductTargetShares to have at least
                        // as many entries as ShareAdjustments; Create builds both row lists with
                        // the same n. Utility and TargetShare are plain auto-properties, so each
                        // row's change notification is raised by hand.
                        for (int x = 0; x < ShareAdjustments.Count(); x++)
                        {
                            this.ShareAdjustments[x].Utility = utilitysolution.Adjustments[x];
                            this.ShareAdjustments[x].RaisePropertyChanged(nameof(ShareAdjustment.Utility));
                            // Formatting to two decimals and parsing back with the same culture
                            // rounds the shown percentage: a target of 0.333333 becomes 33.33.
                            ProductTargetShares[x].TargetShare = double.Parse((targets[x] * 100).ToString("F2", GlobalApplicationProperties.AppSettings.CurrentCulture), GlobalApplicationProperties.AppSettings.CurrentCulture);
                            ProductTargetShares[x].RaisePropertyChanged(nameof(global::BRASATEC.Windows.Simulation.Conjoint.ProductTargetShare.TargetShare));
                        }
                    }
                    finally
                    {
                        // Hidden in finally, so the progress window goes away after success,
                        // failure or cancellation.
                        progressWindow.Hide();
                    }
                }
                else if (AdjustmentTypeIndex == 1)
                {
                    var targets = ProductTargetShares.Select(v => v.TargetShare / 100).ToArray();
                    double exponent = this._scenario.Settings.Exponent;
                    // The multiplier path shows no progress and passes CancellationToken.None, so
                    // this call gets no cancellation signal.
                    var multipliersolution = await ExternalEffectAdjustmentCalculator.ComputeMultiplierAdjustmentAsync(targets, this._scenario.Settings.ExternalEffectsSettings.UseMultistore, _scenario, utilityProvider, exponent, this._exercise, this._weightprovider, GlobalApplicationProperties.AppSettings.CurrentCulture, GlobalApplicationProperties.SimulatorConfiguration, CancellationToken.None);
                    for (int x = 0; x < ShareAdjustments.Count(); x++)
                    {
                        // Multiplier has no notifying setter either, so the row's notification is
                        // raised here as well.
                        this.ShareAdjustments[x].Multiplier = multipliersolution[x];
                        this.ShareAdjustments[x].RaisePropertyChanged(nameof(ShareAdjustment.Multiplier));
                        ProductTargetShares[x].TargetShare = double.Parse((targets[x] * 100).ToString("F2", GlobalApplicationProperties.AppSettings.CurrentCulture), GlobalApplicationProperties.AppSettings.CurrentCulture);
                        ProductTargetShares[x].RaisePropertyChanged(nameof(global::BRASATEC.Windows.Simulation.Conjoint.ProductTargetShare.TargetShare));
                    }
                }
                // Raised for both lists so that bindings on the collections read them again after
                // the per-row updates.
                RaisePropertyChanged(nameof(ShareAdjustments));
                RaisePropertyChanged(nameof(ProductTargetShares));                
            }
            catch (Exception e)
            {
                // Writes the message to the trace output and rethrows the same exception; the
                // finally block still disposes the provider.
                System.Diagnostics.Trace.WriteLine(e.Message);
                throw;
            }
            finally 
            {
                // The provider is disposed only if it implements IDisposable. It stays null if
                // GetRunAsync threw, and the type test is then false.
                if(utilityProvider is System.IDisposable)
                {
                    (utilityProvider as System.IDisposable).Dispose();
                }
            }
        }

        /// <summary>
        /// Called when the user saves the modifications.
        /// </summary>
        public BasicCommand CloseWindowSaveCommand
        {
            get;
            private set;
        }

        private bool CanCloseWindowSave(object parameter)
        {
            // Works as in SensitivitySettingsViewModel: besides disabling save, a read-only
            // instance writes its message into ErrorText whenever the command state is queried.
            if(this._isreadonly)
            {
                this.ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }

            return true;
        }

        private void CloseWindowSave(object parameter)
        {
            // Closes without writing anything; the caller reads the rows through FromViewModel.
            UIServices.SetBusyState();
            Window window = parameter as Window;

            window?.Close();
        }

        /// <summary>
        /// Called when the user cancels the modifications.
        /// </summary>
        public BasicCommand CloseWindowCancelCommand
        {
            get;
            private set;
        }

        private void CloseWindowCancel(object parameter)
        {
            // Cleared before closing, so IsDirty reads false after a cancel.
            this.IsDirty = false;
            Window window = parameter as Window;

            window?.Close();
        }

        /// <summary>
        /// Applies the ViewModel settings to the input settings.
        /// </summary>
        /// <param name="settings">The settings to update.</param>
        public void FromViewModel(ExternalEffectsSettings settings)
        {
            // Index 1 stores Standard, and every other index stores UtilityAdjustment.
            settings.ShareAdjustmentMethod = (AdjustmentTypeIndex == 1) ? ShareAdjustmentMethod.Standard : ShareAdjustmentMethod.UtilityAdjustment;
            

            // Existing arrays are reused and overwritten in place when their length matches the
            // row count; otherwise a new zero-filled array of that length replaces them. Both the
            // multiplier and the utility values are written whatever the method, so switching
            // methods keeps the other set.
            if (settings.MultiplierAdjustments == null || settings.MultiplierAdjustments.Length != this.ShareAdjustments.Count())
            {
                settings.MultiplierAdjustments = new double[this.ShareAdjustments.Count()];
            }
            if (settings.UtilityAdjustments == null || settings.UtilityAdjustments.Length != this.ShareAdjustments.Count())
            {
                settings.UtilityAdjustments = new double[this.ShareAdjustments.Count()];
            }

            for (int x = 0; x < this.ShareAdjustments.Count(); x++)
            {
                settings.MultiplierAdjustments[x] = this.ShareAdjustments[x].Multiplier;
                settings.UtilityAdjustments[x] = this.ShareAdjustments[x].Utility;
            }

            if (settings.TargetShares == null || settings.TargetShares.Length != this.ProductTargetShares.Count())
            {
                settings.TargetShares = new double[this.ProductTargetShares.Count()];
            }
            // Stored as the percentages the rows show, not as the fractions passed to the
            // calculator.
            for (int x = 0; x < this.ProductTargetShares.Count(); x++)
            {
                settings.TargetShares[x] = this.ProductTargetShares[x].TargetShare;
            }
        }

        /// <summary>
        /// Set once in Create. The solve path reads the scenario settings, the exercise's utility
        /// manager and the weighting provider from these fields.
        /// </summary>
        private IConjointScenario _scenario;
        private IConjointExerciseInfo _exercise;
        private IRespondentWeightingProvider _weightprovider;

        private bool _isreadonly;

        private bool _showexponentwarning;
        private int _adjustmenttypeindex;
        private ObservableCollection<ShareAdjustment> _shareadjustments;        
        /// <summary>
        /// Label of the utility run that GetRunAsync loads when solving.
        /// </summary>
        private string _utilityrunlabel = string.Empty;

        private string _errortext = string.Empty;

        private bool _isdirty;
    }

    /// <summary>
    /// One adjustment row. Multiplier and Utility raise no change notifications themselves, so code
    /// that changes them must call RaisePropertyChanged on the row, as the solve path does.
    /// </summary>
    internal class ShareAdjustment : ViewModelBase
    {
        public ShareAdjustment(string productname)
        {
            this.ProductName = productname;
        }

        private bool _selected = false;

        public string ProductName
        {
            get;
            private set;
        }

        public double Multiplier
        {
            get;
            set;
        }

        public double Utility
        {
            get;
            set;
        }

        public bool Selected
        {
            get
            {
                return this._selected;
            }
            set
            {
                this._selected = value;
                RaisePropertyChanged(nameof(this.Selected));
            }
        }
    }

    /// <summary>
    /// One target-share row, paired by index with a ShareAdjustment row. TargetShare holds a
    /// percentage and, like the adjustment values, raises no notification of its own.
    /// </summary>
    internal class ProductTargetShare : ViewModelBase
    {
        public ProductTargetShare(string productname)
        {
            this.ProductName = productname;
        }

        private bool _selected = false;

        public string ProductName
        {
            get;
            private set;
        }

        public double TargetShare
        {
            get; set;
        }
        
        public bool Selected
        {
            get
            {
                return this._selected;
            }
            set
            {
                this._selected = value;
                RaisePropertyChanged(nameof(this.Selected));
            }
        }
    }
}
