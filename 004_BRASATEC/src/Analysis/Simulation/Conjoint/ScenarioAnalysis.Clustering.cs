/*
 * Groups numeric records in two ways that share one contract: after Cluster runs, Clusters holds
 * one centroid per group and Membership maps each record index to a group number. SimpleKMeans
 * refines random centroids by repeated assign-and-average passes. SimpleHierarchical starts with
 * one cluster per record and merges the closest pair under complete linkage until GroupCount
 * remain. Both finish with Relabel, which numbers groups by descending size, with ties going to
 * the larger first centroid coordinate. Clusters, Membership and HasEmptyGroup are meaningful only
 * after Cluster has completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using BRASATEC.Data.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;
using BRASATEC.Application;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
	public static partial class ScenarioAnalysis
	{
		internal interface ISimpleClusterAlgorithm
		{
			double[][] Clusters { get; }
			Dictionary<int, int> Membership { get; }
			bool HasEmptyGroup { get; }

			int[] GetMembersOfGroup(int group);
		}
		internal partial class SimpleKMeans : ISimpleClusterAlgorithm
		{
			/// <summary>
			/// True when Membership holds fewer distinct group numbers than GroupCount, meaning
			/// some group got no records.
			/// </summary>
			public bool HasEmptyGroup => Membership.Values.Distinct().Count() != GroupCount;

			/// <summary>
			/// Collects the assignments written from the parallel loop and notes whether any
			/// changed since the last ResetDirty. That flag is the convergence test.
			/// </summary>
			class MembershipHelper
			{
				private object lockobj = new object();
				private Dictionary<int, int> membership = new Dictionary<int, int>();

				public bool IsDirty { get; private set; }

				public int this[int idx]
				{
					get
					{
						lock (lockobj)
						{
							if (membership.ContainsKey(idx))
							{
								return membership[idx];
							}
						}

						// An index with no assignment reports -1.
						return -1;
					}
					set
					{
						lock (lockobj)
						{
							// Writing the group a record already has leaves IsDirty alone, so a
							// pass that repeats the previous assignment ends with IsDirty false.
							if (!membership.ContainsKey(idx) || membership[idx] != value)
							{
								IsDirty = true;
								membership[idx] = value;
							}
						}
					}
				}

				public void ResetDirty()
				{
					IsDirty = false;
				}

				public Dictionary<int, int> ToDictionary()
				{
					// Returns the live dictionary, not a copy.
					return membership;
				}
			}

			public void Cluster()
			{
				using (new TraceTimer("k-means"))
				{
					Clusters = null;
					Membership = null;

					// The per-variable minimum and maximum over all records bound the box that
					// random centroids are drawn from. Data needs at least one record.
					var mins = Data[0].Copy();
					var maxs = Data[0].Copy();
					for (int r = 1; r < RecordCount; r++)
					{
						for (int v = 0; v < VariableCount; v++)
						{
							mins[v] = Math.Min(mins[v], Data[r][v]);
							maxs[v] = Math.Max(maxs[v], Data[r][v]);
						}
					}

					double[] randomCentroid()
					{
						var ret = new double[VariableCount];
						for (int v = 0; v < VariableCount; v++)
						{
							// Uniform draw between min and max for each variable. For example, min
							// 2, max 6 and NextDouble 0.25 give 3.
							ret[v] = rand.NextDouble() * (maxs[v] - mins[v]) + mins[v];
						}
						return ret;
					}

					var centroids = new double[GroupCount][];
					for (int g = 0; g < GroupCount; g++)
					{
						centroids[g] = randomCentroid();
					}

					int maxsteps = 1000;
					var membership = new MembershipHelper();
					// Each pass assigns every record to its nearest centroid in parallel, then
					// recomputes each centroid serially as the mean of its members. The loop runs
					// at most 1000 passes.
					for (int iter = 0; iter < maxsteps; iter++)
					{
						membership.ResetDirty();
						Parallel.For(0, RecordCount, paralleloptions, (r, loopstate) =>
						{
							var record = Data[r];
							var distances = centroids.Select(c => c.EuclideanDistance(record)).ToArray();
							double mindistance = distances.Min();
							membership[r] = distances.IndexOf(d => d == mindistance);
						});

						var sizes = new int[GroupCount];
						// Centroids are zeroed and reused as running sums before being divided by
						// sizes.
						centroids.InitializeZero();
						for (int r = 0; r < RecordCount; r++)
						{
							var record = Data[r];
							var g = membership[r];
							for (int v = 0; v < VariableCount; v++)
							{
								centroids[g][v] += record[v];
							}
							sizes[g]++;
						}

						for (int g = 0; g < GroupCount; g++)
						{
							if (sizes[g] == 0) //if we didn't assign anything to a cluster.. reset it to random center.
							{
								centroids[g] = randomCentroid();
							}
							else
							{
								for (int v = 0; v < VariableCount; v++)
								{
									centroids[g][v] /= sizes[g];
								}
							}
						}

						// No record changed group in this pass, so the centroids just computed
						// match the final assignment.
						if (membership.IsDirty == false)
						{
							Trace.WriteLine($"k-means converged after {iter + 1} iterations");
							break;
						}
					}

					if (membership.IsDirty == true)
					{
						Trace.WriteLine("k-means did not converge");
					}

					Clusters = centroids;
					Membership = membership.ToDictionary();

					Relabel();
				}
			}

			public int[] GetMembersOfGroup(int group)
			{
				return
					Membership
					.Where(kv => kv.Value == group)
					.Select(kv => kv.Key)
					.OrderBy(k => k)
					.ToArray();
			}

			/// <summary>
			/// Orders groups by descending size, with ties broken by descending first centroid
			/// coordinate. A group's new number is its position in that order. For example, sizes
			/// [3,5,2] give the order [1,0,2], so old group 1 becomes 0 and old group 0 becomes 1,
			/// and Clusters is reordered the same way.
			/// </summary>
			void Relabel()
			{
				var idealsizes = new int[GroupCount];
				foreach (var m in Membership.Values)
				{
					idealsizes[m]++;
				}

				var newgroups =
					idealsizes
					.Select((x, i) => new { Size = x, Index = i })
					.OrderByDescending(x => x.Size)
					.ThenByDescending(x => Clusters[x.Index][0]) //reorder on 1st factor after size
					.Select(x => x.Index)
					.ToArray();

				if (newgroups.SequenceEqual(Enumerable.Range(0, GroupCount)))
				{
					return; //already relabeled properly
				}

				Trace.WriteLine("k-means is performing a relabel " + newgroups.FormatString());

				var newclusters = new List<double[]>();
				foreach (int g in newgroups)
				{
					newclusters.Add(Clusters[g]);
				}
				Clusters = newclusters.ToArray();
				Membership = Membership.ToDictionary(k => k.Key, v => Array.IndexOf(newgroups, v.Value));
			}
		}

		internal class SimpleHierarchical : ISimpleClusterAlgorithm
		{
			private SimpleHierarchical() { }

			public double[][] Data { get; private set; }
			public int RecordCount { get; private set; }
			public int VariableCount { get; private set; }
			public int GroupCount { get; private set; }

			public double[][] Clusters { get; private set; }
			public Dictionary<int, int> Membership { get; private set; }

			private ParallelOptions paralleloptions;

			public bool HasEmptyGroup => Membership.Values.Distinct().Count() != GroupCount;

			/// <summary>
			/// A set of record vectors keyed by record index. Its ID is the index of its seed
			/// record, and it survives a merge only when this cluster is the kept side.
			/// </summary>
			private class HCluster
			{
				private readonly int veclength;
				private Dictionary<int, double[]> datapoints = new Dictionary<int, double[]>();

				private HCluster(int veclength)
				{
					this.veclength = veclength;
				}

				public static HCluster Create(int id, double[] datapoint)
				{
					return new HCluster(datapoint.Length)
					{
						ID = id,
						datapoints = { [id] = datapoint }
					};
				}

				public int ID { get; private set; }

				public IEnumerable<double[]> DataPoints => datapoints.Values;

				public IEnumerable<int> Members => datapoints.Keys;

				public int DataPointCount => datapoints.Count();

				/// <summary>
				/// Recomputed on every read as the mean of the member vectors. A cluster always
				/// holds at least its seed record, so the count is never zero.
				/// </summary>
				public double[] Centroid
				{
					get
					{
						var centroid = new double[veclength];
						foreach (var record in datapoints.Values)
						{
							for (int v = 0; v < veclength; v++)
							{
								centroid[v] += record[v];
							}
						}

						for (int v = 0; v < veclength; v++)
						{
							centroid[v] /= datapoints.Count();
						}

						return centroid;
					}
				}

				/// <summary>
				/// Moves the smaller cluster's points into the bigger one, changing it in place,
				/// and returns the smaller one's ID as dead; on equal sizes first is kept. Member
				/// keys must not overlap, since Dictionary.Add throws on a repeated key.
				/// </summary>
				public static (HCluster merged, int deadid) Merge(HCluster first, HCluster second)
				{
					HCluster bigger = first;
					HCluster smaller = second;
					if (second.DataPointCount > first.DataPointCount)
					{
						bigger = second;
						smaller = first;
					}
					foreach (var dp in smaller.datapoints)
                    {
						bigger.datapoints.Add(dp.Key, dp.Value);
                    }
					return (bigger, smaller.ID);
				}

				/// <summary>
				/// Complete linkage: the largest Euclidean distance between any point of first and
				/// any point of second.
				/// </summary>
				public static double ComputeDistanceCompleteLinkage(HCluster first, HCluster second)
				{
					var maxdistance = double.MinValue;
					foreach(var r1 in first.DataPoints)
                    {
						foreach (var r2 in second.DataPoints)
						{
							maxdistance = Math.Max(maxdistance, r1.EuclideanDistance(r2));
						}
					}
					return maxdistance;

				}
			}

			/// <summary>
			/// Keeps only the smallest distance set since the last pop, plus the IDs of living
			/// clusters, not a full matrix. After each merge every living pair must therefore be
			/// Set again before the next minimum can be found. Set is locked because
			/// Parallel.ForEach calls it.
			/// </summary>
			class DistanceMatrix
			{
				private double mindistance = double.MaxValue;
				private int minfirst = -1;
				private int minsecond = -1;
				private object lockobj = new object();
				private SortedSet<int> livingclusters = new SortedSet<int>();

				public void Set(int a, int b, double distance)
				{
					lock(lockobj)
					{
						livingclusters.Add(a);
						livingclusters.Add(b);

						// Only a strictly smaller distance replaces the current minimum.
						if (distance < mindistance)
						{
							mindistance = distance;
							minfirst = a;
							minsecond = b;
						}
					}
				}

				public void Remove(int deadcluster)
				{
					livingclusters.Remove(deadcluster);
				}

				/// <summary>
				/// Resets the minimum so the next round of Set calls starts fresh. The stored pair
				/// IDs remain until they are replaced.
				/// </summary>
				public (int first, int second, double distance) PopMininumDistance()
				{
					var retdist = mindistance;
					mindistance = double.MaxValue;
					return (minfirst, minsecond, retdist);
				}

				/// <summary>
				/// Yields every unordered pair of living clusters with the smaller ID first: first
				/// the pairs that involve cluster, then all pairs among the others. For living
				/// {1,4,7} and cluster 4 this gives (1,4), (4,7), (1,7).
				/// </summary>
				public IEnumerable<(int first, int second)> GetMatchingPairs(int cluster)
				{
					var others = livingclusters.Except(new int[] { cluster }).ToArray();
					foreach (var o in others)
					{
						if (cluster < o)
						{
							yield return (cluster, o);
						}
						else
						{
							yield return (o, cluster);
						}
					}
					for (int processedIndex = 0; processedIndex < others.Length - 1; processedIndex++) //dont need last one because all of its pairs will be from left column.
					{
						for (int toProcessIndex = processedIndex + 1; toProcessIndex < others.Length; toProcessIndex++)
						{
							yield return (others[processedIndex], others[toProcessIndex]);
						}
					}
				}
			}

			/// <summary>
			/// Stores the data and its sizes; Cluster must run before Clusters or Membership are
			/// read.
			/// </summary>
			public static SimpleHierarchical Create(double[][] data, int groupcount, ParallelOptions paralleloptions)
			{
				var ret = new SimpleHierarchical()
				{
					Data = data,
					paralleloptions = paralleloptions
				};
				ret.RecordCount = ret.Data.RowCount();
				ret.VariableCount = ret.Data.ColumnCount();
				ret.GroupCount = groupcount;
				return ret;
			}

			public void Cluster()
			{
				using (new TraceTimer("Hierarchical"))
				{
					var clusters = new Dictionary<int, HCluster>();

					for (int r = 0; r < RecordCount; r++)
					{
						clusters[r] = HCluster.Create(r, Data[r]);
					}

					DistanceMatrix distances = new DistanceMatrix();

					// The first distances are plain point-to-point Euclidean, which equals
					// complete linkage for single-point clusters.
					for (int i = 0; i < RecordCount - 1; i++)
					{
						for (int j = i + 1; j < RecordCount; j++)
						{
							distances.Set(i, j, Data[i].EuclideanDistance(Data[j]));
						}
					}

					// Each pass merges the closest pair, drops the absorbed ID, then recomputes
					// complete-linkage distances for all remaining pairs in parallel.
					while (clusters.Count() > GroupCount)
					{
						var (mid1, mid2, mdist) = distances.PopMininumDistance();

						Trace.Write($"Merging {clusters.Count()}  {mid1}[{clusters[mid1].Members.ToArray().FormatString()}]+{mid2}[{clusters[mid2].Members.ToArray().FormatString()}]  {mdist}");
						var (merged,dead) = HCluster.Merge(clusters[mid1], clusters[mid2]);
						clusters.Remove(dead);
						clusters[merged.ID] = merged;
						distances.Remove(dead);

						var todos =
							distances
							.GetMatchingPairs(merged.ID)
							.ToArray();

						Parallel.ForEach(todos, paralleloptions, (p, loopstate) =>
						{
							distances.Set(p.first, p.second, HCluster.ComputeDistanceCompleteLinkage(clusters[p.first], clusters[p.second]));
						}); // every cluster combination left

						Trace.WriteLine($"  {todos.Count()}");
					}

					// Group numbers here follow the dictionary's enumeration order. Relabel below
					// makes the final numbering depend on size and first centroid coordinate.
					var seeds =
						clusters
						.Select(c => c.Value)
						.ToArray();

					Clusters = new double[GroupCount][];
					Membership = new Dictionary<int, int>();
					for (int group = 0; group < GroupCount; group++)
					{
						Clusters[group] = seeds[group].Centroid;
						foreach (var member in seeds[group].Members)
						{
							Membership[member] = group;
						}
					}

					Relabel();
				}
			}

			public int[] GetMembersOfGroup(int group)
			{
				return
					Membership
					.Where(kv => kv.Value == group)
					.Select(kv => kv.Key)
					.OrderBy(k => k)
					.ToArray();
			}

			void Relabel()
			{
				var idealsizes = new int[GroupCount];
				foreach (var m in Membership.Values)
				{
					idealsizes[m]++;
				}

				var newgroups =
					idealsizes
					.Select((x, i) => new { Size = x, Index = i })
					.OrderByDescending(x => x.Size)
					.ThenByDescending(x => Clusters[x.Index][0]) //reorder on 1st factor after size
					.Select(x => x.Index)
					.ToArray();

				if (newgroups.SequenceEqual(Enumerable.Range(0, GroupCount)))
				{
					return; //already relabeled properly
				}

				Trace.WriteLine("hierarchical is performing a relabel " + newgroups.FormatString());

				var newclusters = new List<double[]>();
				foreach (int g in newgroups)
				{
					newclusters.Add(Clusters[g]);
				}
				Clusters = newclusters.ToArray();
				Membership = Membership.ToDictionary(k => k.Key, v => Array.IndexOf(newgroups, v.Value));
			}
		}
	}
}
