// Stand-in for the shapes, text and fill classes of Spire.Presentation (Spire.Presentation library): auto shapes
// with text frames and paragraphs, tables and charts placed on a slide.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Spire.Presentation.Charts;

namespace Spire.Presentation
{
    /// <summary>The geometry of an auto shape.</summary>
    public enum ShapeType
    {
        /// <summary>A rectangle.</summary>
        Rectangle
    }

    /// <summary>How a shape or text is filled.</summary>
    public enum FillFormatType
    {
        /// <summary>The default fill.</summary>
        UnDefined,

        /// <summary>No fill.</summary>
        None,

        /// <summary>One colour.</summary>
        Solid
    }

    /// <summary>How a text frame fits its text.</summary>
    public enum TextAutofitType
    {
        /// <summary>No fitting.</summary>
        None,

        /// <summary>The shape grows to fit the text.</summary>
        Shape
    }

    /// <summary>Where text sits vertically in its frame.</summary>
    public enum TextAnchorType
    {
        /// <summary>At the top.</summary>
        Top,

        /// <summary>In the middle.</summary>
        Center
    }

    /// <summary>The horizontal alignment of a paragraph.</summary>
    public enum TextAlignmentType
    {
        /// <summary>The default alignment.</summary>
        None,

        /// <summary>Left.</summary>
        Left,

        /// <summary>Centred.</summary>
        Center,

        /// <summary>Right.</summary>
        Right
    }

    /// <summary>The bullet of a paragraph.</summary>
    public enum TextBulletType
    {
        /// <summary>No bullet.</summary>
        None,

        /// <summary>A number.</summary>
        Numbered
    }

    /// <summary>The style of a numbered bullet.</summary>
    public enum NumberedBulletStyle
    {
        /// <summary>1. 2. 3.</summary>
        BulletArabicPeriod
    }

    /// <summary>The style of a table.</summary>
    public enum TableStylePreset
    {
        /// <summary>No style: no banding and no header emphasis.</summary>
        None
    }

    /// <summary>
    /// A colour.
    /// </summary>
    public class ColorFormat
    {
        /// <summary>The colour.</summary>
        public Color Color { get; set; }
    }

    /// <summary>
    /// A fill.
    /// </summary>
    public class FillFormat
    {
        /// <summary>The kind of fill.</summary>
        public FillFormatType FillType { get; set; }

        /// <summary>The colour of a solid fill.</summary>
        public ColorFormat SolidColor { get; } = new ColorFormat();
    }

    /// <summary>
    /// The line and other style of a shape.
    /// </summary>
    public class ShapeStyle
    {
        /// <summary>The outline colour.</summary>
        public ColorFormat LineColor { get; } = new ColorFormat { Color = Color.Black };
    }

    /// <summary>
    /// Character formatting of a run of text.
    /// </summary>
    public class TextRange
    {
        /// <summary>The text fill.</summary>
        public FillFormat Fill { get; } = new FillFormat();

        /// <summary>The font size in points; NaN for the default.</summary>
        public float FontHeight { get; set; } = float.NaN;
    }

    /// <summary>
    /// A paragraph of a text frame.
    /// </summary>
    public class TextParagraph
    {
        /// <summary>The paragraph's text.</summary>
        public string Text { get; set; } = string.Empty;

        /// <summary>The horizontal alignment.</summary>
        public TextAlignmentType Alignment { get; set; }

        /// <summary>The bullet.</summary>
        public TextBulletType BulletType { get; set; }

        /// <summary>The style of a numbered bullet.</summary>
        public NumberedBulletStyle BulletStyle { get; set; }

        /// <summary>The formatting of the paragraph's text.</summary>
        public TextRange FirstTextRange { get; } = new TextRange();
    }

    /// <summary>
    /// The paragraphs of a text frame.
    /// </summary>
    public class ParagraphCollection
    {
        private readonly List<TextParagraph> _paragraphs = new List<TextParagraph> { new TextParagraph() };

        /// <summary>The paragraph at the index.</summary>
        public TextParagraph this[int index]
        {
            get { return _paragraphs[index]; }
        }

        internal IList<TextParagraph> All
        {
            get { return _paragraphs; }
        }

        /// <summary>
        /// Adds a paragraph at the end.
        /// </summary>
        public int Append(TextParagraph paragraph)
        {
            _paragraphs.Add(paragraph ?? throw new ArgumentNullException(nameof(paragraph)));
            return _paragraphs.Count - 1;
        }
    }

