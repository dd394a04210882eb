using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Application;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static partial class ScenarioAnalysis
    {
        private static SimulationResult WillingnessToPayAnalysis(IConjointScenario scenario,
            ScenarioOptionValue[][] optionvalues,
            IUtilityDataProvider utilities,
            IAttributeModel model,
            double exponent,
            IConjointExerciseInfo exercise,
            ISegmentationProvider segments,
            IRespondentWeightingProvider weighting,
            CultureInfo locale,
            IProgressMeter progress)
        {
            return WillingnessToPayController.Create(scenario, optionvalues, utilities, model, exponent, exercise, segments, weighting, progress).Run(locale);
        }

        /// <summary>
        /// Measures the willingness to pay of the scenario's WTP product. Its price is the first
        /// price attribute the product gives a range; every other attribute it gives a range is
        /// taken level by level against its reference level (the custom reference level where one
        /// is set, else the range's default), with the price at its reference value the same way.
        /// For each level and each competitive set, drawn at random from the ranges of the other
        /// products, the price is solved at which the product with that level wins the share it
        /// wins with the reference level at the reference price: by interpolating the shares
        /// simulated at the price values of its range, or, beyond them, by stepping out one end
        /// step at a time up to the extrapolation attempt count. The extrapolation strategy says
        /// how a draw beyond the price values is treated: Standard interpolates within the step
        /// found, BinarySearch halves that step until the share is within the tolerance of the
        /// reference share, and RejectionSampling discards the draw for a fresh competitive set
        /// until the discards reach the fault limit multiple times the draws wanted, and then
        /// goes on as Standard. The willingness to pay is the solved price less the reference
        /// price, averaged over the draws in each segment; with bootstrap samples each sample
        /// resamples the respondents and draws its own competitive sets, and the standard error is
        /// the standard deviation of the sample averages. All draws follow the random seed.
        /// </summary>
        private class WillingnessToPayController
        {
            /// <summary>
            /// One draw's answer for one level in one segment: the willingness to pay (NaN when no
            /// price was found) and whether the price lies beyond the price values.
            /// </summary>
            private struct Outcome
            {
                public double Value;
                public bool Extrapolated;
            }

            /// <summary>
            /// Adds up the answers kept for one level in one segment.
            /// </summary>
            private class Tally
            {
                public int Wanted;
                public int Discarded;
                public double Sum;
                public int Basis;
                public int Extrapolated;
                public double SampleSum;
                public int SampleBasis;
                public List<double> SampleAverages = new List<double>();
            }

            /// <summary>
            /// The respondent weights of a bootstrap sample: each respondent's weight times the
            /// number of times the sample drew the respondent.
            /// </summary>
            private class BootstrapWeighting : IRespondentWeightingProvider
            {
                private IRespondentWeightingProvider weighting;
                private Dictionary<string, int> draws;

                public BootstrapWeighting(IRespondentWeightingProvider weighting, Dictionary<string, int> draws)
                {
                    this.weighting = weighting;
                    this.draws = draws;
                }

                public bool GetWeight(string id, ref double weight)
                {
                    weighting?.GetWeight(id, ref weight);
                    draws.TryGetValue(id, out int count);
                    weight *= count;
                    return true;
                }
            }

            private IConjointScenario scenario;
            private WillingnessToPaySettings settings;
            private ScenarioOptionValue[][] optionvalues;
            private IUtilityDataProvider utilities;
            private IAttributeModel model;
            private double exponent;
            private IConjointExerciseInfo exercise;
            private ISegmentationProvider segments;
            private IRespondentWeightingProvider weighting;
            private IProgressMeter progress;

            private int product;
            private int priceattribute;
            private double[] reference;
            private double[] prices;
            private double[][][] rangevalues;
            private int[] taskattributes;
            private double[] tasklevels;
            private string[] segmentlabels;
            private Random random;
            private int completed;
            private int expectedcount;

            private WillingnessToPayController()
            { }

            public static WillingnessToPayController Create(IConjointScenario scenario, ScenarioOptionValue[][] optionvalues, IUtilityDataProvider utilities,
                                                            IAttributeModel model, double exponent, IConjointExerciseInfo exercise,
                                                            ISegmentationProvider segments, IRespondentWeightingProvider weighting, IProgressMeter progress)
            {
                var controller = new WillingnessToPayController() { scenario = scenario, settings = scenario.Settings.WtpSettings, optionvalues = optionvalues,
                                                                    utilities = utilities, model = model, exponent = exponent, exercise = exercise,
                                                                    segments = segments, weighting = weighting, progress = progress };
                controller.product = controller.settings.WtpProductIndex;
                ScenarioOptionValue[] row = optionvalues[controller.product];

                controller.priceattribute = Enumerable.Range(0, row.Length).Where(j => exercise.AttributeInfo.GetAttributeIsPrice(j) && row[j].IsRange).DefaultIfEmpty(-1).First();
                if (controller.priceattribute == -1)
                {
                    throw new Exception("Willingness to pay requires a range on a price attribute of the willingness-to-pay product.");
                }

                // Each range is taken as its distinct values in ascending order.
                controller.rangevalues = optionvalues.Select(o => o.Select(v => v.IsRange ? v.Values.Distinct().OrderBy(x => x).ToArray() : null).ToArray()).ToArray();
                controller.prices = controller.rangevalues[controller.product][controller.priceattribute];

                // The attributes the product fixes keep their values.
                controller.reference = row.Select(v => v.IsRange ? v.Default.Value : v.Value.Value).ToArray();
                if (controller.settings.UseCustomReferenceLevels)
                {
                    foreach (var level in controller.settings.CustomReferenceLevels.Where(x => row[x.Key].IsRange))
                    {
                        controller.reference[level.Key] = level.Value;
                    }
                }

                var attributes = new List<int>();
                var levels = new List<double>();
                for (int j = 0; j < row.Length; j++)
                {
                    if (row[j].IsRange && !exercise.AttributeInfo.GetAttributeIsPrice(j))
                    {
                        foreach (double level in controller.rangevalues[controller.product][j].Where(x => x != controller.reference[j]))
                        {
                            attributes.Add(j);
                            levels.Add(level);
                        }
                    }
                }
                controller.taskattributes = attributes.ToArray();
                controller.tasklevels = levels.ToArray();
                controller.random = new Random(controller.settings.RandomSeed);

                return controller;
            }

            public SimulationResult Run(CultureInfo locale)
            {
                SimulationResult output = SimulationResult.Create("WTP");
                output.InitializeScenarioProperties(utilities, exercise, scenario, NettedShareInfoConverter.CreateInfo(scenario), locale);

                int samplecount = settings.UseBootstrapSamples ? settings.BootstrapSampleCount : 1;
                int drawspersample = settings.UseBootstrapSamples ? settings.BootstrapCompetitiveSetsPerSample : settings.NumberOfCompetitiveSets;
                expectedcount = samplecount * drawspersample;

                if (progress != null)
                {
                    progress.EnableVisualProgress(true);
                    progress.EnableCancel(true);
                    progress.SetParameters(0, expectedcount, 1);
                    progress.Begin();
                }

                try
                {
                    // The segment sizes are those of the whole sample; the products are those of
                    // the scenario with each range at its default and the WTP product at its
                    // reference levels.
                    double[][] baseoptions = optionvalues.Select(o => o.Select(v => v.IsRange ? v.Default.Value : v.Value.Value).ToArray()).ToArray();
                    baseoptions[product] = reference.Copy();
                    SimulatorOutput baseoutput = Simulate(baseoptions, weighting);
                    segmentlabels = baseoutput.SharesBySegment.Keys.ToArray();

                    string[] respondents = new string[0];
                    if (utilities is IIndividualUtilities individuals)
                    {
                        respondents = Enumerable.Range(0, individuals.RespondentCount).Select(r => individuals.GetRespondent(r).ID).ToArray();
                    }

                    Tally[][] tallies = taskattributes.Select(t => segmentlabels.Select(s => new Tally()).ToArray()).ToArray();
                    var limitreached = new HashSet<int>();
                    for (int b = 0; b < samplecount; b++)
                    {
                        IRespondentWeightingProvider sampleweighting = weighting;
                        if (settings.UseBootstrapSamples)
                        {
                            var draws = new Dictionary<string, int>();
                            for (int r = 0; r < respondents.Length; r++)
                            {
                                string id = respondents[random.Next(respondents.Length)];
                                draws[id] = draws.TryGetValue(id, out int count) ? count + 1 : 1;
                            }
                            sampleweighting = new BootstrapWeighting(weighting, draws);
                        }

                        RunSample(sampleweighting, drawspersample, tallies, limitreached);
                    }

                    var items = new List<WillingnessToPayResultInfoItem>();
                    for (int t = 0; t < taskattributes.Length; t++)
                    {
                        for (int s = 0; s < segmentlabels.Length; s++)
                        {
                            Tally tally = tallies[t][s];
                            items.Add(new WillingnessToPayResultInfoItem()
                            {
                                Segment = segmentlabels[s],
                                Attribute = taskattributes[t],
                                LevelValue = tasklevels[t],
                                ReferenceValue = reference[taskattributes[t]],
                                WtpAverage = tally.Basis > 0 ? tally.Sum / tally.Basis : double.NaN,
                                WtpStandardError = settings.UseBootstrapSamples && tally.SampleAverages.Count > 1 ? StandardDeviation(tally.SampleAverages) : double.Epsilon,
                                WtpBasis = tally.Basis,
                                WtpExpectedBasis = expectedcount,
                                ExtrapolationPct = (double)tally.Extrapolated / expectedcount
                            });
                        }
                    }

                    output.AddWarnings(limitreached.OrderBy(t => t).Select(t => string.Format(locale,
                        "Rejection sampling reached its discard limit for {0} = {1}; the draws after it that needed extrapolation were extrapolated.",
                        exercise.AttributeInfo.GetAttributeLabel(taskattributes[t]), tasklevels[t])));
                    output.SetWillingnessToPayResults(baseoutput, items);
                    output.Finish();
                    return output;
                }
                catch
                {
                    output.Dispose();
                    throw;
                }
                finally
                {
                    if (progress != null)
                    {
                        progress.End();
                    }
                }
            }

            /// <summary>
            /// Draws competitive sets for one sample until every level in every segment has the
            /// draws wanted. The sets are drawn in order from the seeded generator and solved in
            /// parallel, and the answers are kept in draw order, so the result does not depend on
            /// the threads.
            /// </summary>
            private void RunSample(IRespondentWeightingProvider sampleweighting, int wanted, Tally[][] tallies, HashSet<int> limitreached)
            {
                bool rejection = settings.ExtrapolationStrategy == WtpExtrapolationStrategy.RejectionSampling;
                int discardlimit = rejection ? settings.RejectionFaultLimitMultiple * wanted : 0;
                foreach (Tally tally in tallies.SelectMany(t => t))
                {
                    tally.Wanted = wanted;
                    tally.Discarded = 0;
                }

                while (tallies.Any(t => t.Any(x => x.Wanted > 0)))
                {
                    int[] tasks = Enumerable.Range(0, taskattributes.Length).Where(t => tallies[t].Any(x => x.Wanted > 0)).ToArray();
                    double[][][] sets = Enumerable.Range(0, tallies.SelectMany(t => t).Max(x => x.Wanted)).Select(d => DrawCompetitiveSet()).ToArray();
                    Outcome[][][] outcomes = new Outcome[sets.Length][][];

                    try
                    {
                        ParallelLoopResult loop = Parallel.For(0, sets.Length, (d, state) =>
                        {
                            if (progress != null && progress.CheckForCancel())
                            {
                                state.Stop();
                                return;
                            }
                            outcomes[d] = SolveDraw(sets[d], tasks, sampleweighting);
                            if (progress != null)
                            {
                                // Draws that rejection sampling replaces count beyond the draws
                                // expected, so the position stops at the end.
                                int done = Math.Min(Interlocked.Increment(ref completed), expectedcount);
                                progress.SetPosition(done, $"Competitive set {done}/{expectedcount}");
                            }
                        });
                        if (!loop.IsCompleted)
                        {
                            throw new OperationCanceledException("The simulation was canceled.");
                        }
                    }
                    catch (AggregateException ex)
                    {
                        throw new Exception(string.Join("\n", ex.Flatten().InnerExceptions.Select(x => x.Message).Distinct()));
                    }

                    for (int d = 0; d < sets.Length; d++)
                    {
                        foreach (int t in tasks)
                        {
                            for (int s = 0; s < segmentlabels.Length; s++)
                            {
                                Tally tally = tallies[t][s];
                                Outcome outcome = outcomes[d][t][s];
                                if (tally.Wanted == 0)
                                {
                                    continue;
                                }
                                if (outcome.Extrapolated && rejection)
                                {
                                    if (tally.Discarded < discardlimit)
                                    {
                                        tally.Discarded++;
                                        continue;
                                    }
                                    limitreached.Add(t);
                                }
                                tally.Wanted--;
                                if (!double.IsNaN(outcome.Value))
                                {
                                    tally.Sum += outcome.Value;
                                    tally.Basis++;
                                    tally.SampleSum += outcome.Value;
                                    tally.SampleBasis++;
                                    if (outcome.Extrapolated)
                                    {
                                        tally.Extrapolated++;
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (Tally tally in tallies.SelectMany(t => t))
                {
                    if (tally.SampleBasis > 0)
                    {
                        tally.SampleAverages.Add(tally.SampleSum / tally.SampleBasis);
                    }
                    tally.SampleSum = 0;
                    tally.SampleBasis = 0;
                }
            }

            /// <summary>
            /// The scenario's products with every range of the other products drawn at random and
            /// the WTP product at its reference levels.
            /// </summary>
            private double[][] DrawCompetitiveSet()
            {
                double[][] set = new double[optionvalues.Length][];
                for (int i = 0; i < optionvalues.Length; i++)
                {
                    set[i] = new double[optionvalues[i].Length];
                    for (int j = 0; j < optionvalues[i].Length; j++)
                    {
                        set[i][j] = optionvalues[i][j].IsRange ? rangevalues[i][j][random.Next(rangevalues[i][j].Length)] : optionvalues[i][j].Value.Value;
                    }
                }
                set[product] = reference.Copy();
                return set;
            }

            /// <summary>
            /// Solves one competitive set for the given levels, by segment. The shares at each price
            /// are simulated once for a level and kept for every segment.
            /// </summary>
            private Outcome[][] SolveDraw(double[][] set, int[] tasks, IRespondentWeightingProvider sampleweighting)
            {
                double[] targets = ProductShares(set, sampleweighting);
                Outcome[][] outcomes = new Outcome[taskattributes.Length][];
                foreach (int t in tasks)
                {
                    var shares = new Dictionary<double, double[]>();
                    Func<double, double[]> shareat = price =>
                    {
                        if (!shares.TryGetValue(price, out double[] value))
                        {
                            double[][] options = set.Copy();
                            options[product][taskattributes[t]] = tasklevels[t];
                            options[product][priceattribute] = price;
                            value = ProductShares(options, sampleweighting);
                            shares[price] = value;
                        }
                        return value;
                    };
                    outcomes[t] = Enumerable.Range(0, segmentlabels.Length).Select(s => Solve(p => shareat(p)[s], targets[s])).ToArray();
                }
                return outcomes;
            }

            /// <summary>
            /// Finds the price at which the share equals the target. Within the price values the
            /// shares of neighbouring values are interpolated; beyond them the search steps out
            /// from the end whose share lies on the target's side.
            /// </summary>
            private Outcome Solve(Func<double, double> shareat, double target)
            {
                // A segment that a bootstrap sample left empty has no share.
                if (double.IsNaN(target))
                {
                    return new Outcome() { Value = double.NaN };
                }

                double[] f = prices.Select(shareat).ToArray();
                int last = prices.Length - 1;
                for (int j = 0; j < last; j++)
                {
                    if ((f[j] - target) * (f[j + 1] - target) <= 0)
                    {
                        return new Outcome() { Value = Interpolate(prices[j], f[j], prices[j + 1], f[j + 1], target) - reference[priceattribute] };
                    }
                }

                // A price that does not move the share cannot be solved for.
                if (f[0] == f[last])
                {
                    return new Outcome() { Value = double.NaN, Extrapolated = true };
                }

                bool below = Math.Sign(target - f[0]) == Math.Sign(f[0] - f[last]);
                double edge = below ? prices[0] : prices[last];
                double step = below ? prices[0] - prices[1] : prices[last] - prices[last - 1];
                double p0 = edge;
                double f0 = below ? f[0] : f[last];
                for (int m = 1; m <= settings.ExtrapolationAttemptCount; m++)
                {
                    double p1 = edge + m * step;
                    double f1 = shareat(p1);
                    if ((f0 - target) * (f1 - target) <= 0)
                    {
                        double price = settings.ExtrapolationStrategy == WtpExtrapolationStrategy.BinarySearch
                            ? Bisect(shareat, target, p0, f0, p1)
                            : Interpolate(p0, f0, p1, f1, target);
                        return new Outcome() { Value = price - reference[priceattribute], Extrapolated = true };
                    }
                    p0 = p1;
                    f0 = f1;
                }
                return new Outcome() { Value = double.NaN, Extrapolated = true };
            }

            private static double Interpolate(double p0, double f0, double p1, double f1, double target)
            {
                return f0 == f1 ? p0 : p0 + (target - f0) * (p1 - p0) / (f1 - f0);
            }

            /// <summary>
            /// Halves the step from p0 to p1, whose shares lie either side of the target, until the
            /// share is within the tolerance of the target; NaN when the iterations run out first.
            /// </summary>
            private double Bisect(Func<double, double> shareat, double target, double p0, double f0, double p1)
            {
                for (int i = 0; i < settings.BinarySearchMaxIterations; i++)
                {
                    double mid = (p0 + p1) / 2;
                    double fmid = shareat(mid);
                    if (Math.Abs(fmid - target) <= settings.BinarySearchTolerance)
                    {
                        return mid;
                    }
                    if ((f0 - target) * (fmid - target) <= 0)
                    {
                        p1 = mid;
                    }
                    else
                    {
                        p0 = mid;
                        f0 = fmid;
                    }
                }
                return double.NaN;
            }

            /// <summary>
            /// The share of the WTP product in each segment; NaN for a segment without weight.
            /// </summary>
            private double[] ProductShares(double[][] options, IRespondentWeightingProvider sampleweighting)
            {
                SimulatorOutput output = Simulate(options, sampleweighting);
                return segmentlabels.Select(l => output.SharesBySegment[l].SumWeights > 0 ? output.SharesBySegment[l].Shares[product] : double.NaN).ToArray();
            }

            private SimulatorOutput Simulate(double[][] options, IRespondentWeightingProvider sampleweighting)
            {
                // A fresh method for each simulation, since simulations run on several threads.
                ISimulationMethod method = SimulationMethodFactory.Create(scenario.Settings.SimulationMethod, exercise, model, scenario.IncludeNoneOption, scenario.Settings);
                SimulatorOutput output;
                switch (utilities.UtilityType)
                {
                    case UtilityType.Individual:
                        output = Simulator.Simulate(options, (IIndividualUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, exercise, segments, sampleweighting);
                        break;
                    case UtilityType.Aggregate:
                        output = Simulator.Simulate(options, (IAggregateUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, exercise);
                        break;
                    default:
                        throw new Exception("No simulator exists for this type of utilities.");
                }
                if (!output.Success)
                {
                    throw new Exception(output.ErrorMessage);
                }
                return output;
            }

            private static double StandardDeviation(List<double> values)
            {
                double mean = values.Average();
                return Math.Sqrt(values.Sum(x => (x - mean) * (x - mean)) / (values.Count - 1));
            }
        }
    }
}
