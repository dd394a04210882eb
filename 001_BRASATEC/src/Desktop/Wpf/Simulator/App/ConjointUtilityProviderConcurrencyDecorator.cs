/*
 * Wraps a conjoint utility provider so that every property and call passes straight through to it.
 * Dispose runs a callback given by the creator and does not dispose the wrapped provider. The run
 * manager decorator uses that callback to drop one reference to a provider that several callers
 * share.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class ConjointUtilityProviderConcurrencyDecorator : IConjointUtilityProvider, IDisposable
    {
        /// <summary>
        /// Inner provider, which other wrappers may share, so this class never disposes it itself.
        /// </summary>
        private readonly IConjointUtilityProvider _utilityProvider;
        private readonly Action _onDispose;

        public ConjointUtilityProviderConcurrencyDecorator(IConjointUtilityProvider utilityProvider, Action onDispose)
        {
            _utilityProvider = utilityProvider;
            _onDispose = onDispose;
        }

        public UtilityType UtilityType => _utilityProvider.UtilityType;

        public int RespondentCount => _utilityProvider.RespondentCount;

        public int UtilityCount => _utilityProvider.UtilityCount;

        public Task<IEnumerable<string>> GetRespondentIdsAsync(CancellationToken cancellationToken)
        {
            return _utilityProvider.GetRespondentIdsAsync(cancellationToken);
        }

        public Task<UtilityRecord> GetUtilitiesAsync(string id, CancellationToken cancellationToken)
        {
            return _utilityProvider.GetUtilitiesAsync(id, cancellationToken);
        }

        public IAttributeModel Model => _utilityProvider.Model;

        public bool ContainsNoneParameter => _utilityProvider.ContainsNoneParameter;

        public void Dispose()
        {
            // Runs the creator's release logic each time Dispose is called.
            _onDispose();
        }
    }
}
