/*
 * Multi-binding converter that decides whether a grid cell is disabled. From a cell presenter and
 * a `CustomInitialPopulationViewModel`, it asks the view model by row index and data-column index.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    class SpecificCellDisableConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any null input means the cell is not disabled.
            if (values.Any(x => x == null)) return false;

            // `values[0]` must be the cell presenter and `values[1]` the view model.
            var cellValuePresenter = values[0] as CellValuePresenter;
            var viewModel = values[1] as CustomInitialPopulationViewModel;

            // The label column is never disabled.
            if (cellValuePresenter.Field.Label == AttributeLevelCellAdornerBehavior.LabelColumnKeyProperty) return false;

            var rowIndex = cellValuePresenter.Record.Index;
            // For example, field 3 is asked about as view-model column 2.
            var colIndex = cellValuePresenter.Field.Index - 1; //LablesColKeys is added so offset it by one

            return viewModel.IsCellDisabled(rowIndex, colIndex);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only.
            throw new NotImplementedException();
        }
    }
}
