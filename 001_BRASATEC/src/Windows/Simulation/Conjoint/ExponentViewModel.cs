/*
 * Backs a dialog for editing a scale-factor exponent and whether it is shared. The exponent is
 * held as text in the application's current culture. Create fills the fields and then resets
 * IsDirty, because the property setters mark it dirty. Save is enabled only when the dialog is not
 * read-only and the text parses to a number from 0 to 10000, and the check writes the reason to
 * ErrorText. Cancel clears IsDirty. A value outside 0.2 to 2 raises a warning but still saves.
 */
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using System;
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class ExponentViewModel : ViewModelBase
    {
        private bool _isreadonly = false;
        private bool _shareexponent = true;
        private string _exponent = "1.0";
        private string _errortext = String.Empty;

        private ExponentViewModel()
        {
            this.CloseWindowSaveCommand = new BasicCommand(this.CloseWindowSave, this.CanCloseWindowSave);
            this.CloseWindowCancelCommand = new BasicCommand(this.CloseWindowCancel);
            return;
        }

        /// <summary>
        /// The exponent is formatted with the same current culture that the checks below use to
        /// parse it back. IsDirty = false must stay last, after the setters that set it to true.
        /// </summary>
        public static ExponentViewModel Create(bool shareexponent, double exponent, bool isreadonly)
        {
            return new ExponentViewModel()
            {
                _isreadonly = isreadonly,
                ShareExponent = shareexponent,
                Exponent = exponent.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture),
                IsDirty = false
            };
        }

        public bool IsDirty { get; private set; } = false;

        public bool ShareExponent
        {
            get
            {
                return _shareexponent;
            }
            set
            {
                _shareexponent = value;
                // Any assignment marks the model dirty, even one with the same value.
                IsDirty = true;
                this.RaisePropertyChanged(nameof(ShareExponent));
            }
        }
        public string Exponent
        {
            get
            {
                return _exponent;
            }
            set
            {
                _exponent = value;
                IsDirty = true;
                this.RaisePropertyChanged(nameof(Exponent));
                // HasExponentValueWarning depends on Exponent, so its change is announced together
                // with Exponent's.
                this.RaisePropertyChanged(nameof(HasExponentValueWarning));
            }
        }
        public bool HasExponentValueWarning
        {
            get
            {
                // Text that is not a number gives no warning here; the save check reports it
                // instead. For example, "0.1" and "2.5" warn, while "1.0" and "2" do not.
                if (Exponent.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
                {
                    var d = Convert.ToDouble(Exponent, GlobalApplicationProperties.AppSettings.CurrentCulture);
                    if (d < 0.2 || d > 2)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public string ErrorText
        {
            get
            {
                return _errortext;
            }
            set
            {
                _errortext = value;
                this.RaisePropertyChanged(nameof(ErrorText));
            }
        }

        public BasicCommand CloseWindowSaveCommand { get; private set; }
        /// <summary>
        /// Save only closes the window; the edited values and IsDirty stay as they are.
        /// </summary>
        private void CloseWindowSave(object parameter)
        {
            Window window = parameter as Window;

            if (window != null)
            {
                window.Close();
            }
        }
        private bool CanCloseWindowSave(object parameter)
        {
            // Read-only is checked first, so it blocks saving even when the value is valid.
            if (_isreadonly)
            {
                ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }
            else if (String.IsNullOrEmpty(Exponent) || !Exponent.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
            {
                ErrorText = "Please enter a decimal number for the Exponent (Scale Factor).";
                return false;
            }
            var d = Convert.ToDouble(Exponent, GlobalApplicationProperties.AppSettings.CurrentCulture);
            // For example, "-1" and "20000" fail here, while "0" and "10000" pass.
            if (d < 0 || d > 10000)
            {
                ErrorText = "Please enter a value between 0 and 10000.";
                return false;
            }
            ErrorText = string.Empty;
            return true;
        }

        public BasicCommand CloseWindowCancelCommand { get; private set; }
        private void CloseWindowCancel(object parameter)
        {
            // Cancel reports no change through IsDirty, but the edited values are not reverted.
            IsDirty = false;
            Window window = parameter as Window;

            if (window != null)
            {
                window.Close();
            }
        }
    }
}
