/*
 * Keeps utility runs by label. Add, remove and fetch are async and take a cancellation token that
 * defaults to none. SelectedUtilityRun names the selected run by its label.
 */
using BRASATEC.Analysis.Utilities.Abstractions;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface IUtilityRunManager
    {
        int RunCount { get; }

        IEnumerable<string> RunLabels { get; }

        /// <summary>
        /// The label given here is the key that GetRunAsync and RemoveRunAsync later take.
        /// </summary>
        Task AddRunAsync(string label, IConjointUtilityProvider provider, CancellationToken cancellationToken = default);

        Task RemoveRunAsync(string label, CancellationToken cancellationToken = default);

        /// <summary>
        /// Runs are fetched by label; SelectedUtilityRun also holds a label.
        /// </summary>
        Task<IConjointUtilityProvider> GetRunAsync(string label, CancellationToken cancellationToken = default);

        string SelectedUtilityRun { get; set; }
    }
}
