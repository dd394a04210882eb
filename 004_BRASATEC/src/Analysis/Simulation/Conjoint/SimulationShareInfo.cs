/*
 * Aggregates per-respondent option shares into weighted mean shares and their standard errors for
 * one group of respondents. Callers build an instance with Create or CreateAggregate, feed rows
 * through Add, optionally set per-option multipliers with ApplyMultiplier, and then read Shares,
 * StandardErrors or GetNetShareResult. Shares, the weight sum and the effective sample size are
 * computed on first read and cached, so all rows and multipliers must be in place before any of
 * them is read. Netted results sum the shares of a group of options looked up by label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public class SimulationShareInfo
    {
        private int optioncount;

        private INettedShareInfo netshareinfo;

        private double[] externaleffectsmultipliers;

        private double[] calculatedshares;
        private double[] calculatedstandarderrors;

        private bool computestandarderrors = true;

        /// <summary>
        /// Each row pairs a respondent weight with that respondent's share array, which must have
        /// at least optioncount entries because every option index is read from it.
        /// </summary>
        private List<(double weight, double[] shares)> individuals = new List<(double,double[])>();

        public int Count
        {
            get
            {
                return individuals.Count();
            }
        }

        private double sumweights = double.NaN;
        private double effectivesamplesize = double.NaN;
        /// <summary>
        /// True when any weight differs from exactly 1; an empty list gives false.
        /// </summary>
        public bool UsingRespondentWeights { get => individuals.Any(x => x.weight != 1D); }
        public double SumWeights
        {
            get
            {
                if (double.IsNaN(sumweights))
                {
                    // Sorted ascending before summing, so the total does not depend on the order
                    // in which rows were added.
                    sumweights = individuals.Select(x => x.weight).OrderBy(x=>x).Sum();
                }
                return sumweights;
            }
        }
        public double EffectiveSampleSize {
            get
            {
                if (double.IsNaN(effectivesamplesize))
                {
                    if(individuals.Count() == 0)
                    {
                        effectivesamplesize = 0;
                    } else
                    {
                        effectivesamplesize = Statistics.EffectiveSampleSize(individuals.Select(x => x.weight));
                    }
                }
                return effectivesamplesize;
            }
        }

        public double[] Shares
        {
            get
            {
                if(calculatedshares == null)
                {
                    calculatedshares = new double[optioncount];
                    // With no rows, or with a zero or negative weight sum, every share stays 0.
                    if(SumWeights > 0D)
                    {
                        for(int i = 0; i < optioncount; i++)
                        {
                            // Weighted mean of option i across rows; for weights 1 and 3 with
                            // shares 0.2 and 0.6 this is (0.2 + 1.8) / 4 = 0.5.
                            calculatedshares[i] = individuals.Select(x => x.shares[i] * x.weight).OrderBy(x=>x).Sum() / SumWeights;
                        }

                        if(externaleffectsmultipliers != null)
                        {
                            // Each share is scaled by its option's multiplier and the result is
                            // passed through Normalize.
                            calculatedshares = calculatedshares.Select((s, a) => s * externaleffectsmultipliers[a]).ToArray().Normalize();
                        }
                    }
                }
                return calculatedshares;
            }
        }
        public double[] StandardErrors
        {
            get
            {
                if (calculatedstandarderrors == null)
                {
                    // With standard errors off or fewer than two rows, a fresh array of
                    // double.Epsilon is returned on every read and nothing is cached.
                    if (!computestandarderrors || individuals.Count() <= 1)
                    {
                        return Enumerable.Repeat(double.Epsilon, optioncount).ToArray();
                    }

                    double[] weightedsharesum = new double[optioncount];
                    double[] weightedsquaredsharesum = new double[optioncount];
                    for(int i = 0; i < optioncount; i++)
                    {
                        weightedsharesum[i] = individuals.Select(x => x.shares[i] * x.weight).OrderBy(x => x).Sum();
                        weightedsquaredsharesum[i] = individuals.Select(x => x.shares[i] * x.shares[i] * x.weight).OrderBy(x => x).Sum();
                    }
                    double averageweight = individuals.Select(x => x.weight).OrderBy(x => x).Average();
                    double[] variance = new double[optioncount];
                    for(int i = 0; i < optioncount; i++)
                    {
                        double squaredsumoverweight = weightedsharesum[i] * weightedsharesum[i] / SumWeights;
                        // Weighted variance whose denominator is SumWeights minus the mean weight,
                        // which is n - 1 when all n weights are 1. For shares 0.2 and 0.4 this
                        // gives (0.20 - 0.36 / 2) / (2 - 1) = 0.02, a deviation of about 0.141.
                        variance[i] = (weightedsquaredsharesum[i] - squaredsumoverweight) / (SumWeights - averageweight);
                        if(variance[i] > 0)
                        {
                            variance[i] = Math.Sqrt(variance[i]);

                        } else
                        {
                            // A zero or negative variance gives double.Epsilon instead of 0,
                            // keeping the error positive.
                            variance[i] = double.Epsilon;
                        }
                    }
                    calculatedstandarderrors = variance.Select(s => s / Math.Sqrt(EffectiveSampleSize)).ToArray();
                    if(externaleffectsmultipliers != null)
                    {
                        double[] Ns = new double[optioncount];
                        for(int i = 0; i < optioncount; i++)
                        {
                            Ns[i] = individuals.Select(x => x.shares[i] * x.weight).OrderBy(x => x).Sum() / SumWeights;
                        }
                        double[] p1p = Shares;
                        for(int i = 0; i < calculatedstandarderrors.Length; i++)
                        {
                            // Rescales by the ratio of the binomial deviations of the adjusted
                            // share to the unadjusted share in Ns; unadjusted 0.2 and adjusted 0.5
                            // give sqrt(0.25 / 0.16) = 1.25.
                            calculatedstandarderrors[i] *= Math.Sqrt((p1p[i] * (1 - p1p[i])) / (Ns[i] * (1 - Ns[i])));
                        }
                    }
                }
                return calculatedstandarderrors;
            }
        }

        public IEnumerable<string> NettedShareLabels
        {
            get;  private set;
        }

        public static SimulationShareInfo Create(int optioncount, INettedShareInfo netshares, bool computestandarderrors = true)
        {
            // Multipliers start unset, so shares are plain weighted means until ApplyMultiplier is
            // called.
            SimulationShareInfo info = new SimulationShareInfo() { optioncount = optioncount, computestandarderrors = computestandarderrors, externaleffectsmultipliers=null };
            // netshareinfo is only set for a non-empty netshares; otherwise it stays null and the
            // labels become an empty array.
            if(netshares != null && netshares.Count() > 0)
            {
                info.netshareinfo = netshares;
                info.NettedShareLabels = netshares.Keys;
            } else
            {
                info.NettedShareLabels = new string[] { };
            }
            return info;
        }

        public static SimulationShareInfo CreateAggregate(double[] shares, INettedShareInfo netshares)
        {
            // One row of weight 1 with standard errors off, so StandardErrors returns
            // double.Epsilon for every option.
            SimulationShareInfo result = SimulationShareInfo.Create(shares.Length, netshares, computestandarderrors: false);
            result.Add(shares, 1);
            return result;
        }

        public void Add(double[] shares, double weight = 1)
        {
            individuals.Add((weight, shares));
        }

        /// <summary>
        /// The array is indexed by option in both Shares and StandardErrors, so it needs at least
        /// optioncount entries.
        /// </summary>
        public void ApplyMultiplier(double[] adjustments)
        {
            externaleffectsmultipliers = adjustments;
        }

        /// <summary>
        /// Requires that Create received a non-empty netshares containing this label, since the
        /// option indices come from it.
        /// </summary>
        public void GetNetShareResult(string variable, ref double share, ref double stderr)
        {
            int[] options = netshareinfo[variable];
            // The netted share is the sum of the adjusted Shares at the grouped option indices.
            share = Shares.Where((x, i) => options.Contains(i)).Sum();
            if(computestandarderrors && individuals.Count() > 1)
            {
                var individualvalues = new List<double>();
                var individualsquares = new List<double>();
                // Each row's netted value is the unweighted sum of its shares at those indices,
                // then weighted the same way as in StandardErrors.
                for(int i = 0; i < individuals.Count(); i++) {
                    double sum = 0;
                    foreach(var item in options)
                    {
                        sum += individuals[i].shares[item];
                    }
                    individualvalues.Add(sum * individuals[i].weight);
                    individualsquares.Add(sum * sum * individuals[i].weight);
                }
                double weightedsharesum = individualvalues.OrderBy(x => x).Sum();
                double weightedsquaredsharesum = individualsquares.OrderBy(x => x).Sum();
                double averageweight = individuals.Select(x => x.weight).OrderBy(x => x).Average();
                double variance = (weightedsquaredsharesum - weightedsharesum * weightedsharesum / SumWeights) / (SumWeights - averageweight);
                if (variance > 0)
                {
                    variance = Math.Sqrt(variance);
                } else {
                    variance = double.Epsilon;
                }
                stderr = variance / Math.Sqrt(EffectiveSampleSize);
                if (externaleffectsmultipliers != null)
                {
                    // The weighted sum over the weight total is the unadjusted net share, for
                    // the same binomial rescaling as in StandardErrors.
                    double unadjusted = weightedsharesum / SumWeights;
                    stderr *= Math.Sqrt((share * (1 - share)) / (unadjusted * (1 - unadjusted)));
                }
            } else
            {
                // Set to double.Epsilon when standard errors are off or there are fewer than two
                // rows.
                stderr = double.Epsilon;
            }
        }
    }
}
