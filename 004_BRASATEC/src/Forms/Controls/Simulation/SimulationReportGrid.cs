/*
 * Wraps a FarPoint spread grid in a WinForms control and drives it like a text writer, with a
 * cursor that moves through the cells. Callers run BeginWriting, then any mix of Write, LineFeed
 * and AddTab, and end with FinishedWriting, which shows the grid. Write fills the active cell,
 * styles it, queues row merges and auto sizes for the current sheet, and then moves the cursor
 * right. The queued merges and sizes are applied only when AddTab leaves a sheet or
 * FinishedWriting closes the last one. The IReportGrid overload turns the generic alignment, font
 * and style flags into the simpler writer's arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using BRASATEC.Data.Simulation;
using BRASATEC.Shared.ReportGrid.Abstractions;

namespace BRASATEC.Forms.Controls.Simulation
{
    /// <summary>
    /// Grid for a SimulationReport. Implements ISimulationReportGrid for use as a SimulationReport grid.
    /// </summary>
    public class SimulationReportGrid : UserControl, ISimulationReportGrid
    {
        private System.ComponentModel.IContainer components = null;
        private FarPoint.Win.Spread.FpSpread gridReport;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            FarPoint.Win.Spread.DefaultFocusIndicatorRenderer focusIndicatorRenderer = new FarPoint.Win.Spread.DefaultFocusIndicatorRenderer();
            FarPoint.Win.Spread.DefaultScrollBarRenderer horizontalScrollBarRenderer = new FarPoint.Win.Spread.DefaultScrollBarRenderer();
            FarPoint.Win.Spread.DefaultScrollBarRenderer verticalScrollBarRenderer = new FarPoint.Win.Spread.DefaultScrollBarRenderer();
            this.gridReport = new FarPoint.Win.Spread.FpSpread();
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).BeginInit();
            this.SuspendLayout();
            // 
            // gridReport
            // 
            this.gridReport.AccessibleDescription = "";
            this.gridReport.AllowUserZoom = false;
            this.gridReport.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.gridReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridReport.FocusRenderer = focusIndicatorRenderer;
            this.gridReport.HorizontalScrollBar.Buttons = new FarPoint.Win.Spread.FpScrollBarButtonCollection("BackwardLineButton,ThumbTrack,ForwardLineButton");
            this.gridReport.HorizontalScrollBar.Name = "";
            this.gridReport.HorizontalScrollBar.Renderer = horizontalScrollBarRenderer;
            this.gridReport.HorizontalScrollBar.TabIndex = 0;
            this.gridReport.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this.gridReport.Location = new System.Drawing.Point(0, 0);
            this.gridReport.Name = "gridReport";
            this.gridReport.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.gridReport.Size = new System.Drawing.Size(500, 400);
            this.gridReport.Skin = FarPoint.Win.Spread.DefaultSpreadSkins.Classic;
            this.gridReport.TabIndex = 0;
            this.gridReport.TabStripInsertTab = false;
            this.gridReport.VerticalScrollBar.Buttons = new FarPoint.Win.Spread.FpScrollBarButtonCollection("BackwardLineButton,ThumbTrack,ForwardLineButton");
            this.gridReport.VerticalScrollBar.Name = "";
            this.gridReport.VerticalScrollBar.Renderer = verticalScrollBarRenderer;
            this.gridReport.VerticalScrollBar.TabIndex = 0;
            this.gridReport.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this.gridReport.Visible = false;
            this.gridReport.VisualStyles = FarPoint.Win.VisualStyles.Off;
            // 
            // SimulationReportGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.Controls.Add(this.gridReport);
            this.Name = "SimulationReportGrid";
            this.Size = new System.Drawing.Size(500, 400);
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).EndInit();
            this.ResumeLayout(false);
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Precision { get; set; }
        /// <summary>
        /// Counts sheets, so each AddTab call adds one.
        /// </summary>
        public int TabCount { get { return gridReport.Sheets.Count; } }

        /// <summary>
        /// Culture used to show the numbers of the report.
        /// </summary>
        private CultureInfo locale = CultureInfo.CurrentCulture;

        /// <summary>
        /// Maps a column index to the widest preferred width seen so far among the AutoWidth cells
        /// on the current sheet.
        /// </summary>
        Dictionary<int, int> dicAutoWidthColumns = new Dictionary<int, int>();
        /// <summary>
        /// Maps a row index to the tallest preferred height seen so far among the AutoHeight cells
        /// on the current sheet.
        /// </summary>
        Dictionary<int, int> dicAutoHeightRows = new Dictionary<int, int>();

        /// <summary>
        /// Row indexes on the current sheet that will be spanned from column 0 across every column.
        /// A row is added once for each RowCellsMerged write, so it can appear more than once.
        /// </summary>
        List<int> lstMergedRows = new List<int>();

        public SimulationReportGrid()
        {
            InitializeComponent();
            // Numbers are shown with two decimals unless the caller sets Precision.
            this.Precision = 2;
        }

        /// <summary>
        /// Sets the culture used to show the numbers of the report.
        /// </summary>
        public void Initialize(CultureInfo locale)
        {
            this.locale = locale;
        }

        public void SaveExcel(string strFile)
        {
            // Saves the grid's sheets as an OOXML workbook.
            gridReport.SaveExcel(strFile, FarPoint.Excel.ExcelSaveFlags.UseOOXMLFormat);
        }

        public void Clear()
        {
            // Unlike AddTab, this leaves the queued merge and size collections as they are.
            gridReport.Sheets.Clear();
        }

        public void BeginWriting(string strTabTitle = "")
        {
            // Cell overflow stays off while writing; FinishedWriting turns it back on.
            gridReport.AllowCellOverflow = false;
            gridReport.Visible = false;
            gridReport.Sheets.Clear();
            // An empty title adds no sheet here, so the caller must call AddTab before the first
            // Write.
            if (!string.IsNullOrEmpty(strTabTitle))
                this.AddTab(strTabTitle);
        }

        public int GetPrecision()
        {
            return this.Precision;
        }

        public void Write(object obj, StringAlignment alignment = StringAlignment.Near, FontStyle fstyle = FontStyle.Regular, ReportCellStyles cstyle = ReportCellStyles.None)
        {
            // The cell is taken before the cursor moves; the Write call at the end moves it.
            FarPoint.Win.Spread.Cell c = gridReport.ActiveSheet.ActiveCell;

            c.Value = obj;
            int iActiveRowIndex = gridReport.ActiveSheet.ActiveRowIndex;
            int iActiveColumnIndex = gridReport.ActiveSheet.ActiveColumnIndex;

            switch (alignment)
            {
                case StringAlignment.Near:
                    c.HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
                    break;
                case StringAlignment.Center:
                    c.HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
                    break;
                case StringAlignment.Far:
                    c.HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Right;
                    break;
            }
            // Builds the font from the grid's own font, with only the requested style changed.
            c.Font = new Font(gridReport.Font, fstyle);

            // Only the row is recorded. The span's width is the sheet's column count when AddTab
            // or FinishedWriting runs, which is one more than the furthest column reached.
            if ((cstyle & ReportCellStyles.RowCellsMerged) == ReportCellStyles.RowCellsMerged)
            {
                lstMergedRows.Add(iActiveRowIndex);
            }

            if ((cstyle & ReportCellStyles.AutoWidth) == ReportCellStyles.AutoWidth)
            {
                // Measured after the value and font are set, so the size reflects this content.
                // For example, widths of 40, 65 and 50 in one column keep 65.
                Size oCellSize = gridReport.ActiveSheet.GetPreferredCellSize(iActiveRowIndex, iActiveColumnIndex);
                if (dicAutoWidthColumns.ContainsKey(iActiveColumnIndex))
                    dicAutoWidthColumns[iActiveColumnIndex] = Math.Max(dicAutoWidthColumns[iActiveColumnIndex], oCellSize.Width);
                else
                    dicAutoWidthColumns[iActiveColumnIndex] = oCellSize.Width;
            }
            if ((cstyle & ReportCellStyles.AutoHeight) == ReportCellStyles.AutoHeight)
            {
                Size oCellSize = gridReport.ActiveSheet.GetPreferredCellSize(iActiveRowIndex, iActiveColumnIndex);
                if (dicAutoHeightRows.ContainsKey(iActiveRowIndex))
                    dicAutoHeightRows[iActiveRowIndex] = Math.Max(dicAutoHeightRows[iActiveRowIndex], oCellSize.Height);
                else
                    dicAutoHeightRows[iActiveRowIndex] = oCellSize.Height;
            }

            bool drawRightBorder = (cstyle & ReportCellStyles.RightBorder) == ReportCellStyles.RightBorder;
            bool drawBottomBorder = (cstyle & ReportCellStyles.BottomBorder) == ReportCellStyles.BottomBorder;

            if (drawRightBorder || drawBottomBorder)
            {
                // Draws only the right and/or bottom edge, never the left or top, and replaces any
                // border the cell already had.
                gridReport.ActiveSheet.ActiveCell.Border = new FarPoint.Win.LineBorder(Color.Black, 1, false, false, drawRightBorder, drawBottomBorder);
            }

            this.Write();
        }

        public void Write()
        {
            // Adds a column only when the cursor is on the last one. For example, ColumnCount 1
            // with the cursor at 0 becomes 2 with the cursor at 1, so there is always a spare
            // column past the cursor.
            if (gridReport.ActiveSheet.ColumnCount == gridReport.ActiveSheet.ActiveColumnIndex + 1)
                gridReport.ActiveSheet.ColumnCount++;

            gridReport.ActiveSheet.ActiveColumnIndex++;

            // Handles pending window messages after each cell, so the form keeps responding during
            // long reports.
            System.Windows.Forms.Application.DoEvents();
        }

        public void LineFeed(int iNumLines = 1)
        {
            // Always adds rows, even if some already exist. For example, LineFeed(2) from row 0
            // raises RowCount from 1 to 3 and puts the cursor at row 2, column 0.
            gridReport.ActiveSheet.RowCount += iNumLines;
            gridReport.ActiveSheet.ActiveRowIndex += iNumLines;
            gridReport.ActiveSheet.ActiveColumnIndex = 0;

            System.Windows.Forms.Application.DoEvents();
        }

        public void AddTab(string strTitle = "")
        {
            // The queued state belongs to the sheet being left, so it must be applied before the
            // new sheet becomes active.
            if (gridReport.ActiveSheet != null)
            {
                foreach (int iRowIndex in lstMergedRows)
                {
                    gridReport.ActiveSheet.AddSpanCell(iRowIndex, 0, 1, gridReport.ActiveSheet.ColumnCount);
                }
                foreach (int iColumn in dicAutoWidthColumns.Keys)
                {
                    gridReport.ActiveSheet.Columns[iColumn].Width = dicAutoWidthColumns[iColumn];
                }
                foreach (int iRow in dicAutoHeightRows.Keys)
                {
                    gridReport.ActiveSheet.Rows[iRow].Height = dicAutoHeightRows[iRow];
                }
            }

            FarPoint.Win.Spread.SheetView sheet = new FarPoint.Win.Spread.SheetView();
            sheet.SheetName = strTitle;
            sheet.DefaultStyle.VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            sheet.GrayAreaBackColor = System.Drawing.SystemColors.AppWorkspace;
            sheet.AutoUpdateNotes = false;
            sheet.AutoCalculation = false;
            sheet.Protect = false;
            gridReport.Sheets.Add(sheet);
            gridReport.ActiveSheet = sheet;
            // Each new sheet starts as a single cell with the cursor at the origin, and Write and
            // LineFeed grow it from there.
            gridReport.ActiveSheet.RowCount = 1;
            gridReport.ActiveSheet.ColumnCount = 1;
            gridReport.ActiveSheet.ActiveRowIndex = 0;
            gridReport.ActiveSheet.ActiveColumnIndex = 0;

            // Cleared after being applied, so the collections describe only the new sheet.
            dicAutoWidthColumns.Clear();
            dicAutoHeightRows.Clear();
            lstMergedRows.Clear();
        }

        #region IReportGrid Members

        public int Row { get { return gridReport.ActiveSheet.ActiveRowIndex; } }
        public int Column { get { return gridReport.ActiveSheet.ActiveColumnIndex; } }

        public void BeginWriting(bool addTab, string title = "")
        {
            // Passing an empty title keeps BeginWriting from adding a tab; a tab is added here
            // only when addTab is true, even if the title is empty.
            this.BeginWriting(string.Empty);
            if (addTab)
                this.AddTab(title);
        }

        /// <summary>
        /// Writes through the writer above. Numbers that are not integers are shown with Precision
        /// decimals, in the culture given to Initialize; font size and colours are not shown.
        /// </summary>
        public void Write(object value, ReportGridContentType contentType = ReportGridContentType.Default, string format = null,
            ReportGridAlignment alignment = ReportGridAlignment.Default, ReportGridCellStyles cellStyles = ReportGridCellStyles.None,
            double? fontSize = null, ReportGridFontStyles fontStyles = ReportGridFontStyles.Default, Color? foreColor = null, Color? backColor = null)
        {
            // Integer types are not included, so they keep the default cell type. The number type
            // is set on the active cell before the inner Write fills it.
            bool isNumber = value is double || value is float || value is decimal;
            if (isNumber)
                gridReport.ActiveSheet.ActiveCell.CellType = new FarPoint.Win.Spread.NumberCellType() { DecimalPlaces = this.Precision, NumberFormat = this.locale.NumberFormat };

            StringAlignment stralign = StringAlignment.Near;
            // Center wins if either the alignment or the AlignCenter flag asks for it. Otherwise
            // Right, or Default with a number, gives Far. For example, a decimal with Default
            // becomes right-aligned, but with AlignCenter it becomes centered.
            if (alignment == ReportGridAlignment.Center || (cellStyles & ReportGridCellStyles.AlignCenter) != 0)
                stralign = StringAlignment.Center;
            else if (alignment == ReportGridAlignment.Right || (alignment == ReportGridAlignment.Default && isNumber))
                stralign = StringAlignment.Far;

            FontStyle fstyle = FontStyle.Regular;
            if ((fontStyles & ReportGridFontStyles.Bold) != 0 || (cellStyles & ReportGridCellStyles.Bold) != 0)
                fstyle |= FontStyle.Bold;
            if ((fontStyles & ReportGridFontStyles.Italic) != 0)
                fstyle |= FontStyle.Italic;

            // Several generic flags collapse here. AutoFit sets width only, ThickBottomBorder
            // becomes a plain bottom border, and Border and CircumscribeCell both give just right
            // and bottom edges.
            ReportCellStyles cstyle = ReportCellStyles.None;
            if ((cellStyles & ReportGridCellStyles.AutoFit) != 0)
                cstyle |= ReportCellStyles.AutoWidth;
            if ((cellStyles & (ReportGridCellStyles.BottomBorder | ReportGridCellStyles.ThickBottomBorder)) != 0)
                cstyle |= ReportCellStyles.BottomBorder;
            if ((cellStyles & (ReportGridCellStyles.Border | ReportGridCellStyles.CircumscribeCell)) != 0)
                cstyle |= ReportCellStyles.RightBorder | ReportCellStyles.BottomBorder;

            this.Write(value, stralign, fstyle, cstyle);
        }

        /// <summary>
        /// A count of zero or less moves nothing.
        /// </summary>
        public void NextColumn(int count = 1)
        {
            for (int i = 0; i < count; i++)
                this.Write();
        }

        public void MergeCells(int row, int column, int rowCount, int columnCount)
        {
            // Spans right away on the active sheet, unlike RowCellsMerged, which waits until the
            // sheet is left.
            gridReport.ActiveSheet.AddSpanCell(row, column, rowCount, columnCount);
        }

        #endregion

        /// <summary>
        /// Repeats AddTab's apply step for the last sheet, which no later AddTab will reach, but
        /// does not clear the collections afterwards.
        /// </summary>
        public void FinishedWriting()
        {
            // Autofit the last tab
            foreach (int iRowIndex in lstMergedRows)
            {
                gridReport.ActiveSheet.AddSpanCell(iRowIndex, 0, 1, gridReport.ActiveSheet.ColumnCount);
            }
            foreach (int iColumn in dicAutoWidthColumns.Keys)
            {
                gridReport.ActiveSheet.Columns[iColumn].Width = dicAutoWidthColumns[iColumn];
            }
            foreach (int iRow in dicAutoHeightRows.Keys)
            {
                gridReport.ActiveSheet.Rows[iRow].Height = dicAutoHeightRows[iRow];
            }

            gridReport.AllowCellOverflow = true;
            // Switches the view back to the first tab before the grid is shown.
            gridReport.ActiveSheetIndex = 0;
            gridReport.Visible = true;
        }
    }
}
