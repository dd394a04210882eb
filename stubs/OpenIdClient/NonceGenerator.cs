// Stand-in for the OpenId sign-in client library's nonce generator: random state and nonce strings for a sign-in request.
using System.Security.Cryptography;
using System.Text;

namespace SawtoothOpenId
{
    /// <summary>
    /// Makes random strings for the state and nonce of a sign-in request.
    /// </summary>
    public static class NonceGenerator
    {
        private const string Characters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// Returns a random string of the given length drawn from letters and digits.
        /// </summary>
        public static string Generate(int length)
        {
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            var builder = new StringBuilder(length);
            foreach (var b in bytes)
            {
                builder.Append(Characters[b % Characters.Length]);
            }

            return builder.ToString();
        }
    }
}
