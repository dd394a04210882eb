using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal partial class DemographicsView
    {
        /// <summary>
        /// Loads the XAML; the handlers below hand the respondent grid's selection and active cell to the view model.
        /// </summary>
        public DemographicsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the respondent grid's selected records to the view model, which keeps their
        /// indexes for Delete Respondents.
        /// </summary>
        private void RespondentGrid_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            ((DemographicsViewModel)DataContext).RespondentSelectionChangedCommand.Execute(((XamDataGrid)sender).SelectedItems);
        }

        /// <summary>
        /// The active cell's column is the variable that Delete Variable and Edit in Variable View
        /// act on.
        /// </summary>
        private void RespondentGrid_CellActivated(object sender, CellActivatedEventArgs e)
        {
            ((DemographicsViewModel)DataContext).SelectedRespDataCell = ((XamDataGrid)sender).ActiveCell;
        }
    }
}
