/*
 * A dialog view model for picking the currency locale. Create seeds it from a culture name, and
 * AvailableLocales lists every specific culture sorted by its currency label. Setting Locale marks
 * the model dirty and raises IsDirtyChanged. OK closes the window with IsDirty unchanged, while
 * Cancel clears IsDirty first, so after closing IsDirty tells the caller whether a new locale was
 * chosen and kept.
 */
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Desktop.Wpf.Application;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class CustomCurrencyOptionViewModel : BindableBase
    {
        private CustomCurrencyOptionViewModel()
        {
            // Commands
            this.CloseWindowOKCommand = new DelegateCommand<Window>(this.CloseWindowOK);
            this.CloseWindowCancelCommand = new DelegateCommand<Window>(this.CloseWindowCancel);
        }

        public static CustomCurrencyOptionViewModel Create(string selectedlocale)
        {
            // Writes the backing field directly so that the starting locale does not set IsDirty.
            var viewModel = new CustomCurrencyOptionViewModel {_locale = new CultureInfo(selectedlocale) };
            return viewModel;
        }

        /// <summary>
        /// Recomputed on every read: all specific cultures are fetched again and FormatDisplay runs
        /// for each one to sort them.
        /// </summary>
        public IEnumerable<CultureInfo> AvailableLocales => CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(x => CurrencyDisplayFormatter.FormatDisplay(x));

        private CultureInfo _locale;

        public CultureInfo Locale
        {
            get { return _locale; }
            // Any assignment marks the model dirty, even one that repeats the current locale.
            set
            {
                this._locale = value;
                this.IsDirty = true;
                this.RaisePropertyChanged(nameof(Locale));
            }
        }

        private bool _isdirty;

        public event EventHandler IsDirtyChanged;

        public bool IsDirty
        {
            get { return _isdirty; }
            // Each assignment raises PropertyChanged and IsDirtyChanged, whether or not the value
            // changed.
            internal set
            {
                this._isdirty = value;
                this.RaisePropertyChanged(nameof(IsDirty));
                this.IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string ErrorText { get; private set; }

        public DelegateCommand<Window> CloseWindowOKCommand { get; private set; }

        private void CloseWindowOK(Window window)
        {
            UIServices.SetBusyState();

            window.Close();
        }

        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }

        private void CloseWindowCancel(Window window)
        {
            // Clearing IsDirty tells the caller to discard any locale picked in the dialog.
            this.IsDirty = false;
            window.Close();
        }
    }
}
