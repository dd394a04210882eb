/*
 * A weighting provider that throws NotSupportedException for every request.
 */
namespace BRASATEC.Analysis.Simulation
{
    public class UtilityRunRespondentWeighting : IRespondentWeightingProvider
    {
        public bool GetWeight(string id, ref double weight)
        {
            throw new System.NotSupportedException("Utility run respondent weighting is not supported.");
        }
    }
}
