// Stand-in for Infragistics.Controls.Charts (Infragistics WPF charts): the data chart and pie chart as plain WPF
// controls, the pie chart's data members and slice click, and the pie slice click arguments. Charts are drawn by
// nothing here.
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
    /// A pie chart: one slice per item of its items source, labelled and sized by the members
    /// its paths name.
    /// </summary>
    public class XamPieChart : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(XamPieChart), new PropertyMetadata(null));

        public static readonly DependencyProperty LabelMemberPathProperty = DependencyProperty.Register(
            nameof(LabelMemberPath), typeof(string), typeof(XamPieChart), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueMemberPathProperty = DependencyProperty.Register(
            nameof(ValueMemberPath), typeof(string), typeof(XamPieChart), new PropertyMetadata(null));

        public static readonly DependencyProperty OthersCategoryThresholdProperty = DependencyProperty.Register(
            nameof(OthersCategoryThreshold), typeof(double), typeof(XamPieChart), new PropertyMetadata(3.0));

        /// <summary>The items, one slice each.</summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>The member of an item that labels its slice.</summary>
        public string LabelMemberPath
        {
            get { return (string)GetValue(LabelMemberPathProperty); }
            set { SetValue(LabelMemberPathProperty, value); }
        }

        /// <summary>The member of an item that sizes its slice.</summary>
        public string ValueMemberPath
        {
            get { return (string)GetValue(ValueMemberPathProperty); }
            set { SetValue(ValueMemberPathProperty, value); }
        }

        /// <summary>Slices below this value are gathered into one "Others" slice.</summary>
        public double OthersCategoryThreshold
        {
            get { return (double)GetValue(OthersCategoryThresholdProperty); }
            set { SetValue(OthersCategoryThresholdProperty, value); }
        }

        /// <summary>Raised when a slice is clicked.</summary>
        public event SliceClickEventHandler SliceClick;
    }

    /// <summary>
    /// Handles a pie slice click.
    /// </summary>
    public delegate void SliceClickEventHandler(object sender, SliceClickEventArgs e);

    /// <summary>
    /// Arguments of a pie slice click.
    /// </summary>
    public class SliceClickEventArgs : EventArgs
    {
        /// <summary>Whether the clicked slice is pulled out of the pie.</summary>
        public bool IsExploded { get; set; }
    }
}
