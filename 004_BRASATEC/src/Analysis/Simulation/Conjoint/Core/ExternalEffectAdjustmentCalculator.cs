using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data.Conjoint;
using BRASATEC.Shared.Progress.Abstractions;

namespace BRASATEC.Analysis.Simulation.Conjoint.Core
{
    /// <summary>
    /// Solves for the share adjustments of a scenario's external effects that make its simulated
    /// shares (products, then None when the scenario includes it) match target shares: additive
    /// utility adjustments, or aggregate share multipliers. The targets are normalized in place to
    /// sum to 1. The scenario is simulated with its own method and external effects, for the
    /// whole sample, with range attributes at their defaults, as ExponentCalculator does.
    /// </summary>
    public static class ExternalEffectAdjustmentCalculator
    {
        /// <summary>
        /// The solve stops once every simulated share is this close to its target.
        /// </summary>
        private const double Tolerance = 0.00001;

        private const int MaxIterations = 1000;

        /// <summary>
        /// Each pass adds ln(target / share) to a product's adjustment, which the methods add to
        /// its utility after the exponent; under share of preference that moves the product's
        /// logit share to the target when all else stays the same. A product whose target or share
        /// is 0 keeps its adjustment, since no finite adjustment reaches it. Converged is false
        /// when the shares are still apart after MaxIterations passes.
        /// </summary>
        public static async Task<(double[] Adjustments, bool Converged)> ComputeUtilityAdjustmentAsync(double[] targets, bool usemultistore, IConjointScenario scenario,
            IConjointUtilityProvider utilities, double exponent, IConjointExerciseInfo exercise, IRespondentWeightingProvider weighting, CultureInfo locale,
            ISimulatorConfiguration configuration, IProgress<ProgressUpdate> progress, CancellationToken cancellationToken)
        {
            Normalize(targets);
            IUtilityDataProvider records = await ScenarioAnalysis.ReadUtilitiesAsync(utilities, cancellationToken).ConfigureAwait(false);

            return await Task.Run(() =>
            {
                ConjointScenarioSettings settings = CreateSettings(scenario, usemultistore, ShareAdjustmentMethod.Utility);
                double[] adjustments = new double[targets.Length];
                settings.ExternalEffectsSettings.UtilityAdjustments = adjustments;

                for (int iteration = 1; iteration <= MaxIterations; iteration++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    double[] shares = SimulateShares(scenario, settings, records, exponent, exercise, weighting, locale);
                    double difference = shares.Select((s, i) => Math.Abs(s - targets[i])).Max();
                    progress?.Report(new ProgressUpdate((double)iteration / MaxIterations, $"Largest difference from the target shares: {difference:P3}", null));
                    if (difference < Tolerance)
                    {
                        return (adjustments, true);
                    }

                    for (int i = 0; i < adjustments.Length; i++)
                    {
                        if (targets[i] > 0 && shares[i] > 0)
                        {
                            adjustments[i] += Math.Log(targets[i] / shares[i]);
                        }
                    }
                }
                return (adjustments, false);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The shares are simulated once with every multiplier at 1 (so awareness and multistore
        /// apply as they will with the multipliers); a multiplier of target / share then scales
        /// each share to its target, and as those sum to 1 the renormalization keeps them there.
        /// </summary>
        public static async Task<double[]> ComputeMultiplierAdjustmentAsync(double[] targets, bool usemultistore, IConjointScenario scenario,
            IConjointUtilityProvider utilities, double exponent, IConjointExerciseInfo exercise, IRespondentWeightingProvider weighting, CultureInfo locale,
            ISimulatorConfiguration configuration)
        {
            Normalize(targets);
            IUtilityDataProvider records = await ScenarioAnalysis.ReadUtilitiesAsync(utilities, CancellationToken.None).ConfigureAwait(false);

            return await Task.Run(() =>
            {
                ConjointScenarioSettings settings = CreateSettings(scenario, usemultistore, ShareAdjustmentMethod.Multiplier);
                settings.ExternalEffectsSettings.MultiplierAdjustments = Enumerable.Repeat(1.0, targets.Length).ToArray();

                double[] shares = SimulateShares(scenario, settings, records, exponent, exercise, weighting, locale);
                return targets.Select((t, i) => t / shares[i]).ToArray();
            }).ConfigureAwait(false);
        }

        private static void Normalize(double[] targets)
        {
            double sum = targets.Sum();
            for (int i = 0; i < targets.Length; i++)
            {
                targets[i] /= sum;
            }
        }

        /// <summary>
        /// A copy of the scenario's settings with share adjustment by the method on; multistore is
        /// kept only when asked for and the store settings hold information.
        /// </summary>
        private static ConjointScenarioSettings CreateSettings(IConjointScenario scenario, bool usemultistore, ShareAdjustmentMethod method)
        {
            ConjointScenarioSettings settings = scenario.Settings.Clone();
            settings.ExternalEffectsSettings.UseShareAdjustment = true;
            settings.ExternalEffectsSettings.ShareAdjustmentMethod = method;
            settings.ExternalEffectsSettings.UseMultistore = usemultistore && settings.ExternalEffectsSettings.MultiStoreSettings.HasInfo;
            return settings;
        }

        /// <summary>
        /// The whole sample's shares of the scenario's products, then None when included.
        /// </summary>
        private static double[] SimulateShares(IConjointScenario scenario, ConjointScenarioSettings settings, IUtilityDataProvider utilities, double exponent,
            IConjointExerciseInfo exercise, IRespondentWeightingProvider weighting, CultureInfo locale)
        {
            IAttributeModel model = exercise.AttributeInfo.MergeModels((utilities as IUtilityAttributeModelProvider).GetAttributeModel());
            double[][] options = scenario.Options
                .Select(o => o.ToOptionValues(exercise, locale).Select(v => v.IsRange ? v.Default.Value : v.Value.Value).ToArray())
                .ToArray();
            ISimulationMethod method = SimulationMethodFactory.Create(settings.SimulationMethod, exercise, model, scenario.IncludeNoneOption, settings);

            SimulatorOutput output = utilities.UtilityType == UtilityType.Aggregate
                ? Simulator.Simulate(options, (IAggregateUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, exercise)
                : Simulator.Simulate(options, (IIndividualUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, exercise, new SingleSegmentProvider(), weighting);
            using (output)
            {
                if (!output.Success)
                {
                    throw new Exception(output.ErrorMessage);
                }
                return output.SharesBySegment["Total@INTERNAL"].Shares;
            }
        }
    }
}
