/*
 * Declares providers that hold several utility draws per respondent, each fetched by respondent ID
 * and draw number.
 */
using BRASATEC.Analysis;

namespace BRASATEC.Data.Simulation
{
    public interface IUtilityDraws : IUtilityDataProvider
    {
        int NumRespondents { get; }
        int NumDraws { get; }
        bool IsRespondentAvailable(string strID);

        UtilityRecord GetDraw(string strID, int draw);
    }
}
