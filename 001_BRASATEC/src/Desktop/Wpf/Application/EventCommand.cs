using System;
using System.Windows.Input;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// A command bound to a control's event: it runs its action with the event's
    /// EventToCommandArgs.
    /// </summary>
    public class EventCommand : ICommand
    {
        private readonly Action<EventToCommandArgs> _execute;

        public EventCommand(Action<EventToCommandArgs> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter as EventToCommandArgs);
        }
    }
}
