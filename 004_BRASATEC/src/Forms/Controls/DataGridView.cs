using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace BRASATEC.Forms.Controls {
    /// <summary>
    /// Data grid view that can number its rows in the row headers
    /// </summary>
    public class DataGridView : System.Windows.Forms.DataGridView {
        #region Properties
        private bool bShowRowNumbers = false;

        /// <summary>
        /// Show the 1-based row number in each row header
        /// </summary>
        [DefaultValue(false)]
        public bool ShowRowNumbers {
            get { return bShowRowNumbers; }
            set {
                bShowRowNumbers = value;
                Invalidate();
            }
        }
        #endregion


        #region Overrides
        /// <summary>
        /// Draw the row number after the row header is painted
        /// </summary>
        protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e) {
            base.OnRowPostPaint(e);
            if (bShowRowNumbers && RowHeadersVisible) {
                Rectangle rectHeader = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, RowHeadersWidth, e.RowBounds.Height);
                TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(CultureInfo.CurrentCulture), RowHeadersDefaultCellStyle.Font ?? Font, rectHeader, RowHeadersDefaultCellStyle.ForeColor,
                    TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            }
        }
        #endregion
    }
}
