/*
 * Shares one utility provider per run label among callers and counts how many wrappers are handed
 * out for it. GetRunAsync takes a single-entry semaphore. It then either reuses the cached
 * provider and raises its count, or fetches the provider from the wrapped run manager and starts
 * the count at one. Either way it returns a wrapper whose Dispose lowers the count under the same
 * semaphore. At zero, that Dispose disposes the provider if it is disposable and forgets the
 * label. All other members forward directly, without the lock or the cache, so each returned
 * wrapper must be disposed for its provider to be released.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Simulation.Conjoint;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class UtilityRunManagerConcurrencyDecorator : IUtilityRunManager, IDisposable
    {
        private readonly IUtilityRunManager _runManager;
        /// <summary>
        /// Live wrapper count per label; a label is in both dictionaries or in neither, since they
        /// are filled and emptied together.
        /// </summary>
        private readonly Dictionary<string, int> _referenceCounts;
        private readonly Dictionary<string, IConjointUtilityProvider> _referenceProviders;
        /// <summary>
        /// Count of one, so it acts as a lock over both dictionaries for GetRunAsync and for the
        /// release callbacks.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        public UtilityRunManagerConcurrencyDecorator(IUtilityRunManager runManager)
        {
            _runManager = runManager;
            _referenceCounts = new Dictionary<string, int>();
            _referenceProviders = new Dictionary<string, IConjointUtilityProvider>();
        }

        /// <summary>
        /// Calls made through this property bypass the reference counting.
        /// </summary>
        public IUtilityRunManager RunManager => _runManager;

        public int RunCount => _runManager.RunCount;

        public IEnumerable<string> RunLabels => _runManager.RunLabels;

        public Task AddRunAsync(string label, IConjointUtilityProvider provider, CancellationToken cancellationToken)
        {
            return _runManager.AddRunAsync(label, provider, cancellationToken);
        }

        /// <summary>
        /// Does not touch the cache, so a provider already handed out stays cached until its count
        /// reaches zero.
        /// </summary>
        public Task RemoveRunAsync(string label, CancellationToken cancellationToken)
        {
            return _runManager.RemoveRunAsync(label, cancellationToken);
        }

        public async Task<IConjointUtilityProvider> GetRunAsync(string label, CancellationToken cancellationToken)
        {
            // The lock is held across the whole method, including the fetch below, so two first
            // requests for one label cannot both create a provider; the second one finds the
            // count.
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                // if we've already contacted the concurrency provider, we increment the reference count and we return a new
                // decorator object on top of the existing provider.
                if (_referenceCounts.ContainsKey(label))
                {
                    // For example, if two wrappers for run "A" are live, the count goes from 2 to
                    // 3 and the cached provider is reused.
                    _referenceCounts[label]++;
                    System.Diagnostics.Trace.WriteLine($"Concurrency Manager: Requesting utility run '{label}' -- incrementing reference count to {_referenceCounts[label]}");
                    return new ConjointUtilityProviderConcurrencyDecorator(_referenceProviders[label], () =>
                    {
                        // The callback runs later, outside GetRunAsync, so it takes the lock
                        // itself. For example, a count of 2 drops to 1 and is only logged. A count
                        // of 1 drops to 0, disposes the provider and removes both entries, so the
                        // next request fetches a fresh one.
                        _semaphoreSlim.Wait();
                        try
                        {
                            _referenceCounts[label]--;
                            if (_referenceCounts[label] == 0)
                            {
                                System.Diagnostics.Trace.WriteLine("Concurrency Manager: No more references to utility run '" + label + "' -- removing from the providers");
                                (_referenceProviders[label] as IDisposable)?.Dispose();
                                _referenceProviders.Remove(label);
                                _referenceCounts.Remove(label);
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine($"Concurrency Manager: Utility run '{label}' -- decrementing reference count to {_referenceCounts[label]}");
                            }
                        }
                        finally
                        {
                            _semaphoreSlim.Release();
                        }
                    });
                }

                System.Diagnostics.Trace.WriteLine("Concurrency Manager: Requesting utility run '" + label + "' -- creating new provider");
                // if we haven't contacted the provider before, we request the conjoint utility provider from the run manager,
                // place it in the dictionary, and return a new decorator object on top of the new provider.
                var provider = await _runManager.GetRunAsync(label, cancellationToken);
                // The provider is stored only after the fetch succeeds; if the fetch throws,
                // neither dictionary changes and the finally still releases the lock.
                _referenceProviders[label] = provider;
                _referenceCounts[label] = 1;

                // Same release logic as the cached branch, built for the first wrapper of this
                // label.
                return new ConjointUtilityProviderConcurrencyDecorator(_referenceProviders[label], () =>
                {
                    _semaphoreSlim.Wait();
                    try
                    {
                        _referenceCounts[label]--;
                        if (_referenceCounts[label] == 0)
                        {
                            System.Diagnostics.Trace.WriteLine("Concurrency Manager: No more references to utility run '" + label + "' -- removing from the providers");
                            (_referenceProviders[label] as IDisposable)?.Dispose();
                            _referenceProviders.Remove(label);
                            _referenceCounts.Remove(label);
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine($"Concurrency Manager: Utility run '{label}' -- decrementing reference count to {_referenceCounts[label]}");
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
                // Runs on every exit, including both returns and exceptions.
                _semaphoreSlim.Release();
            }
        }

        public string SelectedUtilityRun
        {
            get => _runManager.SelectedUtilityRun;
            set => _runManager.SelectedUtilityRun = value;
        }

        /// <summary>
        /// Disposes only the semaphore; cached providers are left as they are.
        /// </summary>
        public void Dispose()
        {
            _semaphoreSlim.Dispose();
        }
    }
}
