/*
 * Handles this report window's UI events. Clicking a pie slice toggles whether it is pulled out.
 * Before the data grid runs a paste, it adds empty rows to the bound collection so that each
 * clipboard line below the active record has a row to land in. A ribbon click commits the record
 * being edited in the grid that is the first child of `_currentPopup`'s parent, if that popup is
 * set.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Infragistics.Controls.Charts;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DataPresenter;
using BRASATEC.Desktop.Wpf.Application;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    public partial class ConjointUtilityReportWindow
    {
        /// <summary>
        /// When set, its parent must be a `Grid` whose first child is the `XamDataGrid` to commit.
        /// </summary>
        private readonly Popup _currentPopup;

        public ConjointUtilityReportWindow()
        {
            InitializeComponent();
          

        }

        private void PieChart_SliceClick(object sender, SliceClickEventArgs e)
        {
            e.IsExploded = !e.IsExploded;
        }

        private void DataPresenterBase_OnExecutingCommand(object sender, ExecutingCommandEventArgs e)
        {
            // Called for every command the grid runs, not only for paste.
            UIServices.SetBusyState();
            if (e.Command == DataPresenterCommands.Paste)
            {
                var source = (XamDataGrid)sender;
                var recordsToPaste = RecordsToPasteInClipboard();
                // Counts the rows below the active one. For example, 10 records with the active
                // index at 6 give 3.
                var extraRowsInGrid = source.Records.Count - 1 - source.ActiveRecord.Index;
                // The active row takes the first line. With 3 rows below it and 5 lines to paste,
                // the loop adds 5-3-1 = 1 row.
                if (extraRowsInGrid < recordsToPaste)
                {
                    //Add rows
                    for (var rowAdded = 1; rowAdded < recordsToPaste - extraRowsInGrid; rowAdded++)
                    {
                        // The grid's `DataSource` must be an `ObservableCollection` of
                        // `BindableDynamicDictionary`, or the cast below throws.
                        var newcompanydata = new BindableDynamicDictionary();
                        ((System.Collections.ObjectModel.ObservableCollection<BindableDynamicDictionary>)source.DataSource).Add(newcompanydata);
                    }
                }
            }
        }

        private int RecordsToPasteInClipboard()
        {
            var clipboard = System.Windows.Clipboard.GetData(System.Windows.DataFormats.Text) as string;
            // Counts line feeds, so three lines that each end in a newline count as 3. A clipboard
            // with no text gives 0.
            return clipboard?.ToCharArray().Count(c => c == '\n') ?? 0;
        }

        private void RibbonClick_OnHandler(object sender, RoutedEventArgs e)
        {
            if (_currentPopup != null)
            {
                var editor = (Grid)_currentPopup.Parent;
                var grid = (XamDataGrid)editor.Children[0];
                grid.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
            }
        }
    }
}
