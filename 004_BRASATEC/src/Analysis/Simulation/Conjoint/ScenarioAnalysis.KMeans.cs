/*
 * Holds the inputs for a k-means clustering of a matrix's rows. Create is the only way to build an
 * instance: it stores the data, its row and column counts, the group count, the random source and
 * the parallel options. Clusters and Membership have private setters and are not assigned here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    partial class ScenarioAnalysis
    {
        internal partial class SimpleKMeans : ISimpleClusterAlgorithm {
            private SimpleKMeans() { }

            /// <summary>
            /// RecordCount and VariableCount are read from Data once, at creation.
            /// </summary>
            public static SimpleKMeans Create(double[][] data, int groupcount, Random rand, ParallelOptions paralleloptions) {
                SimpleKMeans ret = new SimpleKMeans() { Data = data };
                ret.RecordCount = ret.Data.RowCount();
                ret.VariableCount = ret.Data.ColumnCount();
                ret.GroupCount = groupcount;
                ret.rand = rand;
                ret.paralleloptions = paralleloptions;
                return ret;
            }

            Random rand;
            ParallelOptions paralleloptions;

            public double[][] Data { get; private set; }
            public int RecordCount { get; private set; }
            public int VariableCount { get; private set; }
            public int GroupCount { get; private set; }
            public double[][] Clusters { get; private set; }
            public Dictionary<int, int> Membership { get; private set; }
        }
    }
}
