/*
 * Turns an exercise's holdout tasks into conjoint scenarios, one per task, with one option per
 * task row. Convert walks the holdout tasks in order, converts each with the exercise's none
 * setting and then sets the task's label on it. The integer overload maps level codes to level
 * labels and lays conditional price text over them. The string overload uses its rows as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static class HoldoutTaskConverter
    {
        public static IEnumerable<ConjointScenario> Convert(IConjointExerciseInfo exercise)
        {
            List<ConjointScenario> scenarios = new List<ConjointScenario>();

            for (int i = 0; i < exercise.ReadOnlyHoldoutTaskInfo.TaskCount; i++)
            {
                var task = exercise.ReadOnlyHoldoutTaskInfo.GetTask(i);
                ConjointScenario scenario = ConvertTask(exercise, task, exercise.NoneParameter);
                scenario.Label = exercise.ReadOnlyHoldoutTaskInfo.GetTaskLabel(i);

                scenarios.Add(scenario);
            }
            return scenarios;
        }

        /// <summary>
        /// Each row of the task is one concept and each column one attribute. A cell holds a
        /// 1-based level code, and 0 or less means no level.
        /// </summary>
        public static ConjointScenario ConvertTask(IConjointExerciseInfo exercise, int[][] task, bool includenone)
        {
            // A task whose column count differs from the attribute count is rejected, so each cell
            // lines up with one attribute.
            if (task.ColumnCount() != exercise.AttributeInfo.AttributeCount)
            {
                throw new Exception("The fixed task has a different number of attributes than the project.");
            }

            ConjointScenario scenario = new ConjointScenario();

            scenario.IncludeNoneOption = includenone;

            List<ScenarioOption> options = new List<ScenarioOption>();

            for (int c = 0; c < task.RowCount(); c++)
            {
                List<string> row = new List<string>();

                for (int a = 0; a < exercise.AttributeInfo.AttributeCount; a++)
                {
                    if (task[c][a] > 0)
                    {
                        // Codes are 1-based: code 3 on attribute a reads the label at index 2.
                        row.Add(exercise.AttributeInfo.GetAttributeLevelLabel(a, task[c][a] - 1));
                    }
                    else
                    {
                        row.Add("N/A");
                    }
                }

                for (int i = 0; i < exercise.ReadOnlyConditionalPriceInfo.TableCount; i++)
                {
                    int attri = -1;
                    int[] participatingattributes = null;
                    exercise.ReadOnlyConditionalPriceInfo.GetParticipatingAttributes(i, ref attri, ref participatingattributes);
                    // Keeps this row's codes at the participating positions, in column order. For
                    // example, participating {0,2} on row [2,1,3] gives [2,3].
                    int[] att_level = task[c].Where((x, j) => participatingattributes.Contains(j)).ToArray();
                    double value = 0;
                    string stringvalue = string.Empty;

                    exercise.ReadOnlyConditionalPriceInfo.GetTuple(i, att_level, ref value, ref stringvalue);
                    // The price text replaces whatever label the priced attribute got above, so
                    // conditional prices win over level labels.
                    row[attri] = stringvalue;
                }

                options.Add(new ScenarioOption() { Label = $"Concept{c + 1}", Variables = row.ToArray() });
            }

            scenario.Options = options.ToArray();
            return scenario;

        }

        public static ConjointScenario ConvertTask(IConjointExerciseInfo exercise, string[][] task, bool includenone)
        {
            if (task.ColumnCount() != exercise.AttributeInfo.AttributeCount)
            {
                throw new Exception("The fixed task has a different number of attributes than the project.");
            }

            ConjointScenario scenario = new ConjointScenario();
            scenario.IncludeNoneOption = includenone;
            List<ScenarioOption> options = new List<ScenarioOption>();

            for (int i = 0; i < task.RowCount(); i++)
            {
                // String rows are used without label lookup or price overlay. The row array is
                // shared with the option, not copied.
                options.Add(new ScenarioOption() { Label = $"Concept{i + 1}", Variables = task[i] });
            }

            scenario.Options = options.ToArray();
            return scenario;
        }
    }
}
