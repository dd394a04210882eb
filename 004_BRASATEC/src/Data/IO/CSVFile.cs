namespace BRASATEC.Data.IO
{
    /// <summary>
    /// Comma-separated value files.
    /// </summary>
    public static class CSVFile
    {
        /// <summary>
        /// A Windows Forms file dialog filter, in the form description|pattern.
        /// </summary>
        public const string FileFilter = "CSV Files (*.csv)|*.csv";
    }
}
