// Stand-in for Infragistics.Windows.Ribbon (Infragistics WPF ribbon): the ribbon window, ribbon, application menu,
// tabs, groups and tools as plain WPF controls derived from the nearest WPF type.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Infragistics.Windows.Ribbon
{
    /// <summary>
    /// Window that hosts a ribbon.
    /// </summary>
    public class XamRibbonWindow : Window
    {
    }

    /// <summary>
    /// Content of a <see cref="XamRibbonWindow"/>: the ribbon above the window's content.
    /// </summary>
    public class RibbonWindowContentHost : ContentControl
    {
        /// <summary>The ribbon shown above the content.</summary>
        public XamRibbon Ribbon { get; set; }
    }

    /// <summary>
    /// The ribbon: an application menu and tabs.
    /// </summary>
    public class XamRibbon : Control
    {
        /// <summary>The application (backstage) menu.</summary>
        public ApplicationMenu2010 ApplicationMenu2010 { get; set; }

        /// <summary>The ribbon's tabs.</summary>
        public ObservableCollection<RibbonTabItem> Tabs { get; } = new ObservableCollection<RibbonTabItem>();
    }

    /// <summary>
    /// The application menu, whose items are <see cref="ApplicationMenu2010Item"/>s.
    /// </summary>
    public class ApplicationMenu2010 : ItemsControl
    {
        /// <summary>Whether the menu is shown.</summary>
        public bool IsOpen { get; set; }
    }

    /// <summary>
    /// An entry of the application menu with its content.
    /// </summary>
    public class ApplicationMenu2010Item : HeaderedContentControl
    {
    }

    /// <summary>
    /// A ribbon tab holding <see cref="RibbonGroup"/>s.
    /// </summary>
    public class RibbonTabItem : HeaderedItemsControl
    {
    }

    /// <summary>
    /// A captioned group of tools on a ribbon tab.
    /// </summary>
    public class RibbonGroup : ItemsControl
    {
        /// <summary>The group's caption.</summary>
        public string Caption { get; set; }
    }

    /// <summary>
    /// A ribbon button.
    /// </summary>
    public class ButtonTool : Button
    {
        /// <summary>The button's caption.</summary>
        public string Caption { get; set; }
    }

    /// <summary>
    /// A ribbon check box.
    /// </summary>
    public class CheckBoxTool : CheckBox
    {
        /// <summary>The check box's caption.</summary>
        public string Caption { get; set; }
    }

    /// <summary>
    /// A ribbon toggle button.
    /// </summary>
    public class ToggleButtonTool : ToggleButton
    {
        /// <summary>The button's caption.</summary>
        public string Caption { get; set; }
    }

    /// <summary>
    /// A ribbon drop-down menu.
    /// </summary>
    public class MenuTool : MenuItem
    {
        /// <summary>The menu's caption.</summary>
        public string Caption { get; set; }

        /// <summary>The menu's small image.</summary>
        public System.Windows.Media.ImageSource SmallImage { get; set; }

        /// <summary>Whether the menu's drop-down is open.</summary>
        public bool IsOpen
        {
            get { return IsSubmenuOpen; }
            set { IsSubmenuOpen = value; }
        }
    }

    /// <summary>
    /// An item of a ribbon gallery.
    /// </summary>
    public class GalleryItem
    {
        /// <summary>The item's key.</summary>
        public string Key { get; set; }

        /// <summary>The item's text.</summary>
        public string Text { get; set; }
    }

    /// <summary>
    /// A ribbon gallery of <see cref="GalleryItem"/>s.
    /// </summary>
    public class GalleryTool : Control
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(GalleryItem), typeof(GalleryTool));

        /// <summary>The gallery's items.</summary>
        public GalleryItemCollection Items { get; } = new GalleryItemCollection();

        /// <summary>Whether a click on an item selects it (a state button) or only clicks it.</summary>
        public GalleryToolItemBehavior ItemBehavior { get; set; }

        /// <summary>The selected item.</summary>
        public GalleryItem SelectedItem
        {
            get { return (GalleryItem)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
    }

    /// <summary>
    /// How the items of a <see cref="GalleryTool"/> behave when clicked.
    /// </summary>
    public enum GalleryToolItemBehavior
    {
        /// <summary>A click only clicks the item.</summary>
        Button,

        /// <summary>A click selects the item.</summary>
        StateButton
    }

    /// <summary>
    /// The items of a <see cref="GalleryTool"/>.
    /// </summary>
    public class GalleryItemCollection : ObservableCollection<GalleryItem>
    {
        /// <summary>Adds the items in their order.</summary>
        public void AddRange(IEnumerable<GalleryItem> items)
        {
            foreach (var item in items)
                Add(item);
        }
    }
}
