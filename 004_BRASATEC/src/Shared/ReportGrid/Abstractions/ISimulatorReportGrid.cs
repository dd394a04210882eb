namespace BRASATEC.Shared.ReportGrid.Abstractions
{
    /// <summary>
    /// A report grid that a spreadsheet simulator is written to: besides values it takes worksheet
    /// formulas, and writing can go back to an earlier tab and cell.
    /// </summary>
    public interface ISimulatorReportGrid : IReportGrid
    {
        /// <summary>
        /// Writes a formula ("=" followed by the expression, with the grid culture's list
        /// separator) to the current cell and moves to the next column. Its result is formatted
        /// as a number of the content type: a percentage for Percent, the grid's precision
        /// otherwise.
        /// </summary>
        void WriteFormula(string formula, ReportGridContentType contentType = ReportGridContentType.Default);

        /// <summary>
        /// Makes the tab of the given title the one written to, at its first cell.
        /// </summary>
        void SetCurrentSheet(string title);

        /// <summary>
        /// Moves to the cell of the given zero-based row and column of the current tab.
        /// </summary>
        void SetPosition(int row, int column);
    }
}
