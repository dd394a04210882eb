// Stand-in for Prism.Commands.DelegateCommand<T> (Prism library): an ICommand with a typed parameter that calls
// delegates and can re-query CanExecute when observed properties change.
using System;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// A command with a parameter of type <typeparamref name="T"/>.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        /// <summary>
        /// Occurs when the result of <see cref="CanExecute(T)"/> may have changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, o => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        /// <summary>
        /// Runs the execute delegate with the parameter.
        /// </summary>
        public void Execute(T parameter)
        {
            _executeMethod(parameter);
        }

        /// <summary>
        /// Runs the can-execute delegate with the parameter.
        /// </summary>
        public bool CanExecute(T parameter)
        {
            return _canExecuteMethod(parameter);
        }

        void ICommand.Execute(object parameter)
        {
            Execute(Convert(parameter));
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(Convert(parameter));
        }

        private static T Convert(object parameter)
        {
            return parameter == null ? default(T) : (T)parameter;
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
        public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            PropertyObserver.Observe(propertyExpression, RaiseCanExecuteChanged);
            return this;
        }
    }
}
