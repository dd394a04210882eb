/*
 * Turns a collection of reporting-metrics objective rows into a visibility string for a binding,
 * so the view shows volume information only when it applies.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    class ObjectivesToVolumeInfoVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Volume info shows only when an included row uses the Volume objective; a null, empty or
        /// other-typed value collapses it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var items = value as ObservableCollection<ReportingMetricsViewModel.ObjFuncRowItem>;
            if (items != null)
            {
                // Any() stops at the first row that both targets Volume and is included; a Volume
                // row that is left out does not count.
                if (items.Any(o => o.Objective == ObjectiveFunction.Volume && o.Include))
                {
                    return "Visible";
                }
            }
            return "Collapsed";
        }

        /// <summary>
        /// Only one-way bindings can use this converter; converting a value back throws
        /// NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
