/*
 * Builds a relative request path from the product and current version, sends it through the given
 * HttpClient, reads the JSON body into a ProductVersionModel and wraps the outcome in a
 * VersionCheckResult. A failing status, a body without a latest version, or one of the caught
 * exception types gives Successful false with an Error text. Any other exception still propagates
 * to the caller.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using BRASATEC.Web.VersionChecker.DesktopClient.Abstractions;

namespace BRASATEC.Web.VersionChecker.DesktopClient.Core
{
    /// <summary>
    /// Asks the update server, at the HttpClient's base address, for the newest version of a
    /// product. A failed request does not throw: it gives an unsuccessful result.
    /// </summary>
    public class VersionCheckerClient
    {
        private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(ProductVersionModel));

        private readonly HttpClient _httpClient;

        public VersionCheckerClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<VersionCheckResult> CheckForUpdateAsync(string product, Version currentVersion)
        {
            try
            {
                // Example: product "My App" and version 1.2.3 give
                // api/versions/My%20App?current=1.2.3. A null version leaves current empty, and a
                // null product throws ArgumentNullException, which is caught below as an
                // ArgumentException.
                string uri = "api/versions/" + Uri.EscapeDataString(product) + "?current=" + Uri.EscapeDataString(currentVersion?.ToString() ?? string.Empty);
                using (var response = await _httpClient.GetAsync(uri).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        return new VersionCheckResult { Error = response.ReasonPhrase };

                    using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        var model = (ProductVersionModel)Serializer.ReadObject(stream);
                        // The Version getter parses the stored text here, so a malformed version
                        // throws inside the try block.
                        if (model?.Latest?.Version == null)
                            return new VersionCheckResult { Error = "The update server gave no version." };
                        return new VersionCheckResult { Successful = true, Model = model };
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is System.Runtime.Serialization.SerializationException || ex is FormatException || ex is ArgumentException)
            {
                // An HttpClient timeout arrives as a TaskCanceledException and also ends here.
                return new VersionCheckResult { Error = ex.Message };
            }
        }
    }
}
