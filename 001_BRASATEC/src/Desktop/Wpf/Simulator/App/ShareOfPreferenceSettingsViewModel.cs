/*
 * Backs a dialog for share-of-preference settings: it loads a SoPSettings value plus a share flag,
 * tracks edits through IsDirty, validates the product limit through IDataErrorInfo, and closes the
 * window via save or cancel commands. The save command re-checks whether it can run whenever
 * ProductLimitText or UseProductLimit changes, and that check calls the indexer, which rewrites
 * ErrorText as a side effect.
 */
using System.ComponentModel;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Desktop.Wpf.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class ShareOfPreferenceSettingsViewModel : BindableBase, IDataErrorInfo
    {
        private readonly bool _isreadonly;
        private bool _sharesettings = true;
        private bool _useproductlimit;
        private string _errortext = string.Empty;

        public bool ShareSettings
        {
            get { return _sharesettings; }
            set
            {
                if (SetProperty(ref _sharesettings, value))
                    IsDirty = true;
            }
        }

        public bool UseProductLimit
        {
            get { return _useproductlimit; }
            set
            {
                if (SetProperty(ref _useproductlimit, value))
                    IsDirty = true;
            }
        }

        public int ProductLimit { get; private set; } = 2;
        public string ProductLimitText
        {
            get { return ProductLimit.ToString(); }
            set
            {
                int newvalue;
                // Text that does not parse stores 0, so "abc" reads back as "0" and fails
                // validation once the limit is enabled.
                if (int.TryParse(value, out newvalue))
                {
                    ProductLimit = newvalue;
                }
                else
                {
                    ProductLimit = 0;
                }

                RaisePropertyChanged(nameof(ProductLimitText));
                IsDirty = true;
            }
        }

        public string ErrorText
        {
            get { return _errortext; }
            private set { SetProperty(ref _errortext, value); }
        }

        public bool IsDirty { get; private set; }

        private ShareOfPreferenceSettingsViewModel()
        {
            CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);

            CloseWindowSaveCommand.ObservesProperty(() => ProductLimitText);
            CloseWindowSaveCommand.ObservesProperty(() => UseProductLimit);

            // Setting the commands up above does not mark the model dirty, but this makes the
            // starting state explicit.
            IsDirty = false;
        }
        public ShareOfPreferenceSettingsViewModel(ShareOfPreferenceMethod.SoPSettings settings, bool sharesettings, bool isreadonly) : this()
        {
            ShareSettings = sharesettings;
            _isreadonly = isreadonly;
            UseProductLimit = settings.UseProductLimit;
            ProductLimitText = settings.ProductLimit.ToString();
            // The property setters above each set IsDirty while loading, so it is cleared here to
            // count only user edits.
            IsDirty = false;
        }

        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }
        private void CloseWindowSave(Window window)
        {
            UIServices.SetBusyState();
            window?.Close();
        }
        /// <summary>
        /// Example: with editing allowed and the limit on, text "0" parses to 0, which is below 1,
        /// so the indexer returns a message and saving stays disabled. When read-only, the message
        /// here is shown instead and validation is skipped.
        /// </summary>
        private bool CanCloseWindowSave(Window window)
        {
            ErrorText = null;
            if (_isreadonly)
            {
                ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }
            return !UseProductLimit || this["ProductLimitText"] == null;
        }

        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }
        private void CloseWindowCancel(Window window)
        {
            // Cancel discards the edit state, so IsDirty reports no pending changes after the
            // window closes.
            IsDirty = false;
            window?.Close();
        }


        #region IDataErrorInfo Members

        public string Error
        {
            get { return ErrorText; }
        }

        public string this[string property]
        {
            get
            {
                // Cleared on every query so a message from an earlier check does not linger once
                // the value becomes valid.
                ErrorText = string.Empty;

                if (property == nameof(ProductLimitText))
                {
                    int productlimit;
                    bool valid = int.TryParse(ProductLimitText, out productlimit);
                    // The limit is checked only while it is enabled, so invalid text is accepted
                    // when UseProductLimit is false.
                    if (UseProductLimit)
                    {
                        if (!valid || productlimit < 1)
                        {
                            ErrorText = "The product limit must be at least 1.";
                        }
                    }
                }

                if (!string.IsNullOrEmpty(ErrorText))
                {
                    return ErrorText;
                }

                return null;
            }
        }
        #endregion IDataErrorInfo Members
    }
}
