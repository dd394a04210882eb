/*
 * Window whose code-behind loads the XAML and binds a freshly built test view model as its data
 * context.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	[ExcludeFromCodeCoverage]
	partial class AttributeHelperTestWindow : Window
	{
		public AttributeHelperTestWindow()
		{
			InitializeComponent();
			// In the designer the data context stays unset, so no view model is built there.
			if (DesignerProperties.GetIsInDesignMode(this))
				return;
			DataContext = AttributeHelperTestViewModel.Create();
		}
	}
}
