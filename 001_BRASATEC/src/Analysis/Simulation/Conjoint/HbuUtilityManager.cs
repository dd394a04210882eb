/*
 * Keeps an ordered set of conjoint utility runs and lets callers find, change or remove a run by
 * position, by label or by provider. Each run has a label and an exponent, and the three are held
 * at the same index in three parallel lists. The constructor can seed the set with one run read
 * from an existing file. The async members call the synchronous ones and return completed tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BRASATEC.Analysis;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    internal class HbuUtilityManager : IUtilityRunManager
    {
        /// <summary>
        /// Add and RemoveAt change all three lists together, so index i in each list describes the
        /// same run.
        /// </summary>
        private List<IConjointUtilityProvider> _runs = new List<IConjointUtilityProvider>();
        private List<string> _runLabels = new List<string>();
        private List<double> _exponents = new List<double>();

        public HbuUtilityManager(string file)
        {
            // A missing file leaves the manager empty instead of throwing. An existing file
            // becomes the first run, labelled with its file name without extension: "study.hbu"
            // gives "study".
            if (File.Exists(file))
            {
                var hbu = new LegacyUtilityFileDataProvider(file);

                var label = Path.GetFileNameWithoutExtension(file);

                _runs.Add(hbu);
                _runLabels.Add(label);
                _exponents.Add(1);
            }
        }

        /// <summary>
        /// New runs start with exponent 1. Labels are not checked for uniqueness, and
        /// Remove(string) removes the first run with a matching label.
        /// </summary>
        public void Add(IConjointUtilityProvider provider, string runlabel)
        {
            _runs.Add(provider);
            _runLabels.Add(runlabel);
            _exponents.Add(1);
        }

        public void Remove(IConjointUtilityProvider provider)
        {
            var runidx = _runs.IndexOf(provider);

            // The provider is found by Equals; an unknown provider throws here instead of reaching
            // RemoveAt.
            if (runidx == -1)
            {
                throw new Exception("Utility Run not found.");
            }

            RemoveAt(runidx);
        }

        public void Remove(string runlabel)
        {
            // An unknown label gives index -1, which List.RemoveAt rejects with
            // ArgumentOutOfRangeException.
            RemoveAt(_runLabels.IndexOf(runlabel));
        }

        public void RemoveAt(int idx)
        {
            _runs.RemoveAt(idx);
            _runLabels.RemoveAt(idx);
            _exponents.RemoveAt(idx);
        }

        public void ReplaceLabels(IEnumerable<string> newlabels)
        {
            // Swaps in a new label list without touching runs or exponents, so labels pair with
            // runs only by position.
            _runLabels = newlabels.ToList();
        }

        public int RunCount
        {
            get {
                return _runs.Count;
            }
        }

        public IEnumerable<string> RunLabels
        {
            get {
                return _runLabels;
            }

            private set {
                _runLabels.Clear();

                if (value != null)
                {
                    _runLabels = value.ToList();
                }
            }
        }

        public string GetLabel(int idx)
        {
            return _runLabels[idx];
        }

        public IEnumerable<double> Exponents
        {
            get {
                return _exponents;
            }

            set {
                // The incoming sequence is copied before the current list is cleared, because
                // value may be this same list and clearing it first would empty the source. A null
                // value leaves the manager with no exponents.
                var newExponents = value == null ? null : value.ToList();

                _exponents.Clear();

                if (newExponents != null)
                {
                    _exponents = newExponents;
                }
            }
        }

        public double GetExponent(int idx)
        {
            return _exponents[idx];
        }

        public double GetExponent(string label)
        {
            // The label is turned into a position by a predicate match, then read through the
            // index overload.
            return GetExponent(_runLabels.IndexOf(s => s == label));
        }

        public void SetExponent(int idx, double exponent)
        {
            _exponents[idx] = exponent;
        }

        public void SetExponent(string label, double exponent)
        {
            SetExponent(_runLabels.IndexOf(s => s == label), exponent);
        }

        public IConjointUtilityProvider GetRun(int idx)
        {
            return _runs[idx];
        }

        public IConjointUtilityProvider GetRun(string label)
        {
            return GetRun(_runLabels.IndexOf(s => s == label));
        }

        /// <summary>
        /// Completes synchronously; the token is not consulted.
        /// </summary>
        public Task AddRunAsync(string label, IConjointUtilityProvider provider, CancellationToken cancellationToken = default)
        {
            Add(provider, label);
            return Task.CompletedTask;
        }

        public Task RemoveRunAsync(string label, CancellationToken cancellationToken = default)
        {
            Remove(label);
            return Task.CompletedTask;
        }

        public Task<IConjointUtilityProvider> GetRunAsync(string label, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(GetRun(label));
        }

        public string SelectedUtilityRun { get; set; }
    }
}
