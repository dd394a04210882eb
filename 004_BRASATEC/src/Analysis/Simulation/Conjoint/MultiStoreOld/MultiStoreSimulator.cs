using System;
using System.Linq;
using System.Text;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint.MultiStoreOld
{
    /// <summary>
    /// Simulates shopping trips for one respondent. On each trip only some products are
    /// available: with marginal data each product is on the shelf with its own probability, with
    /// granular data one store is visited, drawn by its hit probability, and it stocks what its
    /// availability row says. Products the respondent is not aware of are never available, and
    /// the None option always is. The respondent chooses among the available products by the
    /// simulation method, and the trips are averaged.
    /// </summary>
    public class MultiStoreSimulator
    {
        private MultiStoreSimulatorSettings settings;
        private int optioncount;
        private bool noneoption;
        private SerializableDictionary<string, bool[]> awareness;
        private SimulationMethod method;

        private MultiStoreSimulator() { }

        public static MultiStoreSimulator Create(MultiStoreSimulatorSettings settings, int optioncount, IAttributeModel model, bool noneoption, SerializableDictionary<string, bool[]> awareness, SimulationMethod method)
        {
            return new MultiStoreSimulator()
            {
                settings = settings,
                optioncount = optioncount,
                noneoption = noneoption,
                awareness = awareness,
                method = method
            };
        }

        /// <summary>
        /// Takes one respondent's product utilities, one per option with None last when present.
        /// First-choice methods get the averaged trip shares back. Share of preference gets their
        /// logarithms, because it exponentiates and normalises what it receives, which gives the
        /// trip shares again.
        /// </summary>
        public double[] Simulate(string id, double[] utilities)
        {
            // The seed comes from the respondent ID, so a respondent always makes the same trips.
            int seed = Encoding.UTF8.GetBytes(id ?? string.Empty).Aggregate(1, (acc, b) => (acc * 31 + b) % 1000003);
            Random rand = new Random(seed);

            int productcount = noneoption ? optioncount - 1 : optioncount;
            float[] hitprobabilities = settings.StoreHitProbability;
            if (settings.UseRespondentStoreHitProbabilities && settings.RespondentStoreHitProbabilities != null && settings.RespondentStoreHitProbabilities.ContainsKey(id))
            {
                hitprobabilities = settings.RespondentStoreHitProbabilities[id];
            }
            bool[] aware = (awareness != null && awareness.ContainsKey(id)) ? awareness[id] : null;

            double[] shares = new double[utilities.Length];
            bool[] available = new bool[utilities.Length];
            for (int trip = 0; trip < settings.TripCount; trip++)
            {
                if (settings.Type == MultiStoreSimulatorSettings.DataType.Marginal)
                {
                    for (int p = 0; p < utilities.Length; p++)
                    {
                        available[p] = p >= productcount || p >= settings.MarginalProductAvailability.Length || rand.NextDouble() < settings.MarginalProductAvailability[p];
                    }
                }
                else
                {
                    bool[] store = settings.StoreAvailability[PickStore(hitprobabilities, rand)];
                    for (int p = 0; p < utilities.Length; p++)
                    {
                        available[p] = p >= productcount || (p < store.Length && store[p]);
                    }
                }

                if (aware != null)
                {
                    for (int p = 0; p < productcount && p < aware.Length; p++)
                    {
                        available[p] &= aware[p];
                    }
                }

                double[] tripshares = Choose(utilities, available);
                for (int p = 0; p < shares.Length; p++)
                {
                    shares[p] += tripshares[p] / settings.TripCount;
                }
            }

            if (method == SimulationMethod.ShareOfPreference)
            {
                return shares.Select(s => Math.Log(s)).ToArray();
            }
            return shares;
        }

        /// <summary>
        /// Draws a store index with probability proportional to its hit probability.
        /// </summary>
        private static int PickStore(float[] hitprobabilities, Random rand)
        {
            double draw = rand.NextDouble() * hitprobabilities.Sum(h => (double)h);
            double sum = 0;
            for (int s = 0; s < hitprobabilities.Length; s++)
            {
                sum += hitprobabilities[s];
                if (draw < sum)
                {
                    return s;
                }
            }
            return hitprobabilities.Length - 1;
        }

        /// <summary>
        /// Share of preference splits the trip by logit among the available products; the other
        /// methods give the trip to the best available product, splitting ties. A trip with
        /// nothing available gives no share.
        /// </summary>
        private double[] Choose(double[] utilities, bool[] available)
        {
            double[] tripshares = new double[utilities.Length];
            if (!available.Any(a => a))
            {
                return tripshares;
            }

            if (method == SimulationMethod.ShareOfPreference)
            {
                double max = utilities.Where((u, p) => available[p]).Max();
                for (int p = 0; p < utilities.Length; p++)
                {
                    tripshares[p] = available[p] ? Math.Exp(utilities[p] - max) : 0;
                }
                double sum = tripshares.Sum();
                return tripshares.Select(s => s / sum).ToArray();
            }

            double best = utilities.Where((u, p) => available[p]).Max();
            int count = utilities.Where((u, p) => available[p] && u == best).Count();
            for (int p = 0; p < utilities.Length; p++)
            {
                tripshares[p] = available[p] && utilities[p] == best ? 1.0 / count : 0;
            }
            return tripshares;
        }
    }
}
