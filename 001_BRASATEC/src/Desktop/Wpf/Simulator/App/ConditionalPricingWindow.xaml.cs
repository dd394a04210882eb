/*
 * Code-behind that only loads the conditional pricing window's XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	/// <summary>
	/// Interaction logic for ConditionalPricingWindow.xaml
	/// </summary>
	[ExcludeFromCodeCoverage]
	partial class ConditionalPricingWindow : Window
	{
		public ConditionalPricingWindow()
		{
			InitializeComponent();
		}
	}
}
