/*
 * Code-behind that only loads the share of preference settings window's XAML layout.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	[ExcludeFromCodeCoverage]
	internal partial class ShareOfPreferenceSettingsWindow : Window
	{
		public ShareOfPreferenceSettingsWindow()
		{
			InitializeComponent();
		}
	}
}
