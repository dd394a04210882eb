namespace BRASATEC.Web.VersionChecker.DesktopClient.Abstractions
{
    /// <summary>
    /// The outcome of one update check.
    /// </summary>
    public class VersionCheckResult
    {
        /// <summary>
        /// Whether the server answered with a readable model.
        /// </summary>
        public bool Successful { get; set; }

        /// <summary>
        /// The server's answer; null when the check failed.
        /// </summary>
        public ProductVersionModel Model { get; set; }

        /// <summary>
        /// Why the check failed.
        /// </summary>
        public string Error { get; set; }
    }
}
