// Stand-in for Microsoft.Xaml.Behaviors.Interaction and BehaviorCollection (XAML Behaviors for WPF): the behaviours
// of an element, written in XAML as <b:Interaction.Behaviors>.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// The behaviours of one element: each behaviour added is attached to the element, each one
    /// removed is detached.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly List<Behavior> _attached = new List<Behavior>();

        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// The element the behaviours are attached to.
        /// </summary>
        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches every behaviour of the collection, and those added later, to the element.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnCollectionChanged(this, null);
        }

        /// <summary>
        /// Detaches every behaviour from the element.
        /// </summary>
        public void Detach()
        {
            foreach (var behavior in _attached)
                behavior.Detach();
            _attached.Clear();
            AssociatedObject = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (AssociatedObject == null)
                return;
            foreach (var behavior in _attached.Except(this).ToList())
            {
                behavior.Detach();
                _attached.Remove(behavior);
            }
            foreach (var behavior in this.Except(_attached).ToList())
            {
                behavior.Attach(AssociatedObject);
                _attached.Add(behavior);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }

    /// <summary>
    /// The behaviours attached to elements.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty ShadowBehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(OnBehaviorsChanged));

        /// <summary>
        /// The behaviours of the element; the collection is made on first use and attached to the element.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(ShadowBehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(ShadowBehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnBehaviorsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as BehaviorCollection)?.Detach();
            (e.NewValue as BehaviorCollection)?.Attach(obj);
        }
    }
}
