using System;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Prism.Commands;
using Prism.Mvvm;

using BRASATEC.Desktop.Wpf.Application;
using BRASATEC;
using BRASATEC.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	class NettedSharesViewModel : BindableBase
	{
        public class NetShareInfoItem
        {
            public NetShareInfoItem(Action action)
            { _checkaction = action; }

            public string Label { get; set; }

            private bool _ischecked = false;
            public bool Checked
            {
                get { return _ischecked; }
                set {  _ischecked = value; _checkaction?.Invoke(); }
            }

            public bool Valid { get; set; }

			private readonly Action _checkaction;
		}

		public class NetShareInfo
		{
            public NetShareInfo(Action action)
            { _labelchangeaction = action; }

			public string Label
			{
				get => _label;
				set
				{ _label = value; _labelchangeaction?.Invoke(); }
			}

			public NetShareInfoItem[] Products { get; set; }

			private string _label = string.Empty;
			private readonly Action _labelchangeaction;
		}


		#region member variables

		private bool _isloading;
		private bool _isreadonly;

		private List<string> _optionLabels = new List<string>();

		public bool IsDirty;

		private ObservableCollection<NetShareInfo> _nettedShares =
			new ObservableCollection<NetShareInfo>();

		#endregion // member variables


		#region constructor

		private NettedSharesViewModel()
		{
			AddNettedShareCommand = new DelegateCommand(AddNettedShare, CanAddNettedShare);
			RemoveNettedShareCommand = new DelegateCommand(RemoveNettedShare);
			CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave)
				.ObservesProperty(() => NettedShareCollection);
			CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
		}

		public static NettedSharesViewModel Create(IEnumerable<string> labels, 
			IDictionary<string, string[]> netshares,
			bool isreadonly
			)
		{
			var vm = new NettedSharesViewModel
			{
				_isreadonly = isreadonly,
				_optionLabels = labels.ToList()
			};

			if (netshares != null)
			{
				// Item setters call NettedShareChanged, so the flag keeps building rows from saved
				// data from marking the dialog dirty or re-querying save.
				vm._isloading = true;  // don't record dirty changes in here

				foreach (string netlabel in netshares.Keys)
				{
					var includedoptions = netshares[netlabel];

					var products = new List<NetShareInfoItem>();

					products.AddRange(vm._optionLabels.Select(x => new NetShareInfoItem(vm.NettedShareChanged)
					{
						Label = x,
						Checked = includedoptions.Contains(x),
						Valid = true
					}));

					//  add orphans to the netted products list... so that they can be trimmed on save
					products.AddRange(includedoptions.Where(x => !vm._optionLabels.Contains(x)).Select(x => new NetShareInfoItem(vm.NettedShareChanged)
					{
						Label = x,
						Checked = true,
						Valid = false
					}));

					vm._nettedShares.Add(new NetShareInfo(vm.NettedShareChanged)
					{
						Label = netlabel,
						Products = products.ToArray()
					});

				}

				vm._isloading = false;
			}

			return vm;
		}

		#endregion // constructor


		#region public properties

		public ObservableCollection<NetShareInfo> NettedShareCollection
		{
			get { return _nettedShares; }
			set 
			{ 
				_nettedShares = value;
				RaisePropertyChanged("NettedShareCollection");
			}
		}

		private string _errortext = string.Empty;
		public string ErrorText
		{
			get { return _errortext; }
			set 
			{ 
				_errortext = value;
				RaisePropertyChanged("ErrorText");
			}
		}
		
		#endregion // public properties


		#region Add Netted Share Command
		public DelegateCommand AddNettedShareCommand
		{ get; private set; }

		private bool CanAddNettedShare()
		{
			bool canadd = true;
			bool cansave = true;

			ProcessErrors(ref canadd, ref cansave);

			return canadd;
		}

		private void AddNettedShare()
		{
			var manager = new UniqueLabelManager();
			manager.AddRange(_optionLabels);
			// Existing share labels are added with false and product labels with the default flag;
			// combined with Uniqueify, the new name differs from both, which check #3 relies on.
			manager.AddRange(_nettedShares.Select(x => x.Label), false);
			string newlabel = manager.Uniqueify("My Netted Share", true);

			var newshare = new NetShareInfo(NettedShareChanged)
			{
				Label = newlabel,
			};

			// Setting Checked on each new item fires NettedShareChanged; the flag stops that from
			// marking dirty, and IsDirty is set once after the share is added.
			_isloading = true;  //  don't record
			newshare.Products = _optionLabels.Select(x => new NetShareInfoItem(NettedShareChanged)
			{
				Label = x,
				Checked = false,
				Valid = true
			}).ToArray();
			_isloading = false;	//  resume recording

			_nettedShares.Add(newshare);

			IsDirty = true;

			//  because NetShareInfo doesn't bubble events or up notifications from any properties it may contain, I need to notify
			//  that the collection had changed for the grid to catch it and refresh
			RaisePropertyChanged("NettedShareCollection");
		}

		/// <summary>
		/// Called by every share label change and product check toggle; outside loading it marks
		/// the dialog dirty and re-evaluates whether save is allowed.
		/// </summary>
		private void NettedShareChanged()
		{
			if (_isloading)
				return;  // don't record anything while loading

			IsDirty = true;
			CloseWindowSaveCommand.RaiseCanExecuteChanged();
		}

		#endregion // Add Netted Share Command

		#region Remove Netted Share Command
		public DelegateCommand RemoveNettedShareCommand
		{ get; private set; }

		private void RemoveNettedShare()
		{
			// SelectedIndex is bound from the grid; -1 means no row, and any other value must be a
			// valid index into the collection or RemoveAt throws.
			if (SelectedIndex == -1)
				return;

			if (MessageBox.Show("Are you sure you want to delete this netted share?",
				SimulatorApp.MessageBoxTitle,
				MessageBoxButton.YesNo,
				MessageBoxImage.Question) == MessageBoxResult.Yes)
			{ 
				_nettedShares.RemoveAt(SelectedIndex);

				IsDirty = true;

				//  because NetShareInfo doesn't bubble events or up notifications from any properties it may contain, I need to notify
				//  that the collection had changed for the grid to catch it and refresh
				RaisePropertyChanged("NettedShareCollection");
			}

		}

		// return the selected index on the model.
		public int SelectedIndex
		{ get; set; }

		#endregion // Remove Netted Share Command

		#region Close Window commands
		public DelegateCommand<Window> CloseWindowSaveCommand
		{ get; private set; }

		private void CloseWindowSave(Window window)
		{
			UIServices.SetBusyState();
			window.Close();
		}

		private bool CanCloseWindowSave(Window window)
		{
			// Read-only settings block saving before validation runs, so ErrorText shows this
			// message instead of any data error.
			if (_isreadonly)
			{
				ErrorText = "Settings are read only.  Changes cannot be saved.";
				return false;
			}

			bool canadd = true;
			bool cansave = true;
			
			ProcessErrors(ref canadd, ref cansave);

			return cansave;
		}

		public DelegateCommand<Window> CloseWindowCancelCommand
		{ get; private set; }

		private void CloseWindowCancel(Window window)
		{
			// Cancel clears IsDirty so the caller can treat the close as no change, even after
			// edits.
			IsDirty = false;
			window.Close();
		}

		#endregion // Close Window commands


		// getter for filling out the serialized object
		public SerializableDictionary<string, string[]> NettedShareVariables
		{
			get
			{
				// Keys are share labels, so if two shares share a label the later one replaces the
				// earlier here and check #1 and #2 only see the survivor.
				var netted = new SerializableDictionary<string, string[]>();

				foreach (var n in _nettedShares)
				{
					netted[n.Label] = n.Products.Where(x => x.Checked && x.Valid).Select(x => x.Label).ToArray();
				}

				return netted;
			}
		}

		#region helper functions

		/// <summary>
		/// Resets both flags and ErrorText, then stops at the first failure, so only one message
		/// shows at a time. Missing or duplicate product labels block adding and saving; the share
		/// checks block only saving.
		/// </summary>
		private void ProcessErrors(ref bool canadd, ref bool cansave)
		{
			canadd = cansave = true;
			ErrorText = string.Empty;

			if (_optionLabels.Count ==0)
			{
				canadd = cansave = false;
				ErrorText = "There are no defined products.";
				return;
			}

			//  can't forecast when some products have the same label
			if (_optionLabels.Count > _optionLabels.Distinct().Count())
			{
				canadd = cansave = false;
				ErrorText = "Netted shares cannot be used when products have the same label.";
				return;
			}

			//  when saving
			//	1)	a product is used in only one netted share...
			//	2)	>1 product is defined for each netted share...
			//	3)	no product has the same label as the netted share...

			//  when saving, each netted share must have its own label
			if (_nettedShares.Select(x => x.Label).Distinct().Count() < _nettedShares.Count)
			{
				cansave = false;
				ErrorText = "Two netted shares have the same label.";
				return;
			}

			//  (check #1) when saving, products can only participate in one netted share
			var products = new List<string>();
			// Each access to NettedShareVariables builds a new dictionary from the current check
			// state.
			foreach(string[] selected in NettedShareVariables.Values)
			{
				products.AddRange(selected);	
			}
			// Example: shares {A,B} and {B,C} flatten to A,B,B,C, four entries but three distinct,
			// so save is refused.
			if (products.Count > products.Distinct().Count())
			{
				cansave = false;
				ErrorText = "Two netted shares include the same product.";
				return;
			}

			//  (check #2) when saving, each share must define at least 2 products
			if (NettedShareVariables.Values.Any(v => v == null || v.Length < 2))
			{
				cansave = false;
				ErrorText = "A netted share must include at least two products.";
				return;
			}

			//  (check #3) the label of the netted share must not match any product label
			foreach (string label in NettedShareVariables.Keys)
			{
				if (_optionLabels.Contains(label))
				{
					cansave = false;
					ErrorText = "A netted share ('" + label + "') has the same label as a product.";
					return;

				}

			}

		}

		#endregion // helper functions

	}
}
