/*
 * Turns a conditional price table into editable grid rows, checks them, and writes them back as
 * parallel arrays. Each row is a bindable dictionary holding one cell per participating attribute,
 * keyed by that attribute's label, plus four internal keys for display text, value, selection and
 * a hidden flag. Both public constructors order the participating attributes with the price
 * attribute last, then build the rows and hook every row so any edit sets IsDirty. One constructor
 * builds rows from a stored table; the other enumerates every level combination. CheckForErrors
 * returns the first problem as a message, or null. ToModel turns level labels back into level
 * numbers, with 0 meaning "N/A", and stores blank values as double.Epsilon, the same marker the
 * stored-table constructor reads back as an empty cell.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Application;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    using Analysis.Simulation.Conjoint.Core;

    class ConditionalPricingTableViewModel : Prism.Mvvm.BindableBase
    {
        private readonly ConditionalPricingViewModel _conditionalpricingvm;

        /// <summary>
        /// Keys for the columns that are not attributes; they share each row dictionary with the
        /// attribute-label keys.
        /// </summary>
        public const string DisplayTextInternalLabel = "DISPLAYTEXT@INTERNAL";
        public const string ValueInternalLabel = "VALUE@INTERNAL";
        public const string SelectedInternalLabel = "SELECTED@INTERNAL";
        public const string AltSpecInternalLabel = "ALTSPEC@INTERNAL";

        private ObservableCollection<BindableDynamicDictionary> _conditionalpricerows;
        private bool _isdirty = false;
        private bool _isincluded = true;

        /// <summary>
        /// The parent view model's Exercise supplies the attribute table used by every label
        /// lookup, row count and level search below.
        /// </summary>
        private ConditionalPricingTableViewModel(
            ConditionalPricingViewModel conditionalpricingvm)
        {
            _conditionalpricingvm = conditionalpricingvm;
        }

        public ConditionalPricingTableViewModel(
            ConditionalPricingViewModel conditionalpricingvm,
            ConditionalPriceTable table,
            bool isreadonly,
            string tablename)
            : this(conditionalpricingvm)
        {
            PricingTableName = tablename;
            PriceAttributeIdx = table.PriceAttribute;
            // Must be set before the rows are built, because tuple position i maps to
            // ParticipatingAttributeIndices[i]. For example, participating {5, 2, 3} with price
            // attribute 3 becomes [2, 5, 3].
            ParticipatingAttributeIndices = SortParticipatingAtts(table.ParticipatingAttributes, table.PriceAttribute).ToArray();
            // Because _isincluded starts as true, loading a disabled table changes the value and
            // sets IsDirty during construction.
            IsIncluded = table.Enabled;
            IsReadOnly = isreadonly;
            // The constraints manager decides, per tuple, whether the row is flagged as hidden
            // (AltSpec).
            ConditionalPriceRows = CreatePriceRows(table, CPDesignConstraintsManager.Create(conditionalpricingvm.Exercise, ParticipatingAttributeIndices));
            // Hooks are added after the rows exist, so filling the rows above does not set
            // IsDirty.
            AddEventsToPriceRows();
        }

        public ConditionalPricingTableViewModel(
            NewConditionalPricingTableViewModel newConditionalPricingTableViewModel,
            string tableName
        )
            : this(newConditionalPricingTableViewModel.ConditionalPricingVM)
        {
            PricingTableName = tableName;
            PriceAttributeIdx = newConditionalPricingTableViewModel.PriceAttributeIdx;
            ParticipatingAttributeIndices = SortParticipatingAtts(newConditionalPricingTableViewModel.ParticipatingAttributeIndices, newConditionalPricingTableViewModel.PriceAttributeIdx).ToArray();
            IsIncluded = true;
            // A new table has no stored tuples, so its rows come from every level combination,
            // with blank text and values.
            ConditionalPriceRows = CreatePriceRows(CPDesignConstraintsManager.Create(newConditionalPricingTableViewModel.ConditionalPricingVM.Exercise, ParticipatingAttributeIndices));
            AddEventsToPriceRows();
            IsNewTable = true;
        }

        private void AddEventsToPriceRows()
        {
            foreach (var v in ConditionalPriceRows)
            {
                v.ValueChanged += (o, e) =>
                {
                    // The object casts make this a reference comparison, so a new string with the
                    // same text as the old one still sets IsDirty.
                    if ((object)e.NewValue != (object)e.OldValue)
                        IsDirty = true;
                };
            }
        }

        public bool IsReadOnly
        {
            get; private set;
        }
        public string PricingTableName
        {
            get; private set;
        }
        public int PriceAttributeIdx
        {
            get; private set;
        }
        public int[] ParticipatingAttributeIndices
        {
            get; private set;
        }
        public bool IsIncluded
        {
            get
            {
                return _isincluded;
            }

            set
            {
                // Only a real change sets IsDirty, but PropertyChanged is raised on every
                // assignment.
                if (value != _isincluded)
                {
                    _isincluded = value;
                    IsDirty = true;
                }

                RaisePropertyChanged("IsIncluded");
            }
        }
        public ObservableCollection<BindableDynamicDictionary> ConditionalPriceRows
        {
            get
            {
                return _conditionalpricerows;
            }

            set
            {
                _conditionalpricerows = value;
                RaisePropertyChanged("ConditionalPriceRows");
            }
        }

        public event EventHandler IsDirtyChanged;
        public bool IsDirty
        {
            get
            {
                return _isdirty;
            }

            internal set
            {
                // No equality check here: every assignment, including false, raises
                // PropertyChanged and IsDirtyChanged.
                _isdirty = value;
                RaisePropertyChanged("IsDirty");
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public bool IsNewTable
        {
            get; private set;
        }

        /// <summary>
        /// The checks run in a fixed order: blank included table, row count, then per-row ordering
        /// and pairing. The first failure ends the method.
        /// </summary>
        public string CheckForErrors()
        {
            if (IsIncluded)
            {
                // This is true only when no row has a non-blank value, so one filled value is
                // enough to pass this check.
                bool containsEmpties = ConditionalPriceRows.All(v => !v.ContainsKey(ValueInternalLabel) ||
                    string.IsNullOrWhiteSpace(v[ValueInternalLabel] as string));

                if (containsEmpties)
                    return "Table '" + PricingTableName + "' must contain values if included.";
            }

            // Each attribute contributes its level count plus one for "N/A". For example,
            // attributes with 3 and 4 levels give 4 * 5 = 20 rows.
            int expectedNumRows = ParticipatingAttributeIndices
                .Select(a => _conditionalpricingvm.Exercise.AttributeInfo[a].Count + 1)
                .Aggregate((acc, val) => acc * val);

            if (ConditionalPriceRows.Count() != expectedNumRows)
                return "Table '" + PricingTableName + "' does not have the expected number of rows.";

            int numLevels = _conditionalpricingvm.Exercise.AttributeInfo[PriceAttributeIdx].Count;
            var priceAttLabel = _conditionalpricingvm.Exercise.AttributeInfo[PriceAttributeIdx].Label;
            var firstPriceLevelLabel = _conditionalpricingvm.Exercise.AttributeInfo[PriceAttributeIdx][0].Label;
            // Counts only visible rows, so the row numbers in the messages match what the user
            // sees, starting at 1.
            int rowCountWithoutAltSpecs = 0;

            for (int rowIdx = 0; rowIdx < ConditionalPriceRows.Count(); ++rowIdx)
            {
                var row = ConditionalPriceRows[rowIdx];
                bool isAltSpec = (bool)row[AltSpecInternalLabel];

                if (!isAltSpec)
                    rowCountWithoutAltSpecs += 1;

                // Rows whose price level is "N/A" skip both the ordering check and the pairing
                // check.
                if (row[priceAttLabel] as string == "N/A")
                    continue;

                // A visible row at the first price level starts a group: the numLevels rows from
                // here are checked together, and any hidden rows among them are left out of the
                // check. For example, values "1","2","3" pass and "1","3","2" fail.
                if (row[priceAttLabel] as string == firstPriceLevelLabel && !isAltSpec)
                {
                    var valuesForCurrentTupleWithoutAltSpec = new List<string>();

                    for (int i = rowIdx; i < rowIdx + numLevels; ++i)
                    {
                        if (!(bool)ConditionalPriceRows[i][AltSpecInternalLabel])
                            valuesForCurrentTupleWithoutAltSpec.Add(ConditionalPriceRows[i][ValueInternalLabel] as string);
                    }

                    if (!ValuesDescendingOrAscendingOrBlank(valuesForCurrentTupleWithoutAltSpec))
                        return $"Table '{PricingTableName}' must have ascending, descending, or all blank values in the Value column for rows {rowCountWithoutAltSpecs}-{rowCountWithoutAltSpecs + numLevels - 1}.";
                }

                // Row condition: display or value has content, but the other is empty string or whitespace
                if (!isAltSpec)
                {
                    var displayText = row[DisplayTextInternalLabel] as string;
                    var value = row[ValueInternalLabel] as string;

                    // The XOR is true when exactly one of the two cells is blank. Both filled or
                    // both blank is accepted.
                    if (string.IsNullOrWhiteSpace(displayText) ^ string.IsNullOrWhiteSpace(value))
                        return $"Table '{PricingTableName}' must have values in both the Displayed Text and Value columns in row {rowCountWithoutAltSpecs}.";
                }
            }

            return null;
        }

        private bool ValuesDescendingOrAscendingOrBlank(IEnumerable<string> values)
        {
            // Only null or empty strings count as blank. A whitespace-only value fails TryParse
            // below and makes the whole set fail, as does a set that mixes blanks with numbers.
            if (values.All(string.IsNullOrEmpty))
                return true;

            bool allAreAscending = true;
            // The first pass requires each value to be strictly greater than the last; the second
            // pass checks strictly decreasing values. Equal neighbours fail both passes.
            double lastValue = double.MinValue;

            foreach (var v in values)
            {
                // Parsing uses the application's current culture and accepts any number style.
                if (!double.TryParse(v, NumberStyles.Any, GlobalApplicationProperties.AppSettings.CurrentCulture, out var parsedV))
                    return false;

                if (parsedV > lastValue)
                    lastValue = parsedV;
                else
                {
                    allAreAscending = false;
                    break;
                }
            }

            if (allAreAscending)
                return true;

            bool allAreDescending = true;
            // The descending pass starts again from the first value, beginning at double.MaxValue.
            lastValue = double.MaxValue;

            foreach (var v in values)
            {
                if (!double.TryParse(v, NumberStyles.Any, GlobalApplicationProperties.AppSettings.CurrentCulture, out var parsedV))
                    return false;

                if (parsedV < lastValue)
                    lastValue = parsedV;
                else
                {
                    allAreDescending = false;
                    break;
                }
            }

            return allAreDescending;
        }

        private IAttributeTable AttributeInfo
        {
            get
            {
                return _conditionalpricingvm.Exercise.AttributeInfo;
            }
        }
        /// <summary>
        /// Except also removes duplicates. The price attribute is appended even if it was not in
        /// the input list.
        /// </summary>
        private IEnumerable<int> SortParticipatingAtts(IEnumerable<int> participatingatts, int priceatt)
        {
            List<int> sorted = participatingatts.Except(new[] { priceatt }).OrderBy(x => x).ToList();
            sorted.Add(priceatt);
            return sorted;
        }
        private DynamicDictionaryCollection CreatePriceRows(ConditionalPriceTable table, CPDesignConstraintsManager designConstraintsMgr)
        {
            var tuples = table.Tuples.ToArray();
            var labels = table.Values.Select(x => x.Item1).ToArray();
            var values = table.Values.Select(x => x.Item2).ToArray();

            // Tuples, labels and values are parallel arrays and must have equal lengths, and each
            // tuple must have one entry per participating attribute. Only the first tuple's width
            // is checked.
            if (tuples.Length != labels.Length || tuples.Length != values.Length ||
                tuples.Length != 0 && 
                tuples[0].Length != ParticipatingAttributeIndices.Count())
            {
                throw new Exception("The conditional pricing information is corrupted.");
            }

            var priceRows = new DynamicDictionaryCollection(null);

            for (int m = 0; m < tuples.Length; ++m)
            {
                var tuple = tuples[m];
                var newRowDictionary = new BindableDynamicDictionary();

                for (int i = 0; i < tuple.Length; ++i)
                {
                    // Tuple entries are 1-based level numbers, with 0 meaning "N/A". For example,
                    // tuple [0, 2] gives "N/A" and the label of the second attribute's level at
                    // index 1.
                    newRowDictionary[AttributeInfo[ParticipatingAttributeIndices[i]].Label] = tuple[i] == 0 ? "N/A" : AttributeInfo[ParticipatingAttributeIndices[i]][tuple[i] - 1].Label;
                }

                newRowDictionary[DisplayTextInternalLabel] = labels[m] ?? string.Empty;
                // double.Epsilon marks a blank value, matching what ToModel writes for blank or
                // non-numeric input. Any other value is written as text in the application
                // culture.
                newRowDictionary[ValueInternalLabel] = values[m] == double.Epsilon ? string.Empty : values[m].NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture);
                newRowDictionary[SelectedInternalLabel] = false;
                // The hidden flag comes from the raw tuple, before its entries are turned into
                // labels.
                newRowDictionary[AltSpecInternalLabel] = designConstraintsMgr.HideRow(tuple);
                priceRows.Add(newRowDictionary);
            }

            return priceRows;
        }

        private DynamicDictionaryCollection CreatePriceRows(CPDesignConstraintsManager designConstraintsMgr)
        {
            // The extra level per attribute is the 0 ("N/A") entry in each combination.
            List<int> levelCounts = new List<int>();

            foreach (int p in ParticipatingAttributeIndices)
                levelCounts.Add(AttributeInfo[p].Count + 1);

            var combinationEnumerator = CombinationEnumerator<int>.Create(levelCounts.ToArray());

            var priceRows = new DynamicDictionaryCollection(null);

            foreach (var combination in combinationEnumerator.GetCombinations())
            {
                var newRowDictionary = new BindableDynamicDictionary();
                for (int i = 0; i < combination.Length; ++i)
                    newRowDictionary[AttributeInfo[ParticipatingAttributeIndices[i]].Label] = combination[i] == 0 ? "N/A" : AttributeInfo[ParticipatingAttributeIndices[i]][combination[i] - 1].Label;
                newRowDictionary[DisplayTextInternalLabel] = string.Empty;
                newRowDictionary[ValueInternalLabel] = string.Empty;
                newRowDictionary[SelectedInternalLabel] = false;
                newRowDictionary[AltSpecInternalLabel] = designConstraintsMgr.HideRow(combination);
                priceRows.Add(newRowDictionary);
            }

            return priceRows;
        }
        /// <summary>
        /// Produces one entry per row, in row order, in three parallel arrays that mirror what the
        /// stored-table constructor reads.
        /// </summary>
        internal void ToModel(out int[][] tuples, out string[] labels, out double[] values)
        {
            var numRows = ConditionalPriceRows.Count;
            var numAtts = ParticipatingAttributeIndices.Count();

            List<string> participatingAttributeLabels = new List<string>();
            foreach (int i in ParticipatingAttributeIndices)
                participatingAttributeLabels.Add(AttributeInfo[i].Label);

            tuples = new int[numRows][];
            labels = new string[numRows];
            values = new double[numRows];

            for (int rowIdx = 0; rowIdx < numRows; ++rowIdx)
            {
                var row = ConditionalPriceRows[rowIdx];
                int[] tuple = new int[numAtts];

                for (int attIdx = 0; attIdx < numAtts; ++attIdx)
                    tuple[attIdx] = FindLevelIdx(row[participatingAttributeLabels[attIdx]].ToString(), ParticipatingAttributeIndices[attIdx]);

                tuples[rowIdx] = tuple;

                // It is important to retain empty strings in the model, as opposed to
                // replacing them with one space.
                var label = row[DisplayTextInternalLabel] as string;
                // A null label is stored as an empty string.
                labels[rowIdx] = label ?? string.Empty;

                var value = row[ValueInternalLabel] as string;
                // Values are parsed with the parent's Locale, not the application culture used in
                // validation. A blank or non-numeric value is stored as double.Epsilon.
                if (!string.IsNullOrWhiteSpace(value) && value.IsNumber(_conditionalpricingvm.Locale, true))
                    values[rowIdx] = double.Parse(value, NumberStyles.Any, _conditionalpricingvm.Locale);
                else
                    values[rowIdx] = double.Epsilon;
            }
        }

        /// <summary>
        /// Returns the 1-based number of the first level whose label matches exactly, or 0 if none
        /// matches.
        /// </summary>
        private int FindLevelIdx(string levellabel, int att)
        {
            for (int i = 0; i < AttributeInfo[att].Count; ++i)
                if (AttributeInfo[att][i].Label == levellabel)
                    return i + 1; // careful-zero is none

            return 0;
        }
    }
}
