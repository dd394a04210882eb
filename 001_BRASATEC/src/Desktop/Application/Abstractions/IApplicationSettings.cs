using System.Globalization;

namespace BRASATEC.Desktop.Application.Abstractions
{
    /// <summary>
    /// Settings every desktop application of the suite keeps.
    /// </summary>
    public interface IApplicationSettings
    {
        /// <summary>
        /// The culture numbers and dates are shown and read in.
        /// </summary>
        CultureInfo CurrentCulture { get; set; }

        /// <summary>
        /// Whether to look for a newer version at start-up.
        /// </summary>
        VersionCheckOptions UpdateCheckOption { get; set; }
    }
}
