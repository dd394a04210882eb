using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Events;
using BRASATEC.Desktop.Licensing.Abstractions.Models;

namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    /// <summary>
    /// The simulator's view of sign-in and licences: it keeps the signed-in user's licences from
    /// the last <see cref="UpdateLicensesAsync"/> and answers licence questions from them.
    /// </summary>
    public interface ILicenseManager : IDisposable
    {
        bool IsUserSignedIn { get; }

        string UserName { get; }

        /// <summary>
        /// The tier the user works under; only a tier in <see cref="LicensingModes"/> is taken.
        /// </summary>
        LicensingMode CurrentLicensingMode { get; set; }

        /// <summary>
        /// The tiers the user's current licences give.
        /// </summary>
        IList<LicensingMode> LicensingModes { get; }

        bool IsProductLicensed(ProductCode productcode);

        IEnumerable<License> GetLicensesForMode(LicensingMode licensingmode);

        int GetLicenseLimit(ProductCode productcode, LicenseComponent component);

        string GetLicenseSize(string productid);

        /// <summary>
        /// The parent window is passed on to the sign-in as it is.
        /// </summary>
        Task SignInAsync(object parentwindow);

        Task SignOutAsync();

        /// <summary>
        /// Fetches the licences again and publishes <see cref="LicenseCacheUpdated"/>.
        /// </summary>
        Task UpdateLicensesAsync();

        /// <summary>
        /// Raised before sign-out; setting Cancel keeps the user signed in.
        /// </summary>
        event System.ComponentModel.CancelEventHandler UserSigningOut;

        /// <summary>
        /// Carries <see cref="UserSignedInEvent"/>, <see cref="UserSignedOutEvent"/>,
        /// <see cref="LicensingErrorEvent"/> and <see cref="LicenseCacheUpdated"/>.
        /// </summary>
        IEventAggregator Events { get; }
    }
}
