using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Simulation;

namespace BRASATEC.Analysis.Utilities.Providers.Individual.Hbu
{
    /// <summary>
    /// The individual utilities of an .hbu file, read whole on opening. The file has no attribute
    /// labels or level values: its attributes are labelled by position (Attribute1, Attribute2, ...)
    /// and its levels valued 1, 2, 3 and so on, until a .val file supplies them.
    /// </summary>
    public class LegacyUtilityFileDataProvider : IConjointUtilityProvider
    {
        private readonly AttributeModel _model = new AttributeModel();
        private readonly bool _containsNone;
        private readonly int _utilityCount;
        private readonly List<UtilityRecord> _records;
        private readonly Dictionary<string, UtilityRecord> _recordsById;

        public LegacyUtilityFileDataProvider(string file)
        {
            var hbu = new HbuFile();
            hbu.Read(file);

            for (int i = 0; i < hbu.NumAttributes; i++)
            {
                // Attributes with one utility for all their levels are continuous.
                _model.AddAttribute("Attribute" + (i + 1),
                    hbu.AttributeCodings[i].IsPerLevel() ? VariableDataType.Categorical : VariableDataType.ContinuousReal,
                    AttributeRankOrder.None, false);
                for (int j = 0; j < hbu.NumLevels[i]; j++)
                {
                    _model.AddAttributeLevel(i, hbu.LevelLabels[i][j], j + 1);
                }
                _model.SetAttributeCodingMethod(i, hbu.AttributeCodings[i]);
            }
            foreach (var interaction in hbu.Interactions)
            {
                _model.AddInteraction(interaction.Attribute1, interaction.Attribute2);
            }

            _containsNone = hbu.NoneIncluded;
            _utilityCount = hbu.NumUtilities;
            _records = hbu.Cases.ToList();
            // A repeated respondent ID throws here.
            _recordsById = _records.ToDictionary(r => r.ID);
        }

        public UtilityType UtilityType => UtilityType.Individual;

        public int RespondentCount => _records.Count;

        /// <summary>
        /// The number of utilities in each case, the None utility included.
        /// </summary>
        public int UtilityCount => _utilityCount;

        /// <summary>
        /// The IDs in file order.
        /// </summary>
        public Task<IEnumerable<string>> GetRespondentIdsAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(_records.Select(r => r.ID));
        }

        public Task<UtilityRecord> GetUtilitiesAsync(string id, CancellationToken cancellationToken = default)
        {
            if (!_recordsById.TryGetValue(id, out UtilityRecord record))
            {
                throw new Exception("The respondent '" + id + "' does not exist in the utility run.");
            }
            return Task.FromResult(record);
        }

        /// <summary>
        /// The same model on every call, so labels and values set on it stay with the provider.
        /// </summary>
        public IAttributeModel Model => _model;

        public bool ContainsNoneParameter => _containsNone;

        /// <summary>
        /// Holds no file open, since the file was read whole on opening. The cases stay readable,
        /// because a run manager may go on using a provider that its importer has disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
