namespace BRASATEC.Data.Demographics.Abstractions
{
    /// <summary>
    /// Demographics read from a file whose respondent ID column has a label of its own.
    /// </summary>
    public interface IDemographicFileProvider : IDemographicProvider
    {
        /// <summary>
        /// The label of the file's respondent ID column.
        /// </summary>
        string RespondentIDLabel { get; }
    }
}
