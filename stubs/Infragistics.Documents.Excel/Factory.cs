// Part of the stand-in for Infragistics.Documents.Excel (Infragistics Excel library): the factory namespace the app
// names in a using alias; here it holds what makes the .xlsx stylesheet out of the cell formats and reads them back.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Infragistics.Documents.Excel.Color;
using XColor = DocumentFormat.OpenXml.Spreadsheet.Color;

namespace Infragistics.Documents.Excel.Factory
{
    /// <summary>
    /// Makes the stylesheet of a workbook: each distinct cell format becomes a cell format record that points at
    /// shared number formats, fonts, fills and borders.
    /// </summary>
    internal sealed class StylesheetFactory
    {
        private const int FirstCustomNumberFormatId = 164;
        private const double DefaultFontSize = 11;
        private const string DefaultFontName = "Calibri";

        private readonly List<string> _codes = new List<string>();
        private readonly Part<Font> _fonts = new Part<Font>();
        private readonly Part<Fill> _fills = new Part<Fill>();
        private readonly Part<Border> _borders = new Part<Border>();
        private readonly Part<CellFormat> _cellFormats = new Part<CellFormat>();

        internal StylesheetFactory()
        {
            // The first font, the two first fills and the first border and cell format are the defaults.
            _fonts.IndexOf(MakeFont(new WorkbookFont()));
            _fills.IndexOf(new Fill(new PatternFill { PatternType = PatternValues.None }));
            _fills.IndexOf(new Fill(new PatternFill { PatternType = PatternValues.Gray125 }));
            _borders.IndexOf(MakeBorder(new WorksheetCellFormat()));
            _cellFormats.IndexOf(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 });
        }

