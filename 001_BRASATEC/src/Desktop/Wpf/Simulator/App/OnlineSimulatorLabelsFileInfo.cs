/*
 * Reads an XML layout file into two lookup tables, each keyed by a variable's label. One table
 * maps a value's number text to its label, and the other holds the variable's type. ReadFromFile
 * walks every variable element under segmentationVariables inside the root layout element. Any
 * failure, whether structural, parse or duplicate, is rethrown as one exception that names the
 * file.
 */
using System.Collections.Generic;
using System.Xml;
using BRASATEC.Data.Abstractions;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	internal class OnlineSimulatorLabelsFileInfo
	{
		/// <summary>
		/// The outer key is the variable label. The inner key is the value's number, formatted by
		/// NoScientificNotation.
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> CategoryLabels { get; set; }

		public Dictionary<string, VariableType> VariableTypes { get; set; }

		public static OnlineSimulatorLabelsFileInfo ReadFromFile(string filename)
		{
			var categoryLabels = new Dictionary<string, Dictionary<string, string>>();
			var variableTypes = new Dictionary<string, VariableType>();

			try
			{
				var mydoc = new XmlDocument();
				mydoc.Load(filename);

				var el = mydoc["sawtoothSoftwareLayout"];

				if (el == null)
				{
					throw new System.Exception("The element 'sawtoothSoftwareLayout' was not found.");
				}

				var sub = el["segmentationVariables"];

				if (sub == null)
				{
					throw new System.Exception("The element 'segmentationVariables' was not found.");
				}

				// GetElementsByTagName matches variable elements at any depth, not only direct
				// children.
				var variables = sub.GetElementsByTagName("variable");

				if (variables == null || variables.Count == 0)
				{
					throw new System.Exception("The element 'variable' was not found.");
				}

				foreach (XmlNode node in variables)
				{
					string variableLabel = null;
					if (node["variableLabel"] != null)
					{
						variableLabel = node["variableLabel"].InnerText;
					}

					// Any variableType other than "coded" or "number", or none at all, stays
					// String.
					VariableType varType = VariableType.String;
					if (node.Attributes["variableType"] != null)
					{
						switch (node.Attributes["variableType"].Value)
						{
							case "coded":
								varType = VariableType.Categorical;
								break;
							case "number":
								varType = VariableType.Continuous;
								break;
							default:
								break;
						}
					}
					
					var variableLabels = new Dictionary<string, string>();

					// SelectNodes("valueLabel") matches only direct children of the variable node.
					var xmlNodeList = node.SelectNodes("valueLabel");
					if (xmlNodeList != null)
						foreach (XmlNode valueNode in xmlNodeList)
						{
							double valueNumeric = double.MinValue;
							if (valueNode["integerValue"] != null)
							{
								valueNumeric = System.Convert.ToDouble(valueNode["integerValue"].InnerText);
							}

							string valueText = null;
							if (valueNode["label"] != null)
							{
								valueText = valueNode["label"].InnerText;
							}

							if ((System.Math.Abs(valueNumeric - double.MinValue) > double.Epsilon) &&
							    (!string.IsNullOrWhiteSpace(valueText)))
							{
								// Two valueLabels with the same number, such as 3 and 3, make Add
								// throw.
								variableLabels.Add(valueNumeric.NoScientificNotation(), valueText);
							}
						}

					// A variable with no label is dropped. A repeated label makes Add throw.
					if (!string.IsNullOrEmpty(variableLabel))
					{
						categoryLabels.Add(variableLabel, variableLabels);
						variableTypes.Add(variableLabel, varType);
					}
				}
			}
			catch (System.Exception ex)
			{
				throw new System.Exception(string.Format("The file '{0}' contains a formatting error.  More information:\n\n{1}", filename, ex.Message));
			}

			return new OnlineSimulatorLabelsFileInfo {
				CategoryLabels = categoryLabels, 
				VariableTypes = variableTypes
			};
		}
	}
}
