/*
 * Edits a custom initial population: a list of solutions, each a grid of scenario products by
 * attributes in which only the product/attribute cells holding a range are editable. Create builds
 * a master template from the scenario, with fixed values filled in and searchable cells left
 * unset. It records the searchable pairs in _productattpairs and loads any existing population,
 * turning stored numbers into level labels or text. Each solution edits its own copy of the
 * template from MasterTemplateClone, whose change event re-evaluates the save command. Solutions
 * can be added, removed or imported from CSV, and ToModel converts the grid back to numbers keyed
 * by product and attribute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using BRASATEC.Files.Readers.Csv;
using BRASATEC;
using BRASATEC.Analysis.Simulation;
using Attribute = BRASATEC.Data.Conjoint.Attribute;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class CustomInitialPopulationViewModel : BindableBase
    {
        private bool _isreadonly;
        /// <summary>
        /// Filled product-major, then in attribute order, and that order sets the CSV column order.
        /// Example: if product 0 has a range on attribute 2 and product 1 on attributes 0 and 3,
        /// the list is (0,2), (1,0), (1,3), and a CSV row needs three columns in that order.
        /// </summary>
        private List<(int product, int attribute)> _productattpairs;
        private CultureInfo _locale = CultureInfo.InvariantCulture;
        /// <summary>
        /// One candidate solution. Its label comes from its position in the shared parent
        /// collection, so it listens to that collection and re-raises Label whenever solutions are
        /// added or removed.
        /// </summary>
        public class Solution : BindableBase
        {
            private readonly ObservableCollection<CustomInitialPopulationViewModel.Solution> _parent;
            private readonly Action _dirtyaction;

            public Solution(ObservableCollection<CustomInitialPopulationViewModel.Solution> parent, Action dirtyaction)
            {
                _parent = parent;
                _parent.CollectionChanged += Parent_CollectionChanged;
                _dirtyaction = dirtyaction;
            }

            private void Parent_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                RaisePropertyChanged("Label");
            }

            public string Label => string.Format("Solution {0}", _parent.IndexOf(this) + 1);

            private DynamicDictionaryCollection _products;

            public DynamicDictionaryCollection Products
            {
                get { return _products; }
                set
                {
                    _products = value;
                    RaisePropertyChanged("Products");
                    // Because the setter calls the dirty action, assigning Products in an object
                    // initializer marks the view model dirty even while loading.
                    _dirtyaction();
                }
            }
        }

        private CustomInitialPopulationViewModel()
        {
            AddSolutionCommand = new DelegateCommand(AddSolution);
            RemoveSolutionCommand = new DelegateCommand(RemoveSolution);
            ImportCSVCommand = new DelegateCommand(ImportCSV);
            // ObservesProperty re-queries CanCloseWindowSave when Population is raised; cell edits
            // reach it through Products_DictionaryValueChanged instead.
            CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave).ObservesProperty(() => Population);
            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
        }

        /// <summary>
        /// Throws if the scenario has no options or if no option has any range value, since there
        /// would be nothing to search.
        /// </summary>
        internal static CustomInitialPopulationViewModel Create(IConjointExerciseInfo exercise, IConjointScenario scenario, MultikeyDictionary<int, double>[] custominitialpopulation, CultureInfo locale, bool isreadonly)
        {
            var vm = new CustomInitialPopulationViewModel() { _isreadonly = isreadonly, Exercise = exercise, _locale = locale };

            if (scenario.Options.Any() == false)
            {
                throw new Exception("No products have been defined in the scenario.");
            }

            ScenarioOptionValue[][] products = scenario.Options.Select(s => s.ToOptionValues(vm.Exercise, vm._locale, true).ToArray()).ToArray();

            if (products.Where(p => p.Any(x => x.IsRange)).Any() == false)
            {
                throw new Exception("There are no searchable products defined in the scenario.");
            }

            vm._productattpairs = new List<(int product, int attribute)>();
            // Reads products[p][a] for every attribute index, so each option's value array must
            // cover the full attribute table.
            for (int p = 0; p < products.RowCount(); p++)
            {
                for (int a = 0; a < vm.Exercise.AttributeInfo.Count; a++)
                {
                    if (products[p][a].IsRange)
                    {
                        vm._productattpairs.Add((p, a));
                    }
                }
            }

            vm._mastertemplate = new DynamicDictionaryCollection(null);
            var rowtemplate = new BindableDynamicDictionary();
            // The row template carries a product label column plus one string column per
            // attribute, keyed by attribute label.
            rowtemplate["LABEL@INTERNAL"] = string.Empty;
            for (int a = 0; a < vm.AttributeInfo.Count; a++)
            {
                rowtemplate[vm.AttributeInfo[a].Label] = string.Empty;
            }

            vm._mastertemplate.ItemTemplate = rowtemplate;

            for (int p = 0; p < products.RowCount(); p++)
            {
                var row = new BindableDynamicDictionary();
                row["LABEL@INTERNAL"] = scenario.Options[p].Label;
                for (int a = 0; a < vm.Exercise.AttributeInfo.Count; a++)
                {
                    // Only fixed cells get the scenario value here; searchable cells are left
                    // unset in the master rows and are filled per solution.
                    if (products[p][a].IsRange == false)
                    {
                        row[vm.AttributeInfo[a].Label] = scenario.Options[p][a];
                    }
                }
                vm._mastertemplate.Add(row);
            }
            
            vm.Population = new ObservableCollection<Solution>();
            if (custominitialpopulation != null)
            {
                foreach (var row in custominitialpopulation)
                {
                    // Setting Products through the dirty callback marks the view model dirty, as
                    // does the Population assignment above, so a freshly created editor already
                    // reports IsDirty.
                    var solution = new Solution(vm.Population, () => { vm.IsDirty = true; }) { Products = vm.MasterTemplateClone() };
                    foreach (var k in row.Keys)
                    {
                        // Keys are [product, attribute]; entries that are not a searchable pair of
                        // the current scenario are dropped.
                        if (vm._productattpairs.Contains((k[0], k[1])))
                        {
                            // The stored double is shown as a level label when it matches a level
                            // exactly, as N/A for the epsilon marker, otherwise as
                            // locale-formatted text.
                            solution.Products[k[0]][vm.AttributeInfo[k[1]].Label] = vm.FormatLevelValue(k[1], row[k]);
                        }
                    }
                    vm.Population.Add(solution);
                }
            }
            return vm;
        }

        /// <summary>
        /// Produces one dictionary per solution with an entry for every searchable pair, keyed by
        /// {product, attribute}; blank, N/A or unparseable cells become double.Epsilon through
        /// ToLevelValue.
        /// </summary>
        internal MultikeyDictionary<int, double>[] ToModel()
        {
            var solutions = new List<MultikeyDictionary<int, double>>();
            foreach (var solution in this.Population)
            {
                var row = new MultikeyDictionary<int, double>();
                foreach (var p in _productattpairs)
                {
                    var (product, attribute) = p;
                    row[new int[] { product, attribute }] = ToLevelValue(attribute, solution.Products[product][AttributeInfo[attribute].Label] as string);
                }
                solutions.Add(row);
            }

            return solutions.ToArray();
        }

        /// <summary>
        /// True for cells whose value is fixed by the scenario, i.e. any pair not in the searchable
        /// list.
        /// </summary>
        public bool IsCellDisabled(int product, int attribute)
        {
            return _productattpairs.Contains((product, attribute)) == false;
        }
        public IConjointExerciseInfo Exercise { get; private set; }
        public IAttributeTable AttributeInfo => Exercise.AttributeInfo;
        /// <summary>
        /// Expected to be -1 when nothing is selected, which RemoveSolution checks before removing.
        /// </summary>
        public int SelectedIndex
        {
            get;
            set;
        }

        private ObservableCollection<Solution> _population;
        public ObservableCollection<Solution> Population
        {
            get => _population;
            set
            {
                if (ReferenceEquals(value, _population) == false)
                {
                    _population = value;
                    IsDirty = true;
                    this.RaisePropertyChanged("Population");
                }
            }
        }

        private string _errortext = string.Empty;
        public string ErrorText
        {
            get { return _errortext; }
            private set
            {
                _errortext = value;
                this.RaisePropertyChanged("ErrorText");
            }
        }

        public event EventHandler IsDirtyChanged;
        private bool _isdirty;
        public bool IsDirty
        {
            get => _isdirty;
            private set
            {
                _isdirty = value;
                this.RaisePropertyChanged("IsDirty");
                // Raised on every assignment, even when the value does not change.
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each cell edit re-evaluates the save command, which also refreshes ErrorText as a side
        /// effect of CanCloseWindowSave.
        /// </summary>
        internal void Products_DictionaryValueChanged(object o, DictionaryValueChangedEventArgs e)
        {
            CloseWindowSaveCommand.RaiseCanExecuteChanged();
        }

        #region Add Solution
        public DelegateCommand AddSolutionCommand { get; private set; }
        private void AddSolution()
        {
            var s = new Solution(this.Population, () => { this.IsDirty = true; }) { Products = MasterTemplateClone() };
            Population.Add(s);
            IsDirty = true;
            // Adding to the collection does not change its reference, so Population is raised by
            // hand to make the observing save command re-query.
            this.RaisePropertyChanged("Population");
        }
        #endregion

        #region Remove Solution
        public DelegateCommand RemoveSolutionCommand { get; private set; }
        private void RemoveSolution()
        {
            if (SelectedIndex == -1)
            {
                return;
            }

            if (MessageBox.Show("Are you sure you want to delete this solution?", SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Removing shifts later solutions up; their labels renumber through the
                // CollectionChanged handler.
                Population.RemoveAt(SelectedIndex);
                IsDirty = true;
                this.RaisePropertyChanged("Population");
            }
        }
        #endregion

        #region Import CSV
        public DelegateCommand ImportCSVCommand { get; private set; }
        private void ImportCSV()
        {
            try
            {
                var fileDialog = new OpenFileDialog
                {
                    Title = "Select Starting Product Definitions File",
                    DefaultExt = ".csv",
                    Filter = "Comma-separated values (*.csv)|*.csv",
                };

                if (fileDialog.ShowDialog() == true)
                {
                    using (CsvFileReader reader = new CsvFileReader(fileDialog.FileName, false, this._locale))
                    {
                        // The first record is checked for column count before asking about a
                        // header, so a header row must also have exactly one column per searchable
                        // pair.
                        string[] fields = reader.ReadRecord();

                        if (fields.Length != _productattpairs.Count())
                        {
                            throw new Exception(string.Format("The CSV file '{0}' was expected to have {1} columns, but the file contains {2} columns.  The number of columns should be the number of searched fields across all products.", fileDialog.FileName, _productattpairs.Count(), fields.Length));
                        }

                        if (MessageBox.Show("Does the file contain a header row?", SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            fields = reader.ReadRecord();
                        }

                        // A null record ends the loop; only the first record's width was checked.
                        while (fields != null)
                        {
                            // Rows with every field blank are skipped rather than added as empty
                            // solutions.
                            if (fields.Any(s => string.IsNullOrWhiteSpace(s) == false))
                            {
                                Solution s = new Solution(this.Population, () => { this.IsDirty = true; }) { Products = MasterTemplateClone() };
                                // A short row leaves its remaining cells unset and extra fields
                                // are ignored.
                                for (int i = 0; i < _productattpairs.Count() && i < fields.Length; ++i)
                                {
                                    var (product, attribute) = _productattpairs[i];
                                    // Values are stored as raw strings; whether they are valid
                                    // labels or numbers is only checked by CanCloseWindowSave.
                                    s.Products[product][AttributeInfo[attribute].Label] = fields[i];
                                }
                                Population.Add(s);
                            }
                            fields = reader.ReadRecord();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a column-count mismatch, is shown as a message; solutions
                // added before the failure stay in the population.
                MessageBox.Show(ex.Message, SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion

        #region Close Window / Save
        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }
        private void CloseWindowSave(Window window)
        {
            // IsDirty is left as it is here, whereas cancelling clears it before closing.
            UIServices.SetBusyState();
            window.Close();
        }

        /// <summary>
        /// Runs two passes. The first blocks saving if any cell is neither blank, N/A, a level
        /// label of its attribute nor a number in the current locale. The second still allows
        /// saving but warns about blank or N/A cells. The message for the first problem found goes
        /// into ErrorText.
        /// </summary>
        private bool CanCloseWindowSave(Window a)
        {
            if (_isreadonly)
            {
                ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }

            foreach (var solution in Population)
            {
                foreach (var p in _productattpairs)
                {
                    var (product, attribute) = p;
                    var val = solution.Products[product][AttributeInfo[attribute].Label] as string;

                    // Example: a cell holding "abc" that is not a level label and does not parse
                    // as a number fails here, and saving stays disabled until it is corrected.
                    if (val != "N/A" && string.IsNullOrWhiteSpace(val) == false && AttributeInfo[attribute].GetLevelLabels().Contains(val) == false && double.TryParse(val, NumberStyles.Number, _locale, out _) == false)
                    {
                        ErrorText = solution.Label + " has an invalid value for '" + AttributeInfo[attribute].Label + "'.";
                        return false;
                    }
                }
            }

            foreach (var solution in Population)
            {
                foreach (var p in _productattpairs)
                {
                    var (product, attribute) = p;
                    var val = solution.Products[product][AttributeInfo[attribute].Label] as string;

                    if (val == "N/A" || string.IsNullOrWhiteSpace(val))
                    {
                        ErrorText = "Warning: " + solution.Label + " has a blank or N/A value for '" + AttributeInfo[attribute].Label + "'. If this is intentional, you may ignore this warning.";
                        // Stops at the first blank cell found, so only one warning is shown even
                        // if several cells are blank.
                        return true;
                    }
                }
            }

            ErrorText = string.Empty;
            return true;
        }
        #endregion

        #region Cancel Close Window
        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }
        private void CloseWindowCancel(Window window)
        {
            // Clearing IsDirty before closing tells listeners that nothing from this session
            // should be kept.
            IsDirty = false;
            window.Close();
        }
        #endregion

        /// <summary>
        /// Replaced in Create with the template built from the scenario; the empty instance only
        /// exists until then.
        /// </summary>
        private DynamicDictionaryCollection _mastertemplate = new DynamicDictionaryCollection(null);
        /// <summary>
        /// Copies the item template and every master row, so each solution edits its own
        /// dictionaries instead of sharing the master's, and subscribes the save re-check to value
        /// changes.
        /// </summary>
        public DynamicDictionaryCollection MasterTemplateClone()
        {
            var cloned = new DynamicDictionaryCollection(null) { ItemTemplate = _mastertemplate.ItemTemplate.Clone() };
            foreach (var row in _mastertemplate)
            {
                cloned.Add(row.Clone());
            }
            cloned.DictionaryValueChanged += Products_DictionaryValueChanged;
            return cloned;
        }

        /// <summary>
        /// double.Epsilon is the blank/N/A marker written by ToLevelValue. Otherwise the value is
        /// mapped to a level code; a whole code within 1..Count names a level. Example: code 2
        /// returns the label of level index 1, while code 2.5 or 7 with five levels falls back to
        /// the number formatted in the locale.
        /// </summary>
        private string FormatLevelValue(int att, double value)
        {
            if (value == double.Epsilon)
            {
                return "N/A";
            }

            double levelcode = LevelValues.ToLevelCode(value, AttributeInfo[att].GetLevelValues(false));
            if (levelcode % 1 == 0)
            {
                int lc = Convert.ToInt32(levelcode);
                if (lc >= 1 && lc <= AttributeInfo[att].Count)
                {
                    return AttributeInfo[att][lc - 1].Label;
                }
            }

            return value.ToString(_locale);
        }

        /// <summary>
        /// Inverse of FormatLevelValue: blank or N/A gives the epsilon marker, a matching level
        /// label gives that level's value, with the first matching level winning, and otherwise the
        /// text is parsed as a locale number. Text that is neither also yields epsilon, although
        /// CanCloseWindowSave normally blocks such values before saving.
        /// </summary>
        private double ToLevelValue(int att, string label)
        {
            if (label == "N/A" || string.IsNullOrWhiteSpace(label))
            {
                return double.Epsilon;
            }

            for (int l = 0; l < AttributeInfo[att].Count; l++)
            {
                if (label == AttributeInfo[att][l].Label)
                {
                    return AttributeInfo[att][l].Value;
                }
            }

            if (double.TryParse(label, NumberStyles.Number, _locale, out var parsed))
            {
                return parsed;
            }

            return double.Epsilon;
        }
    }
}
