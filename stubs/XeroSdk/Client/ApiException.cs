// Stand-in replacement of the Xero SDK's ApiException (only the members the receipt manager uses).
using System;

namespace Xero.NetStandard.OAuth2.Client
{
    /// <summary>
    /// A call to Xero answered with an error status (for example 403, 429 or 503).
    /// </summary>
    public class ApiException : Exception
    {
        /// <summary>
        /// The HTTP status code of the answer.
        /// </summary>
        public int ErrorCode { get; }

        public ApiException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
