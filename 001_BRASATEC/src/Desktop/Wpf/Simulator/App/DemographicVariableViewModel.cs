/*
 * Wraps a DemographicVariable as a bindable view-model holding its label, type, import flag and an
 * observable list of category label/value pairs. Create copies the data in, and SetCategories
 * later replaces the categories, optionally carrying existing labels over by matching value. Both
 * category setters run each string through a numeric normalization, so numbers are stored in the
 * current culture's non-scientific form. For collections assigned through the Categories setter,
 * edits to any category and additions or removals in the list are all reported as one Categories
 * change. Rows added in a data grid are hooked in through AddCategoryCommand.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Data.Abstractions;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class DemographicVariableViewModel : BindableBase
    {
        /// <summary>
        /// Private so instances come from Create, which guarantees the command exists before
        /// binding.
        /// </summary>
        private DemographicVariableViewModel()
        {
            AddCategoryCommand = new DelegateCommand<object>(AddCategory);
        }

        /// <summary>
        /// Category strings pass through the CategoryViewModel setters, so they arrive already
        /// normalized.
        /// </summary>
        public static DemographicVariableViewModel Create(DemographicVariable demo, bool include = true)
        {
            var vm = new DemographicVariableViewModel()
            {
                Label = demo.Label,
                Type = demo.VariableType,
            };
            // With no categories the default empty collection is kept rather than replaced.
            if (demo.Categories != null && demo.Categories.Any())
            {
                vm.Categories = new ObservableCollection<CategoryViewModel>(demo.Categories.Select(c => CategoryViewModel.Create(c.Label, c.Value)));
            }
            // Set last; the default is true, so passing false is the only way to exclude the
            // variable.
            vm.IncludeInImport = include;
            return vm;
        }

        private string _label = string.Empty;
        public string Label { get => _label; set { if (value != _label) { _label = value; RaisePropertyChanged(nameof(Label)); } } }

        private VariableType _type;
        public VariableType Type
        {
            get => _type;
            set { if (value != _type) { _type = value; RaisePropertyChanged(nameof(Type)); } }
        }

        /// <summary>
        /// One editable grid row; both properties share the same parse-then-normalize setter logic.
        /// </summary>
        internal class CategoryViewModel : BindableBase
        {
            private string _label = string.Empty;
            [Description("Category Label")]
            public string Label
            {
                get => _label;
                set
                {
                    //attempting to strip out the ridiculous number of zeros trailing data point leftovers from excel, in an attempt to avoid scientific notation being the final result for an otherwise uneventful number
                    if (double.TryParse(value, System.Globalization.NumberStyles.Any, GlobalApplicationProperties.AppSettings.CurrentCulture, out var numresult))
                    {
                        // Text that does not parse as a number under NumberStyles.Any and the
                        // current culture is stored unchanged.
                        value = numresult.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture);
                    }
                    // The comparison uses the normalized text, so assigning a string that
                    // normalizes to the stored value raises no notification.
                    if (value != _label)
                    {
                        _label = value;
                        RaisePropertyChanged(nameof(Label));
                    }
                }
            }
            private string _value = string.Empty;

            [Description("Category Value")]
            public string Value
            {
                get => _value;
                set
                {
                    //attempting to strip out the ridiculous number of zeros trailing data point leftovers from excel, in an attempt to avoid scientific notation being the final result for an otherwise uneventful number
                    if (double.TryParse(value, System.Globalization.NumberStyles.Any, GlobalApplicationProperties.AppSettings.CurrentCulture, out var numresult))
                    {
                        // Same rule as Label: non-numeric text is kept as typed.
                        value = numresult.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture);
                    }
                    // Value is the key SetCategories uses to match labels, so both sides are
                    // compared in normalized form.
                    if (value != _value)
                    {
                        _value = value;
                        RaisePropertyChanged(nameof(Value));
                    }
                }
            }

            /// <summary>
            /// Goes through the setters, so a numeric label such as a plain number string is
            /// normalized like any grid edit.
            /// </summary>
            public static CategoryViewModel Create(string label, string value)
                => new CategoryViewModel
                {
                    Label = label,
                    Value = value,
                };
        }

        /// <summary>
        /// Bound to the grid's record-initialize event; the parameter must be EventToCommandArgs
        /// wrapping InitializeRecordEventArgs.
        /// </summary>
        public DelegateCommand<object> AddCategoryCommand { get; private set; }

        private void AddCategory(object parameter)
        {
            // Following the DataRecord as it appears to be the only point at which
            // it is assured the Category view-model underlying each editable cell
            // has already been initialized, or at least given that reference.
            var record = (parameter as EventToCommandArgs).Arguments as InitializeRecordEventArgs;
            // Requires the record to be a DataRecord whose DataItem is a CategoryViewModel;
            // otherwise the cast yields null and the subscription below fails.
            var dataItem = (record.Record as DataRecord).DataItem as CategoryViewModel;
            // Once here, the category view-model can be monitored for updates
            // made to its values, which are reported as a change to Categories.
            dataItem.PropertyChanged += (sender, e) =>
            {
                // Any property edit on the new row is surfaced as a change of the whole Categories
                // list.
                RaisePropertyChanged(nameof(Categories));
            };
        }

        private ObservableCollection<CategoryViewModel> _categories = new ObservableCollection<CategoryViewModel>();
        public ObservableCollection<CategoryViewModel> Categories
        {
            get => _categories;
            set
            {
                // Reassigning the same instance does nothing, so handlers are not attached twice
                // to it.
                if (value != _categories)
                {
                    _categories = value;
                    // Hooks existing items; items added later are hooked through
                    // AddCategoryCommand instead.
                    foreach(var category in _categories)
                    {
                        category.PropertyChanged += (sender, e) =>
                        {
                            RaisePropertyChanged(nameof(Categories));
                        };
                    }
                    // Add, remove and Clear on the new collection all raise a Categories change.
                    _categories.CollectionChanged += (sender, e) =>
                    {
                        RaisePropertyChanged(nameof(Categories));
                    };
                    // Notifies once for the replacement itself.
                    RaisePropertyChanged(nameof(Categories));
                }
            }
        }

        private bool _includeinimport = true;
        /// <summary>
        /// Flag only stored and notified here; nothing in this class reads it.
        /// </summary>
        public bool IncludeInImport
        {
            get => _includeinimport;
            set { if (value != _includeinimport) { _includeinimport = value; RaisePropertyChanged(nameof(IncludeInImport)); } }
        }

        /// <summary>
        /// Null or empty input clears the current list instead of replacing it.
        /// </summary>
        public void SetCategories(IEnumerable<DemographicVariable.Category> categories, bool preserveexistinglabels)
        {
            if (categories != null && categories.Any())
            {
                // Keyed by normalized Value; two existing categories with the same Value make
                // ToDictionary throw.
                var labels = preserveexistinglabels ? Categories.ToDictionary(k => k.Value, v => v.Label) : null;
                // Assigning through the property attaches the change hooks to the new collection.
                Categories = new ObservableCollection<CategoryViewModel>(categories.Select(c => CategoryViewModel.Create(c.Label, c.Value)));
                // Example: old {Value "1", Label "Male"}, new {Value "1", Label "1"}; after the
                // loop the new row's label is "Male".
                if (labels != null && labels.Any())
                {
                    foreach (var key in labels.Keys)
                    {
                        // Only the first new category with that value gets the old label;
                        // unmatched old values are dropped.
                        var match = Categories.Where(c => c.Value == key).FirstOrDefault();
                        if (match != null)
                        {
                            match.Label = labels[key];
                        }
                    }
                }
            }
            else
            {
                // Clear keeps the same collection instance, so its existing hooks still report the
                // change.
                Categories.Clear();
            }
        }
    }
}
