using System;
using System.ComponentModel;
using System.Drawing;
using FarPoint.Win.Spread;
using BRASATEC.Shared.ReportGrid.Abstractions;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Interface for ReportGrid objects. Provides easy wrappers for some FPSpread methods, and a slightly writer-like method of adding cells to the report.
    /// </summary>
    public interface ISimulationReportGrid : IReportGrid
    {
        #region Public Methods

        /// <summary>
        /// Clears and resets the document.
        /// </summary>
        void Clear();

        /// <summary>
        /// Readies the document for writing, and optionally sets the initial tab title.
        /// </summary>
        /// <param name="strTabTitle">(Optional) The first tab title.</param>
        void BeginWriting(string strTabTitle = "");

        /// <summary>
        /// Gets the numeric precision of the document (10^-n).
        /// </summary>
        int GetPrecision();

        /// <summary>
        /// Writes an object to the current active cell, optionally formats the cell, and advances to the next column.
        /// </summary>
        /// <param name="obj">The object to write in this cell. ToString() will get called in most cases.</param>
        /// <param name="alignment">(Optional) The StringAlignment for the given cell.</param>
        /// <param name="fstyle">(Optional) The font style for the given cell.</param>
        /// <param name="cstyle">(Optional) The ReportCellStyles for the given cell.</param>
        void Write(object obj, StringAlignment alignment = StringAlignment.Near, FontStyle fstyle = FontStyle.Regular, ReportCellStyles cstyle = ReportCellStyles.None);

        /// <summary>
        /// Advances the cursor to the next cell.
        /// </summary>
        void Write();

        /// <summary>
        /// Advances to the next lines shifting the cursor to the first column.
        /// </summary>
        /// <param name="iNumLines">(Optional) The number of lines to advance. Default is 1.</param>
        void LineFeed(int iNumLines = 1);

        /// <summary>
        /// Adds a tab to the list, and optionally sets the tab title.
        /// </summary>
        /// <param name="strTitle">(Optional) The title of the new tab. Default is blank.</param>
        void AddTab(string strTitle = "");

        /// <summary>
        /// Autosizes the last tab, activates the first tab, and sets appropriate viewing settings.
        /// </summary>
        void FinishedWriting();

        #endregion
    }

    /// <summary>
    /// Various styles a Report cell can have.
    /// </summary>
    [Flags]
    public enum ReportCellStyles
    {
        /// <summary>
        /// No special style for the cell
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicates that the remaining cells on this row are merged with this one
        /// </summary>
        [Description("Indicates that the remaining cells on this row are merged with this one")]
        RowCellsMerged = 1,

        /// <summary>
        /// Indicates that the cell should autofit its width (affects the entire column)
        /// </summary>
        [Description("Indicates that the cell should autofit its width (affects the entire column)")]
        AutoWidth = 2,

        /// <summary>
        /// Indicates that the cell should autofit its height (affects the entire row)
        /// </summary>
        [Description("Indicates that the cell should autofit its height (affects the entire row)")]
        AutoHeight = 4,

        /// <summary>
        /// Indicates that the cell should have a border on the right side (e.g. row header)
        /// </summary>
        [Description("Indicates that the cell should have a border on the right side (e.g. row header)")]
        RightBorder = 8,

        /// <summary>
        /// Indicates that the cell should have a border on the bottom (e.g. column header)
        /// </summary>
        [Description("Indicates that the cell should have a border on the bottom (e.g. column header)")]
        BottomBorder = 16,
    }
}
