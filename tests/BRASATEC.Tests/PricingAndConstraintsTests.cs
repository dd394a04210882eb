/*
 * Tests conditional price tables, pricing tables, design rules and prohibitions against a fixed
 * three-row utility table, plus the checkbox option used by the Add table dialogs. Most tests
 * build an AttributeTable and a ConjointExerciseInfo and add tables or rules to the exercise. They
 * then either run a two-product share-of-preference scenario through Run, or call the table or
 * pricing method directly and check its result. Tests that simulate open their utilities from a
 * temporary folder owned by the test instance, and Dispose removes that folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Simulation;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// Pricing tables and conditional price tables as the app's view models fill them: through the
    /// list view of the conditional price info, tables built with not-available rows, and the
    /// Add table dialogs' attribute options.
    /// </summary>
    public class PricingAndConstraintsTests : IDisposable
    {
        // Columns: brand levels 1-2, price levels 1-3.
        private static readonly double[][] Utilities =
        {
            new[] { 1.0, -1.0, 0.8, 0.0, -0.8 },
            new[] { -0.5, 0.5, 1.5, 0.2, -1.7 },
            new[] { 0.2, -0.2, 0.4, 0.1, -0.5 },
        };

        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own folder and never
        /// shares a utilities file with another test.
        /// </summary>
        private readonly string folder;

        public PricingAndConstraintsTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "brasatec-pricing-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The delete is recursive, so the folder goes together with the utilities file placed
            // in it.
            Directory.Delete(folder, true);
        }

        private RandomCSVUtilityProvider OpenUtilities(IAttributeInfo table)
        {
            // Hands TestStudy a path inside this test's folder and the Utilities rows.
            // containsnone is false, as every exercise in these tests is created with
            // noneparameter false.
            return TestStudy.OpenUtilities(Path.Combine(folder, "utilities.csv"), Utilities, table, containsnone: false);
        }

        private static SimulationResult Run(ConjointExerciseInfo exercise, RandomCSVUtilityProvider utilities, params string[][] products)
        {
            // Builds a share-of-preference scenario from the products and runs it with a single
            // segment, default respondent weights and the invariant culture. Each product is an
            // array of strings, one per attribute.
            return TestStudy.CreateScenario(SimulationMethod.ShareOfPreference, false, products).Run(utilities, 1, exercise, new SingleSegmentProvider(), new DefaultRespondentWeightingProvider(), CultureInfo.InvariantCulture);
        }

        private static double Logistic(double x)
        {
            // With two products, the logit share of the first is e^a/(e^a+e^b), which equals
            // Logistic(a - b). The first test builds its expected share this way.
            return 1 / (1 + Math.Exp(-x));
        }

        [Fact]
        public void ConditionalPriceTableAddedThroughTheList_CodesThePriceOfAProductInASimulation()
        {
            // Attribute 0 is a 2-level brand; attribute 1 is a 3-level price.
            AttributeTable table = AttributeTable.Create(new[] { 2, 3 }, areprices: new[] { false, true });
            var exercise = ConjointExerciseInfo.Create("Exercise", table, noneparameter: false);
            // Brand 1 sells at 100, 200 or 300, brand 2 at 1000, 2000 or 3000.
            int[][] tuples = { new[] { 1, 1 }, new[] { 1, 2 }, new[] { 1, 3 }, new[] { 2, 1 }, new[] { 2, 2 }, new[] { 2, 3 } };
            double[] prices = { 100, 200, 300, 1000, 2000, 3000 };
            // Price attribute 1 is keyed on attributes 0 and 1. Each row's label is the price with
            // a dollar sign, and its value is the number a product must give.
            exercise.ConditionalPriceInfo.Add(new ConditionalPriceTable(1, new[] { 0, 1 }, tuples, prices.Select(p => "$" + p).ToArray(), prices));

            using (RandomCSVUtilityProvider utilities = OpenUtilities(table))
            {
                // Each product gives a brand level, then a price taken from the table.
                SimulationResult result = Run(exercise, utilities, new[] { "1", "200" }, new[] { "2", "1000" });

                Assert.True(result.Success, result.ErrorMessage);
                // 200 is brand 1's second price and 1000 brand 2's first.
                double expected = Utilities.Average(u => Logistic((u[0] + u[3]) - (u[1] + u[2])));
                // The per-row utility gaps are 1.2, -2.3 and 0.1, giving shares of about 0.7685,
                // 0.0911 and 0.5250. The expected first-product share is therefore about 0.4615,
                // checked to 10 decimal places.
                Assert.Equal(expected, result.GetSimulationObjectivesBySegment("Total@INTERNAL")[0], 10);
            }
        }

        [Fact]
        public void ReadOnlyAndEditableTablesForOnePrice_OrderThePricesByTheReadOnlyTablesSources()
        {
            AttributeTable table = AttributeTable.Create(new[] { 2, 3, 3 }, areprices: new[] { false, true, true });
            var exercise = ConjointExerciseInfo.Create("Exercise", table, noneparameter: false);
            // All nine level pairs in row-major order, so pair (a,b) sits at index 3(a-1)+(b-1)
            // and carries ten times one more than that index. For example, (2,1) is at index 3 and
            // carries 40.
            int[][] pairs = Enumerable.Range(1, 3).SelectMany(a => Enumerable.Range(1, 3).Select(b => new[] { a, b })).ToArray();
            double[] prices = { 10, 20, 30, 40, 50, 60, 70, 80, 90 };
            string[] labels = prices.Select(p => "$" + p).ToArray();
            // The read-only table prices attribute 2 from attribute 1, the editable one from attribute 0.
            exercise.ReadOnlyConditionalPriceInfo = new ConditionalPriceInfo();
            exercise.ReadOnlyConditionalPriceInfo.Add(new ConditionalPriceTable(2, new[] { 1, 2 }, pairs, labels, prices));
            // The editable tables take only the first six pairs, those whose first level is 1 or
            // 2, priced 10 to 60.
            exercise.ConditionalPriceInfo.Add(new ConditionalPriceTable(1, new[] { 0, 1 }, pairs.Take(6).ToArray(), labels.Take(6).ToArray(), prices.Take(6).ToArray()));
            exercise.ConditionalPriceInfo.Add(new ConditionalPriceTable(2, new[] { 0, 2 }, pairs.Take(6).ToArray(), labels.Take(6).ToArray(), prices.Take(6).ToArray()));
            var option = BRASATEC.Analysis.Simulation.ScenarioOption.Create(3);
            option.Variables = new[] { "1", "20", "40" };

            // With brand 1, the price 20 is the editable row (1,2), so attribute 1 is at level 2.
            // The price 40 is not among brand 1's editable prices for attribute 2 (10, 20, 30). It
            // is the read-only row (2,1), so attribute 2 can resolve only once attribute 1's level
            // is known.
            var values = option.ToOptionValues(exercise, CultureInfo.InvariantCulture).ToArray();

            Assert.Equal(20.0, values[1].Value);
            Assert.Equal(40.0, values[2].Value);
        }

        [Fact]
        public void GetTupleMatches_LeavesOutRowsGivingAConditionalAttributeALevelItsPrimaryDoesNotShow()
        {
            AttributeTable table = AttributeTable.Create(new[] { 2, 2, 2 });
            var exercise = ConjointExerciseInfo.Create("Exercise", table, noneparameter: false);
            // Attribute 2 is shown only with level 1 of attribute 1.
            exercise.DesignConstraintInfo.AlternativeSpecificRuleInfo.AddRule(new AlternativeSpecificRule()
            {
                PrimaryAttribute = 1,
                ConditionalAttsByLevel = new SortedDictionary<int, SortedSet<int>>() { { 1, new SortedSet<int>() { 2 } } }
            });
            // Price attribute 2 is keyed on all three attributes. The middle column is 0 in rows a
            // and b and 1 in rows c and d.
            int[][] tuples = { new[] { 2, 0, 1 }, new[] { 2, 0, 2 }, new[] { 2, 1, 1 }, new[] { 2, 1, 2 } };
            var cptable = new ConditionalPriceTable(2, new[] { 0, 1, 2 }, tuples, new[] { "a", "b", "c", "d" }, new[] { 10.0, 20, 30, 40 });

            // The query sets the first attribute to level 2 and leaves the others at 0. The rule
            // shows the conditional attribute only at the primary's level 1, so rows c and d,
            // which give it level 1, are expected to drop out.
            var matches = cptable.GetTupleMatches(exercise, new[] { 2, 0, 0 });

            Assert.Equal(new[] { "a", "b" }, matches.Values.Select(m => m.label));
        }

        [Fact]
        public void ConditionalAttributeShownByTwoPrimaryLevels_IsNoViolationAtEitherLevel()
        {
            AttributeTable table = AttributeTable.Create(new[] { 2, 3 });
            var exercise = ConjointExerciseInfo.Create("Exercise", table, noneparameter: false);
            // Attribute 1 is shown with levels 1 and 2 of attribute 2.
            exercise.DesignConstraintInfo.AlternativeSpecificRuleInfo.AddRule(new AlternativeSpecificRule()
            {
                PrimaryAttribute = 2,
                ConditionalAttsByLevel = new SortedDictionary<int, SortedSet<int>>() { { 1, new SortedSet<int>() { 1 } }, { 2, new SortedSet<int>() { 1 } } }
            });

            using (RandomCSVUtilityProvider utilities = OpenUtilities(table))
            {
                // The brand appears in both products because attribute 2 is at level 1 in one and
                // level 2 in the other, and the rule lists both levels.
                SimulationResult result = Run(exercise, utilities, new[] { "1", "1" }, new[] { "2", "2" });

                Assert.True(result.Success, result.ErrorMessage);
                Assert.DoesNotContain("Warning: This scenario contains one or more prohibited combinations from the questionnaire design.", result.Warnings);
            }
        }

        [Fact]
        public void ProhibitionOfTwoConcepts_HeldByTwoProductsTheFirstConceptCouldBothTake_IsFound()
        {
            AttributeTable table = AttributeTable.Create(new[] { 2, 3 });
            var exercise = ConjointExerciseInfo.Create("Exercise", table, noneparameter: false);
            // A brand 1 product together with a product at level 1 of attribute 2.
            ((DesignConstraintInfo)exercise.DesignConstraintInfo).ProhibitionInfo.AddProhibition(new ProhibitedCombination()
            {
                Concepts = new[] { new[] { new ProhibitedCombination.AttributeLevelPair() { Attribute = 1, Level = 1 } }, new[] { new ProhibitedCombination.AttributeLevelPair() { Attribute = 2, Level = 1 } } }
            });

            using (RandomCSVUtilityProvider utilities = OpenUtilities(table))
            {
                // Both products are brand 1, so either could match the first concept. Only the
                // first product has attribute 2 at level 1, so the prohibition is found only when
                // the second product takes the brand concept.
                SimulationResult result = Run(exercise, utilities, new[] { "1", "1" }, new[] { "1", "2" });

                Assert.True(result.Success, result.ErrorMessage);
                Assert.Contains("Warning: This scenario contains one or more prohibited combinations from the simulator settings.", result.Warnings);
            }
        }

        [Fact]
        public void ReorderAttributes_PutsThePriceAttributeLastAndMovesEachRowsLevelsWithIt()
        {
            // The price attribute 0 is listed first. The row gives attribute 0 level 3, attribute
            // 2 level 1 and attribute 1 level 2. Enabled false checks that the flag carries over
            // to the reordered table.
            var cptable = new ConditionalPriceTable(0, new[] { 0, 2, 1 }, new[] { new[] { 3, 1, 2 } }, new[] { "$5" }, new[] { 5.0 }) { Enabled = false };

            ConditionalPriceTable reordered = cptable.ReorderAttributes();

            Assert.Equal(new[] { 1, 2, 0 }, reordered.ParticipatingAttributes);
            // Each level stays with its attribute: attribute 1 keeps 2, attribute 2 keeps 1 and
            // attribute 0 keeps 3.
            Assert.Equal(new[] { 2, 1, 3 }, reordered.Tuples.Single());
            Assert.Equal(("$5", 5.0), reordered.Values.Single());
            Assert.False(reordered.Enabled);
        }

        [Fact]
        public void PricingTableWithAConditionalAttribute_PricesItsNotAvailableLevelFromItsRow()
        {
            AttributeTable table = AttributeTable.Create(new[] { 2, 2 });
            var exercise = ConjointExerciseInfo.Create("Exercise", table, noneparameter: false);
            // Cost is keyed on attribute 0, which is also marked conditional. Its row keyed -1 is
            // the one the test expects for the not-available level.
            PricingTable cost = PricingTable.Create("Cost", new[] { 0 }, -1, table, conditionalattributes: new[] { 0 });
            cost.SetValue(new[] { -1 }, "5");
            cost.SetValue(new[] { 1 }, "10");
            PricingInfo pricing = PricingInfo.CreateNew();
            pricing.Add(cost);
            pricing.Reset(exercise);

            double costvalue = 0, price = 0;
            // double.Epsilon in attribute 0's place marks that level as not available. The
            // expected cost is therefore the -1 row's 5, not level 1's 10.
            pricing.EvaluateSingle(new[] { double.Epsilon, 1 }, exercise, false, CultureInfo.InvariantCulture, ref costvalue, ref price);

            Assert.Equal(5.0, costvalue);
        }

        [Fact]
        public void EvaluatePrices_WithTheTablesPriceAttributeNotAvailable_GivesNoPriceForIt()
        {
            AttributeTable table = AttributeTable.Create(new[] { 2, 3 }, areprices: new[] { false, true });
            var exercise = ConjointExerciseInfo.Create("Exercise", table, noneparameter: false);
            PricingInfo pricing = PricingInfo.CreateNew();
            pricing.AddTable("Extra", new[] { 0 }, 1, table).SetValue(new[] { 1 }, "7");
            pricing.Reset(exercise);

            // double.Epsilon sits in the priced attribute 1, so the table has no level to price
            // and no entry is expected.
            Dictionary<int, double> prices = pricing.EvaluatePrices(new[] { 1, double.Epsilon }, exercise, CultureInfo.InvariantCulture);

            Assert.Empty(prices);
        }

        [Fact]
        public void EvaluatePriceCheck_GivesTheTableFormulasTheCallersReferenceValues()
        {
            AttributeTable table = AttributeTable.Create(new[] { 2, 2 });
            var exercise = ConjointExerciseInfo.Create("Exercise", table, noneparameter: false);
            PricingInfo pricing = PricingInfo.CreateNew();
            pricing.AddTable("Cost", new[] { 0 }, -1, table).SetValue(new[] { 1 }, "=Reserved_Netted_Share_Value*100");

            var references = new Dictionary<string, double>() { { "Reserved_Share_Value", 0.5 }, { "Reserved_Netted_Share_Value", 0.25 } };
            // Only the netted reference gives 25 (0.25 × 100); the plain share value would give
            // 50, so the check shows which name the formula read.
            Dictionary<string, double[]> results = pricing.EvaluatePriceCheck(new[] { 1.0, 1.0 }, references, 1, exercise, CultureInfo.InvariantCulture);

            Assert.Equal(25.0, results["Cost"][1], 10);
        }

        [Fact]
        public void AddTableDialogAttribute_TickedAndUntickedWithTheDialogsReset_ReachesSaveEachTime()
        {
            var option = new BRASATEC.Desktop.Wpf.Application.CheckBoxOption("Brand", false, 0, true);
            int saverechecks = 0;
            // As the Add table dialogs do: look at save again, then reset the flag for the next toggle.
            option.IsDirtyChanged += (sender, args) =>
            {
                // Resetting IsDirty inside the handler lets the next toggle mark the option dirty
                // again and raise the event anew.
                saverechecks++;
                option.IsDirty = false;
            };

            option.IsChecked = true;
            option.IsChecked = false;

            // A count of 2 shows that both the tick and the untick reached the handler.
            Assert.Equal(2, saverechecks);
            Assert.False(option.IsChecked);
        }
    }
}
