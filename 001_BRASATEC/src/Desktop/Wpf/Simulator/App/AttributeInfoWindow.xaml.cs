/*
 * Code-behind that only loads the window's XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	/// <summary>
	/// Interaction logic for AttributeInfoWindow.xaml
	/// </summary>
	[ExcludeFromCodeCoverage]
	partial class AttributeInfoWindow : Window
	{
		public AttributeInfoWindow()
		{
			InitializeComponent();
		}
	}
}
