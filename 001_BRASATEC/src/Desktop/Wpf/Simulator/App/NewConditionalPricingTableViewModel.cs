/*
 * Backs the modal dialog that defines a new conditional price table: the user picks one price
 * attribute and at least one other attribute it depends on. Create builds one checkbox per
 * attribute of the exercise. Choosing a price attribute checks and locks its checkbox and clears
 * all the others. Save is allowed only when CanCloseWindowSave passes, and IsDirty becomes true
 * only through save. The caller reads IsDirty, PriceAttributeIdx and ParticipatingAttributeIndices
 * after the dialog closes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class NewConditionalPricingTableViewModel : BindableBase
    {
        /// <summary>
        /// Starts false and is set only by save, so closing any other way leaves it false.
        /// </summary>
        public bool IsDirty { get; private set; } = false;
        private string _errortext = string.Empty;

        private ObservableCollection<CheckBoxOption> _participatingoptions;
        /// <summary>
        /// Toggled so that the save command re-runs its check when a checkbox changes, since Prism
        /// only reacts to raised properties.
        /// </summary>
        private bool _haveCheckboxesChanged;

        private NewConditionalPricingTableViewModel()
        {
            CloseWindowSaveCommand   = new DelegateCommand<AddConditionalPriceTableWindow>(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new DelegateCommand<AddConditionalPriceTableWindow>(CloseWindowCancel);
            CloseWindowSaveCommand.ObservesProperty(()   => PriceAttributeIdx);
            CloseWindowSaveCommand.ObservesProperty(() => HaveCheckboxesChanged);
        }

        public static NewConditionalPricingTableViewModel Create(ConditionalPricingViewModel conditionalpricingvm, IAttributeTable attinfo)
        {
            var vm = new NewConditionalPricingTableViewModel
            {
                ConditionalPricingVM = conditionalpricingvm,
                AttributeInfo = attinfo
            };

            var list = new ObservableCollection<CheckBoxOption>();
            for (int i = 0; i < vm.AttributeInfo.Count; i++)
            {
                // PriceAttributeIdx is still -1 here, so every checkbox starts unchecked and
                // enabled.
                bool itemIsChecked = (i == vm.PriceAttributeIdx);
                var option = new CheckBoxOption(vm.AttributeInfo[i].Label, itemIsChecked, i, true) { IsEnabled = !itemIsChecked };
                option.IsDirtyChanged += (sender, args) =>
                {
                    // Only flips the flag when it changes, so CanCloseWindowSave resets it each
                    // time; without that reset a second checkbox change would not trigger a new
                    // check.
                    vm.HaveCheckboxesChanged = true;
                    //set IsDirty to false because....for some reason, when you have the mouse over the checkbox, it makes IsDirty seem to
                    //have been changed, even if you just hover over it.  So we need to turn it back off.  Yes, I know that the program
                    //should not be that sensitive, but why fight it.  :)
                    option.IsDirty = false;
                };
                list.Add(option);
            }

            vm.ParticipatingOptions     = list;
            return (vm);
        }

        public ConditionalPricingViewModel       ConditionalPricingVM { get; private set; }
        public IAttributeTable                   AttributeInfo        { get; private set; }

        /// <summary>
        /// Rebuilt on each read, with one entry per attribute, so list position equals attribute
        /// index. Attributes already priced by any table in the parent window, included or not, are
        /// marked but stay selectable.
        /// </summary>
        public List<ComboBoxOption> AvailableAttributes
        {
            get
            {
                List<ComboBoxOption> col = new List<ComboBoxOption>();
                for (int i = 0; i < AttributeInfo.Count; i++)
                {
                    bool used = ConditionalPricingVM.PricingTables.Select((v => v.PriceAttributeIdx)).Contains(i);
                    col.Add(new ComboBoxOption { Name = AttributeInfo[i].Label + (used ? " (already used)" : ""), IsEnabled = true });
                }

                return col;
            }
        }

        private int _priceattributeidx = -1;
        public  int PriceAttributeIdx
        {
            get => _priceattributeidx;
            // Choosing a new price attribute unchecks every other option, so any participating
            // attributes already picked are lost. For example, with 4 attributes and value 2, only
            // option 2 is checked and it is disabled.
            set
            {
                _priceattributeidx = value; 
                if (ParticipatingOptions != null)
                {
                    for (int i = 0; i < ParticipatingOptions.Count; i++)
                    {
                        var option = ParticipatingOptions[i];

                        bool itemIsChecked = i == _priceattributeidx;
                        option.IsChecked = itemIsChecked;
                        option.IsEnabled = !itemIsChecked;
                    }
                }
                RaisePropertyChanged("PriceAttributeIdx");
                RaisePropertyChanged("ParticipatingOptions");
            }
        }

        public ObservableCollection<CheckBoxOption> ParticipatingOptions
        {
            get => _participatingoptions;
            set
            {
                _participatingoptions = value;
                RaisePropertyChanged("IsEnabled");
                RaisePropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Includes the price attribute itself, since its checkbox is always checked once one is
        /// chosen.
        /// </summary>
        public IEnumerable<int> ParticipatingAttributeIndices => ParticipatingOptions.Where(v => v.IsChecked).Select(v => v.Index);

        public bool HaveCheckboxesChanged
        {
            get => _haveCheckboxesChanged;
            set
            {
                if (value != _haveCheckboxesChanged)
                {
                    SetProperty(ref _haveCheckboxesChanged, value);
                    RaisePropertyChanged("HaveCheckboxesChanged");
                }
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

        public DelegateCommand<AddConditionalPriceTableWindow> CloseWindowSaveCommand { get; private set; }
        private void CloseWindowSave(AddConditionalPriceTableWindow window)
        {
            IsDirty = true;
            window.Close();
        }

        /// <summary>
        /// Evaluated whenever PriceAttributeIdx or HaveCheckboxesChanged is raised.
        /// </summary>
        private bool CanCloseWindowSave(AddConditionalPriceTableWindow a)
        {
            HaveCheckboxesChanged = false;
            if (PriceAttributeIdx == -1)
            {
                ErrorText = "Please select a price attribute.";
                return (false);
            }

            // Requires at least 2 checked options: the price attribute, which is always checked,
            // plus at least one attribute that determines it.
            if (ParticipatingOptions.Count(v => v.IsChecked) < 2)
            {
                ErrorText = "Please select one or more attributes to determine price.";
                return (false);
            }
            ErrorText = string.Empty;
            return (true);
        }

        public DelegateCommand<AddConditionalPriceTableWindow> CloseWindowCancelCommand { get; private set; }
        private void CloseWindowCancel(AddConditionalPriceTableWindow window)
        {
            IsDirty = false;
            window.Close();
        }
    }
}
