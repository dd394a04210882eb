using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace BRASATEC.Forms.Controls {
    /// <summary>
    /// Raised when the check box of a column header is clicked
    /// </summary>
    /// <param name="state">The new state of the header check box</param>
    public delegate void DataGridViewCheckBoxHeaderCellClickedHandler(bool state);


    /// <summary>
    /// Column header cell that shows a check box (e.g. to tick or untick all rows)
    /// </summary>
    public class DataGridViewCheckBoxHeaderCell : DataGridViewColumnHeaderCell {
        #region Events
        /// <summary>
        /// Fired when the header check box is clicked, with its new state
        /// </summary>
        public event DataGridViewCheckBoxHeaderCellClickedHandler OnCheckBoxClicked;
        #endregion


        #region Fields
        private bool bChecked = false;
        private Point ptCheckBox;
        private Size szCheckBox;
        private System.Windows.Forms.DataGridView gridOwner;
        #endregion


        #region Properties
        /// <summary>
        /// State of the header check box
        /// </summary>
        public bool Checked {
            get { return bChecked; }
        }
        #endregion


        #region Overrides
        /// <summary>
        /// Paint the header, then the check box centred in it
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState,
            object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
            // The header text is left out; the check box takes its place
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, string.Empty, errorText, cellStyle, advancedBorderStyle, paintParts);
            szCheckBox = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedNormal);
            ptCheckBox = new Point(cellBounds.Location.X + (cellBounds.Width - szCheckBox.Width) / 2, cellBounds.Location.Y + (cellBounds.Height - szCheckBox.Height) / 2);
            CheckBoxRenderer.DrawCheckBox(graphics, ptCheckBox, bChecked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal);
        }


        /// <summary>
        /// Listen to header clicks of the grid the cell is placed in
        /// </summary>
        protected override void OnDataGridViewChanged() {
            base.OnDataGridViewChanged();
            if (gridOwner != null) gridOwner.ColumnHeaderMouseClick -= Grid_ColumnHeaderMouseClick;
            gridOwner = DataGridView;
            if (gridOwner != null) gridOwner.ColumnHeaderMouseClick += Grid_ColumnHeaderMouseClick;
        }
        #endregion


        #region Event handlers
        /// <summary>
        /// Toggle the check box if the click falls on it
        /// </summary>
        private void Grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.ColumnIndex != ColumnIndex) return;
            // The event location is relative to the cell; the check box location is relative to the grid
            Rectangle rectCell = gridOwner.GetCellDisplayRectangle(e.ColumnIndex, -1, false);
            Point ptClick = new Point(rectCell.X + e.X, rectCell.Y + e.Y);
            if (new Rectangle(ptCheckBox, szCheckBox).Contains(ptClick)) {
                bChecked = !bChecked;
                if (OnCheckBoxClicked != null) OnCheckBoxClicked(bChecked);
                gridOwner.InvalidateCell(this);
            }
        }
        #endregion
    }
}
