using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis.Simulation.Conjoint.Core
{
    /// <summary>
    /// Tells which rows of a conditional price table no product can have under the exercise's
    /// alternative-specific rules, read-only and editable, so that those rows can be hidden.
    /// </summary>
    public class CPDesignConstraintsManager
    {
        private int[] participatingattributes;

        /// <summary>
        /// For each attribute that rules make conditional (0-based), the primary attributes
        /// (0-based) and primary levels (1-based) under which it is shown.
        /// </summary>
        private Dictionary<int, List<(int primary, int level)>> showingconditions = new Dictionary<int, List<(int primary, int level)>>();

        private CPDesignConstraintsManager() { }

        /// <summary>
        /// The participating attributes (0-based) are those of the table, in the order of its
        /// tuples.
        /// </summary>
        public static CPDesignConstraintsManager Create(IConjointExerciseInfo exercise, int[] participatingattributes)
        {
            var manager = new CPDesignConstraintsManager() { participatingattributes = participatingattributes.ToArray() };

            var ruleinfos = new[] { exercise.ReadOnlyDesignConstraintInfo?.AlternativeSpecificRuleInfo, exercise.DesignConstraintInfo?.AlternativeSpecificRuleInfo };
            foreach (IAlternativeSpecificRuleInfo ruleinfo in ruleinfos.Where(r => r != null))
            {
                foreach (AlternativeSpecificRule rule in ruleinfo)
                {
                    // Rules number attributes and levels from 1.
                    foreach (KeyValuePair<int, SortedSet<int>> levelconditionals in rule.ConditionalAttsByLevel)
                    {
                        foreach (int conditional in levelconditionals.Value)
                        {
                            if (!manager.showingconditions.ContainsKey(conditional - 1))
                                manager.showingconditions[conditional - 1] = new List<(int primary, int level)>();
                            manager.showingconditions[conditional - 1].Add((rule.PrimaryAttribute - 1, levelconditionals.Key));
                        }
                    }
                }
            }

            return manager;
        }

        /// <summary>
        /// True when the tuple (1-based levels, 0 or less where an attribute is not available)
        /// gives a conditional attribute a level while none of the primary attributes that show
        /// it is at a level that does. A conditional attribute shown by a primary attribute that
        /// is not in the table can always have a level.
        /// </summary>
        public bool HideRow(int[] tuple)
        {
            for (int i = 0; i < tuple.Length; i++)
            {
                if (tuple[i] > 0 && showingconditions.TryGetValue(participatingattributes[i], out var conditions))
                {
                    if (conditions.All(c => participatingattributes.Contains(c.primary)
                                            && tuple[participatingattributes.IndexOf(a => a == c.primary)] != c.level))
                        return true;
                }
            }
            return false;
        }
    }
}
