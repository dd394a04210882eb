/*
 * Contract for signing users in and out and reading their licenses; outcomes and failures are also
 * published through Events.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using SawtoothOpenId.Desktop.Models;
namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    /// <summary>
    /// Handles the licensing download, management, and expiration.
    /// </summary>
    public interface ILicensing : IDisposable
    {
        Task SignIn(object parentwindow);

        void SignOut();

        string ContactId { get; }

        bool IsUserSignedIn { get; }

        CultureInfo Locale { get; }

        DateTime? SignInExpiration { get; }

        string UserName { get; }

        /// <summary>
        /// In Licensing, a false return stops SignOut before credentials are cleared.
        /// </summary>
        Func<bool> UserSigningOut { get; set; } // veto power over signing out

        /// <summary>
        /// Licensing returns null when not signed in; passing no ids matches every product.
        /// </summary>
        Task<IEnumerable<SawtoothLicenseInfo>> GetLicenseInfoAsync(params string[] productids);

        Task<SawtoothLicenseInfo> GetLicenseInfoAsync(string productid);

        Task<License> GetRawLicenseInfoAsync(string productid);

        IEventAggregator Events { get; }
    }
}
