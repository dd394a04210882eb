/*
 * Backs a WPF dialog for editing attribute information. Create copies each attribute of an
 * IAttributeTable into editable nested view models, FromViewModel writes the edited labels, types,
 * price flags and level values back by position, and the two commands close the window after
 * validation or on cancel. Dirty flags flow upward through IsDirtyChanged events from levels and
 * attributes into the outer IsDirty, which only the cancel command resets. Attributes switched to
 * price after construction are collected so that saving can warn when their level values are still
 * 1, 2, 3 and so on. CanCloseWindowSave gates the save command and writes the reason for any
 * refusal into ErrorText, while expander states are persisted per attribute index through
 * IPersistUIStateInfo.
 */
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    using Core;
    using Application;
    using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
    using BRASATEC.Extensions.Core;
    using BRASATEC.Data;
    using BRASATEC.Data.Conjoint;
    using Prism.Commands;
    using Prism.Mvvm;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Instances come only from the factory methods, because the private constructor leaves
    /// Attributes null until Create fills it.
    /// </summary>
    internal class AttributeInfoViewModel : BindableBase, BRASATEC.Desktop.Wpf.Application.IPersistUIStateInfo
    {
        public bool AllowAttributeLabelEditing { get; private set; }
        public bool AllowLevelLabelEditing { get; private set; }
        public bool AllowLevelValueEditing { get; private set; }

        /// <summary>
        /// True only when Create was given false for all three editing flags; it makes the save
        /// command unavailable.
        /// </summary>
        private bool _isreadonly;
        private bool _hasNoPriceAttribute;
        private bool _isdirty;
        /// <summary>
        /// Holds attributes whose IsPrice was toggled after Create attached its handlers.
        /// Attributes already priced in the model never enter it, because their IsPrice is assigned
        /// before the handler exists.
        /// </summary>
        private List<AttributeViewModel> _newPriceAttributes = new List<AttributeViewModel>();

        public ObservableCollection<AttributeViewModel> Attributes { get; set; }

        public string ErrorText
        {
            get { return _errortext; }
            private set
            {
                _errortext = value;
                RaisePropertyChanged("ErrorText");
            }
        }
        private string _errortext = string.Empty;

        public bool IsFileMenuVersion { get; private set; }

        /// <summary>
        /// CanCloseWindowSave is the save command's CanExecute, so saving is blocked while any
        /// validation rule fails; both commands expect the window as their parameter.
        /// </summary>
        private AttributeInfoViewModel()
        {
            CloseWindowSaveCommand = new DelegateCommand<object>(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new DelegateCommand<object>(CloseWindowCancel);
        }

        /// <summary>
        /// Enables all three kinds of editing and marks the instance so the price-attribute rules
        /// in CanCloseWindowSave apply. It then expands only the first attribute.
        /// </summary>
        public static AttributeInfoViewModel CreateForFileMenu(IAttributeTable model)
        {
            var vm = Create(model, true, true, true);
            vm.IsFileMenuVersion = true;
            for (var i = 0; i < vm.Attributes.Count(); i++)
            {
                vm.Attributes[i].IsExpanded = (i == 0);
            }
            return vm;
        }

        public static AttributeInfoViewModel Create(IAttributeTable model, bool allowattlabelediting, bool allowlevellabelediting, bool allowlevelvalueediting)
        {
            var vm = new AttributeInfoViewModel();
            vm.Attributes = new ObservableCollection<AttributeViewModel>();
            // Attributes are read by position, and FromViewModel later writes back to the same
            // positions.
            for (int i = 0; i < model.Count; i++)
            {
                var attvm = new AttributeViewModel();
                attvm.AttributeLabel = model[i].Label.Trim();
                // IsPrice is assigned before IsContinuous, so the automatic switch to continuous
                // that a price flag causes is overwritten by the model's own VariableType on the
                // next line.
                attvm.IsPrice = model[i].IsPrice;
                attvm.IsContinuous = (model[i].VariableType == VariableDataType.ContinuousReal);

                var levels = new ObservableCollection<AttributeLevelViewModel>();
                // Labels and values are paired by index, and the loop runs over the labels, so
                // values must have at least as many entries as labels.
                var labels = model[i].GetLevelLabels().Select(l => l.Trim()).ToList();
                var values = model[i].GetLevelValues(false).ToList();
                for (int j = 0; j < labels.Count; j++)
                {
                    var levelvm = new AttributeLevelViewModel();
                    levelvm.Label = labels[j];
                    // Values are shown as text formatted by NoScientificNotation in the
                    // application culture, the same culture used to parse them back.
                    levelvm.Value = values[j].NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture);
                    // Handlers are attached after the initial Label and Value are set, so loading
                    // does not make the outer view model dirty. The compound OR keeps the outer
                    // flag true once any level reports a change.
                    levelvm.IsDirtyChanged += (sender, args) =>
                        {
                            vm.IsDirty |= levelvm.IsDirty;
                        };
                    levels.Add(levelvm);
                }
                attvm.Levels = levels;
                attvm.IsDirtyChanged += (sender, args) =>
                    {
                        vm.IsDirty |= attvm.IsDirty;
                    };
                // Only later toggles reach this handler. Turning the price flag on appends the
                // attribute and turning it off removes it, and CloseWindowSave reads the resulting
                // list for its default-value warning.
                attvm.IsPriceChanged += (sender, args) =>
                    {
                        if (attvm.IsPrice)
                        {
                            vm._newPriceAttributes.Add(attvm);
                        }
                        else
                        {
                            vm._newPriceAttributes.Remove(attvm);
                        }
                    };

                vm.Attributes.Add(attvm);
            }
            vm.AllowAttributeLabelEditing = allowattlabelediting;
            vm.AllowLevelLabelEditing = allowlevellabelediting;
            vm.AllowLevelValueEditing = allowlevelvalueediting;
            vm._isreadonly = !vm.AllowAttributeLabelEditing
                && !vm.AllowLevelLabelEditing
                && !vm.AllowLevelValueEditing;
            return vm;
        }

        public bool HasNoPriceAttribute
        {
            get { return _hasNoPriceAttribute; }
            set { SetProperty(ref _hasNoPriceAttribute, value); }
        }

        public void FromViewModel(IAttributeTable attinfo)
        {
            for (int i = 0; i < Attributes.Count; i++)
            {
                var attvm = Attributes[i];
                attinfo[i].Label = attvm.AttributeLabel.Trim();
                attinfo[i].VariableType = (attvm.IsContinuous) ? VariableDataType.ContinuousReal : VariableDataType.Categorical;
                attinfo[i].IsPrice = attvm.IsPrice;
                for (int j = 0; j < attvm.Levels.Count; j++)
                {
                    var levelvm = attvm.Levels[j];
                    attinfo[i][j].Label = levelvm.Label.Trim();
                    attinfo[i][j].Value = (attvm.IsContinuous) ? Convert.ToDouble(levelvm.Value, GlobalApplicationProperties.AppSettings.CurrentCulture) : j + 1;
                }
            }
        }

        /// <summary>
        /// Holds one level's label and value text; each real change sets IsDirty, which the outer
        /// view model picks up through IsDirtyChanged.
        /// </summary>
        internal class AttributeLevelViewModel : BindableBase
        {
            private string _label = string.Empty;

            public string Label
            {
                get { return _label; }
                set
                {
                    // The comparison is made after trimming, so input that differs only by
                    // surrounding spaces neither changes the label nor marks it dirty.
                    // PropertyChanged is raised either way, so bindings receive the trimmed form.
                    if (_label != value?.Trim())
                    {
                        _label = value?.Trim();
                        IsDirty = true;
                    }
                    RaisePropertyChanged("Label");
                }
            }

            private string _value = string.Empty;

            public string Value
            {
                get { return _value; }
                set
                {
                    // Text that parses as a number is replaced by its NoScientificNotation form
                    // before the comparison, so dirtiness is judged on the reformatted text.
                    // Unparsable text is kept as typed, and CanCloseWindowSave reports it.
                    if (double.TryParse(value, NumberStyles.Any, GlobalApplicationProperties.AppSettings.CurrentCulture, out double val))
                    {
                        value = val.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture);
                    }
                    if (_value != value)
                    {
                        _value = value;
                        IsDirty = true;
                    }
                    RaisePropertyChanged("Value");
                }
            }

            private bool _selected;

            public bool Selected
            {
                get { return _selected; }
                set
                {
                    _selected = value;
                    RaisePropertyChanged("Selected");
                }
            }

            public event EventHandler IsDirtyChanged;

            private bool _isdirty;

            public bool IsDirty
            {
                get { return _isdirty; }
                // Raises IsDirtyChanged even when the value is unchanged; the listeners combine
                // the flag with OR.
                internal set
                {
                    _isdirty = value;
                    RaisePropertyChanged("IsDirty");
                    IsDirtyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Holds one attribute's label, type, price flag and levels. Changes to its own properties
        /// set its IsDirty, while level changes reach the outer view model directly through the
        /// level handlers.
        /// </summary>
        internal class AttributeViewModel : BindableBase
        {
            private string _attributelabel = string.Empty;

            public string AttributeLabel
            {
                get { return _attributelabel; }
                set
                {
                    if (_attributelabel != value?.Trim())
                    {
                        _attributelabel = value?.Trim();
                        IsDirty = true;
                    }
                    RaisePropertyChanged("AttributeLabel");
                }
            }

            public ObservableCollection<AttributeLevelViewModel> Levels { get; set; }

            private bool _iscontinuous = false;

            public bool IsContinuous
            {
                get { return _iscontinuous; }
                set
                {
                    if (_iscontinuous != value)
                    {
                        _iscontinuous = value;
                        IsDirty = true;
                    }
                    RaisePropertyChanged("IsContinuous");
                }
            }


            public event EventHandler IsPriceChanged;

            private bool _isprice;

            public bool IsPrice
            {
                get { return _isprice; }
                set
                {
                    // Turning the price flag on forces the attribute to continuous, so its levels
                    // are validated and saved as numbers. IsPriceChanged fires even when the flag
                    // did not change.
                    if (_isprice != value)
                    {
                        _isprice = value;
                        if (_isprice && !IsContinuous)
                        {
                            IsContinuous = true;
                        }
                        IsDirty = true;
                    }
                    RaisePropertyChanged("IsPrice");
                    IsPriceChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            private bool _isexpanded;

            /// <summary>
            /// Expansion is UI state only and does not mark the attribute dirty; LoadStateInfo and
            /// SaveStateInfo persist it.
            /// </summary>
            public bool IsExpanded
            {
                get { return _isexpanded; }
                set
                {
                    _isexpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }

            public event EventHandler IsDirtyChanged;

            private bool _isdirty;

            public bool IsDirty
            {
                get { return _isdirty; }
                internal set
                {
                    _isdirty = value;
                    RaisePropertyChanged("IsDirty");
                    IsDirtyChanged?.Invoke(this, EventArgs.Empty);
                }
            }

        }

        /// <summary>
        /// Returns true when the parsed values are strictly increasing or strictly decreasing, and
        /// also for an empty sequence. For example, 1, 2, 5 passes the first loop, and 5, 3, 1
        /// fails it at 3 but passes the second. Both 1, 3, 2 and 2, 2 fail both loops. Each text
        /// must parse in the application culture, which CanCloseWindowSave checks before calling
        /// this.
        /// </summary>
        private bool ValuesDescendingOrAscending(IEnumerable<string> values)
        {
            //[1] check for ascending
            bool DescendingOK = true;
            // Starting at double.MinValue lets the first value pass the strict comparison; the
            // second loop starts at double.MaxValue for the same reason.
            double last = double.MinValue;
            foreach (var value in values)
            {
                double val = Convert.ToDouble(value, GlobalApplicationProperties.AppSettings.CurrentCulture);
                if (val > last)
                {
                    last = val;
                    continue;
                }
                else
                {
                    DescendingOK = false;
                    break;
                }
            }
            if (DescendingOK)
            {
                return true;
            }

            //[2] check for descending
            bool AscendingOK = true;
            double first = double.MaxValue;
            foreach (var value in values)
            {
                double val = Convert.ToDouble(value, GlobalApplicationProperties.AppSettings.CurrentCulture);
                if (val < first)
                {
                    first = val;
                    continue;
                }
                else
                {
                    AscendingOK = false;
                    break;
                }
            }

            //[3] return true if either one is OK:
            return AscendingOK;
        }

        /// <summary>
        /// Raised on every assignment to IsDirty, including assignments that leave it unchanged.
        /// </summary>
        public event EventHandler IsDirtyChanged;

        public bool IsDirty
        {
            get { return _isdirty; }
            internal set
            {
                _isdirty = value;
                RaisePropertyChanged("IsDirty");
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public DelegateCommand<object> CloseWindowSaveCommand { get; private set; }

        /// <summary>
        /// Warns if needed, then closes the window given as parameter. It copies nothing into the
        /// model; FromViewModel does that.
        /// </summary>
        void CloseWindowSave(object parameter)
        {
            var priceAttributeWarning = "The following newly selected price attributes contain default values:\n\n";

            var addedPriceAttributes = false;
            foreach (var priceAttribute in _newPriceAttributes)
            {
                // A newly chosen price attribute counts as using defaults when each level's text
                // equals its 1-based position. For example, levels "1", "2", "3" are listed, while
                // "1", "2", "4" are not.
                var defaultValuesWereUsed = priceAttribute.Levels.Select((val, index) => new { val, index })
                    .All(pair => pair.val.Value == (pair.index + 1).ToString());
                if (defaultValuesWereUsed)
                {
                    addedPriceAttributes = true;
                    priceAttributeWarning += $"{priceAttribute.AttributeLabel}\n";
                }
            }

            if (addedPriceAttributes)
            {
                priceAttributeWarning +=
                    "\nYour price values should match your actual prices. Press OK to continue or cancel to go back and edit.";
                // Cancel returns without closing so the values can be edited; OK falls through to
                // the close.
                if (MessageBox.Show($"{priceAttributeWarning}", "Attribute Info", MessageBoxButton.OKCancel,
                        MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            // A parameter that is not a Window skips the close.
            var win = parameter as Window;
            if (win != null)
            {
                win.Close();
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure sets ErrorText and returns false;
        /// passing every check clears ErrorText. Because uniqueness is tested before blankness, two
        /// blank attribute labels produce the uniqueness message.
        /// </summary>
        bool CanCloseWindowSave(object parameter)
        {
            if (_isreadonly)
            {
                ErrorText = "Attribute information is read only.  Changes cannot be saved.";
                return false;
            }
            // Counting groups detects duplicates: attributes labelled A, B, A form two groups, not
            // three. The default string comparison is case-sensitive, so A and a count as
            // distinct.
            if (Attributes.Count != Attributes.GroupBy(v => v.AttributeLabel).Select(grp => grp.First()).Count())
            {
                ErrorText = "Attribute Labels must be unique.";
                return false;
            }
            if (Attributes.Any(v => string.IsNullOrEmpty(v.AttributeLabel)))
            {
                ErrorText = "Attribute Labels may not be blank.";
                return false;
            }

            foreach (var attvm in Attributes)
            {
                if (attvm.Levels.Count != attvm.Levels.GroupBy(x => x.Label).Select(grp => grp.First()).Count())
                {
                    var duplicates = attvm.Levels.GroupBy(x => x.Label)
                                        .Where(group => group.Count() > 1)
                                        .Select(group => group.Key)
                                        .ToArray();
                    // A single duplicated label gets a one-line message, and several duplicates
                    // are listed one per line.
                    if (duplicates.Count() == 1)
                    {
                        ErrorText = string.Format("The following level label was duplicated in the attribute '{0}': '{1}'.", attvm.AttributeLabel, duplicates.First());
                    }
                    else
                    {
                        ErrorText = string.Format("The following level labels were duplicated in the attribute '{0}':\n{1}", attvm.AttributeLabel, String.Join("\n", duplicates));
                    }
                    return false;
                }
                if (attvm.Levels.Any(y => string.IsNullOrEmpty(y.Label)))
                {
                    ErrorText = "Level labels may not be blank.";
                    return false;
                }
                // Value rules apply only to continuous attributes, because categorical levels are
                // saved as their positions.
                if (attvm.IsContinuous)
                {
                    // Parsing accepts NumberStyles.Any in the application culture, the same
                    // culture that FromViewModel and ValuesDescendingOrAscending use.
                    if (attvm.Levels.Any(y => string.IsNullOrEmpty(y.Value) || !double.TryParse(y.Value, NumberStyles.Any, GlobalApplicationProperties.AppSettings.CurrentCulture, out _)))
                    {
                        // This test only chooses the message for a failure already found; it
                        // checks whether any level of the attribute contains $, £ or €.
                        if (attvm.Levels.Any(y => y.Value != null && y.Value.IndexOfAny(new[] { '$', '£', '€' }) != -1))
                        {
                            ErrorText = "Level Values may not contain currency symbols. ";
                        }
                        else
                        {
                            ErrorText = "Level Values must be decimal numbers.";
                        }
                        return false;
                    }
                    // Uniqueness is judged on the stored text, not on the parsed numbers.
                    if (attvm.Levels.Count != attvm.Levels.GroupBy(x => x.Value).Select(grp => grp.First()).Count())
                    {
                        ErrorText = "Level Values must be unique.";
                        return false;
                    }
                    if (!ValuesDescendingOrAscending(attvm.Levels.Select(x => x.Value)))
                    {
                        ErrorText = "Level Values must be in ascending or descending order.";
                        return false;
                    }
                }
            }
            // Price rules apply only to the file-menu version. There, some attribute must be a
            // price or HasNoPriceAttribute must be set, but not both.
            if (IsFileMenuVersion)
            {
                if (!HasNoPriceAttribute && Attributes.All(v => !v.IsPrice))
                {
                    ErrorText = "Select a price attribute or check the box that no price attribute is present to continue.";
                    return false;
                }
            }
            if (IsFileMenuVersion && HasNoPriceAttribute)
            {
                if (Attributes.Any(v => v.IsPrice))
                {
                    ErrorText = "You have selected price attributes and also checked the box that no price attribute is present.  Uncheck selected price attributes or uncheck \"no price attribute is present\" to continue.";
                    return false;
                }
            }
            ErrorText = string.Empty;
            return true;
        }

        public DelegateCommand<object> CloseWindowCancelCommand { get; private set; }

        /// <summary>
        /// Clears IsDirty before closing, which raises IsDirtyChanged; the nested view models keep
        /// their own flags.
        /// </summary>
        void CloseWindowCancel(object parameter)
        {
            IsDirty = false;
            var win = parameter as Window;
            if (win != null)
            {
                win.Close();
            }
        }

        /// <summary>
        /// Each key is the breadcrumbs joined with dots, a fixed suffix and the attribute index.
        /// For example, breadcrumbs Sim and Tab give Sim.Tab.AttributeInfoViewModel.Expander0 for
        /// the first attribute.
        /// </summary>
        void BRASATEC.Desktop.Wpf.Application.IPersistUIStateInfo.LoadStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            // When there are no breadcrumbs, or no key is stored for any index, only the first
            // attribute is expanded.
            if (breadcrumbs == null || !breadcrumbs.Any())
            {
                for (int i = 0; i < Attributes.Count(); i++)
                {
                    Attributes[i].IsExpanded = (i == 0);
                }
                return;
            }
            var uuid = string.Join(".", breadcrumbs) + ".AttributeInfoViewModel.Expander";
            var found = false;
            for (int i = 0; i < Attributes.Count(); i++)
            {
                var key = uuid + i.ToString();
                // When some keys are found, indexes without a stored key keep their current state.
                if (stateinfostore.ContainsKey(key))
                {
                    found = true;
                    // Reads with the invariant culture, matching the True or False text that
                    // SaveStateInfo writes.
                    Attributes[i].IsExpanded = Convert.ToBoolean(stateinfostore[key], CultureInfo.InvariantCulture);
                }
            }
            if (!found)
            {
                for (int i = 0; i < Attributes.Count(); i++)
                {
                    Attributes[i].IsExpanded = (i == 0);
                }
            }
        }

        /// <summary>
        /// Writes one key per attribute index and overwrites earlier entries. Without breadcrumbs
        /// nothing is saved, so LoadStateInfo later falls back to its default.
        /// </summary>
        void BRASATEC.Desktop.Wpf.Application.IPersistUIStateInfo.SaveStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs == null || !breadcrumbs.Any())
            {
                return;
            }
            var uuid = string.Join(".", breadcrumbs) + ".AttributeInfoViewModel.Expander";
            for (int i = 0; i < Attributes.Count(); i++)
            {
                var key = uuid + i.ToString();
                stateinfostore[key] = Attributes[i].IsExpanded.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
