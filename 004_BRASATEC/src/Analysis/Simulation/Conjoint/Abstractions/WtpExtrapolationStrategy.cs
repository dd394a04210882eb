using System.ComponentModel;

namespace BRASATEC.Analysis.Simulation.Conjoint.Abstractions
{
    /// <summary>
    /// How a willingness-to-pay run treats a sampling draw whose price falls outside the price
    /// levels; the Description text is the name shown in the WTP settings.
    /// </summary>
    public enum WtpExtrapolationStrategy
    {
        [Description("Standard")]
        Standard,
        [Description("Rejection Sampling")]
        RejectionSampling,
        [Description("Binary Search")]
        BinarySearch
    }
}
