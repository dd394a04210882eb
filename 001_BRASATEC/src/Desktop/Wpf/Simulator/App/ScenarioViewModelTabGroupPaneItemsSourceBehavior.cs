/*
 * Customizes a tab group bound to scenario view models. Opening a tab's menu puts its label into
 * edit mode. Closing a tab asks for confirmation and, on yes, removes the scenario's saved
 * results. Items that are not scenarios are never confirmed, so they are not closed.
 */
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  [ExcludeFromCodeCoverage]
  class ScenarioViewModelTabGroupPaneItemsSourceBehavior : TabGroupPaneItemsSourceBehavior
  {
    protected override void OnMenuOpening(object item)
    {
      if (item is ScenarioViewModel tab)
      {
        tab.IsEditingLabel = true;
      }
    }

    protected override bool OnConfirmClose(object item)
    {
      bool okToDelete = false;
      if (item is ScenarioViewModel tab)
      {
        okToDelete = MessageBox.Show($"Are you sure you want to delete this scenario '{tab.Label}'?", "Delete scenario",
           MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        // Saved results are removed only after the user answers Yes.
        if (okToDelete)
          tab.RemoveSavedResults();
      }

      return okToDelete;
    }
  }

}
