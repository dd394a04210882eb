/*
 * Builds, in code, a fixed-width window whose height follows its content, bound to its own
 * ProgressViewModel: a wrapping status line, a 0-to-1 bar and a Cancel button. The task being
 * watched takes Progress and CancellationToken from the window.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BRASATEC.Shared.Progress.Abstractions;

namespace BRASATEC.Desktop.Wpf.Progress
{
    /// <summary>
    /// A small window that shows the progress of a task and lets the user cancel it. The task
    /// gets Progress and CancellationToken; closing the window also cancels.
    /// </summary>
    public class ProgressWindow : Window
    {
        private readonly ProgressViewModel _viewModel = new ProgressViewModel();

        public ProgressWindow()
        {
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            // Setting DataContext first lets the bindings below, which name only a path, resolve
            // against the view model.
            DataContext = _viewModel;

            var status = new TextBlock { Margin = new Thickness(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap };
            status.SetBinding(TextBlock.TextProperty, new Binding(nameof(ProgressViewModel.Status)));

            // The range 0 to 1 matches Value, which the view model clamps to it.
            var bar = new ProgressBar { Height = 18, Minimum = 0, Maximum = 1 };
            bar.SetBinding(System.Windows.Controls.Primitives.RangeBase.ValueProperty, new Binding(nameof(ProgressViewModel.Value)));
            bar.SetBinding(ProgressBar.IsIndeterminateProperty, new Binding(nameof(ProgressViewModel.IsIndeterminate)));

            // IsCancel makes the Escape key click this button, which runs CancelCommand.
            var cancel = new Button { Content = "Cancel", MinWidth = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, IsCancel = true };
            cancel.Command = _viewModel.CancelCommand;

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(status);
            panel.Children.Add(bar);
            panel.Children.Add(cancel);
            Content = panel;

            // Closing the window in any way cancels the token; Cancel does nothing once cancelled
            // or disposed.
            Closed += (sender, e) => _viewModel.Cancel();
        }

        public IProgress<ProgressUpdate> Progress => _viewModel.Progress;

        public CancellationToken CancellationToken => _viewModel.CancellationToken;
    }
}
