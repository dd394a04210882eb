// Stand-in for Infragistics.Controls.Charts (Infragistics WPF charts): the data chart (its series and axes; the category
// and numeric axes, the numeric axes' minimum and maximum; the column, line, bar and scatter series with their items,
// member paths and axes) and pie chart (its items, label and value paths, others threshold and slice click) as plain WPF
// controls and the pie slice click arguments. Charts are drawn by nothing here.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Charts
{
    /// <summary>
    /// A chart of series over axes.
    /// </summary>
    public class XamDataChart : Control
    {
        public XamDataChart()
        {
            // The axes are the chart's logical children, so that their bindings find the chart's ancestors.
            Axes.CollectionChanged += (s, e) =>
            {
                foreach (Axis axis in e.OldItems ?? new Axis[0])
                    RemoveLogicalChild(axis);
                foreach (Axis axis in e.NewItems ?? new Axis[0])
                    AddLogicalChild(axis);
            };
        }

        /// <summary>The series the chart plots.</summary>
        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();

        /// <summary>The axes the series are plotted over.</summary>
        public ObservableCollection<Axis> Axes { get; } = new ObservableCollection<Axis>();

        protected override IEnumerator LogicalChildren => Axes.GetEnumerator();
    }

    /// <summary>
    /// An axis of a data chart.
    /// </summary>
    public abstract class Axis : Control
    {
        /// <summary>The label format of the axis, such as <c>{Label}</c> for an item's Label.</summary>
        public object Label { get; set; }
    }

    /// <summary>
    /// An axis of categories, one per item.
    /// </summary>
    public abstract class CategoryAxisBase : Axis
    {
        /// <summary>The items, one category each.</summary>
        public IEnumerable ItemsSource { get; set; }
    }

    /// <summary>
    /// A horizontal category axis.
    /// </summary>
    public class CategoryXAxis : CategoryAxisBase
    {
    }

    /// <summary>
    /// A vertical category axis.
    /// </summary>
    public class CategoryYAxis : CategoryAxisBase
    {
    }

    /// <summary>
    /// An axis of values.
    /// </summary>
    public abstract class NumericAxisBase : Axis
    {
        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register(
            nameof(MinimumValue), typeof(double), typeof(NumericAxisBase), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register(
            nameof(MaximumValue), typeof(double), typeof(NumericAxisBase), new PropertyMetadata(double.NaN));

        /// <summary>The lowest value of the axis; NaN lets the axis find it from the values.</summary>
        public double MinimumValue
        {
            get { return (double)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }

        /// <summary>The highest value of the axis; NaN lets the axis find it from the values.</summary>
        public double MaximumValue
        {
            get { return (double)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }
    }

    /// <summary>
    /// A horizontal value axis.
    /// </summary>
    public class NumericXAxis : NumericAxisBase
    {
    }

    /// <summary>
    /// A vertical value axis.
    /// </summary>
    public class NumericYAxis : NumericAxisBase
    {
    }

    /// <summary>
    /// A series of a data chart.
    /// </summary>
    public abstract class Series : Control
    {
        /// <summary>The items, one point each.</summary>
        public IEnumerable ItemsSource { get; set; }

        /// <summary>The title of the series in the legend.</summary>
        public object Title { get; set; }
    }

    /// <summary>
    /// A series of one value per category.
    /// </summary>
    public abstract class AnchoredCategorySeries : Series
    {
        /// <summary>The path of an item's value.</summary>
        public string ValueMemberPath { get; set; }
    }

    /// <summary>
    /// A category series over a horizontal category axis and a vertical value axis.
    /// </summary>
    public abstract class HorizontalAnchoredCategorySeries : AnchoredCategorySeries
    {
        public CategoryAxisBase XAxis { get; set; }

        public NumericYAxis YAxis { get; set; }
    }

    /// <summary>
    /// A column per category.
    /// </summary>
    public class ColumnSeries : HorizontalAnchoredCategorySeries
    {
    }

    /// <summary>
    /// A line through the categories' values.
    /// </summary>
    public class LineSeries : HorizontalAnchoredCategorySeries
    {
    }

    /// <summary>
    /// A horizontal bar per category, over a horizontal value axis and a vertical category axis.
    /// </summary>
    public class BarSeries : AnchoredCategorySeries
    {
        public NumericXAxis XAxis { get; set; }

        public CategoryYAxis YAxis { get; set; }
    }

    /// <summary>
    /// A point per item at its X and Y values.
    /// </summary>
    public class ScatterSeries : Series
    {
        public NumericXAxis XAxis { get; set; }

        public NumericYAxis YAxis { get; set; }

        /// <summary>The path of an item's X value.</summary>
        public string XMemberPath { get; set; }

        /// <summary>The path of an item's Y value.</summary>
        public string YMemberPath { get; set; }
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

        public static readonly DependencyProperty OthersCategoryThresholdProperty = DependencyProperty.Register(
            nameof(OthersCategoryThreshold), typeof(double), typeof(XamPieChart), new PropertyMetadata(3.0));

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

        /// <summary>Slices whose value is below this are gathered into one "Others" slice.</summary>
        public double OthersCategoryThreshold
        {
            get { return (double)GetValue(OthersCategoryThresholdProperty); }
            set { SetValue(OthersCategoryThresholdProperty, value); }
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
