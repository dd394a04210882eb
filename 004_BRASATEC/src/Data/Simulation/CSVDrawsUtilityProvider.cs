/*
 * Converts a CSV of per-respondent utility draws into a binary temporary file and serves single
 * draws from it through a memory-mapped view, so the draws need not all sit in memory. Both
 * classes expect the columns respondent ID, one-based draw number and fit statistic, followed by
 * the utilities. The random-access class remembers the byte offset of every draw by ID and draw
 * number. The sequential class stores the respondent index and draw number inside each record,
 * reads records strictly in file order and checks each one against the request. Each provider owns
 * its temporary file and deletes it on Dispose or finalization.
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
    /// Each record in the temporary file is the fit followed by the utilities, all doubles, and
    /// stores no ID, so the offset table is the only link between a respondent's draw and its
    /// bytes.
    /// </summary>
    public class RandomCSVDrawUtilityProvider : IUtilityFileDataProvider, IUtilityDraws, IDisposable
    {
        #region Construction

        /// <summary>
        /// Returns null when the user cancels through the progress meter, which may itself be null.
        /// Path.GetTempFileName creates an empty file, which the writer below then overwrites with
        /// the records.
        /// </summary>
        public static RandomCSVDrawUtilityProvider Open(string strFile, CultureInfo locale, IProgressMeter progress)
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

                RandomCSVDrawUtilityProvider agg = new RandomCSVDrawUtilityProvider();
                agg.strMMFFile = Path.GetTempFileName();

                System.Diagnostics.Trace.WriteLine("RandomCSVDrawUtilityProvider created temp file {0}", agg.strMMFFile);

                using (CsvReader csv = new CsvReader(new StreamReader(strFile), true, locale))
                {
                    csv.GetFieldHeaders();
                    int iFieldCount = csv.FieldCount;
                    // The first three columns are ID, draw number and fit, so the rest are
                    // utilities. For example, 10 columns give 7 utilities and a record of 8 × 8 =
                    // 64 bytes.
                    agg.iNumUtilities = iFieldCount - 3;
                    agg.iRecordLength = sizeof(double) * (agg.iNumUtilities + 1);

                    using (BinaryWriter bw = new BinaryWriter(new FileStream(agg.strMMFFile, FileMode.Create, FileAccess.Write)))
                    {
                        // Line number corresponds to line # in file... One-based. Account for the header row.
                        int iLine = 1;
                        while (csv.ReadNextRecord())
                        {
                            try
                            {
                                // The stream position before writing is where this record starts,
                                // so with 64-byte records the third record starts at byte 128.
                                long lOffset = bw.BaseStream.Position;

                                string strRespID = csv[0];
                                // The file numbers draws from 1 and GetDraw numbers them from 0,
                                // so draw 1 in the file is read back as draw 0. A repeated pair of
                                // ID and draw number keeps the offset of the later record.
                                int iDrawNumber = Convert.ToInt32(csv[1], locale) - 1;
                                if (!agg.dicOffsets.ContainsKey(strRespID))
                                    agg.dicOffsets[strRespID] = new Dictionary<int, long>();
                                agg.dicOffsets[strRespID][iDrawNumber] = lOffset;

                                bw.Write(Convert.ToDouble(csv[2], locale));

                                for (int i = 3; i < iFieldCount; i++)
                                    if (string.IsNullOrWhiteSpace(csv[i]))
                                        bw.Write(double.NaN);
                                    else
                                        bw.Write(double.Parse(csv[i], locale));

                                // Counts every record written; NumDraws divides this total by the
                                // respondent count.
                                agg.iDrawCount++;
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
                        // Closing the writer before mapping puts all buffered bytes on disk and
                        // releases the write handle that CreateFromFile would otherwise meet.
                        bw.Close();
                    }

                }

                // Mapping with FileMode.Open and no capacity maps the file at its current length.
                // A CSV with a header but no records leaves the temporary file empty, and mapping
                // a zero-length file without a capacity throws, which the outer handler reports as
                // a read error.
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

        public RandomCSVDrawUtilityProvider()
        {
        }

        /// <summary>
        /// The finalizer calls Dispose so the temporary file is removed even when the owner never
        /// disposes the provider.
        /// </summary>
        ~RandomCSVDrawUtilityProvider()
        {
            this.Dispose();
        }

        #endregion
        #region IDataProvider Members

        /// <summary>
        /// One entry per distinct respondent, taken from the keys of the offset table.
        /// </summary>
        public string[] IDs
        {
            get { return dicOffsets.Keys.ToArray(); }
        }

        public string Name
        {
            get { return "CSV Draws"; }
        }


        public UtilityProviderType ProviderType
        {
            get { return UtilityProviderType.File; }
        }

        public UtilityType UtilityType
        {
            get { return UtilityType.IndividualDraws; }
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

        #region IIndividualDraws Members


        public int NumRespondents
        {
            get { return dicOffsets.Keys.Count; }
        }

        public int UtilityCount
        {
            get { return iNumUtilities; }
        }

        public int NumDraws
        {
            // Integer division of all records by distinct respondents. For example, 300 records
            // over 100 respondents give 3, and uneven draw counts are truncated to the quotient.
            get { return iDrawCount / NumRespondents; }
        }

        #endregion

        #region IAggregateUtilities Members

        public bool IsRespondentAvailable(string strID)
        {
            return dicOffsets.ContainsKey(strID);
        }

        /// <summary>
        /// An unknown ID or draw number makes the dictionary lookup throw KeyNotFoundException, so
        /// callers can check IsRespondentAvailable first. The view spans exactly one record, with
        /// the fit at offset 0. Weight is always 1.
        /// </summary>
        public UtilityRecord GetDraw(string strID, int draw)
        {
            UtilityRecord uc = new UtilityRecord() { ID = strID, Weight = 1.0D };
            uc.Utilities = new double[iNumUtilities];
            using (MemoryMappedViewAccessor mmva = mmf.CreateViewAccessor(dicOffsets[strID][draw], iRecordLength))
            {
                uc.Fit = mmva.ReadDouble(0);
                mmva.ReadArray(sizeof(double), uc.Utilities, 0, iNumUtilities); // Skip 8 bytes for the Utility Fit statistic
            }
            return uc;
        }


        #endregion


        #region IDisposable Members

        /// <summary>
        /// mmf is null when Open stopped before the mapping step, as on cancel or a read error, and
        /// the finalizer still deletes the temporary file in that case. The mapping is released
        /// before the delete because a mapped file cannot be deleted on Windows. Errors from
        /// deleting are swallowed, and the File.Exists test lets a second call pass quietly.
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
        /// Maps each respondent ID to a table from zero-based draw number to the byte offset of
        /// that draw's record.
        /// </summary>
        private Dictionary<string, Dictionary<int, long>> dicOffsets = new Dictionary<string, Dictionary<int, long>>();
        MemoryMappedFile mmf;
        int iNumUtilities;
        int iRecordLength;
        int iDrawCount;

        #endregion
    }

    /// <summary>
    /// Each record holds the respondent's zero-based index in order of first appearance, the
    /// zero-based draw number, the fit and the utilities. GetDraw follows a single cursor through
    /// the file, so draws must be requested in exactly the order they were written.
    /// </summary>
    public class SequentialCSVDrawUtilityProvider : IUtilityFileDataProvider, IUtilityDraws, IDisposable
    {
        #region Construction

        public static SequentialCSVDrawUtilityProvider Open(string strFile, CultureInfo locale, IProgressMeter progress)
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

                SequentialCSVDrawUtilityProvider agg = new SequentialCSVDrawUtilityProvider();
                agg.strMMFFile = Path.GetTempFileName();

                System.Diagnostics.Trace.WriteLine("SequentialCSVDrawUtilityProvider created temp file {0}", agg.strMMFFile);

                using (CsvReader csv = new CsvReader(new StreamReader(strFile), true, locale))
                {
                    csv.GetFieldHeaders();
                    int iFieldCount = csv.FieldCount;
                    agg.iNumUtilities = iFieldCount - 3;
                    // Two ints come ahead of the doubles, so with 7 utilities a record is 2 × 4 +
                    // 8 × 8 = 72 bytes.
                    agg.iRecordLength = 2 * sizeof(int) + sizeof(double) * (agg.iNumUtilities + 1);

                    using (BinaryWriter bw = new BinaryWriter(new FileStream(agg.strMMFFile, FileMode.Create, FileAccess.Write)))
                    {
                        // Line number corresponds to line # in file... One-based. Account for the header row.
                        int iLine = 1;
                        while (csv.ReadNextRecord())
                        {
                            try
                            {
                                // A new ID gets the next index and a known one reuses its earlier
                                // index. Rows A/1, A/2, B/1 are therefore written as (0, 0), (0,
                                // 1), (1, 0) once the draw number is made zero-based below.
                                int iRespIndex = agg.lstRespIDs.IndexOf(csv[0]);
                                if(iRespIndex >=0)
                                    bw.Write(iRespIndex);
                                else
                                {
                                    bw.Write(agg.lstRespIDs.Count);
                                    agg.lstRespIDs.Add(csv[0]);
                                }
                                // The draw number is stored zero-based to match the draw argument
                                // that GetDraw compares it with.
                                bw.Write(Convert.ToInt32(csv[1], locale)-1);
                                bw.Write(Convert.ToDouble(csv[2], locale));
                                
                                for (int i = 3; i < iFieldCount; i++)
                                    if (string.IsNullOrWhiteSpace(csv[i]))
                                        bw.Write(double.NaN);
                                    else
                                        bw.Write(double.Parse(csv[i], locale));

                                // Counts every record; NumDraws divides this by the number of
                                // distinct respondents.
                                agg.iDrawCount++;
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

        public SequentialCSVDrawUtilityProvider()
        {
        }

        ~SequentialCSVDrawUtilityProvider()
        {
            this.Dispose();
        }

        #endregion
        #region IDataProvider Members

        public string[] IDs
        {
            get { return lstRespIDs.ToArray(); }
        }

        public string Name
        {
            get { return "CSV Draws"; }
        }


        public UtilityProviderType ProviderType
        {
            get { return UtilityProviderType.File; }
        }

        public UtilityType UtilityType
        {
            get { return UtilityType.IndividualDraws; }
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

        #region IIndividualDraws Members


        public int NumRespondents
        {
            get { return lstRespIDs.Count; }
        }

        public int UtilityCount
        {
            get { return iNumUtilities; }
        }

        public int NumDraws
        {
            // Same integer quotient as the random-access class, for example 300 records over 100
            // respondents give 3.
            get { return iDrawCount / lstRespIDs.Count; }
        }

        #endregion

        #region IAggregateUtilities Members

        public bool IsRespondentAvailable(string strID)
        {
            return lstRespIDs.Contains(strID);
        }

        /// <summary>
        /// Reads the record at the cursor, checks that its stored index and draw number match the
        /// request, then moves the cursor on by one record. The cursor starts at zero and nothing
        /// in this class moves it back, so each record is read once, in file order. An unknown ID
        /// has index -1 and always fails the check. With the rows A/1, A/2, B/1, the calls must be
        /// (A, 0), (A, 1), (B, 0).
        /// </summary>
        public UtilityRecord GetDraw(string strID, int draw)
        {
            int iNumRespondent = lstRespIDs.IndexOf(strID);
            UtilityRecord uc = new UtilityRecord() { ID = strID, Weight = 1.0D };
            uc.Utilities = new double[iNumUtilities];
            using (MemoryMappedViewAccessor mmva = mmf.CreateViewAccessor(lOffset, iRecordLength))
            {
                int iRD = mmva.ReadInt32(0);
                int iID = mmva.ReadInt32(sizeof(int));
                // The exception is thrown before the cursor advances, so the cursor stays on this
                // record.
                if (iRD != iNumRespondent || iID!=draw)
                    throw new Exception("The read draw is not the one expected.");

                uc.Fit = mmva.ReadDouble(2*sizeof(int));
                mmva.ReadArray(2*sizeof(int) + sizeof(double), uc.Utilities, 0, iNumUtilities); // Skip 2 integers and a utility fit statistic
            }
            lOffset += iRecordLength;
            return uc;
        }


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
                if(File.Exists(strMMFFile))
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
        int iDrawCount;
        /// <summary>
        /// Byte position of the next record GetDraw will read.
        /// </summary>
        long lOffset;

        #endregion
    }
}
