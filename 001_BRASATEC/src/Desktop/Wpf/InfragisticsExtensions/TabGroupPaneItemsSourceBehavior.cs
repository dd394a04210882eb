using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DockManager;
using Microsoft.Xaml.Behaviors;

namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    /// <summary>
    /// Shows the items of ItemsSource as document panes of a dock manager's document host, one
    /// pane per item. A pane that is closed removes its item from the source (an IList) once
    /// OnConfirmClose agrees; otherwise the pane is shown again. Opening a pane's context menu
    /// calls OnMenuOpening.
    /// </summary>
    public class TabGroupPaneItemsSourceBehavior : Behavior<DocumentContentHost>
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(TabGroupPaneItemsSourceBehavior),
            new PropertyMetadata(null, (o, e) => ((TabGroupPaneItemsSourceBehavior)o).OnItemsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable)));

        private readonly Dictionary<object, ContentPane> _panes = new Dictionary<object, ContentPane>();
        private bool _updating;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Called when the context menu of an item's pane opens.
        /// </summary>
        protected virtual void OnMenuOpening(object item)
        {
        }

        /// <summary>
        /// Whether the item's pane may close, which removes the item.
        /// </summary>
        protected virtual bool OnConfirmClose(object item)
        {
            return true;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            ((INotifyCollectionChanged)AssociatedObject.Items).CollectionChanged += OnHostItemsChanged;
            Rebuild();
        }

        protected override void OnDetaching()
        {
            ((INotifyCollectionChanged)AssociatedObject.Items).CollectionChanged -= OnHostItemsChanged;
            Clear();
            base.OnDetaching();
        }

        private void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotify)
                oldNotify.CollectionChanged -= OnSourceChanged;
            if (newSource is INotifyCollectionChanged newNotify)
                newNotify.CollectionChanged += OnSourceChanged;
            Rebuild();
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// Makes the panes match the source: panes of removed items go, new items get a pane.
        /// </summary>
        private void Rebuild()
        {
            if (AssociatedObject == null)
                return;
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            _updating = true;
            try
            {
                foreach (var gone in _panes.Keys.Where(k => !items.Contains(k)).ToList())
                {
                    AssociatedObject.Items.Remove(_panes[gone]);
                    _panes.Remove(gone);
                }
                foreach (var item in items.Where(i => !_panes.ContainsKey(i)))
                {
                    var pane = new ContentPane { Content = item, DataContext = item, Header = item };
                    pane.ContextMenuOpening += (sender, e) => OnMenuOpening(item);
                    _panes[item] = pane;
                    AssociatedObject.Items.Add(pane);
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private void Clear()
        {
            _updating = true;
            try
            {
                foreach (var pane in _panes.Values)
                    AssociatedObject.Items.Remove(pane);
                _panes.Clear();
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// A pane removed from the host by other means (closing it) removes its item, or comes
        /// back when the removal is not confirmed.
        /// </summary>
        private void OnHostItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_updating || e.OldItems == null)
                return;
            foreach (var pane in e.OldItems.OfType<ContentPane>())
            {
                var item = _panes.FirstOrDefault(p => ReferenceEquals(p.Value, pane)).Key;
                if (item == null)
                    continue;
                if (OnConfirmClose(item) && ItemsSource is IList list && !list.IsReadOnly)
                {
                    _panes.Remove(item);
                    list.Remove(item);
                }
                else
                {
                    var dispatcher = AssociatedObject.Dispatcher;
                    dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        _updating = true;
                        try
                        {
                            if (AssociatedObject != null && !AssociatedObject.Items.Contains(pane))
                                AssociatedObject.Items.Add(pane);
                        }
                        finally
                        {
                            _updating = false;
                        }
                    }));
                }
            }
        }
    }
}
