// Stands in for LumenWorks.Framework.IO.Csv.CsvReader (the LumenWorks CSV reader, which no
// registry serves). Only the members that 004's CSV utility providers call: the
// (TextReader, bool, CultureInfo) constructor, GetFieldHeaders, FieldCount, ReadNextRecord and
// the field indexer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// Reads delimited records one at a time. Fields are separated by the culture's list
    /// separator (a comma in the invariant culture, a semicolon where the comma is the decimal
    /// separator). A field may be quoted with double quotes, with "" standing for one quote, and
    /// may then hold separators and line breaks. Unquoted fields are trimmed, and empty lines are
    /// skipped.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private TextReader reader;
        private bool hasheaders;
        private char delimiter;
        private string[] headers;
        private string[] fields;
        private bool initialized;
        private long recordnumber;

        public CsvReader(TextReader reader, bool hasHeaders)
            : this(reader, hasHeaders, CultureInfo.InvariantCulture)
        {
        }

        public CsvReader(TextReader reader, bool hasHeaders, CultureInfo culture)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            this.reader = reader;
            this.hasheaders = hasHeaders;
            string separator = (culture ?? CultureInfo.InvariantCulture).TextInfo.ListSeparator;
            this.delimiter = string.IsNullOrEmpty(separator) ? ',' : separator[0];
        }

        /// <summary>
        /// The number of fields of each record: the header's count when the file has a header,
        /// otherwise the first record's.
        /// </summary>
        public int FieldCount
        {
            get
            {
                EnsureInitialized();
                if (headers != null)
                    return headers.Length;
                return fields == null ? 0 : fields.Length;
            }
        }

        /// <summary>
        /// The header names, or an empty array when the reader was told the file has none.
        /// </summary>
        public string[] GetFieldHeaders()
        {
            EnsureInitialized();
            return headers == null ? new string[0] : (string[])headers.Clone();
        }

        /// <summary>
        /// Moves to the next record. Returns false at the end of the data. A record whose field
        /// count differs from FieldCount throws.
        /// </summary>
        public bool ReadNextRecord()
        {
            EnsureInitialized();

            if (!hasheaders && recordnumber == 0 && fields != null)
            {
                // The first record was already read to learn the field count.
                recordnumber++;
                return true;
            }

            string[] record = ReadRecord();
            if (record == null)
            {
                fields = null;
                return false;
            }

            recordnumber++;
            int expected = headers != null ? headers.Length : fields != null ? fields.Length : record.Length;
            if (record.Length != expected)
                throw new InvalidDataException(string.Format("Record {0} has {1} fields, but {2} were expected.", recordnumber, record.Length, expected));

            fields = record;
            return true;
        }

        /// <summary>
        /// The field at a zero-based position of the current record.
        /// </summary>
        public string this[int field]
        {
            get
            {
                if (fields == null)
                    throw new InvalidOperationException("There is no current record.");
                if (field < 0 || field >= fields.Length)
                    throw new ArgumentOutOfRangeException(nameof(field));
                return fields[field];
            }
        }

        public void Dispose()
        {
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }

        private void EnsureInitialized()
        {
            if (initialized)
                return;
            initialized = true;

            if (hasheaders)
                headers = ReadRecord();
            else
                fields = ReadRecord();
        }

        /// <summary>
        /// Reads the fields of the next non-empty line, or returns null at the end of the data.
        /// </summary>
        private string[] ReadRecord()
        {
            if (reader == null)
                throw new ObjectDisposedException(nameof(CsvReader));

            int c = reader.Peek();
            // Skip empty lines between records.
            while (c == '\r' || c == '\n')
            {
                reader.Read();
                c = reader.Peek();
            }
            if (c == -1)
                return null;

            List<string> record = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            bool inquotes = false;

            while (true)
            {
                c = reader.Read();
                if (inquotes)
                {
                    if (c == -1)
                        throw new InvalidDataException("A quoted field is not closed.");
                    if (c == '"')
                    {
                        if (reader.Peek() == '"')
                        {
                            reader.Read();
                            field.Append('"');
                        }
                        else
                            inquotes = false;
                    }
                    else
                        field.Append((char)c);
                    continue;
                }

                if (c == -1 || c == '\n' || c == '\r' || c == delimiter)
                {
                    record.Add(quoted ? field.ToString() : field.ToString().Trim());
                    field.Clear();
                    quoted = false;

                    if (c == delimiter)
                        continue;
                    if (c == '\r' && reader.Peek() == '\n')
                        reader.Read();
                    return record.ToArray();
                }

                if (c == '"' && field.ToString().Trim().Length == 0 && !quoted)
                {
                    field.Clear();
                    quoted = true;
                    inquotes = true;
                }
                else
                    field.Append((char)c);
            }
        }
    }
}
