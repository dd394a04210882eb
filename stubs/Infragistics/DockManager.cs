// Stand-in for Infragistics.Windows.DockManager (Infragistics WPF dock manager): the dock manager, its document host
// and panes, its commands and its string customizer, as plain WPF controls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Infragistics.Windows.DockManager
{
    /// <summary>
    /// The order in which <see cref="XamDockManager.GetPanes"/> lists panes.
    /// </summary>
    public enum PaneNavigationOrder
    {
        /// <summary>The order the panes are shown in.</summary>
        VisibleIndex
    }

    /// <summary>
    /// Hosts docked panes and a <see cref="DocumentContentHost"/>.
    /// </summary>
    public class XamDockManager : ContentControl
    {
        public XamDockManager()
        {
            CommandBindings.Add(new CommandBinding(DockManagerCommands.CloseActiveDocument, (s, e) => CloseActiveDocument()));
        }

        /// <summary>
        /// The content panes inside this dock manager, in the order they are shown (their order in the logical tree).
        /// </summary>
        public IEnumerable<ContentPane> GetPanes(PaneNavigationOrder order)
        {
            return Descendants(this).OfType<ContentPane>().ToList();
        }

        private void CloseActiveDocument()
        {
            var host = Descendants(this).OfType<DocumentContentHost>().FirstOrDefault();
            host?.ActiveDocument?.Close();
        }

        private static IEnumerable<DependencyObject> Descendants(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject d)
                {
                    yield return d;
                    foreach (var inner in Descendants(d))
                        yield return inner;
                }
            }
        }
    }

    /// <summary>
    /// Hosts the document panes and tracks the active one.
    /// </summary>
    public class DocumentContentHost : ItemsControl
    {
        private ContentPane _activeDocument;

        /// <summary>
        /// Occurs when a document pane becomes active, also when the active one is clicked or focused again, so that
        /// a selection changed elsewhere since then follows the pane again.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<ContentPane> ActiveDocumentChanged;

        /// <summary>The active document pane.</summary>
        internal ContentPane ActiveDocument
        {
            get { return _activeDocument; }
            set
            {
                var old = _activeDocument;
                _activeDocument = value;
                ActiveDocumentChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<ContentPane>(old, value));
            }
        }
    }

    /// <summary>
    /// A pane with content, docked or shown as a document.
    /// </summary>
    public class ContentPane : HeaderedContentControl
    {
        public ContentPane()
        {
            // A pane that takes the focus becomes the active document, after the element that lost the focus has had
            // its LostFocus; a click in the pane, taken by an element inside or not, gives it the focus if it has none.
            GotFocus += (s, e) => MakeActiveDocument();
            AddHandler(MouseDownEvent, new MouseButtonEventHandler((s, e) =>
            {
                if (!IsKeyboardFocusWithin)
                    Focus();
                MakeActiveDocument();
            }), true);
        }

        /// <summary>
        /// Makes this pane the active document of its host and gives it the focus.
        /// </summary>
        public void Activate()
        {
            MakeActiveDocument();
            Focus();
        }

        private void MakeActiveDocument()
        {
            var host = ItemsControl.ItemsControlFromItemContainer(this) as DocumentContentHost
                ?? LogicalTreeHelper.GetParent(this) as DocumentContentHost;
            if (host != null)
                host.ActiveDocument = this;
        }

        internal void Close()
        {
            var host = LogicalTreeHelper.GetParent(this) as DocumentContentHost;
            if (host == null)
                return;
            if (host.ActiveDocument == this)
                host.ActiveDocument = null;
            host.Items.Remove(this);
        }
    }

    /// <summary>
    /// Commands of the dock manager.
    /// </summary>
    public static class DockManagerCommands
    {
        /// <summary>Closes the active document pane.</summary>
        public static readonly RoutedCommand CloseActiveDocument = new RoutedCommand(nameof(CloseActiveDocument), typeof(DockManagerCommands));
    }

    /// <summary>
    /// The dock manager's string resources.
    /// </summary>
    public static class Resources
    {
        /// <summary>Replaces the dock manager's built-in strings.</summary>
        public static readonly ResourceCustomizer Customizer = new ResourceCustomizer();
    }

    /// <summary>
    /// Holds replacements of built-in strings by name.
    /// </summary>
    public class ResourceCustomizer
    {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        /// <summary>
        /// Replaces the built-in string of the given name.
        /// </summary>
        public void SetCustomizedString(string name, string value)
        {
            _strings[name] = value;
        }
    }
}
