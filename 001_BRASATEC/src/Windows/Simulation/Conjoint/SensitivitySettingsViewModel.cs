/*
 * Lets the user pick the sensitivity method for a search-engine settings object and shows a
 * description of the chosen method. Create loads the current method from the settings, and the
 * window binds SensitivityModes for the choices, SelectedMode for the value and
 * SelectedModeExplanation for the text that describes it. The save command only closes the window;
 * the chosen method reaches the settings when the caller later calls FromViewModel, while the
 * cancel command clears IsDirty before closing. A read-only instance disables saving and puts an
 * explanation into ErrorText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// A view model for a window to choose a sensitivity mode for an individual level evaluation.
    /// </summary>
    internal class SensitivitySettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in Create and checked each time the save command asks whether it may run.
        /// </summary>
        private bool _isreadonly;

        private string _errortext = string.Empty;

        private BRASATEC.Analysis.Simulation.Conjoint.Abstractions.SensitivityMethod _selectedmode;

        private bool _isdirty;

        private SensitivitySettingsViewModel()
        {
            CloseWindowSaveCommand = new BasicCommand(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new BasicCommand(CloseWindowCancel);
        }

        /// <summary>
        /// Creates an instance for the input product simulation settings.
        /// </summary>
        /// <param name="settings">The product simulation settings.</param>
        /// <param name="isreadonly">Indicates whether the settings are read only.</param>
        /// <returns>The view model instance.</returns>
        public static SensitivitySettingsViewModel Create(SearchEngineSettings settings, bool isreadonly)
        {
            // The object initializer assigns through the SelectedMode setter, so the dirty check
            // and the change notifications run during construction.
            return new SensitivitySettingsViewModel
            {
                _isreadonly = isreadonly,
                SelectedMode = settings.SensitivityMethod,
            };
        }

        public string RangeFormat
        {
            get
            {
                // Rewrites the sample with the culture's list separator, so with a separator of
                // ";" the text reads "Range(start; end; [increment]; [default])".
                string result = "Range(start, end, [increment], [default])";

                var separator = GlobalApplicationProperties.AppSettings.CurrentCulture.TextInfo.ListSeparator;
                if (separator != ",")
                {
                    result = result.Replace(",", separator);
                }
                return result;
            }
        }

        public string FormulaComboFormat
        {
            get
            {
                // As in RangeFormat, every comma in the text is swapped for the culture's list
                // separator, so the example formula shows the separator that culture uses.
                string result = "Formulas can be combined, such as \"1-3,DefaultValue(1)\"";

                var separator = GlobalApplicationProperties.AppSettings.CurrentCulture.TextInfo.ListSeparator;
                if (separator != ",")
                {
                    result = result.Replace(",", separator);
                }
                return result;

            }
        }

        /// <summary>
        /// Indicates an error to be displayed in the UI.
        /// </summary>
        public string ErrorText
        {
            get
            {
                return _errortext;
            }
            private set
            {
                _errortext = value;
                RaisePropertyChanged(nameof(ErrorText));
            }
        }

        public IEnumerable<string> SensitivityModes
        {
            get 
            { 
                // Yields one display string for each value that EnumerationExtensions.GetValues
                // returns, in that order, each turned into text by ToDescription.
                IEnumerable<string> result = EnumerationExtensions.GetValues<SensitivityMethod>().Select(x => x.ToDescription());
                return result;
            }
        }

        public SensitivityMethod SelectedMode
        {
            get
            {
                return _selectedmode;
            }
            set
            {
                // IsDirty is set only when the method actually changes, but both notifications
                // fire on every assignment, so the explanation text is refreshed together with the
                // mode.
                if (_selectedmode != value)
                {
                    _selectedmode = value;
                    IsDirty = true;
                }
                RaisePropertyChanged(nameof(SelectedMode));
                RaisePropertyChanged(nameof(SelectedModeExplanation));
            }
        }

        public string SelectedModeExplanation
        {
            get
            {
                string result = string.Empty;
                switch (SelectedMode)
                {
                    case SensitivityMethod.Standard:
                        result = @"The attributes selected are varied one at a time across their levels, for each of the selected products considered one at a time.";
                        break;
                    case SensitivityMethod.ParallelModification:
                        result = @"May only be used if two or more products are selected. This method proceeds just like standard mode, except that all selected products are modified in parallel with respect to the sensitivity attribute. In other words, all selected products are set to the first level of the first selected attribute, then all selected products are set to the second level of the first attribute, etc.";
                        break;
                    case SensitivityMethod.Matrix:
                        result = @"May be used only if one product (and one or multiple attributes) or one attribute (together with one or multiple products) is selected. All possible selected product/attribute combinations are varied. Warning: if you select too many products or attributes, it can result in very long run times.";
                        break;
                    // Any value other than the three handled methods falls back to a prompt.
                    default:
                        result = "Please select a sensitivity mode.";
                        break;
                }
                return result;
            }
        }

        public event EventHandler IsDirtyChanged;

        public bool IsDirty
        {
            get
            {
                return _isdirty;
            }

            // Each assignment raises both the property notification and IsDirtyChanged, even when
            // the value does not change.
            private set
            {
                _isdirty = value;
                RaisePropertyChanged(nameof(this.IsDirty));
                this.IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public BasicCommand CloseWindowSaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Closes the window without writing anything back; a parameter that is not a Window is
        /// ignored.
        /// </summary>
        private void CloseWindowSave(object parameter)
        {
            UIServices.SetBusyState();

            Window window = parameter as Window;

            window?.Close();
        }

        private bool CanCloseWindowSave(object parameter)
        {
            // Besides disabling the command, a read-only instance writes its message into
            // ErrorText each time the command's state is queried; nothing in this class clears it
            // again.
            if (this._isreadonly)
            {
                this.ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }

            return true;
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
            // Cleared before closing, so after a cancel IsDirty reads false whatever was selected.
            this.IsDirty = false;

            Window window = parameter as Window;

            window?.Close();
        }

        /// <summary>
        /// Applies the ViewModel settings to the input settings.
        /// </summary>
        /// <param name="settings">The settings to update.</param>
        public void FromViewModel(SearchEngineSettings settings)
        {
            // Copies only the method and changes the passed settings object in place.
            settings.SensitivityMethod = this.SelectedMode;
        }
    }
}
