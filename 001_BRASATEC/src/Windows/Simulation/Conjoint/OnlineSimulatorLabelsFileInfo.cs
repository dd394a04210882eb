/*
 * Reads an XML labels file that describes segmentation variables and returns two lookups keyed by
 * each variable's label: its category labels and its variable type. The root element must contain
 * a segmentationVariables element with at least one variable element. Each variable may carry a
 * variableType attribute and valueLabel children that pair a numeric integerValue with a label.
 * Any problem while loading or reading the file is rethrown as a single Exception that names the
 * file and keeps only the original message.
 */
using System;
using System.Collections.Generic;
using BRASATEC.Data.Abstractions;
using BRASATEC.Extensions.Core;
using GlobalSuppressions = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>Simulator labels file information.</summary>
    internal class OnlineSimulatorLabelsFileInfo
    {
        public Dictionary<string, Dictionary<string, string>> CategoryLabels { get; set; }

        /// <summary>
        /// Gets or sets the variable type dictionary. Key = Variable Label; Value = variable type
        /// </summary>
        public Dictionary<string, VariableType> VariableTypes { get; set; }

        /// <summary>Reads the simulator labels file.</summary>
        /// <param name="filename">Name of the file.</param>
        public static OnlineSimulatorLabelsFileInfo ReadFromFile(string filename)
        {
            var dicCategoryLabels =
                new Dictionary<string, Dictionary<string, string>>();

            var dicVariableTypes = new Dictionary<string, VariableType>();

            try
            {
                // With XmlResolver set to null, Load does not fetch external resources referenced
                // by the document.
                var xd = new System.Xml.XmlDocument { XmlResolver = null };
                xd.Load(filename);

                var xelement = xd["sawtoothSoftwareLayout"];
                if (xelement == null)
                {
                    throw (new Exception("The element 'sawtoothSoftwareLayout' was not found."));
                }

                var xe = xelement["segmentationVariables"];
                if (xe == null)
                {
                    throw (new Exception("The element 'segmentationVariables' was not found."));
                }

                // GetElementsByTagName matches variable elements at any depth below
                // segmentationVariables, whereas valueLabel further down is matched only as a
                // direct child.
                var xnl = xe.GetElementsByTagName("variable");

                if (xnl == null || xnl.Count == 0)
                {
                    throw (new Exception("The element 'variable' was not found."));
                }

                foreach (System.Xml.XmlNode xn in xnl)
                {
                    string varlabel = null;
                    if (xn["variableLabel"] != null)
                    {
                        varlabel = xn["variableLabel"].InnerText;
                    }

                    // The default return value is numerical
                    VariableType varType = VariableType.Continuous; 
                    if (xn.Attributes["variableType"] != null)
                    {
                        // Matching is case-sensitive; any other attribute value keeps Continuous.
                        switch (xn.Attributes["variableType"].Value)
                        {
                            case "coded":
                                varType = VariableType.Coded;
                                break;
                            case "number":
                                varType = VariableType.Numeric;
                                break;
                        }
                    }
                    var catLabels = new Dictionary<string, string>();

                    var xvl = xn.SelectNodes("valueLabel");
                    if (xvl != null)
                    {
                        foreach (System.Xml.XmlNode xv in xvl)
                        {
                            // double.MinValue marks a missing integerValue, and value labels
                            // without one, or with a blank label, are skipped. Text that is not a
                            // number under the current culture throws and is reported as a
                            // formatting error.
                            var intval = double.MinValue;
                            if (xv["integerValue"] != null)
                            {
                                intval = Convert.ToDouble(xv["integerValue"].InnerText);
                            }

                            string label = null;
                            if (xv["label"] != null)
                            {
                                label = xv["label"].InnerText;
                            }

                            if (Math.Abs(intval - double.MinValue) > double.Epsilon
                                && !string.IsNullOrWhiteSpace(label))
                            {
                                // The key text comes from NoScientificNotation; two value labels
                                // with the same value make Add throw, which also surfaces as a
                                // formatting error.
                                catLabels.Add(intval.NoScientificNotation(), label);
                            }
                        }
                    }

                    // Variables without a label are dropped entirely, and a repeated label makes
                    // Add throw.
                    if (!string.IsNullOrEmpty(varlabel))
                    {
                        dicCategoryLabels.Add(varlabel, catLabels);

                        // For cat vars, always add the default return value slot in the VarTypes dict
                        dicVariableTypes.Add(varlabel, varType);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(
                    string.Format(
                        "The file '{0}' contains a formatting error.  More information:\n\n{1}", filename,
                        ex.Message));
            }

            return new OnlineSimulatorLabelsFileInfo { CategoryLabels = dicCategoryLabels, VariableTypes = dicVariableTypes};
        }
    }
}
