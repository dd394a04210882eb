using BRASATEC.Windows.Application;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// Unlike CheckBoxOption, an entry starts disabled until IsEnabled is set.
    /// </summary>
    internal class ComboBoxOption : ViewModelBase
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
