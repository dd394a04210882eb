/*
 * Edits the result-graph axis limits of one scenario: a minimum and a maximum, each either
 * automatic or fixed. Create reads four values from the exercise's AdditionalSettings under keys
 * prefixed by the scenario label, and ToModel writes them back as invariant-culture strings. The
 * stored limits are fractions shown as percentages, so reading multiplies by 100 and writing
 * divides by 100. Each setter marks IsDirty only when the value actually changes, and both Create
 * and cancel reset it.
 */
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	using System.Globalization;
	using System.Windows;
	using BRASATEC.Desktop.Wpf.Application;
	using BRASATEC.Extensions.Core;
	using BRASATEC.Analysis.Simulation.Conjoint;
	using BRASATEC.Analysis.Simulation;
	using Prism.Mvvm;
	using Prism.Commands;
	using Analysis.Simulation.Conjoint.Abstractions;

	internal class GraphOptionsViewModel : BindableBase
	{
		public bool IsDirty { get; private set; }
		public bool AutoMin
		{
			get
			{
				return _automin;
			}
			set
			{
				if (value != _automin)
				{
					_automin = value;
					IsDirty = true;
					RaisePropertyChanged("AutoMin");
				}
			}
		}

		public double MinimumValue
		{
			get
			{
				return _minimumvalue;
			}
			set
			{
				if (value != _minimumvalue)
				{
					_minimumvalue = value;
					IsDirty = true;
					RaisePropertyChanged("MinimumValue");
				}
			}
		}

		public bool AutoMax
		{
			get
			{
				return _automax;
			}
			set
			{
				if (value != _automax)
				{
					_automax = value;
					IsDirty = true;
					RaisePropertyChanged("AutoMax");
				}
			}
		}

		public double MaximumValue
		{
			get
			{
				return _maximumvalue;
			}
			set
			{
				if (value != _maximumvalue)
				{
					_maximumvalue = value;
					IsDirty = true;
					RaisePropertyChanged("MaximumValue");
				}
			}
		}

		private double _minimumvalue = 0.0;
		private bool _automin = true;
		private bool _automax = true;
		private double _maximumvalue = 1.0;
		private string _errortext = string.Empty;

		public static GraphOptionsViewModel Create(IConjointExerciseInfo exercise, ScenarioViewModel scenariovm)
		{
			// The fallbacks passed in are auto on for both limits, a minimum of 0.0 and a maximum
			// of 1.0, which show as 0 and 100 after scaling. IsDirty = false comes last to undo
			// the marks set by the four property assignments.
			return new GraphOptionsViewModel
				{
					AutoMin = exercise.AdditionalSettings.GetValueAsType(scenariovm.Label + ".ResultGraphMinimumValue.Auto", true),
					MinimumValue = 100.0*exercise.AdditionalSettings.GetValueAsType(scenariovm.Label + ".ResultGraphMinimumValue", 0.0),
					AutoMax = exercise.AdditionalSettings.GetValueAsType(scenariovm.Label + ".ResultGraphMaximumValue.Auto", true),
					MaximumValue = 100.0*exercise.AdditionalSettings.GetValueAsType(scenariovm.Label + ".ResultGraphMaximumValue", 1.0),
					IsDirty = false
				};
		}

		private GraphOptionsViewModel()
		{
			CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave);
			CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
			IsDirty = false;
		}

		public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }

		/// <summary>
		/// Saving only closes the window; writing the values into the settings is left to ToModel.
		/// </summary>
		private void CloseWindowSave(Window window)
		{
			UIServices.SetBusyState();
			window.Close();
		}

		public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }

		private void CloseWindowCancel(Window window)
		{
			IsDirty = false;
			window.Close();
		}

		/// <summary>
		/// The keys must match those read in Create exactly, otherwise the next Create falls back
		/// to the defaults. For example, a MinimumValue of 25 is written as "0.25".
		/// </summary>
		public void ToModel(IConjointExerciseInfo exercise, ScenarioViewModel scenariovm)
		{
			exercise.AdditionalSettings[scenariovm.Label + ".ResultGraphMinimumValue.Auto"] = AutoMin.ToString(CultureInfo.InvariantCulture);
			exercise.AdditionalSettings[scenariovm.Label + ".ResultGraphMinimumValue"] = (MinimumValue/100.0).ToString(CultureInfo.InvariantCulture);
			exercise.AdditionalSettings[scenariovm.Label + ".ResultGraphMaximumValue.Auto"] = AutoMax.ToString(CultureInfo.InvariantCulture);
			exercise.AdditionalSettings[scenariovm.Label + ".ResultGraphMaximumValue"] = (MaximumValue/100.0).ToString(CultureInfo.InvariantCulture);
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
	}
}
