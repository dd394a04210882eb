// Part of the stand-in for Infragistics.Documents.Excel (Infragistics Excel library): writes and reads the .xlsx
// file of a workbook through DocumentFormat.OpenXml (the stylesheet in Factory.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Infragistics.Documents.Excel.Factory;

namespace Infragistics.Documents.Excel
{
    /// <summary>
    /// Writes a workbook as .xlsx.
    /// </summary>
    internal static class XlsxWriter
    {
        internal static void Write(Workbook workbook, Stream stream)
        {
            using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
                int selected = Math.Max(0, workbook.Worksheets.IndexOf(workbook.WindowOptions.SelectedWorksheet));
                workbookPart.Workbook.AppendChild(new BookViews(new WorkbookView { ActiveTab = (uint)selected }));
                var styles = new StylesheetFactory();
                var sheets = workbookPart.Workbook.AppendChild(new Sheets());
                uint sheetId = 1;
                foreach (var worksheet in workbook.Worksheets)
                {
                    var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    worksheetPart.Worksheet = BuildSheet(worksheet, styles, sheetId - 1 == selected);
                    sheets.Append(new Sheet
                    {
                        Id = workbookPart.GetIdOfPart(worksheetPart),
                        SheetId = sheetId++,
                        Name = worksheet.Name
                    });
                }
                var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = styles.ToStylesheet();
                workbookPart.Workbook.Save();
            }
        }

        private static DocumentFormat.OpenXml.Spreadsheet.Worksheet BuildSheet(Worksheet worksheet, StylesheetFactory styles, bool selected)
        {
            var sheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet();
            sheet.Append(new SheetViews(new SheetView { TabSelected = selected, WorkbookViewId = 0 }));
            var widths = worksheet.Columns.Where(c => c.Width >= 0).ToList();
            if (widths.Count > 0)
            {
                var columns = new Columns();
                foreach (var c in widths)
                {
                    uint n = (uint)c.Index + 1;
                    columns.Append(new Column { Min = n, Max = n, Width = c.Width / 256.0, CustomWidth = true });
                }
                sheet.Append(columns);
            }

            var sheetData = new SheetData();
            foreach (var row in worksheet.Rows)
            {
                var xrow = new Row { RowIndex = (uint)row.Index + 1 };
                if (row.Height >= 0)
                {
                    xrow.Height = row.Height / 20.0;
                    xrow.CustomHeight = true;
                }
                foreach (var cell in row.Cells)
                {
                    var xcell = new Cell { CellReference = Reference(cell.RowIndex, cell.ColumnIndex) };
                    if (cell.FormulaText != null)
                        xcell.CellFormula = new CellFormula(ToFileSyntax(cell.FormulaText, worksheet.Workbook.Culture));
                    else
                        SetValue(xcell, cell.Value, worksheet.Workbook.Culture);
                    uint style = styles.IndexOf(cell.CellFormat, cell.Value is DateTime);
                    if (style != 0)
                        xcell.StyleIndex = style;
                    xrow.Append(xcell);
                }
                sheetData.Append(xrow);
            }
            sheet.Append(sheetData);

            var regions = worksheet.MergedCellsRegions.ToList();
            if (regions.Count > 0)
            {
                var merges = new MergeCells();
                foreach (var r in regions)
                    merges.Append(new MergeCell { Reference = Reference(r.FirstRow, r.FirstColumn) + ":" + Reference(r.LastRow, r.LastColumn) });
                sheet.Append(merges);
            }
            return sheet;
        }

        private static void SetValue(Cell xcell, object value, CultureInfo culture)
        {
            switch (value)
            {
                case null:
                    return;
                case string s:
                    xcell.DataType = CellValues.InlineString;
                    xcell.InlineString = new InlineString(new Text(s) { Space = SpaceProcessingModeValues.Preserve });
                    return;
                case bool b:
                    xcell.DataType = CellValues.Boolean;
                    xcell.CellValue = new CellValue(b ? "1" : "0");
                    return;
                case DateTime d:
                    xcell.CellValue = new CellValue(d.ToOADate().ToString("R", CultureInfo.InvariantCulture));
                    return;
                case double _:
                case float _:
                case decimal _:
                case int _:
                case long _:
                case short _:
                case byte _:
                case uint _:
                case ulong _:
                case ushort _:
                case sbyte _:
                    xcell.CellValue = new CellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
                    return;
                default:
                    xcell.DataType = CellValues.InlineString;
                    xcell.InlineString = new InlineString(new Text(Convert.ToString(value, culture)) { Space = SpaceProcessingModeValues.Preserve });
                    return;
            }
        }

