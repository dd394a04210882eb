/*
 * Builds a SimulationRunInfo from up to three bound values: the parent window, the selected
 * utility run name and, optionally, a user interaction object. If there are more than three
 * values, or the first two are not a Window and a string, it returns Binding.DoNothing so the
 * target keeps its current value.
 */
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Application;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  [ExcludeFromCodeCoverage]
  class SimulationRunInfoConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (values.Length <= 3)
        if (values[0] is Window w)
          if (values[1] is string selectedUtilityRun)
          {
            //If we've been given a selected utility run name, it's a Baseline Scenario
            //Set the selected utility name
            ScenarioViewModel.SimulationRunInfo runInfo = new ScenarioViewModel.SimulationRunInfo()
            {
              ParentWindow = w,
              SelectedUtilityRun = selectedUtilityRun
            };

            // The third value is optional and is attached only when it is an IUserInteraction.
            // Otherwise UserInteraction keeps its default.
            if (values.Length == 3)
              if (values[2] is IUserInteraction interaction)
                runInfo.UserInteraction = interaction;

            return runInfo;
          }

      return Binding.DoNothing;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

  }
}
