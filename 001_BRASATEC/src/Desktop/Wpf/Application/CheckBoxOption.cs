using System;
using System.Linq;

using Prism.Mvvm;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// Checkable menu entry that tracks whether the user changed its state.
    /// </summary>
    public class CheckBoxOption : BindableBase
    {
        bool _ischecked;
        bool _isdirty;
        bool _isenabled = true;

        public string Label { get; private set; }
        public int Index { get; private set; }

        public bool IsChecked
        {
            get { return _ischecked; }
            set
            {
                // Only a real change marks the option dirty, but the change notification is raised
                // either way so bindings refresh.
                if (value != _ischecked)
                {
                    _ischecked = value;
                    IsDirty = true;
                }
                RaisePropertyChanged("IsChecked");
            }
        }

        /// <summary>Indicates whether the check box option is enabled or not.</summary>
        public bool IsEnabled
        {
            get { return _isenabled; }
            set
            {
                if (value != _isenabled)
                {
                    _isenabled = value;
                }
                RaisePropertyChanged("IsEnabled");
            }
        }

        #region IsDirty

        private event EventHandler _isdirtychanged;

        public event EventHandler IsDirtyChanged
        {
            add
            {
                // Ignores a handler already subscribed, so repeated template binding cannot make
                // one change fire twice into the same handler.
                if (_isdirtychanged == null || !_isdirtychanged.GetInvocationList().Contains(value))
                    _isdirtychanged += value;
            }
            remove { _isdirtychanged -= value; }
        }

        public bool IsDirty
        {
            get { return _isdirty; }
            // Raises PropertyChanged on every set, and IsDirtyChanged on every set to true, even
            // when the value stays the same; clearing the flag raises no IsDirtyChanged, so a
            // handler may reset it.
            set 
            { 
                _isdirty = value;
                RaisePropertyChanged("IsDirty");

                if (value && _isdirtychanged != null)
                    _isdirtychanged(this, EventArgs.Empty);
            }
        }

        #endregion

        public CheckBoxOption(string name, bool ischecked = false, int index = -1, bool isenabled = true)
        {
            Label = name;
            // Set through the field, so the initial state does not mark the option dirty.
            _ischecked = ischecked;
            Index = index;
            IsEnabled = isenabled;
        }
    }
}
