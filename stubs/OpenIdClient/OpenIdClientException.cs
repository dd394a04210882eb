// Stand-in for the OpenId sign-in client library's exception type: an error answer from the account or licence service.
using System;
using System.Net;

namespace SawtoothOpenId
{
    /// <summary>
    /// An error answer from the account site or the licence API.
    /// </summary>
    public class SawtoothOpenIdException : Exception
    {
        /// <summary>
        /// The HTTP status of the answer.
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; }

        /// <summary>
        /// The body of the answer as it came.
        /// </summary>
        public string RawJson { get; }

        public SawtoothOpenIdException(string message, HttpStatusCode httpstatuscode, string rawjson = null)
            : base(message)
        {
            HttpStatusCode = httpstatuscode;
            RawJson = rawjson;
        }
    }
}
