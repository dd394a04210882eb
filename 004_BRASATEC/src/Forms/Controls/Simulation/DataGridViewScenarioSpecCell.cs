using System;
using System.Windows.Forms;
using System.Drawing;
using BRASATEC.Data.Simulation;

namespace BRASATEC.Forms.Controls.Simulation {
    /// <summary>
    /// Cell to display scenario parameters
    /// </summary>
    public class DataGridViewScenarioSpecCell : DataGridViewTextBoxCell {
        #region Overrides
        public override Type EditType {
            // Use a text box editing control
            get { return typeof(DataGridViewTextBoxEditingControl); }
        }


        public override Type ValueType {
            // All text artefacts - interpretation is done elsewhere
            get { return typeof(string); }
        }


        /// <summary>
        /// New rows start as null, which SetValue stores as it is, in black.
        /// </summary>
        public override object DefaultNewRowValue {
            get { return null; }
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Make everything right justified
        /// </summary>
        public DataGridViewScenarioSpecCell()
            : base() {
            // Style belongs to this cell, so the alignment and the colours set in SetValue apply
            // per cell.
            this.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
        }
        #endregion


        /// <summary>
        /// Interpret numbers and strings into what we expect, display missing values in gray, formulae in blue and unrecognised text in red
        /// </summary>
        /// <param name="row">Row index</param>
        /// <param name="value">Value or text</param>
        /// <returns>True if the value was set</returns>
        protected override bool SetValue(int row, object value) {
            // Colour is reset before anything can fail, and any failure, including an unrecognised
            // type, returns false instead of throwing.
            try {
                // Default to black, unless it was previously colored
                this.Style.ForeColor = Color.Black;

                // Trust the text box to format the output
                if (value is DBNull || value == null) {
                    return base.SetValue(row, value);
                }
                if (value is double) {
                    // Set by us -- reformat
                    return base.SetValue(row, ((double)value).ToString());
                }
                if (value is string) {
                    // What did the editbox return -- try to interpret
                    string strVal = (value as string);
                    strVal = strVal.Trim();
                    if (strVal == string.Empty) {
                        this.Style.ForeColor = System.Drawing.Color.Black;
                        return base.SetValue(row, strVal);
                    } else if (strVal.ToUpper() == "N/A" || strVal.ToUpper() == "NA" || strVal.ToUpper() == "N A") {
                        this.Style.ForeColor = System.Drawing.Color.Gray;
                        return base.SetValue(row, ScenarioOptionValue.NotAvailable);
                    } else if (ScenarioOptionValue.FormulaExpression.IsMatch(strVal)) {
                        // If it looks like an expression, accept it (this assumes that the text entry values have been checked elsewhere)
                        this.Style.ForeColor = System.Drawing.Color.Blue;
                        return base.SetValue(row, ScenarioOptionValue.FormatFormula(strVal));
                    } else {
                        // See if it's parseable as a number and return the number
                        double nValue = 0;
                        // Parsed and re-formatted in the current culture, e.g. with a decimal
                        // point " 1.50" is stored as "1.5".
                        if (System.Double.TryParse(strVal, out nValue)) {
                            this.Style.ForeColor = System.Drawing.Color.Black;
                            return base.SetValue(row, nValue.ToString());
                        }
                        // Try to accept it as a string anyway
                        else {
                            // Unparsed text is still accepted and returns true; red flags it
                            // rather than rejecting it.
                            this.Style.ForeColor = System.Drawing.Color.Red;
                            return base.SetValue(row, strVal);
                        }
                    }
                } else throw new Exception("Unrecognized type");
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
