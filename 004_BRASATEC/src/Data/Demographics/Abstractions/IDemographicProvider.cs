using System.Collections.Generic;

namespace BRASATEC.Data.Demographics.Abstractions
{
    /// <summary>
    /// The demographic (segmentation) data of a conjoint project's respondents.
    /// </summary>
    public interface IDemographicProvider : IDemographicVariableInfo
    {
        IEnumerable<string> RespondentIDs { get; }

        /// <summary>
        /// The variable with the label, or null when there is none.
        /// </summary>
        DemographicVariable this[string label] { get; }

        /// <summary>
        /// The respondent's answers by variable label, or null for an unknown respondent.
        /// </summary>
        Dictionary<string, string> GetRespondent(string id);

        /// <summary>
        /// Replaces the respondent's answers by variable label; an unknown ID adds the respondent.
        /// </summary>
        void SetRespondent(string id, Dictionary<string, string> values);

        void RemoveRespondent(string id);

        /// <summary>
        /// Gives the respondent's answers to another ID.
        /// </summary>
        void RenameRespondent(string oldid, string newid);

        void AddVariable(DemographicVariable variable);

        /// <summary>
        /// Removes the variable and every respondent's answer to it.
        /// </summary>
        void RemoveVariable(string label);

        /// <summary>
        /// Relabels the variable and every respondent's answer to it.
        /// </summary>
        void RenameVariable(string oldlabel, string newlabel);
    }
}
