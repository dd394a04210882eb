using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using BRASATEC.Desktop.Wpf.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for ScenarioView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class ScenarioView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and hands the scenario grid's selection and record events
        /// to the view model; the scenario content and the rest of its behaviour come from bindings.
        /// </summary>
        public ScenarioView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marks the rows of Options that are selected in the grid, which the row commands act on,
        /// and has those commands look again.
        /// </summary>
        private void ScenarioGrid_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            var dataGrid = (XamDataGrid)sender;
            var scenario = (ScenarioViewModel)DataContext;

            var selected = dataGrid.SelectedItems.Records.Select(r => r.Index).ToList();
            for (int i = 0; i < scenario.Options.Count; i++)
            {
                scenario.Options[i].Selected = selected.Contains(i);
            }

            scenario.InsertRowAboveCommand.RaiseCanExecuteChanged();
            scenario.InsertRowBelowCommand.RaiseCanExecuteChanged();
            scenario.DeleteRowCommand.RaiseCanExecuteChanged();
            scenario.MoveRowUpCommand.RaiseCanExecuteChanged();
            scenario.MoveRowDownCommand.RaiseCanExecuteChanged();
        }

        private void ScenarioGrid_RecordAdded(object sender, RecordAddedEventArgs e)
        {
            ((ScenarioViewModel)DataContext).RecordAddedCommand.Execute(new EventToCommandArgs(sender, e, null));
        }

        /// <summary>
        /// The grid removes the rows itself; the view model asks first and trims its per-product
        /// settings. The window is passed as the owner of its question.
        /// </summary>
        private void ScenarioGrid_RecordsDeleting(object sender, RecordsDeletingEventArgs e)
        {
            ((ScenarioViewModel)DataContext).DeleteRowCommand.Execute(new EventToCommandArgs(sender, e, Window.GetWindow(this)));
        }
    }
}
