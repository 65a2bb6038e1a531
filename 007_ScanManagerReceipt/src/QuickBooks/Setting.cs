using System.Threading.Tasks;
using Foundation;

namespace ScanManagerReceipt.QuickBooks
{
    /// <summary>
    /// OAuth client and service addresses of QuickBooks Online. Each value is read from the app's
    /// user defaults (QBO_ClientID, QBO_ClientSecret, QBO_RedirectURI, QBO_AuthorizeURL,
    /// QBO_TokenURL, QBO_ApiBaseURL) and falls back to Intuit's public service when the key is
    /// unset, so a run can point the app at another host.
    /// </summary>
    public class Setting
    {
        public static string kClientID => Read("QBO_ClientID", "");

        public static string kClientSecret => Read("QBO_ClientSecret", "");

        /// <summary>
        /// Where the sign-in page sends the browser with ?code=...&amp;realmId=...; the user copies
        /// that query into the login window.
        /// </summary>
        public static string kRedirectURI => Read("QBO_RedirectURI", "https://developer.intuit.com/v2/OAuth2Playground/RedirectUrl");

        public static string kOuth2EndPoint => Read("QBO_AuthorizeURL", "https://appcenter.intuit.com/connect/oauth2");

        public static string kBearerEndPoint => Read("QBO_TokenURL", "https://oauth.platform.intuit.com/oauth2/v1/tokens/bearer");

        /// <summary>
        /// Host of the v3 accounting API; calls go to {kApiBaseURL}/v3/company/{realmId}/...
        /// </summary>
        public static string kApiBaseURL => Read("QBO_ApiBaseURL", "https://quickbooks.api.intuit.com");

        /// <summary>
        /// The values are read from the user defaults each time they are used, so there is nothing
        /// left to load here.
        /// </summary>
        public Task InitAsync()
        {
            return Task.CompletedTask;
        }

        private static string Read(string key, string fallback)
        {
            var value = NSUserDefaults.StandardUserDefaults.StringForKey(key);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
