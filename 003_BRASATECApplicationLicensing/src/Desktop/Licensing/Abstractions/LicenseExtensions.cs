using System;
using BRASATEC.Desktop.Licensing.Abstractions.Models;

namespace BRASATEC.Desktop.Licensing.Abstractions
{
    /// <summary>
    /// Helpers for <see cref="License"/>.
    /// </summary>
    public static class LicenseExtensions
    {
        /// <summary>
        /// Whether the licence has not yet expired, compared against local time as
        /// <see cref="LicenseManager.SawtoothLicenseInfo.IsCurrent"/> does.
        /// </summary>
        public static bool IsCurrent(this License license)
        {
            return DateTime.Now < license.Expiration;
        }
    }
}