        /// <summary>
        /// A formula as the file holds it: the culture's list separator becomes a comma, outside
        /// quoted text.
        /// </summary>
        private static string ToFileSyntax(string formula, CultureInfo culture)
        {
            string separator = culture.TextInfo.ListSeparator;
            var result = new System.Text.StringBuilder();
            bool quoted = false;
            for (int i = 0; i < formula.Length; i++)
            {
                if (formula[i] == '"')
                    quoted = !quoted;
                if (!quoted && string.CompareOrdinal(formula, i, separator, 0, separator.Length) == 0)
                {
                    result.Append(',');
                    i += separator.Length - 1;
                }
                else
                {
                    result.Append(formula[i]);
                }
            }
            return result.ToString();
        }

        internal static string Reference(int row, int column)
        {
            string letters = string.Empty;
            for (int c = column + 1; c > 0; c = (c - 1) / 26)
                letters = (char)('A' + (c - 1) % 26) + letters;
            return letters + (row + 1).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Reads a workbook from .xlsx.
    /// </summary>
    internal static class XlsxReader
    {
        internal static Workbook Read(Stream stream)
        {
            var workbook = new Workbook();
            using (var document = SpreadsheetDocument.Open(stream, false))
            {
                var workbookPart = document.WorkbookPart;
                var sharedStrings = workbookPart.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().Select(i => i.InnerText).ToList()
                    ?? new List<string>();
                var stylesheet = workbookPart.WorkbookStylesPart?.Stylesheet;
                int activeTab = (int)(workbookPart.Workbook.BookViews?.Elements<WorkbookView>().FirstOrDefault()?.ActiveTab?.Value ?? 0);
                int index = 0;
                foreach (var sheet in workbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    var part = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    var worksheet = workbook.Worksheets.Add(sheet.Name);
                    ReadSheet(part.Worksheet, worksheet, sharedStrings, stylesheet);
                    if (index++ == activeTab)
                        workbook.WindowOptions.SelectedWorksheet = worksheet;
                }
            }
            return workbook;
        }

        private static void ReadSheet(DocumentFormat.OpenXml.Spreadsheet.Worksheet sheet, Worksheet worksheet, List<string> sharedStrings, Stylesheet stylesheet)
        {
            foreach (var column in sheet.Elements<Columns>().SelectMany(c => c.Elements<Column>()))
            {
                if (column.Width == null)
                    continue;
                for (uint n = column.Min.Value; n <= column.Max.Value; n++)
                    worksheet.Columns[(int)n - 1].Width = (int)Math.Round(column.Width.Value * 256);
            }
            foreach (var xrow in sheet.Elements<SheetData>().SelectMany(d => d.Elements<Row>()))
            {
                var row = worksheet.Rows[(int)xrow.RowIndex.Value - 1];
                if (xrow.CustomHeight != null && xrow.CustomHeight.Value && xrow.Height != null)
                    row.Height = (int)Math.Round(xrow.Height.Value * 20);
                foreach (var xcell in xrow.Elements<Cell>())
                {
                    ParseReference(xcell.CellReference.Value, out int r, out int c);
                    var cell = worksheet.Rows[r].Cells[c];
                    // Only the cell's stored value is read, and its formula element is skipped, so
                    // a loaded cell never has formula text, unlike Infragistics, whose load
                    // restores a cell's formula. A formula cell written by XlsxWriter carries no
                    // stored value, so it reads back with a null value.
                    cell.Value = ReadValue(xcell, sharedStrings);
                    ReadFormat(xcell, cell.CellFormat, stylesheet);
                }
            }
            foreach (var merge in sheet.Elements<MergeCells>().SelectMany(m => m.Elements<MergeCell>()))
            {
                var bounds = merge.Reference.Value.Split(':');
                ParseReference(bounds[0], out int r1, out int c1);
                ParseReference(bounds[bounds.Length - 1], out int r2, out int c2);
                worksheet.MergedCellsRegions.Add(r1, (short)c1, r2, (short)c2);
            }
        }

        private static object ReadValue(Cell xcell, List<string> sharedStrings)
        {
            var type = xcell.DataType?.Value;
            if (type == CellValues.InlineString)
                return xcell.InlineString?.InnerText;
            string text = xcell.CellValue?.Text;
            if (text == null)
                return null;
            if (type == CellValues.SharedString)
                return sharedStrings[int.Parse(text, CultureInfo.InvariantCulture)];
            if (type == CellValues.Boolean)
                return text == "1";
            if (type == CellValues.String || type == CellValues.Error)
                return text;
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static void ReadFormat(Cell xcell, WorksheetCellFormat format, Stylesheet stylesheet)
        {
            if (xcell.StyleIndex != null)
                StylesheetFactory.Read(stylesheet, xcell.StyleIndex.Value, format);
        }

        private static void ParseReference(string reference, out int row, out int column)
        {
            int i = 0, c = 0;
            while (i < reference.Length && char.IsLetter(reference[i]))
                c = c * 26 + (char.ToUpperInvariant(reference[i++]) - 'A' + 1);
            column = c - 1;
            row = int.Parse(reference.Substring(i), CultureInfo.InvariantCulture) - 1;
        }
    }
}
