namespace BRASATEC.Data.Simulation
{
    partial class SimulatorView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimulatorView));
            this.splitSimulator = new System.Windows.Forms.SplitContainer();
            this.viewScenarios = new BRASATEC.Forms.Controls.Simulation.ScenarioListView();
            this.gridReport = new BRASATEC.Forms.Controls.Simulation.SimulationReportGrid();
            this.toolStripSimulator = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbtSimulate = new System.Windows.Forms.ToolStripButton();
            this.tsbtPrecision = new System.Windows.Forms.ToolStripDropDownButton();
            this.menuItemPrecision0 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPrecision1 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPrecision2 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPrecision3 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPrecision4 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPrecision5 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPrecision6 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPrecision7 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPrecision8 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPrecision9 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPrecision10 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbtSaveResults = new System.Windows.Forms.ToolStripButton();
            this.tsbtClear = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitSimulator)).BeginInit();
            this.splitSimulator.Panel1.SuspendLayout();
            this.splitSimulator.Panel2.SuspendLayout();
            this.splitSimulator.SuspendLayout();
            this.toolStripSimulator.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitSimulator
            // 
            this.splitSimulator.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitSimulator.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitSimulator.Location = new System.Drawing.Point(0, 25);
            this.splitSimulator.Name = "splitSimulator";
            // 
            // splitSimulator.Panel1
            // 
            this.splitSimulator.Panel1.Controls.Add(this.viewScenarios);
            this.splitSimulator.Panel1MinSize = 150;
            // 
            // splitSimulator.Panel2
            // 
            this.splitSimulator.Panel2.Controls.Add(this.gridReport);
            this.splitSimulator.Size = new System.Drawing.Size(1000, 675);
            this.splitSimulator.SplitterDistance = 250;
            this.splitSimulator.TabIndex = 3;
            // 
            // viewScenarios
            // 
            this.viewScenarios.Dock = System.Windows.Forms.DockStyle.Fill;
            this.viewScenarios.Location = new System.Drawing.Point(0, 0);
            this.viewScenarios.Name = "viewScenarios";
            this.viewScenarios.Size = new System.Drawing.Size(250, 675);
            this.viewScenarios.TabIndex = 0;
            this.viewScenarios.ScenarioChecked += new System.EventHandler(this.viewScenarios_ScenarioListChanged);
            this.viewScenarios.ScenarioListChanged += new System.EventHandler(this.viewScenarios_ScenarioListChanged);
            // 
            // gridReport
            // 
            this.gridReport.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.gridReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridReport.Location = new System.Drawing.Point(0, 0);
            this.gridReport.Name = "gridReport";
            this.gridReport.Size = new System.Drawing.Size(746, 675);
            this.gridReport.TabIndex = 0;
            // 
            // toolStripSimulator
            // 
            this.toolStripSimulator.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripSimulator.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.tsbtSimulate,
            this.tsbtPrecision,
            this.tsbtSaveResults,
            this.tsbtClear});
            this.toolStripSimulator.Location = new System.Drawing.Point(0, 0);
            this.toolStripSimulator.Name = "toolStripSimulator";
            this.toolStripSimulator.Size = new System.Drawing.Size(1000, 25);
            this.toolStripSimulator.TabIndex = 4;
            this.toolStripSimulator.Text = "toolStrip1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.MergeAction = System.Windows.Forms.MergeAction.Insert;
            this.toolStripSeparator1.MergeIndex = 10;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbtSimulate
            // 
            this.tsbtSimulate.Image = ((System.Drawing.Image)(resources.GetObject("tsbtSimulate.Image")));
            this.tsbtSimulate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtSimulate.MergeAction = System.Windows.Forms.MergeAction.Insert;
            this.tsbtSimulate.MergeIndex = 11;
            this.tsbtSimulate.Name = "tsbtSimulate";
            this.tsbtSimulate.Size = new System.Drawing.Size(73, 22);
            this.tsbtSimulate.Text = "Simulate";
            this.tsbtSimulate.ToolTipText = "Simulate selected scenarios";
            this.tsbtSimulate.Click += new System.EventHandler(this.tsbtSimulate_Click);
            // 
            // tsbtPrecision
            // 
            this.tsbtPrecision.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemPrecision0,
            this.menuItemPrecision1,
            this.menuItemPrecision2,
            this.menuItemPrecision3,
            this.menuItemPrecision4,
            this.menuItemPrecision5,
            this.menuItemPrecision6,
            this.menuItemPrecision7,
            this.menuItemPrecision8,
            this.menuItemPrecision9,
            this.menuItemPrecision10});
            this.tsbtPrecision.Image = ((System.Drawing.Image)(resources.GetObject("tsbtPrecision.Image")));
            this.tsbtPrecision.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtPrecision.MergeAction = System.Windows.Forms.MergeAction.Insert;
            this.tsbtPrecision.MergeIndex = 12;
            this.tsbtPrecision.Name = "tsbtPrecision";
            this.tsbtPrecision.Size = new System.Drawing.Size(84, 22);
            this.tsbtPrecision.Text = "Precision";
            this.tsbtPrecision.ToolTipText = "Set the decimal places of precision";
            // 
            // menuItemPrecision0
            // 
            this.menuItemPrecision0.CheckOnClick = true;
            this.menuItemPrecision0.Name = "menuItemPrecision0";
            this.menuItemPrecision0.Size = new System.Drawing.Size(152, 22);
            this.menuItemPrecision0.Text = "0";
            this.menuItemPrecision0.Click += new System.EventHandler(this.menuItemPrecision0_Click);
            // 
            // menuItemPrecision1
            // 
            this.menuItemPrecision1.CheckOnClick = true;
            this.menuItemPrecision1.Name = "menuItemPrecision1";
            this.menuItemPrecision1.Size = new System.Drawing.Size(152, 22);
            this.menuItemPrecision1.Text = "1";
            this.menuItemPrecision1.Click += new System.EventHandler(this.menuItemPrecision1_Click);
            // 
            // menuItemPrecision2
            // 
            this.menuItemPrecision2.Checked = true;
            this.menuItemPrecision2.CheckOnClick = true;
            this.menuItemPrecision2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuItemPrecision2.Name = "menuItemPrecision2";
            this.menuItemPrecision2.Size = new System.Drawing.Size(152, 22);
            this.menuItemPrecision2.Text = "2";
            this.menuItemPrecision2.Click += new System.EventHandler(this.menuItemPrecision2_Click);
            // 
            // menuItemPrecision3
            // 
            this.menuItemPrecision3.CheckOnClick = true;
            this.menuItemPrecision3.Name = "menuItemPrecision3";
            this.menuItemPrecision3.Size = new System.Drawing.Size(152, 22);
            this.menuItemPrecision3.Text = "3";
            this.menuItemPrecision3.Click += new System.EventHandler(this.menuItemPrecision3_Click);
            // 
            // menuItemPrecision4
            // 
            this.menuItemPrecision4.CheckOnClick = true;
            this.menuItemPrecision4.Name = "menuItemPrecision4";
            this.menuItemPrecision4.Size = new System.Drawing.Size(152, 22);
            this.menuItemPrecision4.Text = "4";
            this.menuItemPrecision4.Click += new System.EventHandler(this.menuItemPrecision4_Click);
            // 
            // menuItemPrecision5
            // 
            this.menuItemPrecision5.CheckOnClick = true;
            this.menuItemPrecision5.Name = "menuItemPrecision5";
            this.menuItemPrecision5.Size = new System.Drawing.Size(152, 22);
            this.menuItemPrecision5.Text = "5";
            this.menuItemPrecision5.Click += new System.EventHandler(this.menuItemPrecision5_Click);
            // 
            // menuItemPrecision6
            // 
            this.menuItemPrecision6.CheckOnClick = true;
            this.menuItemPrecision6.Name = "menuItemPrecision6";
            this.menuItemPrecision6.Size = new System.Drawing.Size(152, 22);
            this.menuItemPrecision6.Text = "6";
            this.menuItemPrecision6.Click += new System.EventHandler(this.menuItemPrecision6_Click);
            // 
            // menuItemPrecision7
            // 
            this.menuItemPrecision7.CheckOnClick = true;
            this.menuItemPrecision7.Name = "menuItemPrecision7";
            this.menuItemPrecision7.Size = new System.Drawing.Size(152, 22);
            this.menuItemPrecision7.Text = "7";
            this.menuItemPrecision7.Click += new System.EventHandler(this.menuItemPrecision7_Click);
            // 
            // menuItemPrecision8
            // 
            this.menuItemPrecision8.CheckOnClick = true;
            this.menuItemPrecision8.Name = "menuItemPrecision8";
            this.menuItemPrecision8.Size = new System.Drawing.Size(152, 22);
            this.menuItemPrecision8.Text = "8";
            this.menuItemPrecision8.Click += new System.EventHandler(this.menuItemPrecision8_Click);
            // 
            // menuItemPrecision9
            // 
            this.menuItemPrecision9.CheckOnClick = true;
            this.menuItemPrecision9.Name = "menuItemPrecision9";
            this.menuItemPrecision9.Size = new System.Drawing.Size(152, 22);
            this.menuItemPrecision9.Text = "9";
            this.menuItemPrecision9.Click += new System.EventHandler(this.menuItemPrecision9_Click);
            // 
            // menuItemPrecision10
            // 
            this.menuItemPrecision10.CheckOnClick = true;
            this.menuItemPrecision10.Name = "menuItemPrecision10";
            this.menuItemPrecision10.Size = new System.Drawing.Size(152, 22);
            this.menuItemPrecision10.Text = "10";
            this.menuItemPrecision10.Click += new System.EventHandler(this.menuItemPrecision10_Click);
            // 
            // tsbtSaveResults
            // 
            this.tsbtSaveResults.Image = ((System.Drawing.Image)(resources.GetObject("tsbtSaveResults.Image")));
            this.tsbtSaveResults.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtSaveResults.Name = "tsbtSaveResults";
            this.tsbtSaveResults.Size = new System.Drawing.Size(100, 22);
            this.tsbtSaveResults.Text = "Save Results...";
            this.tsbtSaveResults.ToolTipText = "Save the simulation results";
            // 
            // tsbtClear
            // 
            this.tsbtClear.Image = ((System.Drawing.Image)(resources.GetObject("tsbtClear.Image")));
            this.tsbtClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtClear.Name = "tsbtClear";
            this.tsbtClear.Size = new System.Drawing.Size(54, 22);
            this.tsbtClear.Text = "Clear";
            this.tsbtClear.ToolTipText = "Clear the simulation results";
            this.tsbtClear.Click += new System.EventHandler(this.tsbtClear_Click);
            // 
            // SimulatorView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.splitSimulator);
            this.Controls.Add(this.toolStripSimulator);
            this.Name = "SimulatorView";
            this.Size = new System.Drawing.Size(1000, 700);
            this.splitSimulator.Panel1.ResumeLayout(false);
            this.splitSimulator.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitSimulator)).EndInit();
            this.splitSimulator.ResumeLayout(false);
            this.toolStripSimulator.ResumeLayout(false);
            this.toolStripSimulator.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.SplitContainer splitSimulator;
        private BRASATEC.Forms.Controls.Simulation.ScenarioListView viewScenarios;
        private BRASATEC.Forms.Controls.Simulation.SimulationReportGrid gridReport;
        private System.Windows.Forms.ToolStrip toolStripSimulator;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton tsbtSimulate;
        private System.Windows.Forms.ToolStripDropDownButton tsbtPrecision;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrecision0;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrecision1;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrecision2;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrecision3;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrecision4;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrecision5;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrecision6;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrecision7;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrecision8;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrecision9;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrecision10;
        private System.Windows.Forms.ToolStripButton tsbtSaveResults;
        private System.Windows.Forms.ToolStripButton tsbtClear;
    }
}
