/*
 * Objectives that can be combined as flags, since each value is a distinct power of two; for
 * example, Share | Revenue is 3.
 */
using System;
using System.ComponentModel;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    [Flags]
    public enum ObjectiveFunction
    {
        [Description("Share")]
        Share = 1,
        [Description("Revenue")]
        Revenue = 1 << 1,
        [Description("Profit")]
        Profit = 1 << 2,
        [Description("Cost")]
        Cost = 1 << 3,
        [Description("Volume")]
        Volume = 1 << 4
    }
}
