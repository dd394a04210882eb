using System;
using System.Globalization;
using System.IO;

using LumenWorks.Framework.IO.Csv;

namespace BRASATEC.Files.Readers.Csv
{
    /// <summary>
    /// Reads a delimited file one record at a time, each record as an array of its fields. It reads
    /// through the CSV reader that the CSV utility providers read with: fields are separated by the
    /// culture's list separator and may be quoted, and empty lines are skipped. Every record has as
    /// many fields as the first one; ReadRecord throws on a record of another width.
    /// </summary>
    public class CsvFileReader : IDisposable
    {
        private readonly CsvReader _reader;
        private int _line;

        /// <summary>
        /// Opens the file. When hasHeaderRow is set, the first record is taken as the header and
        /// ReadRecord starts at the record after it.
        /// </summary>
        public CsvFileReader(string file, bool hasHeaderRow, CultureInfo culture)
        {
            _reader = new CsvReader(new StreamReader(file), hasHeaderRow, culture);
            _line = hasHeaderRow ? 1 : 0;
        }

        /// <summary>
        /// The number of the record last read, counting from 1 with the header row: the line it
        /// stands on, when each record takes one line and no line is empty.
        /// </summary>
        public int Line => _line;

        /// <summary>
        /// The fields of the next record, or null at the end of the file.
        /// </summary>
        public string[] ReadRecord()
        {
            if (!_reader.ReadNextRecord())
            {
                return null;
            }
            _line++;

            var fields = new string[_reader.FieldCount];
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = _reader[i];
            }
            return fields;
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
