// Stand-in for the OpenId sign-in client library's access token check results.
using System.Collections.Generic;
using System.Security.Claims;

namespace SawtoothOpenId.Desktop
{
    /// <summary>
    /// What checking the stored access token found.
    /// </summary>
    public enum AccessTokenValidationResult
    {
        ValidAccessToken,
        NewRefreshToken,
        RefreshTokenExpired,
        Error
    }

    /// <summary>
    /// The outcome of checking the stored access token.
    /// </summary>
    public class AccessTokenValidationInfo
    {
        public AccessTokenValidationResult Result { get; set; }

        /// <summary>
        /// The new claims when the token was refreshed.
        /// </summary>
        public IEnumerable<Claim> RefreshedClaims { get; set; } = new Claim[0];

        /// <summary>
        /// Why the check failed when <see cref="Result"/> is Error.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
