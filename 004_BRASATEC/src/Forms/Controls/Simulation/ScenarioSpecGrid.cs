/*
 * WinForms control that pairs a grid, with one column per project variable, with a list of the
 * levels of the variable whose column holds the current cell. Initialize must run before any cell
 * events, since the handlers read the provider it stores. Cell edits are reported through
 * ValueChanged as row, column and value, with a text label turned into its numeric option value.
 * Double-clicking a level in the list writes it into the current cell and raises ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BRASATEC.Data;
using BRASATEC.Data.Simulation;

namespace BRASATEC.Forms.Controls.Simulation
{
    public class ScenarioSpecGrid : UserControl
    {
        /// <summary>
        /// Arguments are row first, then column.
        /// </summary>
        public delegate void ValueChangedHandler(int r, int c, object value);
        public event ValueChangedHandler ValueChanged;

        /// <summary>
        /// Subscriptions are forwarded to the inner grid, so handlers receive its data errors
        /// directly.
        /// </summary>
        public event DataGridViewDataErrorEventHandler DataError
        {
            add { gridOptions.DataError += value; }
            remove { gridOptions.DataError -= value; }
        }

        private IProjectDataProvider Provider;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.SplitContainer splitLevelValueView;
        private System.Windows.Forms.ListView lvLevelValues;
        private System.Windows.Forms.ColumnHeader columnLevel;
        private System.Windows.Forms.ColumnHeader columnLabel;
        private System.Windows.Forms.ColumnHeader columnValue;
        private DataGridView gridOptions;

        [DefaultValue(100)]
        public int RowCount
        {
            set { gridOptions.RowCount = value; }
            get { return gridOptions.RowCount; }
        }

        [DefaultValue(true)]
        public bool ShowRowHeader
        {
            set { gridOptions.RowHeadersVisible = value; }
            get { return gridOptions.RowHeadersVisible; }
        }

        public int SplitterDistance
        {
            get { return splitLevelValueView.SplitterDistance; }
            set { splitLevelValueView.SplitterDistance = value; }
        }

        public object this[int r, int c]
        {
            // Row comes first here, but the DataGridView indexer takes the column first, hence the
            // swap.
            get { return gridOptions[c, r].Value; }
            set { gridOptions[c, r].Value = value; }
        }

        public ScenarioSpecGrid()
        {
            InitializeComponent();

            // Sets the same 100 rows that DefaultValue advertises to the designer.
            RowCount = 100;
            ShowRowHeader = true;
        }

        public void Initialize(IProjectDataProvider data)
        {
            Provider = data;
            // Grid column c is treated as provider variable c in every handler below.
            string[] labels = data.VariableLabels.ToArray();
            VariableDataType[] types = data.VariableTypes.ToArray();

            // Removes existing columns so that a repeated Initialize rebuilds them from scratch.
            gridOptions.ColumnCount = 0;
            
            for (int c = 0; c < labels.Length; c++)
            {
                switch (types[c])
                {
                    case VariableDataType.Text:
                        DataGridViewComboBoxColumn comboColumn = new DataGridViewComboBoxColumn();

                        comboColumn.HeaderText = labels[c];
                        // The header-preferred width is clamped to 100..150 pixels: 80 becomes
                        // 100, and 200 becomes 150.
                        comboColumn.Width = Math.Max(Math.Min(comboColumn.GetPreferredWidth(DataGridViewAutoSizeColumnMode.ColumnHeader, true), 150), 100);
                        comboColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        comboColumn.Items.AddRange( data.GetOptionLabels(c).ToArray() );
                        // Users can't edit these cells directly; values come from the level list
                        // or the indexer.
                        comboColumn.ReadOnly = true;

                        gridOptions.Columns.Add(comboColumn);
                        break;

                    case VariableDataType.Numeric:
                    case VariableDataType.User_Entered:
                        DataGridViewScenarioSpecColumn textColumn = new DataGridViewScenarioSpecColumn();

                        textColumn.HeaderText = labels[c];
                        textColumn.Width = Math.Max(Math.Min(textColumn.GetPreferredWidth(DataGridViewAutoSizeColumnMode.ColumnHeader, true), 150), 100);
                        textColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

                        gridOptions.Columns.Add(textColumn);
                        break;
                }
            }

            // The handler ignores its arguments; calling it fills the level list for the current
            // cell after the columns are rebuilt.
            gridOptions_CurrentCellChanged(this, null);
        }

        private void gridOptions_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // emit ValueChanged event
            if (ValueChanged != null)
            {
                // A DBNull cell is reported as 0.0.
                if ( DBNull.Value.Equals( gridOptions[e.ColumnIndex, e.RowIndex].Value) )
                {
                    ValueChanged(e.RowIndex, e.ColumnIndex, 0.0);
                }
                else
                {
                    int c = e.ColumnIndex;
                    if (Provider.GetVariableType(c) == VariableDataType.Text)
                    {
                        List<string> options = Provider.GetOptionLabels(c).ToList();
                        // The label's position among the option labels is the option index: a
                        // label at position 2 yields GetOptionValue(c, 2).
                        double value = Provider.GetOptionValue(c, options.IndexOf(Convert.ToString(gridOptions[e.ColumnIndex, e.RowIndex].Value)));
                        ValueChanged(e.RowIndex, c, value);
                    }
                    else
                    {
                        ValueChanged(e.RowIndex, c, gridOptions[e.ColumnIndex, e.RowIndex].Value );
                    }
                }
            }
        }

        private void gridOptions_CurrentCellChanged(object sender, EventArgs e)
        {
            // Cleared first so the list stays empty in design mode or when there is no current
            // cell.
            lvLevelValues.Items.Clear();

            if (DesignMode)
            {
                // this makes the designers load more properly
                return;
            }

            // X is the column; -1 means there is no current cell.
            int c = gridOptions.CurrentCellAddress.X;
            if (c == -1)
            {
                return;
            }

            if (Provider.GetVariableType(c) != VariableDataType.User_Entered)
            {
                string[] labels = Provider.GetOptionLabels(c).ToArray();
                double[] values = Provider.GetOptionValues(c).ToArray();

                for (int idx = 0; idx < labels.Length; idx++)
                {
                    // Levels are shown 1-based, while option indices stay 0-based.
                    ListViewItem item = new ListViewItem(new string[] { string.Format("{0}", idx + 1), labels[idx], values[idx].ToString() });
                    lvLevelValues.Items.Add(item);
                }
            }
            else
            {
                lvLevelValues.Items.Add(new ListViewItem(new string[] { "", "Not available for user-specified variables", "" }));
            }
        }

        private void lvLevelValues_DoubleClick(object sender, EventArgs e)
        {
            int c = gridOptions.CurrentCellAddress.X;
            // Needs a current column and exactly one selected level; user-entered columns show
            // only a placeholder row, so they are skipped.
            if (c >= 0 && Provider.GetVariableType(c) != VariableDataType.User_Entered && lvLevelValues.SelectedIndices.Count == 1)
            {
                double value = Provider.GetOptionValue(c, lvLevelValues.SelectedIndices[0]);
                // Text cells receive the label, matching the combo items, and other cells the
                // number; ValueChanged always gets the number.
                gridOptions.CurrentCell.Value = Provider.GetVariableType(c) == VariableDataType.Text ? (object)Provider.GetOptionLabels(c).ElementAt(lvLevelValues.SelectedIndices[0]) : value;
                if (ValueChanged != null)
                {
                    ValueChanged(gridOptions.CurrentCellAddress.Y, gridOptions.CurrentCellAddress.X, value);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid sits on top and the level list in the fixed-height bottom panel; selection is
        /// single-cell and users can't add or delete rows, so rows come only from RowCount.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitLevelValueView = new System.Windows.Forms.SplitContainer();
            this.lvLevelValues = new System.Windows.Forms.ListView();
            this.columnLevel = new System.Windows.Forms.ColumnHeader();
            this.columnLabel = new System.Windows.Forms.ColumnHeader();
            this.columnValue = new System.Windows.Forms.ColumnHeader();
            this.gridOptions = new DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.splitLevelValueView)).BeginInit();
            this.splitLevelValueView.Panel1.SuspendLayout();
            this.splitLevelValueView.Panel2.SuspendLayout();
            this.splitLevelValueView.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridOptions)).BeginInit();
            this.SuspendLayout();
            // 
            // splitLevelValueView
            // 
            this.splitLevelValueView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitLevelValueView.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitLevelValueView.Location = new System.Drawing.Point(0, 0);
            this.splitLevelValueView.Name = "splitLevelValueView";
            this.splitLevelValueView.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitLevelValueView.Panel1.Controls.Add(this.gridOptions);
            this.splitLevelValueView.Panel1MinSize = 75;
            this.splitLevelValueView.Panel2.Controls.Add(this.lvLevelValues);
            this.splitLevelValueView.Panel2MinSize = 50;
            this.splitLevelValueView.Size = new System.Drawing.Size(800, 500);
            this.splitLevelValueView.SplitterDistance = 350;
            this.splitLevelValueView.TabIndex = 1;
            // 
            // lvLevelValues
            // 
            this.lvLevelValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnLevel,
            this.columnLabel,
            this.columnValue});
            this.lvLevelValues.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvLevelValues.FullRowSelect = true;
            this.lvLevelValues.Location = new System.Drawing.Point(0, 0);
            this.lvLevelValues.Name = "lvLevelValues";
            this.lvLevelValues.Size = new System.Drawing.Size(800, 146);
            this.lvLevelValues.TabIndex = 0;
            this.lvLevelValues.UseCompatibleStateImageBehavior = false;
            this.lvLevelValues.View = System.Windows.Forms.View.Details;
            this.lvLevelValues.DoubleClick += new System.EventHandler(this.lvLevelValues_DoubleClick);
            // 
            // columnLevel
            // 
            this.columnLevel.Text = "Level";
            this.columnLevel.Width = 40;
            // 
            // columnLabel
            // 
            this.columnLabel.Text = "Label";
            this.columnLabel.Width = 300;
            // 
            // columnValue
            // 
            this.columnValue.Text = "Value";
            this.columnValue.Width = 100;
            // 
            // gridOptions
            // 
            this.gridOptions.AllowUserToAddRows = false;
            this.gridOptions.AllowUserToDeleteRows = false;
            this.gridOptions.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.gridOptions.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridOptions.GridColor = System.Drawing.SystemColors.Control;
            this.gridOptions.Location = new System.Drawing.Point(0, 0);
            this.gridOptions.MultiSelect = false;
            this.gridOptions.Name = "gridOptions";
            this.gridOptions.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.gridOptions.ShowEditingIcon = false;
            this.gridOptions.ShowRowNumbers = false;
            this.gridOptions.Size = new System.Drawing.Size(800, 350);
            this.gridOptions.TabIndex = 0;
            this.gridOptions.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridOptions_CellValueChanged);
            this.gridOptions.CurrentCellChanged += new System.EventHandler(this.gridOptions_CurrentCellChanged);
            // 
            // ScenarioSpecGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.splitLevelValueView);
            this.Name = "ScenarioSpecGrid";
            this.Size = new System.Drawing.Size(800, 500);
            this.splitLevelValueView.Panel1.ResumeLayout(false);
            this.splitLevelValueView.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitLevelValueView)).EndInit();
            this.splitLevelValueView.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridOptions)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