        /// <summary>
        /// The index of the cell format record of the format; dates without a number format get a date and time
        /// format.
        /// </summary>
        internal uint IndexOf(WorksheetCellFormat format, bool isDate)
        {
            string code = format.FormatString ?? (isDate ? "yyyy-mm-dd hh:mm:ss" : null);
            var xf = new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 };
            if (code != null)
            {
                if (!_codes.Contains(code))
                    _codes.Add(code);
                xf.NumberFormatId = (uint)(FirstCustomNumberFormatId + _codes.IndexOf(code));
                xf.ApplyNumberFormat = true;
            }
            xf.FontId = _fonts.IndexOf(MakeFont(format.Font));
            if (xf.FontId.Value != 0)
                xf.ApplyFont = true;
            if (format.Fill != null)
            {
                xf.FillId = _fills.IndexOf(new Fill(new PatternFill(
                    new ForegroundColor { Rgb = ArgbText.From(format.Fill.Color) },
                    new BackgroundColor { Indexed = 64 }) { PatternType = PatternValues.Solid }));
                xf.ApplyFill = true;
            }
            xf.BorderId = _borders.IndexOf(MakeBorder(format));
            if (xf.BorderId.Value != 0)
                xf.ApplyBorder = true;
            if (format.Alignment != HorizontalCellAlignment.Default || format.WrapText != ExcelDefaultableBoolean.Default)
            {
                var alignment = new Alignment();
                if (format.Alignment == HorizontalCellAlignment.Left)
                    alignment.Horizontal = HorizontalAlignmentValues.Left;
                else if (format.Alignment == HorizontalCellAlignment.Center)
                    alignment.Horizontal = HorizontalAlignmentValues.Center;
                else if (format.Alignment == HorizontalCellAlignment.Right)
                    alignment.Horizontal = HorizontalAlignmentValues.Right;
                if (format.WrapText != ExcelDefaultableBoolean.Default)
                    alignment.WrapText = format.WrapText == ExcelDefaultableBoolean.True;
                xf.Append(alignment);
                xf.ApplyAlignment = true;
            }
            return _cellFormats.IndexOf(xf);
        }

        internal Stylesheet ToStylesheet()
        {
            var stylesheet = new Stylesheet();
            if (_codes.Count > 0)
            {
                var numberingFormats = new NumberingFormats();
                for (int i = 0; i < _codes.Count; i++)
                    numberingFormats.Append(new NumberingFormat { NumberFormatId = (uint)(FirstCustomNumberFormatId + i), FormatCode = _codes[i] });
                numberingFormats.Count = (uint)_codes.Count;
                stylesheet.Append(numberingFormats);
            }
            stylesheet.Append(new Fonts(_fonts.Items) { Count = (uint)_fonts.Items.Count });
            stylesheet.Append(new Fills(_fills.Items) { Count = (uint)_fills.Items.Count });
            stylesheet.Append(new Borders(_borders.Items) { Count = (uint)_borders.Items.Count });
            stylesheet.Append(new CellStyleFormats(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 }) { Count = 1 });
            stylesheet.Append(new CellFormats(_cellFormats.Items) { Count = (uint)_cellFormats.Items.Count });
            return stylesheet;
        }

        private static Font MakeFont(WorkbookFont font)
        {
            var xfont = new Font();
            if (font.Bold == ExcelDefaultableBoolean.True)
                xfont.Append(new Bold());
            if (font.Italic == ExcelDefaultableBoolean.True)
                xfont.Append(new Italic());
            if (font.Strikeout == ExcelDefaultableBoolean.True)
                xfont.Append(new Strike());
            xfont.Append(new FontSize { Val = font.Height >= 0 ? font.Height / 20.0 : DefaultFontSize });
            if (font.ColorInfo != null)
                xfont.Append(new XColor { Rgb = ArgbText.From(font.ColorInfo.Color) });
            // Every font is written with the fixed name Calibri, and Read takes no name back. In
            // Infragistics, a WorkbookFont keeps its own Name, which is saved with the workbook.
            xfont.Append(new FontName { Val = DefaultFontName });
            return xfont;
        }

        private static Border MakeBorder(WorksheetCellFormat format)
        {
            return new Border(
                MakeSide(new LeftBorder(), format.LeftBorderStyle, format.LeftBorderColorInfo),
                MakeSide(new RightBorder(), format.RightBorderStyle, format.RightBorderColorInfo),
                MakeSide(new TopBorder(), format.TopBorderStyle, format.TopBorderColorInfo),
                MakeSide(new BottomBorder(), format.BottomBorderStyle, format.BottomBorderColorInfo),
                new DiagonalBorder());
        }

        private static BorderPropertiesType MakeSide(BorderPropertiesType side, CellBorderLineStyle style, WorkbookColorInfo color)
        {
            if (style == CellBorderLineStyle.Default)
                return side;
            side.Style = style == CellBorderLineStyle.Thick ? BorderStyleValues.Thick
                : style == CellBorderLineStyle.Double ? BorderStyleValues.Double
                : BorderStyleValues.Thin;
            side.Append(color != null ? new XColor { Rgb = ArgbText.From(color.Color) } : new XColor { Auto = true });
            return side;
        }

        /// <summary>
        /// Reads the cell format record at the index of a stylesheet into a cell format.
        /// </summary>
        internal static void Read(Stylesheet stylesheet, uint index, WorksheetCellFormat format)
        {
            var xf = stylesheet?.CellFormats?.Elements<CellFormat>().ElementAtOrDefault((int)index);
            if (xf == null)
                return;
            uint numberFormatId = xf.NumberFormatId?.Value ?? 0;
            if (numberFormatId != 0)
                format.FormatString = stylesheet.NumberingFormats?.Elements<NumberingFormat>().FirstOrDefault(n => n.NumberFormatId.Value == numberFormatId)?.FormatCode?.Value;

            var font = stylesheet.Fonts?.Elements<Font>().ElementAtOrDefault((int)(xf.FontId?.Value ?? 0));
            if (font != null)
            {
                if (font.Elements<Bold>().Any(b => b.Val == null || b.Val.Value))
                    format.Font.Bold = ExcelDefaultableBoolean.True;
                if (font.Elements<Italic>().Any(i => i.Val == null || i.Val.Value))
                    format.Font.Italic = ExcelDefaultableBoolean.True;
                if (font.Elements<Strike>().Any(s => s.Val == null || s.Val.Value))
                    format.Font.Strikeout = ExcelDefaultableBoolean.True;
                double? size = font.Elements<FontSize>().FirstOrDefault()?.Val?.Value;
                if (size.HasValue && size.Value != DefaultFontSize)
                    format.Font.Height = (int)System.Math.Round(size.Value * 20);
                string rgb = font.Elements<XColor>().FirstOrDefault()?.Rgb?.Value;
                if (rgb != null)
                    format.Font.ColorInfo = new WorkbookColorInfo(ArgbText.To(rgb));
            }

            var fill = stylesheet.Fills?.Elements<Fill>().ElementAtOrDefault((int)(xf.FillId?.Value ?? 0))?.PatternFill;
            if (fill?.PatternType?.Value == PatternValues.Solid && fill.ForegroundColor?.Rgb != null)
                format.Fill = CellFill.CreateSolidFill(ArgbText.To(fill.ForegroundColor.Rgb.Value));

            var border = stylesheet.Borders?.Elements<Border>().ElementAtOrDefault((int)(xf.BorderId?.Value ?? 0));
            if (border != null)
            {
                format.LeftBorderStyle = ReadSide(border.LeftBorder, out var left);
                format.LeftBorderColorInfo = left;
                format.RightBorderStyle = ReadSide(border.RightBorder, out var right);
                format.RightBorderColorInfo = right;
                format.TopBorderStyle = ReadSide(border.TopBorder, out var top);
                format.TopBorderColorInfo = top;
                format.BottomBorderStyle = ReadSide(border.BottomBorder, out var bottom);
                format.BottomBorderColorInfo = bottom;
            }

            var alignment = xf.Alignment;
            if (alignment != null)
            {
                var horizontal = alignment.Horizontal?.Value;
                if (horizontal == HorizontalAlignmentValues.Left)
                    format.Alignment = HorizontalCellAlignment.Left;
                else if (horizontal == HorizontalAlignmentValues.Center)
                    format.Alignment = HorizontalCellAlignment.Center;
                else if (horizontal == HorizontalAlignmentValues.Right)
                    format.Alignment = HorizontalCellAlignment.Right;
                if (alignment.WrapText != null)
                    format.WrapText = alignment.WrapText.Value ? ExcelDefaultableBoolean.True : ExcelDefaultableBoolean.False;
            }
        }

        private static CellBorderLineStyle ReadSide(BorderPropertiesType side, out WorkbookColorInfo color)
        {
            color = null;
            var style = side?.Style?.Value;
            if (style == null || style == BorderStyleValues.None)
                return CellBorderLineStyle.Default;
            string rgb = side.Color?.Rgb?.Value;
            if (rgb != null)
                color = new WorkbookColorInfo(ArgbText.To(rgb));
            if (style == BorderStyleValues.Thick)
                return CellBorderLineStyle.Thick;
            if (style == BorderStyleValues.Double)
                return CellBorderLineStyle.Double;
            // Any style in the file other than none, thick or double is read here as Thin, so
            // medium, dashed, dotted and similar lines come back as thin lines. Infragistics has
            // its own border styles for these and keeps them when a workbook is loaded.
            return CellBorderLineStyle.Thin;
        }

        /// <summary>
        /// The distinct records of one part of the stylesheet, told apart by their XML.
        /// </summary>
        private sealed class Part<T> where T : OpenXmlElement
        {
            private readonly Dictionary<string, uint> _indexes = new Dictionary<string, uint>();

            internal List<T> Items { get; } = new List<T>();

            internal uint IndexOf(T item)
            {
                string xml = item.OuterXml;
                if (!_indexes.TryGetValue(xml, out uint index))
                {
                    index = (uint)Items.Count;
                    _indexes[xml] = index;
                    Items.Add(item);
                }
                return index;
            }
        }
    }
}
