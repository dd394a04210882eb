/*
 * Code-behind for a ribbon menu tool with currency radio buttons that opens or closes the
 * CurrencyTool popup on clicks.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Infragistics.Windows.Ribbon;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for CurrencyMenuTool.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class CurrencyMenuTool : MenuTool
    {
        public CurrencyMenuTool()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clicking the tool closes an open CurrencyTool, while a radio button click sets it open.
        /// </summary>
        private void CurrencyMenuTool_OnClick(object sender, RoutedEventArgs e)
        {
            if (CurrencyTool.IsOpen)
                CurrencyTool.IsOpen = false;
        }

        private void CurrencyRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            CurrencyTool.IsOpen = true;
        }
    }
}
