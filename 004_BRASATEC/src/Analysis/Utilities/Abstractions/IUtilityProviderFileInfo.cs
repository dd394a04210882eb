namespace BRASATEC.Analysis.Utilities.Abstractions
{
    /// <summary>
    /// Describes the kind of file a utility provider reads.
    /// </summary>
    public interface IUtilityProviderFileInfo
    {
        string Name { get; }

        UtilityType UtilityType { get; }

        bool SupportsFitStatistic { get; }

        /// <summary>
        /// The filter of an open-file dialog for such files.
        /// </summary>
        string FileFilter { get; }
    }
}
