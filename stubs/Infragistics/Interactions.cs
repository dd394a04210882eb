// Stand-in for Infragistics.Controls.Interactions (Infragistics WPF interactions): the busy indicator, as a plain
// WPF control.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Interactions
{
    /// <summary>
    /// Shows its content and tells whether that content is still being filled.
    /// </summary>
    public class XamBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            nameof(IsBusy), typeof(bool), typeof(XamBusyIndicator), new PropertyMetadata(false));

        /// <summary>Whether the content is still being filled.</summary>
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}
