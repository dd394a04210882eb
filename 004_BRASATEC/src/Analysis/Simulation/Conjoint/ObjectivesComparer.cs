/*
 * Orders objective value vectors for ranking. Entries are compared in the order of the objectives
 * given, the first difference decides, and for Cost a lower value ranks higher. Example: with
 * [Share, Cost], [0.3, 100] against [0.3, 80] ties on share, then returns -1, so the cheaper
 * vector is the greater.
 */
using System;
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    internal class ObjectivesComparer : IComparer<double[]>
    {
        private ObjectiveFunction[] objectives;

        private ObjectivesComparer()
        { }
        public ObjectivesComparer(IEnumerable<ObjectiveFunction> objectives)
        {
            this.objectives = objectives.AsArray();
        }

        public int Compare(double[] x, double[] y)
        {
            // Only the private constructor leaves objectives null; each vector must hold one value
            // per objective.
            if (objectives == null)
            {
                throw new ArgumentNullException("objectives is null!");
            }

            if (objectives.Length != x.Length || objectives.Length != y.Length)
            {
                throw new Exception("objectives/value length mismatch");
            }

            for (int i = 0; i < objectives.Length; i++)
            {
                if (objectives[i] == ObjectiveFunction.Cost)
                {
                    if (x[i] > y[i])
                        return -1;

                    if (x[i] < y[i])
                        return 1;
                }
                else
                {
                    if (x[i] > y[i])
                        return 1;

                    if (x[i] < y[i])
                        return -1;
                }
            }

            return 0;
        }
    }
}
