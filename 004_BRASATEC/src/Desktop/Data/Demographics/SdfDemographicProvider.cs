using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BRASATEC.Data.Abstractions;
using BRASATEC.Data.Conjoint.Demographic.Core;
using BRASATEC.Data.Demographics.Abstractions;

namespace BRASATEC.Desktop.Data.Demographics
{
    /// <summary>
    /// Demographics read from a project's demographics store (.sdf), which SdfDemographicFileWriter
    /// writes. Changes are held in memory until the store is written again.
    /// </summary>
    public class SdfDemographicProvider : BasicDemographicProvider
    {
        private SdfDemographicProvider() { }

        /// <summary>
        /// Reads the variables and respondents of the store.
        /// </summary>
        public static SdfDemographicProvider Open(string file)
        {
            var provider = new SdfDemographicProvider();
            XElement root = XDocument.Load(file).Root;

            provider.AddVariables(root.Elements(SdfDemographicFileWriter.VariableElement).Select(v => new DemographicVariable()
            {
                Label = (string)v.Attribute(SdfDemographicFileWriter.LabelAttribute),
                VariableType = (VariableType)Enum.Parse(typeof(VariableType), (string)v.Attribute(SdfDemographicFileWriter.TypeAttribute)),
                Categories = v.Elements(SdfDemographicFileWriter.CategoryElement).Select(c => new DemographicVariable.Category()
                {
                    Label = (string)c.Attribute(SdfDemographicFileWriter.LabelAttribute),
                    Value = (string)c.Attribute(SdfDemographicFileWriter.ValueAttribute)
                }).ToArray()
            }).ToList());

            foreach (XElement respondent in root.Elements(SdfDemographicFileWriter.RespondentElement))
            {
                provider.SetRespondent((string)respondent.Attribute(SdfDemographicFileWriter.IDAttribute),
                    respondent.Elements(SdfDemographicFileWriter.ValueElement).ToDictionary(v => (string)v.Attribute(SdfDemographicFileWriter.VariableAttribute), v => v.Value));
            }

            return provider;
        }

        /// <summary>
        /// A new store in the file with the given variables (none when null) and no respondents.
        /// </summary>
        public static SdfDemographicProvider CreateNew(string file, IEnumerable<DemographicVariable> variables)
        {
            var provider = new SdfDemographicProvider();
            provider.AddVariables(variables);
            SdfDemographicFileWriter.Write(file, provider.DemographicVariables, new KeyValuePair<string, Dictionary<string, string>>[0]);
            return provider;
        }
    }
}
