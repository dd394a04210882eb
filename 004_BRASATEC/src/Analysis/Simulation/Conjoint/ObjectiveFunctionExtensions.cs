/*
 * Picks a report title: the share objective takes the simulation method's title, plural by
 * default, and any other objective uses its description.
 */
using System;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static class ObjectiveFunctionExtensions
    {
        public static String ToReportTitle(this ObjectiveFunction func, SimulationMethod method, Boolean pluralshares = true)
        {
            if (func == ObjectiveFunction.Share)
                return method.ToReportTitle(pluralshares);
            return func.ToDescription();
        }
    }
}
