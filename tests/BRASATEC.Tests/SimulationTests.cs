/*
 * Checks the conjoint simulator's share methods, sensitivity ranges, product searches and their
 * helper algorithms against values recomputed by hand from the three respondents' utilities. Most
 * tests build a scenario with CreateScenario, run it through Run against the fixture's CSV
 * utilities, and read the whole-sample objectives through Shares. The expected numbers come from
 * Utility and Logistic applied to the same Utilities table the fixture wrote to disk. xUnit
 * creates a new instance of the class, and so a new fixture, for each test, so coding methods,
 * pricing tables, prohibitions and settings changed by one test never reach another. A few tests
 * reach non-public types such as SearchResultList.Create, the k-means clusterer and the
 * hypervolume calculator by reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Simulation;
using Xunit;
using static BRASATEC.Tests.TestStudy;

namespace BRASATEC.Tests
{
    /// <summary>
    /// Simulations through ScenarioAnalysis.Run on a small exercise: a brand attribute with three
    /// levels, a second attribute with two, a None parameter, and three respondents whose
    /// part-worth utilities are read from a CSV file by the program's CSV provider.
    /// </summary>
    public class SimulationTests : ThreeRespondentStudy
    {
        private SimulationResult Run(ConjointScenario scenario, double exponent = 1)
        {
            // Runs the scenario on the fixture's provider and exercise with one segment, default
            // respondent weights and the invariant culture, so decimal text such as "0.65" parses
            // the same everywhere; the exponent defaults to 1, leaving utilities unscaled.
            return scenario.Run(utilities, exponent, exercise, new SingleSegmentProvider(), new DefaultRespondentWeightingProvider(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A respondent's utility for a product given by its brand and second-attribute levels.
        /// </summary>
        private static double Utility(int respondent, int brand, int level2)
        {
            // Brand levels sit in columns 0 to 2 and the second attribute's levels in columns 3
            // and 4, hence the offset 3. For example, Utility(0, 1, 1) = 1.0 + 0.5 = 1.5 and
            // Utility(0, 2, 2) = 0.0 + -0.5 = -0.5.
            return Utilities[respondent][brand - 1] + Utilities[respondent][3 + level2 - 1];
        }

        private static double Logistic(double x)
        {
            // For two products, the logit share exp(a) / (exp(a) + exp(b)) equals Logistic(a - b),
            // so the two-product share tests compare against a single call.
            return 1 / (1 + Math.Exp(-x));
        }

        private static double[] Shares(SimulationResult result)
        {
            // The error message is passed along, so a failed run reports the simulator's reason
            // rather than just a false condition.
            Assert.True(result.Success, result.ErrorMessage);
            // "Total@INTERNAL" is the segment key under which these tests read the whole sample's
            // figures, here and in the sensitivity and search checks below.
            return result.GetSimulationObjectivesBySegment("Total@INTERNAL");
        }

        [Fact]
        public void ShareOfPreference_GivesTheMeanLogitSharesOfTheUtilitiesTimesTheExponent()
        {
            // P1 is brand 1 with level 1 and P2 is brand 2 with level 2. The exponent 2 scales
            // every utility before the logit.
            double[] shares = Shares(Run(CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1", "1" }, new[] { "2", "2" }), exponent: 2));

            // Respondent 1 traced: the utility difference is 1.5 - -0.5 = 2, scaled to 4, giving
            // Logistic(4) of about 0.982 for P1.
            double expected = Enumerable.Range(0, 3).Average(r => Logistic(2 * (Utility(r, 1, 1) - Utility(r, 2, 2))));
            Assert.Equal(expected, shares[0], 10);
            // With two products and no None option, the shares must add to 1.
            Assert.Equal(1 - expected, shares[1], 10);
        }

        [Fact]
        public void ShareOfPreference_WithNone_SharesAmongProductsAndTheNoneUtility()
        {
            SimulationResult result = Run(CreateScenario(SimulationMethod.ShareOfPreference, true, new[] { "1", "1" }, new[] { "2", "2" }));
            double[] shares = Shares(result);

            // The None option is reported after the products, under the label "None".
            Assert.Equal(new[] { "P1", "P2", "None" }, result.MainReportLabels);
            for (int p = 0; p < 3; p++)
            {
                double expected = Enumerable.Range(0, 3).Average(r =>
                {
                    // Column 5 is the None parameter, which takes part in the logit as a third
                    // alternative with no attributes.
                    double[] u = { Utility(r, 1, 1), Utility(r, 2, 2), Utilities[r][5] };
                    // This is a softmax over the three utilities, taken per respondent before
                    // averaging, as the simulator averages respondent shares rather than
                    // utilities.
                    return Math.Exp(u[p]) / u.Sum(Math.Exp);
                });
                Assert.Equal(expected, shares[p], 10);
            }
        }

        [Theory]
        [InlineData(AttributeCodingMethod.Categorical)]
        [InlineData(AttributeCodingMethod.Piecewise)]
        public void NotAvailableCell_AddsNoUtilityForItsAttribute(AttributeCodingMethod coding)
        {
            // Either coding gives the second attribute a utility at each of its levels 1 and 2.
            utilities.AttributeModel.SetAttributeCodingMethod(1, coding);
            // "N/A" marks P1's second attribute as not available.
            double[] shares = Shares(Run(CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1", "N/A" }, new[] { "2", "2" })));

            // P1 has brand 1 only; its second attribute is absent, not extrapolated below level 1.
            double expected = Enumerable.Range(0, 3).Average(r => Logistic(Utilities[r][0] - Utility(r, 2, 2)));
            // Only P1's share is checked; P2's is its complement.
            Assert.Equal(expected, shares[0], 10);
        }

        [Fact]
        public void PiecewiseValueOutsideItsLevels_IsRefused()
        {
            utilities.AttributeModel.SetAttributeCodingMethod(1, AttributeCodingMethod.Piecewise);
            // The second attribute has two levels, so 3 lies past its last piecewise level, and
            // the run fails instead of extrapolating.
            SimulationResult result = Run(CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1", "3" }, new[] { "2", "2" }));

            Assert.False(result.Success);
            Assert.Contains("The value 3 lies outside the piecewise levels 1 to 2.", result.ErrorMessage);
        }

        [Fact]
        public void PiecewiseValueOutsideItsLevels_IsRefusedAfterAnExtrapolatedProduct()
        {
            utilities.AttributeModel.SetAttributeCodingMethod(1, AttributeCodingMethod.Piecewise);
            // P1, whose brand value 4 lies past the three brand levels, comes first. The refusal
            // must still surface for P2's value 3, the only value in the scenario that matches the
            // message.
            SimulationResult result = Run(CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "4", "1" }, new[] { "2", "3" }));

            Assert.False(result.Success);
            Assert.Contains("The value 3 lies outside the piecewise levels 1 to 2.", result.ErrorMessage);
        }

        [Fact]
        public void FirstChoice_GivesEachRespondentToTheBestProduct()
        {
            // Respondents 1 and 3 prefer P1, respondent 2 prefers P2.
            double[] shares = Shares(Run(CreateScenario(SimulationMethod.FirstChoice, false, new[] { "1", "1" }, new[] { "2", "2" })));

            // Respondent 1 has 1.5 against -0.5, respondent 2 has -1 against 0.5, and respondent 3
            // has 1 against 0, giving P1 two of three first choices.
            Assert.Equal(2.0 / 3, shares[0], 10);
            Assert.Equal(1.0 / 3, shares[1], 10);
        }

        [Fact]
        public void FirstChoice_WithMultistore_GivesNothingToAProductNoStoreStocks()
        {
            ConjointScenario scenario = CreateScenario(SimulationMethod.FirstChoice, false, new[] { "1", "1" }, new[] { "2", "2" });
            // Multistore availability is switched on, and the arrays below take one entry per
            // product, in product order.
            scenario.Settings.ExternalEffectsSettings.UseMultistore = true;
            // P1 gets availability 0 and P2 gets 1.
            scenario.Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability = new float[] { 0, 1 };

            double[] shares = Shares(Run(scenario));

            // Respondents 1 and 3 would choose P1, but it is never on the shelf.
            Assert.Equal(0.0, shares[0], 10);
            // P2 takes the whole share, including respondent 2's first choice.
            Assert.Equal(1.0, shares[1], 10);
        }

        [Fact]
        public void RandomizedFirstChoice_BlursTheFirstChoicesWithTheAutoCalibratedAttributeError()
        {
            // The error level is calibrated by the simulator itself; no error setting is given
            // here.
            double[] shares = Shares(Run(CreateScenario(SimulationMethod.RandomizedFirstChoice, false, new[] { "1", "1" }, new[] { "2", "2" })));

            // Randomized first choice still splits each respondent's whole choice, so the shares
            // add to 1.
            Assert.Equal(1.0, shares.Sum(), 10);
            // The error (about 0.81 per level, so a standard deviation of about 1.62 on the utility
            // difference) takes P1 from its first choice share of 2/3 to about 0.60.
            Assert.InRange(shares[0], 0.59, 0.61);
        }

        [Fact]
        public void PurchaseLikelihood_GivesEachProductItsOwnLogisticLikelihood()
        {
            // Purchase likelihood gives each product an independent probability, so the shares
            // need not add to 1.
            double[] shares = Shares(Run(CreateScenario(SimulationMethod.PurchaseLikelihood, false, new[] { "1", "1" }, new[] { "2", "2" })));

            // For respondent 1, P1 gives Logistic(1.5), about 0.818, with no reference to P2.
            Assert.Equal(Enumerable.Range(0, 3).Average(r => Logistic(Utility(r, 1, 1))), shares[0], 10);
            Assert.Equal(Enumerable.Range(0, 3).Average(r => Logistic(Utility(r, 2, 2))), shares[1], 10);
            // Each likelihood is a mean of logistic values, so it stays between 0 and 1.
            Assert.All(shares, s => Assert.InRange(s, 0.0, 1.0));
        }

        [Fact]
        public void TotalUtility_GivesTheMeanOfTheSummedUtilities()
        {
            // Total utility reports the respondents' summed part-worths, not a share.
            double[] shares = Shares(Run(CreateScenario(SimulationMethod.TotalUtility, false, new[] { "1", "1" }, new[] { "2", "2" })));

            // (1.5 - 1 + 1) / 3 and (-0.5 + 0.5 + 0) / 3
            Assert.Equal(0.5, shares[0], 10);
            Assert.Equal(0.0, shares[1], 10);
        }

        [Fact]
        public void RangeCell_GivesOneSensitivityRowPerValue()
        {
            // The range "1-3" in P1's brand cell expands into a sensitivity run for each brand
            // value, while P2 stays fixed.
            SimulationResult result = Run(CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1-3", "1" }, new[] { "2", "2" }));

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(3, result.SensitivityResultCount);
            for (int i = 0; i < 3; i++)
            {
                // Each sensitivity run varies exactly one cell, P1's brand (option 0, variable 0).
                var change = result.GetSensitivityRunInfo(i).OptionVariableValues.Single();
                Assert.Equal(0, change.Option);
                Assert.Equal(0, change.Variable);
                // The value the run reports is the brand used in the expected share, so the check
                // doesn't depend on run order.
                int brand = (int)change.Value;
                double expected = Enumerable.Range(0, 3).Average(r => Logistic(Utility(r, brand, 1) - Utility(r, 2, 2)));
                Assert.Equal(expected, result.GetSensitivityObjectivesBySegment(i, "Total@INTERNAL")[0], 10);
            }
            // Values are sorted before comparison because the order of the sensitivity runs isn't
            // fixed by this test.
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, Enumerable.Range(0, 3).Select(i => result.GetSensitivityRunInfo(i).OptionVariableValues.Single().Value).OrderBy(v => v));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExhaustiveSearch_ReturnsTheProductWithTheHighestShare(bool limitresults)
        {
            // P1 ranges over 3 brands times 2 levels, which gives the 6 sets the search must score
            // against the fixed P2.
            ConjointScenario scenario = CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1-3", "1-2" }, new[] { "2", "2" });
            scenario.Settings.SearchSettings.SearchAlgorithm = SearchAlgorithm.Exhaustive;
            // Without a limit the results go to the file-backed list.
            scenario.Settings.SearchSettings.LimitResults = limitresults;

            SimulationResult result = Run(scenario);

            Assert.True(result.Success, result.ErrorMessage);
            // The exhaustive search keeps all 6 sets whether or not results are limited.
            Assert.Equal(6, result.SearchResultCount);
            // Results are sorted by share, so the first is the best. By comparison, brand 1 with
            // level 1 averages only about 0.598.
            var best = result.GetSortedSearchResults("Total@INTERNAL", new[] { ObjectiveFunction.Share }).First();
            // Brand 2 with level 1 beats every other combination against P2 (about 0.704).
            Assert.Equal(2.0, best.OptionVariableValues.Single(v => v.Option == 0 && v.Variable == 0).Value);
            // Brand 2 with level 1 traced: the differences against P2 are 1, 0 and 2, giving
            // logistic values 0.731, 0.5 and 0.881.
            Assert.Equal(1.0, best.OptionVariableValues.Single(v => v.Option == 0 && v.Variable == 1).Value);
        }

        [Fact]
        public void SearchResults_PastTheFileThreshold_EachReadBackAsItself()
        {
            // Two objectives and no limit give the file-backed list; 16 items of a million
            // doubles (about 9 MB each) take the file past its 128 MB threshold.
            MethodInfo create = typeof(SearchResultList).GetMethod("Create", BindingFlags.NonPublic | BindingFlags.Static);
            // One array is shared by all 16 items. Each holds a million doubles, about 8 MB of raw
            // data.
            double[] scores = new double[1000000];
            // The list is disposed at the end of the block, so whatever backs it is released
            // before the test ends.
            using (var list = (SearchResultList)create.Invoke(null, new object[] { new[] { ObjectiveFunction.Share, ObjectiveFunction.Revenue }, 16, -1, new[] { "Total" } }))
            {
                // Indexes start at 1, so a read-back that drifts by one item would show up as a
                // wrong index.
                var items = Enumerable.Range(1, 16).Select(i => new SearchResultList.SearchResultListItem() { Index = i, ObjectiveScores = { ["Total"] = scores } }).ToArray();
                foreach (var item in items)
                {
                    list.Add(item);
                }

                // Enumerating returns the items in the order they were added, including those past
                // the threshold.
                Assert.Equal(Enumerable.Range(1, 16), list.Select(item => item.Index));
                // Reading by position returns the same item, matched by its ID.
                Assert.All(Enumerable.Range(0, 16), i => Assert.Equal(items[i].ID, list[i].ID));
            }
        }

        [Fact]
        public void ExhaustiveSearch_WithProhibitionsAllowed_KeepsAProhibitedSetOnlyWithinThePerUnitLimits()
        {
            // The cost table is keyed on the brand, attribute 0. Level 1 costs 10, and levels 2
            // and 3 cost 5.
            IPricingTable cost = exercise.PricingInfo.AddTable("Cost", new[] { 0 }, -1, exercise.AttributeInfo);
            cost.SetValue(new[] { 1 }, "10");
            cost.SetValue(new[] { 2 }, "5");
            cost.SetValue(new[] { 3 }, "5");
            ((DesignConstraintInfo)exercise.DesignConstraintInfo).ProhibitionInfo.AddProhibition(new ProhibitedCombination()
            {
                Concepts = new[] { new[] { new ProhibitedCombination.AttributeLevelPair() { Attribute = 1, Level = 1 }, new ProhibitedCombination.AttributeLevelPair() { Attribute = 2, Level = 1 } } }
            });
            // Allowing prohibitions in the search leaves the prohibited brand 1 with level 1 to be
            // judged by the cost limit alone.
            exercise.AdditionalSettings["ExcludeProhibitionsFromSearch"] = "False";
            ConjointScenario scenario = CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1-3", "1-2" }, new[] { "2", "2" });
            scenario.Settings.SearchSettings.SearchAlgorithm = SearchAlgorithm.Exhaustive;
            // PerUnit makes the limit of 8 apply to a unit's cost, which comes from the brand
            // alone here.
            scenario.Settings.SearchSettings.ObjectiveLimits = new[] { new SearchEngineSettings.ObjectiveLimit() { Objective = ObjectiveFunction.Cost, PerUnit = true, Maximum = "8" } };

            SimulationResult result = Run(scenario);

            Assert.True(result.Success, result.ErrorMessage);
            // Brand 1 costs 10 a unit, above the limit of 8, so the prohibited (1, 1) goes with (1, 2) and four sets stay.
            Assert.Equal(4, result.SearchResultCount);
            // Every result left has brand 2 or 3.
            Assert.All(Enumerable.Range(0, 4), i => Assert.NotEqual(1.0, result.GetSearchRunInfo(i).OptionVariableValues.Single(v => v.Option == 0 && v.Variable == 0).Value));
        }

        [Fact]
        public void KMeans_WhenItRelabelsTheGroupsBySize_KeepsEachRecordWithItsGroupsCentre()
        {
            // The clustering the genetic search's targeted start seeds its products from.
            double[][] data = { new[] { 0.0 }, new[] { 10.0 }, new[] { 10.0 }, new[] { 20.0 }, new[] { 20.0 }, new[] { 20.0 } };
            // SimpleKMeans is a private nested type of ScenarioAnalysis, so it is reached by
            // reflection.
            Type kmeans = typeof(ScenarioAnalysis).GetNestedType("SimpleKMeans", BindingFlags.NonPublic);
            // Seed 1 starts the groups in an order that the relabel by size turns round.
            object clusterer = kmeans.GetMethod("Create").Invoke(null, new object[] { data, 3, new Random(1), new ParallelOptions() });
            // Cluster must run before Clusters and Membership are read, because it fills them.
            kmeans.GetMethod("Cluster").Invoke(clusterer, null);

            var centres = (double[][])kmeans.GetProperty("Clusters").GetValue(clusterer);
            var membership = (Dictionary<int, int>)kmeans.GetProperty("Membership").GetValue(clusterer);
            // Largest group first: the three 20s, the two 10s, the 0.
            Assert.Equal(new[] { 20.0, 10.0, 0.0 }, centres.Select(c => c[0]));
            // Each record's group is checked by its position in the data. The 0 belongs to group
            // 2, the 10s to group 1 and the 20s to group 0, matching the centres above.
            Assert.Equal(new[] { 2, 1, 1, 0, 0, 0 }, Enumerable.Range(0, 6).Select(r => membership[r]));
        }

        [Fact]
        public void GeneticSearch_WhenEveryRespondentHasTheSameUtilities_SeedsItsTargetedStartFromHierarchicalClusters()
        {
            // K-means cannot fill two groups from identical records, so the targeted start falls back to hierarchical clustering.
            using (RandomCSVUtilityProvider same = OpenUtilities(Path.Combine(folder, "same.csv"), new[] { Utilities[0], Utilities[0], Utilities[0] }, exercise.AttributeInfo, containsnone: true))
            {
                // Both products range over 3 brands and 2 levels, 6 designs each, which is where
                // the 36 pairs come from.
                ConjointScenario scenario = CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1-3", "1-2" }, new[] { "1-3", "1-2" });
                scenario.Settings.SearchSettings.SearchAlgorithm = SearchAlgorithm.Genetic;
                // The 36 possible pairs must not fall short of the population.
                scenario.Settings.SearchSettings.PopulationSize = 20;

                // The run uses the identical-utility provider in place of the fixture's own.
                SimulationResult result = scenario.Run(same, 1, exercise, new SingleSegmentProvider(), new DefaultRespondentWeightingProvider(), CultureInfo.InvariantCulture);

                Assert.True(result.Success, result.ErrorMessage);
            }
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void ProhibitedCombination_GivesTheWarningOrTheFailureTheExerciseAsksFor(bool showerror, bool heldbyboth)
        {
            // This prohibits brand 1 together with the second attribute's level 1.
            var prohibition = new ProhibitedCombination()
            {
                Concepts = new[]
                {
                    new[]
                    {
                        new ProhibitedCombination.AttributeLevelPair() { Attribute = 1, Level = 1 },
                        new ProhibitedCombination.AttributeLevelPair() { Attribute = 2, Level = 1 }
                    }
                }
            };
            ((DesignConstraintInfo)exercise.DesignConstraintInfo).ProhibitionInfo.AddProhibition(prohibition);
            // The setting is stored as text, "True" or "False".
            exercise.AdditionalSettings["ShowErrorForProhibitions"] = showerror.ToString();

            // P1 always holds the prohibited pair; when heldbyboth is set, P2 holds it too.
            SimulationResult result = Run(CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1", "1" }, heldbyboth ? new[] { "1", "1" } : new[] { "2", "2" }));

            if (showerror)
            {
                Assert.False(result.Success);
                // When errors are asked for, the run fails with this message whether one product
                // or both hold the pair.
                Assert.Equal("The scenario cannot be simulated because it contains one or more prohibited combinations from the simulator settings.", result.ErrorMessage);
            }
            else
            {
                Assert.True(result.Success, result.ErrorMessage);
                // Otherwise the run succeeds and the warning is listed alongside the results.
                Assert.Contains("Warning: This scenario contains one or more prohibited combinations from the simulator settings.", result.Warnings);
            }
        }

        [Fact]
        public void GridSearch_FromAStartAboveTheShareLimit_NeverReportsThatStart()
        {
            ConjointScenario scenario = CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1-3", "1-2" }, new[] { "2", "2" });
            scenario.Settings.SearchSettings.SearchAlgorithm = SearchAlgorithm.Grid;
            // The limit caps the share of any set that may be reported at 0.65.
            scenario.Settings.SearchSettings.ObjectiveLimits = new[] { new SearchEngineSettings.ObjectiveLimit() { Objective = ObjectiveFunction.Share, Maximum = "0.65" } };

            SimulationResult result = Run(scenario);

            Assert.True(result.Success, result.ErrorMessage);
            // Brand 2 with level 1 has the best share, about 0.704, above the limit; one of the ten random starts is that set.
            Assert.DoesNotContain(Enumerable.Range(0, result.SearchResultCount), i => result.GetSearchRunInfo(i).OptionVariableValues.Select(v => v.Value).SequenceEqual(new[] { 2.0, 1.0 }));
        }

        [Fact]
        public void GeneticSearch_ForCostWithAProhibitedSet_CountsACheaperSetAsAnImprovement()
        {
            // Brand costs of 10, 5 and 1 make brand 3 the cheapest.
            IPricingTable cost = exercise.PricingInfo.AddTable("Cost", new[] { 0 }, -1, exercise.AttributeInfo);
            cost.SetValue(new[] { 1 }, "10");
            cost.SetValue(new[] { 2 }, "5");
            cost.SetValue(new[] { 3 }, "1");
            ((DesignConstraintInfo)exercise.DesignConstraintInfo).ProhibitionInfo.AddProhibition(new ProhibitedCombination()
            {
                Concepts = new[] { new[] { new ProhibitedCombination.AttributeLevelPair() { Attribute = 1, Level = 1 }, new ProhibitedCombination.AttributeLevelPair() { Attribute = 2, Level = 1 } } }
            });
            ConjointScenario scenario = CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1-3", "1-2" }, new[] { "2", "2" });
            SearchEngineSettings search = scenario.Settings.SearchSettings;
            search.SearchAlgorithm = SearchAlgorithm.Genetic;
            // Cost is the only objective, so an improvement here means a cheaper set.
            search.Objectives = new[] { ObjectiveFunction.Cost };
            search.PopulationSize = 3;
            search.MinGenerations = 0;
            search.ConvergenceGenerations = 0;
            search.MutationRate = 1;
            // A fixed seed makes the mutations repeat from run to run, so the generation count
            // below is stable.
            search.RandomSeed = 2;
            // The targeted start is turned off so that the custom population below is the only
            // start.
            search.UseTargetedInitialPopulation = false;
            search.UseCustomInitialPopulation = true;
            // The prohibited (1, 1) starts the population with (1, 2) and (2, 2), the cheaper at a cost of 2.5.
            search.CustomInitialPopulation = new[] { new[] { 1.0, 1 }, new[] { 1.0, 2 }, new[] { 2.0, 2 } }.Select(c => new MultikeyDictionary<int, double>() { [new[] { 0, 0 }] = c[0], [new[] { 0, 1 }] = c[1] }).ToArray();

            SimulationResult result = Run(scenario);

            Assert.True(result.Success, result.ErrorMessage);
            // The first generation finds brand 3 at a cost of 0.5, so a second one runs before the search converges.
            Assert.Equal(2, (int)result.SummaryInfo["Generations before convergence"]);
        }

        [Fact]
        public void GeneticSearch_WithAnAlternativeSpecificRule_ScoresTheSetsAsItReportsThem()
        {
            // Attribute 2 is shown only with brand 1, so P1, of brand 2 or 3, never shows it.
            exercise.DesignConstraintInfo.AlternativeSpecificRuleInfo.AddRule(new AlternativeSpecificRule()
            {
                PrimaryAttribute = 1,
                ConditionalAttsByLevel = new SortedDictionary<int, SortedSet<int>>() { { 1, new SortedSet<int>() { 2 } } }
            });
            // P1 ranges over brands 2 and 3, which never show attribute 2, while P2 is fixed at
            // brand 1 with level 1.
            ConjointScenario scenario = CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "2-3", "1-2" }, new[] { "1", "1" });
            scenario.Settings.SearchSettings.SearchAlgorithm = SearchAlgorithm.Genetic;
            // A population of 4 matches P1's 2 brands times 2 levels.
            scenario.Settings.SearchSettings.PopulationSize = 4;
            scenario.Settings.SearchSettings.UseTargetedInitialPopulation = false;

            SimulationResult result = Run(scenario);

            Assert.True(result.Success, result.ErrorMessage);
            // The four sets are two products, one per brand, each reported with its attribute 2 blank.
            Assert.Equal(4, result.SearchResultCount);
            // Since attribute 2 is dropped for P1, its share depends only on the brand, which
            // leaves two distinct values among the four sets.
            Assert.Equal(2, Enumerable.Range(0, 4).Select(i => result.GetSearchRunInfo(i).ObjectiveScores["Total@INTERNAL"][0]).Distinct().Count());
        }

        [Fact]
        public void HyperVolume_WithACostObjective_LeavesTheEvaluationsScoresAsTheyAre()
        {
            // The hypervolume calculator and its organism and evaluation types are private nested
            // types of ScenarioAnalysis, so they are built by reflection.
            Type organism = typeof(ScenarioAnalysis).GetNestedType("MultiObjectiveOrganism", BindingFlags.NonPublic);
            Type evaluation = typeof(ScenarioAnalysis).GetNestedType("MultiObjectiveEvaluation", BindingFlags.NonPublic);
            Type calculator = typeof(ScenarioAnalysis).GetNestedType("HyperVolumeCalculator", BindingFlags.NonPublic);
            double[] scores = { 0.5, 10 };
            object eval = Activator.CreateInstance(evaluation);
            // The same array instance is set as the evaluation's scores, so any change made in
            // place would show in the check below.
            evaluation.GetProperty("Scores").SetValue(eval, scores);
            evaluation.GetProperty("Rank").SetValue(eval, 1);
            object org = Activator.CreateInstance(organism);
            organism.GetProperty("Evaluation").SetValue(org, eval);
            var population = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(organism));
            population.Add(org);

            // The calculator is built with the Share and Cost objectives, in the same order as the
            // scores.
            calculator.GetMethod("Compute").Invoke(Activator.CreateInstance(calculator, new object[] { new[] { ObjectiveFunction.Share, ObjectiveFunction.Cost } }), new object[] { population });

            // After the computation, both the share and the cost score are unchanged.
            Assert.Equal(new[] { 0.5, 10.0 }, scores);
        }

        [Fact]
        public void HyperVolume_OfThreeObjectives_KeepsAPointThatIsBetterInOnlyOneCoordinate()
        {
            Type hso = typeof(ScenarioAnalysis).GetNestedType("HyperVolumeCalculator", BindingFlags.NonPublic).GetNestedType("HSOAlgorithm");

            // Each point spans a box from the origin: the first is 1 by 0.5 by 1, and the second
            // is 0.5 by 1 by 0.5.
            double volume = (double)hso.GetMethod("Compute").Invoke(null, new object[] { new[] { new[] { 1, 0.5, 1 }, new[] { 0.5, 1, 0.5 } } });

            // The boxes up to the two points hold 0.5 and 0.25 and share 0.125.
            Assert.Equal(0.625, volume, 10);
        }

        [Fact]
        public void UtilityCountThatDoesNotMatchTheAttributeTable_Fails()
        {
            // The file lacks the None column that the exercise declares.
            using (RandomCSVUtilityProvider shortfile = OpenUtilities(Path.Combine(folder, "short.csv"), Utilities.Select(u => u.Take(5).ToArray()).ToArray(), exercise.AttributeInfo, containsnone: true))
            {
                // Each row keeps 5 of its 6 utilities, dropping the None column while the provider
                // still declares a None parameter.
                SimulationResult result = CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1", "1" }, new[] { "2", "2" })
                    .Run(shortfile, 1, exercise, new SingleSegmentProvider(), new DefaultRespondentWeightingProvider(), CultureInfo.InvariantCulture);

                Assert.False(result.Success);
                // The run fails with this exact message rather than reading the shorter rows.
                Assert.Equal("The utility count does not match the attribute table.", result.ErrorMessage);
            }
        }
    }
}
