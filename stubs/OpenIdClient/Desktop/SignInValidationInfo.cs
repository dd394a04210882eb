// Stand-in for the OpenId sign-in client library's sign-in validation result: the claims of a completed sign-in, or an error.
using System.Collections.Generic;
using System.Security.Claims;

namespace SawtoothOpenId.Desktop
{
    /// <summary>
    /// The outcome of validating a completed sign-in.
    /// </summary>
    public class SignInValidationInfo
    {
        /// <summary>
        /// Why the sign-in was not accepted; null or empty when it was.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// The claims of the signed-in user.
        /// </summary>
        public IEnumerable<Claim> Claims { get; set; } = new Claim[0];
    }
}
