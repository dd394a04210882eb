/*
 * Looks up a respondent's weight by ID, returning a bool and passing the weight through ref.
 */
namespace BRASATEC.Analysis.Simulation
{
    public interface IRespondentWeightingProvider
    {
        bool GetWeight(string id, ref double weight);
    }
}
