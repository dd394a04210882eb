/*
 * Treats a bindable dynamic dictionary as empty when every member other than "LABEL@INTERNAL" and
 * "Selected" is null or prints as an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Desktop.Wpf.Application;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    static class BindableDynamicDictionaryExtensions
    {
        public static bool IsEmpty(this BindableDynamicDictionary dict)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (string property in dict.GetDynamicMemberNames())
            {
                values[property] = dict[property];
            }

            IEnumerable<KeyValuePair<string, object>> temp = values.Where(v => v.Key != "LABEL@INTERNAL" && v.Key != "Selected");
            // Because the matches are compared with the full count, a dictionary holding only the
            // excluded members, or none at all, gives 0 == 0 and counts as empty.
            return temp.Count(v => v.Value == null || v.Value.ToString() == string.Empty) == temp.Count();
        }
    }
}
