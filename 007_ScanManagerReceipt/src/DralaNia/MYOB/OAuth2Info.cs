/*
 * Holds an access token and a refresh token as plain settable strings.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace DralaNia.MYOB
{
	public class OAuth2Info
	{
		public string AccessToken { get; set; }
		public string RefreshToken { get; set; }
	}
}
