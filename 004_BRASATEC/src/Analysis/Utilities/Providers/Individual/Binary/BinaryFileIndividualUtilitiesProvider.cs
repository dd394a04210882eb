using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Utilities.Providers.Individual.Binary
{
    /// <summary>
    /// Individual utilities stored as a binary utility run file (one record per respondent, with
    /// the attribute model), as a project archive keeps its utility runs. The file is read whole on
    /// opening.
    /// </summary>
    public class BinaryFileIndividualUtilitiesProvider : IConjointUtilityProvider
    {
        private readonly UtilityRunFile _run;
        private readonly Dictionary<string, UtilityRecord> _recordsById;

        public BinaryFileIndividualUtilitiesProvider(string file)
        {
            _run = UtilityRunFile.Read(file);
            _recordsById = _run.Records.ToDictionary(r => r.ID);
        }

        /// <summary>
        /// Writes every respondent of the provider, in the provider's order, to a new file.
        /// </summary>
        public static async Task CreateAsync(string file, IConjointUtilityProvider provider)
        {
            var ids = await provider.GetRespondentIdsAsync().ConfigureAwait(false);
            await UtilityRunFile.WriteAsync(file, provider, ids).ConfigureAwait(false);
        }

        public UtilityType UtilityType => UtilityType.Individual;

        public int RespondentCount => _run.Records.Count;

        public int UtilityCount => _run.UtilityCount;

        public Task<IEnumerable<string>> GetRespondentIdsAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(_run.Records.Select(r => r.ID));
        }

        public Task<UtilityRecord> GetUtilitiesAsync(string id, CancellationToken cancellationToken = default)
        {
            if (!_recordsById.TryGetValue(id, out UtilityRecord record))
            {
                throw new Exception("The respondent '" + id + "' does not exist in the utility run.");
            }
            return Task.FromResult(record);
        }

        public IAttributeModel Model => _run.Model;

        public bool ContainsNoneParameter => _run.ContainsNone;

        /// <summary>
        /// Holds no file open, since the file was read whole on opening; the archive may replace or
        /// delete its member while the provider is in use.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
