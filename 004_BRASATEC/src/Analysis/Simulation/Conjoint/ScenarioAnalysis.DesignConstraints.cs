/*
 * Checks conjoint option sets against a questionnaire's alternative-specific rules and
 * prohibitions. In an option set each row is one option, each column one attribute, and
 * Double.Epsilon in a cell marks an attribute that does not apply. Create merges the read-only and
 * editable constraint lists and, from how the rules relate, picks one of three ways to blank
 * conditional attributes, precomputing the transform tuples that way needs. It assigns the
 * violation and prohibition delegates only when there are rules or prohibitions to check. The
 * apply methods edit rows in place and record each result in a shared cache under a lock, so a
 * repeated set reports false; the check methods call Copy on the rows and convert the result to
 * level codes before testing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static partial class ScenarioAnalysis 
    {

        partial class DesignConstraintsManager {

            /// <summary>
            /// Rules and prohibitions from the read-only constraint info are added before those of
            /// the editable info; either info, or any list inside it, may be null and is then
            /// skipped.
            /// </summary>
            public static DesignConstraintsManager Create(IConjointExerciseInfo exercise, IAttributeInfo attinfo) {
                DesignConstraintsManager ret = new DesignConstraintsManager();
                ret.attinfo = attinfo;

                // Read from the exercise's additional settings with true passed as the fallback;
                // it is only stored here.
                ret.ExcludeProhibitionsFromSearch = exercise.AdditionalSettings.GetValueAsType<bool>("ExcludeProhibitionsFromSearch", true);

                if (exercise.ReadOnlyDesignConstraintInfo != null) {
                    if (exercise.ReadOnlyDesignConstraintInfo.AlternativeSpecificRuleInfo != null) {
                        for (int i = 0; i < exercise.ReadOnlyDesignConstraintInfo.AlternativeSpecificRuleInfo.Count; i++) {
                            ret.altspecrules.Add(exercise.ReadOnlyDesignConstraintInfo.AlternativeSpecificRuleInfo.GetRule(i));
                        }
                    }
                    if (exercise.ReadOnlyDesignConstraintInfo.ProhibitionInfo != null) {
                        for (int i = 0; i < exercise.ReadOnlyDesignConstraintInfo.ProhibitionInfo.Count; i++) {
                            ret.prohibitions.Add(exercise.ReadOnlyDesignConstraintInfo.ProhibitionInfo.GetProhibition(i));
                        }
                    }
                }

                if (exercise.DesignConstraintInfo != null) {
                    if (exercise.DesignConstraintInfo.AlternativeSpecificRuleInfo != null) {
                        for (int i = 0; i < exercise.DesignConstraintInfo.AlternativeSpecificRuleInfo.Count; i++) {
                            ret.altspecrules.Add(exercise.DesignConstraintInfo.AlternativeSpecificRuleInfo.GetRule(i));
                        }
                    }
                    if (exercise.DesignConstraintInfo.ProhibitionInfo != null) {
                        for (int i = 0; i < exercise.DesignConstraintInfo.ProhibitionInfo.Count; i++) {
                            ret.prohibitions.Add(exercise.DesignConstraintInfo.ProhibitionInfo.GetProhibition(i));
                        }
                    }
                }

                // With no rules the alternative-specific delegates are left untouched. Rule
                // attribute and level numbers are 1-based, so they are shifted to column and level
                // indices by subtracting 1 below.
                if (ret.altspecrules.Count() > 0) {
                    ret.ViolatesAltSpecRules = ret.ViolatesAltSpecRulesImpl;
                    ret.FindAltSpecViolators = ret.FindAltSpecViolatorsImpl;
                    bool hasnesting = ret.HasAltSpecNesting();
                    bool mprimscondtl = ret.HasMultiplePrimariesForSingleConditional();
                    // Basic is chosen only when no conditional is also a primary and no
                    // conditional attribute is listed in more than one level set, so each
                    // conditional depends on a single primary level and the order of transforms
                    // does not matter.
                    if (!hasnesting && !mprimscondtl) {
                        ret.ApplyAlternativeSpecificRules = ret.ApplyAlternativeSpecificRulesBasic;
                        ret.basicaltspectransforms = new List<Tuple<int, double, int[]>>();

                        // One tuple per rule level: primary column, that level's value from
                        // GetAttributeLevelValue, and the 0-based conditional columns. For
                        // example, a rule with primary 2 whose level 3 shows attributes 4 and 5
                        // gives (1, value of level 3, [3, 4]).
                        foreach (AlternativeSpecificRule rule in ret.altspecrules) {
                            int primidx = rule.PrimaryAttribute - 1;

                            foreach (int level in rule.ConditionalAttsByLevel.Keys) {
                                double levelval = ret.attinfo.GetAttributeLevelValue(primidx, level - 1, false);

                                ret.basicaltspectransforms.Add(
                                    new Tuple<int, double, int[]>(
                                        primidx,
                                         levelval,
                                         rule.ConditionalAttsByLevel[level].Select(x => x - 1).AsArray()
                                    )
                                );
                            }
                        }
                    }
                    else {

                        // Nesting alone selects Advanced1, which blanks one tuple at a time in
                        // sorted order; a conditional listed under several primaries or levels
                        // selects Advanced2 whether or not there is also nesting.
                        if (!mprimscondtl) {
                            ret.ApplyAlternativeSpecificRules = ret.ApplyAlternativeSpecificRulesAdvanced1;
                        }
                        else {
                            ret.ApplyAlternativeSpecificRules = ret.ApplyAlternativeSpecificRulesAdvanced2;
                        }

                        //1) create tuples for every conditional relationship
                        List<Tuple<int, double, int>> templist = new List<Tuple<int, double, int>>();
                        foreach (AlternativeSpecificRule rule in ret.altspecrules) {
                            int primidx = rule.PrimaryAttribute - 1;

                            foreach (int level in rule.ConditionalAttsByLevel.Keys) {
                                double levelval = ret.attinfo.GetAttributeLevelValue(primidx, level - 1, false);

                                // Each conditional becomes its own (primary column, level value,
                                // conditional column) tuple so the tuples can be ordered and later
                                // grouped per conditional.
                                foreach (int condtl in rule.ConditionalAttsByLevel[level]) {
                                    templist.Add(new Tuple<int, double, int>(primidx, levelval, condtl - 1));
                                }
                            }
                        }

                        //2) sort conditional relationships
                        {
                            List<Tuple<int, double, int>> sortedlist = new List<Tuple<int, double, int>>();
                            int prevtemplist = 0;
                            while (templist.Count > 0) {
                                //we're iterating through templist, each time removing tuples that
                                //match a top-level primary attribute and moving them to sortedlist.
                                //We know if we have mis-matched primaries if we don't
                                //find any toplevel primaries.  We will also know if we
                                //accidentally have circular references if we iterate through
                                //templist but don't move anything from templist to sortedlist
                                if (templist.Count == prevtemplist) {
                                    throw new Exception("The alternative-specific rules contain a circular reference.");
                                }
                                prevtemplist = templist.Count;

                                //We use Select/distinct instead of GroupBy because we
                                //indirectly modify the list while moving stuff from temp
                                //to sorted, which would throw an exception due to the
                                //enumerator.
                                int[] toplevelatts = templist.Select(t => t.Item1).Distinct().OrderBy(x => x).ToArray();
                                // Tuples are removed inside this loop, so a primary freed by an
                                // earlier removal in the same pass also moves in that pass.
                                // Example: rule A (column 0) shows B (column 1) and rule B shows C
                                // (column 2), giving tuples (0,..,1) and (1,..,2). Column 0 is no
                                // tuple's conditional, so it moves; column 1 then is no
                                // conditional either and moves too, leaving A's tuple ahead of
                                // B's.
                                for (int i = 0; i < toplevelatts.Length; i++) {
                                    int primaryatt = toplevelatts[i];

                                    if (!templist.Any(t => t.Item3 == primaryatt)) {
                                        //if the primary attribute is not at the bottom-level then move everything that involves this attribute
                                        //to the top level
                                        sortedlist.AddRange(templist.Where(t => t.Item1 == primaryatt));
                                        templist.RemoveAll(t => t.Item1 == primaryatt);
                                    }
                                }
                            }
                            ret.advancedaltspectransforms = sortedlist; 
                            // Group keys are conditional columns, and groups keep the order in
                            // which their first tuple appears in the sorted list.
                            ret.advancedaltspectransformgroups = ret.advancedaltspectransforms.GroupBy(t => t.Item3).ToList();
                        }

                    }
                }

                if (ret.prohibitions.Count() > 0) {
                    // ProhibitedCombination serves as its own equality comparer, so duplicates as
                    // it defines them are dropped before any check runs.
                    ret.prohibitions = ret.prohibitions.Distinct(new ProhibitedCombination()).ToList();
                    ret.IsProhibited = ret.IsProhibitedImpl;
                    ret.AnyProhibited = ret.AnyProhibitedImpl;
                }

                return ret;
            }

            public bool HasAlternativeSpecificRules { get { return altspecrules.Count() > 0; } }

            /// <summary>
            /// Returns true at the first row that breaks a rule. For each rule level, every row
            /// whose primary holds another code must have that level's conditionals set to Epsilon,
            /// unless some rule level listing the same conditional does match the row. Example:
            /// attribute 3 is shown only when attribute 1 is at level 2, so a row with attribute 1
            /// at level 1 and a value in attribute 3 returns true.
            /// </summary>
            bool ViolatesAltSpecRulesImpl(double[][] optionvalues) {

                double[][] allopts = optionvalues.Copy();
                for (int i = 0; i < allopts.RowCount(); i++) {
                    for (int j = 0; j < attinfo.AttributeCount; j++) {
                        // Epsilon cells stay Epsilon so that absence survives the conversion;
                        // every other value becomes a level code so it can be compared with the
                        // rules' level keys.
                        if (allopts[i][j] != Double.Epsilon) {
                            allopts[i][j] = LevelValues.ToLevelCode(allopts[i][j], attinfo.GetAttributeLevelValues(j, false));
                        }
                    }
                }

                foreach (AlternativeSpecificRule rule in altspecrules) {
                    int primidx = rule.PrimaryAttribute - 1;

                    foreach (int level in rule.ConditionalAttsByLevel.Keys) {
                        int levelcode = level;

                        for (int i = 0; i < allopts.RowCount(); i++) {
                            // A conditional attribute that still holds a value while none of the
                            // primaries and levels that show it match breaks the rule.
                            if (allopts[i][primidx] != levelcode) {
                                foreach (int condticl in rule.ConditionalAttsByLevel[level]) {
                                    if (allopts[i][condticl - 1] != Double.Epsilon && !altspecrules.Any(r => r.ConditionalAttsByLevel.Any(l => l.Value.Contains(condticl) && allopts[i][r.PrimaryAttribute - 1] == l.Key))) {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Applies the same test as ViolatesAltSpecRulesImpl but collects every breaking row
            /// instead of stopping. A row is added once per rule level and conditional it breaks,
            /// so the result is made distinct and sorted ascending.
            /// </summary>
            IEnumerable<int> FindAltSpecViolatorsImpl(double[][] options) {

                double[][] allopts = options.Copy();
                for (int i = 0; i < allopts.RowCount(); i++) {
                    for (int j = 0; j < attinfo.AttributeCount; j++) {
                        if (allopts[i][j] != Double.Epsilon) {
                            allopts[i][j] = LevelValues.ToLevelCode(allopts[i][j], attinfo.GetAttributeLevelValues(j, false));
                        }
                    }
                }

                List<int> indices = new List<int>();

                foreach (AlternativeSpecificRule rule in altspecrules) {
                    int primidx = rule.PrimaryAttribute - 1;

                    foreach (int level in rule.ConditionalAttsByLevel.Keys) {
                        int levelcode = level;

                        for (int i = 0; i < allopts.RowCount(); i++) {
                            if (allopts[i][primidx] != levelcode) {
                                foreach (int condticl in rule.ConditionalAttsByLevel[level]) {
                                    if (allopts[i][condticl - 1] != Double.Epsilon && !altspecrules.Any(r => r.ConditionalAttsByLevel.Any(l => l.Value.Contains(condticl) && allopts[i][r.PrimaryAttribute - 1] == l.Key))) {
                                        indices.Add(i);
                                    }
                                }
                            }
                        }
                    }
                }

                //distinct at least in theory allows a small perf gain for 
                //questionnaires with more than one alt-spec rule
                return indices.Distinct().OrderBy(x => x);
            }

            /// <summary>
            /// The apply handler receives the rows by ref, which the implementations below edit in
            /// place, and reports whether the resulting set is new; the other two handlers only
            /// inspect rows.
            /// </summary>
            public delegate bool ApplyModificationHandler(ref double[][] optionvalues);
            public delegate IEnumerable<int> FindViolatorsHandler(double[][] optionvalues);
            public delegate bool HasViolationsHandler(double[][] optionvalues);

            /// <summary>
            /// In each row, every transform whose primary cell differs from its level value sets
            /// its conditional columns to Epsilon. Raw level values are compared here, not level
            /// codes. Returns false when the blanked set is already cached, and true after adding a
            /// new one.
            /// </summary>
            bool ApplyAlternativeSpecificRulesBasic(ref double[][] optionvalues) {
                for (int i = 0; i < optionvalues.RowCount(); i++) {
                    foreach (Tuple<int, double, int[]> x in basicaltspectransforms) {
                        if (optionvalues[i][x.Item1] != x.Item2) {
                            foreach (int condticl in x.Item3) {
                                optionvalues[i][condticl] = Double.Epsilon;
                            }
                        }
                    }
                }

                bool invalidcache = false;
                // The lock keeps the Contains and Add pair together, so two concurrent callers
                // with sets the cache treats as equal cannot both get true.
                lock (this.cachedoptionsetlock) {
                    invalidcache = this.cachedoptionsets.Contains(optionvalues);
                    if (!invalidcache) {
                        this.cachedoptionsets.Add(optionvalues);
                    }
                }

                return (invalidcache == false);
            }

            /// <summary>
            /// Tuples run in the sorted order built by Create, so a primary blanked by an earlier
            /// tuple no longer equals its level value and then blanks its own conditionals.
            /// Example: A not equal to v blanks B; B, now Epsilon, no longer equals w, so C is
            /// blanked as well.
            /// </summary>
            bool ApplyAlternativeSpecificRulesAdvanced1(ref double[][] optionvalues) {
                foreach (Tuple<int, double, int> x in advancedaltspectransforms) {
                    for (int i = 0; i < optionvalues.RowCount(); i++) {
                        if (optionvalues[i][x.Item1] != x.Item2) {
                            optionvalues[i][x.Item3] = Double.Epsilon;
                        }
                    }
                }

                bool invalidcache = false;
                lock (this.cachedoptionsetlock) {
                    invalidcache = this.cachedoptionsets.Contains(optionvalues);
                    if (!invalidcache) {
                        this.cachedoptionsets.Add(optionvalues);
                    }
                }

                return (invalidcache == false);
            }

            /// <summary>
            /// For each conditional column, a row keeps its value when any of that conditional's
            /// primaries holds the matching level value, and loses it otherwise. Example: C is
            /// shown by A at level value 1 or by B at level value 2; a row with A=1 and B=3 keeps
            /// C, while A=0 and B=3 blanks it. Groups run in sorted order, so blanking done by
            /// earlier groups is seen by later ones.
            /// </summary>
            bool ApplyAlternativeSpecificRulesAdvanced2(ref double[][] optionvalues) {
                foreach (var group in advancedaltspectransformgroups) {
                    for (int i = 0; i < optionvalues.RowCount(); i++) {
                        bool any = false;
                        foreach (Tuple<int, double, int> conditions in group) {
                            any = any || (optionvalues[i][conditions.Item1] == conditions.Item2);
                        }
                        if (!any) {
                            optionvalues[i][group.Key] = Double.Epsilon;
                        }
                    }
                }

                bool invalidcache = false;
                lock (this.cachedoptionsetlock) {
                    invalidcache = this.cachedoptionsets.Contains(optionvalues);
                    if (!invalidcache) {
                        this.cachedoptionsets.Add(optionvalues);
                    }
                }

                return (invalidcache == false);
            }

            bool HasAltSpecNesting() {
                //nesting occurs when a conditional attribute is also a primary attribute

                var primaries = altspecrules.Select(r => r.PrimaryAttribute);
                foreach (AlternativeSpecificRule rule in altspecrules) {
                    foreach (SortedSet<int> condtls in rule.ConditionalAttsByLevel.Values) {
                        if (condtls.ContainsAny(primaries)) {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Also returns true when one conditional is listed under two levels of the same rule,
            /// because every level set is checked against all sets seen before it. Example: a rule
            /// whose levels 1 and 2 both show attribute 4 returns true at the second set.
            /// </summary>
            bool HasMultiplePrimariesForSingleConditional() {
                //A conditional attribute pointing to multiple primary attributes
                List<int> conditionals = new List<int>();
                foreach (AlternativeSpecificRule rule in altspecrules) {
                    foreach (SortedSet<int> condtls in rule.ConditionalAttsByLevel.Values) {
                        if (condtls.ContainsAny(conditionals)) {
                            return true;
                        }
                        conditionals.AddRange(condtls);
                    }
                }
                return false;
            }

            /// <summary>
            /// Returns true when, for some prohibition, every concept can be matched to a different
            /// row. In a pair, level 0 requires the attribute to be Epsilon, -1 requires any value,
            /// and any other level requires that exact level code; a row matches a concept only
            /// when all of its pairs hold.
            /// </summary>
            bool IsProhibitedImpl(double[][] optionvalues) {
                double[][] allopts = optionvalues.Copy();
                for (int i = 0; i < allopts.RowCount(); i++) {
                    for (int j = 0; j < attinfo.AttributeCount; j++) {
                        if (allopts[i][j] != Double.Epsilon) {
                            allopts[i][j] = LevelValues.ToLevelCode(allopts[i][j], attinfo.GetAttributeLevelValues(j, false));
                        }
                    }
                }

                foreach (ProhibitedCombination c in this.prohibitions) {
                    Dictionary<int, int> viols = new Dictionary<int, int>();
                    List<int>[] matches = new List<int>[c.ConceptCount];
                    for (int i = 0; i < c.ConceptCount; i++) {
                        var conc = c.Concepts[i];
                        matches[i] = new List<int>();
                        for (int j = 0; j < allopts.RowCount(); j++) {
                            bool violates = true;
                            foreach (ProhibitedCombination.AttributeLevelPair pair in conc) {
                                double optval = allopts[j][pair.Attribute - 1];
                                if (pair.Level == 0 && optval != Double.Epsilon) {
                                    violates = false;
                                    break;
                                }
                                else if (pair.Level == -1 && optval == Double.Epsilon) {
                                    violates = false;
                                    break;
                                }
                                else if (pair.Level != 0 && pair.Level != -1 && pair.Level != optval) {
                                    violates = false;
                                    break;
                                }
                            }
                            if (violates) {
                                matches[i].Add(j);
                            }
                        }
                    }
                    // A concept takes a matching row of its own; a row another concept holds is
                    // taken over when that concept can move to another of its rows.
                    Func<int, HashSet<int>, bool> claim = null;
                    claim = (i, tried) => {
                        foreach (int j in matches[i]) {
                            if (tried.Add(j) && (!viols.ContainsKey(j) || claim(viols[j], tried))) {
                                viols[j] = i;
                                return true;
                            }
                        }
                        return false;
                    };
                    // Example of the matching: concept A matches rows {0,1} and concept B matches
                    // {0}. A takes row 0; B then tries row 0, A moves to row 1, and B keeps row 0,
                    // so two rows are held and the prohibition applies. If both matched only row
                    // 0, only one concept could be placed.
                    for (int i = 0; i < c.ConceptCount; i++) {
                        claim(i, new HashSet<int>());
                    }
                    // viols maps each held row to one concept, and each placed concept holds
                    // exactly one row, so its count is the number of concepts placed.
                    if (viols.Count == c.ConceptCount) {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// A prohibition counts here when every concept matches at least one row; unlike
            /// IsProhibitedImpl, two concepts may match the same row. All rows that matched any
            /// concept of such a prohibition are returned, distinct and ascending. A prohibition
            /// with a concept that matches no row adds nothing.
            /// </summary>
            IEnumerable<int> AnyProhibitedImpl(double[][] options) {
                double[][] allopts = options.Copy();
                for (int i = 0; i < allopts.RowCount(); i++) {
                    for (int j = 0; j < attinfo.AttributeCount; j++) {
                        if (allopts[i][j] != Double.Epsilon) {
                            allopts[i][j] = LevelValues.ToLevelCode(allopts[i][j], attinfo.GetAttributeLevelValues(j, false));
                        }
                    }
                }

                List<int> indices = new List<int>();

                foreach (ProhibitedCombination c in this.prohibitions) {
                    bool[] contains = new bool[c.ConceptCount];
                    List<int> localindices = new List<int>();
                    for (int i = 0; i < c.ConceptCount; i++) {
                        var conc = c.Concepts[i];
                        for (int j = 0; j < allopts.RowCount(); j++) {
                            bool any = true;
                            foreach (ProhibitedCombination.AttributeLevelPair pair in conc) {
                                double optval = allopts[j][pair.Attribute - 1];
                                if (pair.Level == 0 && optval != Double.Epsilon) {
                                    any = false;
                                    break;
                                }
                                else if (pair.Level == -1 && optval == Double.Epsilon) {
                                    any = false;
                                    break;
                                }
                                else if (pair.Level != 0 && pair.Level != -1 && pair.Level != optval) {
                                    any = false;
                                    break;
                                }
                            }

                            contains[i] |= any;
                            if (any) {
                                localindices.Add(j);
                            }
                        }
                    }

                    if (contains.All(x => x)) {
                        indices.AddRange(localindices);
                    }
                }

                return indices.Distinct().OrderBy(x => x);
            }
        }
    }
}
