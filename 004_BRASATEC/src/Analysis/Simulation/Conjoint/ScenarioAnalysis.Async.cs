using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Application;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data.Conjoint;
using BRASATEC.Shared.Progress.Abstractions;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static partial class ScenarioAnalysis
    {
        /// <summary>
        /// Runs the scenario as Run does, on a utility run: the run's records are read once, a
        /// search runs at most the configuration's MaxDegreeOfParallelism tasks at once, the run's
        /// progress goes to the reporter and the token cancels it. A run that fails after the
        /// token was cancelled ends in OperationCanceledException; a search cancelled with results
        /// returns them with its warning.
        /// </summary>
        public static async Task<SimulationResult> RunAsync(IConjointScenario scenario,
            IConjointUtilityProvider utilities,
            double exponent,
            IConjointExerciseInfo exercise,
            ISegmentationProvider segments,
            IRespondentWeightingProvider weighting,
            CultureInfo locale,
            ISimulatorConfiguration configuration,
            IProgress<ProgressUpdate> progress,
            CancellationToken cancellationToken)
        {
            IUtilityDataProvider records = await ReadUtilitiesAsync(utilities, cancellationToken).ConfigureAwait(false);

            SimulationResult result = scenario.Run(records, exponent, exercise, segments, weighting, locale, new ProgressReporterMeter(progress, cancellationToken),
                null, configuration.MaxDegreeOfParallelism);
            if (!result.Success)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
            return result;
        }

        /// <summary>
        /// Reads the utility run once: every respondent's record, or the aggregate utilities.
        /// </summary>
        internal static async Task<IUtilityDataProvider> ReadUtilitiesAsync(IConjointUtilityProvider utilities, CancellationToken cancellationToken)
        {
            if (utilities.UtilityType == UtilityType.Individual)
            {
                List<UtilityRecord> respondents = new List<UtilityRecord>();
                foreach (string id in await utilities.GetRespondentIdsAsync(cancellationToken).ConfigureAwait(false))
                {
                    respondents.Add(await utilities.GetUtilitiesAsync(id, cancellationToken).ConfigureAwait(false));
                }
                return new IndividualUtilityRecords(utilities, respondents.ToArray());
            }

            // Aggregate utilities are the one record under a null ID.
            return new AggregateUtilityRecords(utilities, (await utilities.GetUtilitiesAsync(null, cancellationToken).ConfigureAwait(false)).Utilities);
        }

        /// <summary>
        /// A utility run's individual records, read once, in the run's respondent order.
        /// </summary>
        private class IndividualUtilityRecords : IIndividualUtilities
        {
            private readonly IConjointUtilityProvider run;
            private readonly UtilityRecord[] respondents;

            public IndividualUtilityRecords(IConjointUtilityProvider run, UtilityRecord[] respondents)
            {
                this.run = run;
                this.respondents = respondents;
            }

            public UtilityType UtilityType => run.UtilityType;

            public int UtilityCount => run.UtilityCount;

            public bool ContainsNoneParameter => run.ContainsNoneParameter;

            public int RespondentCount => respondents.Length;

            public IAttributeModel GetAttributeModel() => run.Model;

            public UtilityRecord GetRespondent(int idx) => respondents[idx];
        }

        /// <summary>
        /// A utility run's aggregate utilities, read once.
        /// </summary>
        private class AggregateUtilityRecords : IAggregateUtilities
        {
            private readonly IConjointUtilityProvider run;

            public AggregateUtilityRecords(IConjointUtilityProvider run, double[] utilities)
            {
                this.run = run;
                Utilities = utilities;
            }

            public UtilityType UtilityType => run.UtilityType;

            public int UtilityCount => run.UtilityCount;

            public bool ContainsNoneParameter => run.ContainsNoneParameter;

            public double[] Utilities { get; }

            public IAttributeModel GetAttributeModel() => run.Model;
        }

        /// <summary>
        /// The progress meter the simulations drive, reported as progress updates: a position
        /// becomes the fraction of the range set by SetParameters (none while visual progress is
        /// off), and a cancel is the token's, while cancelling is enabled.
        /// </summary>
        private class ProgressReporterMeter : IProgressMeter
        {
            private readonly IProgress<ProgressUpdate> progress;
            private readonly CancellationToken cancellationToken;
            private int minimum;
            private int maximum;
            private bool visual = true;
            private bool cancelenabled = true;

            public ProgressReporterMeter(IProgress<ProgressUpdate> progress, CancellationToken cancellationToken)
            {
                this.progress = progress;
                this.cancellationToken = cancellationToken;
            }

            public void SetParameters(int minimum, int maximum, int step)
            {
                this.minimum = minimum;
                this.maximum = maximum;
            }

            public void EnableVisualProgress(bool enable)
            {
                visual = enable;
            }

            public void EnableCancel(bool enable)
            {
                cancelenabled = enable;
            }

            public void Begin()
            {
                progress?.Report(new ProgressUpdate(visual ? 0 : (double?)null, null, null));
            }

            public void SetPosition(int position, string message)
            {
                progress?.Report(new ProgressUpdate(visual && maximum > minimum ? (double)(position - minimum) / (maximum - minimum) : (double?)null, message, null));
            }

            public bool CheckForCancel()
            {
                return cancelenabled && cancellationToken.IsCancellationRequested;
            }

            /// <summary>
            /// Clears the position and the message.
            /// </summary>
            public void End()
            {
                progress?.Report(new ProgressUpdate(0, string.Empty, null));
            }
        }
    }
}
