using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BRASATEC.Application;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// Collects the messages of a batch of operations (for example the simulations of several
    /// scenarios) instead of showing each one, and shows them together in one message box at
    /// the end. Every message counts as answered with its first answer (Ok or Yes).
    /// </summary>
    public class ErrorAggregatorUserInteraction : IUserInteraction
    {
        private readonly List<string> _errors = new List<string>();

        /// <summary>
        /// The messages collected since the last ClearErrors, in the order they came.
        /// </summary>
        public IEnumerable<string> Errors
        {
            get
            {
                lock (_errors)
                    return _errors.ToArray();
            }
        }

        public UserInteractionResult Present(string messageBoxText, string caption, UserInteractionOption option, UserInteractionIcon icon = UserInteractionIcon.None, object owner = null)
        {
            lock (_errors)
                _errors.Add(messageBoxText);
            return option == UserInteractionOption.Ok ? UserInteractionResult.Ok : UserInteractionResult.Yes;
        }

        public void ClearErrors()
        {
            lock (_errors)
                _errors.Clear();
        }

        /// <summary>
        /// Shows the collected messages, one paragraph each, in one message box.
        /// </summary>
        public void ReportErrors(Window owner, string caption)
        {
            var errors = Errors.ToArray();
            if (errors.Length == 0)
                return;
            string message = string.Join("\n\n", errors);
            if (owner != null)
                MessageBox.Show(owner, message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
            else
                MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
