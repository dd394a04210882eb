/*
 * Gives every respondent a weight of 1.0 and reports success for any id.
 */
namespace BRASATEC.Analysis.Simulation
{
    public class DefaultRespondentWeightingProvider : IRespondentWeightingProvider
    {
        public bool GetWeight(string id, ref double weight)
        {
            weight = 1.0;
            return true;
        }
    }
}
