/*
 * Edits a scenario's graph axis bounds, where the minimum and the maximum each have an auto flag
 * and a value. Create reads them from the exercise's AdditionalSettings under keys prefixed with
 * the scenario label, and ToModel writes them back as invariant-culture strings. Stored values are
 * fractions shown as percentages, so 0.25 in the settings appears as 25 and is divided by 100
 * again when written. Setters mark IsDirty only on an actual change; Create resets it afterwards
 * and cancel clears it.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using System;
using System.Globalization;
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class GraphOptionsViewModel : ViewModelBase
    {
        public static GraphOptionsViewModel Create(IConjointExerciseInfo exercise, ScenarioViewModel scenariovm)
        {
            // IsDirty = false comes last because the setters above it mark the model dirty.
            return new GraphOptionsViewModel()
            {
                AutoMin = exercise.AdditionalSettings.GetValueAsType<bool>(scenariovm.Label + ".ResultGraphMinimumValue.Auto", true),
                MinimumValue = exercise.AdditionalSettings.GetValueAsType<double>(scenariovm.Label + ".ResultGraphMinimumValue", 0d) * 100d,
                AutoMax = exercise.AdditionalSettings.GetValueAsType<bool>(scenariovm.Label + ".ResultGraphMaximumValue.Auto", true),
                MaximumValue = exercise.AdditionalSettings.GetValueAsType<double>(scenariovm.Label + ".ResultGraphMaximumValue", 1d) * 100d,
                IsDirty = false,
            };
        }
        /// <summary>
        /// Writes all four keys every time, whatever IsDirty says; for example, MinimumValue 25 is
        /// stored as "0.25".
        /// </summary>
        public void ToModel(IConjointExerciseInfo exercise, ScenarioViewModel scenariovm)
        {
            exercise.AdditionalSettings[scenariovm.Label + ".ResultGraphMinimumValue.Auto"] = AutoMin.ToString(CultureInfo.InvariantCulture);
            exercise.AdditionalSettings[scenariovm.Label + ".ResultGraphMinimumValue"] = (MinimumValue / 100d).ToString(CultureInfo.InvariantCulture);
            exercise.AdditionalSettings[scenariovm.Label + ".ResultGraphMaximumValue.Auto"] = AutoMax.ToString(CultureInfo.InvariantCulture);
            exercise.AdditionalSettings[scenariovm.Label + ".ResultGraphMaximumValue"] = (MaximumValue / 100d).ToString(CultureInfo.InvariantCulture);
        }

        public bool IsDirty { get; private set; }

        private double _minimumvalue = 0;
        private bool _automin = true;
        public bool AutoMin
        {
            get
            {
                return _automin;
            }
            set
            {
                // Assigning the current value neither marks the model dirty nor raises a change
                // notification.
                if (value != _automin)
                {
                    _automin = value;
                    IsDirty = true;
                    this.RaisePropertyChanged(nameof(AutoMin));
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
                    this.RaisePropertyChanged(nameof(MinimumValue));
                }
            }
        }

        /// <summary>
        /// The field default is replaced in Create, which stores 100 times the setting.
        /// </summary>
        private double _maximumvalue = 1d;
        private bool _automax = true;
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
                    this.RaisePropertyChanged(nameof(AutoMax));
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
                    this.RaisePropertyChanged(nameof(MaximumValue));
                }
            }
        }

        /// <summary>
        /// Neither command has a CanExecute check. Save only closes the window, and nothing reaches
        /// the settings until ToModel is called.
        /// </summary>
        public BasicCommand CloseWindowSaveCommand { get; private set; }
        private void CloseWindowSave(object parameter)
        {
            UIServices.SetBusyState();
            Window window = parameter as Window;

            if (window != null)
            {
                window.Close();
            }
        }

        public BasicCommand CloseWindowCancelCommand { get; private set; }
        private void CloseWindowCancel(object parameter)
        {
            // Only IsDirty is reset; the edited values stay on this object.
            IsDirty = false;
            Window window = parameter as Window;

            if (window != null)
            {
                window.Close();
            }
        }

        private string _errortext = String.Empty;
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

        /// <summary>
        /// Private so that instances come from Create.
        /// </summary>
        private GraphOptionsViewModel()
        {
            this.CloseWindowSaveCommand = new BasicCommand(this.CloseWindowSave);
            this.CloseWindowCancelCommand = new BasicCommand(this.CloseWindowCancel);
            this.IsDirty = false;
            return;
        }
    }
}
