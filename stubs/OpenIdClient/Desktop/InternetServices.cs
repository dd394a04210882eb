// Stand-in for the OpenId sign-in client library's connectivity checks: in this build the account site and the licence API are never reachable.
namespace SawtoothOpenId.Desktop
{
    /// <summary>
    /// Tells whether the account site and the licence API can be reached.
    /// </summary>
    public static class InternetServices
    {
        /// <summary>
        /// The account site is not reachable from this build.
        /// </summary>
        public static bool IsAccountWebsiteAvailable => false;

        /// <summary>
        /// The licence API is not reachable from this build.
        /// </summary>
        public static bool IsLicenseApiAvailable => false;
    }
}
