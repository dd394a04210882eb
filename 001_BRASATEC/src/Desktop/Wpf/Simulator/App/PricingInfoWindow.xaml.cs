using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for PricingInfoWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class PricingInfoWindow : Window
    {
        /// <summary>
        /// Only loads the XAML; the pricing tables inside it get their columns from
        /// PricingInfoTableViewBehavior.
        /// </summary>
        public PricingInfoWindow()
        {
            InitializeComponent();
        }
    }
}
