using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Infragistics.Windows.DataPresenter.Events;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	[ExcludeFromCodeCoverage]
	internal partial class WtpSettingsWindow : Window
	{
		/// <summary>
		/// The layout lives in the XAML. The code-behind only initialises it and hands the end of
		/// a reference level edit to the view model.
		/// </summary>
		public WtpSettingsWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// An edited reference level marks the settings changed.
		/// </summary>
		private void CustomReferenceLevels_OnEditModeEnded(object sender, EditModeEndedEventArgs e)
		{
			((WtpSettingsViewModel)DataContext).CustomReferenceLevelsEditModeEndedCommand.Execute();
		}
	}
}
