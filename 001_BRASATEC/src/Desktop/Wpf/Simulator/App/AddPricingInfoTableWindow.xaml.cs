/*
 * Code-behind that only loads the window's XAML layout, with no other logic.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	[ExcludeFromCodeCoverage]
	partial class AddPricingInfoTableWindow : Window
	{
		public AddPricingInfoTableWindow()
		{
			InitializeComponent();
		}
	}
}
