/*
 * A three-tab wizard (introduction, attributes, competitors) that lets the user choose which
 * non-price attributes get willingness-to-pay ranges and how many competitor products to add, then
 * builds a scenario table from those choices. The constructor adds one SelectedAttributeModel per
 * non-price attribute, each selected and set to its first level. Back and Next move
 * SelectedTabIndex, and Finish is enabled only while NumberOfCompetitors passes validation. After
 * the window closes, callers read Success and call CreateOptions, which returns one "My Product"
 * row followed by one row per competitor.
 */
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Attribute = BRASATEC.Data.Conjoint.Attribute;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    public class CreateWtpScenarioViewModel : BindableBase
    {
        /// <summary>
        /// Stays true unless the cancel command runs, so closing through Finish reports success.
        /// </summary>
        public bool Success { get; private set; } = true;
        /// <summary>
        /// Used in CreateOptions to format range bounds and to pick the separator inside the RANGE
        /// formula.
        /// </summary>
        private readonly System.Globalization.CultureInfo _locale;


        private const int MaxTabs = 3;

        /// <summary>
        /// Tab indices for the wizard pages; BackTab and NextTab only move between these three
        /// values.
        /// </summary>
        private const int Introduction = 0;

        private const int Attributes = 1;

        private const int Competitors = 2;

        private int _selectedTabIndex;

        private string _errorText;

        /// <summary>
        /// Held as text so the bound input can contain anything, with CanFinishTab reporting
        /// invalid values; the default gives five competitor rows.
        /// </summary>
        private string _numberOfCompetitors = "5";

        /// <summary>
        /// ObservesProperty re-queries CanExecute when the named property changes, so Back and Next
        /// follow SelectedTabIndex and Finish follows NumberOfCompetitors.
        /// </summary>
        private CreateWtpScenarioViewModel()
        {
            this.BackCommand = new DelegateCommand(this.BackTab, this.CanBackTab).ObservesProperty(() => this.SelectedTabIndex);
            this.NextCommand = new DelegateCommand(this.NextTab, this.CanNextTab).ObservesProperty(() => this.SelectedTabIndex);

            this.FinishCommand = new DelegateCommand<Window>(this.FinishTab, this.CanFinishTab).ObservesProperty(() => this.NumberOfCompetitors);
            this.CancelCommand = new DelegateCommand<Window>(this.CloseWindowCancel);
        }

        /// <summary>
        /// Price attributes are left out of the list because CreateOptions always turns a price
        /// attribute into a range.
        /// </summary>
        public CreateWtpScenarioViewModel(IAttributeTable attributeTable, System.Globalization.CultureInfo locale)
            : this()
        {
            this.EstimateWtpOnAttributes = new ObservableCollection<SelectedAttributeModel>();
            foreach (var attribute in attributeTable.Attributes)
            {
                if (attribute.IsPrice == false)
                {
                    this.EstimateWtpOnAttributes.Add(new SelectedAttributeModel(attribute, true));
                }
            }

            _locale = locale;
        }

        /// <summary>
        /// Every row is an EmptyCopy of one template holding a "Selected" flag, an internal label
        /// key and one key per attribute label, so all rows share the same columns. In the "My
        /// Product" row, price attributes and selected attributes become
        /// "=RANGE(min&lt;separator&gt;max)" and unselected ones are fixed to a level label.
        /// Competitor rows get a range for every attribute.
        /// </summary>
        public DynamicDictionaryCollection CreateOptions(IConjointExerciseInfo exerciseInfo)
        {
            var attributeTable = exerciseInfo.AttributeInfo;

            var collection = new DynamicDictionaryCollection(null);

            var specification = new BindableDynamicDictionary();
            specification["Selected"] = false;
            specification["LABEL@INTERNAL"] = string.Empty;
            for (var a = 0; a < attributeTable.Count; a++)
            {
                specification[attributeTable[a].Label] = string.Empty;
            }

            collection.ItemTemplate = specification;

            var dictionary = collection.ItemTemplate.EmptyCopy();
            dictionary["LABEL@INTERNAL"] = "My Product";

            for (var a = 0; a < attributeTable.Count; a++)
            {
                // Matched by label; price attributes have no model, so selectedModel is null for
                // them and the IsPrice test decides.
                var selectedModel = this.EstimateWtpOnAttributes.FirstOrDefault(c => c.Label == attributeTable[a].Label);
                if (attributeTable[a].IsPrice || selectedModel?.IsSelected == true)
                {
                    var conditionalPriceInfo = exerciseInfo.GetConditionalPriceInfo(a);
                    if (conditionalPriceInfo != null)
                    {
                        var conditionalPriceTable = conditionalPriceInfo.Single(x => x.PriceAttribute == a);
                        // Asks GetTupleMatches with -1 for every participating attribute, keeps
                        // the second item of each match, drops Double.Epsilon values, and then
                        // deduplicates and sorts what remains.
                        var keys = Enumerable.Repeat(-1, conditionalPriceTable.ParticipatingAttributes.Length).ToArray();
                        var matchLevels = conditionalPriceTable.GetTupleMatches(exerciseInfo, keys).Values.Select(x => x.Item2).Except(new[] { Double.Epsilon }).Distinct().OrderBy(x => x).ToArray();

                        // With bounds 10.5 and 20, the en-US locale gives "=RANGE(10.5,20)" and
                        // de-DE gives "=RANGE(10,5;20)", because both the decimal mark and
                        // ListSeparator come from the locale.
                        dictionary[attributeTable[a].Label] = string.Concat(
                            "=RANGE(",
                            matchLevels.Min().ToString(_locale),
                            _locale.TextInfo.ListSeparator,
                            matchLevels.Max().ToString(_locale),
                            ")"
                            );
                    }
                    else
                    {


                        // Without conditional pricing, the bounds are the Values of the first and
                        // last levels in their stored order, not a computed min and max.
                        dictionary[attributeTable[a].Label] = string.Concat(
                            "=RANGE(",
                            attributeTable[a].Levels.FirstOrDefault().Value.ToString(_locale),
                            _locale.TextInfo.ListSeparator,
                            attributeTable[a].Levels.LastOrDefault().Value.ToString(_locale),
                            ")"
                            );
                    }
                }
                else
                {
                    // An unticked attribute is fixed to the label of the level chosen in the UI,
                    // or null if no level is chosen.
                    dictionary[attributeTable[a].Label] = selectedModel?.SelectedLevel?.Label;
                }
            }

            collection.Add(dictionary);

            // For example, "3" adds rows labelled Competitor 1, 2 and 3; CanFinishTab keeps the
            // count at or below 100.
            for (var r = 0; r < NumberOfCompetitors.ToInt32OrDefault(); r++)
            {
                dictionary = collection.ItemTemplate.EmptyCopy();
                dictionary["LABEL@INTERNAL"] = string.Format("Competitor {0}", r + 1);

                // Unlike "My Product", competitor rows ignore the attribute selection and give
                // every attribute its full range.
                for (var a = 0; a < attributeTable.Count; a++)
                {
                    var conditionalPriceInfo = exerciseInfo.GetConditionalPriceInfo(a);
                    if (conditionalPriceInfo != null)
                    {
                        var conditionalPriceTable = conditionalPriceInfo.Single(x => x.PriceAttribute == a);
                        var keys = Enumerable.Repeat(-1, conditionalPriceTable.ParticipatingAttributes.Length).ToArray();
                        var matchLevels = conditionalPriceTable.GetTupleMatches(exerciseInfo, keys).Values.Select(x => x.Item2).Except(new[] { Double.Epsilon }).Distinct().OrderBy(x => x).ToArray();

                        dictionary[attributeTable[a].Label] = string.Concat(
                            "=RANGE(",
                            matchLevels.Min().ToString(_locale),
                            _locale.TextInfo.ListSeparator,
                            matchLevels.Max().ToString(_locale),
                            ")"
                            );

                    }
                    else
                        dictionary[attributeTable[a].Label] = string.Concat(
                            "=RANGE(",
                            attributeTable[a].Levels.FirstOrDefault().Value.ToString(_locale),
                            _locale.TextInfo.ListSeparator,
                            attributeTable[a].Levels.LastOrDefault().Value.ToString(_locale),
                            ")"
                            );
                }

                collection.Add(dictionary);
            }

            return collection;
        }

        public int SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }
            set
            {
                SetProperty(ref _selectedTabIndex, value);
            }
        }

        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            private set
            {
                SetProperty(ref _errorText, value);
            }
        }

        public ObservableCollection<SelectedAttributeModel> EstimateWtpOnAttributes { get; set; }

        public string NumberOfCompetitors
        {
            get
            {
                return _numberOfCompetitors;
            }
            set
            {
                SetProperty(ref _numberOfCompetitors, value);
            }
        }

        /// <summary>
        /// Pairs an attribute with its checkbox state and the level used when it is not estimated;
        /// the level starts at the first one, or null if the attribute has none.
        /// </summary>
        public class SelectedAttributeModel
        {
            public SelectedAttributeModel(Attribute attribute, bool isSelected)
            {
                _attribute = attribute;
                this.IsSelected = isSelected;
                this.SelectedLevel = Levels.FirstOrDefault();
            }

            private readonly Attribute _attribute;

            public bool IsSelected { get; set; }

            public AttributeLevel SelectedLevel { get; set; }

            public string Label => _attribute.Label;

            public IList<AttributeLevel> Levels => _attribute.Levels;
        }

        #region Commands

        public DelegateCommand BackCommand { get; private set; }

        /// <summary>
        /// On the Introduction tab nothing happens, and CanBackTab already disables the command
        /// there.
        /// </summary>
        private void BackTab()
        {
            switch (this.SelectedTabIndex)
            {
                case Attributes:
                    this.SelectedTabIndex = Introduction;
                    break;
                case Competitors:
                    this.SelectedTabIndex = Attributes;
                    break;
            }
        }

        private bool CanBackTab()
        {
            return this.SelectedTabIndex > Introduction;
        }

        public DelegateCommand NextCommand { get; private set; }

        /// <summary>
        /// Stops at Competitors; CanNextTab disables the command on that last tab.
        /// </summary>
        private void NextTab()
        {
            switch (this.SelectedTabIndex)
            {
                case Introduction:
                    this.SelectedTabIndex = Attributes;
                    break;
                case Attributes:
                    this.SelectedTabIndex = Competitors;
                    break;
            }
        }

        private bool CanNextTab()
        {
            return this.SelectedTabIndex < Competitors;
        }

        public DelegateCommand<Window> FinishCommand { get; private set; }

        /// <summary>
        /// Sets ErrorText as a side effect each time CanExecute is queried. "abc" fails the first
        /// check, "150" fails the second, and "42" clears ErrorText and enables Finish. Only the
        /// upper bound of 100 is tested here.
        /// </summary>
        public bool CanFinishTab(Window window)
        {

            if (string.IsNullOrWhiteSpace(NumberOfCompetitors) || !this.NumberOfCompetitors.IsInteger())
            {
                this.ErrorText = "Number of Competitors must be a value between 0 and 100";
                return false;
            }

            if (this.NumberOfCompetitors.ToInt32OrDefault() > 100)
            {
                this.ErrorText = "Number of Competitors must be a value between 0 and 100";
                return false;
            }

            this.ErrorText = string.Empty;
            return true;
        }

        /// <summary>
        /// Closes without changing Success, so it stays true.
        /// </summary>
        public void FinishTab(Window window)
        {
            window?.Close();
        }

        public DelegateCommand<Window> CancelCommand { get; private set; }

        /// <summary>
        /// Marks the wizard as cancelled before closing, so the caller can skip CreateOptions.
        /// </summary>
        public void CloseWindowCancel(Window window)
        {
            this.Success = false;
            window?.Close();
        }

        #endregion
    }
}
