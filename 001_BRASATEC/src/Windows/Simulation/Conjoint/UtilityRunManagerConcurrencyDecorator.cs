using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Utilities.Abstractions;

using Trace = System.Diagnostics.Trace;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// Concurrency decorator for the IUtilityRunManager interface.  Manages handing out pointers to utility runs for the
    /// different calculators.  Don't want everything going through the project.  Also, we want read only access to utilityproviders
    /// to enable concurrency.  This provides a way to do that.  The user gets a handle to the ConjointUtilityProvider concurrency decorator 
    /// that does nothing right away but has the same interface.  The handle disposing method is overridden to contact the concurrency manager
    /// which checks a reference count to see if it can dispose of the object.
    /// </summary>
    internal class UtilityRunManagerConcurrencyDecorator : IUtilityRunManager
    {
        #region variables

        private readonly IUtilityRunManager _runManager;

        /// <summary>
        /// Both dictionaries are keyed by run label and only touched while holding _semaphoreSlim,
        /// so count and provider stay in step.
        /// </summary>
        private readonly Dictionary<string, int> _referenceCounts;
        private readonly Dictionary<string, IConjointUtilityProvider> _referenceProviders;

        /// <summary>
        /// Single-entry lock guarding the reference tables for both GetRunAsync and handle
        /// disposal.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        #endregion //variables

        #region constructor

        public UtilityRunManagerConcurrencyDecorator(IUtilityRunManager runManager)
        {
            _runManager = runManager;
            _referenceCounts = new Dictionary<string, int>();
            _referenceProviders = new Dictionary<string, IConjointUtilityProvider>();
        }

        #endregion //constructor

        #region IUtilityRunManager calls (add, remove, count, labels are just passed through)

        /// <summary>
        /// This is sometimes needed to get to the utility runs directly (such as when adding run from resource string)
        /// </summary>
        public IUtilityRunManager RunManager
        {
            get { return _runManager; }
        }

        public int RunCount
        {
            get { return _runManager.RunCount; }
        }

        public IEnumerable<string> RunLabels
        {
            get { return _runManager.RunLabels; }
        }

        public Task AddRunAsync(string label, IConjointUtilityProvider provider, CancellationToken cancellationToken)
        {
            return _runManager.AddRunAsync(label, provider, cancellationToken);
        }

        public Task RemoveRunAsync(string label, CancellationToken cancellationToken)
        {
            return _runManager.RemoveRunAsync(label, cancellationToken);
        }

        #endregion

        #region get run (this is the interesting one)

        /// <summary>
        /// Returns a utility run, but one that can be read concurrently.  Even if it is the last of a set of concurrent runs, information on the run is not deleted
        /// until the last reference is disposed.  At that point, if that provider is disposable, we can dispose it as well.
        /// </summary>
        public async Task<IConjointUtilityProvider> GetRunAsync(string label, CancellationToken cancellationToken)
        {
            // The cancellation token is not passed to the wait, so a cancelled request still waits
            // for the lock.
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                // Example: three GetRunAsync calls for "Run1" give a count of 3 and one underlying
                // provider; the third handle disposed brings it to 0 and disposes the provider.
                if (_referenceCounts.ContainsKey(label))
                {
                    _referenceCounts[label]++;
                    Trace.WriteLine(string.Format("Concurrency Manager: Requesting utility run '{0}' -- incrementing reference count to {1}", label, _referenceCounts[label]));
                }
                else
                {
                    Trace.WriteLine(string.Format("Concurrency Manager: Requesting utility run '{0}' -- creating new provider", label));
                    //create a new run and setup the reference count
                    var provider = await _runManager.GetRunAsync(label, cancellationToken);
                    _referenceProviders[label] = provider;
                    _referenceCounts[label] = 1;
                }
                //here is where we allow the user to get an IConjointUtilityProvider and dispose it (sort of) but trigger 
                //the concurrency decorator onDispose to do the rest when the reference count gets to zero
                return new ConjointUtilityProviderConcurrencyDecorator(_referenceProviders[label], () =>
                {
                    // Blocking wait, since Dispose is synchronous; disposing a handle from inside
                    // code that already holds this lock would deadlock.
                    _semaphoreSlim.Wait();
                    try
                    {
                        _referenceCounts[label]--;
                        if (_referenceCounts[label] == 0)
                        {
                            Trace.WriteLine(string.Format("Concurrency Manager: No more references to utility run '{0}' -- removing from the providers", label));
                            (_referenceProviders[label] as IDisposable)?.Dispose();

                            // Removing both entries means the next request for this label fetches
                            // a fresh provider from the wrapped manager.
                            _referenceProviders.Remove(label);
                            _referenceCounts.Remove(label);
                        }
                        else
                        {
                            Trace.WriteLine(string.Format("Concurrency Manager: Utility run '{0}' -- decrementing reference count to {1}", label, _referenceCounts[label]));
                        }
                    }
                    finally
                    {
                        _semaphoreSlim.Release();
                    }
                });
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        #endregion //get run

        #region selected utility run

        /// <summary>
        /// We use a decorator to for the IConjointUtilityProvider and pass it out instead of the original interface in order to make the runs readonly
        /// and concurrent.  But the methods for the manager itself hold some state.  CachedUtilitySet is the list of utility runs that are combined
        /// along with selected utility run to get utility combination.  If that utility run is selected we need the concatenation of all the runs
        /// to be appropriately read in.  So we need the contents of the ConjointUtilityProvider, not the decorator.  Just passing this function through
        /// allows us to save off the original ConjointUtilityProvider before passing out the Decoratored one in the GetRun call above.
        /// </summary>
        public string SelectedUtilityRun
        {
            get { return _runManager.SelectedUtilityRun; }
            set { _runManager.SelectedUtilityRun = value; }
        }

        #endregion //selected utility run

        #region IDisposable

        /// <summary>
        /// Just dispose of the semaphore, here we assume the project will dispose the runmanager directly.  Otherwise we would need to check reference counts here.
        /// SemaphoreSlim can be waited on and released to trigger in the dispose but we don't want to mess with it here since this is happening on projectclose.
        /// </summary>
        public void Dispose()
        {
            _semaphoreSlim.Dispose();
        }

        #endregion //IDisposable
    }
}
