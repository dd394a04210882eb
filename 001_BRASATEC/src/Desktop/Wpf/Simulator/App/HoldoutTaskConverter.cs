/*
 * Turns fixed holdout tasks into simulator scenarios: one scenario per task, with one option per
 * concept row, labelled Concept1, Concept2 and so on. Convert reads the exercise's read-only
 * holdout tasks, whose concepts are already level labels, and passes each task to the string
 * overload. The int overload maps level numbers to labels and applies conditional prices. Both
 * overloads throw when the task's column count differs from the attribute count.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    public static class HoldoutTaskConverter
    {
        public static List<IConjointScenario> Convert(
            IConjointExerciseInfo exercise)
        {
            var scenarios = new List<IConjointScenario>();

            for (int i = 0; i < exercise.ReadOnlyHoldoutTaskInfo.Count(); i++)
            {
                string[][] task = exercise.ReadOnlyHoldoutTaskInfo[i].Concepts;
                IConjointScenario scenario = ConvertTask(exercise, task, exercise.NoneParameter);
                // The scenario takes the holdout task's label after conversion.
                scenario.Label = exercise.ReadOnlyHoldoutTaskInfo[i].Label;
                scenarios.Add(scenario);
            }

            return scenarios;
        }

        /// <summary>
        /// Level numbers are 1-based, and a value of 0 or less is shown as "N/A". For example, row
        /// {2, 0} with attribute 0 having levels A and B gives {"B", "N/A"}.
        /// </summary>
        public static IConjointScenario ConvertTask(
            IConjointExerciseInfo exercise, int[][] task, bool includenone)
        {
            if (task.ColumnCount() != exercise.AttributeInfo.Count)
            {
                throw new Exception(
                    $"The fixed task has a different number of attributes than the project.");
            }

            var scenario = new ConjointScenario
            {
                IncludeNoneOption = includenone
            };

            var options = new List<ScenarioOption>();

            for (int i = 0; i < task.RowCount(); i++)
            {
                var variables = new List<string>();
                for (int j = 0; j < exercise.AttributeInfo.Count; j++)
                {
                    if (task[i][j] > 0)
                        variables.Add(exercise.AttributeInfo[j][task[i][j] - 1].Label);
                    else
                        variables.Add("N/A");
                }

                // For each conditional price, the price attribute's label is overwritten with the
                // label looked up from the levels of the participating attributes.
                for (int cp = 0; cp < exercise.ReadOnlyConditionalPriceInfo.Count(); cp++)
                {
                    int priceatt = exercise.ReadOnlyConditionalPriceInfo[cp].PriceAttribute;
                    int[] part = exercise.ReadOnlyConditionalPriceInfo[cp].ParticipatingAttributes;
                    // Levels are taken in the row's attribute order, not the order of part: with
                    // part {2, 0} and row {3, 1, 2}, atts is {3, 2}.
                    var atts = task[i].Where((x, j) => part.Contains(j)).ToArray();
                    variables[priceatt] = exercise.ReadOnlyConditionalPriceInfo[cp][atts].Label;
                }

                options.Add(new ScenarioOption
                {
                    Label = $"Concept{i + 1}",
                    Variables = variables.ToArray()
                });
            }

            scenario.Options = options.ToArray();

            return scenario;
        }

        public static IConjointScenario ConvertTask(
            IConjointExerciseInfo exercise, string[][] task, bool includenone)
        {
            if (task.ColumnCount() != exercise.AttributeInfo.Count)
            {
                throw new Exception(
                    $"The fixed task has a different number of attributes than the project.");
            }

            var scenario = new ConjointScenario
            {
                IncludeNoneOption = includenone
            };

            var options = new List<ScenarioOption>();

            for (int i = 0; i < task.RowCount(); i++)
            {
                // Each option uses the task row array itself as its variables, without copying it.
                options.Add(new ScenarioOption
                {
                    Label = $"Concept{i + 1}",
                    Variables = task[i]
                });
            }

            scenario.Options = options.ToArray();

            return scenario;
        }
    }
}
