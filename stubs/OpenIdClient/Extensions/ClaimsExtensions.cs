// Stand-in for the OpenId sign-in client library's claim helpers: claims to and from string pairs, and the values read from a signed-in principal.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;

namespace SawtoothOpenId.Extensions
{
    /// <summary>
    /// Converts claims for storage and reads the sign-in values from a principal.
    /// </summary>
    public static class ClaimsExtensions
    {
        private const string ContactIdClaimType = "contact_id";
        private const string RefreshTokenExpiresAtClaimType = "refresh_token_expires_at";
        private const string AccessTokenClaimType = "access_token";

        /// <summary>
        /// Builds claims from (type, value) pairs.
        /// </summary>
        public static IEnumerable<Claim> ToClaims(this IEnumerable<Tuple<string, string>> tuples)
        {
            return tuples.Select(t => new Claim(t.Item1, t.Item2)).ToList();
        }

        /// <summary>
        /// Turns claims into (type, value) pairs.
        /// </summary>
        public static IEnumerable<Tuple<string, string>> ToTuples(this IEnumerable<Claim> claims)
        {
            return claims.Select(c => Tuple.Create(c.Type, c.Value)).ToList();
        }

        /// <summary>
        /// The contact id claim, or null when there is none.
        /// </summary>
        public static string GetContactId(this ClaimsPrincipal principal)
        {
            return principal.FindFirst(ContactIdClaimType)?.Value;
        }

        /// <summary>
        /// When the refresh token expires, in UTC, or null when there is no such claim.
        /// </summary>
        public static DateTime? GetRefreshTokenExpiresAt(this ClaimsPrincipal principal)
        {
            var value = principal.FindFirst(RefreshTokenExpiresAtClaimType)?.Value;
            if (value == null)
                return null;

            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// The access token claim, or null when there is none.
        /// </summary>
        public static string GetAccessToken(this ClaimsPrincipal principal)
        {
            return principal.FindFirst(AccessTokenClaimType)?.Value;
        }
    }
}
