using SawtoothOpenId.Desktop.Models;
using System;

namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    /// <summary>
    /// Lite model for license info with everything stored as strings so there is less worry about culture when harnessing the information.
    /// </summary>
    public class SawtoothLicenseInfo
    {
        /// <summary>
        /// Kept as a DateTime because Expiration is a formatted string and cannot be compared
        /// reliably.
        /// </summary>
        private readonly DateTime rawexpiration;

        /// <summary>
        /// The productid.
        /// </summary>
        public string ProductId
        {
            get;
        }

        /// <summary>
        /// The product name.
        /// </summary>
        public string Product
        {
            get;
        }

        /// <summary>
        /// The size - not the same for everyone
        /// </summary>
        public string Size
        {
            get;
        }

        /// <summary>
        /// The expiration date of the license.
        /// </summary>
        public string Expiration
        {
            get;
        }

        /// <summary>
        /// Represents whether or not the license is current.
        /// </summary>
        public bool IsCurrent
        {
            get
            {
                // Compared against local time, so whether a license is current follows the clock
                // and time zone of this machine.
                return DateTime.Now < rawexpiration;
            }
        }

        public SawtoothLicenseInfo(string productid, string product, string size, DateTime expiration, System.Globalization.CultureInfo locale)
        {
            ProductId = productid;
            Product = product;
            Size = size;
            // The "d" short date pattern of the given locale, so the text differs by culture, e.g.
            // 3/14/2025 versus 14.03.2025 for the same date.
            Expiration = expiration.ToString("d", locale);
            this.rawexpiration = expiration;
        }
    }
}
