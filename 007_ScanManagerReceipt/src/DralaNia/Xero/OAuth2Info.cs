/*
 * Holds a settable access token and refresh token as plain strings.
 */
using System;

namespace DralaNia.Xero {
    public class OAuth2Info {
        public String AccessToken { get; set; }
        public String RefreshToken { get; set; }
    }
}
