/*
 * Backs a dialog that edits an exponent as text, together with a ShareExponent flag. Create fills
 * in the values, formatting the double without scientific notation in the current culture. It then
 * clears IsDirty, because both setters mark the model dirty on every assignment, even when the
 * value is unchanged. The save command is re-evaluated on each Exponent change and writes its
 * reason to ErrorText, and cancel resets IsDirty.
 */
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	using System;
	using System.Windows;
	using Prism.Commands;
	using BRASATEC.Extensions.Core;
	using Prism.Mvvm;
	using BRASATEC.Desktop.Application.Abstractions;

	internal class ExponentViewModel : BindableBase
	{
		private bool _isreadonly;
		private bool _shareexponent = true;
		private string _exponent = "1.0";
		private string _errortext = string.Empty;

		public bool IsDirty { get; private set; }

		public static ExponentViewModel Create(bool shareexponent, double exponent, bool isreadonly)
		{
			// _isreadonly is set directly because it has no property. IsDirty = false comes last,
			// so the two setters before it don't leave the new instance dirty.
			var re = new ExponentViewModel
			{
				_isreadonly = isreadonly,
				ShareExponent = shareexponent,
				Exponent = exponent.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture),
				IsDirty = false
			};
			return re;
		}

		private ExponentViewModel()
		{
			// ObservesProperty re-queries CanCloseWindowSave on each Exponent change, which also
			// refreshes ErrorText.
			CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave).ObservesProperty(() => Exponent);
			CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
		}

		public bool ShareExponent
		{
			get
			{
				return _shareexponent;
			}
			set
			{
				_shareexponent = value;
				IsDirty = true;
				RaisePropertyChanged("ShareExponent");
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
				RaisePropertyChanged("Exponent");
				RaisePropertyChanged("HasExponentValueWarning");
			}
		}

		/// <summary>
		/// A soft warning, separate from validation: it is true for a numeric value below 0.2 or
		/// above 2, such as "2.5" or "0.1". Text that is not a number gives false here and is
		/// caught by the save check instead.
		/// </summary>
		public bool HasExponentValueWarning
		{
			get
			{
				if (Exponent.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture, false))
				{
					var exponentvalue = Convert.ToDouble(Exponent, GlobalApplicationProperties.AppSettings.CurrentCulture);
					if (exponentvalue < .2 || exponentvalue > 2f)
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
				RaisePropertyChanged("ErrorText");
			}
		}

		public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }

		private void CloseWindowSave(Window window)
		{
			window.Close();
		}

		/// <summary>
		/// Checks run in this order: read only, numeric text, then range 0 to 10000 inclusive. A
		/// value like "5" passes here while still showing the warning.
		/// </summary>
		private bool CanCloseWindowSave(object o)
		{
			if (_isreadonly)
			{
				ErrorText = "Settings are read only.  Changes cannot be saved.";
				return false;
			}

			if (string.IsNullOrEmpty(Exponent) || !Exponent.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture, false))
			{
				ErrorText = "Please enter a decimal number for the Exponent (Scale Factor).";
				return false;
			}

			var exponentvalue = Convert.ToDouble(Exponent, GlobalApplicationProperties.AppSettings.CurrentCulture);
			if (exponentvalue < 0 || exponentvalue > 10000)
			{
				ErrorText = "Please enter a value between 0 and 10000.";
				return false;
			}

			ErrorText = string.Empty;
			return true;
		}

		public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }

		private void CloseWindowCancel(Window window)
		{
			// Cancel clears IsDirty, so the edits read as unchanged; save leaves the flag as the
			// setters left it.
			IsDirty = false;
			window.Close();
		}
	}
}
