// Stand-in for Infragistics.Windows.Ribbon (Infragistics WPF ribbon): the ribbon window, ribbon, application menu,
// tabs, groups and tools as plain WPF controls derived from the nearest WPF type.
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
        public static readonly DependencyProperty RibbonProperty = DependencyProperty.Register(
            nameof(Ribbon), typeof(XamRibbon), typeof(RibbonWindowContentHost));

        /// <summary>The ribbon shown above the content.</summary>
        public XamRibbon Ribbon
        {
            get { return (XamRibbon)GetValue(RibbonProperty); }
            set { SetValue(RibbonProperty, value); }
        }
    }

    /// <summary>
    /// The ribbon: an application menu and tabs.
    /// </summary>
    public class XamRibbon : Control
    {
        public static readonly DependencyProperty ApplicationMenu2010Property = DependencyProperty.Register(
            nameof(ApplicationMenu2010), typeof(ApplicationMenu2010), typeof(XamRibbon));

        /// <summary>The application (backstage) menu.</summary>
        public ApplicationMenu2010 ApplicationMenu2010
        {
            get { return (ApplicationMenu2010)GetValue(ApplicationMenu2010Property); }
            set { SetValue(ApplicationMenu2010Property, value); }
        }

        /// <summary>The ribbon's tabs.</summary>
        public ObservableCollection<RibbonTabItem> Tabs { get; } = new ObservableCollection<RibbonTabItem>();
    }

    /// <summary>
    /// The application menu, whose items are <see cref="ApplicationMenu2010Item"/>s.
    /// </summary>
    public class ApplicationMenu2010 : ItemsControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(ApplicationMenu2010));

        /// <summary>Whether the menu is shown.</summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }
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
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(string), typeof(RibbonGroup));

        /// <summary>The group's caption.</summary>
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
    }

    /// <summary>
    /// A ribbon button.
    /// </summary>
    public class ButtonTool : Button
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(string), typeof(ButtonTool));

        /// <summary>The button's caption.</summary>
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
    }

    /// <summary>
    /// A ribbon check box.
    /// </summary>
    public class CheckBoxTool : CheckBox
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(string), typeof(CheckBoxTool));

        /// <summary>The check box's caption.</summary>
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
    }

    /// <summary>
    /// A ribbon toggle button.
    /// </summary>
    public class ToggleButtonTool : ToggleButton
    {
    }

    /// <summary>
    /// A ribbon drop-down menu.
    /// </summary>
    public class MenuTool : MenuItem
    {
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
    public class GalleryItem : DependencyObject
    {
        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register(
            nameof(Key), typeof(string), typeof(GalleryItem));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(GalleryItem));

        /// <summary>The item's key.</summary>
        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        /// <summary>The item's text.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
