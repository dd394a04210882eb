using System;
using System.Windows.Forms;
using System.Globalization;

namespace BRASATEC.Forms.Controls.Simulation {
    /// <summary>
    /// Column to display scenario parameters
    /// </summary>
    [DataGridViewColumnDesignTimeVisible(true)]
    public class DataGridViewScenarioSpecColumn : DataGridViewTextBoxColumn {
        #region Properties
        /// <summary>
        /// Locale for interpreting the entries and formatting the display
        /// </summary>
        public CultureInfo Locale { get; set; }


        /// <summary>
        /// Define the template. Better be a DataGridViewScenarioSpecCell
        /// </summary>
        public override DataGridViewCell CellTemplate {
            get {
                return base.CellTemplate;
            }
            set {
                // Ensure that the cell used for the template is a DataGridViewScenarioSpecCell. 
                if (value != null && !value.GetType().IsAssignableFrom(typeof(DataGridViewScenarioSpecCell))) {
                    throw new System.InvalidCastException("Must be a DataGridViewScenarioSpecCell");
                }
                // A null template passes the check above and is handed to the base unchanged.
                base.CellTemplate = value;
            }
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Create a new column with the default culture
        /// </summary>
        public DataGridViewScenarioSpecColumn()
            : base() {
            this.Locale = System.Globalization.CultureInfo.CurrentCulture;
            // Assigned through the checking setter, after Locale, so every new column starts with
            // this cell type.
            this.CellTemplate = new DataGridViewScenarioSpecCell();
            // Only matters in Fill mode, where equal weights share the spare width evenly.
            this.FillWeight = 1.0F;
        }
        #endregion


        #region Overrides
        public override object Clone() {
            DataGridViewScenarioSpecColumn scenarioColumn = (DataGridViewScenarioSpecColumn)base.Clone();
            // base.Clone does not know about Locale, so it is copied by hand; the CultureInfo
            // instance is shared, not duplicated.
            scenarioColumn.Locale = this.Locale;
            return scenarioColumn;
        }
        #endregion
    }
}
