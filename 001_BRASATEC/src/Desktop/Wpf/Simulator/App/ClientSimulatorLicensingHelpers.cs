/*
 * Checks client simulator licenses in two directions. VerifyClientLicense decodes a Base64 XML
 * license stored in a simulator archive, verifies it and maps its Size to a tier number.
 * GetClientLicenseInfo picks a current license from the license manager for the active licensing
 * mode, verifies it and returns it as Base64 XML, the same encoding the first method reads. Both
 * catch every exception and report any failure only as 0 or null, so callers cannot tell which
 * check rejected a license.
 */
using BRASATEC.Data;
using BRASATEC.Desktop.Licensing.Abstractions;
using BRASATEC.Desktop.Licensing.Abstractions.Models;
using BRASATEC.Desktop.Licensing.LicenseManager;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class ClientSimulatorLicensingHelpers
    {
        public static int VerifyClientLicense(
            SimulatorArchive simulatorArchive)
        {
            try
            {
                // A null or malformed ClientLicense throws here and lands in the catch, so the
                // result is 0.
                License license = XmlSerializer<License>.ReadFromString(simulatorArchive.ClientLicense.FromBase64());

                if (!license.Verify().IsValid)
                {
                    return 0;
                }

                // The license must verify and also belong to this product; failing either check
                // gives 0.
                if (license.ProductID != "CLIENTSIMBLDRS")
                {
                    return 0;
                }

                // Tier numbers do not follow the order of the switch: "Academic" gives 2 and
                // "Advanced" gives 4. Matching is exact and case-sensitive, so "standard" or any
                // other size gives 0.
                return license.Size switch
                {
                    "Standard" => 1,
                    "Advanced" => 4,
                    "Academic" => 2,
                    "Academic Research" => 3,
                    _ => 0,
                };
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static string GetClientLicenseInfo(
            ILicenseManager licenseManager)
        {
            try
            {
                // Each throw in this method only jumps to the catch, which returns null.
                if (licenseManager == null ||
                    !licenseManager.IsUserSignedIn ||
                    !licenseManager.IsProductLicensed(ProductCode.ClientSimulatorBuilder))
                {
                    throw new Exception();
                }

                UIServices.SetBusyState();

                // Where is deferred, so the filter runs again for each Any and First call below.
                IEnumerable<License> licenses = licenseManager
                    .GetLicensesForMode(licenseManager.CurrentLicensingMode)
                    .Where(l => l.IsCurrent() && l.ProductID == "CLIENTSIMBLDRS");

                if (!licenses.Any())
                {
                    throw new Exception();
                }

                License license = null;

                // Commercial mode prefers Advanced: with both Advanced and Standard present,
                // Advanced is chosen. Research and Education accept only their one size, and any
                // other mode returns null.
                if (licenseManager.CurrentLicensingMode == LicensingMode.Commercial)
                {
                    if (licenses.Any(l => l.Size == "Advanced"))
                    {
                        license = licenses.First(l => l.Size == "Advanced");
                    }
                    else if (licenses.Any(l => l.Size == "Standard"))
                    {
                        license = licenses.First(l => l.Size == "Standard");
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else if (licenseManager.CurrentLicensingMode == LicensingMode.Research)
                {
                    if (licenses.Any(l => l.Size == "Academic Research"))
                    {
                        license = licenses.First(l => l.Size == "Academic Research");
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else if (licenseManager.CurrentLicensingMode == LicensingMode.Education)
                {
                    if (licenses.Any(l => l.Size == "Academic"))
                    {
                        license = licenses.First(l => l.Size == "Academic");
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

                // Only the chosen license is verified; if it fails, the result is null even when
                // another matching license exists.
                if (!license.Verify().IsValid)
                {
                    throw new Exception();
                }

                return XmlSerializer<License>.WriteToString(license).ToBase64();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ClientSimulatorLicensingHelpers()
        {
        }
    }
}
