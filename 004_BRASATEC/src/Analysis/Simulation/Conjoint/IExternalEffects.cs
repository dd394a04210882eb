/*
 * Adjusts shares passed by ref, either for an aggregate bucket or for one respondent by ID.
 */
namespace BRASATEC.Analysis.Simulation.Conjoint
{
    interface IExternalEffects
    {
        void ApplyAggregateAdjustment(ref SimulationShareInfo sharebucket);
        void ApplyIndividualAdjustment(string id, ref double[] shares);
    }
}
