/*
 * Backs the sensitivity settings dialog. Create loads the stored sensitivity method and a
 * read-only flag, the view picks a method and reads its explanation, and FromViewModel copies the
 * chosen method back into the settings. Changing the method sets IsDirty, which raises
 * IsDirtyChanged, and cancelling clears it. Save is disabled while the settings are read-only. The
 * two format hints use the culture's list separator so their examples match what the user must
 * type.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class SensitivitySettingsViewModel : BindableBase
    {
        public string RangeFormat
        {
            get
            {
                string rangeformat = "Range(start, end, [increment], [default])";

                // Example: with ";" as the list separator this returns "Range(start; end;
                // [increment]; [default])".
                string separator = GlobalApplicationProperties.AppSettings.CurrentCulture.TextInfo.ListSeparator;

                if (separator != ",")
                {
                    rangeformat = rangeformat.Replace(",", separator);
                }

                return rangeformat;
            }
        }

        public string FormulaComboFormat
        {
            get
            {
                string format = "Formulas can be combined, such as \"1-3,DefaultValue(1)\"";

                string separator = GlobalApplicationProperties.AppSettings.CurrentCulture.TextInfo.ListSeparator;

                if (separator != ",")
                {
                    format = format.Replace(",", separator);
                }

                return format;
            }
        }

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
        public IEnumerable<string> SensitivityModes
        {
            get
            {
                // Lists the description of each SensitivityMethod value, in enum order, for the
                // mode picker.
                return Analysis.EnumerationExtensions.GetValues<SensitivityMethod>().Select(x => x.ToDescription());
            }
        }

        private bool _isreadonly;
        private SensitivityMethod _selectedmode;

        public SensitivityMethod SelectedMode
        {
            get
            {
                return _selectedmode;
            }
            set
            {
                // IsDirty is set only on a real change, but both notifications are raised on every
                // assignment, so the explanation text always refreshes.
                if (_selectedmode != value)
                {
                    _selectedmode = value;
                    IsDirty = true;                    
                }

                RaisePropertyChanged();
                RaisePropertyChanged("SelectedModeExplanation");
            }
        }

        public string SelectedModeExplanation
        {
            get
            {
                // Any value not handled below, including an unset one, falls through to the
                // prompt.
                switch (SelectedMode)
                {
                    case SensitivityMethod.Sequential:
                        {
                            return "The attributes selected are varied one at a time across their levels, for each of the selected products considered one at a time.";
                        }
                    case SensitivityMethod.Parallel:
                        {
                            return "May only be used if two or more products are selected. This method proceeds just like standard mode, except that all selected products are modified in parallel with respect to the sensitivity attribute. In other words, all selected products are set to the first level of the first selected attribute, then all selected products are set to the second level of the first attribute, etc.";
                        }
                    case SensitivityMethod.Exhaustive:
                        {
                            return "May be used only if one product (and one or multiple attributes) or one attribute (together with one or multiple products) is selected. All possible selected product/attribute combinations are varied. Warning: if you select too many products or attributes, it can result in very long run times.";
                        }
                    default:
                        {
                            return "Please select a sensitivity mode.";
                        }
                }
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
            // IsDirtyChanged is raised on every assignment, even when the value does not change.
            private set
            {
                _isdirty = value;
                RaisePropertyChanged();
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private SensitivitySettingsViewModel()
        {
            CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
        }

        public static SensitivitySettingsViewModel Create(SearchEngineSettings settings, bool isreadonly)
        {
            // The initializer goes through the SelectedMode setter. A stored method that differs
            // from the enum's default value therefore leaves IsDirty true right after creation,
            // before anything can subscribe to IsDirtyChanged.
            return new SensitivitySettingsViewModel
            {
                _isreadonly = isreadonly,
                SelectedMode = settings.SensitivityMethod
            };
        }

        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }

        private void CloseWindowSave(Window window)
        {
            Application.UIServices.SetBusyState();
            window.Close();
        }

        private bool CanCloseWindowSave(Window a)
        {
            // Disables Save and shows the reason. The check runs each time the command's state is
            // queried.
            if (_isreadonly)
            {
                ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }

            return true;
        }

        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }

        private void CloseWindowCancel(Window window)
        {
            // Clearing the flag tells listeners the pending change is dropped; Save leaves IsDirty
            // as it is.
            IsDirty = false;
            window.Close();
        }

        public void FromViewModel(SearchEngineSettings settings)
        {
            // Writes only the method and does not check the read-only flag.
            settings.SensitivityMethod = SelectedMode;
        }
    }
}
