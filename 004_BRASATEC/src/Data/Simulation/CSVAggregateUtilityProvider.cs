/*
 * Loads a utility CSV with a header row into one in-memory array of doubles and presents it as a
 * single aggregate utility set. Open is the only code here that fills the array, because the
 * Utilities setter is private. While reading, it drives an optional progress meter, honours
 * cancellation and turns reading errors into messages for the user. Numbers are parsed in the
 * culture passed to Open.
 */
using System;
using System.IO;
using System.Globalization;

using LumenWorks.Framework.IO.Csv;

using BRASATEC.Analysis;
using BRASATEC.Application;
using BRASATEC.Data.IO;

namespace BRASATEC.Data.Simulation
{
    public class CSVAggregateUtilityProvider : IUtilityFileDataProvider, IAggregateUtilities, IDisposable
    {
        /// <summary>
        /// Returns null when the user cancels. When progress is null, progress reporting and
        /// cancellation are skipped. Every record is parsed into the same array, so the values kept
        /// are those of the last record. A header with no records leaves an array of zeros, one per
        /// column.
        /// </summary>
        public static CSVAggregateUtilityProvider Open(string strFile, CultureInfo locale, IProgressMeter progress)
        {
            try
            {
                TraceTimer tt = new TraceTimer(string.Format("Open {0}", strFile));

                if (progress != null)
                {
                    progress.EnableVisualProgress(false);
                    progress.EnableCancel(true);
                    progress.Begin();
                }

                CSVAggregateUtilityProvider agg = new CSVAggregateUtilityProvider();

                using (CsvReader csv = new CsvReader(new StreamReader(strFile), true, locale))
                {
                    // Reading the header first makes the records start at the first data line. The
                    // column count taken here sizes Utilities for every record.
                    csv.GetFieldHeaders();
                    int iFieldCount = csv.FieldCount;
                    agg.Utilities = new double[iFieldCount];

                    // Line number corresponds to line # in file... One-based. Account for the header row.
                    int iLine = 1;
                    while (csv.ReadNextRecord())
                    {
                        try
                        {
                            // A blank or whitespace-only field becomes NaN instead of failing. Any
                            // other text must be a number in the given locale, so "1,5" reads as
                            // 1.5 under a culture that uses a comma as decimal separator.
                            for (int i = 0; i < iFieldCount; i++)
                                if (string.IsNullOrWhiteSpace(csv[i]))
                                    agg.Utilities[i] = double.NaN;
                                else
                                    agg.Utilities[i] = double.Parse(csv[i], locale);
                            iLine++;
                        }
                        catch (ArgumentException)
                        {
                            // These handlers add a line number to the error, and the outer catch
                            // wraps the result again, so the user sees the general message
                            // followed by this text.
                            throw new ArgumentException(string.Format("On or near line {0}: There is a duplicate respondent number in the utility data.", iLine));
                        }
                        catch (FormatException)
                        {
                            throw new Exception(string.Format("On or near line {0}: One or more fields cannot be converted to numbers.", iLine));
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(string.Format("On or near line {0}: {1}", iLine, ex.Message));
                        }

                        if (progress != null)
                            if (progress.CheckForCancel())
                                return null;
                    }
                }

                if (progress != null)
                    progress.End();

                tt.Finish(false);

                return agg;
            }
            catch (IOException ex)
            {
                // Only an IOException raised outside the record loop arrives here, for example
                // when the file is missing or locked as the reader is created. One raised while a
                // record is read has already been wrapped as a plain Exception by the inner
                // handler.
                throw new IOException(string.Format("The file '{0}' could not be opened.  It may be open in another application.", strFile), ex);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("An error occurred reading the utility file.  The file may be corrupted or have non-numeric values (excluding the header row).\n\nMore information: {0}", ex.Message));
            }
        }

        #region IDataProvider Members

        public string Name
        {
            get { return "CSV Aggregate"; }
        }


        public UtilityProviderType ProviderType
        {
            get { return UtilityProviderType.File; }
        }

        public UtilityType UtilityType
        {
            get { return UtilityType.Aggregate; }
        }

        public bool SupportsFitStatistic
        {
            get { return false; }
        }

        #endregion


        #region IUtilityDataProvider Members

        public string FileFilter
        {
            get { return CSVFile.FileFilter; }
        }



        #endregion


        #region IAggregateUtilities Members

        public double[] Utilities
        {
            get; 
            private set;
        }

        public int UtilityCount
        {
            get { return Utilities.Length; }
        }

        #endregion



        #region IUtilityAttributeModelProvider Members

        /// <summary>
        /// A CSV file holds no attribute information, so whoever opens it sets the model the
        /// utilities were estimated with.
        /// </summary>
        public BRASATEC.Data.Conjoint.IAttributeModel AttributeModel { get; set; }

        public BRASATEC.Data.Conjoint.IAttributeModel GetAttributeModel()
        {
            return AttributeModel;
        }

        /// <summary>
        /// Set by whoever opens the file: true when the last utility column is the None parameter.
        /// </summary>
        public bool ContainsNoneParameter { get; set; }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Does nothing, because the provider holds only the parsed array.
        /// </summary>
        public void Dispose()
        {
        }



        #endregion
    }
}
