/*
 * Hosts the test view model: the constructor loads the XAML, then sets the data context only when
 * running outside the designer.
 */
namespace BRASATEC.Windows.Simulation.Conjoint {
    using System.ComponentModel;
    using System.Windows;

    internal partial class AttributeHelperTestWindow : Window {
        public AttributeHelperTestWindow() {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            DataContext = AttributeHelperTestViewModel.Create();
        }
    }
}
