/*
 * Pushes a text box's value to its binding source when it loses focus. If validation then reports
 * an error, focus goes back to the element that raised the event. Category grid records are passed
 * to the view model as they initialize.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter.Events;
using BRASATEC.Desktop.Wpf.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal partial class DemographicVariableInfoView
    {
        public DemographicVariableInfoView()
        {
            InitializeComponent();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox binding) return;

            // The `Text` property must be bound. The explicit update runs validation now, whatever
            // the binding's trigger is.
            binding.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            if (!Validation.GetHasError(binding)) return;

            // Posted at `Input` priority so that the refocus runs after the current focus change
            // has finished.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(() => (e.OriginalSource as IInputElement).Focus()));
        }

        /// <summary>
        /// Hands each category record the grid initializes to the view model's AddCategoryCommand,
        /// which then follows edits of that category.
        /// </summary>
        private void CategoryGrid_InitializeRecord(object sender, InitializeRecordEventArgs e)
        {
            ((DemographicVariableViewModel)DataContext).AddCategoryCommand.Execute(new EventToCommandArgs(sender, e, null));
        }
    }
}