    /// <summary>
    /// The text of a shape or table cell. It always holds at least one paragraph.
    /// </summary>
    public class TextFrame
    {
        /// <summary>The paragraphs.</summary>
        public ParagraphCollection Paragraphs { get; } = new ParagraphCollection();

        /// <summary>How the frame fits its text.</summary>
        public TextAutofitType AutofitType { get; set; }

        /// <summary>Where the text sits vertically.</summary>
        public TextAnchorType AnchoringType { get; set; }

        /// <summary>The formatting of the first paragraph's text.</summary>
        public TextRange TextRange
        {
            get { return Paragraphs[0].FirstTextRange; }
        }

        /// <summary>The text; setting it keeps the first paragraph, with the new text, and drops the others.</summary>
        public string Text
        {
            get { return string.Join("\r", Paragraphs.All.Select(p => p.Text)); }
            set
            {
                while (Paragraphs.All.Count > 1)
                    Paragraphs.All.RemoveAt(Paragraphs.All.Count - 1);
                Paragraphs[0].Text = value ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// A shape placed on a slide.
    /// </summary>
    public abstract class Shape
    {
        internal Shape(RectangleF frame)
        {
            Frame = frame;
        }

        internal RectangleF Frame { get; }
    }

    /// <summary>
    /// A shape with a geometry, fill, outline and text.
    /// </summary>
    public class AutoShape : Shape
    {
        internal AutoShape(ShapeType shapeType, RectangleF frame)
            : base(frame)
        {
            ShapeType = shapeType;
        }

        internal ShapeType ShapeType { get; }

        /// <summary>The outline style.</summary>
        public ShapeStyle ShapeStyle { get; } = new ShapeStyle();

        /// <summary>The shape fill.</summary>
        public FillFormat Fill { get; } = new FillFormat();

        /// <summary>The shape's text.</summary>
        public TextFrame TextFrame { get; } = new TextFrame();

        /// <summary>
        /// Sets the shape's text.
        /// </summary>
        public void AppendTextFrame(string text)
        {
            TextFrame.Text = text;
        }
    }

    /// <summary>
    /// A cell of a table.
    /// </summary>
    public class Cell
    {
        /// <summary>The cell's text.</summary>
        public TextFrame TextFrame { get; } = new TextFrame();
    }

    /// <summary>
    /// A table; cells are reached by column, then row.
    /// </summary>
    public class Table : Shape
    {
        private readonly Cell[,] _cells;

        internal Table(float x, float y, double[] columnWidths, double[] rowHeights)
            : base(new RectangleF(x, y, (float)columnWidths.Sum(), (float)rowHeights.Sum()))
        {
            ColumnWidths = columnWidths;
            RowHeights = rowHeights;
            _cells = new Cell[columnWidths.Length, rowHeights.Length];
            for (int c = 0; c < columnWidths.Length; c++)
                for (int r = 0; r < rowHeights.Length; r++)
                    _cells[c, r] = new Cell();
        }

        internal double[] ColumnWidths { get; }
        internal double[] RowHeights { get; }

        /// <summary>The table's style.</summary>
        public TableStylePreset StylePreset { get; set; }

        /// <summary>The cell at the column and row.</summary>
        public Cell this[int columnIndex, int rowIndex]
        {
            get { return _cells[columnIndex, rowIndex]; }
        }
    }

    /// <summary>
    /// The shapes of a slide, in z-order.
    /// </summary>
    public class ShapeCollection
    {
        private readonly List<Shape> _shapes = new List<Shape>();

        internal IEnumerable<Shape> All
        {
            get { return _shapes; }
        }

        /// <summary>
        /// Adds an auto shape in the rectangle (points).
        /// </summary>
        public AutoShape AppendShape(ShapeType shapeType, RectangleF rectangle)
        {
            var shape = new AutoShape(shapeType, rectangle);
            _shapes.Add(shape);
            return shape;
        }

        /// <summary>
        /// Adds a chart in the rectangle (points).
        /// </summary>
        public Chart AppendChart(ChartType type, RectangleF rectangle)
        {
            var chart = new Chart(type, rectangle);
            _shapes.Add(chart);
            return chart;
        }

        /// <summary>
        /// Adds a table at the point with the given column widths and row heights (points).
        /// </summary>
        public Table AppendTable(float x, float y, double[] widths, double[] heights)
        {
            if (widths == null || widths.Length == 0 || heights == null || heights.Length == 0)
                throw new ArgumentException("A table needs at least one column and one row.");
            var table = new Table(x, y, widths, heights);
            _shapes.Add(table);
            return table;
        }
    }
}
