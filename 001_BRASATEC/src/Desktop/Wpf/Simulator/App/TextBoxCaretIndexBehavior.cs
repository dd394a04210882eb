/*
 * Moves the caret of the attached TextBox to the end of its text each time the box gains focus, so
 * typing continues after the existing text; the handler is added on attach and removed on detach.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    class TextBoxCaretIndexBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.GotFocus += AssociatedObject_GotFocus;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
        }

        private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            // With empty text, the index becomes 0.
            this.AssociatedObject.CaretIndex = this.AssociatedObject.Text.Length;
        }
    }
}
