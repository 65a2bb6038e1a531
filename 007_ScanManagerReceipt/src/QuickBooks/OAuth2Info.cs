/*
 * Holds an OAuth 2 access token and refresh token pair.
 */
namespace ScanManagerReceipt.QuickBooks
{
    public class OAuth2Info
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }
}
