namespace BRASATEC.Desktop.Application.Abstractions
{
    /// <summary>
    /// What the application opens when it starts.
    /// </summary>
    public enum StartupOption
    {
        /// <summary>
        /// Start without a project.
        /// </summary>
        None,

        /// <summary>
        /// Open the most recently used project.
        /// </summary>
        LoadLastUsed
    }
}
