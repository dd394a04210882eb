/*
 * Assigns each scored individual a domination rank and returns an ID-to-rank dictionary in which 1
 * means nothing dominates it. Higher scores count as better, except for objectives marked Cost,
 * where lower is better. CalculateParetoStyle removes one non-dominated front per pass and tests
 * every pair in parallel. CalculateBBOSStyle hands the work to a fresh BBOS instead. BBOS sorts
 * the population along every objective, then files each individual into per-objective trees of
 * rank buckets, binary-searching for the lowest rank that holds no dominator, and keeps all its
 * working data in instance fields.
 */
using BRASATEC.Application;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
	internal static class DominationRankCalculator
	{
		/// <summary>
		/// Returns 1 when y dominates x and 0 otherwise, so summing it over the population counts
		/// x's dominators.
		/// </summary>
		private delegate int IsDominatedHandler(IDominationRankObjectivesProvider x, IDominationRankObjectivesProvider y, ObjectiveFunction[] objectives);
		/// <summary>
		/// Each rank's pass runs at most maxdegreeofparallelism tasks at once (-1 sets no limit).
		/// </summary>
		public static Dictionary<string, int> CalculateParetoStyle(IEnumerable<IDominationRankObjectivesProvider> collection,
			ObjectiveFunction[] objectives, int maxdegreeofparallelism = -1)
		{
			Dictionary<string, int> res = new Dictionary<string, int>();
			object lockobj = new object();
			// Working copy from which each finished front is removed; the removals do not touch
			// the caller's collection.
			List<IDominationRankObjectivesProvider> remain = collection.ToList();
			// The Cost variant is chosen when any objective is Cost, and it reverses the
			// comparison only at those positions.
			IsDominatedHandler innerloop = IsDominated;
			if (objectives.Contains(ObjectiveFunction.Cost))
			{
				innerloop = IsDominatedWithCost;
			}

			int rank = 1;
			while (remain.Count() > 0)
			{
				Trace.WriteLine($"Beginning search for rank {rank} with {remain.Count()} organisms");
				TraceTimer T = new TraceTimer($"Rank {rank} timer");
				List<string> undominated = new List<string>();
				// Each x reads all of remain, which is not changed during the pass, so only the
				// shared undominated list needs the lock.
				Parallel.ForEach(remain, new ParallelOptions { MaxDegreeOfParallelism = maxdegreeofparallelism }, x =>
				{
					int counter = 0;
					foreach (IDominationRankObjectivesProvider y in remain)
					{
						// Skips x itself; entries that share an ID are also never compared with
						// each other.
						if (x.ID != y.ID)
						{
							counter += innerloop(x, y, objectives);
						}
					}
					// A zero count means nothing left in remain dominates x, so x belongs to this
					// rank's front.
					if (counter == 0)
					{
						lock (lockobj)
						{
							undominated.Add(x.ID);
						}
					}
				});
				// Example: with scores p(3,5), q(2,5) and r(4,1), the first pass finds p and r
				// undominated and gives them rank 1; q, dominated only by p, is alone in the
				// second pass and gets rank 2.
				if (undominated.Count() > 0)
				{
					Trace.WriteLine($"Found {undominated.Count()} undominated organisms");
					foreach (string x in undominated)
					{
						res[x] = rank;
					}
					rank++;
					// Removing the front before the next pass lets the next front's members show
					// zero dominators.
					remain.RemoveAll(x => undominated.Contains(x.ID));
				}
				else
				{
					// If a pass finds no undominated member, every remaining individual gets the
					// current rank and the loop stops rather than repeat an identical pass.
					foreach (IDominationRankObjectivesProvider x in remain)
					{
						res[x.ID] = rank;
					}
					break;
				}
				T.Finish(false);
			}
			Trace.WriteLine("Finished domination rank calculation");
			return res;
		}

		public static Dictionary<string, int> CalculateBBOSStyle(IEnumerable<IDominationRankObjectivesProvider> collection,
			ObjectiveFunction[] objectives)
		{
			// A new BBOS per call, since it keeps ranks and trees in fields that would otherwise
			// carry over between runs.
			BBOS bbos = new BBOS();
			return bbos.Compute(collection, objectives);
		}

		#region Pareto helper functions
		/// <summary>
		/// At Cost positions y must be no larger than x, elsewhere no smaller; any position where y
		/// is worse ends the check with 0.
		/// </summary>
		private static int IsDominatedWithCost(IDominationRankObjectivesProvider x, IDominationRankObjectivesProvider y, ObjectiveFunction[] objectives)
		{
			bool allequal = true;
			for (int i = 0; i < objectives.Length; i++)
            {
				if (objectives[i] == ObjectiveFunction.Cost)
				{
					if (y.ObjectiveScores[i] > x.ObjectiveScores[i])
					{
						return 0;
					}
				} else {
					if (y.ObjectiveScores[i] < x.ObjectiveScores[i])
						return 0;
				}
				allequal &= (y.ObjectiveScores[i] == x.ObjectiveScores[i]);
			}
			// Identical score vectors never dominate each other, so they end up sharing a rank.
			return allequal ? 0 : 1;
		}

		/// <summary>
		/// y dominates x when every score of y is at least x's and one is strictly greater.
		/// </summary>
		private static int IsDominated(IDominationRankObjectivesProvider x, IDominationRankObjectivesProvider y, ObjectiveFunction[] objectives)
		{
			bool allequal = true;
			for (int i = 0; i < objectives.Length; i++)
			{
				if (y.ObjectiveScores[i] < x.ObjectiveScores[i])
					return 0;
				allequal &= (y.ObjectiveScores[i] == x.ObjectiveScores[i]);
			}
			return allequal ? 0 : 1;
		}
		#endregion
		/// <summary>
		/// Bounded-tree domination sort: the population is sorted once per objective, then fed in
		/// from best to worst, and each objective keeps a weight-balanced binary tree whose nodes
		/// are ranks holding lists of population indices.
		/// </summary>
		private class BBOS
		{
			/// <summary>
			/// Population ID to zero-based rank; Compute adds one on the way out.
			/// </summary>
			private Dictionary<string, int> ranks = new Dictionary<string, int>();
			private IDominationRankObjectivesProvider[] population;
			private ObjectiveFunction[] objectives;
			private int populationcount;
			private int objectivecount;
			/// <summary>
			/// Maps a population index to its position in the lexicographic order built by
			/// SortPopulationByObjectives; used to break ties.
			/// </summary>
			private int[] lexicographicalorder;

			private MergeSort mergesort = new MergeSort();
			/// <summary>
			/// Current root of each objective's tree; Rebalance replaces it when a rotation lifts a
			/// new node to the top.
			/// </summary>
			private BoundedBinaryTree[] treehead;
			/// <summary>
			/// Scratch subtree sizes used only inside Rebalance.
			/// </summary>
			private int t2, t3, t4, sizeA2, sizeB2;
			private int left_size, right_size;
			/// <summary>
			/// Balance threshold: a node is rotated when one side weighs less than a fifth of the
			/// other.
			/// </summary>
			private const double alpha = 0.2;
			private bool flipbit;
			private double comparison;
			private double comparison_rank;
			public BBOS()
			{

			}

			public Dictionary<string, int> Compute(IEnumerable<IDominationRankObjectivesProvider> population, ObjectiveFunction[] objectives)
			{
				// If cost objective exists, make it ascending order
				if (objectives.Contains(ObjectiveFunction.Cost))
				{
					// Cost scores are negated so a lower cost becomes a higher value, letting one
					// higher-is-better comparison serve every objective.
					int costIndex = objectives.IndexOf(x => x == ObjectiveFunction.Cost);
					IDominationRankObjectivesProvider[] provider = population.AsArray();
					this.population = new IDominationRankObjectivesProvider[population.Count()];
					for (int i = 0; i < population.Count(); i++)
					{
						// The negation is written into new SimpleObjectiveScoresInfo entries whose
						// scores come from Copy() of each provider's array.
						this.population[i] = new SimpleObjectiveScoresInfo()
						{
							ID = provider[i].ID,
							ObjectiveScores = provider[i].ObjectiveScores.Copy()
						};
						this.population[i].ObjectiveScores[costIndex] *= -1;
					}
				}
				else
				{
					this.population = population.AsArray();
				}
				this.objectives = objectives;

				populationcount = population.Count();
				objectivecount = objectives.Count();

				// Initialize must come before any sort, since it sets the population and the
				// helper buffer the merges use.
				mergesort.Initialize(this.population, objectives);
				lexicographicalorder = new int[populationcount];

				BoundedSort();

				// Tree ranks start at 0, hence the +1 to match the ranks of CalculateParetoStyle.
				return ranks.ToDictionary(k => k.Key, v => v.Value + 1);
			}

			/// <summary>
			/// Builds the trees, sorts the columns, then runs the insertion pass; Compute must have
			/// set population and the counts first.
			/// </summary>
			private void BoundedSort()
			{
				bool[] visited = new bool[populationcount];
				// T[j, r] is the bucket for rank r in objective j; with N = 4 each objective
				// starts as the right-leaning chain 0 → 1 → 2 → 3 until rotations reshape it.
				BoundedBinaryTree[,] T = new BoundedBinaryTree[objectivecount, populationcount];
				int[,] rankscopy = new int[populationcount, objectivecount];
				treehead = new BoundedBinaryTree[objectivecount];
				List<double> minranks = new List<double>(new double[objectivecount]);
				int[] best_rank = new int[objectivecount];
				int i;
				int j;
				int count = 0;
				bool found;
				Node temp;
				BoundedBinaryTree temppt;
				BoundedBinaryTree temppt2;

				// Initialize some data structs per sort
				// Trees are placed starting at index 0 for the box constraint
				// which has the max rank size 1 and last index for let's say N where
				// N - 1 is max rank size at this obj.
				for (j = 0; j < objectivecount; j++)
				{
					treehead[j] = new BoundedBinaryTree();
					treehead[j].data = new LinkedList();
					T[j, 0] = treehead[j];
					T[j, 0].rank = 0;

					for (i = 1; i < populationcount; i++)
					{
						// Each column of rankscopy starts as the identity 0..N-1 (row 0 keeps its
						// default 0) and is later reordered by the sorts.
						rankscopy[i, j] = i;
						T[j, i] = new BoundedBinaryTree();
						T[j, i - 1].rightnode = T[j, i];
						T[j, i].parent = T[j, i - 1];
						T[j, i].data = new LinkedList();
						T[j, i].rank = i;
					}
					best_rank[j] = j;
				}

				// Highest rank placed so far in each objective's tree; it bounds how far right the
				// search may go.
				int[] cur_rank = new int[objectivecount];

				// Begin sorting
				mergesort.Ranks = rankscopy;

				// Order population lexicographically
				SortPopulationByObjectives();

				// Min objective rank calculation
				for (i = 0; i < populationcount; i++)
				{
					// Reading rows from the lowest scores up, counts how many individuals are
					// first reached in each objective's column; minranks[j] holds that count
					// negated.
					for (j = 0; j < objectivecount; j++)
					{
						int s = rankscopy[i, j];
						if (!visited[s])
						{
							count++;
							visited[s] = true;
							minranks[j]--;
						}
					}
					// Once count reaches N every individual has been seen, so later rows add
					// nothing.
					if (count == populationcount) break;
				}

				// visited is reused below to mark individuals that already have a rank.
				for (i = 0; i < populationcount; i++)
				{
					visited[i] = false;
				}

				// Set min objective rank calculation
				mergesort.SetMinRanks(minranks);
				// The setter also replaces the merge buffer with one of objectivecount entries, so
				// this must follow the population sorts.
				mergesort.BestRank = best_rank;
				mergesort.SortBest(0, objectivecount - 1);
				best_rank = mergesort.BestRank;

				// Rows are read from the end, highest scores first; with ties broken by
				// lexicographic position, each dominator sits later in every column than what it
				// dominates and is placed first.
				for (i = count - 1; i >= 0; i--)
				{
					for (int obj = 0; obj < objectivecount; obj++)
					{
						// Each column holds every index once, so each individual enters every
						// objective's tree exactly once.
						int ind = rankscopy[i, obj];
						// Already ranked through an earlier objective: it keeps its rank and is
						// only filed into this objective's bucket for that rank, so later searches
						// here test it.
						if (visited[ind])
						{
							T[obj, ranks[population[ind].ID]].data.AddStart(ind);
							T[obj, ranks[population[ind].ID]].size++;
							// cur_rank tracks the largest rank present in this tree.
							if (ranks[population[ind].ID] > cur_rank[obj])
							{
								cur_rank[obj] = ranks[population[ind].ID];
							}
							// The bucket's own size was raised just above, so the walk starts at
							// its parent to count the entry in each ancestor once.
							temppt2 = T[obj, ranks[population[ind].ID]].parent;
							while (temppt2 != null)
							{
								temppt2.size++;
								temppt2 = temppt2.parent;
							}
						}
						else
						{
							visited[ind] = true;
							temppt = treehead[obj];
							bool inserted = false;
							while (!inserted)
							{
								// Tests the new individual against every member of this node's
								// bucket.
								temp = temppt.data.start;
								found = false;
								while (temp != null)
								{
									if (Dominates(temp.data, ind))
									{
										found = true;
										break;
									}
									temp = temp.link;
								}
								// Binary search by rank: with no dominator here the answer is this
								// rank or lower, so go left; with a dominator it is higher, so go
								// right.
								if (!found)
								{
									// No lower rank is left to try, so the individual takes this
									// node's rank.
									if (temppt.leftnode == null) // insert new node to left tree node head
									{
										ranks[population[ind].ID] = temppt.rank;
										temppt.data.AddStart(ind);
										// update sizes
										temppt2 = temppt;
										while (temppt2 != null)
										{
											temppt2.size++;
											temppt2 = temppt2.parent;
										}
										// Checks balance two levels up once more than three ranks
										// exist.
										if (cur_rank[obj] > 2 && temppt.parent != null && temppt.parent.parent != null)
										{
											Rebalance(temppt.parent.parent, obj);
										}
										inserted = true;
									}
									else
									{
										temppt = temppt.leftnode;
									}
								}
								else // node dominates, so continue down right-most path in the bounded tree
								{
									// A dominator at or above the highest rank in use means every
									// existing rank is too low; leaving inserted false sends it to
									// the new-rank branch after the loop.
									if (temppt.rank >= cur_rank[obj]) //if rank will be too big, break; insert into front of list of next node
									{
										break;
									}
									if (temppt.rightnode == null) // insert new node to right tree node head
									{
										// After rotations the bucket for rank + 1 may sit
										// elsewhere in the tree, so it is reached through T rather
										// than through child links.
										ranks[population[ind].ID] = temppt.rank + 1;
										T[obj, ranks[population[ind].ID]].data.AddStart(ind);
										// update sizes
										temppt2 = T[obj, ranks[population[ind].ID]];
										while (temppt2 != null)
										{
											temppt2.size++;
											temppt2 = temppt2.parent;
										}
										if (cur_rank[obj] > 2 && temppt.parent != null)
										{
											Rebalance(temppt.parent, obj);
										}
										inserted = true;
									}
									else
									{
										temppt = temppt.rightnode;
									}
								}
							}
							// Opens rank cur_rank + 1. Example: the first individual gets rank 0
							// at the root; a second one that it dominates finds the dominator at
							// rank 0, which equals cur_rank, and lands here with rank 1.
							if (!inserted) // create a new node if rank too high
							{
								cur_rank[obj]++;
								ranks[population[ind].ID] = cur_rank[obj];
								T[obj, ranks[population[ind].ID]].data.AddStart(ind);
								T[obj, ranks[population[ind].ID]].size++;
								temppt2 = temppt;
								while (temppt2 != null)
								{
									temppt2.size++;
									temppt2 = temppt2.parent;
								}
								if (cur_rank[obj] > 2)
								{
									if (temppt.parent != null)
									{
										Rebalance(temppt.parent, obj);
									}
								}
							}
						}
					}
				}
			}
			/// <summary>
			/// Weight-balance check on headnode; sizes count stored individuals, not nodes. After a
			/// rotation it climbs to the parent, and at the top it stores the new root in treehead.
			/// </summary>
			private void Rebalance(BoundedBinaryTree headnode, int obj)
			{
				flipbit = false;
				if (headnode.rightnode == null)
				{
					right_size = 0;
				}
				else
				{
					right_size = headnode.rightnode.size;
				}
				if (headnode.leftnode == null)
				{
					left_size = 0;
				}
				else
				{
					left_size = headnode.leftnode.size;
				}
				// The strict comparison can only hold when right_size is positive, so rightnode
				// exists here.
				if (left_size < alpha * right_size) // there's too many nodes in the right tree
				{
					if (headnode.rightnode.leftnode != null)
					{
						if (headnode.rightnode.leftnode.leftnode == null)
						{
							t3 = 0;
						}
						else
						{
							t3 = headnode.rightnode.leftnode.leftnode.size;
						}
						if (headnode.rightnode.leftnode.rightnode == null)
						{
							t4 = 0;
						}
						else
						{
							t4 = headnode.rightnode.leftnode.rightnode.size;
						}
						// With c the right child and b its left child: headnode keeps its own
						// entries, its left subtree and b's left part (t3); c keeps its own, its
						// right subtree and b's right part (t4); b gets the sum, equal to
						// headnode's old size.
						sizeA2 = t3 + headnode.size - headnode.rightnode.size;
						sizeB2 = t4 + headnode.rightnode.size - headnode.rightnode.leftnode.size;
						headnode.size = sizeA2;
						headnode.rightnode.size = sizeB2;
						headnode.rightnode.leftnode.size = sizeA2 + sizeB2 + headnode.rightnode.leftnode.size - (t3 + t4);
						headnode = DoubleRightLeftRotation(headnode);
						flipbit = true;
					}
					else
					{
						if (headnode.rightnode.leftnode == null)
						{
							t2 = 0;
						}
						else
						{
							t2 = headnode.rightnode.leftnode.size;
						}
						// Example: headnode size 10 with left subtree 1 and own bucket 1, right
						// child size 8 without a left child: 1 < 1.6 triggers, headnode becomes 10
						// + 0 - 8 = 2 and the raised child 2 + 8 - 0 = 10.
						sizeA2 = headnode.size + t2 - headnode.rightnode.size;
						headnode.size = sizeA2;
						headnode.rightnode.size = sizeA2 + headnode.rightnode.size - t2;
						headnode = RotateLeft(headnode);
						flipbit = true;
					}
				}
				else if (right_size < alpha * left_size)
				{
					if (headnode.leftnode.rightnode != null)
					{
						if (headnode.leftnode.rightnode.leftnode == null)
						{
							t3 = 0;
						}
						else
						{
							t3 = headnode.leftnode.rightnode.leftnode.size;
						}
						if (headnode.leftnode.rightnode.rightnode == null)
						{
							t4 = 0;
						}
						else
						{
							t4 = headnode.leftnode.rightnode.rightnode.size;
						}
						sizeA2 = t4 + headnode.size - headnode.leftnode.size;
						sizeB2 = t3 + headnode.leftnode.size - headnode.leftnode.rightnode.size;
						headnode.leftnode.rightnode.size = headnode.leftnode.rightnode.size - (t3 + t4) + sizeA2 + sizeB2;
						headnode.size = sizeA2;
						headnode.leftnode.size = sizeB2;
						headnode = DoubleLeftRightRotation(headnode);
						flipbit = true;
					}
					else
					{
						if (headnode.leftnode.rightnode == null)
						{
							t2 = 0;
						}
						else
						{
							t2 = headnode.leftnode.rightnode.size;
						}
						sizeA2 = headnode.size + t2 - headnode.leftnode.size;
						headnode.size = sizeA2;
						headnode.leftnode.size = headnode.leftnode.size + sizeA2 - t2;
						headnode = RotateRight(headnode);
						flipbit = true;
					}
				}
				// Climbing stops at the first level that needed no rotation.
				if (headnode.parent != null)
				{
					if (flipbit)
					{
						Rebalance(headnode.parent, obj);
					}
				}
				else
				{
					treehead[obj] = headnode;
				}
			}
			/// <summary>
			/// Single left rotation: the right child takes a's place under a's parent, and a takes
			/// over the child's former left subtree; callers set the sizes.
			/// </summary>
			private BoundedBinaryTree RotateLeft(BoundedBinaryTree a)
			{
				BoundedBinaryTree b = a.rightnode;
				b.parent = a.parent;
				a.rightnode = b.leftnode;
				if (a.rightnode != null)
				{
					a.rightnode.parent = a;
				}
				b.leftnode = a;
				a.parent = b;
				if (b.parent != null)
				{
					if (b.parent.rightnode == a)
					{
						b.parent.rightnode = b;
					}
					else
					{
						b.parent.leftnode = b;
					}
				}

				return b;
			}
			private BoundedBinaryTree RotateRight(BoundedBinaryTree a)
			{
				BoundedBinaryTree b = a.leftnode;
				b.parent = a.parent;
				a.leftnode = b.rightnode;
				if (a.leftnode != null)
				{
					a.leftnode.parent = a;
				}
				b.rightnode = a;
				a.parent = b;
				if (b.parent != null)
				{
					if (b.parent.rightnode == a)
					{
						b.parent.rightnode = b;
					}
					else
					{
						b.parent.leftnode = b;
					}
				}

				return b;
			}
			/// <summary>
			/// Right-left double rotation: b, the left child of a's right child c, rises to a's
			/// place with a on its left and c on its right, which split b's former subtrees.
			/// </summary>
			private BoundedBinaryTree DoubleRightLeftRotation(BoundedBinaryTree a)
			{
				BoundedBinaryTree b = a.rightnode.leftnode;
				BoundedBinaryTree c = a.rightnode;
				a.rightnode = b.leftnode;
				b.leftnode = a;
				if (a.rightnode != null)
				{
					a.rightnode.parent = a;
				}
				c.leftnode = b.rightnode;
				b.rightnode = c;
				if (c.leftnode != null)
				{
					c.leftnode.parent = c;
				}
				b.parent = a.parent;
				c.parent = b;
				a.parent = b;
				if (b.parent != null)
				{
					if (b.parent.rightnode == a)
					{
						b.parent.rightnode = b;
					}
					else
					{
						b.parent.leftnode = b;
					}
				}

				return b;
			}

			private BoundedBinaryTree DoubleLeftRightRotation(BoundedBinaryTree a)
			{
				BoundedBinaryTree b = a.leftnode.rightnode;
				BoundedBinaryTree c = a.leftnode;
				a.leftnode = b.rightnode;
				b.rightnode = a;
				if (a.leftnode != null)
				{
					a.leftnode.parent = a;
				}
				c.rightnode = b.leftnode;
				b.leftnode = c;
				if (c.rightnode != null)
				{
					c.rightnode.parent = c;
				}
				b.parent = a.parent;
				c.parent = b;
				a.parent = b;
				if (b.parent != null)
				{
					if (b.parent.rightnode == a)
					{
						b.parent.rightnode = b;
					}
					else
					{
						b.parent.leftnode = b;
					}
				}

				return b;
			}

			/// <summary>
			/// True when x is at least y on every objective and strictly higher on one; identical
			/// scores give false. comparison_rank only counts comparisons.
			/// </summary>
			private bool Dominates(int x, int y)
			{
				bool allequal = true;
				for (int j = 0; j < objectivecount; j++)
				{
					if (population[x].ObjectiveScores[j] < population[y].ObjectiveScores[j])
					{
						comparison_rank++;
						return false;
					}
					if (allequal && population[x].ObjectiveScores[j] != population[y].ObjectiveScores[j])
					{
						comparison_rank += 2;
						allequal = false;
					}
				}

				return !allequal;
			}

			/// <summary>
			/// Column 0 is sorted first with full lexicographic tie-breaks; its positions then
			/// break ties in the other columns, so equal scores keep one consistent order
			/// everywhere.
			/// </summary>
			private void SortPopulationByObjectives()
			{
				// sort by lexicographical order
				mergesort.Sort(0);
				int[,] desc = mergesort.Ranks;

				// Position 0 is skipped because the new array already holds 0 for whichever index
				// sits there.
				for (int i = 1; i < populationcount; i++)
				{
					lexicographicalorder[desc[i, 0]] = i;
				}
				mergesort.LexicographicalOrder = lexicographicalorder;

				for (int x = 1; x < objectivecount; x++)
				{
					mergesort.SortSpecific(x);
					comparison += mergesort.Comparison;
				}
			}
			#region Helper Classes
			/// <summary>
			/// Merge sorts over the columns of Ranks, the same array as rankscopy in BoundedSort,
			/// so each sort reorders that array in place.
			/// </summary>
			private class MergeSort
			{
				private IDominationRankObjectivesProvider[] population;
				private ObjectiveFunction[] objectives;
				public int[,] Ranks { get; set; }
				private int populationcount;
				private int objectivecount;
				private int[] helper;
				public int[] LexicographicalOrder { get; set; }
				private int objective;
				private List<double> minranks;
				private int[] bestrank;

				public int[] BestRank
				{
					get
					{
						return bestrank;
					}
					// helper gets the new array's length, so Sort and SortSpecific, which index
					// helper up to populationcount - 1, must run before this is set.
					set
					{
						bestrank = value;
						helper = new int[value.Length];
					}
				}
				public int Comparison { get; private set; }
				public void Initialize(IDominationRankObjectivesProvider[] population, ObjectiveFunction[] objectives)
				{
					this.population = population;
					populationcount = this.population.Count();
					helper = new int[populationcount];
					this.objectives = objectives;
					objectivecount = this.objectives.Count();
				}
				public void SetMinRanks(List<double> minranks)
				{
					this.minranks = minranks;
				}
				/// <summary>
				/// Sorts column objective of Ranks ascending by that objective's score; Ranks must
				/// be assigned and Initialize called first.
				/// </summary>
				public void Sort(int objective)
				{
					this.objective = objective;
					Comparison = 0;
					MergeSortStandard(0, populationcount - 1);
				}
				public void SortSpecific(int objective)
				{
					this.objective = objective;
					Comparison = 0;
					MergeSortSpecific(0, populationcount - 1);
				}
				/// <summary>
				/// Orders BestRank, a list of objective indices, ascending by minranks; on equal
				/// values the right half's entry is taken first.
				/// </summary>
				public void SortBest(int low, int high)
				{
					if (low < high)
					{
						int middle = low + (high - low) / 2;
						// Sort the left and right halves
						SortBest(low, middle);
						SortBest(middle + 1, high);
						// Combine them both
						MergeBest(low, middle, high);
					}
				}

				private void MergeSortStandard(int low, int high)
				{
					if (low < high)
					{
						int middle = low + (high - low) / 2;
						// Sort the left and right halves
						MergeSortStandard(low, middle);
						MergeSortStandard(middle + 1, high);
						// Combine them both
						MergeStandard(low, middle, high);
					}
				}

				/// <summary>
				/// Ties on the sorted objective go to DominatesLexicographically, which puts the
				/// lexicographically smaller or equal individual first; Comparison adds 1 for a
				/// left win and 2 otherwise.
				/// </summary>
				private void MergeStandard(int low, int middle, int high)
				{
					for (int i = low; i <= high; i++)
					{
						helper[i] = Ranks[i, objective];
					}
					int left = low;
					int right = middle + 1;
					int current = low;
					while (left <= middle && right <= high)
					{
						if (population[helper[left]].ObjectiveScores[objective] < population[helper[right]].ObjectiveScores[objective])
						{
							Comparison++;
							Ranks[current, objective] = helper[left];
							left++;
						}
						else if (population[helper[left]].ObjectiveScores[objective] > population[helper[right]].ObjectiveScores[objective])
						{
							Comparison += 2;
							Ranks[current, objective] = helper[right];
							right++;
						}
						else
						{
							Comparison += 2;
							if (DominatesLexicographically(helper[left], helper[right]))
							{
								Ranks[current, objective] = helper[left];
								left++;
							}
							else
							{
								Ranks[current, objective] = helper[right];
								right++;
							}
						}
						current++;
					}
					while (left <= middle)
					{
						Ranks[current, objective] = helper[left];
						current++;
						left++;
					}
					while (right <= high)
					{
						Ranks[current, objective] = helper[right];
						current++;
						right++;
					}
				}

				private void MergeSortSpecific(int low, int high)
				{
					if (low < high)
					{
						int middle = low + (high - low) / 2;
						// Sort the left and right halves
						MergeSortSpecific(low, middle);
						MergeSortSpecific(middle + 1, high);
						// Combine them both
						MergeSpecific(low, middle, high);
					}
				}

				private void MergeSpecific(int low, int middle, int high)
				{
					for (int i = low; i <= high; i++)
					{
						helper[i] = Ranks[i, objective];
					}
					int left = low;
					int right = middle + 1;
					int current = low;
					while (left <= middle && right <= high)
					{
						if (population[helper[left]].ObjectiveScores[objective] < population[helper[right]].ObjectiveScores[objective])
						{
							Comparison++;
							Ranks[current, objective] = helper[left];
							left++;
						}
						else if (population[helper[left]].ObjectiveScores[objective] > population[helper[right]].ObjectiveScores[objective])
						{
							Comparison += 2;
							Ranks[current, objective] = helper[right];
							right++;
						}
						else
						{
							Comparison += 2;
							// Ties follow positions from the column 0 sort, so
							// LexicographicalOrder must be set before SortSpecific runs.
							if (LexicographicalOrder[helper[left]] < LexicographicalOrder[helper[right]])
							{
								Ranks[current, objective] = helper[left];
								left++;
							}
							else
							{
								Ranks[current, objective] = helper[right];
								right++;
							}
						}
						current++;
					}
					while (left <= middle)
					{
						Ranks[current, objective] = helper[left];
						current++;
						left++;
					}
					while (right <= high)
					{
						Ranks[current, objective] = helper[right];
						current++;
						right++;
					}
				}

				private void MergeBest(int low, int middle, int high)
				{
					for (int i = low; i <= high; i++)
					{
						helper[i] = BestRank[i];
					}
					int left = low;
					int right = middle + 1;
					int current = low;
					while (left <= middle && right <= high)
					{
						if (minranks[helper[left]] < minranks[helper[right]])
						{
							BestRank[current] = helper[left];
							left++;
						}
						else
						{
							BestRank[current] = helper[right];
							right++;
						}
						current++;
					}
					while (left <= middle)
					{
						BestRank[current] = helper[left];
						current++;
						left++;
					}
					while (right <= high)
					{
						BestRank[current] = helper[right];
						current++;
						right++;
					}
				}

				/// <summary>
				/// True when p1's scores are lexicographically smaller than p2's, comparing
				/// objectives in index order, or equal to them.
				/// </summary>
				private bool DominatesLexicographically(int p1, int p2)
				{
					for (int i = 0; i < objectivecount; i++)
					{
						Comparison++;
						if (population[p1].ObjectiveScores[i] != population[p2].ObjectiveScores[i])
						{
							if (population[p1].ObjectiveScores[i] < population[p2].ObjectiveScores[i])
								return true;
							else
								return false;
						}
					}
					return true;
				}
			}

			/// <summary>
			/// Singly linked list that only prepends; each rank bucket keeps its population indices
			/// this way.
			/// </summary>
			private class LinkedList
			{
				public Node start = null;

				public void AddStart(int val)
				{
					Node temp = new Node(val, start);
					start = temp;
				}
			}
			private class Node
			{
				public int data;
				public Node link;

				public Node(int d, Node n)
				{
					data = d;
					link = n;
				}
			}
			/// <summary>
			/// Rank bucket node: size counts individuals in this bucket and in its descendants'
			/// buckets, and rank stays fixed while rotations move the node.
			/// </summary>
			private class BoundedBinaryTree
			{
				public BoundedBinaryTree leftnode;
				public BoundedBinaryTree rightnode;
				public BoundedBinaryTree parent;
				public int size;
				public int rank;
				public LinkedList data;

				public BoundedBinaryTree()
				{
					parent = null;
					leftnode = null;
					rightnode = null;
					size = 0;
					rank = 0;
					data = null;
				}
			}
			#endregion
		}
	}
}
