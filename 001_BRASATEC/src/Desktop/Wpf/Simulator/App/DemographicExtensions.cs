using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Demographic extensions specific to the simulator app
    /// </summary>
    static class DemographicExtensions
    {
        /// <summary>
        /// Retrieves an array of labels in the demographic table.
        /// </summary>
        /// <param name="demographics">demos</param>
        /// <returns>labels of demo table</returns>
        public static IEnumerable<string> GetVariableLabels(this IDemographicProvider demographics)
        {
            return demographics.DemographicVariables.Select(v => v.Label);
        }

        /// <summary>
        /// Retrieves first a enumerable of all demographic variable labels
        /// and if it contains the column label, retrieves all the distinct values 
        /// for that label.
        /// </summary>
        /// <param name="demographics">demographics</param>
        /// <param name="columnlabel">label of demographic column</param>
        /// <returns>an array of demographic categories</returns>
        public static DemographicVariable.Category[] GetCategories(this IDemographicProvider demographics, string columnlabel)
        {
            // Unknown labels give an empty array instead of throwing.
            if (!GetVariableLabels(demographics).Contains(columnlabel)) return new DemographicVariable.Category[] { };
            // Scans every respondent, so the busy cursor is shown first.
            UIServices.SetBusyState();
            List<string> values = new List<string>();
            foreach (string rid in demographics.RespondentIDs)
            {
                var attrs = demographics.GetRespondent(rid);
                if (attrs != null)
                {
                    string val = (attrs.ContainsKey(columnlabel) ? attrs[columnlabel] : null);
                    // Blank values are skipped and duplicates kept once.
                    if (!String.IsNullOrWhiteSpace(val) && !values.Contains(val)) values.Add(val);
                }
            }
            // Categories sort by ordinal-culture string order, so "10" sorts before "9".
            return values.OrderBy(x => x).Select(v => new DemographicVariable.Category { Label = v, Value = v }).ToArray();
        }

        /// <summary>
        /// Returns true when no respondents or only blank values exist; null is never returned.
        /// </summary>
        public static bool? CanBeContinuousVariable(this IDemographicProvider demographics, string columnlabel)
        {
            foreach (string rid in demographics.RespondentIDs)
            {
                var attrs = demographics.GetRespondent(rid);
                // A missing respondent or a respondent with no entry for this column counts as blank.
                var val = (attrs != null && attrs.ContainsKey(columnlabel) ? attrs[columnlabel] : null);
                // Numbers are checked in the app's current culture, so decimal separators follow
                // that setting.
                if (!String.IsNullOrWhiteSpace(val) && !val.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture)) return false;
            }
            return true;
        }
    }
}
