using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	[ExcludeFromCodeCoverage]
	internal partial class WtpSettingsWindow : Window
	{
		/// <summary>
		/// The layout lives in the XAML. The code-behind only initialises it.
		/// </summary>
		public WtpSettingsWindow()
		{
			InitializeComponent();
		}
	}
}
