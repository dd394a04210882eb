using System;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// What an event handed to a command: the control that raised it, its event arguments and
    /// the command parameter set in the view.
    /// </summary>
    public class EventToCommandArgs
    {
        public EventToCommandArgs(object sender, EventArgs arguments, object commandParameter)
        {
            Sender = sender;
            Arguments = arguments;
            CommandParameter = commandParameter;
        }

        public object Sender { get; }

        public EventArgs Arguments { get; }

        public object CommandParameter { get; }
    }
}
