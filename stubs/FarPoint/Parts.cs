// Stands in for the small parts of FarPoint Spread for Windows Forms that 004's SimulationReportGrid sets up:
// renderers, scroll bars, skins and cell borders. Renderers are plain placeholders; the rest is applied to the
// Windows Forms controls that show the sheets.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FarPoint.Win
{
    /// <summary>
    /// A border drawn with one line colour and thickness on the chosen sides of a cell.
    /// </summary>
    public class LineBorder
    {
        public LineBorder(Color color, int thickness, bool left, bool top, bool right, bool bottom)
        {
            this.Color = color;
            this.Thickness = thickness;
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public Color Color { get; }
        public int Thickness { get; }
        public bool Left { get; }
        public bool Top { get; }
        public bool Right { get; }
        public bool Bottom { get; }
    }
}

namespace FarPoint.Win.Spread
{
    /// <summary>
    /// Placeholder for the renderer of the focus rectangle; the grid draws its own.
    /// </summary>
    public class DefaultFocusIndicatorRenderer
    {
    }

    /// <summary>
    /// Placeholder for the renderer of a scroll bar; the grid draws its own.
    /// </summary>
    public class DefaultScrollBarRenderer
    {
    }

    /// <summary>
    /// The names of the buttons a scroll bar shows, given as a comma separated list.
    /// </summary>
    public class FpScrollBarButtonCollection
    {
        public FpScrollBarButtonCollection(string buttons)
        {
            this.Names = buttons.Split(',').Select(b => b.Trim()).ToList();
        }

        public IList<string> Names { get; }
    }

    /// <summary>
    /// Settings of one scroll bar of the spread.
    /// </summary>
    public class SpreadScrollBar
    {
        public FpScrollBarButtonCollection Buttons { get; set; }
        public string Name { get; set; }
        public DefaultScrollBarRenderer Renderer { get; set; }
        public int TabIndex { get; set; }
    }

    /// <summary>
    /// Colours applied to every sheet of a spread.
    /// </summary>
    public class SpreadSkin
    {
        public Color GridLineColor { get; set; }
        public Color HeaderBackColor { get; set; }
        public Color BackColor { get; set; }
    }

    /// <summary>
    /// The skins a spread can take.
    /// </summary>
    public static class DefaultSpreadSkins
    {
        public static SpreadSkin Classic
        {
            get { return new SpreadSkin() { GridLineColor = SystemColors.ControlDark, HeaderBackColor = SystemColors.Control, BackColor = SystemColors.Window }; }
        }
    }

    /// <summary>
    /// Shows a number with a fixed count of decimals.
    /// </summary>
    public class NumberCellType
    {
        public int DecimalPlaces { get; set; } = 2;
        public System.Globalization.NumberFormatInfo NumberFormat { get; set; }
    }
}
