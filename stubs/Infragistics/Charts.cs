// Stand-in for Infragistics.Controls.Charts (Infragistics WPF charts): the data chart and pie chart (its items, label
// and value paths and slice click) as plain WPF controls and the pie slice click arguments. Charts are drawn by nothing here.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Charts
{
    /// <summary>
    /// A chart of series over axes.
    /// </summary>
    public class XamDataChart : Control
    {
    }

    /// <summary>
    /// A pie chart.
    /// </summary>
    public class XamPieChart : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(XamPieChart));

        public static readonly DependencyProperty LabelMemberPathProperty = DependencyProperty.Register(
            nameof(LabelMemberPath), typeof(string), typeof(XamPieChart));

        public static readonly DependencyProperty ValueMemberPathProperty = DependencyProperty.Register(
            nameof(ValueMemberPath), typeof(string), typeof(XamPieChart));

        /// <summary>Occurs when a slice is clicked.</summary>
        public event EventHandler<SliceClickEventArgs> SliceClick;

        /// <summary>The items, one slice each.</summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>The path of an item's slice label.</summary>
        public string LabelMemberPath
        {
            get { return (string)GetValue(LabelMemberPathProperty); }
            set { SetValue(LabelMemberPathProperty, value); }
        }

        /// <summary>The path of an item's slice value.</summary>
        public string ValueMemberPath
        {
            get { return (string)GetValue(ValueMemberPathProperty); }
            set { SetValue(ValueMemberPathProperty, value); }
        }
    }

    /// <summary>
    /// Arguments of a pie slice click.
    /// </summary>
    public class SliceClickEventArgs : EventArgs
    {
        /// <summary>Whether the clicked slice is pulled out of the pie.</summary>
        public bool IsExploded { get; set; }
    }
}
