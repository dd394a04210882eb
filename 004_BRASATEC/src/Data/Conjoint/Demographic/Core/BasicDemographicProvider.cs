/*
 * Keeps the variables in a list and each respondent's answers in a dictionary keyed by ID, with a
 * list of the IDs beside it that fixes their order; each method that adds, removes or renames a
 * respondent changes both. Answers go in and come out as copies, so callers never hold the
 * provider's own dictionaries, while variable changes are carried into every stored answer set.
 * Derived providers fill the variables through AddVariables.
 */
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Data.Demographics.Abstractions;

namespace BRASATEC.Data.Conjoint.Demographic.Core
{
    /// <summary>
    /// Demographics held in memory: the variables, and each respondent's answers by variable
    /// label, in the order the respondents were added.
    /// </summary>
    public class BasicDemographicProvider : IDemographicProvider
    {
        private readonly List<DemographicVariable> variables = new List<DemographicVariable>();
        /// <summary>
        /// Order in which respondents were first set; a renamed respondent keeps its place.
        /// </summary>
        private readonly List<string> respondentids = new List<string>();
        private readonly Dictionary<string, Dictionary<string, string>> respondents = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Instances come from CreateNew or from derived classes.
        /// </summary>
        protected BasicDemographicProvider() { }

        /// <summary>
        /// A provider with the given variables (none when null) and no respondents.
        /// </summary>
        public static BasicDemographicProvider CreateNew(IEnumerable<DemographicVariable> variables = null)
        {
            var provider = new BasicDemographicProvider();
            provider.AddVariables(variables);
            return provider;
        }

        /// <summary>
        /// Appends as given, without checking for repeated labels; the indexer then returns the
        /// first.
        /// </summary>
        protected void AddVariables(IEnumerable<DemographicVariable> variables)
        {
            if (variables != null)
            {
                this.variables.AddRange(variables);
            }
        }

        public IEnumerable<DemographicVariable> DemographicVariables
        {
            get { return variables; }
        }

        public IEnumerable<string> RespondentIDs
        {
            get { return respondentids; }
        }

        public DemographicVariable this[string label]
        {
            get { return variables.FirstOrDefault(v => v.Label == label); }
        }

        /// <summary>
        /// A copy of the respondent's answers, so that changing it leaves the provider as it was
        /// until SetRespondent. Like a row of a table it has an answer for every variable, empty
        /// where none was given.
        /// </summary>
        public Dictionary<string, string> GetRespondent(string id)
        {
            Dictionary<string, string> values;
            // The null check is needed because Dictionary.TryGetValue throws on a null key.
            // Example: with variables A and B and stored {A: 1}, the result is {A: 1, B: empty}.
            if (id != null && respondents.TryGetValue(id, out values))
            {
                var answers = new Dictionary<string, string>(values);
                foreach (DemographicVariable variable in variables.Where(v => !answers.ContainsKey(v.Label)))
                {
                    answers[variable.Label] = string.Empty;
                }
                return answers;
            }
            return null;
        }

        public void SetRespondent(string id, Dictionary<string, string> values)
        {
            // Only a new ID is appended, so setting an existing respondent again keeps its place
            // in the order.
            if (!respondents.ContainsKey(id))
            {
                respondentids.Add(id);
            }
            respondents[id] = new Dictionary<string, string>(values);
        }

        public void RemoveRespondent(string id)
        {
            // Remove returns false for an unknown ID, which leaves the ID list untouched.
            if (respondents.Remove(id))
            {
                respondentids.Remove(id);
            }
        }

        public void RenameRespondent(string oldid, string newid)
        {
            Dictionary<string, string> values;
            if (respondents.TryGetValue(oldid, out values))
            {
                respondents.Remove(oldid);
                // The stored dictionary moves to the new key without being copied.
                respondents[newid] = values;
                respondentids[respondentids.IndexOf(oldid)] = newid;
            }
        }

        public void AddVariable(DemographicVariable variable)
        {
            variables.Add(variable);
        }

        public void RemoveVariable(string label)
        {
            // Every variable with the label goes; removing an answer the respondent never had does
            // nothing.
            variables.RemoveAll(v => v.Label == label);
            foreach (Dictionary<string, string> values in respondents.Values)
            {
                values.Remove(label);
            }
        }

        public void RenameVariable(string oldlabel, string newlabel)
        {
            // The variable objects change in place, so holders of them see the new label.
            foreach (DemographicVariable variable in variables.Where(v => v.Label == oldlabel))
            {
                variable.Label = newlabel;
            }
            foreach (Dictionary<string, string> values in respondents.Values)
            {
                string value;
                if (values.TryGetValue(oldlabel, out value))
                {
                    // An answer already stored under newlabel is replaced.
                    values.Remove(oldlabel);
                    values[newlabel] = value;
                }
            }
        }
    }
}
