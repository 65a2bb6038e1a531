// Stand-in replacement: a small local server that plays QuickBooks Online, Xero and MYOB for the
// receipt manager (the calls its code makes, with the shapes it reads). Not the services' code.
//
//   dotnet run --project stubs/AccountingServices -- <data.json> [--urls http://127.0.0.1:5151]
//
// State is loaded from the data file and kept in memory. Every POST/PUT is recorded and can be read
// back with GET /_stub/posts[?service=xero]; GET /_stub/state returns the current data.
// POST /_stub/expire?service=quickbooks|xero|myob&what=access|all ends issued tokens,
// POST /_stub/fail-next?status=503&service=xero makes the next API call of Xero fail.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace AccountingServices
{
    public static class Program
    {
        /// <summary>
        /// Address used when neither --urls nor ASPNETCORE_URLS is given.
        /// </summary>
        public const string DefaultUrl = "http://127.0.0.1:5151";

        public static int Main(string[] args)
        {
            if (args.Length == 0 || args[0].StartsWith("--") || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: AccountingServices <data.json> [--urls http://127.0.0.1:5151]");
                return 2;
            }
            var app = Build(args[0], args.Skip(1).ToArray());
            app.Lifetime.ApplicationStarted.Register(() =>
                Console.WriteLine("AccountingServices stand-in listening on " + string.Join(", ", app.Urls)));
            app.Run();
            return 0;
        }

        /// <summary>
        /// The server for a data file, not yet started; a test can start it in its own process
        /// (StartAsync; with --urls http://127.0.0.1:0 the port is read from Urls afterwards).
        /// </summary>
        public static WebApplication Build(string dataFile, string[] args)
        {
            var store = new Store(JsonNode.Parse(File.ReadAllText(dataFile)).AsObject());

            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();

            app.Use(async (ctx, next) =>
            {
                if (HttpMethods.IsGet(ctx.Request.Method) || ctx.Request.Path.StartsWithSegments("/_stub"))
                {
                    await next();
                    return;
                }
                var record = await Store.Describe(ctx.Request);
                await next();
                record["status"] = ctx.Response.StatusCode;
                store.Record(record);
            });

            app.MapGet("/_stub/posts", (HttpRequest req) =>
            {
                lock (store.Gate)
                {
                    var service = (string)req.Query["service"];
                    var posts = store.Posts.Where(p => service == null || (string)p["service"] == service);
                    return Store.Json(200, new JsonArray(posts.Select(p => p.DeepClone()).ToArray()));
                }
            });
            app.MapGet("/_stub/state", () =>
            {
                lock (store.Gate)
                {
                    return Store.Json(200, store.Data.DeepClone());
                }
            });
            app.MapPost("/_stub/expire", (HttpRequest req) =>
            {
                store.Expire(req.Query["service"], req.Query["what"] == "access");
                return Results.NoContent();
            });
            app.MapPost("/_stub/fail-next", (HttpRequest req) =>
            {
                lock (store.Gate)
                {
                    store.FailNext[req.Query["service"]] = int.Parse(req.Query["status"]);
                }
                return Results.NoContent();
            });

            QuickBooks.Map(app, store);
            Xero.Map(app, store);
            Myob.Map(app, store);
            return app;
        }
    }

    /// <summary>
    /// The in-memory state: the data file (changed in place by what is posted), the recorded
    /// requests and the sign-in state (codes and tokens) of the three services.
    /// </summary>
    public sealed class Store
    {
        public readonly object Gate = new object();
        public readonly JsonObject Data;
        public readonly List<JsonObject> Posts = new List<JsonObject>();
        public readonly Dictionary<string, int> FailNext = new Dictionary<string, int>();
        public readonly DateTime StartedUtc = DateTime.UtcNow;

        private sealed class Grant
        {
            public string Service;
            public string RedirectUri;
        }

        private readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, string> accessTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();
        private int nextId = 1000;

        public Store(JsonObject data)
        {
            Data = data;
        }

        /// <summary>
        /// The data file's section of one service ("quickbooks", "xero", "myob"), created when absent.
        /// </summary>
        public JsonObject Section(string service)
        {
            if (Data[service] is not JsonObject section)
            {
                section = new JsonObject();
                Data[service] = section;
            }
            return section;
        }

        /// <summary>
        /// The array under name in a section, created when absent.
        /// </summary>
        public static JsonArray List(JsonObject section, string name)
        {
            if (section[name] is not JsonArray list)
            {
                list = new JsonArray();
                section[name] = list;
            }
            return list;
        }

        public string NewId()
        {
            return (++nextId).ToString(CultureInfo.InvariantCulture);
        }

        public void Record(JsonObject record)
        {
            lock (Gate)
            {
                Posts.Add(record);
            }
        }

        /// <summary>
        /// Describes a request for the record: path, content type, the MYOB API version header and the
        /// body (JSON or form fields).
        /// The body stays readable for the endpoint.
        /// </summary>
        public static async Task<JsonObject> Describe(HttpRequest req)
        {
            var segments = req.Path.Value.Trim('/').Split('/');
            var record = new JsonObject
            {
                ["service"] = segments[0],
                ["path"] = req.Path.Value,
                ["contentType"] = req.ContentType,
            };
            if (req.Headers.ContainsKey("x-myobapi-version"))
            {
                record["x-myobapi-version"] = req.Headers["x-myobapi-version"].ToString();
            }
            req.EnableBuffering();
            if (req.HasFormContentType)
            {
                var form = await req.ReadFormAsync();
                var fields = new JsonObject();
                foreach (var field in form)
                {
                    fields[field.Key] = field.Value.ToString();
                }
                record["form"] = fields;
            }
            else if (req.ContentType != null && req.ContentType.Contains("json"))
            {
                using (var reader = new StreamReader(req.Body, leaveOpen: true))
                {
                    record["body"] = JsonNode.Parse(await reader.ReadToEndAsync());
                }
            }
            req.Body.Position = 0;
            return record;
        }

        /// <summary>
        /// Reads a JSON request body.
        /// </summary>
        public static async Task<JsonNode> ReadJson(HttpRequest req)
        {
            using (var reader = new StreamReader(req.Body))
            {
                return JsonNode.Parse(await reader.ReadToEndAsync());
            }
        }

        public static IResult Json(int status, JsonNode body)
        {
            return Results.Content(body.ToJsonString(), "application/json", null, status);
        }

        /// <summary>
        /// Plain sign-in: the authorize page redirects at once to redirect_uri with a new code, the
        /// caller's state and any extra query values (QuickBooks adds realmId).
        /// </summary>
        public IResult Authorize(string service, HttpRequest req, params (string, string)[] extra)
        {
            var redirect = (string)req.Query["redirect_uri"];
            var code = service + "-code-" + Guid.NewGuid().ToString("N");
            lock (Gate)
            {
                codes[code] = new Grant { Service = service, RedirectUri = redirect };
            }
            var query = "code=" + Uri.EscapeDataString(code);
            if (!string.IsNullOrEmpty(req.Query["state"]))
            {
                query += "&state=" + Uri.EscapeDataString(req.Query["state"]);
            }
            foreach (var (key, value) in extra)
            {
                query += "&" + key + "=" + Uri.EscapeDataString(value);
            }
            return Results.Redirect(redirect + "?" + query);
        }

        /// <summary>
        /// Token endpoint: grant_type authorization_code (a code this server issued, used once, with
        /// the same redirect_uri) or refresh_token (a live refresh token, which is replaced by the new
        /// one). A code or refresh token it does not know is answered 400 invalid_grant.
        /// </summary>
        public async Task<IResult> Token(string service, HttpRequest req)
        {
            var form = await req.ReadFormAsync();
            lock (Gate)
            {
                string grantType = form["grant_type"];
                if (grantType == "authorization_code")
                {
                    string code = form["code"];
                    if (!codes.TryGetValue(code, out var grant) || grant.Service != service
                        || form["redirect_uri"] != grant.RedirectUri)
                    {
                        return Json(400, new JsonObject { ["error"] = "invalid_grant" });
                    }
                    codes.Remove(code);
                }
                else
                {
                    string refresh = form["refresh_token"];
                    if (!refreshTokens.TryGetValue(refresh, out var owner) || owner != service)
                    {
                        return Json(400, new JsonObject { ["error"] = "invalid_grant" });
                    }
                    refreshTokens.Remove(refresh);
                }
                var access = service + "-access-" + Guid.NewGuid().ToString("N");
                var newRefresh = service + "-refresh-" + Guid.NewGuid().ToString("N");
                accessTokens[access] = service;
                refreshTokens[newRefresh] = service;
                return Json(200, new JsonObject
                {
                    ["access_token"] = access,
                    ["refresh_token"] = newRefresh,
                });
            }
        }

        /// <summary>
        /// Revokes a refresh token (Xero's revocation endpoint).
        /// </summary>
        public void Revoke(string token)
        {
            lock (Gate)
            {
                refreshTokens.Remove(token);
            }
        }

        /// <summary>
        /// Ends issued tokens of one service: the access tokens only, as when they time out, or the
        /// refresh tokens as well.
        /// </summary>
        public void Expire(string service, bool accessOnly)
        {
            lock (Gate)
            {
                foreach (var token in accessTokens.Where(t => t.Value == service).Select(t => t.Key).ToList())
                {
                    accessTokens.Remove(token);
                }
                if (!accessOnly)
                {
                    foreach (var token in refreshTokens.Where(t => t.Value == service).Select(t => t.Key).ToList())
                    {
                        refreshTokens.Remove(token);
                    }
                }
            }
        }

        /// <summary>
        /// True when the request carries a live access token of the service as a Bearer token.
        /// </summary>
        public bool IsAuthorized(string service, HttpRequest req)
        {
            var header = req.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            lock (Gate)
            {
                return accessTokens.TryGetValue(header.Substring(7).Trim(), out var owner) && owner == service;
            }
        }

        /// <summary>
        /// The status a test asked the next call of this service to fail with, consumed once.
        /// </summary>
        public int? TakeFailure(string service)
        {
            lock (Gate)
            {
                return FailNext.Remove(service, out var status) ? status : null;
            }
        }

        /// <summary>
        /// The string value of a JSON node (numbers as text), null when absent.
        /// </summary>
        public static string Text(JsonNode node)
        {
            if (node is JsonValue value)
            {
                return value.GetValueKind() == System.Text.Json.JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString();
            }
            return null;
        }

        /// <summary>
        /// The first entity in list whose field equals value (case-insensitive), or null.
        /// </summary>
        public static JsonObject Find(JsonArray list, string field, string value)
        {
            if (value == null)
            {
                return null;
            }
            return list.OfType<JsonObject>().FirstOrDefault(e => string.Equals(Text(e[field]), value, StringComparison.OrdinalIgnoreCase));
        }
    }
}
