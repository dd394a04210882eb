using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BRASATEC.Data.Demographics.Abstractions;

namespace BRASATEC.Desktop.Data.Demographics
{
    /// <summary>
    /// Writes a project's demographics store (.sdf): a plain XML file holding the variables with
    /// their types and categories, and one element per respondent with the answers by variable.
    /// </summary>
    public static class SdfDemographicFileWriter
    {
        internal const string RootElement = "Demographics";
        internal const string VariableElement = "Variable";
        internal const string CategoryElement = "Category";
        internal const string RespondentElement = "Respondent";
        internal const string ValueElement = "Value";
        internal const string LabelAttribute = "Label";
        internal const string TypeAttribute = "Type";
        internal const string ValueAttribute = "Value";
        internal const string IDAttribute = "ID";
        internal const string VariableAttribute = "Variable";

        /// <summary>
        /// Writes the source's variables and respondents to the file, replacing what it held.
        /// </summary>
        public static void CreateFromSource(string file, IDemographicProvider source)
        {
            Write(file, source.DemographicVariables, source.RespondentIDs.Select(id => new KeyValuePair<string, Dictionary<string, string>>(id, source.GetRespondent(id))));
        }

        internal static void Write(string file, IEnumerable<DemographicVariable> variables, IEnumerable<KeyValuePair<string, Dictionary<string, string>>> respondents)
        {
            var root = new XElement(RootElement);
            foreach (DemographicVariable variable in variables)
            {
                root.Add(new XElement(VariableElement,
                    new XAttribute(LabelAttribute, variable.Label ?? string.Empty),
                    new XAttribute(TypeAttribute, variable.VariableType),
                    (variable.Categories ?? new DemographicVariable.Category[0]).Select(c => new XElement(CategoryElement,
                        new XAttribute(LabelAttribute, c.Label ?? string.Empty),
                        new XAttribute(ValueAttribute, c.Value ?? string.Empty)))));
            }
            foreach (KeyValuePair<string, Dictionary<string, string>> respondent in respondents)
            {
                // Answers without a value (a logic variable has none) are not stored.
                root.Add(new XElement(RespondentElement,
                    new XAttribute(IDAttribute, respondent.Key),
                    respondent.Value.Where(v => v.Value != null).Select(v => new XElement(ValueElement, new XAttribute(VariableAttribute, v.Key), v.Value))));
            }
            new XDocument(root).Save(file);
        }
    }
}
