using System;
using Foundation;

namespace ScanManagerReceipt.Xero
{
    /// <summary>
    /// OAuth client and service addresses of Xero. Each value is read from the app's user defaults
    /// (XERO_ClientID, XERO_ClientSecret, XERO_RedirectURI, XERO_AuthorizeURL, XERO_TokenURL,
    /// XERO_ApiBaseURL) and falls back to Xero's public service when the key is unset, so a run can
    /// point the app at another host.
    /// </summary>
    public static class Setting
    {
        public static string kClientID => Read("XERO_ClientID", "");

        public static string kClientSecret => Read("XERO_ClientSecret", "");

        /// <summary>
        /// The local address XEROUploadHelper listens on for the sign-in redirect; it must be
        /// registered for the client id.
        /// </summary>
        public static string kRedirectURI => Read("XERO_RedirectURI", "http://localhost:24056/authorize");

        public static string kOuth2EndPoint => Read("XERO_AuthorizeURL", "https://login.xero.com/identity/connect/authorize");

        public static string kBearerEndPoint => Read("XERO_TokenURL", "https://identity.xero.com/connect/token");

        /// <summary>
        /// The revocation endpoint beside the token endpoint (.../connect/revocation).
        /// </summary>
        public static string kRevokeEndPoint => new Uri(new Uri(kBearerEndPoint), "revocation").ToString();

        /// <summary>
        /// Host of the connections list ({kApiBaseURL}/connections) and the accounting API
        /// ({kApiBaseURL}/api.xro/2.0/...).
        /// </summary>
        public static string kApiBaseURL => Read("XERO_ApiBaseURL", "https://api.xero.com");

        private static string Read(string key, string fallback)
        {
            var value = NSUserDefaults.StandardUserDefaults.StringForKey(key);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
