using System;
using System.Linq;
using System.Windows.Forms;
using BRASATEC.Data.Simulation;
using BRASATEC.Forms.Controls.Simulation;

namespace BRASATEC.Forms.Simulator {
    /// <summary>
    /// Dialog to edit the specification of a scenario: one row per product, one column per variable
    /// </summary>
    public class ScenarioSpecForm : Form {
        #region Fields
        private int nVariables;
        private ScenarioSpecGrid gridSpec;
        private FlowLayoutPanel panelButtons;
        private Button btOK;
        private Button btCancel;
        #endregion


        #region Constructors
        /// <summary>
        /// Create the dialog for the variables of a project
        /// </summary>
        /// <param name="data">Variables and their options</param>
        /// <param name="strTitle">Title of the dialog</param>
        public ScenarioSpecForm(IProjectDataProvider data, string strTitle) {
            InitializeComponent();
            Text = strTitle;
            nVariables = data.VariableLabels.Count();
            gridSpec.Initialize(data);
            // Initialize rebuilds the columns, which drops the rows, so the grid's default row count is set again
            gridSpec.RowCount = 100;
        }
        #endregion


        #region Properties
        /// <summary>
        /// The entries, one array per row and one string per variable (empty where nothing is entered)
        /// </summary>
        public string[][] Values {
            get {
                string[][] aastrValues = new string[gridSpec.RowCount][];
                for (int r = 0; r < gridSpec.RowCount; r++) {
                    aastrValues[r] = new string[nVariables];
                    for (int c = 0; c < nVariables; c++) {
                        aastrValues[r][c] = Convert.ToString(gridSpec[r, c]);
                    }
                }
                return aastrValues;
            }
            set {
                // More rows than the grid holds are added to it
                if (value.Length > gridSpec.RowCount) gridSpec.RowCount = value.Length;
                for (int r = 0; r < value.Length; r++) {
                    for (int c = 0; c < nVariables && c < value[r].Length; c++) {
                        gridSpec[r, c] = value[r][c];
                    }
                }
            }
        }
        #endregion


        private void InitializeComponent() {
            this.gridSpec = new ScenarioSpecGrid();
            this.panelButtons = new FlowLayoutPanel();
            this.btOK = new Button();
            this.btCancel = new Button();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridSpec
            // 
            this.gridSpec.Dock = DockStyle.Fill;
            this.gridSpec.Name = "gridSpec";
            this.gridSpec.TabIndex = 0;
            // 
            // panelButtons
            // 
            this.panelButtons.AutoSize = true;
            this.panelButtons.Controls.Add(this.btCancel);
            this.panelButtons.Controls.Add(this.btOK);
            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.FlowDirection = FlowDirection.RightToLeft;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.TabIndex = 1;
            // 
            // btOK
            // 
            this.btOK.DialogResult = DialogResult.OK;
            this.btOK.Name = "btOK";
            this.btOK.TabIndex = 0;
            this.btOK.Text = "OK";
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Name = "btCancel";
            this.btCancel.TabIndex = 1;
            this.btCancel.Text = "Cancel";
            // 
            // ScenarioSpecForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(800, 540);
            this.Controls.Add(this.gridSpec);
            this.Controls.Add(this.panelButtons);
            this.MinimizeBox = false;
            this.Name = "ScenarioSpecForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
