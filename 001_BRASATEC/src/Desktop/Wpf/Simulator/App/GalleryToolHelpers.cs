/*
 * Provides an attached Items property that fills an Infragistics ribbon GalleryTool from a bound
 * collection of GalleryItem objects. Setting the property runs the change callback, which adds the
 * new collection's contents to the tool's own Items.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Infragistics.Windows.Ribbon;
using GlobalSuppressions = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal static class GalleryToolHelpers
    {
        public static ObservableCollection<GalleryItem> GetItems(DependencyObject obj)
        {
            return (ObservableCollection<GalleryItem>)obj.GetValue(ItemsProperty);
        }

        public static void SetItems(DependencyObject obj, ObservableCollection<GalleryItem> value)
        {
            obj.SetValue(ItemsProperty, value);
        }

        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.RegisterAttached("Items", typeof(ObservableCollection<GalleryItem>), typeof(GalleryToolHelpers),
                new UIPropertyMetadata(null, OnItemsPropertyChanged));

        /// <summary>
        /// Only GalleryTool targets and non-null collections are handled, and items already in the
        /// tool are kept. This runs only when the property value itself changes, so items added to
        /// the same collection later are not added to the tool.
        /// </summary>
        static private void OnItemsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var g = obj as GalleryTool;
            if (g != null)
            {
                var v = e.NewValue as ObservableCollection<GalleryItem>;
                if (v != null)
                {
                    g.Items.AddRange(v);
                }
            }
        }
    }
}
