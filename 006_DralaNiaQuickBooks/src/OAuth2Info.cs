namespace DralaNia.QuickBooks
{
    /// <summary>
    /// OAuth2 info
    /// </summary>
    public class OAuth2Info
    {
        /// <summary>
        /// Access token
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Refresh token
        /// </summary>
        public string RefreshToken { get; set; }
    }
}
