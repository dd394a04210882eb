/*
 * A bindable combo box entry pairing a name with an integer value; only IsEnabled notifies, and it
 * starts false.
 */
using Prism.Mvvm;

namespace BRASATEC.Desktop.Wpf.Application
{
    public class ComboBoxOption : BindableBase
    {
        public string Name { get; set; }
        public int Value { get; set; }

        bool _isenabled;
        public bool IsEnabled
        {
            get { return _isenabled; }
            set
            {
                _isenabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }
    }
}
