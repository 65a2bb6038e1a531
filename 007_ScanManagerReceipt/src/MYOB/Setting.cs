using Foundation;

namespace ScanManagerReceipt.MYOB
{
    /// <summary>
    /// OAuth client and service addresses of MYOB. Each value is read from the app's user defaults
    /// (MYOB_ClientID, MYOB_ClientSecret, MYOB_AuthorizeURL, MYOB_TokenURL, MYOB_ApiBaseURL) and
    /// falls back to MYOB's public service when the key is unset, so a run can point the app at
    /// another host.
    /// </summary>
    public static class Setting
    {
        public static string kClientID => Read("MYOB_ClientID", "");

        public static string kClientSecret => Read("MYOB_ClientSecret", "");

        /// <summary>
        /// MyObUploadHelper sets this to the address its sign-in listener uses.
        /// </summary>
        public static string kRedirectURI { get; set; } = "http://localhost:24055/authorize";

        /// <summary>
        /// Callers append the client id right after it, so it ends with "?client_id=".
        /// </summary>
        public static string kOuth2EndPoint => Read("MYOB_AuthorizeURL", "https://secure.myob.com/oauth2/account/authorize") + "?client_id=";

        public static string kBearerEndPoint => Read("MYOB_TokenURL", "https://secure.myob.com/oauth2/v1/authorize");

        /// <summary>
        /// Host of the company-file lists ({kApiBaseURL}/accountright and
        /// {kApiBaseURL}/au/essentials/businesses); later calls go to the Uri each file is listed with.
        /// </summary>
        public static string kApiBaseURL => Read("MYOB_ApiBaseURL", "https://api.myob.com");

        private static string Read(string key, string fallback)
        {
            var value = NSUserDefaults.StandardUserDefaults.StringForKey(key);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
