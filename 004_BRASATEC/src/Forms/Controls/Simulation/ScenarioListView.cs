using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Forms.Controls;

namespace BRASATEC.Forms.Controls.Simulation {
    /// <summary>
    /// Display a list of available scenarios
    /// </summary>
    public partial class ScenarioListView : UserControl {
        #region Events
        /// <summary>
        /// Fired when the list of checked scenarios is changed
        /// </summary>
        public event EventHandler ScenarioChecked;

        /// <summary>
        /// Add a new scenario to the scenario manager
        /// </summary>
        public event CreateScenarioHandler AddScenario;


        /// <summary>
        /// Duplicate an existing scenario
        /// </summary>
        public event ChangeScenarioHandler DuplicateScenario;


        /// <summary>
        /// Edit an existing scenario
        /// </summary>
        public event ChangeScenarioHandler EditScenario;


        /// <summary>
        /// Remove a scenario
        /// </summary>
        public event RemoveScenarioHandler RemoveScenario;


        /// <summary>
        /// Event fired when the list of scenarios is changed
        /// </summary>
        public event EventHandler ScenarioListChanged;
        #endregion


        #region Properties
        /// <summary>
        /// Array of scenarios
        /// </summary>
        private IScenarioManager ScenarioManager { get; set; }


        /// <summary>
        /// Number of scenarios
        /// </summary>
        public int NumScenarios {
            get { return gridScenarios.RowCount; }
        }


        /// <summary>
        /// Scenarios that are checked (UI binding)
        /// </summary>
        public IEnumerable<string> CheckedScenarios {
            get {
                // Can't bind checked scenarios directly since don't know order of rows in advance
                List<string> liChecked = new List<string>();
                // With a single row that scenario counts as checked whatever its box shows.
                if (gridScenarios.RowCount == 1) {
                    // Special case where there is only one row, make that row default
                    liChecked.Add((string)gridScenarios[1, 0].Value);
                } else {
                    for (int i = 0; i < gridScenarios.RowCount; i++) {
                        // Column 0 is the tick box and column 1 the label; an unset box holds null
                        // or DBNull and counts as unchecked.
                        if (gridScenarios[0, i].Value != DBNull.Value && gridScenarios[0, i].Value != null && (bool)gridScenarios[0, i].Value) {
                            liChecked.Add((string)gridScenarios[1, i].Value);
                        }
                    }
                }
                return liChecked;
            }
        }

        /// <summary>
        /// Direct access to the hosted toolstrip so it can be added to another toolbar
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ToolStrip ToolBar { get { return toolStripScenarioTasks; } }
        #endregion


        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public ScenarioListView() {
            InitializeComponent();

            // Allow header checkbox
            DataGridViewCheckBoxHeaderCell headerCheckBox = new DataGridViewCheckBoxHeaderCell();
            // Clicking the header box sets every row to the header's state.
            headerCheckBox.OnCheckBoxClicked += new DataGridViewCheckBoxHeaderCellClickedHandler(chkHeader_OnCheckBoxClicked);
            gridScenarios.Columns[0].HeaderCell = headerCheckBox;
            // Mono raises no CurrentCellDirtyStateChanged, so the click that shows a tick also commits it.
            gridScenarios.CellContentClick += (sender, e) => gridScenarios.EndEdit();
        }
        #endregion


