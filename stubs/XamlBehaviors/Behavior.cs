// Stand-in for Microsoft.Xaml.Behaviors.Behavior<T> (XAML Behaviors for WPF): a piece of behaviour attached to an element.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Behaviour attached to an element of type <typeparamref name="T"/>; derived classes hook the element's events in
    /// <see cref="OnAttached"/> and unhook them in <see cref="OnDetaching"/>.
    /// </summary>
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>
        /// The element this behaviour is attached to.
        /// </summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches the behaviour to the element and calls <see cref="OnAttached"/>.
        /// </summary>
        public void Attach(T associatedObject)
        {
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behaviour is already attached.");
            AssociatedObject = associatedObject ?? throw new ArgumentNullException(nameof(associatedObject));
            OnAttached();
        }

        /// <summary>
        /// Calls <see cref="OnDetaching"/> and detaches the behaviour from its element.
        /// </summary>
        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        /// <summary>
        /// Called after the behaviour is attached.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called when the behaviour is being detached, before <see cref="AssociatedObject"/> is cleared.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }
    }
}
