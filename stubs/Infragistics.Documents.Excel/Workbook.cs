// Stand-in for Infragistics.Documents.Excel.Workbook (Infragistics Excel library): an in-memory workbook of
// worksheets that is saved to and loaded from .xlsx through DocumentFormat.OpenXml.
using System;
using System.Globalization;
using System.IO;

namespace Infragistics.Documents.Excel
{
    /// <summary>
    /// The file format a workbook is saved in.
    /// </summary>
    public enum WorkbookFormat
    {
        /// <summary>The binary Excel 97-2003 format (.xls).</summary>
        Excel97To2003,

        /// <summary>The Open XML format of Excel 2007 and later (.xlsx).</summary>
        Excel2007
    }

    /// <summary>
    /// Options of <see cref="Workbook.Save(string, WorkbookSaveOptions)"/>.
    /// </summary>
    public class WorkbookSaveOptions
    {
    }

    /// <summary>
    /// How a workbook is shown when opened.
    /// </summary>
    public class WorkbookWindowOptions
    {
        /// <summary>The worksheet selected when the workbook opens; null for the first.</summary>
        public Worksheet SelectedWorksheet { get; set; }
    }

    /// <summary>
    /// A workbook: worksheets of rows, columns, cells and merged regions.
    /// </summary>
    public class Workbook
    {
        public Workbook()
        {
            Worksheets = new WorksheetCollection(this);
        }

        /// <summary>The culture of the workbook's formatted values.</summary>
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;

        /// <summary>The format <see cref="Save(string, WorkbookSaveOptions)"/> writes.</summary>
        public WorkbookFormat CurrentFormat { get; private set; } = WorkbookFormat.Excel2007;

        /// <summary>The worksheets.</summary>
        public WorksheetCollection Worksheets { get; }

        /// <summary>How the workbook is shown when opened.</summary>
        public WorkbookWindowOptions WindowOptions { get; } = new WorkbookWindowOptions();

        /// <summary>
        /// Sets the format the workbook is saved in.
        /// </summary>
        public void SetCurrentFormat(WorkbookFormat format)
        {
            CurrentFormat = format;
        }

        /// <summary>
        /// Saves the workbook to a file in <see cref="CurrentFormat"/>.
        /// </summary>
        public void Save(string fileName, WorkbookSaveOptions saveOptions = null)
        {
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                Save(stream, saveOptions);
        }

        /// <summary>
        /// Saves the workbook to a stream in <see cref="CurrentFormat"/>.
        /// </summary>
        /// <exception cref="NotSupportedException">The format is <see cref="WorkbookFormat.Excel97To2003"/>, which is not written.</exception>
        public void Save(Stream stream, WorkbookSaveOptions saveOptions = null)
        {
            if (CurrentFormat != WorkbookFormat.Excel2007)
                throw new NotSupportedException("Only the Excel 2007 (.xlsx) format can be written.");
            XlsxWriter.Write(this, stream);
        }

        /// <summary>
        /// Loads a workbook from a stream holding an .xlsx file.
        /// </summary>
        public static Workbook Load(Stream stream)
        {
            return XlsxReader.Read(stream);
        }
    }
}
