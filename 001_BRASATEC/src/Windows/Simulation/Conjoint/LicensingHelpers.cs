/*
 * Keeps one process-wide licensing manager and a cache of verified licenses for the simulator and
 * client simulator-builder products, and maps license size strings to tiers. The cache is filled
 * on sign-in, cleared on sign-out, and refilled lazily by any member that calls CacheLicenses.
 * Filling it also sets CurrentLicensingTier to the highest tier held, and that tier decides which
 * size GetLicenseSize and GetClientLicenseInfo report. With no user signed in, a client license
 * stored inside a SimulatorArchive as base64-encoded XML can grant a size instead. Members that
 * reach LicenseManager need it set, and the static constructor leaves it null if creating it
 * throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SawtoothOpenId.Desktop.Models;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Application.Licensing;
using BRASATEC.Data;
using BRASATEC.Windows.Application;
using License = SawtoothOpenId.Desktop.Models.License;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    static class LicensingHelpers
    {
        /// <summary>
        /// The numeric order ranks the tiers from Demo up to Retail. LicensingTiers sorts
        /// descending, so its first entry is the highest tier held.
        /// </summary>
        public enum LicensingTier
        {
            [Description("Demonstration license")]
            Demo = 0,
            [Description("Use Academic license")]
            Academic,
            [Description("Use Academic Research license")]
            AcademicResearch,
            [Description("Use Standard/Advanced license")]
            Retail
        }

        /// <summary>
        /// Starts at Retail and is reset to the highest tier held each time the cache is filled
        /// from a non-empty result.
        /// </summary>
        public static LicensingTier CurrentLicensingTier { get; set; } = LicensingTier.Retail;

        public const string SimulatorProductID = "SIMS";
        public const string ClientSimBuilderProductID = "CLIENTSIMBLDRS";

        public const string DemoSizeID = "Demonstration";
        public const string StandardSizeID = "Standard";
        public const string AdvancedSizeID = "Advanced";
        public const string AcademicSizeID = "Academic";
        public const string AcademicResearchSizeID = "Academic Research";

        static ILicensing _licenseManager;
        /// <summary>
        /// Null means not loaded yet or signed out. An empty set means loaded with no valid
        /// licenses, and it is not fetched again until cleared.
        /// </summary>
        static HashSet<License> _cachedlicenses = null;

        static LicensingHelpers()
        {
            try
            {
                // A failure here is only traced, which leaves LicenseManager null unless a caller
                // assigns one later.
                LicenseManager = new Licensing(null);
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
                LicenseManager = null;
            }
        }

        public static ILicensing LicenseManager
        {
            get
            {
                return _licenseManager;
            }

            set
            {
                _licenseManager = value;
                if(_licenseManager != null)
                {
                    // Every manager assigned gets these handlers, so the cache follows sign-in and
                    // sign-out on that manager.
                    _licenseManager.Events.GetEvent<UserSignedInEvent>().Subscribe(() => UserSignedIn());
                    _licenseManager.Events.GetEvent<UserSignedOutEvent>().Subscribe(() => UserSignedOut());
                }
            }
        }

        static void CacheLicenses()
        {
            // Fetches only once per sign-in, because later calls see a non-null cache and return
            // at once.
            if(LicenseManager.IsUserSignedIn && _cachedlicenses == null)
            {
                UIServices.SetBusyState();
                // Runs the async fetch on the thread pool and blocks on it. Callers get the
                // licenses synchronously, and the awaited work never needs the blocked caller's
                // context.
                var licenses = Task.Run(async () => await LicenseManager.GetLicenseInfoAsync(SimulatorProductID, ClientSimBuilderProductID)).GetAwaiter().GetResult();

                if(licenses.Any())
                {
                    // Only licenses that pass Verify are kept; if none pass, the cache becomes an
                    // empty set. The nested LicensingTiers call reenters CacheLicenses but finds
                    // the cache already set, so it does not fetch again.
                    _cachedlicenses = new HashSet<License>(licenses.Where(l => l.Verify().IsValid));
                    if (LicensingTiers.Any())
                    {
                        // Picks the highest tier: Academic plus Standard licenses give Retail, and
                        // a fetch with no valid license gives Demo.
                        CurrentLicensingTier = LicensingTiers.First();
                    }
                }
                else
                {
                    _cachedlicenses = new HashSet<License>();
                }
            }
        }

        public static bool IsUserSignedIn => LicenseManager.IsUserSignedIn;

        public static void SignIn(Window window) => LicenseManager.SignIn(window);

        static void UserSignedIn() => CacheLicenses();

        public static void AddUserSignedInEventHandler(Action action) => LicenseManager.Events.GetEvent<UserSignedInEvent>().Subscribe(action);

        static void UserSignedOut() => _cachedlicenses = null;

        /// <summary>
        /// This assigns rather than adds, so only the last delegate given is kept.
        /// </summary>
        public static void AddUserSigningOutEventHandler(Func<bool> action) => LicenseManager.UserSigningOut = action;

        public static void AddUserSignedOutEventHandler(Action action) => LicenseManager.Events.GetEvent<UserSignedOutEvent>().Subscribe(action);

        public static void AddLicensingErrorEventHandler(Action<string> action) => LicenseManager.Events.GetEvent<LicensingErrorEvent>().Subscribe(action);

        /// <summary>
        /// When signed out, LicensingTiers is null and null &gt; 1 is false, so this returns false
        /// instead of throwing.
        /// </summary>
        public static bool HasMultipleLicensingTiers => LicensingTiers?.Count() > 1;

        public static IEnumerable<LicensingTier> LicensingTiers
        {
            get
            {
                if (!IsUserSignedIn)
                {
                    return null;
                }

                CacheLicenses();

                if (_cachedlicenses == null || !_cachedlicenses.Any())
                {
                    // An empty cache still offers Demo, so a signed-in user always has at least
                    // one tier.
                    return new LicensingTier[] { LicensingTier.Demo };
                }

                List<LicensingTier> licensememberships = new List<LicensingTier>();
                foreach (var l in _cachedlicenses)
                {
                    licensememberships.Add(l.Size.ToLicensingTier());
                }

                // Standard and Advanced both map to Retail. For example, sizes Standard, Advanced
                // and Academic give Retail followed by Academic.
                return licensememberships.Distinct().OrderByDescending(x => x);
            }
        }

        public static bool IsLicensedProduct(string productid)
        {
            CacheLicenses();
            if (_cachedlicenses == null)
            {
                return false;
            }

            // A license counts only if it is current, belongs to the given product and has a paid
            // size; Demonstration and unknown sizes never count.
            return _cachedlicenses.Where(l => l.IsCurrent() && l.ProductID == productid).Any(l => l.Size.IsOneOf(StandardSizeID, AdvancedSizeID, AcademicResearchSizeID, AcademicSizeID));
        }

        public static string GetLicenseSize(IConjointProject project = null)
        {
            // While signed out, only a client license embedded in a SimulatorArchive can raise the
            // size above Demonstration.
            if (!LicenseManager.IsUserSignedIn)
            {
                if (project is SimulatorArchive simproj)
                {
                    var lic = simproj.ClientLicense;
                    if (!string.IsNullOrEmpty(lic))
                    {
                        // The stored text is base64 of the license's XML, the same form
                        // GetClientLicenseInfo produces.
                        var license = XmlSerializer<SawtoothOpenId.Desktop.Models.License>.ReadFromString(lic.FromBase64(), "");
                        if (license.Verify().IsValid && license.ProductID == ClientSimBuilderProductID)
                        {
                            switch (license.Size)
                            {
                                case StandardSizeID:
                                case AdvancedSizeID:
                                case AcademicSizeID:
                                case AcademicResearchSizeID:
                                    return license.Size;
                            }
                        }
                    }
                }

                return DemoSizeID;
            }

            CacheLicenses();
            if (_cachedlicenses != null)
            {
                // While signed in, sizes are matched across the cached licenses of both products,
                // with no check that a license is current. Retail prefers Advanced over Standard,
                // and the Demo tier, or any tier with no matching license, falls through to
                // Demonstration.
                if (CurrentLicensingTier == LicensingTier.Retail)
                {
                    if (_cachedlicenses.Any(l => l.Size == AdvancedSizeID))
                    {
                        return AdvancedSizeID;
                    }

                    if (_cachedlicenses.Any(l => l.Size == StandardSizeID))
                    {
                        return StandardSizeID;
                    }
                }
                else if (CurrentLicensingTier == LicensingTier.AcademicResearch)
                {
                    if (_cachedlicenses.Any(l => l.Size == AcademicResearchSizeID))
                    {
                        return AcademicResearchSizeID;
                    }
                }
                else if (CurrentLicensingTier == LicensingTier.Academic)
                {
                    if (_cachedlicenses.Any(l => l.Size == AcademicSizeID))
                    {
                        return AcademicSizeID;
                    }
                }
            }

            return DemoSizeID;
        }

        public static void RefreshLicenseCache()
        {
            // Dropping the cache forces a new fetch, which also resets CurrentLicensingTier when
            // licenses come back.
            _cachedlicenses = null;
            CacheLicenses();
        }

        public static bool VerifyClientLicense(IConjointProject project)
        {
            try
            {
                // Each thrown exception here just routes to the catch below, so a missing,
                // unreadable or invalid license yields false.
                if (project == null || !(project is SimulatorArchive))
                { throw new Exception(); }

                var simproj = project as SimulatorArchive;
                if (string.IsNullOrEmpty((project as SimulatorArchive).ClientLicense))
                { throw new Exception(); }

                var license = XmlSerializer<License>.ReadFromString(simproj.ClientLicense.FromBase64(), "");
                if (license.Verify().IsValid)
                {
                    if (license.ProductID != ClientSimBuilderProductID)
                    { return false; }

                    return license.Size.IsOneOf(StandardSizeID, AdvancedSizeID, AcademicSizeID, AcademicResearchSizeID);
                }

                return false;

            }
            catch { return false; }
        }

        /// <summary>
        /// Returns the license for the current tier as base64 XML, ready to store in a project, or
        /// null if any step fails.
        /// </summary>
        public static string GetClientLicenseInfo()
        {
            try
            {
                if (!LicenseManager.IsUserSignedIn)
                {
                    throw new Exception();
                }

                UIServices.SetBusyState();

                // Uses the cache as it stands, without calling CacheLicenses first.
                var clientlicenselist = _cachedlicenses.Where(l => l.IsCurrent() && l.ProductID == ClientSimBuilderProductID);
                if (!clientlicenselist.Any())
                {
                    throw new Exception();
                }

                License license = null;
                // Follows the same tier rules as GetLicenseSize, but only over current client
                // simulator-builder licenses; the Demo tier ends in the catch.
                if (CurrentLicensingTier == LicensingTier.Retail)
                {
                    if (clientlicenselist.Any(l => l.Size == AdvancedSizeID))
                    {
                        license = clientlicenselist.First(l => l.Size == AdvancedSizeID);
                    }
                    else if (clientlicenselist.Any(l => l.Size == StandardSizeID))
                    {
                        license = clientlicenselist.First(l => l.Size == StandardSizeID);
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else if (CurrentLicensingTier == LicensingTier.AcademicResearch)
                {
                    if (clientlicenselist.Any(l => l.Size == AcademicResearchSizeID))
                    {
                        license = clientlicenselist.First(l => l.Size == AcademicResearchSizeID);
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else if (CurrentLicensingTier == LicensingTier.Academic)
                {
                    if (clientlicenselist.Any(l => l.Size == AcademicSizeID))
                    {
                        license = clientlicenselist.First(l => l.Size == AcademicSizeID);
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    throw new Exception();
                }

                if (!license.Verify().IsValid)
                {
                    throw new Exception();
                }

                return XmlSerializer<License>.WriteToString(license, "").ToBase64();
            }
            catch { return null; }
        }
        /// <summary>
        /// Standard and Advanced both become Retail, and null or any unknown size becomes Demo.
        /// </summary>
        public static LicensingTier ToLicensingTier(this string size)
        {
            switch (size)
            {
                case DemoSizeID:
                    return LicensingTier.Demo;
                case StandardSizeID:
                case AdvancedSizeID:
                    return LicensingTier.Retail;
                case AcademicSizeID:
                    return LicensingTier.Academic;
                case AcademicResearchSizeID:
                    return LicensingTier.AcademicResearch;
                default:
                    return LicensingTier.Demo;
            }
        }
    }
}
