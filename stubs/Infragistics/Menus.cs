// Stand-in for Infragistics.Controls.Menus (Infragistics WPF menus): the context menu, its items and the manager
// that opens it from an element, as plain WPF controls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Infragistics.Controls.Menus
{
    /// <summary>
    /// The mouse action that opens a managed context menu.
    /// </summary>
    public enum OpenMode
    {
        /// <summary>A right click opens it.</summary>
        RightClick,

        /// <summary>A left click opens it.</summary>
        LeftClick
    }

    /// <summary>
    /// Arguments of <see cref="XamContextMenu.Opened"/>.
    /// </summary>
    public class OpenedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A context menu.
    /// </summary>
    public class XamContextMenu : ContextMenu
    {
        /// <summary>
        /// Occurs when the menu has opened.
        /// </summary>
        public new event EventHandler<OpenedEventArgs> Opened;

        /// <summary>The element the menu was opened on.</summary>
        public UIElement PlacementTargetResolved { get; internal set; }

        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);
            if (PlacementTargetResolved == null)
                PlacementTargetResolved = PlacementTarget;
            Opened?.Invoke(this, new OpenedEventArgs());
        }
    }

    /// <summary>
    /// An item of a <see cref="XamContextMenu"/>.
    /// </summary>
    public class XamMenuItem : MenuItem
    {
    }

    /// <summary>
    /// Opens its <see cref="ContextMenu"/> on the element it is set on.
    /// </summary>
    public class ContextMenuManager : DependencyObject
    {
        private UIElement _target;

        /// <summary>The mouse action that opens the menu.</summary>
        public OpenMode OpenMode { get; set; }

        /// <summary>The menu to open.</summary>
        public XamContextMenu ContextMenu { get; set; }

        internal void Attach(UIElement target)
        {
            if (_target != null)
                _target.PreviewMouseUp -= Target_MouseUp;
            _target = target;
            if (_target != null)
                _target.PreviewMouseUp += Target_MouseUp;
        }

        private void Target_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var button = OpenMode == OpenMode.LeftClick ? MouseButton.Left : MouseButton.Right;
            if (e.ChangedButton != button || ContextMenu == null)
                return;
            ContextMenu.PlacementTarget = _target;
            ContextMenu.PlacementTargetResolved = _target;
            ContextMenu.IsOpen = true;
            e.Handled = true;
        }
    }

    /// <summary>
    /// Holds the attached <c>Manager</c> property that sets a <see cref="ContextMenuManager"/> on an element.
    /// </summary>
    public static class ContextMenuService
    {
        public static readonly DependencyProperty ManagerProperty = DependencyProperty.RegisterAttached(
            "Manager", typeof(ContextMenuManager), typeof(ContextMenuService),
            new PropertyMetadata(null, OnManagerChanged));

        public static ContextMenuManager GetManager(DependencyObject element)
        {
            return (ContextMenuManager)element.GetValue(ManagerProperty);
        }

        public static void SetManager(DependencyObject element, ContextMenuManager value)
        {
            element.SetValue(ManagerProperty, value);
        }

        private static void OnManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as ContextMenuManager)?.Attach(null);
            (e.NewValue as ContextMenuManager)?.Attach(d as UIElement);
        }
    }
}
