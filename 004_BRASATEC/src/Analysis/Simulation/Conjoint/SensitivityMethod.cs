/*
 * Choices for sensitivity runs, numbered 0 to 2 in the order listed.
 */
namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public enum SensitivityMethod
    {
        Sequential,
        Parallel,
        Exhaustive
    }
}
