using System.Collections.Generic;

namespace BRASATEC.Data.Demographics.Abstractions
{
    /// <summary>
    /// The demographic (segmentation) data of a conjoint project's respondents.
    /// </summary>
    public interface IDemographicProvider
    {
        IEnumerable<DemographicVariable> DemographicVariables { get; }

        IEnumerable<string> RespondentIDs { get; }

        /// <summary>
        /// The respondent's answers by variable label, or null for an unknown respondent.
        /// </summary>
        Dictionary<string, string> GetRespondent(string id);
    }
}
