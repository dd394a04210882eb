using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Shared.UniqueLabelManager;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// ViewModel for creating a table to store price or cost information about attribute levels.
    /// </summary>
    internal class NewPricingInfoTableViewModel : ViewModelBase
    {
        #region Local Variables

        /// <summary>
        /// Existing table labels are registered here so the default label and the label check in
        /// CanCloseWindowSave both avoid them.
        /// </summary>
        private readonly UniqueLabelManager _labelmgr = new UniqueLabelManager(false, false);
        private string _label = String.Empty;
        private string _errortext = String.Empty;
        private int _priceattribute;

        #endregion

        #region Constructor

        private NewPricingInfoTableViewModel()
        {
            CloseWindowSaveCommand = new BasicCommand(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new BasicCommand(CloseWindowCancel);
            // Labels are compared with CaseSensitive off, both when the default label is generated
            // in Create and when IsUnique runs in CanCloseWindowSave.
            _labelmgr.CaseSensitive = false;
        }

        /// <summary>
        /// Method for creating a NewPricingInfoTableViewModel based upon the provided attribute table, per-scenario pricing information and name indicating the type of pricing table required.
        /// </summary>
        /// <param name="attinfo">IAttributeTable this table will store pricing information about</param>
        /// <param name="pricinginfo">PricingInfoViewModel this table will be added to, containing the existing pricing and cost tables</param>
        /// <param name="command">Command name; it contains "Cost" for cost tables and "PerLevel" for per-level tables</param>
        /// <returns>New NewPricingInfoTableViewModel</returns>
        public static NewPricingInfoTableViewModel Create(IAttributeTable attinfo, PricingInfoViewModel pricinginfo, string command)
        {
            NewPricingInfoTableViewModel vm = new NewPricingInfoTableViewModel();

            // Contains is an ordinal, case-sensitive match, and a null command throws here. Any
            // command without "Cost" yields an incremental price table.
            if (command.Contains("Cost"))
            {
                vm.Type = PricingTableType.Costs;
            }
            else
            {
                vm.Type = PricingTableType.IncrementalPrices;
            }
            // PerLevel is set independently of Type, so there are four combinations, and
            // WindowTitle and the prompt texts branch on both.
            vm.PerLevel = command.Contains("PerLevel");

            ObservableCollection<CheckBoxOption> attributes = new ObservableCollection<CheckBoxOption>();
            List<ComboBoxOption> priceatts = new List<ComboBoxOption>();
            // Non-price attributes become check boxes and price attributes become combo options.
            // Both carry the attribute's index i in attinfo, not their position in these lists.
            for (int i = 0; i < attinfo.Count; i++)
            {
                if (!attinfo[i].IsPrice)
                {
                    attributes.Add(new CheckBoxOption(attinfo[i].Label, false, i));
                }
                else
                {
                    // Any() runs the query during this iteration, so the captured loop variable i
                    // still holds this attribute's index. An attribute already targeted by an
                    // incremental price table stays selectable (IsEnabled is true) and only gets
                    // an " (already used)" suffix.
                    bool alreadyused = pricinginfo.PricingTables.Where(t => t.Type == PricingInfoTableViewModel.PricingTableVMType.IncrementalPrice && t.PriceAttribute == i)?.Any() ?? false;
                    priceatts.Add(new ComboBoxOption { Name = attinfo[i].Label + (alreadyused ? " (already used)" : String.Empty), Value = i, IsEnabled = true });
                }
            }
            vm.ParticipatingAttributes = attributes;
            vm.AvailablePriceAttributes = priceatts;

            // Both pricing and cost table labels go into one manager, so a new table's label must
            // differ from every existing table of either kind.
            vm._labelmgr.AddRange(from t1 in pricinginfo.PricingTables select t1.Label, true);
            vm._labelmgr.AddRange(from t2 in pricinginfo.CostTables select t2.Label, true);
            // This must come after both AddRange calls, or the generated default could match an
            // existing label.
            vm.Label = vm._labelmgr.Uniqueify(vm.Type == PricingTableType.Costs? "New Cost Table" : "New Price Table", false);
            return vm;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the type of pricing table to add.
        /// </summary>
        public PricingTableType Type { get; private set; }

        /// <summary>
        /// Gets whether to add a pricing table for attribute level.
        /// </summary>
        public bool PerLevel { get; private set; }

        /// <summary>
        /// Gets the window title for adding a pricing table.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                if(PerLevel)
                {
                    if(Type == PricingTableType.Costs)
                    {
                        return "Add Cost Tables";
                    }
                    else
                    {
                        return "Add Incremental Price Tables";
                    }
                }
                else
                {
                    if (Type == PricingTableType.Costs)
                    {
                        return "Add a Cost Table";
                    }
                    else
                    {
                        return "Add an Incremental Price Table";
                    }
                }
            }
        }

        /// <summary>
        /// Gets the collection of attributes that can be associated with a pricing table.
        /// </summary>
        public ObservableCollection<CheckBoxOption> ParticipatingAttributes { get; set; }

        /// <summary>
        /// Gets the text for participating attributes.
        /// </summary>
        public string ParticipatingAttributesText
        {
            get
            {
                if (PerLevel)
                {
                    if (Type == PricingTableType.Costs) return "Select the attributes that have costs for each level:";
                    else return "Select the attributes that have incremental prices for each level:";
                }
                else
                {
                    if (Type == PricingTableType.Costs) return "Select the attributes that determine the cost:";
                    else return "Select the attributes that determine the incremental price (to be added to base price):";
                }
            }
        }

        /// <summary>
        /// Gets the visibility for price attributes (Cost - Hidden; Incremental Price - Visible).
        /// </summary>
        public Visibility PriceAttributesVisibility
        {
            get
            {
                if (Type == PricingTableType.Costs) return Visibility.Collapsed;
                else return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets the text for price attributes.
        /// </summary>
        public string PriceAttributesText
        {
            get
            {
                if (PerLevel) return "The incremental prices in these tables should be added to the following price attribute:";
                else return "The incremental prices in this table should be added to the following price attribute:";
            }
        }

        /// <summary>
        /// Gets the available types of price attributes.
        /// </summary>
        public IEnumerable<ComboBoxOption> AvailablePriceAttributes { get; private set; }

        /// <summary>
        /// Gets or sets the price attribute.
        /// </summary>
        public int PriceAttributeSelectedIndex
        {
            get { return _priceattribute; }
            set { _priceattribute = value; RaisePropertyChanged(nameof(PriceAttributeSelectedIndex)); }
        }

        /// <summary>
        /// Gets the visibility for the table label (not applicable to per-attribute level).
        /// </summary>
        public Visibility TableLabelVisibility
        {
            get
            {
                if (!PerLevel) return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets the label for the pricing info.
        /// </summary>
        public string Label
        {
            get { return _label; }
            set
            {
                if (value == _label) return;
                _label = value;
                RaisePropertyChanged(nameof(Label));
            }
        }

        /// <summary>
        /// Gets the error text.
        /// </summary>
        public string ErrorText
        {
            get { return _errortext; }
            set { _errortext = value; RaisePropertyChanged(nameof(ErrorText)); }
        }

        /// <summary>
        /// Gets whether any new pricing tables have been added.
        /// </summary>
        public bool IsDirty { get; private set; }

        #endregion

        #region Save/Cancel Handlers

        /// <summary>
        /// Gets the command to accept the new pricing table settings and close the view.
        /// </summary>
        public BasicCommand CloseWindowSaveCommand { get; private set; }
        private bool CanCloseWindowSave(object parameter)
        {
            // Runs each time the command re-queries and sets ErrorText as a side effect. Checks
            // run in order and the first failure wins. At least one attribute must be checked.
            if(ParticipatingAttributes.Count(v => v.IsChecked) < 1)
            {
                ErrorText = "Please select one or more attributes.";
                return false;
            }

            // Per-level tables have no label to validate; the label box is collapsed via
            // TableLabelVisibility.
            if (!PerLevel)
            {
                if (String.IsNullOrWhiteSpace(Label))
                {
                    ErrorText = "The table label cannot be blank.";
                    return false;
                }

                if (!_labelmgr.IsUnique(Label))
                {
                    ErrorText = "There is already a table with this label.";
                    return false;
                }
            }

            // Clears a message left by an earlier failed check once everything passes.
            ErrorText = String.Empty;

            return true;
        }
        private void CloseWindowSave(object parameter)
        {
            // IsDirty is the result the caller reads after the window closes: true only after
            // Save, false after Cancel.
            IsDirty = true;
            // If the parameter is not a Window, the result flag is still set but nothing is
            // closed.
            Window window = parameter as Window;
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Gets the command to cancel creating an in-process NewPricingInfoTableViewModel and close the view.
        /// </summary>
        public BasicCommand CloseWindowCancelCommand { get; private set; }
        private void CloseWindowCancel(object parameter)
        {
            IsDirty = false;
            Window window = parameter as Window;
            if (window != null)
            {
                window.Close();
            }
        }

        #endregion
    }
}
