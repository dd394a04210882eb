/*
 * Converts a scenario's netted share variables, each a title with a list of option labels, into a
 * dictionary from title to the indexes of those options in scenario.Options.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    internal static class NettedShareInfoConverter
    {
        public static INettedShareInfo CreateInfo(IConjointScenario scenario)
        {
            // A scenario with no netted share variables yields null, not an empty dictionary, so
            // callers must handle null.
            if (scenario.Settings.NettedShareVariables.Count() == 0)
                return null;

            string[] optionlabels = scenario.Options.Select(o => o.Label).ToArray();

            var nsinfo = new NetShareDictionary();

            foreach (string nstitle in scenario.Settings.NettedShareVariables.Keys)
            {
                string[] holdout_labels = scenario.Settings.NettedShareVariables[nstitle];

                // A title whose label list is empty is left out of the result.
                if (holdout_labels.Count() == 0)
                    continue;

                // Every label must name an existing option, so the mapping below never meets an
                // unknown label.
                if (!holdout_labels.All(l => optionlabels.Contains(l)))
                    throw new Exception(string.Format("Scenario '{0}' has a netted share '{1}' which contains a product label that does not exist.", scenario.Label, nstitle));

                nsinfo[nstitle] = holdout_labels.Select(l => optionlabels.IndexOf(o => o == l)).ToArray();
            }

            return nsinfo;
        }

        internal class NetShareDictionary : Dictionary<string, int[]>, INettedShareInfo { }
    }

}
