/*
 * Share adjustment by multiplier or by utility, with values 0 and 1.
 */
namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public enum ShareAdjustmentMethod
    {
        Multiplier,
        Utility
    }
}
