/*
 * Commits the active record of objectivelimitgrid to the view model as soon as a combo editor's
 * value changes, so a choice takes effect without leaving the row. A one-way converter in the same
 * file turns the objective-limit collection into the string "Visible" when any item uses the
 * Volume objective, and "Collapsed" otherwise.
 */
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for SearchSettingsWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class SearchSettingsWindow : Window
    {
        public SearchSettingsWindow()
        {
            InitializeComponent();
        }
        private void ObjectiveLimitChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Value changes from any other kind of sender are ignored, so only combo editors cause
            // the commit.
            if (!(sender is XamComboEditor))
                return;

            // Push active record into view model 
            objectivelimitgrid.ExecuteCommand(DataPresenterCommands.CommitChangesToActiveRecord);

        }
    }

    [ExcludeFromCodeCoverage]
    internal class ObjectiveLimitsToVolumeInfoVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, any other value type, and an empty collection all skip this branch and fall
            // through to "Collapsed".
            if (value is ObservableCollection<SearchSettingsViewModel.ObjectiveLimitItem> objectiveLimits)
            {
                // Check if any objective limit has the Volume objective function
                if (objectiveLimits.Any(o => o.Objective == BRASATEC.Analysis.Simulation.Conjoint.ObjectiveFunction.Volume))
                {
                    return "Visible";
                }
            }
            return "Collapsed";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way, so a binding that tries to write back through it gets this
            // exception.
            throw new NotSupportedException();
        }
    }
}
