using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Foundation;
using Microsoft.AspNetCore.Builder;

namespace Enterprise.Tests.App007
{
    /// <summary>
    /// The accounting-services replacement (stubs/AccountingServices) started in this process on a free
    /// loopback port, with the app's user defaults (QBO_*, XERO_*, MYOB_*) pointed at it:
    /// <c>using var server = new AccountingServer(); string url = server.Start();</c> then
    /// <c>server.Posts("quickbooks")</c> (what it received), <c>server.State()</c> (its data) and
    /// <c>server.Hook("expire?service=quickbooks&amp;what=all")</c> (its /_stub/ hooks).
    /// Dispose stops it and removes the keys again.
    /// </summary>
    public sealed class AccountingServer : IDisposable
    {
        /// <summary>The data file shipped with the replacement (copied beside the tests).</summary>
        public static readonly string SampleData = Path.Combine(AppContext.BaseDirectory, "sample-data.json");

        private static readonly string[] Keys =
        {
            "QBO_ClientID", "QBO_ClientSecret", "QBO_AuthorizeURL", "QBO_TokenURL", "QBO_ApiBaseURL", "QBO_RedirectURI",
            "XERO_ClientID", "XERO_ClientSecret", "XERO_AuthorizeURL", "XERO_TokenURL", "XERO_ApiBaseURL",
            "MYOB_ClientID", "MYOB_ClientSecret", "MYOB_AuthorizeURL", "MYOB_TokenURL", "MYOB_ApiBaseURL",
        };

        private readonly HttpClient client = new HttpClient();
        private WebApplication server;

        public string BaseUrl { get; private set; }

        /// <summary>Starts the replacement on the data file and returns its base URL (http://127.0.0.1:port).</summary>
        public string Start(string dataFile = null)
        {
            server = AccountingServices.Program.Build(dataFile ?? SampleData, new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().GetAwaiter().GetResult();
            BaseUrl = server.Urls.First().TrimEnd('/');
            client.BaseAddress = new Uri(BaseUrl);
            string[] values =
            {
                "test-client", "test-secret", BaseUrl + "/quickbooks/oauth2/authorize", BaseUrl + "/quickbooks/oauth2/token",
                BaseUrl + "/quickbooks", BaseUrl + "/quickbooks/redirect",
                "test-client", "test-secret", BaseUrl + "/xero/identity/connect/authorize", BaseUrl + "/xero/identity/connect/token",
                BaseUrl + "/xero",
                "test-client", "test-secret", BaseUrl + "/myob/oauth2/account/authorize", BaseUrl + "/myob/oauth2/v1/authorize",
                BaseUrl + "/myob",
            };
            var defaults = NSUserDefaults.StandardUserDefaults;
            for (int i = 0; i < Keys.Length; i++)
            {
                defaults.SetString(values[i], Keys[i]);
            }
            return BaseUrl;
        }

        /// <summary>Every POST/PUT/DELETE received (of one service when named), oldest first.</summary>
        public JsonArray Posts(string service = null)
        {
            return JsonNode.Parse(client.GetStringAsync("/_stub/posts" + (service == null ? "" : "?service=" + service)).Result).AsArray();
        }

        /// <summary>The replacement's data now (the data file changed by what was posted).</summary>
        public JsonObject State()
        {
            return JsonNode.Parse(client.GetStringAsync("/_stub/state").Result).AsObject();
        }

        /// <summary>Calls a test hook: POST /_stub/{hook}, e.g. "fail-next?status=503&amp;service=xero".</summary>
        public void Hook(string hook)
        {
            client.PostAsync("/_stub/" + hook, null).Result.EnsureSuccessStatusCode();
        }

        public void Dispose()
        {
            foreach (var key in Keys)
            {
                NSUserDefaults.StandardUserDefaults.RemoveObject(key);
            }
            if (server != null)
            {
                server.StopAsync().GetAwaiter().GetResult();
                server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
            client.Dispose();
        }
    }
}
