// Stand-in for the OpenId sign-in client library's licence list answer.
using System.Collections.Generic;

namespace SawtoothOpenId.Desktop.Models
{
    /// <summary>
    /// The licences the licence API returned.
    /// </summary>
    public class GetLicensesModel
    {
        public IEnumerable<License> Licenses { get; set; } = new License[0];

        /// <summary>
        /// True when the licence API answered from its own cache.
        /// </summary>
        public bool LicensesCameFromCache { get; set; }
    }
}
