using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BRASATEC.Analysis.Utilities.Abstractions;
using System.Threading;
using BRASATEC.Analysis.Utilities.Abstractions.IndividualResults;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// This decorator provides the object that is disposed by the concurrency decorator.  This object is actually a wrapper for the IConjointUtilityProvider and provides a way to
    /// trigger the onDispose action passed in by the concurrency manager.  Just creating a wrapper provides no data movement so the concurrency overhead is very small.
    /// </summary>
    internal class ConjointUtilityProviderConcurrencyDecorator : IConjointUtilityProvider
    {
        #region variables

        private readonly IConjointUtilityProvider _utilityProvider;
        private readonly Action _onDispose;

        #endregion //variables

        #region constructor

        /// <summary>
        /// onDispose is called in the dispose method of this wrapper to indicate to the concurrency manager that the user is done using this runif count hits 0
        /// </summary>
        /// <param name="utilityProvider"></param>
        /// <param name="onDispose"></param>
        public ConjointUtilityProviderConcurrencyDecorator(IConjointUtilityProvider utilityProvider, Action onDispose)
        {
            _utilityProvider = utilityProvider;
            _onDispose = onDispose;
        }

        #endregion //constructor

        #region IConjointUtilityProvider calls (just pass through)

        public Task<ConjointUtilityProviderMetaData> GetConjointMetaDataAsync(CancellationToken cancellationToken)
        {
            return _utilityProvider.GetConjointMetaDataAsync(cancellationToken);
        }

        public Task<UtilityProviderMetaData> GetProviderMetaDataAsync(CancellationToken cancellationToken)
        {
            return _utilityProvider.GetProviderMetaDataAsync(cancellationToken);
        }

        public Task<UtilityRecord> GetUtilitiesAsync(string id, CancellationToken cancellationToken)
        {
            return _utilityProvider.GetUtilitiesAsync(id, cancellationToken);
        }

        public Task<IEnumerable<string>> GetRespondentIdsAsync(CancellationToken cancellationToken)
        {
            return _utilityProvider.GetRespondentIdsAsync(cancellationToken);
        } 
        #endregion

        #region IDisposable

        /// <summary>
        /// This is the one method that is not a passthrough.  The run may not be disposed, instead it is the responsibility of the concurrency manager to determine
        /// when to dispose of the run (when nothing else is using that run).  So dispose does not dispose of the object but instead tells the concurrency manager
        /// to decrement the reference count.
        /// </summary>
        public void Dispose()
        {
            _onDispose.Invoke();
        }

        #endregion //IDisposable
    }
}
