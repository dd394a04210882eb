/*
 * Searches a box of candidate designs for the vector that maximizes the score returned by an
 * IEvaluateProducts evaluator. It offers five strategies: full enumeration, a gradient line
 * search, random normal perturbation, a steady-state genetic algorithm and coordinate-wise grid
 * ascent. Initialize must run first, since it supplies the evaluator, the settings and the
 * variable count that every method loops over. A variable with an increment of at least 1.0 is
 * treated as discrete and one below 1.0 as continuous, and candidates built during a search are
 * screened with Check before Evaluate scores them. All randomness, including the normal sampler,
 * comes from one shared generator, and Sort turns random keys into random visiting orders.
 */
using System;
using System.Linq;
using BRASATEC;
using BRASATEC.Data;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
	internal class SearchEngine
	{
		/// <summary>
		/// Supplies feasibility (Check), scoring (Evaluate), GetRandomDesign and Snap; it stays
		/// null until Initialize runs.
		/// </summary>
		private IEvaluateProducts m_poEvaluator;
		/// <summary>
		/// Length of every design vector; all bound, increment and design arrays passed to the
		/// searches must hold at least this many entries.
		/// </summary>
		private int m_iNumVars;
		private SearchEngineSettings m_oSettings = new SearchEngineSettings();
		/// <summary>
		/// Feeds the shuffle keys, the crossover weights, the roulette draws and the normal sampler
		/// below, so every random choice comes from one stream.
		/// </summary>
		private MTRandomGenerator m_oRandGen = new MTRandomGenerator();
		private INormalDistributionSampler normals;

		public SearchEngine()
		{
			// Ticks modulo 10000 gives a seed between 0 and 9999, so only 10000 distinct streams
			// are possible.
			m_oRandGen.Seed(Convert.ToInt32(System.DateTime.Now.Ticks % 10000));

			normals = new ZigguratGaussianSampler(this.m_oRandGen);
		}

		public void Initialize( IEvaluateProducts evaluator, SearchEngineSettings oSettings, int iNumVars )
		{
			m_poEvaluator = evaluator;
			m_oSettings = oSettings;
			m_iNumVars = iNumVars;
		}

		/// <summary>
		/// Visits every grid point in odometer order, with the first variable changing fastest, and
		/// keeps a copy of the best feasible one. For mins {0,0}, maxes {1,2} and increments {1,1}
		/// the order is (0,0),(1,0),(0,1),(1,1),(0,2),(1,2). If no point passes Check, it returns
		/// double.MinValue and leaves adBestX as passed in.
		/// </summary>
		public double Exhaustive(double[] adMinX, double[] adMaxX, double[] adIncrements, ref double[] adBestX)
		{
			double dBestScore = double.MinValue;
			double[] padX=(double[])adMinX.Clone();

			double dNumCombinations = 1;
			double dCounter = 1;
			for (int i = 0; i < m_iNumVars; i++)
				dNumCombinations *= (adMaxX[i] - adMinX[i]) / adIncrements[i] + 1;

			while (true)
			{
				if (m_poEvaluator.Check(padX))
				{
					double dScore = m_poEvaluator.Evaluate(padX);
					if (dScore > dBestScore)
					{
						dBestScore = dScore;
						adBestX = (double[])padX.Clone();
					}
				}

				// Stops once every variable sits at or above its maximum after scoring, which
				// needs the stepped values to land on each maximum.
				int iCurVar = m_iNumVars - 1;
				bool haveMaxOut = true;
				for ( ; iCurVar >= 0 & haveMaxOut == true; iCurVar--)
					if (padX[iCurVar] < adMaxX[iCurVar])
						haveMaxOut = false;
				if (haveMaxOut)
					break;

				// Adds one increment to the first variable and carries: a variable pushed past its
				// maximum resets to its minimum and bumps the next one. With min 0, max 1 and
				// increment 0.3 the first variable runs 0, 0.3, 0.6, 0.9, and the step to 1.2
				// triggers the carry, so such grids end through the check below.
				iCurVar = 0;
				padX[iCurVar] += adIncrements[iCurVar];
				for ( ; iCurVar < m_iNumVars && padX[iCurVar] > adMaxX[iCurVar]; iCurVar++)
				{
					padX[iCurVar] = adMinX[iCurVar];
					if (iCurVar + 1 < m_iNumVars)
						padX[iCurVar + 1] += adIncrements[iCurVar + 1];
				}
				// The walk also stops when the carry runs past the last variable.
				if (iCurVar == m_iNumVars)
					break;

				dCounter++;
			}
			return dBestScore;
		}

		/// <summary>
		/// Alternates a finite-difference line search over continuous variables with a greedy sweep
		/// of discrete ones, for at most 30 generations. It stops early when a generation fails to
		/// beat the previous one, and returns the score of the design left in adBestX.
		/// </summary>
		public double Gradient(double[] adMinX, double[] adMaxX, double[] adIncrements, ref double[] adBestX, double[] adSeed)
		{
			int iGenerations = 30;
			int i,j,k,l,m,n;
			int[] padVar;
			int iNumContinuous;
			double dRelativeScale = 0;
			double dSendOut;
			double dScoreDelta;
			double[] padStartX;
			double[] padNewX;
			double[] padD;
			double dLength;
			double[] padSendIn = new double[3];
			double[] padSendOut = new double[3];
			double dP, dQ, dLambda;
			bool negated = false;
			double dSpan = 0.2;
			int iNumDiscrete=0;

			i = j = 0;
			// Collects only discrete variables whose range is more than a single point; the
			// discrete sweep shuffles and visits these.
			padVar = new int[m_iNumVars];
			for (; i < m_iNumVars; i++)
			{
				if (adIncrements[i] >= 1.0 && adMaxX[i] > adMinX[i])
				{
					padVar[j++] = i;
					iNumDiscrete++;
				}
			}

			double dCandidateScore = double.MinValue;
			padStartX = new double[m_iNumVars];
			padNewX = new double[m_iNumVars];
			padD = new double[m_iNumVars];

			if (adSeed != null)
			{
				if (!m_poEvaluator.Check(adSeed))
					throw new Exception("The Product Search seed contains an invalid level specification or does not satisfy the constraints.  Please review your seed specification.");
				adBestX = (double[])adSeed.Clone();
			}
			else
				m_poEvaluator.GetRandomDesign(ref adBestX);

			dScoreDelta = dRelativeScale = m_poEvaluator.Evaluate(adBestX);

			for (k = 0; k < iGenerations; k++)	/* at each generation ... */
			{
				bool skipDiscrete = false;

				for (i = 0; i < m_iNumVars; i++)
					padStartX[i] = adBestX[i];
				dLength = 0.0;

				for (i = 0; i < m_iNumVars; i++)							/* find the gradient */
				{
					padD[i] = 0.0;
					// Discrete and fixed variables get a zero component here and are left to the
					// discrete sweep.
					if (adIncrements[i] >= 1.0 || adMaxX[i] == adMinX[i])
						continue;

					/* try to find a direction to move */
					int iMoveDirection = 0;
					double dOrigValue = padStartX[i];
					// Probes one dSpan step up, or down if going up is out of range or infeasible;
					// if neither works, the direction stays 0 and so does the component.
					// Multiplying the score change by the probe direction makes the component
					// positive when raising the variable helps and negative when lowering it
					// helps.
					padStartX[i] += dSpan;					/* try going up */
					if (padStartX[i] <= adMaxX[i] && m_poEvaluator.Check(padStartX) == true)
						iMoveDirection = +1;
					else
					{
						padStartX[i] = dOrigValue;
						padStartX[i] -= dSpan;				/* otherwise try going down */
						if (padStartX[i] >= adMinX[i] && m_poEvaluator.Check(padStartX) == true)
							iMoveDirection = -1;
						else
							padStartX[i] = dOrigValue;			/* can't improve in this dimension */
					}

					dScoreDelta = m_poEvaluator.Evaluate(padStartX);
					dScoreDelta -= dRelativeScale;
					padD[i] = (iMoveDirection * dScoreDelta);
					// Drops components that point past a bound the design already sits on, since
					// clamping would cancel that move.
					if (adBestX[i] >= adMaxX[i] && padD[i] > 0.0)
						padD[i] = 0.0;
					if (adBestX[i] <= adMinX[i] && padD[i] < 0.0)
						padD[i] = 0.0;
					padStartX[i] = dOrigValue;
					dLength += padD[i] * padD[i];
				}

				if (dLength != 0.0)         /* and do a update */
				{
					// Dividing by 100 times the norm gives the direction a length of 0.01; the
					// line search then tries 1, 2, 4, 8 and more times that vector.
					dLength = System.Math.Sqrt(dLength);
					dLength *= 100.0;
					for (i = 0; i < m_iNumVars; i++)
						padD[i] /= dLength;
					for (i = 0; i < m_iNumVars; i++)
						padStartX[i] = adBestX[i];
					dSendOut = 1.0;

					iNumContinuous = 0;
					if (iNumDiscrete != m_iNumVars)
					{
						bool stoppedAtStart = false;
						padSendIn[0] = padSendIn[1] = padSendIn[2] = 0.0;
						// Doubles the step until the point fails Check or, after the fourth step,
						// stops improving. If the first step loses, the direction is flipped and
						// the first step retried; negated is declared outside the generation loop,
						// so that flip can happen only once per call.
						for (n = 1; ; n++)
						{
							for (i = 0; i < m_iNumVars; i++)
							{
								padNewX[i] = padStartX[i] + dSendOut * padD[i];
								if (padNewX[i] <= adMinX[i])
									padNewX[i] = adMinX[i];
								if (padNewX[i] >= adMaxX[i])
									padNewX[i] = adMaxX[i];
							}
							if (!m_poEvaluator.Check(padNewX))
								break;
							dScoreDelta = m_poEvaluator.Evaluate(padNewX);
							if (n == 1 && negated!=true && dScoreDelta < dRelativeScale)
							{
								for (i = 0; i < m_iNumVars; i++)
									padD[i] = -padD[i];
								negated=true;
								n--;
								continue;
							}
							if (n>3 && dScoreDelta <= dRelativeScale)
								break;
							if (n==1 && negated && dScoreDelta <= dRelativeScale)
							{
								stoppedAtStart = true;
								break;
							}

							// Keeps the last three step and score pairs in three slots, with
							// iNumContinuous reused as the wrapping slot index; the parabola fit
							// reads them.
							padSendOut[iNumContinuous] = dSendOut;
							padSendIn[iNumContinuous] = dScoreDelta;
							iNumContinuous++;
							iNumContinuous %= 3;

							if (dScoreDelta > dRelativeScale)
							{
								dRelativeScale = dScoreDelta;
								for (i = 0; i < m_iNumVars; i++)
									adBestX[i] = padNewX[i];
							}
							dSendOut *= 2.0;
						}
						if (!stoppedAtStart)
						{
							if (n==1 && negated)
								skipDiscrete = true;
							else
							{
								// Orders the samples by ascending step; because steps double, they
								// sit at 1, 2 and 4 times the smallest.
								for (i = 0; i < 2; i++)     /* sort on sendOuts */
								{
									for (j = i + 1; j < 3; j++)
									{
										if (!(padSendOut[i] < padSendOut[j]))
										{
											dSendOut = padSendOut[i];
											padSendOut[i] = padSendOut[j];
											padSendOut[j] = dSendOut;
											dSendOut = padSendIn[i];
											padSendIn[i] = padSendIn[j];
											padSendIn[j] = dSendOut;
										}
									}
								}
								// dP and dQ are the quadratic and linear coefficients of the
								// parabola through the scores at relative steps 1, 2 and 4, and
								// dLambda is its vertex scaled to a real step. Scores 1, 3, 1 give
								// dP = -1, dQ = 5 and a vertex at 2.5 times the smallest step. A
								// zero dP falls back to step 0, which scores the start point.
								dP = padSendIn[0] / 3.0 - padSendIn[1] / 2.0 + padSendIn[2] / 6.0;
								dQ = -2.0 * padSendIn[0] + 2.5 * padSendIn[1] - padSendIn[2] / 2.0;
								if (dP != 0.0)
									dLambda = -dQ / (2.0 * dP);
								else
									dLambda = 0.0;
								dLambda *= padSendOut[0];

								for (i = 0; i < m_iNumVars; i++)
								{
									padNewX[i] = padStartX[i] + dLambda * padD[i];
									if (padNewX[i] <= adMinX[i])
										padNewX[i] = adMinX[i];
									if (padNewX[i] >= adMaxX[i])
										padNewX[i] = adMaxX[i];
								}
								if (!m_poEvaluator.Check(padNewX))
									skipDiscrete = true;
								else
								{
									dScoreDelta = m_poEvaluator.Evaluate(padNewX);
									if (dScoreDelta > dRelativeScale)
									{
										dRelativeScale = dScoreDelta;
										for (i = 0; i < m_iNumVars; i++)
											adBestX[i] = padNewX[i];
									}
								}
							}
						}
	                }
				}
				// Visits discrete variables in random order and tries every level from minimum to
				// maximum by increment, keeping any level that beats the best score; a feasible
				// level that does not improve is put back.
				if (!skipDiscrete && iNumDiscrete > 0)	/* do exploration in discrete parameters */
				{
					for (i = 0; i < m_iNumVars; i++)
						padNewX[i] = adBestX[i];
					for (i = 0; i < iNumDiscrete; i++)
						padD[i] = m_oRandGen.NextInt32(Int32.MaxValue);
					Sort(iNumDiscrete, padD, padVar);
					for (j = 0; j < iNumDiscrete; j++)
					{
						l = padVar[j];
						if (adMaxX[l] == adMinX[l])
							continue;

						double dCurrent = padNewX[l];
						for (double dValue = adMinX[l]; dValue <= adMaxX[l]; dValue += adIncrements[l])
						{
							double dTemp = padNewX[l];
							if (dValue != dCurrent)
							{
								padNewX[l] = dValue;
								if (m_poEvaluator.Check(padNewX))
								{
									dScoreDelta = m_poEvaluator.Evaluate(padNewX);
									if (dScoreDelta > dRelativeScale)
									{
										dRelativeScale = dScoreDelta;
										for (m = 0; m < m_iNumVars; m++)
											adBestX[m] = padNewX[m];
									}
									else
										padNewX[l] = dTemp;
								}
							}
						}
					}
				}
				// Converged when this generation did not improve on the last; otherwise the probe
				// step shrinks by a tenth, as in 0.2, 0.18, 0.162.
				if (dRelativeScale <= dCandidateScore)
					break;
				dCandidateScore = dRelativeScale;
				dSpan *= 0.9;

			}
			return dRelativeScale;
		}

		/// <summary>
		/// This searches by random normal perturbations of continuous variables, then sweeps
		/// discrete levels. It stops after ConvergenceGenerations consecutive rounds without
		/// improvement. The step size and the snap tolerance shrink each round.
		/// </summary>
		public double Stochastic(double[] adMinX, double[] adMaxX, double[] adIncrements, ref double[] adBestX, double[] adSeed)
		{
			int i, j, k;

			long counter = 0;
			int iNumStarts = 0;
			int iMaxInterpAttempts = 1000;

			double dDelta=0.2;
			
			double dSD = 1;
			double dDrift= 0.8;

			double dRelativeScale = 0;
			double dCandidateScore = 0;
			int numCounter = 0;
			int[] order = new int[this.m_iNumVars];

			i = j = 0;
			// Lists every variable with an increment of at least 1.0, including those whose range
			// is a single point, for the discrete sweep.
			for (; i < m_iNumVars; i++)
				if (adIncrements[i] >= 1.0)
				{
					order[j++] = i;
					numCounter++;
				}

			// Allows ten attempts per continuous variable that has a real range; with three such
			// variables each round makes 30 attempts. With none, the perturbation loop is skipped
			// and only the discrete sweep runs.
			int iMaxTries = 10 * Enumerable.Range(0, m_iNumVars).Count(v => adIncrements[v] < 1.0 && adMaxX[v] != adMinX[v]);
			
			if (adSeed != null)
			{
				if (!m_poEvaluator.Check(adSeed))
					throw new Exception("The Product Search seed contains an invalid level specification or does not satisfy the constraints.  Please review your seed specification.");
				adBestX = (double[])adSeed.Clone();
			}
			else
				m_poEvaluator.GetRandomDesign(ref adBestX);

			dRelativeScale = dCandidateScore = m_poEvaluator.Evaluate(adBestX);

			double[] padD = new double[m_iNumVars];
			int[] sequence = new int[m_iNumVars];

			do
			{
				double dCur;

				/* sequence to perturb */
				for (i = 0; i < m_iNumVars; i++)
				{
					sequence[i] = i;
					padD[i] = m_oRandGen.NextInt32(Int32.MaxValue);
				}
				// Descending random keys give a random visiting order; i wraps around it, and
				// skipped discrete or fixed variables do not count as attempts.
				Sort(m_iNumVars, padD, sequence);

				int done = 0;
				i = 0;
				while (done < iMaxTries)
				{
					int iMaxInterps = 0;
					i %= m_iNumVars;
					int curvar = sequence[i];
					if (adMaxX[curvar] == adMinX[curvar] || adIncrements[curvar] >= 1.0)
					{
						i++;
						continue;
					}

					done++;
					double save = adBestX[curvar];
					// Redraws the normal shift, clamps it and snaps the design with tolerance
					// dDelta until Check passes. A feasible candidate that does not beat the best
					// score restores the saved value, and 1000 infeasible draws for one variable
					// raise an exception.
					while (true)
					{
						/* step 1 */
						dCur = adBestX[curvar];
						// draw from normal distribution
						double shift = dSD * normals.DrawNormal();

						
						dCur+=shift;
						if (dCur >= adMaxX[curvar])
							dCur = adMaxX[curvar];
						if (dCur <= adMinX[curvar])
							dCur = adMinX[curvar];
						adBestX[curvar] = dCur;	/* new x */

					    m_poEvaluator.Snap( m_iNumVars, ref adBestX, dDelta );
                        if (m_poEvaluator.Check(adBestX) && dCur <= adMaxX[curvar] && dCur >= adMinX[curvar])
						{
							double dScore = m_poEvaluator.Evaluate(adBestX);
							counter++;
							if (dScore > dRelativeScale)
							{
								dRelativeScale = dScore;
								break;
							}
							adBestX[curvar] = save;
							break;
						}
						iMaxInterps++;
						if (iMaxInterps >= iMaxInterpAttempts)
							throw new Exception(string.Format("Unable to find a valid interpolated value for dynamic parameter #{0}.  Please review your search settings.", curvar + 1));
						adBestX[curvar] = save;
					}
					/* end step 1 */

					i++;
				}
				if (numCounter != 0)	/* do exploration in discrete parameters */
				{
					for (i = 0; i < numCounter; i++)
						padD[i] = m_oRandGen.NextInt32(Int32.MaxValue);
					Sort(numCounter, padD, order);
					for (j = 0; j < numCounter; j++)
					{
						k = order[j];
						double dCond = adBestX[k];
						// Levels here step by 1 whatever the increment, and a level that fails
						// Check is put back as well.
						for (double dVal = adMinX[k]; dVal <= adMaxX[k]; dVal++)
						{
							double dTemp = adBestX[k];
							if (dVal != dCond)
							{
								adBestX[k] = dVal;
								if (m_poEvaluator.Check(adBestX))
								{
									double dScore = m_poEvaluator.Evaluate(adBestX);
									if (dScore > dRelativeScale)
									{
										dRelativeScale = dScore;
									}
									else
									{
										adBestX[k] = dTemp;
									}
								}
								else
								{
									adBestX[k] = dTemp;
								}

							}
						}
					}
				}
				// Counts consecutive rounds that ended no higher than the previous round; any
				// improving round resets the count to zero.
				if (dRelativeScale <= dCandidateScore)
				{
					iNumStarts++;
				}
				else
				{
					iNumStarts = 0;
				}

				if (iNumStarts >= m_oSettings.ConvergenceGenerations)
					break;
				dCandidateScore = dRelativeScale;
				// From 0.2 and 1, the snap tolerance halves and the shift spread falls by 0.8 each
				// round: 0.1 and 0.8, then 0.05 and 0.64.
				dDelta /= 2.0;

				dSD *= dDrift;
			} while (++counter != 0);

			return dRelativeScale;
		}

		/// <summary>
		/// This is a steady-state genetic algorithm. Each generation replaces the worst
		/// iOffspringPerGeneration members with feasible children of rank-selected parents. It
		/// stops after ConvergenceGenerations generations without improving the best fitness.
		/// </summary>
		public double Genetic(double[] adMinX, double[] adMaxX, double[] adIncrements, ref double[] adBestX, double[] adSeed)
		{
			int iPopulationSize = m_oSettings.PopulationSize;
			// Half the population, rounded down, is replaced each generation; the remaining top
			// ranks form the weighted parent pool.
			int iOffspringPerGeneration = m_oSettings.PopulationSize / 2;
			double dMutation = m_oSettings.MutationRate;
			double dSpan = 0.2;

			double[] padChild = new double[m_iNumVars];
			double[] padFitness = new double[iPopulationSize];
			int[] panTemp = new int[iPopulationSize];
			double[][] apadPopulation = new double[iPopulationSize][];
			
			for (int i = 0; i < iPopulationSize; i++)
			{
				apadPopulation[i] = new double[m_iNumVars];
			}
			double[] padProbability = new double[iPopulationSize];		/* roulette wheel "probabilities" */
			double[] padTemp = new double[iPopulationSize];

			try
			{
				double dTotal;
				uint counter;
				int iGenerationCount;

				// When a seed is given it becomes member 0, and every other member comes from
				// GetRandomDesign; each member is scored once here and rescored only when it is
				// replaced.
				for (int i = 0; i < iPopulationSize; i++)
				{
					if (i == 0 && adSeed != null)
					{
						if (!m_poEvaluator.Check(adSeed))
							throw new Exception("The Product Search seed contains an invalid level specification or does not satisfy the constraints.  Please review your seed specification.");
						apadPopulation[i] = (double[])adSeed.Clone();
					}
					else
						m_poEvaluator.GetRandomDesign(ref apadPopulation[i]);
					padFitness[i] = m_poEvaluator.Evaluate(apadPopulation[i]);
					panTemp[i] = i;
				}

				/* set up the roulette wheel */
				dTotal = 0.0;
				// Only the top ranks get weights 1/(rank+4), normalized to sum to one; the other
				// entries stay zero. With a population of 10 the five weights come to about 0.283,
				// 0.226, 0.188, 0.162 and 0.141.
				for (int i = 0; i < iPopulationSize - iOffspringPerGeneration; i++)
				{
					padProbability[i] = 1.0 / (i + 4);
					dTotal += padProbability[i];
				}
				for (int i = 0; i < iPopulationSize - iOffspringPerGeneration; i++)
				{
					padProbability[i] /= dTotal;
				}

				double dRelativeScale = double.MinValue;
				counter = 0;
				iGenerationCount = 0;
				while (true)
				{
					for (int i = 0; i < iPopulationSize; i++)
					{
						padTemp[i] = padFitness[i];
						panTemp[i] = i;
					}
					// panTemp now lists population indices from best to worst and stays fixed for
					// the whole generation, which lets Pick map ranks to members.
					Sort(iPopulationSize, padTemp, panTemp);

					for (int k = 0; k < iOffspringPerGeneration; k++)
					{
						/* pick 2 parents, not the same, from highest ranking ones */
						int iParent1 = Pick(iPopulationSize, panTemp, padProbability);
						int iParent2 = Pick(iPopulationSize, panTemp, padProbability);
						while (iParent1 == iParent2)
						{
							iParent2 = Pick(iPopulationSize, panTemp, padProbability);
						}

						/* create a child */
						Cross(m_iNumVars, iParent1, iParent2, dMutation, adIncrements, apadPopulation, padChild);
						m_poEvaluator.Snap(m_iNumVars, ref padChild, dSpan);

						for (int i = 0; i < m_iNumVars; i++)
						{
							if (padChild[i] >= adMaxX[i])
							{
								padChild[i] = adMaxX[i];
							}
							if (padChild[i] <= adMinX[i])
							{
								padChild[i] = adMinX[i];
							}
						}
						// An infeasible child is dropped and the same slot is tried again, with no
						// limit on attempts.
						if (m_poEvaluator.Check(padChild) == false)
						{
							k--;
							continue;
						}

						// Replaces the k-th worst ranked member; these ranks lie outside the
						// weighted parent pool.
						int replace = panTemp[iPopulationSize - k - 1];
						
						padFitness[replace] = m_poEvaluator.Evaluate(padChild);
						for (int i = 0; i < m_iNumVars; i++)
							apadPopulation[replace][i] = padChild[i];
					}
					for (int i = 0; i < iPopulationSize; i++)
					{
						padTemp[i] = padFitness[i];
						panTemp[i] = i;
					}
					Sort(iPopulationSize, padTemp, panTemp);
					// Counts consecutive generations whose best fitness did not exceed the
					// previous best, while dSpan halves each generation to tighten Snap.
					if (padTemp[0] <= dRelativeScale)
					{
						counter++;
					}
					else
					{
						counter = 0;
					}
					dRelativeScale = padTemp[0];
					dSpan /= 2.0;

					if (counter >= m_oSettings.ConvergenceGenerations)
						break;
					iGenerationCount++;
				}
				// Writes adBestX element by element, so the caller must pass an array already
				// sized to the variable count.
				for (int i = 0; i < m_iNumVars; i++)
					adBestX[i] = apadPopulation[panTemp[0]][i];
			}
			catch
			{
				throw;
			}

			return padTemp[0];
		}

		/// <summary>
		/// Finds a feasible start, then makes up to 30 coordinate passes. Each pass visits the
		/// variables in random order and tries every level of one variable while the others stay
		/// fixed, adopting any better score. A pass with no gain ends the search.
		/// </summary>
		public double Grid(double[] adMinX, double[] adMaxX, double[] adIncrements, ref double[] adBestX, double[] adSeed)
		{
			int iTries = 30;
			double dScore;

			if (adSeed != null)
			{
				if (!m_poEvaluator.Check(adSeed))
					throw new Exception("The Product Search seed contains an invalid level specification or does not satisfy the constraints.  Please review your seed specification.");
				adBestX = (double[])adSeed.Clone();
			}
			else
			{
				// Without a seed the start is the all-minimum corner, written into the caller's
				// array.
				for (int i = 0; i < m_iNumVars; i++)
					adBestX[i] = adMinX[i];
			}
			// Walks the grid in odometer order until Check accepts a point; if every variable
			// reaches its maximum first, no feasible design exists on the grid and it throws.
			while (true)
			{
				if (m_poEvaluator.Check(adBestX) == true)
				{
					dScore = m_poEvaluator.Evaluate(adBestX);
					break;
				}
				int curvar = m_iNumVars - 1;
				bool done = true;
				for ( ; curvar >= 0 & done == true; curvar--)
					if (adBestX[curvar] < adMaxX[curvar])
						done = false;
				if (done)
					throw new Exception("Could not find a valid solution.");
				curvar = 0;
				adBestX[curvar] += adIncrements[curvar];
				for (; curvar < m_iNumVars && adBestX[curvar] > adMaxX[curvar]; curvar++)
				{
					adBestX[curvar] = adMinX[curvar];
					if (curvar + 1 < m_iNumVars)
						adBestX[curvar + 1] += adIncrements[curvar + 1];
				}
			}

			double[] score = new double[m_iNumVars];
			int[] order = new int[m_iNumVars];
			double[] adTemp2 = new double[m_iNumVars];
			for (int t = 0; t < iTries; t++)
			{
				double dScoreSave = dScore;
				for (int i = 0; i < m_iNumVars; i++)
				{
					score[i] = m_oRandGen.NextInt32(Int32.MaxValue);
					order[i] = i;
				}
				Sort(m_iNumVars, score, order);
				for (int i = 0; i < m_iNumVars; i++)
				{
					// Each variable's sweep starts from a fresh copy of the current best, so only
					// that variable differs from it.
					adTemp2 = (double[])adBestX.Clone();
					int curvar = order[i];
					for (double dVal = adMinX[curvar]; dVal <= adMaxX[curvar]; dVal += adIncrements[curvar])
					{
						adTemp2[curvar] = dVal;
						if (m_poEvaluator.Check(adTemp2))
						{
							double dDetScore = m_poEvaluator.Evaluate(adTemp2);
							if (dDetScore > dScore)
							{
								dScore = dDetScore;
								adBestX = (double[])adTemp2.Clone();
							}
						}
					}
				}
				if (dScore <= dScoreSave)
					break;
			}
			return dScore;
		}

		/// <summary>
		/// Orders adX descending with an exchange sort and moves aiX entries in step, so aiX ends
		/// in the matching order. Keys {5, 9, 2} with indices {0, 1, 2} become {9, 5, 2} and {1, 0,
		/// 2}; random keys therefore shuffle the indices.
		/// </summary>
		private void Sort(int iNumProducts, double []adX, int []aiX)
		{
			int i, j;
			double dValue;
			int iValue;
			for (i = 0; i < iNumProducts - 1; i++)
			{
				for (j = i + 1; j < iNumProducts; j++)
				{
					if (adX[i] < adX[j])
					{
						dValue = adX[i];
						adX[i] = adX[j];
						adX[j] = dValue;

						iValue = aiX[i];
						aiX[i] = aiX[j];
						aiX[j] = iValue;
					}
				}
			}
		}

		/// <summary>
		/// A discrete gene comes whole from one parent, chosen by whether the weight draw exceeds
		/// 0.5. A continuous gene blends the parents with weights w and 1 - w and adds a normal
		/// draw scaled by dMutationScale, so it can leave the bounds until the caller clamps it.
		/// </summary>
		private void Cross(int iNumVars, int iParentIdx1, int iParentIdx2, double dMutationScale, double[] adIncrements, double[][] apadPopulation, double[] adChild)
		{
			for (int i = 0; i < iNumVars; i++)
			{
				double dWeight = m_oRandGen.NextDouble(1.0);
	
				if (adIncrements[i] >= 1.0)
				{
					if (dWeight > 0.5)
					{
						adChild[i] = apadPopulation[iParentIdx1][i];
					}
					else
					{
						adChild[i] = apadPopulation[iParentIdx2][i];
					}
				}
				else
				{
					double dOtherWeight = 1.0 - dWeight;
					adChild[i] = dWeight * apadPopulation[iParentIdx1][i] + dOtherWeight * apadPopulation[iParentIdx2][i];
					/***normal-based mutation***/
					adChild[i] += dMutationScale * normals.DrawNormal();


				}
			}
		}

		/// <summary>
		/// Draws a random value and walks the running sum of rank probabilities, returning the
		/// population index of the first rank whose sum exceeds it. If rounding keeps the sum at or
		/// below the draw, it returns the last rank, which is the worst member.
		/// </summary>
		private int Pick(int iPopulationSize, int[] aiProductIdx, double[] adProbabilities)
		{
			double dValue = m_oRandGen.NextDouble(1.0);

			double dSum = 0;
			for (int i = 0; i < iPopulationSize; i++)
			{
				dSum += adProbabilities[i];
				if (dSum > dValue)
				{
					return aiProductIdx[i];
				}
			}
			return aiProductIdx[iPopulationSize - 1];
		}
	}
}
