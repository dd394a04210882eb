using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Analysis;
using BRASATEC.Application;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Simulates a set of products against individual or aggregate utilities with a simulation
    /// method.
    /// </summary>
    internal interface ISimulator
    {
        SimulatorOutput Simulate(double[][] options, IIndividualUtilities utilities, IAttributeInfo attributes, bool includenone, double exponent, ISimulationMethod method,
            ISegmentationProvider segments = null, IRespondentWeightingProvider weighting = null, bool saveindividualresults = false, INettedShareInfo netshareinfo = null, IProgressMeter progress = null);

        SimulatorOutput Simulate(double[][] options, IAggregateUtilities utilities, IAttributeInfo attributes, bool includenone, double exponent, ISimulationMethod method,
            INettedShareInfo netshareinfo = null);
    }

    /// <summary>
    /// The instance form of the simulator holds the exercise, so callers that simulate many
    /// product sets need not pass it each time. The per-call state lives in the thread-static
    /// fields, so one instance may simulate on several threads at once.
    /// </summary>
    internal partial class Simulator : ISimulator
    {
        /// <summary>
        /// The segment label and respondent ID used for aggregate utilities.
        /// </summary>
        private const string AggregateLabel = "Total@INTERNAL";

        private IConjointExerciseInfo exercise;

        private Simulator() { }

        public static Simulator CreateSimulator(IConjointExerciseInfo exercise)
        {
            return new Simulator() { exercise = exercise };
        }

        public SimulatorOutput Simulate(double[][] options, IIndividualUtilities utilities, IAttributeInfo attributes, bool includenone, double exponent, ISimulationMethod method,
            ISegmentationProvider segments = null, IRespondentWeightingProvider weighting = null, bool saveindividualresults = false, INettedShareInfo netshareinfo = null, IProgressMeter progress = null)
        {
            return Simulate(options, utilities, attributes, includenone, exponent, method, this.exercise, segments, weighting, saveindividualresults, netshareinfo, progress);
        }

        public SimulatorOutput Simulate(double[][] options, IAggregateUtilities utilities, IAttributeInfo attributes, bool includenone, double exponent, ISimulationMethod method,
            INettedShareInfo netshareinfo = null)
        {
            return Simulate(options, utilities, attributes, includenone, exponent, method, this.exercise, netshareinfo);
        }

        /// <summary>
        /// Simulates the products against one set of utilities. The method sees it as a single
        /// respondent of weight 1, and its shares are reported under "Total@INTERNAL".
        /// </summary>
        public static SimulatorOutput Simulate(double[][] products, IAggregateUtilities utilities, IAttributeInfo attributes, bool includenone, double exponent,
            ISimulationMethod method, IConjointExerciseInfo exercise, INettedShareInfo netshareinfo = null)
        {
            try
            {
                double[][] adCoded = SetupProducts(products, attributes, utilities, includenone, exercise);

                double[] adUtilities = TrimNoneParameter(utilities.Utilities, exercise);
                double[] xBeta = MatrixMath.Multiply(adCoded, adUtilities);
                AdjustForExtrapolation(adUtilities, ref xBeta);

                method.Initialize(Products, adCoded, 1, exponent, false);
                method.AdjustShares(AggregateLabel, 1, ref xBeta);

                return Finish(SimulatorOutput.Create(), method, new[] { AggregateLabel }, new[] { SimulationShareInfo.CreateAggregate(xBeta, netshareinfo) });
            }
            catch (Exception ex)
            {
                return SimulatorOutput.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Lets the method combine the buckets, then stores them by segment with the method's
        /// summary details.
        /// </summary>
        private static SimulatorOutput Finish(SimulatorOutput output, ISimulationMethod method, string[] segmentlabels, SimulationShareInfo[] buckets)
        {
            Dictionary<string, object> summaryinfo = new Dictionary<string, object>();
            method.FinalProcessing(ref buckets, ref summaryinfo);

            for (int s = 0; s < segmentlabels.Length; s++)
            {
                output.AddShares(segmentlabels[s], buckets[s]);
            }
            output.SummaryInfo = summaryinfo;

            return output;
        }

        /// <summary>
        /// Codes the products against the attribute table with the coding methods and interactions
        /// of the utilities' model. The engine's method names are read as the kernel's rules:
        /// per-level methods as categorical, continuous as linear, and excluded or absent
        /// attributes as excluded from the model.
        /// </summary>
        private static IAttributeModel ToAttributeModel(IAttributeInfo attributes, IUtilityDataProvider utilities)
        {
            IAttributeModel utilmodel = (utilities as IUtilityAttributeModelProvider)?.GetAttributeModel();
            IAttributeModel merged = utilmodel != null ? attributes.MergeModels(utilmodel) : AttributeModel.Create(attributes);

            AttributeModel model = AttributeModel.Create(merged);
            for (int a = 0; a < model.AttributeCount; a++)
            {
                switch (merged.GetAttributeCodingMethod(a))
                {
                    case AttributeCodingMethod.Dummy:
                    case AttributeCodingMethod.Effects:
                    case AttributeCodingMethod.Discrete:
                    case AttributeCodingMethod.Ordinal:
                        model.SetAttributeCodingMethod(a, AttributeCodingMethod.Categorical);
                        break;
                    case AttributeCodingMethod.Continuous:
                        model.SetAttributeCodingMethod(a, AttributeCodingMethod.Linear);
                        break;
                    case AttributeCodingMethod.Excluded:
                    case AttributeCodingMethod.Absent:
                    case AttributeCodingMethod.NONE:
                        model.SetAttributeCodingMethod(a, AttributeCodingMethod.ExcludeFromModel);
                        break;
                }
            }

            return model;
        }

        /// <summary>
        /// Utilities that hold a None parameter lose it when the scenario leaves None out, since
        /// the coded products then have no None column.
        /// </summary>
        private static double[] TrimNoneParameter(double[] utilities, IConjointExerciseInfo exercise)
        {
            if (exercise.NoneParameter && !NoneOption)
            {
                return utilities.Take(utilities.Length - 1).ToArray();
            }
            return utilities;
        }

        /// <summary>
        /// Replaces the value of each conditional price attribute with its value on the study
        /// levels, read from the enabled conditional price tables of the exercise. The products
        /// are copied, so the caller's values are left as they were.
        /// </summary>
        private static double[][] ApplyConditionalPrices(double[][] products, IConjointExerciseInfo exercise)
        {
            ConditionalPriceCoder coder = ConditionalPriceCoder.Create(exercise.AttributeInfo, exercise.ReadOnlyConditionalPriceInfo, exercise.ConditionalPriceInfo);
            if (!coder.HasInfo)
            {
                return products;
            }

            double[][] adjusted = products.Select(p => p.ToArray()).ToArray();
            foreach (double[] product in adjusted)
            {
                foreach (int priceatt in coder.PriceAttributes)
                {
                    // A price that is not available stays not available.
                    if (product[priceatt] != double.Epsilon)
                    {
                        double[] values = coder.GetParticipatingAttributes(priceatt).Select(a => product[a]).ToArray();
                        product[priceatt] = coder.GetPriceValue(priceatt, values);
                    }
                }
            }
            return adjusted;
        }
    }
}
