// Stands in for the Excel export of FarPoint Spread for Windows Forms (FpSpread.SaveExcel): writes the sheets of a
// spread as an Office Open XML workbook (.xlsx) through the DocumentFormat.OpenXml package.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace FarPoint.Win.Spread
{
    /// <summary>
    /// Writes values (numbers as numbers), bold/italic fonts, alignment, decimals of number cells, spans and column widths.
    /// </summary>
    internal static class ExcelWriter
    {
        public static void Save(FpSpread spread, string fileName)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());

                // Cell formats are collected while the sheets are written; index 0 is the plain format.
                List<string> formatKeys = new List<string>() { "0|0|0" };
                HashSet<string> usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                uint sheetId = 1;
                foreach (SheetView sheet in spread.Sheets)
                {
                    WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    Worksheet worksheet = new Worksheet();

                    Columns columns = new Columns();
                    for (int c = 0; c < sheet.ColumnCount; c++)
                    {
                        // Excel widths are in characters of about 7 pixels.
                        double width = Math.Round(sheet.Columns[c].Width / 7.0 + 0.71, 2);
                        columns.Append(new DocumentFormat.OpenXml.Spreadsheet.Column() { Min = (uint)(c + 1), Max = (uint)(c + 1), Width = width, CustomWidth = true });
                    }
                    if (sheet.ColumnCount > 0)
                        worksheet.Append(columns);

                    SheetData data = new SheetData();
                    for (int r = 0; r < sheet.RowCount; r++)
                    {
                        DocumentFormat.OpenXml.Spreadsheet.Row row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = (uint)(r + 1) };
                        for (int c = 0; c < sheet.ColumnCount; c++)
                        {
                            // Only the cell's value is written, never a formula, so a formula cell
                            // keeps just the value the stub holds for it; FarPoint's own Excel
                            // export writes cell formulas into the workbook.
                            object value = sheet.GetValue(r, c);
                            Cell source = sheet.FindCell(r, c);
                            if ((value == null || value is DBNull) && source == null)
                                continue;

                            DocumentFormat.OpenXml.Spreadsheet.Cell cell = new DocumentFormat.OpenXml.Spreadsheet.Cell() { CellReference = SheetView.ColumnName(c) + (r + 1).ToString(CultureInfo.InvariantCulture) };
                            if (IsNumber(value))
                            {
                                cell.DataType = CellValues.Number;
                                cell.CellValue = new CellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
                            }
                            else if (value is bool)
                            {
                                cell.DataType = CellValues.Boolean;
                                cell.CellValue = new CellValue((bool)value ? "1" : "0");
                            }
                            else if (value != null && !(value is DBNull))
                            {
                                cell.DataType = CellValues.InlineString;
                                cell.InlineString = new InlineString(new Text(Convert.ToString(value, CultureInfo.CurrentCulture)) { Space = SpaceProcessingModeValues.Preserve });
                            }

                            string key = FormatKey(source);
                            int index = formatKeys.IndexOf(key);
                            if (index < 0)
                            {
                                formatKeys.Add(key);
                                index = formatKeys.Count - 1;
                            }
                            if (index > 0)
                                cell.StyleIndex = (uint)index;
                            row.Append(cell);
                        }
                        data.Append(row);
                    }
                    worksheet.Append(data);

                    List<Rectangle> spans = sheet.Spans.ToList();
                    if (spans.Count > 0)
                    {
                        MergeCells merges = new MergeCells();
                        foreach (Rectangle span in spans)
                        {
                            string from = SheetView.ColumnName(span.X) + (span.Y + 1).ToString(CultureInfo.InvariantCulture);
                            string to = SheetView.ColumnName(span.Right - 1) + span.Bottom.ToString(CultureInfo.InvariantCulture);
                            merges.Append(new MergeCell() { Reference = from + ":" + to });
                        }
                        worksheet.Append(merges);
                    }

                    worksheetPart.Worksheet = worksheet;

                    // Excel needs unique, non-empty sheet names of at most 31 characters.
                    string name = string.IsNullOrEmpty(sheet.SheetName) ? "Sheet" + sheetId.ToString(CultureInfo.InvariantCulture) : sheet.SheetName;
                    name = new string(name.Select(ch => "[]:*?/\\".IndexOf(ch) >= 0 ? '_' : ch).ToArray());
                    if (name.Length > 31)
                        name = name.Substring(0, 31);
                    string unique = name;
                    for (int n = 2; !usedNames.Add(unique); n++)
                        unique = name.Substring(0, Math.Min(name.Length, 27)) + " (" + n.ToString(CultureInfo.InvariantCulture) + ")";

                    sheets.Append(new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = sheetId++, Name = unique });
                }

                WorkbookStylesPart stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = CreateStylesheet(formatKeys);
                workbookPart.Workbook.Save();
            }
        }

        private static bool IsNumber(object value)
        {
            return value is double || value is float || value is decimal || value is int || value is long || value is short || value is uint || value is ulong || value is ushort || value is byte || value is sbyte;
        }

        /// <summary>
        /// font|decimals|alignment, where font 0..3 is regular, bold, italic, bold italic and decimals 0 means none set.
        /// </summary>
        private static string FormatKey(Cell cell)
        {
            if (cell == null)
                return "0|0|0";
            int font = 0;
            if (cell.Font != null)
                font = (cell.Font.Bold ? 1 : 0) + (cell.Font.Italic ? 2 : 0);
            int decimals = cell.CellType == null ? 0 : cell.CellType.DecimalPlaces + 1;
            return string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}", font, decimals, (int)cell.HorizontalAlignment);
        }

        private static Stylesheet CreateStylesheet(List<string> formatKeys)
        {
            NumberingFormats numberingFormats = new NumberingFormats();
            CellFormats cellFormats = new CellFormats();
            foreach (string key in formatKeys)
            {
                int[] parts = key.Split('|').Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                CellFormat format = new CellFormat() { FontId = (uint)parts[0], FillId = 0, BorderId = 0, FormatId = 0 };
                if (parts[1] > 0)
                {
                    // Custom number formats start at id 164; "0" for no decimals, "0.00" for two.
                    uint id = (uint)(163 + parts[1]);
                    if (!numberingFormats.Elements<NumberingFormat>().Any(n => n.NumberFormatId.Value == id))
                    {
                        string code = parts[1] == 1 ? "0" : "0." + new string('0', parts[1] - 1);
                        numberingFormats.Append(new NumberingFormat() { NumberFormatId = id, FormatCode = code });
                    }
                    format.NumberFormatId = id;
                    format.ApplyNumberFormat = true;
                }
                else
                {
                    format.NumberFormatId = 0;
                }
                if (parts[0] > 0)
                    format.ApplyFont = true;
                CellHorizontalAlignment alignment = (CellHorizontalAlignment)parts[2];
                if (alignment != CellHorizontalAlignment.General)
                {
                    format.Alignment = new Alignment() { Horizontal = alignment == CellHorizontalAlignment.Left ? HorizontalAlignmentValues.Left : alignment == CellHorizontalAlignment.Center ? HorizontalAlignmentValues.Center : HorizontalAlignmentValues.Right };
                    format.ApplyAlignment = true;
                }
                cellFormats.Append(format);
            }
            numberingFormats.Count = (uint)numberingFormats.ChildElements.Count;
            cellFormats.Count = (uint)cellFormats.ChildElements.Count;

            // Every cell gets 11-point Calibri, with only bold and italic taken from the cell, and
            // colors, borders and font size are dropped; FarPoint's export carries each cell's own
            // font and appearance.
            Fonts fonts = new Fonts(
                new DocumentFormat.OpenXml.Spreadsheet.Font(new FontSize() { Val = 11 }, new FontName() { Val = "Calibri" }),
                new DocumentFormat.OpenXml.Spreadsheet.Font(new Bold(), new FontSize() { Val = 11 }, new FontName() { Val = "Calibri" }),
                new DocumentFormat.OpenXml.Spreadsheet.Font(new Italic(), new FontSize() { Val = 11 }, new FontName() { Val = "Calibri" }),
                new DocumentFormat.OpenXml.Spreadsheet.Font(new Bold(), new Italic(), new FontSize() { Val = 11 }, new FontName() { Val = "Calibri" })) { Count = 4 };
            Fills fills = new Fills(
                new Fill(new PatternFill() { PatternType = PatternValues.None }),
                new Fill(new PatternFill() { PatternType = PatternValues.Gray125 })) { Count = 2 };
            Borders borders = new Borders(new DocumentFormat.OpenXml.Spreadsheet.Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder())) { Count = 1 };
            CellStyleFormats styleFormats = new CellStyleFormats(new CellFormat() { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 }) { Count = 1 };

            Stylesheet stylesheet = new Stylesheet();
            if (numberingFormats.Count > 0)
                stylesheet.Append(numberingFormats);
            stylesheet.Append(fonts, fills, borders, styleFormats, cellFormats);
            return stylesheet;
        }
    }
}
