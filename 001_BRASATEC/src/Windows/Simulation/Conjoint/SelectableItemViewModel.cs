/*
 * Holds one labelled check box and calls an owner-supplied callback, passing itself, each time it
 * is set to checked; unchecking does not call back.
 */
using Prism.Mvvm;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal class SelectableItemViewModel : BindableBase
    {
        private readonly System.Action<SelectableItemViewModel> _isCheckedHandler;
        public SelectableItemViewModel(string label, System.Action<SelectableItemViewModel> isCheckedHandler)
        {
            Label = label;
            _isCheckedHandler = isCheckedHandler;
        }
        
        public string Label { get; }

        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // SetProperty notifies only on an actual change, but the callback below runs on
                // every assignment of true, even when the item was already checked.
                SetProperty(ref _isChecked, value);
                if(_isChecked)
                {
                    _isCheckedHandler.Invoke(this);
                }
            }
        }
    }
}
