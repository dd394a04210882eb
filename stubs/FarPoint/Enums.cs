// Stands in for the enumerations of FarPoint Spread for Windows Forms that 004's SimulationReportGrid uses.
using System;

namespace FarPoint.Win
{
    /// <summary>
    /// Whether the control draws with the operating system's visual styles.
    /// </summary>
    public enum VisualStyles
    {
        Auto,
        On,
        Off,
    }
}

namespace FarPoint.Win.Spread
{
    /// <summary>
    /// When the split boxes are shown.
    /// </summary>
    public enum SplitBoxPolicy
    {
        Always,
        AsNeeded,
        Never,
    }

    /// <summary>
    /// When a scroll bar is shown.
    /// </summary>
    public enum ScrollBarPolicy
    {
        Always,
        AsNeeded,
        Never,
    }

    /// <summary>
    /// Horizontal placement of the text of a cell.
    /// </summary>
    public enum CellHorizontalAlignment
    {
        General,
        Left,
        Center,
        Right,
    }

    /// <summary>
    /// Vertical placement of the text of a cell.
    /// </summary>
    public enum CellVerticalAlignment
    {
        General,
        Top,
        Center,
        Bottom,
    }
}

namespace FarPoint.Excel
{
    /// <summary>
    /// Options of FpSpread.SaveExcel. This stand-in writes Office Open XML (.xlsx) only.
    /// </summary>
    [Flags]
    public enum ExcelSaveFlags
    {
        NoFlagsSet = 0,
        UseOOXMLFormat = 1,
    }
}
