/*
 * One product's row of share adjustments: a multiplier, a utility shift and a selection flag. Only
 * Selected raises a change notification on its own.
 */
using Prism.Mvvm;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class ShareAdjustment : BindableBase
    {
        public string ProductName { get; private set; }
        public double Multiplier { get; set; }
        public double Utility { get; set; }

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RaisePropertyChanged(nameof(Selected));
            }
        }

        /// <summary>
        /// Public so other classes can announce changes to Multiplier and Utility, whose
        /// auto-properties raise no notification.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        public ShareAdjustment(string productname)
        {
            ProductName = productname;
        }
    }
}
