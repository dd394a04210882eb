using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static partial class ScenarioAnalysis
    {
        /// <summary>
        /// Euclidean distance from a record to the centre of one group.
        /// </summary>
        private static double GetDistanceFromCenter(this ISimpleClusterAlgorithm clusterer, double[] record, int group)
        {
            return clusterer.Clusters[group].EuclideanDistance(record);
        }

        private partial class SearchController
        {
            /// <summary>
            /// Builds an organism from the dynamic cells of an option set, drawing a value for any
            /// cell that is not set yet (NaN), then redraws one gene chosen at random.
            /// </summary>
            private T GetMutatedOrganism<T>(double[][] optionset, Random rand) where T : OrganismBase, new()
            {
                T organism = new T();
                organism.Chromosomes = new double[dynamicfields.Count];
                int[][] keys = dynamicfields.Keys.AsArray();
                for (int c = 0; c < keys.Length; c++)
                {
                    double value = optionset[keys[c][0]][keys[c][1]];
                    organism.Chromosomes[c] = double.IsNaN(value) ? GetRandomGene(keys[c], dynamicfields, rand) : value;
                }

                MutateGene(organism, keys, dynamicfields, rand);
                return organism;
            }

            /// <summary>
            /// Builds an organism from one product's values: each dynamic cell takes the product's
            /// value for its attribute, or a drawn value where the product has none (NaN), then one
            /// gene chosen at random is redrawn.
            /// </summary>
            private T GetMutatedOrganism<T>(double[] productvalues, MultikeyDictionary<int, ScenarioOptionValue> fields, Random rand) where T : OrganismBase, new()
            {
                T organism = new T();
                organism.Chromosomes = new double[fields.Count];
                int[][] keys = fields.Keys.AsArray();
                for (int c = 0; c < keys.Length; c++)
                {
                    double value = productvalues[keys[c][1]];
                    organism.Chromosomes[c] = double.IsNaN(value) ? GetRandomGene(keys[c], fields, rand) : value;
                }

                MutateGene(organism, keys, fields, rand);
                return organism;
            }

            private void MutateGene(OrganismBase organism, int[][] keys, MultikeyDictionary<int, ScenarioOptionValue> fields, Random rand)
            {
                if (keys.Length > 0)
                {
                    int gene = rand.Next(keys.Length);
                    organism.Chromosomes[gene] = GetRandomGene(keys[gene], fields, rand);
                }
            }

            /// <summary>
            /// Draws a value for one dynamic cell by the rule of GetRandomOrganism: a listed value,
            /// or for a continuous attribute without an increment any value between the smallest
            /// and largest listed values.
            /// </summary>
            private double GetRandomGene(int[] key, MultikeyDictionary<int, ScenarioOptionValue> fields, Random rand)
            {
                double[] values = fields[key].Values.AsArray();
                if (continuousattributes.Contains(key[1]) && fields[key].Increment == null)
                {
                    return rand.NextDouble() * (values.Max() - values.Min()) + values.Min();
                }
                return values[rand.Next(values.Length)];
            }
        }
    }
}
