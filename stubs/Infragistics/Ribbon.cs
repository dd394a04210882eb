// Stand-in for Infragistics.Windows.Ribbon (Infragistics WPF ribbon): the ribbon window, ribbon, application menu,
// tabs, groups and tools as plain WPF controls derived from the nearest WPF type. The ribbon, its application menu,
// tabs, groups and tools are logical children of the window's content, so they inherit its DataContext and names.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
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
    /// Content of a <see cref="XamRibbonWindow"/>: the ribbon docked above the window's content.
    /// </summary>
    public class RibbonWindowContentHost : ContentControl
    {
        private static readonly ControlTemplate HostTemplate = CreateTemplate();
        private XamRibbon _ribbon;

        public RibbonWindowContentHost()
        {
            Template = HostTemplate;
        }

        /// <summary>The ribbon shown above the content.</summary>
        public XamRibbon Ribbon
        {
            get { return _ribbon; }
            set
            {
                RemoveLogicalChild(_ribbon);
                _ribbon = value;
                AddLogicalChild(value);
            }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new[] { _ribbon, Content }.Where(child => child != null).GetEnumerator(); }
        }

        /// <summary>
        /// A dock panel with the ribbon on top and the content filling the rest.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            var ribbon = new FrameworkElementFactory(typeof(ContentPresenter));
            ribbon.SetValue(DockPanel.DockProperty, Dock.Top);
            ribbon.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Ribbon)) { RelativeSource = RelativeSource.TemplatedParent });
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(ribbon);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            return new ControlTemplate(typeof(RibbonWindowContentHost)) { VisualTree = panel };
        }
    }

    /// <summary>
    /// The ribbon: a File button beside the tabs, and the application menu shown over the tabs while it is open.
    /// </summary>
    public class XamRibbon : DockPanel
    {
        private readonly ToggleButton _file = new ToggleButton { Content = "File", VerticalAlignment = VerticalAlignment.Top };
        private readonly ScrollViewer _menu = new ScrollViewer
        {
            Background = SystemColors.WindowBrush, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Visibility = Visibility.Collapsed
        };
        private readonly TabControl _tabs = new TabControl();
        private ApplicationMenu2010 _applicationMenu;

        public XamRibbon()
        {
            var pages = new Grid();
            pages.Children.Add(_tabs);
            pages.Children.Add(_menu);
            Children.Add(_file);
            Children.Add(pages);
        }

        /// <summary>
        /// The application (backstage) menu, shown while its IsOpen is set; the File button, shown unless the menu is
        /// hidden, opens and closes it.
        /// </summary>
        public ApplicationMenu2010 ApplicationMenu2010
        {
            get { return _applicationMenu; }
            set
            {
                _applicationMenu = value;
                _menu.Content = value;
                _menu.SetBinding(VisibilityProperty, new Binding(nameof(value.IsOpen)) { Source = value, Converter = new BooleanToVisibilityConverter() });
                _file.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(value.IsOpen)) { Source = value });
                _file.SetBinding(VisibilityProperty, new Binding(nameof(Visibility)) { Source = value });
            }
        }

        /// <summary>The ribbon's tabs.</summary>
        public ItemCollection Tabs => _tabs.Items;
    }

    /// <summary>
    /// The application menu, whose items are <see cref="ApplicationMenu2010Item"/>s and tools.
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
    /// An entry of the application menu with its content, which it shows when expanded.
    /// </summary>
    public class ApplicationMenu2010Item : Expander
    {
    }

    /// <summary>
    /// A ribbon tab holding <see cref="RibbonGroup"/>s.
    /// </summary>
    [ContentProperty(nameof(RibbonGroups))]
    public class RibbonTabItem : TabItem
    {
        private readonly WrapPanel _groups = new WrapPanel();

        public RibbonTabItem()
        {
            Content = _groups;
        }

        /// <summary>The tab's groups.</summary>
        public UIElementCollection RibbonGroups => _groups.Children;
    }

    /// <summary>
    /// A captioned group of tools on a ribbon tab.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class RibbonGroup : GroupBox
    {
        private readonly WrapPanel _items = new WrapPanel();

        public RibbonGroup()
        {
            Content = _items;
        }

        /// <summary>The group's caption.</summary>
        public string Caption
        {
            get { return Header as string; }
            set { Header = value; }
        }

        /// <summary>The group's tools.</summary>
        public UIElementCollection Items => _items.Children;
    }

    /// <summary>
    /// A ribbon button.
    /// </summary>
    public class ButtonTool : Button
    {
        /// <summary>The button's caption.</summary>
        public string Caption
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }

    /// <summary>
    /// A ribbon check box.
    /// </summary>
    public class CheckBoxTool : CheckBox
    {
        /// <summary>The check box's caption.</summary>
        public string Caption
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }

    /// <summary>
    /// A ribbon toggle button.
    /// </summary>
    public class ToggleButtonTool : ToggleButton
    {
        /// <summary>The button's caption.</summary>
        public string Caption
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }

    /// <summary>
    /// A ribbon drop-down menu.
    /// </summary>
    public class MenuTool : MenuItem
    {
        /// <summary>The menu's caption.</summary>
        public string Caption
        {
            get { return Header as string; }
            set { Header = value; }
        }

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
    /// A ribbon gallery of <see cref="GalleryItem"/>s, shown as a list of their texts.
    /// </summary>
    public class GalleryTool : ContentControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(GalleryItem), typeof(GalleryTool));

        public GalleryTool()
        {
            var list = new ListBox { ItemsSource = Items, DisplayMemberPath = nameof(GalleryItem.Text) };
            list.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedItem)) { Source = this, Mode = BindingMode.TwoWay });
            Content = list;
        }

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