        #region Public methods
        /// <summary>
        /// Set up the view with data
        /// </summary>
        /// <param name="scenariomgr">Scenario manager</param>
        public void Initialize(IScenarioManager scenariomgr) {
            ScenarioManager = scenariomgr;

            // The two lists are paired by index, so the menu text list needs at least as many
            // entries as the type list.
            string[] astrTypes = ScenarioManager.ScenarioTypeNames.ToArray();
            string[] astrMenuText = ScenarioManager.ScenarioTypeMenuText.ToArray();

            // Build the Add menu
            for (int i = 0; i < astrTypes.Length; i++) {
                ToolStripMenuItem miAdd = new ToolStripMenuItem(astrMenuText[i]);
                // Copied to a local so each item's handler keeps its own type name rather than
                // sharing the loop variable.
                string strType = astrTypes[i];
                // With no AddScenario handler the click does nothing and the list is not reloaded.
                miAdd.Click += (sender, e) => {
                    if (this.AddScenario != null) {
                        this.AddScenario(strType);
                        LoadScenarios();
                        if (ScenarioListChanged != null) ScenarioListChanged(this, EventArgs.Empty);
                    }
                };
                // Inserting at i keeps the type items in order ahead of the Duplicate entry
                // already in the dropdown.
                dropAddScenario.DropDownItems.Insert(i, miAdd);
            }
            // Show dropdown for multiple scenario types, otherwise add one button to hop to that scenario
            this.dropAddScenario.Visible = (astrTypes.Length > 1);
            this.btAddScenario.Visible = (astrTypes.Length == 1);

            LoadScenarios();
        }
        #endregion


        #region Private methods
        /// <summary>
        /// Load the rows into the dialog - not using a binding source so need to use this crude method
        /// </summary>
        private void LoadScenarios() {
            // Ticks are read before the rows are rebuilt and matched back by label, so they follow
            // their scenario when rows move or are removed. Because of the single-row rule, a lone
            // row is carried over as ticked.
            List<string> liChecked = this.CheckedScenarios.ToList();
            List<string> liScenarioLabels = ScenarioManager.ScenarioLabels.ToList();

            // Only the label column's sort glyph is consulted; with no glyph the manager's order
            // is kept.
            switch (colLabel.HeaderCell.SortGlyphDirection) {
            case SortOrder.Ascending:
                liScenarioLabels.Sort();
                break;
            case SortOrder.Descending:
                liScenarioLabels.Sort();
                liScenarioLabels.Reverse();
                break;
            }
            // Was it a delete - some check boxes to the left will be wrong
            gridScenarios.RowCount = ScenarioManager.ScenarioCount;
            for (int i = 0; i < gridScenarios.RowCount; i++) {
                gridScenarios[1, i].Value = liScenarioLabels[i];
                gridScenarios[0, i].Value = liChecked.Contains(liScenarioLabels[i]);
            }

            // Same enabling rules as in gridScenarios_SelectionChanged.
            tsbtEditScenario.Enabled = (gridScenarios.SelectedRows.Count == 1);
            tsbtRemoveScenarios.Enabled = (gridScenarios.SelectedRows.Count > 0);
            menuItemAddDuplicate.Enabled = (gridScenarios.SelectedRows.Count == 1);
        }
        #endregion


        #region Event handlers
        /// <summary>
        /// Update the tool bar when the selection changes
        /// </summary>
        private void gridScenarios_SelectionChanged(object sender, EventArgs e) {
            tsbtEditScenario.Enabled = (gridScenarios.SelectedRows.Count == 1);
            tsbtRemoveScenarios.Enabled = (gridScenarios.SelectedRows.Count > 0);
            menuItemAddDuplicate.Enabled = (gridScenarios.SelectedRows.Count == 1);
        }


        /// <summary>
        /// Trigger event handler when a cell value changes
        /// </summary>
        private void gridScenarios_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
            // Also fires for values set in code, such as during a reload or a header toggle.
            if (this.ScenarioChecked != null) this.ScenarioChecked(sender, EventArgs.Empty);
        }


        /// <summary>
        /// Check or uncheck all cells if the header is clicked
        /// </summary>
        private void chkHeader_OnCheckBoxClicked(bool state) {
            if (gridScenarios.RowCount == 0) return;
            gridScenarios.BeginEdit(true);
            for (int i = 0; i < gridScenarios.RowCount; i++) {
                // Unselect any cell that was previously selected since it may provide the incorrect impression one is more selected than the other
                if (gridScenarios[0, i].Selected) gridScenarios[0, i].Selected = false;
                // Each assignment raises CellValueChanged, so ScenarioChecked fires once per row.
                gridScenarios[0, i].Value = state;
            }
            gridScenarios.EndEdit();
        }


