// Stand-in for Microsoft.Xaml.Behaviors.Behavior and Behavior<T> (XAML Behaviors for WPF): a piece of behaviour attached to an element.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Behaviour attached to an element. It is a Freezable so that, held in an element's
    /// <see cref="Interaction"/> behaviours, its bindings see the element's DataContext.
    /// </summary>
    public abstract class Behavior : Freezable
    {
        private readonly Type _associatedType;

        protected Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        /// <summary>
        /// The element this behaviour is attached to.
        /// </summary>
        protected DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches the behaviour to the element and calls <see cref="OnAttached"/>.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behaviour is already attached.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException("The behaviour cannot be attached to a " + dependencyObject.GetType().Name + ".");
            AssociatedObject = dependencyObject;
            if (dependencyObject != null)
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

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// Behaviour attached to an element of type <typeparamref name="T"/>; derived classes hook the element's events in
    /// <see cref="Behavior.OnAttached"/> and unhook them in <see cref="Behavior.OnDetaching"/>.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        /// <summary>
        /// The element this behaviour is attached to.
        /// </summary>
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
