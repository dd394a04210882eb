// Stand-in for the OpenId sign-in client library's licence API client interface.
using System.Threading.Tasks;
using SawtoothOpenId.Desktop.Models;

namespace SawtoothOpenId.Desktop.ClientApi
{
    /// <summary>
    /// Fetches the signed-in user's licences from the licence API.
    /// </summary>
    public interface ILicenseApiClient
    {
        Task<GetLicensesModel> GetLicensesAsync(string app, string deviceid);
    }
}
