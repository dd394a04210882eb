/*
 * Each time the context menu opens, it copies the DataContext of the menu's resolved placement
 * target onto the menu. Bindings inside the menu then see the target element's data.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Infragistics.Controls.Menus;
using System.Diagnostics.CodeAnalysis;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  [ExcludeFromCodeCoverage]
  class PassDataContextToContextMenu : Behavior<XamContextMenu>
  {
    protected override void OnAttached()
    {
      AssociatedObject.Opened += AssociatedObject_Opened;
    }

    protected override void OnDetaching()
    {
      AssociatedObject.Opened -= AssociatedObject_Opened;
    }

    void AssociatedObject_Opened(object sender, OpenedEventArgs e)
    {
      var parent = (FrameworkElement)AssociatedObject.PlacementTargetResolved;
      AssociatedObject.DataContext = parent.DataContext;
    }
  }
}
