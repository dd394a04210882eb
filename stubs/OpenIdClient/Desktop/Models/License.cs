// Stand-in for the OpenId sign-in client library's licence model: no licence verifies in this build.
using System;

namespace SawtoothOpenId.Desktop.Models
{
    /// <summary>
    /// One licence as the licence API gives it.
    /// </summary>
    public class License
    {
        public string ProductID { get; set; }

        public string Product { get; set; }

        public string Size { get; set; }

        public DateTime Expiration { get; set; }

        /// <summary>
        /// This build holds no key to check a licence's signature with, so no licence verifies.
        /// </summary>
        public LicenseVerificationResult Verify()
        {
            return new LicenseVerificationResult(false);
        }
    }
}
