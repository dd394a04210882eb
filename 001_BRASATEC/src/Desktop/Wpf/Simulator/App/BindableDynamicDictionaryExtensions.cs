/*
 * Decides whether a bindable dynamic dictionary holds no user values. It copies the dynamic
 * members into a plain dictionary and then tests every value except two bookkeeping keys.
 */
using BRASATEC.Desktop.Wpf.Application;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// extensions specific to simulator app for BindableDynamicDictionary
    /// </summary>
    static class BindableDynamicDictionaryExtensions
    {
        public static bool IsEmpty(this BindableDynamicDictionary dict)
        {
            // Grab Dictionary attributes
            Dictionary<string, object> data = new Dictionary<string, object>();

            foreach (string key in dict.GetDynamicMemberNames())
            {
                data[key] = dict[key];
            } 
            // LABEL@INTERNAL and Selected are skipped, and a remaining value counts as empty if it
            // is null or its ToString is an empty string. So {Selected: true, Name: ""} is empty,
            // {Name: " "} is not, and having no remaining keys gives 0 == 0, which is true.
            IEnumerable<KeyValuePair<string, object>> remainingFilterValues = data.Where(v => v.Key != "LABEL@INTERNAL" && v.Key != "Selected");

            // Remove Dictionary default attributes            
            return remainingFilterValues.Count(v => v.Value == null || v.Value.ToString() == String.Empty) == remainingFilterValues.Count();
        }        
    }
}
