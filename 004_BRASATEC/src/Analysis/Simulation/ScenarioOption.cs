/*
 * A labelled row of raw text fields, one per scenario variable, that can be turned into parsed
 * option values. Create fills every field with an empty string, and ToOptionValues parses each
 * field against the label-to-value dictionary at the same position.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using System.Linq;

namespace BRASATEC.Analysis.Simulation
{
    public class ScenarioOption
    {
        public string Label { get; set; }
        [XmlElement("Variable")]
        public string[] Variables { get; set; }
        public string this[int idx]
        {
            get { return Variables[idx]; }
            set { Variables[idx] = value.Copy(); }
        }

        public static ScenarioOption Create(int iNumVariables)
        {
            var option = new ScenarioOption { Variables = new string[iNumVariables] };
            for (int i = 0; i < iNumVariables; i++)
            {
                option.Variables[i] = string.Empty;
            }
            return option;
        }

        /// <summary>
        /// Parses eagerly into a list, so the first invalid field throws during this call.
        /// labelvalues must supply at least as many dictionaries as there are variables.
        /// </summary>
        public IEnumerable<ScenarioOptionValue> ToOptionValues(IEnumerable<IDictionary<string, double>> labelvalues, CultureInfo locale, bool blankisna = false)
        {
            var values = new List<ScenarioOptionValue>();
            var _labelvalues = labelvalues.ToArray();
            for (int i = 0; i < Variables.Length; i++)
            {
                values.Add(ScenarioOptionValue.Parse(Variables[i], _labelvalues[i], locale, blankisna));
            }
            return values;
        }

        public ScenarioOption Clone()
        {
            return new ScenarioOption { Label = Label.Copy(), Variables = Variables.Copy(), };
        }
    }
}
