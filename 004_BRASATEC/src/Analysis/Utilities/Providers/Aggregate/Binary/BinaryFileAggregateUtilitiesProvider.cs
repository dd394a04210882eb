using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Utilities.Providers.Aggregate.Binary
{
    /// <summary>
    /// Aggregate utilities stored as a binary utility run file (a single record, with the attribute
    /// model), as a project archive keeps its utility runs. The file is read whole on opening.
    /// </summary>
    public class BinaryFileAggregateUtilitiesProvider : IConjointUtilityProvider
    {
        private readonly UtilityRunFile _run;

        public BinaryFileAggregateUtilitiesProvider(string file)
        {
            _run = UtilityRunFile.Read(file);
        }

        /// <summary>
        /// Writes the provider's single set of utilities (asked for under a null ID) to a new file.
        /// </summary>
        public static Task CreateAsync(string file, IConjointUtilityProvider provider)
        {
            return UtilityRunFile.WriteAsync(file, provider, new string[] { null });
        }

        public UtilityType UtilityType => UtilityType.Aggregate;

        /// <summary>
        /// One set of utilities stands for all respondents.
        /// </summary>
        public int RespondentCount => _run.Records.Count;

        public int UtilityCount => _run.UtilityCount;

        public Task<IEnumerable<string>> GetRespondentIdsAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(_run.Records.Select(r => r.ID));
        }

        /// <summary>
        /// The single set of utilities, whatever the ID.
        /// </summary>
        public Task<UtilityRecord> GetUtilitiesAsync(string id, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(_run.Records[0]);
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