        /// <summary>
        /// Add a default scenario
        /// </summary>
        private void btAddScenario_ButtonClick(object sender, EventArgs e) {
            if (this.AddScenario != null) {
                // This button is only visible when there is exactly one type, so the first name is
                // that type.
                this.AddScenario(ScenarioManager.ScenarioTypeNames.First());
                LoadScenarios();
                if (ScenarioListChanged != null) ScenarioListChanged(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Edit the current scenario
        /// </summary>
        private void tsbtEditScenario_Click(object sender, EventArgs e) {
            // The button is only enabled with exactly one selected row, so index 0 is that row.
            EditScenarioRequest(gridScenarios.SelectedRows[0].Index);
        }


        /// <summary>
        /// Remove the currently selected scenario(s)
        /// </summary>
        private void tsbtRemoveScenarios_Click(object sender, EventArgs e) {
            if (RemoveScenario != null) {
                List<string> liRemove = new List<string>();
                // Labels are collected before raising the event because the rows are rebuilt
                // afterwards.
                foreach (DataGridViewRow r in gridScenarios.SelectedRows) {
                    liRemove.Add((string)r.Cells[1].Value);
                }
                RemoveScenario(liRemove.ToArray());
                LoadScenarios();
                if (ScenarioListChanged != null) ScenarioListChanged(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Duplicate the currently selected scenario (can only duplicate once at a time)
        /// </summary>
        private void menuItemAddDuplicate_Click(object sender, EventArgs e) {
            if (gridScenarios.SelectedRows.Count == 1 && DuplicateScenario != null) {
                int nCurrentRow = gridScenarios.SelectedRows[0].Index;
                string strScenarioLabel = (string)gridScenarios[1, nCurrentRow].Value;
                // The scenario is looked up by its label, so labels must identify scenarios
                // uniquely.
                DuplicateScenario(ScenarioManager[strScenarioLabel].ScenarioType, strScenarioLabel);
                LoadScenarios();
                if (ScenarioListChanged != null) ScenarioListChanged(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Edit a scenario that is double clicked
        /// </summary>
        private void gridScenarios_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e) {
            // A header double-click gives RowIndex -1, which EditScenarioRequest ignores.
            EditScenarioRequest(e.RowIndex);
        }
        #endregion


        /// <summary>
        /// Do a checkbox immediatly if clicked
        /// </summary>
        private void gridScenarios_CurrentCellDirtyStateChanged(object sender, EventArgs e) {
            // Committing on the dirty change makes a tick raise CellValueChanged at once rather
            // than when the cell loses focus; under Mono the constructor's CellContentClick does it.
            if (gridScenarios.CurrentCellAddress.X  == 0) {
                gridScenarios.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }


        #region Utilities
        /// <summary>
        /// Edit a scenario at a particuluar row
        /// </summary>
        /// <param name="row">Row index</param>
        private void EditScenarioRequest(int row) {
            if (row >= 0 && this.EditScenario != null) {
                // The tick is read before the reload and written back afterwards to the row that
                // holds the edited scenario's (possibly new) label.
                bool bChecked = (gridScenarios[0, row].Value != DBNull.Value && gridScenarios[0, row].Value != null && (bool)gridScenarios[0, row].Value);
                string strScenarioLabel = (string)gridScenarios[1, row].Value;
                List<string> liOldLabels = ScenarioManager.ScenarioLabels.ToList();
                EditScenario(ScenarioManager[strScenarioLabel].ScenarioType, strScenarioLabel);
                LoadScenarios();
                string strNewLabel = ScenarioManager.ScenarioLabels.Except(liOldLabels).FirstOrDefault() ?? strScenarioLabel;
                for (int i = 0; i < gridScenarios.RowCount; i++) {
                    if ((string)gridScenarios[1, i].Value == strNewLabel) row = i;
                }
                // Need to clear all SelectedRows too (even if not visible)
                gridScenarios.ClearSelection();
                // row must still exist after the reload.
                gridScenarios.Rows[row].Selected = true;
                gridScenarios[0, row].Value = bChecked;
                if (ScenarioListChanged != null) ScenarioListChanged(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
