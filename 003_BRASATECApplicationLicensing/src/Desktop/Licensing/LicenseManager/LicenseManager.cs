using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using BRASATEC.Desktop.Licensing.Abstractions;
using BRASATEC.Desktop.Licensing.Abstractions.Models;

namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    /// <summary>
    /// Wraps <see cref="ILicensing"/> for the simulator: hands its events on to the application's
    /// event aggregator, turns its sign-out veto into <see cref="UserSigningOut"/>, and keeps the
    /// licences of the last update to answer licence questions from.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        private const string SimulatorProductID = "SIMS";
        private const string ClientSimBuilderProductID = "CLIENTSIMBLDRS";

        private const string DemoSizeID = "Demonstration";
        private const string StandardSizeID = "Standard";
        private const string AdvancedSizeID = "Advanced";
        private const string AcademicSizeID = "Academic";
        private const string AcademicResearchSizeID = "Academic Research";

        /// <summary>
        /// The licence product id of each product code. A code with no id here is never licensed.
        /// </summary>
        private static readonly Dictionary<ProductCode, string> ProductIDs = new Dictionary<ProductCode, string>
        {
            { ProductCode.Simulator, SimulatorProductID },
            { ProductCode.PC, SimulatorProductID },
            { ProductCode.ClientSimulatorBuilder, ClientSimBuilderProductID },
            { ProductCode.Client, ClientSimBuilderProductID }
        };

        private readonly ILicensing licensing;
        private List<License> cachedlicenses = new List<License>();
        private List<LicensingMode> licensingmodes = new List<LicensingMode>();
        private LicensingMode currentlicensingmode = LicensingMode.Commercial;

        public LicenseManager(ILicensing licensing, IEventAggregator events)
        {
            this.licensing = licensing;
            Events = events;

            licensing.UserSigningOut = OnUserSigningOut;
            licensing.Events.GetEvent<UserSignedInEvent>().Subscribe(() => Events.GetEvent<UserSignedInEvent>().Publish());
            licensing.Events.GetEvent<UserSignedOutEvent>().Subscribe(() =>
            {
                // The licences go with the user, before anyone hears of the sign-out.
                SetLicenses(new List<License>());
                Events.GetEvent<UserSignedOutEvent>().Publish();
            });
            licensing.Events.GetEvent<LicensingErrorEvent>().Subscribe(message => Events.GetEvent<LicensingErrorEvent>().Publish(message));
        }

        public event System.ComponentModel.CancelEventHandler UserSigningOut;

        public IEventAggregator Events { get; }

        public bool IsUserSignedIn => licensing.IsUserSignedIn;

        public string UserName => licensing.UserName;

        public LicensingMode CurrentLicensingMode
        {
            get
            {
                return currentlicensingmode;
            }
            set
            {
                if (licensingmodes.Contains(value))
                    currentlicensingmode = value;
            }
        }

        public IList<LicensingMode> LicensingModes => licensingmodes;

        /// <summary>
        /// True when a current licence of the product has a paid size, whatever its tier.
        /// </summary>
        public bool IsProductLicensed(ProductCode productcode)
        {
            if (!ProductIDs.TryGetValue(productcode, out string productid))
                return false;

            return cachedlicenses.Where(l => l.IsCurrent() && l.ProductID == productid)
                .Any(l => l.Size == StandardSizeID || l.Size == AdvancedSizeID || l.Size == AcademicResearchSizeID || l.Size == AcademicSizeID);
        }

        public IEnumerable<License> GetLicensesForMode(LicensingMode licensingmode)
        {
            return cachedlicenses.Where(l => ToLicensingMode(l.Size) == licensingmode).ToList();
        }

        /// <summary>
        /// The level of the product's size under the current tier, in the codes a package's client
        /// licence gives: 0 none, 1 Standard, 2 Academic, 3 Academic Research, 4 Advanced. A licence
        /// holds one size, so every component has that level.
        /// </summary>
        public int GetLicenseLimit(ProductCode productcode, LicenseComponent component)
        {
            if (!ProductIDs.TryGetValue(productcode, out string productid))
                return 0;

            switch (GetLicenseSize(productid))
            {
                case StandardSizeID:
                    return 1;
                case AcademicSizeID:
                    return 2;
                case AcademicResearchSizeID:
                    return 3;
                case AdvancedSizeID:
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The size of the product's current licence under the current tier: Advanced before
        /// Standard for Commercial, Academic Research for Research, Academic for Education, and
        /// Demonstration when none matches.
        /// </summary>
        public string GetLicenseSize(string productid)
        {
            var licenses = cachedlicenses.Where(l => l.IsCurrent() && l.ProductID == productid).ToList();

            switch (currentlicensingmode)
            {
                case LicensingMode.Commercial:
                    if (licenses.Any(l => l.Size == AdvancedSizeID))
                        return AdvancedSizeID;
                    if (licenses.Any(l => l.Size == StandardSizeID))
                        return StandardSizeID;
                    break;
                case LicensingMode.Research:
                    if (licenses.Any(l => l.Size == AcademicResearchSizeID))
                        return AcademicResearchSizeID;
                    break;
                case LicensingMode.Education:
                    if (licenses.Any(l => l.Size == AcademicSizeID))
                        return AcademicSizeID;
                    break;
            }

            return DemoSizeID;
        }

        public Task SignInAsync(object parentwindow)
        {
            return licensing.SignIn(parentwindow);
        }

        /// <summary>
        /// Runs on the caller's thread, so <see cref="UserSigningOut"/> handlers may ask the user.
        /// </summary>
        public Task SignOutAsync()
        {
            licensing.SignOut();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps every licence <see cref="ILicensing"/> returns (none when not signed in) and
        /// publishes <see cref="LicenseCacheUpdated"/>.
        /// </summary>
        public async Task UpdateLicensesAsync()
        {
            var licenses = await licensing.GetLicenseInfoAsync();
            SetLicenses(licenses?.Select(ToLicense).ToList() ?? new List<License>());
            Events.GetEvent<LicenseCacheUpdated>().Publish();
        }

        public void Dispose()
        {
            licensing.Dispose();
        }

        /// <summary>
        /// Keeps the licences and the tiers of the current ones; the current tier moves to the
        /// first held tier when it is no longer held.
        /// </summary>
        private void SetLicenses(List<License> licenses)
        {
            cachedlicenses = licenses;
            licensingmodes = licenses.Where(l => l.IsCurrent())
                .Select(l => ToLicensingMode(l.Size))
                .Where(m => m.HasValue)
                .Select(m => m.Value)
                .Distinct()
                .OrderBy(m => m)
                .ToList();

            if (licensingmodes.Any() && !licensingmodes.Contains(currentlicensingmode))
                currentlicensingmode = licensingmodes.First();
        }

        /// <summary>
        /// The tier a licence size belongs to: Standard and Advanced are Commercial, Academic
        /// Research is Research and Academic is Education. Other sizes belong to none.
        /// </summary>
        private static LicensingMode? ToLicensingMode(string size)
        {
            switch (size)
            {
                case StandardSizeID:
                case AdvancedSizeID:
                    return LicensingMode.Commercial;
                case AcademicResearchSizeID:
                    return LicensingMode.Research;
                case AcademicSizeID:
                    return LicensingMode.Education;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The expiration comes back as the short date text <see cref="SawtoothLicenseInfo"/>
        /// writes in the licensing locale.
        /// </summary>
        private License ToLicense(SawtoothLicenseInfo info)
        {
            return new License
            {
                ProductID = info.ProductId,
                Product = info.Product,
                Size = info.Size,
                Expiration = DateTime.Parse(info.Expiration, licensing.Locale)
            };
        }

        /// <summary>
        /// Asks the <see cref="UserSigningOut"/> handlers; any one setting Cancel stops sign-out.
        /// </summary>
        private bool OnUserSigningOut()
        {
            var args = new System.ComponentModel.CancelEventArgs();
            UserSigningOut?.Invoke(this, args);
            return !args.Cancel;
        }
    }
}
