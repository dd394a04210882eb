/*
 * Builds the view model for a dialog that adds a cost table or an incremental-price table, either
 * as a single table or as one table per level. Create reads the command text to pick the table
 * type and per-level mode. It then splits the attributes into price attributes, which fill a
 * picker, and other attributes, which become checkboxes. Finally it proposes a default label that
 * no existing pricing or cost table uses. The save command is enabled only while
 * CanCloseWindowSave passes, and IsDirty records whether the dialog was closed through save.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Application;
using BRASATEC.Analysis.Simulation;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	class NewPricingInfoTableViewModel : BindableBase
	{
		#region member variables

		/// <summary>
		/// This is a position in AvailablePriceAttributes, not an attribute index: with price
		/// attributes 1 and 3 the options are [1, 3], so index 1 selects attribute 3 through that
		/// option's Value.
		/// </summary>
		private int _priceattribute;

		/// <summary>
		/// Holds every existing pricing and cost table label, so a new table's label must differ
		/// from both kinds.
		/// </summary>
		private readonly UniqueLabelManager _labelmgr = new UniqueLabelManager();

		private string _label = string.Empty;
		private string _errortext = string.Empty;
		
		#endregion // member variables


		#region constructor

		private NewPricingInfoTableViewModel()
		{
			CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave);
			CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);

			// Label raises PropertyChanged through SetProperty, so each edit re-runs
			// CanCloseWindowSave and refreshes ErrorText.
			CloseWindowSaveCommand.ObservesProperty(() => Label);
			CloseWindowSaveCommand.ObservesProperty(() => ParticipatingAttributeCheckboxes);

			// Label comparisons ignore case, so "new price table" clashes with an existing "New
			// Price Table".
			_labelmgr.CaseSensitive = false;
		}

		public static NewPricingInfoTableViewModel Create(IAttributeTable attinfo, 
			PricingInfoViewModel pricinginfo, string command)
		{
			var vm = new NewPricingInfoTableViewModel();

			// Any command without "Cost" becomes an incremental-price table.
			if (command.Contains("Cost"))
				vm.Type = PricingTableType.Cost;
			else
				vm.Type = PricingTableType.IncrementalPrice;

			// This flag is independent of the type, so "CostPerLevel" gives per-level cost tables.
			vm.PerLevel = command.Contains("PerLevel");

			var checkboxes = new ObservableCollection<CheckBoxOption>();

			var priceAttributeOptions = new List<ComboBoxOption>();
			for (var i = 0; i < attinfo.Count; i++)
			{
				if (attinfo[i].IsPrice)
				{
					// The mark only flags an attribute that an existing incremental-price table
					// already targets; the option stays enabled, so the user can still pick it.
					var ismarked = pricinginfo.PricingTables
						.Where(t => t.Type == PricingInfoTableViewModel.PricingTableVMType.IncrementalPrice
							&& t.PriceAttribute == i)
						.Any();

					priceAttributeOptions.Add(new ComboBoxOption
					{
						Name = attinfo[i].Label + (ismarked ? " (already used)" : ""),
						Value = i,
						IsEnabled = true,
					});
				}
				else
				{
					//  add to array of attributes to deal with
					var newBox = new CheckBoxOption(attinfo[i].Label, false, i, true);

					// The save command is re-queried here because ParticipatingAttributeCheckboxes
					// raises no notification when a box inside it is toggled.
					newBox.IsDirtyChanged += (sender, args) =>
					{
						vm.CloseWindowSaveCommand.RaiseCanExecuteChanged();

						// this is the toggle that makes
						// that odd boolean change to be ignored.
						newBox.IsDirty = false;
					};

					checkboxes.Add(newBox);
				}
			}

			vm.ParticipatingAttributeCheckboxes = checkboxes;
			vm.AvailablePriceAttributes = priceAttributeOptions;

			vm._labelmgr.AddRange(pricinginfo.PricingTables.Select(t => t.Label));
			vm._labelmgr.AddRange(pricinginfo.CostTables.Select(t => t.Label));
			// The default label is made unique against the labels gathered just above, and the
			// wording depends on the table type.
			vm.Label = vm._labelmgr.Uniqueify(vm.Type == PricingTableType.Cost ? "New Cost Table" : "New Price Table", false);

			return vm;
		}
		#endregion // constructor

		#region public properties

		public PricingTableType Type { get; private set; }
		public bool PerLevel { get; private set; }

		public string WindowTitle
		{
			get
			{
				if (PerLevel)
					return Type == PricingTableType.Cost 
						? "Add Cost Tables" : "Add Incremental Price Tables";

				return Type == PricingTableType.Cost 
					? "Add a Cost Table" : "Add an Incremental Price Table";
			}
		}

		public ObservableCollection<CheckBoxOption> ParticipatingAttributeCheckboxes
		{ get; set; }

		public string ParticipatingAttributesText
		{
			get
			{
				if (PerLevel)
					return Type == PricingTableType.Cost
						? "Select the attributes that have costs for each level:"
						: "Select the attributes that have incremental prices for each level:";

				return Type == PricingTableType.Cost
					? "Select the attributes that determine the cost:"
					: "Select the attributes that determine the incremental price (to be added to base price):";
			}
		}

		public Visibility PriceAttributesVisibility
		{
			get 
			{
				return this.Type == PricingTableType.Cost
					? Visibility.Collapsed : Visibility.Visible;
			}
		}
		public string PriceAttributesText
		{
			get
			{
				return PerLevel
					? "The incremental prices in these tables should be added to the following price attribute:"
					: "The incremental prices in this table should be added to the following price attribute:";
			}
		}
		
		public IEnumerable<ComboBoxOption> AvailablePriceAttributes
		{ get; private set; }

		public int PriceAttributeSelectedIndex
		{
			get { return _priceattribute; }
			set 
			{ 
				_priceattribute = value;
				RaisePropertyChanged("PriceAttributeSelectedIndex");
			}
		}

		/// <summary>
		/// The label box is hidden in per-level mode, and CanCloseWindowSave skips its label checks
		/// in that same mode.
		/// </summary>
		public Visibility TableLabelVisibility
		{
			get 
			{
				return PerLevel ? Visibility.Collapsed : Visibility.Visible;
			}
		}
		public string Label
		{ 
			get { return _label; }
			set 
			{
				SetProperty(ref _label, value);
			}
		}

		public string ErrorText
		{
			get { return _errortext; }
			set 
			{ 
				_errortext = value;
				RaisePropertyChanged("ErrorText");
			}
		}

		/// <summary>
		/// This is true only after a save. It is false after a cancel, and it stays at its default
		/// false if the window is closed any other way.
		/// </summary>
		public bool IsDirty { get; private set; }

		
		#endregion // public properties


		#region close window commands

		public DelegateCommand<Window> CloseWindowSaveCommand
		{ get; private set; }

		/// <summary>
		/// The checks run in order and the first failure sets ErrorText. Save is allowed only when
		/// at least one attribute is checked and, for a single table, the label is non-blank and
		/// not already taken.
		/// </summary>
		private bool CanCloseWindowSave(Window window)
		{
			if (ParticipatingAttributeCheckboxes.Count(v => v.IsChecked) < 1)
			{
				ErrorText = "Please select one or more attributes.";
				return false;
			}

			if (!PerLevel)
			{
				if (string.IsNullOrWhiteSpace(Label))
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

			// This clears a message left by an earlier failed check once everything passes.
			ErrorText = string.Empty;
			return true;
		}

		private void CloseWindowSave(Window window)
		{
			IsDirty = true;
			window.Close();
		}

		public DelegateCommand<Window> CloseWindowCancelCommand
		{ get; private set; }

		private void CloseWindowCancel(Window window)
		{
			IsDirty = false;
			window.Close();
		}

		#endregion // close window commands


	}
}
