/*
 * Backs a WPF dialog for editing an exercise's pricing: incremental price tables, cost tables,
 * user-defined variables and a market size, with a live price checker that totals price, cost and
 * profit for one product. Create loads the exercise's stored pricing into table view models and
 * UDF rows, then sets up the price checker. ComputePriceCheckerResults rebuilds a fresh model
 * through ToModel and evaluates it. It runs again whenever a table reports a change, the product
 * choices change, the share or market size changes, or tables or variables are added or removed.
 * The save command stays disabled until CanCloseWindowSave accepts the market size and every
 * variable.
 */
using Infragistics.Controls.Menus;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Ribbon;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using BRASATEC.Application;
using BRASATEC.Analysis.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UIServices = BRASATEC.Desktop.Wpf.Application.UIServices;
using PricingInfoModel = BRASATEC.Analysis.Simulation.PricingInfo;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// View model for the pricing dialog, built only through Create because the constructor is
    /// private. The caller reads IsDirty after the window closes and calls ToModel to get the
    /// edited pricing back.
    /// </summary>
    internal class PricingInfoViewModel : BindableBase, IPersistUIStateInfo
    {
        private CultureInfo _locale;
        private bool _isreadonly;
        /// <summary>
        /// Minus one means no pricing table is selected. Create moves it to 0 once at least one
        /// table exists.
        /// </summary>
        private int _pricingselectedindex = -1;
        private int _costselectedindex = -1;
        private Orientation _pricecheckerorientation = Orientation.Vertical;
        private bool _usepricecheckassumptions = false;
        /// <summary>
        /// Percentage share used by the price checker when UsePriceCheckAssumptions is on, clamped
        /// to 0 through 100 percent at use.
        /// </summary>
        private int _pricecheckshare = 50;
        private int _pricecheckmarketsize = 1;
        private Visibility _pricecheckercostresultsvisibility = Visibility.Collapsed;
        private string _pricecheckererror = string.Empty;
        /// <summary>
        /// Kept as text because it is saved unchanged under the reserved market size key.
        /// CanCloseWindowSave rejects only a null or empty value.
        /// </summary>
        private string _marketsize = "1";
        private ObservableCollection<UDF> _userdefinedvariables;
        private bool _isdirty = false;
        private string _errortext = string.Empty;

        /// <summary>
        /// The pricing loaded with the exercise. ToModel builds a new object and never writes back
        /// here.
        /// </summary>
        private IPricingInfo PricingInfo
        {
            get
            {
                return ExerciseInfo.PricingInfo;
            }
        }

        private PricingInfoViewModel()
        {
            // Commands are created before Create fills in ExerciseInfo, so none of them may run
            // before Create returns.
            AddTableCommand = new DelegateCommand<object>(AddTable);
            RemoveTableCommand = new DelegateCommand<PricingTableVMAggregator>(RemoveTable);
            DeleteVariableCommand = new DelegateCommand<object>(DeleteVariable);
            CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
            SwapOrientationCommand = new DelegateCommand(SwapOrientation);
            PricingTables = new ObservableCollection<PricingInfoTableViewModel>();
            CostTables = new ObservableCollection<PricingInfoTableViewModel>();
            // Re-queries CanCloseWindowSave each time MarketSize raises PropertyChanged, so a
            // blank market size disables saving at once.
            CloseWindowSaveCommand.ObservesProperty(() => MarketSize);
        }

        /// <summary>
        /// Builds the view model in a fixed order. The order matters: the price checker row must
        /// exist before ComputePriceCheckerResults can produce results, and its null check covers
        /// any recompute fired earlier.
        /// </summary>
        internal static PricingInfoViewModel Create(IConjointExerciseInfo exercise, CultureInfo locale, bool isreadonly)
        {
            var vm = new PricingInfoViewModel
            {
                ExerciseInfo = exercise,
                _locale = locale,
                _isreadonly = isreadonly
            };

            //add interval price attribute tables for those attributes specified as price
            for (var i = 0; i < vm.AttributeInfo.Count; i++)
            {
                // Each price attribute gets a base price table. These head the pricing list, come
                // before any stored table, and are rebuilt here on every load instead of being
                // read from the stored model.
                if (vm.AttributeInfo[i].IsPrice)
                {
                    var table = PricingInfoTableViewModel.CreateBasePrice(vm, vm.ExerciseInfo, i);
                    vm.PricingTables.Add(table);
                }
            }

            for (var i = 0; i < vm.PricingInfo.TableCount; ++i)
            {
                // Stored tables of the incremental price type join the pricing list. Every other
                // stored type is treated as a cost table.
                var table = PricingInfoTableViewModel.FromModel(vm.PricingInfo.GetTable(i), vm, vm.ExerciseInfo);

                if (table.Type == PricingInfoTableViewModel.PricingTableVMType.IncrementalPrice)
                {
                    vm.PricingTables.Add(table);
                }
                else
                {
                    vm.CostTables.Add(table);
                }

                // Any edit inside a loaded table recomputes the price checker. During Create this
                // can fire before PriceCheckerProduct exists, and the recompute then returns
                // early.
                table.IsDirtyChanged += (o, e) =>
                {
                    vm.ComputePriceCheckerResults();
                };
            }

            // Selects the first table in each list. For example, 2 price attributes and 1 stored
            // cost table give PricingSelectedIndex 0 and CostSelectedIndex 0.
            if (vm.PricingTableCount > 0)
            {
                vm.PricingSelectedIndex = 0;
            }

            if (vm.CostTableCount > 0)
            {
                vm.CostSelectedIndex = 0;
            }

            //load reserved variables
            if (vm.PricingInfo.UserDefinedVariables.ContainsKey("Reserved_Market_Size"))
            {
                // The market size lives among the stored user-defined variables under a reserved
                // key. It is taken out here and skipped when the variable rows are built below.
                vm.MarketSize = vm.PricingInfo.UserDefinedVariables["Reserved_Market_Size"];
            }


            #region price checker setup

            // One entry per attribute label, each starting empty, so every attribute has a blank
            // choice in the price checker.
            var pcDict = new BindableDynamicDictionary();

            for (var i = 0; i < vm.AttributeInfo.Count; i++)
            {
                pcDict[vm.AttributeInfo[i].Label] = string.Empty;
            }

            // The price checker reads and persists only row 0 of this collection. Any edit to a
            // row value triggers a recompute.
            vm.PriceCheckerProduct = new DynamicDictionaryCollection(pcDict);
            vm.PriceCheckerProduct.Add(pcDict.EmptyCopy());
            vm.PriceCheckerProduct.DictionaryValueChanged += (o, e) =>
            {
                vm.ComputePriceCheckerResults();
            };

            #endregion


            #region userdefined vars

            // The collection is replaced before its handlers are attached, so filling it here
            // raises no CollectionChanged and does not mark the dialog dirty.
            vm.UserDefinedVariables = new ObservableCollection<UDF>();
            foreach (var key in vm.PricingInfo.UserDefinedVariables.Keys)
            {
                if (key == "Reserved_Market_Size")
                {
                    continue;
                }

                var udf = new UDF
                {
                    Label = key,
                    Value = vm.PricingInfo.UserDefinedVariables[key]
                };

                udf.LabelChanged += (o, e) =>
                {
                    vm.IsDirty = true;
                    vm.CloseWindowSaveCommand.RaiseCanExecuteChanged();
                };

                udf.ValueChanged += (o, e) =>
                {
                    vm.IsDirty = true;
                    vm.CloseWindowSaveCommand.RaiseCanExecuteChanged();
                };

                vm.UserDefinedVariables.Add(udf);
            }

            // Every change marks the dialog dirty, but only adding or removing variables triggers
            // a recompute. Editing a label or value also refreshes whether saving is allowed.
            vm.UserDefinedVariables.CollectionChanged += (o, e) =>
            {
                vm.IsDirty = true;
                vm.ComputePriceCheckerResults();
            };

            #endregion

            // First computation, now that the product row exists.
            vm.ComputePriceCheckerResults();

            for (var i = 0; i < vm.AttributeInfo.Count; i++)
            {
                // True when at least one attribute is marked as price.
                vm.HasPriceAttributes = vm.HasPriceAttributes || vm.AttributeInfo[i].IsPrice;
            }

            return vm;
        }

        /// <summary>
        /// Turns the dialog's current state into a new pricing model. Base price tables are
        /// skipped, and the others are rebuilt from their rows. ComputePriceCheckerResults calls
        /// this on every recompute as well as when the caller saves.
        /// </summary>
        internal IPricingInfo ToModel()
        {
            var pricingInfo = PricingInfoModel.CreateNew();

            // Attributes that some alternative-specific rule makes conditional. They are handed to
            // every PricingTable.Create call below.
            var conditionalAttributes = GetAltSpecConditionalAttributes(ExerciseInfo);

            foreach (var table in PricingTables)
            {
                // Base price tables come from the attributes themselves and Create recreates them,
                // so they are not stored.
                if (table.Type == PricingInfoTableViewModel.PricingTableVMType.BasePrice)
                {
                    continue;
                }

                var model = PricingTable.Create(
                    table.Label,
                    table.ParticipatingAttributes,
                    table.PriceAttribute,
                    AttributeInfo,
                    conditionalAttributes);

                // When the new table has exactly as many tuples as the view has rows, row i's
                // PRICE@INTERNAL text goes to tuple i by position. Otherwise values are matched by
                // tuple through ToTuples.
                if (model.TupleCount == table.TupleRows.Count())
                {
                    for (int i = 0; i < model.TupleCount; i++)
                    {
                        var value = table.TupleRows[i]["PRICE@INTERNAL"] as string;
                        var tuple = model.GetTuple(i);

                        model.SetValue(tuple, value);
                    }
                }
                else
                {
                    foreach (var kvp in table.ToTuples("PRICE@INTERNAL"))
                    {
                        model.SetValue(kvp.Key, kvp.Value);
                    }
                }

                pricingInfo.Add(model);
            }

            // Same rebuild as the pricing tables, but every cost table is kept and values come
            // from the COST@INTERNAL column.
            foreach (var table in CostTables)
            {
                var model = PricingTable.Create(
                    table.Label,
                    table.ParticipatingAttributes,
                    table.PriceAttribute,
                    AttributeInfo,
                    conditionalAttributes);

                if (model.TupleCount == table.TupleRows.Count())
                {
                    for (int i = 0; i < model.TupleCount; i++)
                    {
                        var value = table.TupleRows[i]["COST@INTERNAL"] as string;
                        var tuple = model.GetTuple(i);

                        model.SetValue(tuple, value);
                    }
                }
                else
                {
                    foreach (var kvp in table.ToTuples("COST@INTERNAL"))
                    {
                        model.SetValue(kvp.Key, kvp.Value);
                    }
                }

                pricingInfo.Add(model);
            }


            //get reserved variables
            pricingInfo.UserDefinedVariables.Add("Reserved_Market_Size", MarketSize);

            // Null only if the collection was never set. Create always sets it.
            if (UserDefinedVariables != null)
            {
                foreach (var udf in UserDefinedVariables)
                {
                    // ToModel runs on every price-check recompute, so the handler is removed
                    // before it is attached: each UDF, including one added in the grid, holds it
                    // once.
                    udf.LabelChanged -= UDFChanged;
                    udf.LabelChanged += UDFChanged;

                    udf.ValueChanged -= UDFChanged;
                    udf.ValueChanged += UDFChanged;
                    // A label given twice replaces the earlier value, so CanCloseWindowSave
                    // refuses duplicate and reserved labels.
                    pricingInfo.UserDefinedVariables.Add(udf.Label, udf.Value);
                }
            }

            return pricingInfo;
        }

        /// <summary>
        /// Re-checks whether saving is allowed after a variable's label or value changes. It is
        /// attached to each UDF inside ToModel.
        /// </summary>
        private void UDFChanged(object sender, EventArgs e)
        {
            CloseWindowSaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Collects the conditional attribute numbers from both the read-only and the editable
        /// constraint rules. Duplicates are merged, each number is shifted down by one and the
        /// result is sorted ascending. For example, rules naming {2, 5} and {5} give [1, 4].
        /// </summary>
        private static int[] GetAltSpecConditionalAttributes(IConjointExerciseInfo exercise)
        {
            var results = new HashSet<int>();

            if (exercise.ReadOnlyDesignConstraintInfo?.AlternativeSpecificRuleInfo !=
                null)
            {
                foreach (var rule in
                    exercise.ReadOnlyDesignConstraintInfo.AlternativeSpecificRuleInfo)
                {
                    foreach (var att in rule.ConditionalAttsByLevel.Values)
                    {
                        results.UnionWith(att);
                    }
                }
            }

            if (exercise.DesignConstraintInfo?.AlternativeSpecificRuleInfo != null)
            {
                foreach (var rule in
                    exercise.DesignConstraintInfo.AlternativeSpecificRuleInfo)
                {
                    foreach (var att in rule.ConditionalAttsByLevel.Values)
                    {
                        results.UnionWith(att);
                    }
                }
            }

            // An exercise with no rules in either place yields an empty array.
            return results.Select(x => x - 1).OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Only stored and restored through IPersistUIStateInfo. It raises no change notification.
        /// </summary>
        public int SelectedTabIndex { get; set; }
        public IConjointExerciseInfo ExerciseInfo { get; private set; }

        #region Attribute Data

        public IAttributeTable AttributeInfo
        {
            get
            {
                return ExerciseInfo.AttributeInfo;
            }
        }

        #endregion Attribute Data

        #region Pricing Data

        public ObservableCollection<PricingInfoTableViewModel> PricingTables { get; set; }

        public int PricingTableCount
        {
            get
            {
                if (PricingTables == null)
                {
                    return 0;
                }

                // Returns 0 for a null collection so the selection and label code can use it
                // before the tables exist.
                return PricingTables.Count();
            }
        }

        public int PricingSelectedIndex
        {
            get
            {
                return _pricingselectedindex;
            }
            set
            {
                _pricingselectedindex = value;
                RaisePropertyChanged("PricingSelectedIndex");
            }
        }

        #endregion

        #region Cost Data

        public ObservableCollection<PricingInfoTableViewModel> CostTables { get; set; }

        public int CostTableCount
        {
            get
            {
                if (CostTables == null)
                {
                    return 0;
                }

                return CostTables.Count();
            }
        }

        public int CostSelectedIndex
        {
            get
            {
                return _costselectedindex;
            }
            set
            {
                _costselectedindex = value;
                RaisePropertyChanged("CostSelectedIndex");
            }
        }

        #endregion Cost Data

        #region Price Check Data

        /// <summary>
        /// Holds the product being priced. Row 0 maps each attribute label to the text chosen for
        /// it.
        /// </summary>
        public DynamicDictionaryCollection PriceCheckerProduct { get; private set; }
        public ObservableCollection<PriceCheckerResult> PriceCheckerResults { get; private set; }
        public ObservableCollection<PriceCheckerTotal> PriceCheckerTotals { get; private set; }

        /// <summary>
        /// Recomputes the price checker from row 0 of PriceCheckerProduct and a fresh ToModel
        /// result. It replaces both result collections, or sets PriceCheckerError on any exception.
        /// After an exception, the previous results stay displayed.
        /// </summary>
        private void ComputePriceCheckerResults()
        {
            UIServices.SetBusyState();
            try
            {
                // Clears the last error first, so a successful run removes an earlier message.
                PriceCheckerError = null;

                // Null while Create is still running, because table events can fire before the
                // product row is built.
                if (PriceCheckerProduct == null)
                {
                    return;
                }

                var choices = PriceCheckerProduct[0];
                var variables = new string[AttributeInfo.Count];

                for (var i = 0; i < AttributeInfo.Count; i++)
                {
                    var label = AttributeInfo[i].Label;

                    // A missing or null choice becomes an empty string, so every attribute gets a
                    // slot in the order of AttributeInfo.
                    variables[i] = (choices.ContainsKey(label) && choices[label] != null) ? (string)choices[label] : string.Empty;
                }

                // Converts the text choices into numeric option values for the exercise in the
                // dialog's locale.
                var levels = new ScenarioOption
                {
                    Label = "pricecheck",
                    Variables = variables
                }.ToOptionValues(ExerciseInfo, _locale, true).ToArray();

                var retval = new double[levels.Length];
                for (int i = 0; i < AttributeInfo.Count; i++)
                {
                    // Attributes without a numeric value keep 0 in the array passed to the
                    // evaluator.
                    if (levels[i].Value.HasValue)
                    {
                        retval[i] = levels[i].Value.Value;
                    }
                }

                var pricingInfo = (IPricingEvaluator)ToModel();
                var prices = new ObservableCollection<PriceCheckerResult>();
                var totals = new ObservableCollection<PriceCheckerTotal>();

                if (pricingInfo != null)
                {
                    double shareval = 1d;
                    double marketsize = 1d;

                    // Without assumptions, share and market size both stay 1. With them, the
                    // percentage is clamped to 0 through 1. For example, 35 gives 0.35, 150 gives
                    // 1 and -20 gives 0.
                    if (UsePriceCheckAssumptions)
                    {
                        shareval = Math.Min(PriceCheckShare / 100d, 1d);
                        shareval = Math.Max(shareval, 0d);
                        marketsize = PriceCheckMarketSize;
                    }

                    // Passed to the evaluator with the same value as the share, beside a
                    // respondent count fixed at 1.
                    double nettedshareval = shareval;

                    var userdict = new Dictionary<string, double>
                    {
                        { "Reserved_Share_Value", shareval },
                        { "Reserved_Netted_Share_Value", nettedshareval },
                        { "Reserved_Respcount_Value", 1 }
                    };

                    // Each result is keyed by table, with the price at index 0 and the cost at
                    // index 1.
                    var results = pricingInfo.EvaluatePriceCheck(retval, userdict, marketsize, ExerciseInfo, _locale);

                    foreach (var table in results.Keys)
                    {
                        prices.Add(new PriceCheckerResult
                        {
                            Table = table,
                            Price = results[table][0],
                            Cost = results[table][1]
                        });
                    }

                    // Totals are sums over all tables. For example, prices 100 and 20 with costs
                    // 80 and 0 give Price 120, Cost 80 and Profit 40.
                    var total = results.Sum(x => x.Value[0]);
                    totals.Add(new PriceCheckerTotal { Metric = "Price", Total = total });

                    var costs = results.Sum(x => x.Value[1]);

                    //if cost info exists
                    if (costs != 0)
                    {
                        // Cost and profit rows and columns appear only when the summed cost is
                        // non-zero. Costs of +5 and -5 that cancel out hide them.
                        PriceCheckerCostResultsVisibility = Visibility.Visible;

                        totals.Add(new PriceCheckerTotal { Metric = "Cost", Total = costs });
                        totals.Add(new PriceCheckerTotal { Metric = "Profit", Total = total - costs });
                    }
                    else
                    {
                        PriceCheckerCostResultsVisibility = Visibility.Collapsed;
                    }
                }

                // New collections are assigned and announced by hand because the setters are
                // private and raise nothing.
                PriceCheckerResults = prices;
                RaisePropertyChanged("PriceCheckerResults");

                PriceCheckerTotals = totals;
                RaisePropertyChanged("PriceCheckerTotals");
            }
            catch (Exception e)
            {
                // The exception message is appended so the user sees the cause in the dialog.
                PriceCheckerError = "The price checker encountered an error trying to calculate prices and/or costs.  Please check to make sure settings are correct.  More info: " + e.Message;
            }
        }

        /// <summary>
        /// One row of the per-table results grid.
        /// </summary>
        internal class PriceCheckerResult
        {
            public string Table { get; set; }
            public double Price { get; set; }
            public double Cost { get; set; }
        }

        /// <summary>
        /// One row of the totals grid: Price always, plus Cost and Profit when costs exist.
        /// </summary>
        internal class PriceCheckerTotal
        {
            public string Metric { get; set; }
            public double Total { get; set; }
        }

        #endregion Price Check Data

        #region Market Sizing
        public Orientation PriceCheckerOrientation
        {
            get { return _pricecheckerorientation; }
            private set
            {
                _pricecheckerorientation = value;
                RaisePropertyChanged("PriceCheckerOrientation");
            }
        }

        public DelegateCommand SwapOrientationCommand { get; private set; }
        /// <summary>
        /// Toggles the price checker layout between vertical and horizontal. The result is
        /// persisted in the UI state.
        /// </summary>
        private void SwapOrientation()
        {
            if (PriceCheckerOrientation == Orientation.Vertical)
            {
                PriceCheckerOrientation = Orientation.Horizontal;
            }
            else
            {
                PriceCheckerOrientation = Orientation.Vertical;
            }
        }

        /// <summary>
        /// Changing this flag alone does not recompute. The new setting applies on the next
        /// recompute, for example after a share or market size change.
        /// </summary>
        public bool UsePriceCheckAssumptions
        {
            get { return _usepricecheckassumptions; }
            set
            {
                _usepricecheckassumptions = value;
                RaisePropertyChanged("UsePriceCheckAssumptions");
            }
        }
        /// <summary>
        /// Each assignment recomputes the price checker, including restores from LoadStateInfo.
        /// </summary>
        public int PriceCheckShare
        {
            get { return _pricecheckshare; }
            set
            {
                _pricecheckshare = value;
                RaisePropertyChanged("PriceCheckShare");
                ComputePriceCheckerResults();
            }
        }
        /// <summary>
        /// Used as the evaluator's market size only while UsePriceCheckAssumptions is on. Otherwise
        /// 1 is used.
        /// </summary>
        public int PriceCheckMarketSize
        {
            get { return _pricecheckmarketsize; }
            set
            {
                _pricecheckmarketsize = value;
                RaisePropertyChanged("PriceCheckMarketSize");
                ComputePriceCheckerResults();
            }
        }

        public Visibility PriceCheckerCostResultsVisibility
        {
            get { return _pricecheckercostresultsvisibility; }
            private set
            {
                _pricecheckercostresultsvisibility = value;
                RaisePropertyChanged("PriceCheckerCostResultsVisibility");
            }
        }
        public string PriceCheckerError
        {
            get { return _pricecheckererror; }
            set
            {
                _pricecheckererror = value;
                RaisePropertyChanged("PriceCheckerError");
            }
        }

        #endregion Market Sizing

        #region User-Defined Variables



        /// <summary>
        /// Rows of the variables grid. The setter replaces the collection without moving the
        /// CollectionChanged handler that Create attached.
        /// </summary>
        public ObservableCollection<UDF> UserDefinedVariables
        {
            get { return _userdefinedvariables; }
            set
            {
                _userdefinedvariables = value;
                RaisePropertyChanged("UserDefinedVariables");
            }
        }

        public object SelectedUDFs { get; set; }

        public string MarketSize
        {
            get { return _marketsize; }
            set
            {
                // SetProperty returns true only when the text really changes, so setting the same
                // value does not mark the dialog dirty.
                if (SetProperty(ref _marketsize, value))
                {
                    IsDirty = true;
                }
            }
        }

        #endregion User-Defined Variables
        /// <summary>
        /// Holds the message from the last failed CanCloseWindowSave check. Each check clears it
        /// first.
        /// </summary>
        public string ErrorText
        {
            get { return _errortext; }
            set
            {
                _errortext = value;
                RaisePropertyChanged("ErrorText");
            }
        }

        public event EventHandler IsDirtyChanged;
        /// <summary>
        /// Every assignment raises both PropertyChanged and IsDirtyChanged, even when the value
        /// does not change.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isdirty;
            }
            internal set
            {
                _isdirty = value;
                RaisePropertyChanged("IsDirty");
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool HasPriceAttributes { get; private set; }

        // New Table commands
        public DelegateCommand<object> AddTableCommand { get; private set; }
        /// <summary>
        /// Handles a new-table menu item. The item's Tag names the table type, and the new-table
        /// dialog is shown with the current window as owner. Tables are added only when that dialog
        /// ends with IsDirty set.
        /// </summary>
        private void AddTable(object parameter)
        {
            var e = parameter as EventToCommandArgs;
            var window = e.CommandParameter as Window;
            var menu = (Infragistics.Controls.Menus.XamMenuItem)e.Sender;

            var type = (string)menu.Tag;

            var vm = NewPricingInfoTableViewModel.Create(AttributeInfo, this, type);

            WindowViewLoadService.ShowWindow(vm, true, window);

            if (vm.IsDirty)
            {
                // Seeded with the labels of both lists, so a generated per-attribute label never
                // repeats an existing table label.
                var UniqueTableLabelManager = new UniqueLabelManager();
                UniqueTableLabelManager.AddRange(PricingTables.Select(t => t.Label));
                UniqueTableLabelManager.AddRange(CostTables.Select(t => t.Label));

                // Cost tables go to the cost list. Incremental price tables go to the pricing
                // list.
                var isAdditive = vm.Type == PricingTableType.Cost;

                if (vm.PerLevel)
                {
                    // The count before adding, so the selection lands on the first new table. For
                    // example, 2 cost tables plus 3 new ones select index 2.
                    var startIndex = isAdditive ? CostTableCount : PricingTableCount;
                    var results = new List<PricingInfoTableViewModel>();
                    foreach (var index in vm.ParticipatingAttributeCheckboxes.Where(x => x.IsChecked).Select(x => x.Index))
                    {
                        int priceAttributeIndex;
                        var extratext = "[Cost]";

                        if (vm.Type == PricingTableType.IncrementalPrice)
                        {
                            // Maps the dialog's selected entry to its attribute index. Cost tables
                            // use -1 instead.
                            priceAttributeIndex = (int)vm.AvailablePriceAttributes.ToArray()[vm.PriceAttributeSelectedIndex].Value;
                            extratext = "[Incremental]";
                        }
                        else
                        {
                            priceAttributeIndex = -1;
                        }

                        // Labels read as the attribute label followed by the kind, for example
                        // "Size [Incremental]", made unique against the tables already present.
                        var unique = UniqueTableLabelManager.Uniqueify(
                            string.Format("{1} {0}", extratext, AttributeInfo[index].Label));

                        results.Add(PricingInfoTableViewModel.CreateNew(
                            this,
                            ExerciseInfo,
                            unique,
                            priceAttributeIndex,
                            index));
                    }
                    foreach (var result in results)
                    {
                        // New tables recompute the price checker on every change, like the loaded
                        // ones.
                        result.IsDirtyChanged += (o, x) =>
                        {
                            ComputePriceCheckerResults();
                        };

                        if (isAdditive)
                        {
                            CostTables.Add(result);
                        }
                        else
                        {
                            PricingTables.Add(result);
                        }
                    }
                    // Count properties are computed, so they are announced by hand after the lists
                    // change.
                    RaisePropertyChanged("PricingTables");
                    RaisePropertyChanged("CostTables");
                    RaisePropertyChanged("PricingTableCount");
                    RaisePropertyChanged("CostTableCount");

                    if (isAdditive)
                    {
                        CostSelectedIndex = startIndex;
                    }
                    else
                    {
                        PricingSelectedIndex = startIndex;
                    }
                }
                else
                {
                    // One table spans all checked attributes and uses the label typed in the
                    // dialog. It then becomes the selected table of its list.
                    var selectedIndex = -1;
                    if (vm.Type == PricingTableType.IncrementalPrice)
                    {
                        selectedIndex = (int)vm.AvailablePriceAttributes.ToArray()[vm.PriceAttributeSelectedIndex].Value;
                    }

                    var attributes = vm.ParticipatingAttributeCheckboxes.Where(x => x.IsChecked).Select(x => x.Index).ToArray();
                    var result = PricingInfoTableViewModel.CreateNew(
                            this,
                            ExerciseInfo,
                            vm.Label,
                            selectedIndex,
                            attributes
                        );

                    if (isAdditive)
                    {
                        CostTables.Add(result);
                    }
                    else
                    {
                        PricingTables.Add(result);
                    }

                    result.IsDirtyChanged += (o, x) =>
                    {
                        ComputePriceCheckerResults();
                    };

                    RaisePropertyChanged("PricingTables");
                    RaisePropertyChanged("CostTables");
                    RaisePropertyChanged("PricingTableCount");
                    RaisePropertyChanged("CostTableCount");

                    if (isAdditive)
                    {
                        CostSelectedIndex = CostTableCount - 1;
                    }
                    else
                    {
                        PricingSelectedIndex = PricingTableCount - 1;
                    }
                }

                // Refreshes the checker once after all new tables are in place.
                ComputePriceCheckerResults();
            }
        }

        public DelegateCommand<PricingTableVMAggregator> RemoveTableCommand { get; private set; }
        /// <summary>
        /// Removes the given table after a Yes/No confirmation owned by the aggregator's window. A
        /// base price table matches neither branch, so it stays in place.
        /// </summary>
        private void RemoveTable(PricingTableVMAggregator agg)
        {
            var confirm = "Are you sure you want to remove this table?";
            var title = SimulatorApp.MessageBoxTitle;

            var msgboxresult = MessageBox.Show(agg.Window, confirm, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (msgboxresult == MessageBoxResult.No)
            {
                return;
            }

            if (agg.TableVM.Type == PricingInfoTableViewModel.PricingTableVMType.IncrementalPrice)
            {
                var index = PricingTables.IndexOf(agg.TableVM);
                PricingTables.RemoveAt(index);
            }
            else if (agg.TableVM.Type == PricingInfoTableViewModel.PricingTableVMType.Cost)
            {
                var index = CostTables.IndexOf(agg.TableVM);
                CostTables.RemoveAt(index);
            }

            // The dialog is marked dirty and recomputed even when no list changed.
            IsDirty = true;
            ComputePriceCheckerResults();

            RaisePropertyChanged("PricingTables");
            RaisePropertyChanged("CostTables");
            RaisePropertyChanged("PricingTableCount");
            RaisePropertyChanged("CostTableCount");
        }

        public DelegateCommand<object> DeleteVariableCommand { get; private set; }
        /// <summary>
        /// Handles the grid's records-deleting event. The grid's own prompt is replaced with a
        /// Yes/No dialog, and choosing No cancels the deletion in the grid.
        /// </summary>
        private void DeleteVariable(object parameter)
        {
            var window = (Window)null;
            var e = parameter as EventToCommandArgs;
            window = e.CommandParameter as Window;

            var recs = e.Arguments as RecordsDeletingEventArgs;
            recs.DisplayPromptMessage = false;

            var confirm = "Are you sure you want to remove this variable?";
            if (recs.Records.Count() > 1)
            {
                confirm = "Are you sure you want to remove these variables?";
            }

            var title = SimulatorApp.MessageBoxTitle;
            var msgboxresult = MessageBox.Show(window, confirm, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (msgboxresult == MessageBoxResult.No)
            {
                recs.Cancel = true;
                return;
            }

            // Removes by data index from highest to lowest, so earlier removals do not shift later
            // ones. For example, indices 1 and 3 remove 3 first, then 1.
            foreach (var index in recs.Records.Select(r => ((DataRecord)r).DataItemIndex).OrderByDescending(x => x))
            {
                UserDefinedVariables.RemoveAt(index);
                IsDirty = true;
            }
            // CollectionChanged has already recomputed for each removal. This runs once more after
            // the last one.
            ComputePriceCheckerResults();
        }

        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }
        /// <summary>
        /// Checks the rules in order and stops at the first one that fails, leaving its message in
        /// ErrorText. These rules are: not read-only, a market size present, and for each variable
        /// a label, a non-numeric label, a value, and a label that is unique and not reserved.
        /// </summary>
        private bool CanCloseWindowSave(Window window)
        {
            ErrorText = string.Empty;
            if (_isreadonly)
            {
                ErrorText = "Pricing information is read only.  Changes cannot be saved.";
                return false;
            }

            if (string.IsNullOrEmpty(MarketSize))
            {
                ErrorText = "Market size cannot be blank.";
                return false;
            }

            foreach (var udf in UserDefinedVariables)
            {
                if (string.IsNullOrWhiteSpace(udf.Label))
                {
                    ErrorText = "A user-defined variable is missing a label.";
                    return false;
                }

                // Number detection uses the application's current culture, so whether a label such
                // as "1,5" counts as a number depends on that culture.
                if (udf.Label.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture, false))
                {
                    ErrorText = "A user-defined variable cannot have a number as a label.";
                    return false;
                }

                if (string.IsNullOrWhiteSpace(udf.Value))
                {
                    ErrorText = "A user-defined variable is missing a value.";
                    return false;
                }

                // Labels key the saved variables, and the market size is saved under its
                // reserved key, so a repeated or reserved label would overwrite another value.
                if (udf.Label == "Reserved_Market_Size" || UserDefinedVariables.Count(x => x.Label == udf.Label) > 1)
                {
                    ErrorText = "A user-defined variable label is used more than once or is reserved.";
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Leaves IsDirty as it is, so the caller sees whether edits were made.
        /// </summary>
        private void CloseWindowSave(Window window)
        {
            window.Close();
        }

        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }
        /// <summary>
        /// Clears IsDirty before closing, so the caller treats the dialog as unchanged.
        /// </summary>
        private void CloseWindowCancel(Window window)
        {
            IsDirty = false;
            window.Close();
        }

        /// <summary>
        /// Restores dialog state from keys built as the breadcrumbs joined by dots, then
        /// ".PricingInfoViewModel" and a name. For example, breadcrumbs "Sim" and "Main" give
        /// "Sim.Main.PricingInfoViewModel.SelectedTabIndex". Nothing is read when breadcrumbs are
        /// null or empty.
        /// </summary>
        void IPersistUIStateInfo.LoadStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs?.Any() == true)
            {
                var key = string.Join(".", breadcrumbs) + $".{nameof(PricingInfoViewModel)}";
                if (stateinfostore.ContainsKey(key + ".SelectedTabIndex"))
                {
                    SelectedTabIndex = Convert.ToInt32(stateinfostore[key + ".SelectedTabIndex"]);
                }

                if (stateinfostore.ContainsKey(key + ".PricingSelectedIndex"))
                {
                    PricingSelectedIndex = Convert.ToInt32(stateinfostore[key + ".PricingSelectedIndex"]);
                }

                if (stateinfostore.ContainsKey(key + ".CostSelectedIndex"))
                {
                    CostSelectedIndex = Convert.ToInt32(stateinfostore[key + ".CostSelectedIndex"]);
                }

                // Choices are stored by attribute position and written back under the current
                // label of that attribute. Each write fires a recompute through
                // DictionaryValueChanged.
                for (var i = 0; i < AttributeInfo.Count; i++)
                {
                    if (stateinfostore.ContainsKey(key + ".PriceCheckerProduct." + i.ToString()))
                    {
                        PriceCheckerProduct[0][AttributeInfo[i].Label] = stateinfostore[key + ".PriceCheckerProduct." + i.ToString()];
                    }
                }

                if (stateinfostore.ContainsKey(key + ".Orientation"))
                {
                    PriceCheckerOrientation = stateinfostore[key + ".Orientation"].FromString<Orientation>();
                }
                // Restored before the share and market size, so the recomputes those setters
                // trigger already use the restored flag.
                if (stateinfostore.ContainsKey(key + ".UsePriceCheckShare"))
                {
                    UsePriceCheckAssumptions = Convert.ToBoolean(stateinfostore[key + ".UsePriceCheckShare"], CultureInfo.InvariantCulture);
                }
                if (stateinfostore.ContainsKey(key + ".PriceCheckShare"))
                {
                    PriceCheckShare = Convert.ToInt32(stateinfostore[key + ".PriceCheckShare"]);
                }
                if (stateinfostore.ContainsKey(key + ".PriceCheckMarketSize"))
                {
                    PriceCheckMarketSize = Convert.ToInt32(stateinfostore[key + ".PriceCheckMarketSize"]);
                }

            }
        }

        /// <summary>
        /// Writes the same keys that LoadStateInfo reads, overwriting earlier values. Nothing is
        /// written without breadcrumbs.
        /// </summary>
        void IPersistUIStateInfo.SaveStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs?.Any() == true)
            {
                var key = string.Join(".", breadcrumbs) + $".{nameof(PricingInfoViewModel)}";

                stateinfostore[key + ".SelectedTabIndex"] = SelectedTabIndex.ToString();
                stateinfostore[key + ".PricingSelectedIndex"] = PricingSelectedIndex.ToString();
                stateinfostore[key + ".CostSelectedIndex"] = CostSelectedIndex.ToString();

                for (var i = 0; i < AttributeInfo.Count; i++)
                {
                    // The choice of each attribute is saved under its index, not its label.
                    stateinfostore[key + ".PriceCheckerProduct." + i.ToString()] = PriceCheckerProduct[0][AttributeInfo[i].Label] as string;
                }

                stateinfostore[key + ".Orientation"] = PriceCheckerOrientation.ToString();
                stateinfostore[key + ".UsePriceCheckShare"] = UsePriceCheckAssumptions.ToString(CultureInfo.InvariantCulture);
                stateinfostore[key + ".PriceCheckShare"] = PriceCheckShare.ToString();
                stateinfostore[key + ".PriceCheckMarketSize"] = PriceCheckMarketSize.ToString();
            }
        }
        /// <summary>
        /// One editable name/value row. LabelChanged and ValueChanged fire only when SetProperty
        /// reports a real change.
        /// </summary>
        internal class UDF : BindableBase
        {
            private string _label;
            private string _value;

            /// <summary>
            /// Plain public delegate fields rather than events. Create and ToModel attach handlers
            /// to them with += and -=.
            /// </summary>
            public EventHandler LabelChanged;
            public EventHandler ValueChanged;

            public string Label
            {
                get { return _label; }
                set
                {
                    if (SetProperty(ref _label, value))
                    {
                        LabelChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            public string Value
            {
                get { return _value; }
                set
                {
                    if (SetProperty(ref _value, value))
                    {
                        ValueChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
    }

}
