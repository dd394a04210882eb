/*
 * Converts a CSV of individual utilities, one row per respondent with the columns ID and fit
 * followed by the utilities, into a binary temporary file. It then serves respondents from that
 * file through a memory-mapped view. The random-access class keeps each respondent's byte offset
 * and stops reading on a repeated ID. The sequential class stores the respondent's index in each
 * record, reads records one after another and checks each against the request. Both classes can
 * also fetch a respondent by its position in order of first appearance and delete their temporary
 * file on Dispose or finalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

using LumenWorks.Framework.IO.Csv;

using BRASATEC.Analysis;
using BRASATEC.Application;
using BRASATEC.Data.IO;
using System.IO.MemoryMappedFiles;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Each record is the fit followed by the utilities, all doubles. The offset dictionary is the
    /// only path to a respondent's bytes, and lstRespIDs keeps the order in which respondents
    /// appeared.
    /// </summary>
    public class RandomCSVUtilityProvider : IUtilityFileDataProvider, IIndividualUtilities, IDisposable
    {
        #region Construction

        /// <summary>
        /// Returns null when the user cancels through the progress meter, which may itself be null.
        /// A repeated respondent ID stops reading with the duplicate-respondent message, which the
        /// outer handler wraps once more with its general text.
        /// </summary>
        public static RandomCSVUtilityProvider Open(string strFile, CultureInfo locale, IProgressMeter progress)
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

                RandomCSVUtilityProvider agg = new RandomCSVUtilityProvider();
                agg.strMMFFile = Path.GetTempFileName();

                using (CsvReader csv = new CsvReader(new StreamReader(strFile), true, locale))
                {
                    csv.GetFieldHeaders();
                    int iFieldCount = csv.FieldCount;
                    // Two leading columns, ID and fit, so 10 columns give 8 utilities and a record
                    // of 8 × 9 = 72 bytes.
                    agg.iNumUtilities = iFieldCount - 2;
                    agg.iRecordLength = sizeof(double) * (agg.iNumUtilities + 1);

                    using (BinaryWriter bw = new BinaryWriter(new FileStream(agg.strMMFFile, FileMode.Create, FileAccess.Write)))
                    {
                        // Line number corresponds to line # in file... One-based. Account for the header row.
                        int iLine = 1;
                        while (csv.ReadNextRecord())
                        {
                            try
                            {
                                // Records are contiguous, so the record counted n from 0 starts at
                                // n × iRecordLength, for example byte 144 for the third record
                                // with 72-byte records.
                                long lOffset = bw.BaseStream.Position;

                                string strRespID = csv[0];
                                // The list gains an ID only when it is new, so on a repeated ID
                                // the list is left unchanged before Add throws.
                                if (!agg.dicOffsets.ContainsKey(strRespID))
                                    agg.lstRespIDs.Add(strRespID);
                                // Add throws ArgumentException on a repeated ID.
                                agg.dicOffsets.Add(strRespID, lOffset);

                                // The fit column has no blank-to-NaN rule, unlike the utility
                                // columns below.
                                bw.Write(Convert.ToDouble(csv[1], locale));
                                for (int i = 2; i < iFieldCount; i++)
                                    if (string.IsNullOrWhiteSpace(csv[i]))
                                        bw.Write(double.NaN);
                                    else
                                        bw.Write(double.Parse(csv[i], locale));

                                iLine++;
                            }
                            catch (ArgumentException)
                            {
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
                        // The writer must be closed before the file is mapped, so the buffered
                        // bytes reach disk and the write handle is released.
                        bw.Close();
                    }

                }

                // The file is mapped at its current length. A CSV body with no records leaves a
                // zero-length file that cannot be mapped without a capacity, so Open then fails
                // with the general read error.
                agg.mmf = MemoryMappedFile.CreateFromFile(agg.strMMFFile, FileMode.Open);

                if (progress != null)
                    progress.End();

                tt.Finish(false);

                return agg;
            }
            catch (IOException ex)
            {
                throw new IOException(string.Format("The file '{0}' could not be opened.  It may be open in another application.", strFile), ex);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("An error occurred reading the utility file.  The file may be corrupted or have non-numeric values (excluding the header row).\n\nMore information: {0}", ex.Message));
            }
        }

        public RandomCSVUtilityProvider()
        {
        }

        /// <summary>
        /// Deletes the temporary file even when the owner never disposes the provider.
        /// </summary>
        ~RandomCSVUtilityProvider()
        {
            this.Dispose();
        }

        #endregion
        #region IDataProvider Members

        /// <summary>
        /// Built from the dictionary keys; GetRespondent by position uses lstRespIDs for its order
        /// instead.
        /// </summary>
        public string[] IDs
        {
            get { return dicOffsets.Keys.ToArray(); }
        }

        public string Name
        {
            get { return "CSV Individual Utilities"; }
        }


        public UtilityProviderType ProviderType
        {
            get { return UtilityProviderType.File; }
        }

        public UtilityType UtilityType
        {
            get { return UtilityType.Individual; }
        }

        public bool SupportsFitStatistic
        {
            get { return true; }
        }

        #endregion


        #region IUtilityDataProvider Members

        public string FileFilter
        {
            get { return CSVFile.FileFilter; }
        }



        #endregion

        #region IIndividualUtilities Members


        /// <summary>
        /// Equals the number of records, because a repeated ID makes Open fail.
        /// </summary>
        public int RespondentCount
        {
            get { return dicOffsets.Keys.Count; }
        }

        public int UtilityCount
        {
            get { return iNumUtilities; }
        }

        #endregion

        #region IAggregateUtilities Members

        public bool IsRespondentAvailable(string strID)
        {
            return dicOffsets.ContainsKey(strID);
        }

        /// <summary>
        /// The respondent at a zero-based position in the order the IDs first appear in the file.
        /// </summary>
        public UtilityRecord GetRespondent(int idx)
        {
            // An idx outside 0 to RespondentCount - 1 makes the list indexer throw
            // ArgumentOutOfRangeException.
            return GetRespondent(lstRespIDs[idx]);
        }

        /// <summary>
        /// An unknown ID makes the dictionary lookup throw KeyNotFoundException;
        /// IsRespondentAvailable tells whether an ID exists. The view spans one record, with the
        /// fit at offset 0. Weight is always 1.
        /// </summary>
        public UtilityRecord GetRespondent(string strID)
        {
            UtilityRecord uc = new UtilityRecord(){ID=strID, Weight=1.0D};
            uc.Utilities = new double[iNumUtilities];
            using (MemoryMappedViewAccessor mmva = mmf.CreateViewAccessor(dicOffsets[strID], iRecordLength))
            {
                uc.Fit = mmva.ReadDouble(0);
                mmva.ReadArray(sizeof(double), uc.Utilities, 0, iNumUtilities); // Skip 8 bytes for the Utility Fit statistic
            }
            return uc;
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
        /// The mapping is released before the file is deleted because a mapped file cannot be
        /// deleted on Windows. mmf is null when Open stopped early, and errors from deleting are
        /// swallowed.
        /// </summary>
        public void Dispose()
        {
            if (mmf != null)
                mmf.Dispose();
            try
            {
                if (File.Exists(strMMFFile))
                    File.Delete(strMMFFile);
            }
            catch
            { }
        }



        #endregion

        #region Private Members

        private string strMMFFile = string.Empty;
        /// <summary>
        /// Maps each respondent ID to the byte offset of its record in the temporary file.
        /// </summary>
        private Dictionary<string, long> dicOffsets = new Dictionary<string, long>();
        private List<string> lstRespIDs = new List<string>();
        MemoryMappedFile mmf;
        int iNumUtilities;
        int iRecordLength;

        #endregion
    }

    /// <summary>
    /// Each record holds the respondent's index in order of first appearance as a 4-byte int,
    /// followed by the fit and the utilities. Reads follow a single cursor, so respondents must be
    /// requested in the order their records were written.
    /// </summary>
    public class SequentialCSVUtilityProvider : IUtilityFileDataProvider, IIndividualUtilities, IDisposable
    {
        #region Construction


        /// <summary>
        /// Returns null on cancel. A repeated ID does not stop reading here, unlike in the
        /// random-access class. Per-record errors get a line number and are then wrapped by the
        /// outer handlers.
        /// </summary>
        public static SequentialCSVUtilityProvider Open(string strFile, CultureInfo locale, IProgressMeter progress)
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

                SequentialCSVUtilityProvider agg = new SequentialCSVUtilityProvider();
                agg.strMMFFile = Path.GetTempFileName();

                using (CsvReader csv = new CsvReader(new StreamReader(strFile), true, locale))
                {
                    csv.GetFieldHeaders();
                    int iFieldCount = csv.FieldCount;
                    agg.iNumUtilities = iFieldCount - 2;
                    // One int comes ahead of the doubles, so with 8 utilities a record is 4 + 8 ×
                    // 9 = 76 bytes.
                    agg.iRecordLength = sizeof(int) + sizeof(double) * (agg.iNumUtilities + 1);

                    using (BinaryWriter bw = new BinaryWriter(new FileStream(agg.strMMFFile, FileMode.Create, FileAccess.Write)))
                    {
                        // Line number corresponds to line # in file... One-based. Account for the header row.
                        int iLine = 1;
                        while (csv.ReadNextRecord())
                        {
                            try
                            {
                                // The index is the position of first appearance. A repeated ID
                                // writes its earlier index again, and RespondentCount counts it
                                // once.
                                int iRespIndex = agg.lstRespIDs.IndexOf(csv[0]);
                                if (iRespIndex >= 0)
                                    bw.Write(iRespIndex);
                                else
                                {
                                    bw.Write(agg.lstRespIDs.Count);
                                    agg.lstRespIDs.Add(csv[0]);
                                }

                                bw.Write(Convert.ToDouble(csv[1], locale));
                                
                                for (int i = 2; i < iFieldCount; i++)
                                    if (string.IsNullOrWhiteSpace(csv[i]))
                                        bw.Write(double.NaN);
                                    else
                                        bw.Write(double.Parse(csv[i], locale));

                                iLine++;
                            }
                            catch (ArgumentException)
                            {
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
                        bw.Close();
                    }

                }

                // The file is mapped at its current length once the writer has closed; a CSV with
                // no records leaves an empty file that cannot be mapped this way.
                agg.mmf = MemoryMappedFile.CreateFromFile(agg.strMMFFile, FileMode.Open);

                if (progress != null)
                    progress.End();

                tt.Finish(false);

                return agg;
            }
            catch (IOException ex)
            {
                throw new IOException(string.Format("The file '{0}' could not be opened.  It may be open in another application.", strFile), ex);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("An error occurred reading the utility file.  The file may be corrupted or have non-numeric values (excluding the header row).\n\nMore information: {0}", ex.Message));
            }
        }
        public SequentialCSVUtilityProvider()
        {
        }

        /// <summary>
        /// Deletes the temporary file even when the owner never disposes the provider.
        /// </summary>
        ~SequentialCSVUtilityProvider()
        {
            this.Dispose();
        }

        #endregion
        #region IDataProvider Members

        /// <summary>
        /// In order of first appearance, because the list is only ever appended to.
        /// </summary>
        public string[] IDs
        {
            get { return lstRespIDs.ToArray(); }
        }

        public string Name
        {
            get { return "CSV Individual Utilities"; }
        }


        public UtilityProviderType ProviderType
        {
            get { return UtilityProviderType.File; }
        }

        public UtilityType UtilityType
        {
            get { return UtilityType.Individual; }
        }

        public bool SupportsFitStatistic
        {
            get { return true; }
        }

        #endregion


        #region IUtilityDataProvider Members

        public string FileFilter
        {
            get { return CSVFile.FileFilter; }
        }

        #endregion

        #region IIndividualUtilities Members


        public int RespondentCount
        {
            get { return lstRespIDs.Count; }
        }

        public int UtilityCount
        {
            get { return iNumUtilities; }
        }

        #endregion

        #region IAggregateUtilities Members

        public bool IsRespondentAvailable(string strID)
        {
            return lstRespIDs.Contains(strID);
        }

        /// <summary>
        /// The respondent at a zero-based position in file order. Asking for the first respondent
        /// starts reading from the top of the file again, so the respondents can be read in order
        /// more than once.
        /// </summary>
        public UtilityRecord GetRespondent(int idx)
        {
            if (idx == 0)
                lOffset = 0;
            return GetRespondent(lstRespIDs[idx]);
        }

        /// <summary>
        /// Reads the record at the cursor, checks its stored index against the ID's position in
        /// lstRespIDs, then advances the cursor by one record. Only GetRespondent(0) moves the
        /// cursor back, so calling this overload directly continues from wherever the last read
        /// stopped. An unknown ID has position -1 and always fails the check. With rows A, B, C,
        /// the calls must go A, B, C.
        /// </summary>
        public UtilityRecord GetRespondent(string strID)
        {
            int iNumRespondent = lstRespIDs.IndexOf(strID);
            UtilityRecord uc = new UtilityRecord() { ID = strID, Weight = 1.0D };
            uc.Utilities = new double[iNumUtilities];
            using (MemoryMappedViewAccessor mmva = mmf.CreateViewAccessor(lOffset, iRecordLength))
            {
                int iRD = mmva.ReadInt32(0);
                // The exception leaves the cursor where it was, so the next call reads the same
                // record again.
                if (iRD != iNumRespondent)
                    throw new Exception("The read draw is not the one expected.");

                uc.Fit = mmva.ReadDouble(sizeof(int));
                mmva.ReadArray(sizeof(int) + sizeof(double), uc.Utilities, 0, iNumUtilities); // Skip 1 integer and a utility fit statistic
            }
            lOffset += iRecordLength;
            return uc;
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
        /// mmf is null when Open stopped before mapping. The mapping is released before the delete,
        /// and errors from deleting are swallowed.
        /// </summary>
        public void Dispose()
        {
            if (mmf != null)
                mmf.Dispose();
            try
            {
                if (File.Exists(strMMFFile))
                    File.Delete(strMMFFile);
            }
            catch
            { }
        }



        #endregion

        #region Private Members

        private string strMMFFile = string.Empty;
        private List<string> lstRespIDs = new List<string>();
        MemoryMappedFile mmf;
        int iNumUtilities;
        int iRecordLength;
        /// <summary>
        /// Byte position of the next record to read, set back to 0 by GetRespondent(0).
        /// </summary>
        long lOffset;

        #endregion
    }
}
