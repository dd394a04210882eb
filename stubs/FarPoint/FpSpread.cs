// Stands in for FarPoint.Win.Spread.FpSpread (FarPoint Spread for Windows Forms): a workbook control that shows
// each sheet as a System.Windows.Forms.DataGridView on a tab page and saves the sheets as an .xlsx file.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace FarPoint.Win.Spread
{
    /// <summary>
    /// A tabbed spreadsheet control.
    /// </summary>
    public class FpSpread : Control, ISupportInitialize
    {
        private readonly TabControl tabSheets = new TabControl();
        private SheetView activeSheet;
        private bool allowCellOverflow;
        private SpreadSkin skin = DefaultSpreadSkins.Classic;
        private ScrollBarPolicy horizontalPolicy = ScrollBarPolicy.AsNeeded;
        private ScrollBarPolicy verticalPolicy = ScrollBarPolicy.AsNeeded;

        public FpSpread()
        {
            this.tabSheets.Dock = DockStyle.Fill;
            this.tabSheets.SelectedIndexChanged += (sender, e) =>
            {
                if (this.tabSheets.SelectedIndex >= 0 && this.tabSheets.SelectedIndex < this.Sheets.Count)
                    this.activeSheet = this.Sheets[this.tabSheets.SelectedIndex];
            };
            this.Controls.Add(this.tabSheets);
            this.Sheets = new SheetViewCollection(this);
            this.HorizontalScrollBar = new SpreadScrollBar();
            this.VerticalScrollBar = new SpreadScrollBar();
        }

        /// <summary>
        /// The sheets, one tab each.
        /// </summary>
        public SheetViewCollection Sheets { get; }

        /// <summary>
        /// The sheet that writing goes to; setting it also shows its tab.
        /// </summary>
        public SheetView ActiveSheet
        {
            get { return this.activeSheet; }
            set
            {
                this.activeSheet = value;
                int idx = this.Sheets.IndexOf(value);
                if (idx >= 0 && idx < this.tabSheets.TabPages.Count)
                    this.tabSheets.SelectedIndex = idx;
            }
        }

        public int ActiveSheetIndex
        {
            get { return this.Sheets.IndexOf(this.activeSheet); }
            set { this.ActiveSheet = this.Sheets[value]; }
        }

        /// <summary>
        /// Whether text runs on into empty cells to its right.
        /// </summary>
        public bool AllowCellOverflow
        {
            get { return this.allowCellOverflow; }
            set
            {
                this.allowCellOverflow = value;
                foreach (SheetView sheet in this.Sheets)
                    sheet.Grid.Invalidate();
            }
        }

        /// <summary>
        /// These settings are only stored and change nothing on screen. In FarPoint Spread they
        /// turn on zooming, split boxes and the tab strip's insert tab, and pick the focus renderer
        /// and visual styles.
        /// </summary>
        public bool AllowUserZoom { get; set; }
        public SplitBoxPolicy ColumnSplitBoxPolicy { get; set; }
        public SplitBoxPolicy RowSplitBoxPolicy { get; set; }
        public DefaultFocusIndicatorRenderer FocusRenderer { get; set; }
        public SpreadScrollBar HorizontalScrollBar { get; }
        public SpreadScrollBar VerticalScrollBar { get; }
        public bool TabStripInsertTab { get; set; }
        public FarPoint.Win.VisualStyles VisualStyles { get; set; }

        public ScrollBarPolicy HorizontalScrollBarPolicy
        {
            get { return this.horizontalPolicy; }
            set { this.horizontalPolicy = value; this.ApplyLook(); }
        }

        public ScrollBarPolicy VerticalScrollBarPolicy
        {
            get { return this.verticalPolicy; }
            set { this.verticalPolicy = value; this.ApplyLook(); }
        }

        public SpreadSkin Skin
        {
            get { return this.skin; }
            set { this.skin = value; this.ApplyLook(); }
        }

        /// <summary>
        /// Writes every sheet into an Office Open XML workbook.
        /// </summary>
        public bool SaveExcel(string fileName, FarPoint.Excel.ExcelSaveFlags saveFlags)
        {
            // The flags are ignored here, so the sheets always go out as an .xlsx workbook through
            // ExcelWriter and true comes back whenever that call returns. FarPoint Spread's
            // SaveExcel reads the flags and writes the older .xls format unless they ask for
            // Office Open XML.
            ExcelWriter.Save(this, fileName);
            return true;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        internal void ApplyLook()
        {
            foreach (SheetView sheet in this.Sheets)
                this.ApplyLook(sheet);
        }

        internal void ApplyLook(SheetView sheet)
        {
            // Always and AsNeeded have the same effect here, because the DataGridView shows a bar
            // only when its content overflows. In FarPoint Spread, Always keeps the bar shown.
            ScrollBars bars = ScrollBars.None;
            if (this.horizontalPolicy != ScrollBarPolicy.Never)
                bars |= ScrollBars.Horizontal;
            if (this.verticalPolicy != ScrollBarPolicy.Never)
                bars |= ScrollBars.Vertical;
            sheet.Grid.ScrollBars = bars;
            if (this.skin != null)
            {
                sheet.Grid.GridColor = this.skin.GridLineColor;
                sheet.Grid.DefaultCellStyle.BackColor = this.skin.BackColor;
                sheet.Grid.ColumnHeadersDefaultCellStyle.BackColor = this.skin.HeaderBackColor;
                sheet.Grid.RowHeadersDefaultCellStyle.BackColor = this.skin.HeaderBackColor;
            }
        }

        internal void SheetAdded(int index, SheetView sheet)
        {
            sheet.Owner = this;
            this.ApplyLook(sheet);
            this.tabSheets.TabPages.Insert(index, sheet.Page);
            if (this.activeSheet == null)
                this.activeSheet = sheet;
        }

        internal void SheetRemoved(SheetView sheet)
        {
            this.tabSheets.TabPages.Remove(sheet.Page);
            sheet.Owner = null;
            if (this.activeSheet == sheet)
                this.activeSheet = this.Sheets.Count > 0 ? this.Sheets[0] : null;
        }
    }

    /// <summary>
    /// The sheets of a spread; adding or removing one adds or removes its tab.
    /// </summary>
    public class SheetViewCollection : Collection<SheetView>
    {
        private readonly FpSpread owner;

        internal SheetViewCollection(FpSpread owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, SheetView item)
        {
            base.InsertItem(index, item);
            this.owner.SheetAdded(index, item);
        }

        protected override void RemoveItem(int index)
        {
            SheetView sheet = this[index];
            base.RemoveItem(index);
            this.owner.SheetRemoved(sheet);
        }

        protected override void ClearItems()
        {
            SheetView[] sheets = new SheetView[this.Count];
            this.CopyTo(sheets, 0);
            base.ClearItems();
            foreach (SheetView sheet in sheets)
                this.owner.SheetRemoved(sheet);
        }

        protected override void SetItem(int index, SheetView item)
        {
            this.RemoveItem(index);
            this.InsertItem(index, item);
        }
    }
}
