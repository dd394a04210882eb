// Stand-in for Microsoft.Xaml.Behaviors.Interaction and BehaviorCollection (XAML Behaviors for WPF): the attached
// Behaviors collection through which XAML attaches behaviours to an element.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Holds the behaviours of elements: <c>&lt;b:Interaction.Behaviors&gt;</c> in XAML.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The behaviours of the element; the collection is made and attached to the element on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }
    }

    /// <summary>
    /// The behaviours of one element: each behaviour added is attached to the element, each removed is detached.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private DependencyObject _associatedObject;

        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal void Attach(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            foreach (var behavior in this)
                behavior.Attach(associatedObject);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_associatedObject == null)
                return;
            if (e.OldItems != null)
            {
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            }
            if (e.NewItems != null)
            {
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(_associatedObject);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }
}
