namespace BRASATEC.Forms.Simulator {
    partial class SimulatorForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimulatorForm));
            this.viewSimulator = new BRASATEC.Data.Simulation.SimulatorView();
            this.SuspendLayout();
            // 
            // viewSimulator
            // 
            this.viewSimulator.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.viewSimulator.Location = new System.Drawing.Point(12, 12);
            this.viewSimulator.Name = "viewSimulator";
            this.viewSimulator.Precision = 2;
            this.viewSimulator.Size = new System.Drawing.Size(984, 706);
            this.viewSimulator.TabIndex = 0;
            // 
            // SimulatorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(1008, 730);
            this.Controls.Add(this.viewSimulator);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "SimulatorForm";
            this.Text = "Simulator";
            this.ResumeLayout(false);

        }

        #endregion

        private BRASATEC.Data.Simulation.SimulatorView viewSimulator;
    }
}
