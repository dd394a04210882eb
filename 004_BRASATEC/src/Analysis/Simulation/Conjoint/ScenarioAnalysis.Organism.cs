/*
 * Defines the candidate solutions of a genetic search and the measures used to rank them. An
 * organism is an array of chromosome values plus an evaluation, which is either a nullable single
 * score or a multi-objective record. Organisms count as equal when their chromosome arrays match
 * element by element, so they can act as their own equality comparers. Multi-objective evaluations
 * order by Pareto rank, then crowding distance, then scores, using a comparer that SetObjectives
 * installs. HyperVolumeCalculator measures the rank-1 front by normalising its scores and slicing
 * the volume recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static partial class ScenarioAnalysis 
    {
        internal abstract class OrganismBase : IEqualityComparer<OrganismBase>, IEquatable<OrganismBase> {

            public double[] Chromosomes { get; set; }

            public bool Equals(OrganismBase x, OrganismBase y) {
                return x.Chromosomes.SequenceEqual(y.Chromosomes);
            }

            /// <summary>
            /// Equal sequences have equal sums and therefore equal hashes. Convert.ToInt32 rounds
            /// the sum to the nearest integer, so chromosomes {1.4, 2.3} hash to 4.
            /// </summary>
            public int GetHashCode(OrganismBase obj) {
                return Convert.ToInt32(obj.Chromosomes.Sum());
            }

            public bool Equals(OrganismBase other) {
                return this.Equals(this, other);
            }
        }

        internal class Organism<T> : OrganismBase, IEqualityComparer<Organism<T>>, IEquatable<Organism<T>> {
            public T Evaluation { get; set; }

            public bool Equals(Organism<T> x, Organism<T> y) {
                return base.Equals(x, y);
            }

            public int GetHashCode(Organism<T> obj) {
                return base.GetHashCode(obj);
            }

            public bool Equals(Organism<T> other) {
                return base.Equals(this, other);
            }
        }

        internal class OrganismComparer : IComparer<OrganismBase> {
            private DoubleArrayComparer comparer = new DoubleArrayComparer();

            public int Compare(OrganismBase x, OrganismBase y) {
                return comparer.Compare(x.Chromosomes, y.Chromosomes);
            }
        }

        internal class SingleObjectiveOrganism : Organism<double?> { }

        internal class MultiObjectiveEvaluation : IComparable<MultiObjectiveEvaluation> {

            public double[] Scores { get; set; }

            /// <summary>
            /// int.MaxValue stands for an evaluation that has not been ranked yet, which places it
            /// below every ranked one in CompareTo.
            /// </summary>
            public int Rank { get; set; } = int.MaxValue;

            List<double> crowdingdistancefactors = new List<double>();

            /// <summary>
            /// Shared by every evaluation; SetObjectives must be called before CompareTo reaches
            /// the score tie-break.
            /// </summary>
            private static ObjectivesComparer scorecomparer;
            public static void SetObjectives(IEnumerable<ObjectiveFunction> objectives) {
                scorecomparer = new ObjectivesComparer(objectives);
            }

            public double CrowdingDistance {
                get {
                    if (crowdingdistancefactors.Count() == 0) {
                        return 0;
                    }
                    return crowdingdistancefactors.Average();
                }
            }

            public void AddCrowdingDistanceFactor(double value) {
                this.crowdingdistancefactors.Add(value);
            }

            public double MatingProbability {
                get {
                    // Rank is converted to double for the division: a distance of 0.6 at rank 2
                    // gives 0.3, and an unranked evaluation gives a value near 0.
                    return CrowdingDistance / Rank;
                }
            }

            /// <summary>
            /// A lower rank compares as greater, and within a rank a larger crowding distance does.
            /// Only full ties fall through to the objective scores.
            /// </summary>
            public int CompareTo(MultiObjectiveEvaluation other) {
                if (this.Rank < other.Rank) {
                    return 1;
                }
                else if (this.Rank > other.Rank) {
                    return -1;
                }
                else if (this.CrowdingDistance > other.CrowdingDistance) {
                    return 1;
                }
                else if (this.CrowdingDistance < other.CrowdingDistance) {
                    return -1;
                }
                else {
                    return scorecomparer.Compare(this.Scores, other.Scores);
                }
            }
        }

        internal class MultiObjectiveOrganism : Organism<MultiObjectiveEvaluation>, IDominationRankObjectivesProvider {

            /// <summary>
            /// Each instance gets a new GUID, so IDs tell organisms apart even when their
            /// chromosomes are equal.
            /// </summary>
            public string ID { get; private set; } = Guid.NewGuid().ToString();

            public double[] ObjectiveScores {
                get {
                    if (this.Evaluation == null) {
                        throw new Exception("The evaluation is null");
                    }
                    return this.Evaluation.Scores;
                }
            }

            public override string ToString() {
                if (this.Evaluation == null) {
                    return this.ID ?? "";
                }

                string scorestr = String.Join(",", this.ObjectiveScores.Select(x => x.ToString("F3")));

                // Example output: "id,[1.000,2.500],1,0.333", giving the ID, the scores to three
                // decimals, the rank and the crowding distance.
                return String.Format("{0},[{1}],{2},{3:F3}", 
                    this.ID, scorestr, this.Evaluation.Rank, this.Evaluation.CrowdingDistance);
            }
        }

        internal class HyperVolumeCalculator {

            double[] mins;
            double[] maxes;
            int costidx = -1;

            public HyperVolumeCalculator(IEnumerable<ObjectiveFunction> objectives) {
                // costidx is the position of the cost objective, and stays -1 when there is none,
                // which skips the sign flip below.
                costidx = objectives.IndexOf(o => o == ObjectiveFunction.Cost);
            }

            /// <summary>
            /// Only organisms with an evaluation and rank 1 contribute. Scores are transposed to
            /// one array per objective, normalised, transposed back, and passed to HSOAlgorithm.
            /// </summary>
            public double Compute(List<MultiObjectiveOrganism> population) {

                double[][] scores = population
                    .Where(o => o.Evaluation != null && o.Evaluation.Rank == 1)
                    .Select(x => x.Evaluation.Scores.ToArray())
                    .ToArray();

                if (costidx > -1) {
                    //ensure all scores are in the "better is higher" range
                    for (int i = 0; i < scores.Count(); i++) {
                        // The scores are copies, so the evaluations keep their own cost sign.
                        scores[i][costidx] = scores[i][costidx] * -1;
                    }
                }

                double[][] trans = MatrixMath.Transpose(scores);

                // Bounds are set on the first call and reused afterwards, so later fronts are
                // scaled against the first front. A zero range becomes 1 to avoid dividing by
                // zero. Example: values {2,4,6} give min 2 and range 4, which scale to 0, 0.5 and
                // 1.
                if (mins == null) {
                    //ensure every objective value is between 0 and 1
                    mins = trans.Select(a => a.Min()).ToArray();
                    maxes = trans.Select((a, i) => a.Max() - mins[i]).ToArray();
                    for (int i = 0; i < maxes.Count(); i++) {
                        if (maxes[i] == 0) {
                            maxes[i] = 1;
                        }
                    }
                }

                var pareto = trans
                    .Select((a, i) => a
                        .Select(v => (v - mins[i]) / maxes[i])
                        .ToArray()
                    )
                    .ToArray();

                return HyperVolumeCalculator.HSOAlgorithm.Compute(
                    MatrixMath.Transpose(pareto));
            }

            public static class HSOAlgorithm {
                public static double Compute(double[][] points) {

                    //create points that are multipled by negative 1 to simulate
                    //a minimization problem
                    double[][] minpoints = points.Select(x => x.Select(y => y * -1).ToArray()).ToArray();

                    //basically the "direction"
                    double[] refpoint = new double[points.ColumnCount()];

                    return InternalLoop(minpoints, refpoint);
                }

                /// <summary>
                /// Slices along the first coordinate: points are sorted ascending, and from the
                /// last one down each slice has width equal to the gap from the previous first
                /// coordinate. That width is multiplied by the volume of the rows up to it,
                /// projected onto the remaining coordinates. Example: normalised (1,0.2) and
                /// (0.5,0.8) become (-1,-0.2) and (-0.5,-0.8); the slices give 0.5*0.8 + 0.5*0.2 =
                /// 0.5, which matches the rectangles from the origin, 0.2 + 0.5*0.6.
                /// </summary>
                private static double InternalLoop(double[][] points, double[] refpoint) {
                    int dim = points.ColumnCount();
                    double res = refpoint[0] - points[0][0];
                    if (dim > 1) {
                        res = 0;
                        double[][] sortedpoints = SortPoints(points);
                        double[] previoustoprow = refpoint;
                        for (int i = points.RowCount() - 1; i >= 0; i--) {
                            double[] toprow = sortedpoints[i];
                            double facesize = previoustoprow[0] - toprow[0];
                            double[][] projectedpoints = ExtractPareto(ExtractTopRight(sortedpoints, i + 1, dim - 1));
                            res += facesize * InternalLoop(projectedpoints, TakeLast(refpoint, dim - 1));
                            previoustoprow = toprow;
                        }
                    }
                    return res;
                }

                /// <summary>
                /// A point equal to a later one is dropped too, so duplicates collapse to their
                /// last copy.
                /// </summary>
                private static double[][] ExtractPareto(double[][] points) {
                    List<double[]> inpareto = new List<double[]>();
                    //if a potential Pareto point is not dominated by any later
                    //point then keep it
                    for (int i = 0; i < points.RowCount(); i++) {
                        bool dominated = false;
                        for (int j = i + 1; j < points.RowCount(); j++) {
                            // IsLessThan is true when no coordinate is larger, so only dominated
                            // points are dropped.
                            if (IsLessThan(points[j], points[i])) {
                                dominated = true;
                                break;
                            }
                        }
                        if (!dominated) {
                            inpareto.Add(points[i]);
                        }
                    }
                    return inpareto.ToArray();
                }

                private static double[][] SortPoints(double[][] points) {
                    return points.OrderBy(x => x[0]).ToArray();
                }

                /// <summary>
                /// Returns the first rows rows and the last columns columns, i.e. the points up to
                /// the current slice without their first coordinate.
                /// </summary>
                private static double[][] ExtractTopRight(double[][] points, int rows, int columns) {
                    double[][] ret = CollectionExtensions.AllocateMatrix<double>(rows, columns);
                    int cols = points.ColumnCount();
                    for (int i = 0; i < rows; i++) {
                        int j = 0;
                        int m = cols - columns;
                        while (j < columns) {
                            ret[i][j] = points[i][m];
                            j++;
                            m++;
                        }
                    }
                    return ret;
                }

                private static bool IsLessThan(double[] x, double[] y) {
                    for (int i = 0; i < x.Length; i++) {
                        if (x[i] > y[i]) {
                            return false;
                        }
                    }
                    return true;
                }

                /// <summary>
                /// Used to drop the reference point's first coordinate in step with the projected
                /// points.
                /// </summary>
                public static double[] TakeLast(double[] vec, int count) {
                    List<double> ret = new List<double>();
                    for (int i = vec.Count() - count; i < vec.Count(); i++) {
                        ret.Add(vec[i]);
                    }
                    return ret.ToArray();
                }
            }
        }
    }
}
