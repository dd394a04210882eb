/*
 * Combines a scenario list and a simulation report grid under one toolbar and passes user actions
 * to whatever hosts the control. The constructor merges the list's own toolbar into this one and
 * hides the original. Initialize must then be called to bind the scenario manager and the grid's
 * culture. Add, duplicate, edit and remove subscriptions pass straight through to the list, while
 * Simulate raises SimulateScenario with the checked scenarios and the grid to fill. After each
 * action the Simulate and Save Results buttons are re-enabled by the same rules, and the Precision
 * menu mirrors the grid's decimal places.
 */
using BRASATEC.Analysis.Simulation;
using BRASATEC.Forms.Controls.Simulation;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Interface for the Simulator View.
    /// </summary>
    public partial class SimulatorView : UserControl
    {
        /// <summary>
        /// The accessors store handlers on the inner scenario list, so this control never raises
        /// these four events itself.
        /// </summary>
        public event CreateScenarioHandler AddScenario
        {
            add { this.viewScenarios.AddScenario += value; }
            remove { this.viewScenarios.AddScenario -= value; }
        }

        public event ChangeScenarioHandler DuplicateScenario
        {
            add { this.viewScenarios.DuplicateScenario += value; }
            remove { this.viewScenarios.DuplicateScenario -= value; }
        }

        public event ChangeScenarioHandler EditScenario
        {
            add { this.viewScenarios.EditScenario += value; }
            remove { this.viewScenarios.EditScenario -= value; }
        }

        public event RemoveScenarioHandler RemoveScenario
        {
            add { this.viewScenarios.RemoveScenario += value; }
            remove { this.viewScenarios.RemoveScenario -= value; }
        }

        /// <summary>
        /// The only event raised by this control; with no subscriber, clicking Simulate just
        /// disables and re-enables the controls.
        /// </summary>
        public event SimulationEventHandler SimulateScenario;

        /// <summary>
        /// Raised when the user clicks the save results button.
        /// </summary>
        public event EventHandler SaveResultsClicked
        {
            // Handlers go straight onto the Save Results button's Click; this control never calls
            // SaveResults itself, so the host must do it from its handler.
            add { this.tsbtSaveResults.Click += value; }
            remove { this.tsbtSaveResults.Click -= value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SimulatorView()
        {
            this.InitializeComponent();

            // Merging moves the list's toolbar items onto this toolstrip, and hiding the list's
            // own strip keeps those items from showing in two places.
            ToolStripManager.Merge(this.viewScenarios.ToolBar, this.toolStripSimulator);
            this.viewScenarios.ToolBar.Visible = false;
        }

        /// <summary>
        /// Initializes the control with the scenarios to display.
        /// </summary>
        /// <param name="scenariomgr">Manager of the scenarios to display.</param>
        /// <param name="locale">Culture used by the report grid.</param>
        public void Initialize(IScenarioManager scenariomgr, System.Globalization.CultureInfo locale)
        {
            this.viewScenarios.Initialize(scenariomgr);

            this.gridReport.Initialize(locale);
            this.gridReport.Clear();

            // Simulate is allowed when there is exactly one scenario, even if unchecked, or when
            // any scenario is checked; for example, three scenarios with none checked leaves it
            // disabled. Save Results is read after the grid is cleared, so it follows the emptied
            // grid's tab count.
            this.tsbtSimulate.Enabled = (this.viewScenarios.NumScenarios == 1 || this.viewScenarios.CheckedScenarios.Count() > 0);
            this.tsbtSaveResults.Enabled = this.ShowSaveResultsMenu;
        }

        /// <summary>
        /// Gets or sets the number of decimal places to display for report results.
        /// </summary>
        public int Precision
        {
            get { return this.gridReport.Precision; }
            set
            {
                // Refreshing the menu here keeps the check marks in step when precision is set
                // from code rather than from the menu.
                this.gridReport.Precision = value;
                this.UpdatePrecisionMenu();
            }
        }

        /// <summary>
        /// Display the Save Results button only if there are results to save.
        /// </summary>
        public bool ShowSaveResultsMenu
        {
            // True only when the report grid holds at least one tab.
            get { return this.gridReport.TabCount > 0; }
        }

        /// <summary>
        /// If there's a report open, offer up the option of saving to Excel.
        /// </summary>
        public void SaveResults(string strFolder)
        {
            SaveFileDialog dialogSave = new SaveFileDialog();
            dialogSave.Title = "Save as";
            dialogSave.Filter = "Microsoft Excel (*.xlsx)|*.xlsx";
            dialogSave.FileName = "Simulation Results.xlsx";
            dialogSave.InitialDirectory = strFolder;
            // Nothing is written if the dialog is cancelled. The file's existence is checked
            // before offering to open it, and opening hands the path to Process.Start.
            if (dialogSave.ShowDialog() == DialogResult.OK)
            {
                Cursor = Cursors.WaitCursor;
                this.gridReport.SaveExcel(dialogSave.FileName);
                Cursor = Cursors.Default;
                if (System.IO.File.Exists(dialogSave.FileName) && MessageBox.Show("The file saved successfully.  Would you like to open it?", "Export successful", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    System.Diagnostics.Process.Start(dialogSave.FileName);
                }
            }
        }

        /// <summary>
        /// Gets the toolstrip of the view.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public ToolStrip ToolBar
        {
            get { return this.toolStripSimulator; }
        }

        #region Event Handlers

        /// <summary>
        /// Updates the toolstrip simulate button based on user actions.
        /// </summary>
        private void viewScenarios_ScenarioListChanged(object sender, EventArgs e)
        {
            this.tsbtSimulate.Enabled = (this.viewScenarios.NumScenarios == 1 || this.viewScenarios.CheckedScenarios.Count() > 0);
        }

        /// <summary>
        /// Handles the user clicking the Simulate button.
        /// </summary>
        private void tsbtSimulate_Click(object sender, EventArgs e)
        {
            //Disable the controls while working.
            this.toolStripSimulator.Enabled = false;
            // Both are disabled before the synchronous call so the user cannot change the checked
            // scenarios or click Simulate again while the handler runs.
            this.viewScenarios.Enabled = false;

            //Call the delegate.
            if (this.SimulateScenario != null)
            {
                this.SimulateScenario(this.viewScenarios.CheckedScenarios, this.gridReport);
            }

            //Re-enable the controls to allow the user to perform additional analyses.
            this.viewScenarios.Enabled = true;
            this.toolStripSimulator.Enabled = true;
            // Both buttons are recomputed because the simulation may have added report tabs, which
            // can enable Save Results.
            this.tsbtSimulate.Enabled = (this.viewScenarios.NumScenarios == 1 || this.viewScenarios.CheckedScenarios.Count() > 0);
            this.tsbtSaveResults.Enabled = this.ShowSaveResultsMenu;
        }

        /// <summary>
        /// Handles the user clicking the Clear button.
        /// </summary>
        private void tsbtClear_Click(object sender, EventArgs e)
        {
            // After clearing, Save Results again follows the grid's tab count instead of being set
            // directly.
            this.gridReport.Clear();
            this.tsbtSaveResults.Enabled = this.ShowSaveResultsMenu;
        }

        /// <summary>
        /// Each handler sets one precision and then rebuilds every check mark. Because the items
        /// use CheckOnClick, clicking the already checked item would otherwise uncheck it and leave
        /// none marked.
        /// </summary>
        private void menuItemPrecision0_Click(object sender, EventArgs e)
        {
            this.gridReport.Precision = 0;
            this.UpdatePrecisionMenu();
        }

        private void menuItemPrecision1_Click(object sender, EventArgs e)
        {
            this.gridReport.Precision = 1;
            this.UpdatePrecisionMenu();
        }

        private void menuItemPrecision2_Click(object sender, EventArgs e)
        {
            this.gridReport.Precision = 2;
            this.UpdatePrecisionMenu();
        }

        private void menuItemPrecision3_Click(object sender, EventArgs e)
        {
            this.gridReport.Precision = 3;
            this.UpdatePrecisionMenu();
        }

        private void menuItemPrecision4_Click(object sender, EventArgs e)
        {
            this.gridReport.Precision = 4;
            this.UpdatePrecisionMenu();
        }

        private void menuItemPrecision5_Click(object sender, EventArgs e)
        {
            this.gridReport.Precision = 5;
            this.UpdatePrecisionMenu();
        }

        private void menuItemPrecision6_Click(object sender, EventArgs e)
        {
            this.gridReport.Precision = 6;
            this.UpdatePrecisionMenu();
        }

        private void menuItemPrecision7_Click(object sender, EventArgs e)
        {
            this.gridReport.Precision = 7;
            this.UpdatePrecisionMenu();
        }

        private void menuItemPrecision8_Click(object sender, EventArgs e)
        {
            this.gridReport.Precision = 8;
            this.UpdatePrecisionMenu();
        }

        private void menuItemPrecision9_Click(object sender, EventArgs e)
        {
            this.gridReport.Precision = 9;
            this.UpdatePrecisionMenu();
        }

        private void menuItemPrecision10_Click(object sender, EventArgs e)
        {
            this.gridReport.Precision = 10;
            this.UpdatePrecisionMenu();
        }

        /// <summary>
        /// Exactly one item ends up checked when the grid's precision is 0 to 10; for any other
        /// value none is.
        /// </summary>
        private void UpdatePrecisionMenu()
        {
            this.menuItemPrecision0.Checked = (this.gridReport.Precision == 0);
            this.menuItemPrecision1.Checked = (this.gridReport.Precision == 1);
            this.menuItemPrecision2.Checked = (this.gridReport.Precision == 2);
            this.menuItemPrecision3.Checked = (this.gridReport.Precision == 3);
            this.menuItemPrecision4.Checked = (this.gridReport.Precision == 4);
            this.menuItemPrecision5.Checked = (this.gridReport.Precision == 5);
            this.menuItemPrecision6.Checked = (this.gridReport.Precision == 6);
            this.menuItemPrecision7.Checked = (this.gridReport.Precision == 7);
            this.menuItemPrecision8.Checked = (this.gridReport.Precision == 8);
            this.menuItemPrecision9.Checked = (this.gridReport.Precision == 9);
            this.menuItemPrecision10.Checked = (this.gridReport.Precision == 10);
        }
        #endregion // Event Handlers
    }
}
