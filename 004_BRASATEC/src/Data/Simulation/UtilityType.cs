/*
 * Lists the kinds of utility data a provider can hold.
 */
namespace BRASATEC.Data.Simulation
{
    public enum UtilityType { Individual, Aggregate, Segments, Draws }
}
