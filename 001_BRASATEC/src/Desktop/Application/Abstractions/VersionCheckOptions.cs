namespace BRASATEC.Desktop.Application.Abstractions
{
    /// <summary>
    /// Whether the application asks the update server for a newer version when it starts.
    /// </summary>
    public enum VersionCheckOptions
    {
        /// <summary>
        /// Check at start-up.
        /// </summary>
        CheckOnStartup,

        /// <summary>
        /// Never check.
        /// </summary>
        DoNotUpdate
    }
}
