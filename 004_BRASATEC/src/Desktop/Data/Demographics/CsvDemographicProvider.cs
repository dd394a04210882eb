using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using LumenWorks.Framework.IO.Csv;
using BRASATEC.Data.Abstractions;
using BRASATEC.Data.Conjoint.Demographic.Core;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Shared.Progress.Abstractions;

namespace BRASATEC.Desktop.Data.Demographics
{
    /// <summary>
    /// Demographics read from a CSV file: a header row, then one row per respondent holding the
    /// respondent ID and one answer per variable. Every variable comes in as categorical, its
    /// categories being the distinct answers; the user retypes weights and text in the app.
    /// </summary>
    public class CsvDemographicProvider : BasicDemographicProvider, IDemographicFileProvider
    {
        private CsvDemographicProvider() { }

        public string RespondentIDLabel { get; private set; }

        /// <summary>
        /// Reads the file with the culture's list separator. The respondent IDs are the column
        /// labelled respondentidlabel, or the first column when it is null. A cancelled read stops
        /// at the current row; the caller checks the token.
        /// </summary>
        public static CsvDemographicProvider Open(string file, CultureInfo culture, string respondentidlabel, IProgress<ProgressUpdate> progress, CancellationToken cancellationtoken)
        {
            var provider = new CsvDemographicProvider();
            using (var stream = new StreamReader(file))
            using (var csv = new CsvReader(stream, true, culture))
            {
                string[] headers = csv.GetFieldHeaders();
                int idcolumn = respondentidlabel == null ? 0 : Array.IndexOf(headers, respondentidlabel);
                if (idcolumn < 0)
                {
                    throw new Exception(string.Format("The file '{0}' has no column '{1}'.", file, respondentidlabel));
                }
                provider.RespondentIDLabel = headers[idcolumn];

                int[] columns = Enumerable.Range(0, headers.Length).Where(c => c != idcolumn).ToArray();
                Dictionary<int, HashSet<string>> answers = columns.ToDictionary(c => c, c => new HashSet<string>());
                while (!cancellationtoken.IsCancellationRequested && csv.ReadNextRecord())
                {
                    provider.SetRespondent(csv[idcolumn], columns.ToDictionary(c => headers[c], c => csv[c]));
                    foreach (int c in columns.Where(c => !string.IsNullOrWhiteSpace(csv[c])))
                    {
                        answers[c].Add(csv[c]);
                    }
                    progress?.Report(new ProgressUpdate((double)stream.BaseStream.Position / Math.Max(1, stream.BaseStream.Length), "Reading demographics", file));
                }

                provider.AddVariables(columns.Select(c => new DemographicVariable()
                {
                    Label = headers[c],
                    VariableType = VariableType.Categorical,
                    Categories = answers[c].OrderBy(v => v).Select(v => new DemographicVariable.Category() { Label = v, Value = v }).ToArray()
                }).ToList());
            }
            return provider;
        }
    }
}
