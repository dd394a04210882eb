// Stand-in for the OpenId sign-in client library's licence API client: the licence API is unreachable in this build.
using System.Net;
using System.Threading.Tasks;
using SawtoothOpenId.Desktop.Models;

namespace SawtoothOpenId.Desktop.ClientApi
{
    /// <summary>
    /// Fetches licences from the licence API, which this build cannot reach.
    /// </summary>
    public class LicenseApiClient : ILicenseApiClient
    {
        private readonly string accesstoken;

        public LicenseApiClient(string accesstoken)
        {
            this.accesstoken = accesstoken;
        }

        /// <summary>
        /// Always fails: the licence API cannot be reached.
        /// </summary>
        public Task<GetLicensesModel> GetLicensesAsync(string app, string deviceid)
        {
            throw new SawtoothOpenIdException("The licence API cannot be reached.", HttpStatusCode.ServiceUnavailable);
        }
    }
}
