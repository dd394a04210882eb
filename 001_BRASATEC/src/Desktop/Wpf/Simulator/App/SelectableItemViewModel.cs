/*
 * Holds a labelled check box and tells its owner, through the constructor's callback, each time
 * the box is set to checked; unchecking only raises the property change.
 */
using Prism.Mvvm;
using System;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class SelectableItemViewModel : BindableBase
    {
        private readonly Action<SelectableItemViewModel> _isCheckedHandler;
        private bool _isChecked;

        public SelectableItemViewModel(string label, Action<SelectableItemViewModel> isCheckedHandler)
        {
            Label = label;
            _isCheckedHandler = isCheckedHandler;
        }

        public string Label { get; }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetProperty(ref _isChecked, value);

                if (_isChecked)
                {
                    // Runs on every assignment of true, even when the box was already checked, so
                    // the handler must be non-null by then.
                    _isCheckedHandler(this);
                }
            }
        }
    }
}
