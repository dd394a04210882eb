// Stand-in for Infragistics.Controls.Charts (Infragistics WPF charts): the data chart and pie chart as plain WPF
// controls and the pie slice click arguments. Charts are drawn by nothing here.
using System;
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
