// Stand-in for the OpenId sign-in client library's desktop client: the browser code flow and token checks. No sign-in completes in this build.
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace SawtoothOpenId.Desktop
{
    /// <summary>
    /// Runs the sign-in code flow and checks tokens against the account site, which this build
    /// cannot reach.
    /// </summary>
    public class OICDesktopClient
    {
        private const string AccountSiteUnreachable = "The account site cannot be reached.";

        /// <summary>
        /// Opens no browser; returns null, as when the window is closed before sign-in finishes.
        /// </summary>
        public string CreateCodeFlow(string state, string nonce, object parentwindow)
        {
            return null;
        }

        /// <summary>
        /// Accepts no sign-in.
        /// </summary>
        public Task<SignInValidationInfo> ValidateSignIn(string state, string nonce, string result)
        {
            return Task.FromResult(new SignInValidationInfo { Error = AccountSiteUnreachable });
        }

        /// <summary>
        /// Validates no access token.
        /// </summary>
        public Task<AccessTokenValidationInfo> ValidateAccessToken(IEnumerable<Claim> claims)
        {
            return Task.FromResult(new AccessTokenValidationInfo
            {
                Result = AccessTokenValidationResult.Error,
                ErrorMessage = AccountSiteUnreachable
            });
        }
    }
}
