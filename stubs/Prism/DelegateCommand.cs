// Stand-in for Prism.Commands.DelegateCommand (Prism library): an ICommand that calls delegates and can re-query
// CanExecute when observed properties change.
using System;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// A command without a parameter that calls an execute delegate and an optional can-execute delegate.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        /// <summary>
        /// Occurs when the result of <see cref="CanExecute()"/> may have changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        /// <summary>
        /// Runs the execute delegate.
        /// </summary>
        public void Execute()
        {
            _executeMethod();
        }

        /// <summary>
        /// Runs the can-execute delegate.
        /// </summary>
        public bool CanExecute()
        {
            return _canExecuteMethod();
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        /// <summary>
        /// Raises <see cref="CanExecuteChanged"/>.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises <see cref="CanExecuteChanged"/> whenever the property named by the expression changes.
        /// </summary>
        public DelegateCommand ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            PropertyObserver.Observe(propertyExpression, RaiseCanExecuteChanged);
            return this;
        }
    }
}
