// Stand-in for Microsoft.Xaml.Behaviors.Behavior and Behavior<T> (XAML Behaviors for WPF): a piece of behaviour attached to an element.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Behaviour attached to an element. It is a Freezable, so that inside <see cref="Interaction"/>'s collection on an
    /// element its bindings find the element's DataContext and names.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        /// <summary>
        /// Attaches the behaviour to the element.
        /// </summary>
        public abstract void Attach(DependencyObject dependencyObject);

        /// <summary>
        /// Detaches the behaviour from its element.
        /// </summary>
        public abstract void Detach();

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// Behaviour attached to an element of type <typeparamref name="T"/>; derived classes hook the element's events in
    /// <see cref="OnAttached"/> and unhook them in <see cref="OnDetaching"/>.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>
        /// The element this behaviour is attached to.
        /// </summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches the behaviour to the element, which must be a <typeparamref name="T"/>, and calls
        /// <see cref="OnAttached"/>.
        /// </summary>
        public override void Attach(DependencyObject associatedObject)
        {
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behaviour is already attached.");
            AssociatedObject = (T)(associatedObject ?? throw new ArgumentNullException(nameof(associatedObject)));
            OnAttached();
        }

        /// <summary>
        /// Calls <see cref="OnDetaching"/> and detaches the behaviour from its element.
        /// </summary>
        public override void Detach()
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
