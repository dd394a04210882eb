/*
 * Code-behind for a results chart view. It loads the XAML, exposes YMinimum and YMaximum as double
 * dependency properties for bindings to set, and lets a click on a pie chart slice explode or
 * restore it.
 */
using Infragistics.Controls.Charts;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for ResultGraphsView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class ResultGraphsView : UserControl
    {
        public ResultGraphsView()
        {
            InitializeComponent();
        }

        //use DependencyProperty Y Charts
        public double YMinimum
        {
            get { return (double)GetValue(YMinimumProperty); }
            set { SetValue(YMinimumProperty, value); }
        }

        //use DependencyProperty Y Charts
        public double YMaximum
        {
            get { return (double)GetValue(YMaximumProperty); }
            set { SetValue(YMaximumProperty, value); }
        }

        private void PieChart_SliceClick(object sender, SliceClickEventArgs e)
        {
            // Flipping the flag makes clicks alternate: the first click pulls the slice out, and
            // the next one puts it back.
            e.IsExploded = !e.IsExploded;
        }

        /// <summary>
        /// Both properties start at NaN until something sets or binds them, so any code reading
        /// them must allow for a value that is not a number.
        /// </summary>
        public static readonly DependencyProperty YMinimumProperty = DependencyProperty.Register("YMinimum", typeof(double), typeof(ResultGraphsView), new FrameworkPropertyMetadata(double.NaN));
        public static readonly DependencyProperty YMaximumProperty = DependencyProperty.Register("YMaximum", typeof(double), typeof(ResultGraphsView), new FrameworkPropertyMetadata(double.NaN));
    }
}
