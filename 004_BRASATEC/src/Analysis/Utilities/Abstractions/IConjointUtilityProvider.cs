using BRASATEC.Data.Conjoint;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRASATEC.Analysis.Utilities.Abstractions
{
    /// <summary>
    /// One utility run of a conjoint exercise: a record of utilities per respondent (one record
    /// under a null ID for aggregate utilities), coded by the attribute model. Disposing it releases
    /// the run.
    /// </summary>
    public interface IConjointUtilityProvider : IUtilityProvider, IDisposable
    {
        int RespondentCount { get; }

        int UtilityCount { get; }

        Task<IEnumerable<string>> GetRespondentIdsAsync(CancellationToken cancellationToken = default);

        Task<UtilityRecord> GetUtilitiesAsync(string id, CancellationToken cancellationToken = default);

        IAttributeModel Model { get; }

        bool ContainsNoneParameter { get; }
    }
}
