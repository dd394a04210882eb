/*
 * Keeps one product's name, an optional availability value and a selection flag for data binding;
 * only changes to Selected raise a property-changed notification.
 */
using Prism.Mvvm;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class ProductHitProbability : BindableBase
    {
        private bool _selected;

        public string ProductName { get; private set; }
        public float? Availability { get; set; }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RaisePropertyChanged("Selected");
            }
        }

        public ProductHitProbability(string productname)
        {
            ProductName = productname;
        }
    }
}
