/*
 * Builds and holds one editable pricing table for a conjoint exercise, where each row pairs a
 * combination of attribute levels with a cost, price or base price cell. There are three
 * factories. CreateNew fills rows from every level combination, FromModel loads rows from a stored
 * table, and CreateBasePrice lists one attribute's levels with their values. CreateNew and
 * FromModel hook the row collection so that edits to the cost or price cell set IsDirty, and
 * IsDirtyChanged then forwards dirtiness to the owning pricing view model. ToTuples turns rows
 * back into arrays of 1-based level indices, with -1 standing for N/A.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using BRASATEC.Application;
using BRASATEC.Analysis.Simulation;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    class PricingInfoTableViewModel : BindableBase
    {
        /// <summary>
        /// Internal column keys for the value cell. They sit in the same row dictionaries as the
        /// attribute-label columns, so they must not collide with a label.
        /// </summary>
        public const string DefaultCostColumnKey = "COST@INTERNAL";
        public const string DefaultPriceColumnKey = "PRICE@INTERNAL";
        public const string DefaultBasePriceColumnKey = "BASEPRICE@INTERNAL";

        /// <summary>
        /// Cost tables have no price attribute (-1) and IncrementalPrice tables have one. Only
        /// CreateBasePrice sets BasePrice.
        /// </summary>
        public enum PricingTableVMType
        {
            Cost,
            IncrementalPrice,
            BasePrice = 10
        }

        private readonly IConjointExerciseInfo _exercise;

        private string _label;
        private PricingTableVMType _type;
        /// <summary>
        /// 0-based indices into the exercise's AttributeInfo. Their order fixes the column order in
        /// rows and the position order in tuples.
        /// </summary>
        private int[] _participatingattributes;
        /// <summary>
        /// -1 means no price attribute, which PriceAttributeLabel turns into an empty label.
        /// </summary>
        private int _priceattribute;
        private DynamicDictionaryCollection _tuplerows;
        private bool _isdirty;

        /// <summary>
        /// Private, so instances only come from the factories below. The label and price attribute
        /// hold neutral values until a factory sets them.
        /// </summary>
        private PricingInfoTableViewModel(PricingInfoViewModel pricinginfovm, IConjointExerciseInfo exercise)
        {
            _exercise = exercise;
            _label = string.Empty;
            _priceattribute = -1;
        }

        public static PricingInfoTableViewModel CreateNew(PricingInfoViewModel pricinginfovm, IConjointExerciseInfo exercise, string label, int priceattribute, params int[] participatingattindices)
        {
            // The type follows from priceattribute: -1 gives Cost and any other value gives
            // IncrementalPrice. ToArray keeps the stored array separate from the caller's params
            // array.
            var vm = new PricingInfoTableViewModel(pricinginfovm, exercise)
            {
                Label = label,
                Type = priceattribute == -1 ? PricingTableVMType.Cost : PricingTableVMType.IncrementalPrice,
                PriceAttribute = priceattribute,
                ParticipatingAttributes = participatingattindices.ToArray()
            };
            var count = vm.ParticipatingAttributes.Count();
            var atts = vm.ParticipatingAttributes.Select(a => exercise.AttributeInfo[a].Label).ToArray();
            // Template row with one column per attribute label plus the value column. Every data
            // row is made from it through EmptyCopy.
            var columns = new BindableDynamicDictionary();
            foreach (var att in atts)
                columns[att] = string.Empty;
            var pricecolumnkey = vm.Type == PricingTableVMType.Cost ? DefaultCostColumnKey : DefaultPriceColumnKey;
            columns[pricecolumnkey] = string.Empty;
            vm.TupleRows = new DynamicDictionaryCollection(columns);
            // Only changes to the cost or price cell mark the table dirty, and only when the old
            // and new values are different references. Edits to attribute cells or to Selected
            // leave IsDirty alone.
            vm.TupleRows.DictionaryValueChanged += (sender, e) =>
            {
                if (e.Key == DefaultCostColumnKey || e.Key == DefaultPriceColumnKey)
                {
                    if (!ReferenceEquals(e.OldValue, e.NewValue))
                        vm.IsDirty = true;
                }
            };

            // Level labels per participating attribute, in the same order as atts.
            var levels = vm.ParticipatingAttributes.Select(a => exercise.AttributeInfo[a].GetLevelLabels().ToArray()).ToArray();
            var cells = GetAltSpecConditionalAttributes(exercise);
            for (int i = 0; i < levels.Length; ++i)
            {
                var actualatt = vm.ParticipatingAttributes[i];
                // An attribute that is conditional under an alternative-specific rule gets a
                // leading N/A level, so its absence also gets rows. For example, levels A,B become
                // N/A,A,B.
                if (cells.Contains(actualatt))
                {
                    var list = levels[i].ToList();
                    list.Insert(0, @"N/A");
                    levels[i] = list.ToArray();
                }
            }
            // combo[i] follows the order of levels, so it lands in the column atts[i].
            var combos = CombinationEnumerator<string>.Create(levels);
            foreach (var combo in combos.GetCombinations())
            {
                var row = columns.EmptyCopy();
                for (int i = 0; i < count; ++i)
                    row[atts[i]] = combo[i];

                row[pricecolumnkey] = string.Empty;
                // Selected is not in the template and is added to each row, starting unselected.
                row[@"Selected"] = false;
                vm.TupleRows.Add(row);
            }

            // Hooked after the rows are built. The |= means a table can set the owning view model
            // dirty but can never clear it.
            vm.IsDirtyChanged += (sender, e) =>
            {
                pricinginfovm.IsDirty |= e.IsDirty;
            };

            return vm;
        }

        /// <summary>
        /// <para>This gets all of the attributes that are conditional under alternative specific rules.</para>
        /// <para>The rules are 1 based; the returned indices are 0 based.</para>
        /// </summary>
        private static int[] GetAltSpecConditionalAttributes(IConjointExerciseInfo exercise)
        {
            // A set, so attributes named by several rules, or by both constraint sources, appear
            // once.
            var levelset = new HashSet<int>();
            if (exercise.ReadOnlyDesignConstraintInfo != null && exercise.ReadOnlyDesignConstraintInfo.AlternativeSpecificRuleInfo != null)
            {
                foreach (var rule in exercise.ReadOnlyDesignConstraintInfo.AlternativeSpecificRuleInfo)
                {
                    foreach (var sets in rule.ConditionalAttsByLevel.Values)
                    {
                        levelset.UnionWith(sets);
                    }
                }
            }
            if (exercise.DesignConstraintInfo != null && exercise.DesignConstraintInfo.AlternativeSpecificRuleInfo != null)
            {
                foreach (var rule in exercise.DesignConstraintInfo.AlternativeSpecificRuleInfo)
                {
                    foreach (var sets in rule.ConditionalAttsByLevel.Values)
                    {
                        levelset.UnionWith(sets);
                    }
                }
            }
            // Rules list 1-based attribute numbers. For example, sets {2,3} and {3} become the
            // sorted indices {1,2}.
            return levelset.Select(x => x - 1).OrderBy(x => x).ToArray();
        }

        public static PricingInfoTableViewModel FromModel(IPricingTable table, PricingInfoViewModel pricinginfovm, IConjointExerciseInfo exercise)
        {
            PricingInfoTableViewModel vm = new PricingInfoTableViewModel(pricinginfovm, exercise)
            {
                Label = table.Label
            };

            // An unknown stored type only asserts in debug builds. _type then keeps its default,
            // which is Cost, so the value column becomes the cost key.
            switch (table.Type)
            {
                case PricingTableType.Cost:
                    vm.Type = PricingTableVMType.Cost;
                    break;
                case PricingTableType.IncrementalPrice:
                    vm.Type = PricingTableVMType.IncrementalPrice;
                    break;
                default:
                    Debug.Assert(false);
                    break;
            }
            vm.PriceAttribute = table.PriceAttribute;
            vm.ParticipatingAttributes = table.ParticipatingAttributes.Copy();

            var atts = vm.ParticipatingAttributes.Select(a => exercise.AttributeInfo[a].Label).ToArray();
            var columns = new BindableDynamicDictionary();
            foreach (var att in atts)
                columns[att] = string.Empty;
            var pricecolumnkey = vm.Type == PricingTableVMType.Cost ? DefaultCostColumnKey : DefaultPriceColumnKey;
            columns[pricecolumnkey] = string.Empty;
            vm.TupleRows = new DynamicDictionaryCollection(columns);
            vm.TupleRows.DictionaryValueChanged += (sender, e) =>
            {
                if (e.Key == DefaultCostColumnKey || e.Key == DefaultPriceColumnKey)
                {
                    if (!ReferenceEquals(e.OldValue, e.NewValue))
                        vm.IsDirty = true;
                }
            };
            // Each stored tuple holds 1-based level indices with -1 for N/A. For example, {2,-1}
            // gives the first attribute's second level label and "N/A" for the second attribute.
            for (int i = 0; i < table.TupleCount; ++i)
            {
                var tuple = table.GetTuple(i);
                var row = columns.EmptyCopy();
                for (int j = 0; j < tuple.Length; ++j)
                {
                    if (tuple[j] == -1)
                        row[exercise.AttributeInfo[vm.ParticipatingAttributes[j]].Label] = "N/A";
                    else
                        row[exercise.AttributeInfo[vm.ParticipatingAttributes[j]].Label] = exercise.AttributeInfo[vm.ParticipatingAttributes[j]][tuple[j] - 1].Label;
                }
                // The stored value goes into the value cell as returned, without formatting.
                var value = table.GetValue(tuple);
                row[pricecolumnkey] = value;
                row[@"Selected"] = false;
                vm.TupleRows.Add(row);
            }

            // As in CreateNew, a table going dirty marks the pricing setup dirty.
            vm.IsDirtyChanged += (sender, e) =>
            {
                pricinginfovm.IsDirty |= e.IsDirty;
            };
            return vm;
        }

        /// <summary>
        /// Builds a single-attribute table with one row per level of att, showing each level's own
        /// Value as text. It attaches no dirty tracking, so edits here raise neither IsDirty nor
        /// IsDirtyChanged.
        /// </summary>
        internal static PricingInfoTableViewModel CreateBasePrice(PricingInfoViewModel pricinginfovm, IConjointExerciseInfo exercise, int att)
        {
            var vm = new PricingInfoTableViewModel(pricinginfovm, exercise);
            var label = exercise.AttributeInfo[att].Label;
            // The suffix keeps the table label apart from the attribute's own label.
            vm.Label = label + @" [Base]";
            vm.Type = PricingTableVMType.BasePrice;
            vm.PriceAttribute = att;
            vm.ParticipatingAttributes = new[] { att };

            var columns = new BindableDynamicDictionary();
            columns[label] = string.Empty;
            columns[DefaultBasePriceColumnKey] = string.Empty;
            vm.TupleRows = new DynamicDictionaryCollection(columns);
            for (int i = 0; i < exercise.AttributeInfo[att].Count; ++i)
            {
                var row = columns.EmptyCopy();
                row[label] = exercise.AttributeInfo[att][i].Label;
                row[DefaultBasePriceColumnKey] = exercise.AttributeInfo[att][i].Value.ToString();
                row[@"Selected"] = false;
                vm.TupleRows.Add(row);
            }
            return vm;
        }

        /// <summary>
        /// Inverse of the row building in CreateNew and FromModel. Each row's attribute cells are
        /// matched by label to their level position plus one, and an unmatched cell, expected to be
        /// N/A, becomes -1. Dictionary keys are int arrays compared by reference, so every row adds
        /// its own entry and a lookup with a new array never matches.
        /// </summary>
        internal IDictionary<int[], string> ToTuples(string columnkey)
        {
            var retval = new Dictionary<int[], string>();
            var columnnames = ParticipatingAttributes.Select(a => _exercise.AttributeInfo[a].Label).ToArray();
            var levels = ParticipatingAttributes.Select(a => _exercise.AttributeInfo[a].GetLevelLabels().ToArray()).ToArray();
            foreach (BindableDynamicDictionary obj in TupleRows)
            {
                var indices = new int[ParticipatingAttributes.Length];
                for (var i = 0; i < ParticipatingAttributes.Length; ++i)
                {
                    var att = ParticipatingAttributes[i];
                    var lev = obj[columnnames[i]] as string;
                    // A cell holding the second level's label gives index 1 here, which is stored
                    // as 2.
                    var index = levels[i].IndexOf(s => s == lev);
                    if (index == -1)
                    {
                        Debug.Assert(lev == @"N/A");
                        indices[i] = -1;
                    }
                    else
                        indices[i] = index + 1;
                }
                // columnkey picks which cell becomes the value, and a cell that is not a string
                // yields null through as.
                retval[indices] = obj[columnkey] as string;
            }
            return retval;
        }

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                // Notifies only on a real change.
                if (value != _label)
                {
                    _label = value;
                    RaisePropertyChanged(nameof(Label));
                }
            }
        }
        public PricingTableVMType Type
        {
            get
            {
                return _type;
            }
            set
            {
                // Notifies on every set. CostTextVisibility is also raised because it is derived
                // from Type.
                _type = value;
                RaisePropertyChanged(nameof(Type));
                RaisePropertyChanged(nameof(CostTextVisibility));
            }
        }
        public Visibility CostTextVisibility
        {
            get
            {
                return (Type == PricingTableVMType.Cost) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility PriceTextVisibility
        {
            get
            {
                return (Type == PricingTableVMType.IncrementalPrice) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public int[] ParticipatingAttributes
        {
            get
            {
                return _participatingattributes;
            }
            set
            {
                _participatingattributes = value;
                RaisePropertyChanged(nameof(ParticipatingAttributes));
            }
        }

        /// <summary>
        /// Number of participating attributes, or 0 before they are set.
        /// </summary>
        public int Count
        {
            get
            {
                if (_participatingattributes == null)
                    return 0;
                return _participatingattributes.Count();
            }
        }
        public int PriceAttribute
        {
            get
            {
                return _priceattribute;
            }
            set
            {
                _priceattribute = value;
                RaisePropertyChanged(nameof(PriceAttribute));
            }
        }
        public string PriceAttributeLabel
        {
            get
            {
                // -1 has no attribute to look up, so an empty label is shown.
                if (PriceAttribute == -1)
                    return string.Empty;
                return _exercise.AttributeInfo[PriceAttribute].Label;
            }
        }
        public DynamicDictionaryCollection TupleRows
        {
            get
            {
                return _tuplerows;
            }
            set
            {
                _tuplerows = value;
                RaisePropertyChanged(nameof(TupleRows));
            }
        }

        /// <summary>
        /// <para>This event is raised whenever <see cref="IsDirty"/> is changed.</para>
        /// </summary>
        public event DirtyEventHandler IsDirtyChanged;
        /// <summary>
        /// <para>Whether this has been changed since it was last saved or loaded.</para>
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isdirty;
            }
            // Internal, so only code in this assembly sets dirtiness. Every set raises both
            // notifications, even when the value is unchanged.
            internal set
            {
                _isdirty = value;
                RaisePropertyChanged(nameof(IsDirty));
                // Listeners such as the factories' handlers receive the new state as Dirty or
                // NotDirty.
                IsDirtyChanged?.Invoke(this, _isdirty ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty);
            }
        }
    }
}
