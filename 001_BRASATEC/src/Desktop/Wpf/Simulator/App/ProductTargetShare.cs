/*
 * Holds a product's target share and selection flag, with the name fixed at construction; only
 * Selected notifies itself.
 */
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;
    using Prism.Commands;
    using Prism.Mvvm;
    using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;

    class ProductTargetShare : BindableBase
    {
        public ProductTargetShare(string productname)
        {
            ProductName = productname;
        }

        public string ProductName { get; private set; }

        /// <summary>
        /// Setting this raises no change notification by itself.
        /// </summary>
        public double TargetShare { get; set; }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RaisePropertyChanged("Selected");
            }
        }
        private bool _selected;

        /// <summary>
        /// Using new exposes the base notifier publicly, for outside callers.
        /// </summary>
        public new void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }
    }
}
