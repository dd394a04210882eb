using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;

namespace BRASATEC.Desktop.Wpf.Data.Segmentation
{
    /// <summary>
    /// A segment option of the segment menu: a demographic variable whose sub-categories are its
    /// categories. A variable is checked when all its categories are, unchecked when none are,
    /// and null (partly checked) otherwise; checking or unchecking it does the same to all its
    /// categories.
    /// </summary>
    public class SegmentVariableViewModel : BindableBase
    {
        private readonly SegmentVariableViewModel _parent;
        private bool? _ischecked;
        private bool _isdirty;
        private bool _isenabled = true;

        public SegmentVariableViewModel(SegmentVariableViewModel parent, string name, bool ischecked)
        {
            _parent = parent;
            Name = name;
            _ischecked = ischecked;
            SubCategories = new ObservableCollection<SegmentVariableViewModel>();
        }

        public string Name { get; private set; }

        public ObservableCollection<SegmentVariableViewModel> SubCategories { get; private set; }

        public bool? IsChecked
        {
            get { return _ischecked; }
            set
            {
                SetChecked(value);
                // A category's change sets its variable's state; a variable's own true or false
                // goes to all its categories.
                if (value.HasValue)
                {
                    foreach (SegmentVariableViewModel category in SubCategories)
                    {
                        category.SetChecked(value);
                    }
                }
                _parent?.UpdateFromSubCategories();
            }
        }

        public bool IsEnabled
        {
            get { return _isenabled; }
            set
            {
                _isenabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Only a real change of the checked state marks the option dirty.
        /// </summary>
        private void SetChecked(bool? value)
        {
            if (value != _ischecked)
            {
                _ischecked = value;
                IsDirty = true;
            }
            RaisePropertyChanged(nameof(IsChecked));
        }

        /// <summary>
        /// Takes the variable's state from its categories.
        /// </summary>
        internal void UpdateFromSubCategories()
        {
            if (SubCategories.Any())
            {
                SetChecked(SubCategories.All(c => c.IsChecked == true) ? true : SubCategories.All(c => c.IsChecked == false) ? false : (bool?)null);
            }
        }

        public event EventHandler IsDirtyChanged;

        public bool IsDirty
        {
            get { return _isdirty; }
            set
            {
                _isdirty = value;
                RaisePropertyChanged(nameof(IsDirty));
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A copy with copies of the categories and the same checked states, without the dirty
        /// state or its handlers.
        /// </summary>
        public SegmentVariableViewModel Clone()
        {
            return Clone(null);
        }

        private SegmentVariableViewModel Clone(SegmentVariableViewModel parent)
        {
            var clone = new SegmentVariableViewModel(parent, Name, false)
            {
                _ischecked = _ischecked,
                _isenabled = _isenabled
            };
            foreach (SegmentVariableViewModel category in SubCategories)
            {
                clone.SubCategories.Add(category.Clone(clone));
            }
            return clone;
        }
    }
}
