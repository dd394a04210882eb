/*
 * Controls the open state of the nested CurrencyTool: clicking the currency radio button opens it,
 * and clicking the menu tool itself closes it if it is open.
 */
using Infragistics.Windows.Ribbon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// Interaction logic for CurrencyMenuTool.xaml
    /// </summary>
    internal partial class CurrencyMenuTool : MenuTool
    {
        public CurrencyMenuTool()
        {
            InitializeComponent();
        }

        private void CurrencyMenuTool_OnClick(object sender, RoutedEventArgs e)
        {
            if (CurrencyTool.IsOpen)
            {
                CurrencyTool.IsOpen = false;
            }
        }

        private void CurrencyRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            CurrencyTool.IsOpen = true;
        }
    }
}
