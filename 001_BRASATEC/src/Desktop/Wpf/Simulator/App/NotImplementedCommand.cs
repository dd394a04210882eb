/*
 * A placeholder ICommand that is never executable and, if Execute is called anyway, shows a
 * message box naming the method that called it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    class NotImplementedCommand : ICommand
    {

        public bool CanExecute(object parameter)
        {
            // Returning false keeps controls bound to this command disabled.
            return false;
        }

        public event EventHandler CanExecuteChanged
        {
            // The result of CanExecute never changes, so subscribers are dropped.
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            // Frame 1 is the direct caller of Execute.
            var frame = new StackFrame(1, true);
            MessageBox.Show($"The method '{frame.GetMethod().DeclaringType.Name}.{frame.GetMethod().Name}' has been bound to a command, but no implementation exists yet.");
        }
    }
}
