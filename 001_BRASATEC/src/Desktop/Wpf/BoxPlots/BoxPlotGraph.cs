using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BRASATEC.Analysis.Conjoint;

namespace BRASATEC.Desktop.Wpf.BoxPlots
{
    /// <summary>
    /// Draws box plots side by side on one value axis: for each labelled plot a whisker from the
    /// minimum to the maximum, a box from the lower to the upper quartile and a line at the
    /// median, with the label under it. The axis runs from the lowest minimum to the highest
    /// maximum, whose values are written in ValueFormat.
    /// </summary>
    public class BoxPlotGraph : FrameworkElement
    {
        public static readonly DependencyProperty BoxPlotsProperty = DependencyProperty.Register(nameof(BoxPlots),
            typeof(IDictionary<string, BoxPlotInfo>), typeof(BoxPlotGraph), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ValueFormatProperty = DependencyProperty.Register(nameof(ValueFormat),
            typeof(string), typeof(BoxPlotGraph), new FrameworkPropertyMetadata("F2", FrameworkPropertyMetadataOptions.AffectsRender));

        private const double Gap = 8;
        private const double TextSize = 12;

        /// <summary>
        /// The plots by label, drawn left to right in the dictionary's order.
        /// </summary>
        public IDictionary<string, BoxPlotInfo> BoxPlots
        {
            get { return (IDictionary<string, BoxPlotInfo>)GetValue(BoxPlotsProperty); }
            set { SetValue(BoxPlotsProperty, value); }
        }

        /// <summary>
        /// The numeric format of the axis values, such as "F2".
        /// </summary>
        public string ValueFormat
        {
            get { return (string)GetValue(ValueFormatProperty); }
            set { SetValue(ValueFormatProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Plots of no values (NaN throughout) take a slot but draw nothing.
            var plots = BoxPlots?.Where(p => p.Value != null).ToList();
            if (plots == null || plots.Count == 0)
                return;
            var drawn = plots.Where(p => p.Value.Count > 0).Select(p => p.Value).ToList();
            if (drawn.Count == 0)
                return;

            double min = drawn.Min(p => p.Minimum);
            double max = drawn.Max(p => p.Maximum);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var pen = new Pen(Brushes.Black, 1);

            FormattedText Text(string text) => new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), TextSize, Brushes.Black, pixelsPerDip);

            var maxtext = Text(max.ToString(ValueFormat, CultureInfo.CurrentCulture));
            var mintext = Text(min.ToString(ValueFormat, CultureInfo.CurrentCulture));
            double left = Gap + System.Math.Max(maxtext.Width, mintext.Width) + Gap;
            double top = Gap;
            double bottom = ActualHeight - Gap - TextSize * 2;
            double slot = (ActualWidth - left - Gap) / plots.Count;
            if (bottom <= top || slot <= 0)
                return;

            // With all values equal, the axis spans one unit round them so the plot is centred.
            if (max == min)
            {
                min -= 0.5;
                max += 0.5;
            }
            double Y(double value) => bottom - (value - min) / (max - min) * (bottom - top);

            dc.DrawLine(pen, new Point(left, top), new Point(left, bottom));
            dc.DrawText(maxtext, new Point(left - Gap - maxtext.Width, Y(drawn.Max(p => p.Maximum)) - maxtext.Height / 2));
            dc.DrawText(mintext, new Point(left - Gap - mintext.Width, Y(drawn.Min(p => p.Minimum)) - mintext.Height / 2));

            for (int i = 0; i < plots.Count; i++)
            {
                BoxPlotInfo plot = plots[i].Value;
                double center = left + slot * (i + 0.5);
                double half = slot / 4;

                var label = Text(plots[i].Key);
                label.MaxTextWidth = slot;
                label.Trimming = TextTrimming.CharacterEllipsis;
                dc.DrawText(label, new Point(center - System.Math.Min(label.Width, slot) / 2, bottom + Gap / 2));

                if (plot.Count == 0)
                    continue;

                dc.DrawLine(pen, new Point(center, Y(plot.Minimum)), new Point(center, Y(plot.Maximum)));
                dc.DrawLine(pen, new Point(center - half / 2, Y(plot.Minimum)), new Point(center + half / 2, Y(plot.Minimum)));
                dc.DrawLine(pen, new Point(center - half / 2, Y(plot.Maximum)), new Point(center + half / 2, Y(plot.Maximum)));
                dc.DrawRectangle(Brushes.LightSteelBlue, pen, new Rect(new Point(center - half, Y(plot.UpperQuartile)), new Point(center + half, Y(plot.LowerQuartile))));
                dc.DrawLine(new Pen(Brushes.Black, 2), new Point(center - half, Y(plot.Median)), new Point(center + half, Y(plot.Median)));
            }
        }
    }
}
