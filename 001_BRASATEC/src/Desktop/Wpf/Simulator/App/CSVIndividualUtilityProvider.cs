using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Data.Conjoint;
using BRASATEC.Files.Readers.Csv;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Keeps all records in memory, indexed by respondent ID for lookup.
    /// </summary>
    class CSVIndividualUtilityProvider : IUtilityProviderFileInfo, IConjointUtilityProvider
    {
        /// <summary>
        /// Opens the utility provider and reads in the utilities.  THe file needs to be in BRASATEC's utility CSV format and not the user spread CSV format.
        /// </summary>
        /// <param name="strFile">The path of the file of utilities</param>
        /// <param name="locale">The locale to be used when reading in file (ie this is not determined by the file)</param>
        /// <param name="model">The attribute model to be assigned to the utilities (ie this is not determined by the file)</param>
        /// <returns></returns>
        public static CSVIndividualUtilityProvider Open(string strFile, CultureInfo locale, IAttributeModel model, bool hasnone)
        {
            try
            {
                CSVIndividualUtilityProvider utilityprovider = new CSVIndividualUtilityProvider();
                utilityprovider._model = model;
                utilityprovider._containsNone = hasnone;
                // create a temporary file
                utilityprovider._mmfFileName = Path.GetTempFileName();
                using (CsvFileReader reader = new CsvFileReader(strFile, false, locale))
                {
                    // read the header row.
                    int nColumns = reader.ReadRecord().Length;
                    // Columns after the first two hold one utility each, so a header of 10 columns
                    // gives 8 utilities.
                    utilityprovider._utilityCount = nColumns - 2; // Subtract off the ID and fit columns

                    // Used only to locate errors in messages; the header was line 1.
                    int lineNumber = 2; // since the first line read is the two header lines we start here
                    string[] fields = reader.ReadRecord();

                    while (fields != null && fields.Length > 0)
                    {
                        try
                        {
                            double[] utils = new double[utilityprovider._utilityCount];
                            int count = 2;
                            int index = 0;

                            // Every row is as wide as the header: the reader rejects a row of
                            // another width, and the outer catch reports it with its record number.
                            while (count < nColumns)
                            {
                                // Blank cells become NaN rather than failing, so missing utilities
                                // survive the load.
                                if (string.IsNullOrWhiteSpace(fields[count])) utils[index] = double.NaN;
                                else utils[index] = double.Parse(fields[count], locale);
                                count++;
                                index++;
                            }

                            UtilityRecord record = new UtilityRecord
                            {
                                ID = fields[0],
                                Fit = Convert.ToDouble(fields[1], locale),
                                Weight = 1d,
                                Utilities = utils
                            };

                            // Duplicate IDs are rejected so the ID index stays one-to-one with
                            // records.
                            if (utilityprovider._respidIndexes.ContainsKey(record.ID))
                            {
                                throw new Exception(string.Format("The file contains a duplicate respondent number ({0}) near or on line {1}.", record.ID, lineNumber));
                            }

                            // The index is set before the add, so it equals the new record's
                            // position in the list.
                            utilityprovider._respidIndexes[record.ID] = utilityprovider._records.Count();
                            utilityprovider._records.Add(record);

                            lineNumber++;
                        }                         
                        catch (ArgumentException ex2)
                        {
                            throw new ArgumentException(string.Format("On or near line {0}: There is a duplicate respondent number in the utility data.", lineNumber));
                        }                       
                        catch (FormatException ex1)
                        {
                            throw new Exception(string.Format("On or near line {0}: One or more fields cannot be converted to numbers.", lineNumber));  
                        }
                        catch (Exception ex)
                        {
                            // Every per-row error is rewrapped with the line number, then
                            // rewrapped again by the outer catch.
                            throw new Exception(string.Format("On or near line {0}: {1}", lineNumber, ex.Message));
                        }
                        fields = reader.ReadRecord();
                    }
                }
                return utilityprovider;
            }
            catch (IOException ex)
            {
                // Locking and missing-file errors surface as IOException; everything else becomes
                // the generic corruption message.
                throw new IOException("The file '" + strFile + "' could not be opened.  It may be open in another application.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred reading the utility file.  The file may be corrupted or have non-numeric values (excluding the header row)." + "\n\nMore information: " + ex.Message);
            }
        }

        #region IUtilityProviderFileInfo Members

        public string Name => "CSV Individual Utilities";
        public UtilityType UtilityType => UtilityType.Individual;
        public bool SupportsFitStatistic => true;
        public string FileFilter => "Comma-separated values (*.csv)|*.csv";

        #endregion

        private string _mmfFileName = string.Empty;
        private readonly List<UtilityRecord> _records = new List<UtilityRecord>();
        private readonly Dictionary<string, int> _respidIndexes = new Dictionary<string, int>();

        #region IUtilityProviderInfo Members

        UtilityType IUtilityProvider.UtilityType => UtilityType;
        public int RespondentCount => _records.Count;

        private int _utilityCount;

        public int UtilityCount => _utilityCount;

        public Task<IEnumerable<string>> GetRespondentIdsAsync(CancellationToken cancellationToken)
        {
            // IDs come back in dictionary key order.
            return Task.FromResult((IEnumerable<string>)_respidIndexes.Keys);
        }

        public Task<UtilityRecord> GetUtilitiesAsync(string id, CancellationToken cancellationToken)
        {
            if (_respidIndexes.TryGetValue(id, out int index))
            {
                return Task.FromResult(_records[index]);
            }
            else
            {
                // Unknown IDs throw instead of returning null.
                throw new Exception("The respondent '" + id + "' does not exist in the utility run.");
            }
        }
        #endregion
        private IAttributeModel _model;
        private bool _containsNone;

        /// <summary>
        /// The attribute model contained in the CSV utility file.
        /// </summary>
        public IAttributeModel Model => _model;

        public bool ContainsNoneParameter => _containsNone;

        /// <summary>
        /// Deletes the temporary file made on opening.
        /// </summary>
        public void Dispose()
        {
            File.Delete(_mmfFileName);
        }
    }
}
