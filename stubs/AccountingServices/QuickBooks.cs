// Stand-in replacement for QuickBooks Online (sign-in and the v3 accounting calls the receipt
// manager makes), answering from the data file's "quickbooks" section. Not Intuit's code.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AccountingServices
{
    /// <summary>
    /// Paths: /quickbooks/oauth2/authorize, /quickbooks/oauth2/token, /quickbooks/redirect (shows the
    /// query to paste into the app) and the API under /quickbooks/v3/company/{realm}/: companyinfo,
    /// query, taxrate, bill, purchase, vendorcredit, vendor and upload. The section holds the realm
    /// ("realmId"), "companyName", "country", "requireTaxCode" and one array per entity, named as the
    /// service names it (Vendor, Account, PaymentMethod, TaxCode, TaxRate, Term; posts add Bill,
    /// Purchase, VendorCredit, Attachable).
    /// </summary>
    public static class QuickBooks
    {
        private const string Service = "quickbooks";

        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/quickbooks/oauth2/authorize", (HttpRequest req) =>
                store.Authorize(Service, req, ("realmId", Realm(store))));
            app.MapPost("/quickbooks/oauth2/token", (HttpRequest req) => store.Token(Service, req));
            app.MapGet("/quickbooks/redirect", (HttpRequest req) =>
                Results.Text("Paste this into the receipt manager's login window:\n" + req.QueryString.Value + "\n"));

            const string api = "/quickbooks/v3/company/{realm}";
            app.MapGet(api + "/companyinfo/{id}", (HttpRequest req, string realm) =>
                Guard(store, req, realm) ?? Answer(store, qb => new JsonObject
                {
                    ["CompanyInfo"] = new JsonObject
                    {
                        ["Id"] = realm,
                        ["CompanyName"] = Store.Text(qb["companyName"]) ?? Store.Text(store.Data["company"]),
                        ["LegalName"] = Store.Text(qb["companyName"]) ?? Store.Text(store.Data["company"]),
                        ["Country"] = Store.Text(qb["country"]) ?? "US",
                    },
                }));
            app.MapGet(api + "/query", (HttpRequest req, string realm) =>
                Guard(store, req, realm) ?? Query(store, req.Query["query"]));
            app.MapGet(api + "/taxrate/{id}", (HttpRequest req, string realm, string id) =>
                Guard(store, req, realm) ?? Answer(store, qb =>
                {
                    var rate = Store.Find(Store.List(qb, "TaxRate"), "Id", id);
                    return rate == null ? null : new JsonObject { ["TaxRate"] = rate.DeepClone() };
                }) ?? Fault(400, "ValidationFault", "610", "Object Not Found", "Object Not Found : Something you're trying to use has been made inactive. Check the fields with accounts, customers, items, vendors or employees."));
            app.MapPost(api + "/upload", async (HttpRequest req, string realm) =>
                Guard(store, req, realm) ?? await Upload(store, req));
            app.MapPost(api + "/{entity}", async (HttpRequest req, string realm, string entity) =>
                Guard(store, req, realm) ?? Create(store, entity, await Store.ReadJson(req)));
        }

        private static string Realm(Store store)
        {
            return Store.Text(store.Section(Service)["realmId"]);
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The service's error body: {"Fault":{"Error":[{"Message","Detail","code"}],"type"},"time"}.
        /// </summary>
        public static IResult Fault(int status, string type, string code, string message, string detail)
        {
            return Store.Json(status, new JsonObject
            {
                ["Fault"] = new JsonObject
                {
                    ["Error"] = new JsonArray(new JsonObject
                    {
                        ["Message"] = message,
                        ["Detail"] = detail,
                        ["code"] = code,
                        ["element"] = "",
                    }),
                    ["type"] = type,
                },
                ["time"] = Now(),
            });
        }

        /// <summary>
        /// Null when the call may go on; else the answer: a failure asked for by a test, 401 without a
        /// live access token, 403 for another company than the signed-in one.
        /// </summary>
        private static IResult Guard(Store store, HttpRequest req, string realm)
        {
            var failure = store.TakeFailure(Service);
            if (failure != null)
            {
                return Fault(failure.Value, "SystemFault", failure.Value.ToString(CultureInfo.InvariantCulture), "A service failure occurred", "Failure asked for by the test");
            }
            if (!store.IsAuthorized(Service, req))
            {
                return Fault(401, "AUTHENTICATION", "3200", "message=AuthenticationFailed; errorCode=003200; statusCode=401", "Token expired or not valid");
            }
            if (realm != Realm(store))
            {
                return Fault(403, "AuthorizationFault", "3100", "message=ApplicationAuthorizationFailed; errorCode=003100; statusCode=403", "The realm " + realm + " is not connected");
            }
            return null;
        }

        private static IResult Answer(Store store, Func<JsonObject, JsonObject> build)
        {
            lock (store.Gate)
            {
                var body = build(store.Section(Service));
                if (body == null)
                {
                    return null;
                }
                body["time"] = Now();
                return Store.Json(200, body);
            }
        }

        private static readonly Regex QueryPattern = new Regex(
            @"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(\w+)\s*=\s*'((?:[^'\\]|\\.)*)')?(?:\s+startposition\s+(\d+))?(?:\s+maxresults\s+(\d+))?\s*$",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// "select * from Entity [where Field = 'value'] [STARTPOSITION n] [MAXRESULTS m]". Inactive
        /// rows ("Active": false) are left out as the service does. No rows give an empty QueryResponse.
        /// </summary>
        private static IResult Query(Store store, string query)
        {
            var match = QueryPattern.Match(query ?? "");
            if (!match.Success)
            {
                return Fault(400, "ValidationFault", "4000", "Error parsing query", "QueryParserError: Encountered an unsupported or malformed query: " + query);
            }
            lock (store.Gate)
            {
                var qb = store.Section(Service);
                var name = qb.Select(p => p.Key).FirstOrDefault(k => qb[k] is JsonArray && string.Equals(k, match.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                var rows = name == null ? Enumerable.Empty<JsonObject>() : ((JsonArray)qb[name]).OfType<JsonObject>();
                rows = rows.Where(r => Store.Text(r["Active"]) != "false");
                if (match.Groups[2].Success)
                {
                    var value = match.Groups[3].Value.Replace("\\'", "'");
                    rows = rows.Where(r => string.Equals(Store.Text(r[match.Groups[2].Value]), value, StringComparison.OrdinalIgnoreCase));
                }
                var start = match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : 1;
                var max = match.Groups[5].Success ? int.Parse(match.Groups[5].Value) : 100;
                var page = rows.Skip(Math.Max(start, 1) - 1).Take(max).Select(r => r.DeepClone()).ToArray();
                var response = new JsonObject();
                if (page.Length > 0)
                {
                    response[name] = new JsonArray(page);
                    response["startPosition"] = start;
                    response["maxResults"] = page.Length;
                }
                return Store.Json(200, new JsonObject { ["QueryResponse"] = response, ["time"] = Now() });
            }
        }

        /// <summary>
        /// Creates a Bill, Purchase (expense or check), VendorCredit or Vendor after the checks the
        /// service makes on what the receipt manager sends, and answers {"Entity":{...,"Id"},"time"}.
        /// </summary>
        private static IResult Create(Store store, string entity, JsonNode body)
        {
            var names = new[] { "Bill", "Purchase", "VendorCredit", "Vendor" };
            var name = names.FirstOrDefault(n => string.Equals(n, entity, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                return Fault(400, "ValidationFault", "500", "Unsupported Operation", "Operation create is not supported for " + entity);
            }
            if (body is not JsonObject item)
            {
                return Fault(400, "ValidationFault", "2010", "Request has invalid or unsupported property", "The request body is not a JSON object");
            }
            lock (store.Gate)
            {
                var qb = store.Section(Service);
                var error = name == "Vendor" ? CheckVendor(qb, item) : CheckTransaction(qb, name, item);
                if (error != null)
                {
                    return error;
                }
                item["Id"] = store.NewId();
                item["SyncToken"] = "0";
                item["MetaData"] = new JsonObject { ["CreateTime"] = Now() };
                if (item["Line"] is JsonArray lines)
                {
                    item["TotalAmt"] = lines.Sum(l => Store.Number(l["Amount"]) ?? 0);
                }
                Store.List(qb, name).Add(item);
                return Store.Json(200, new JsonObject { [name] = item.DeepClone(), ["time"] = Now() });
            }
        }

        private static IResult CheckVendor(JsonObject qb, JsonObject vendor)
        {
            var displayName = Store.Text(vendor["DisplayName"]);
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return Fault(400, "ValidationFault", "2020", "Required param missing, need to supply the required value for the API", "Required parameter DisplayName is missing in the request");
            }
            if (Store.Find(Store.List(qb, "Vendor"), "DisplayName", displayName) != null)
            {
                return Fault(400, "ValidationFault", "6240", "Duplicate Name Exists Error", "The name supplied already exists. : " + displayName);
            }
            return null;
        }

        private static IResult InvalidReference(string what, string id)
        {
            return Fault(400, "ValidationFault", "2500", "Invalid Reference Id", "Invalid Reference Id : " + what + " element id " + id + " not found");
        }

        private static IResult CheckTransaction(JsonObject qb, string name, JsonObject item)
        {
            var accounts = Store.List(qb, "Account");
            var vendorRef = name == "Purchase" ? item["EntityRef"] : item["VendorRef"];
            var vendorId = Store.Text(vendorRef?["value"]);
            if (name != "Purchase" && string.IsNullOrEmpty(vendorId))
            {
                return Fault(400, "ValidationFault", "2020", "Required param missing, need to supply the required value for the API", "Required parameter VendorRef is missing in the request");
            }
            if (!string.IsNullOrEmpty(vendorId) && Store.Find(Store.List(qb, "Vendor"), "Id", vendorId) == null)
            {
                return InvalidReference("Vendor", vendorId);
            }
            if (name == "Purchase")
            {
                var paymentType = Store.Text(item["PaymentType"]);
                if (paymentType != "Cash" && paymentType != "Check" && paymentType != "CreditCard")
                {
                    return Fault(400, "ValidationFault", "2010", "Request has invalid or unsupported property", "Property Name:PaymentType specified is unsupported or invalid: " + paymentType);
                }
                var accountId = Store.Text(item["AccountRef"]?["value"]);
                var account = Store.Find(accounts, "Id", accountId);
                if (account == null)
                {
                    return accountId == null
                        ? Fault(400, "ValidationFault", "2020", "Required param missing, need to supply the required value for the API", "Required parameter AccountRef is missing in the request")
                        : InvalidReference("Accounts", accountId);
                }
                var type = Store.Text(account["AccountType"]);
                var allowed = paymentType == "Check" ? new[] { "Bank" }
                    : paymentType == "CreditCard" ? new[] { "Credit Card" }
                    : new[] { "Bank", "Credit Card", "Other Current Asset" };
                if (!allowed.Contains(type))
                {
                    return Fault(400, "ValidationFault", "6000", "A business validation error has occurred while processing your request", "Business Validation Error: The account " + Store.Text(account["Name"]) + " can't be used to pay with " + paymentType + ".");
                }
                var methodId = Store.Text(item["PaymentMethodRef"]?["value"]);
                if (methodId != null && Store.Find(Store.List(qb, "PaymentMethod"), "Id", methodId) == null)
                {
                    return InvalidReference("PaymentMethod", methodId);
                }
            }
            var date = Store.Text(item["TxnDate"]);
            if (date != null && !DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                return Fault(400, "ValidationFault", "2010", "Request has invalid or unsupported property", "Property Name:TxnDate specified is unsupported or invalid: " + date);
            }
            if (item["Line"] is not JsonArray lines || lines.Count == 0)
            {
                return Fault(400, "ValidationFault", "2020", "Required param missing, need to supply the required value for the API", "Required parameter Line is missing in the request");
            }
            foreach (var line in lines.OfType<JsonObject>())
            {
                if (Store.Number(line["Amount"]) == null || Store.Text(line["DetailType"]) != "AccountBasedExpenseLineDetail")
                {
                    return Fault(400, "ValidationFault", "2010", "Request has invalid or unsupported property", "Each Line needs an Amount and DetailType AccountBasedExpenseLineDetail");
                }
                var detail = line["AccountBasedExpenseLineDetail"];
                var accountId = Store.Text(detail?["AccountRef"]?["value"]);
                if (Store.Find(accounts, "Id", accountId) == null)
                {
                    return accountId == null
                        ? Fault(400, "ValidationFault", "2020", "Required param missing, need to supply the required value for the API", "Required parameter Line.AccountBasedExpenseLineDetail.AccountRef is missing in the request")
                        : InvalidReference("Accounts", accountId);
                }
                var taxCodeId = Store.Text(detail?["TaxCodeRef"]?["value"]);
                if (taxCodeId != null && Store.Find(Store.List(qb, "TaxCode"), "Id", taxCodeId) == null)
                {
                    return InvalidReference("TaxCode", taxCodeId);
                }
                if (taxCodeId == null && Store.Text(qb["requireTaxCode"]) == "true")
                {
                    return Fault(400, "ValidationFault", "6000", "A business validation error has occurred while processing your request", "Business Validation Error: Make sure all your transactions have a tax rate before you save.");
                }
            }
            return null;
        }

        /// <summary>
        /// Attachments: multipart parts file_metadata_N (JSON: AttachableRef[].EntityRef{type,value},
        /// FileName, ContentType) and file_content_N (the file). Each becomes an Attachable linked to
        /// an existing transaction; answers {"AttachableResponse":[{"Attachable":{...}}],"time"}.
        /// </summary>
        private static async Task<IResult> Upload(Store store, HttpRequest req)
        {
            if (!req.HasFormContentType)
            {
                return Fault(400, "ValidationFault", "2010", "Request has invalid or unsupported property", "Attachments are sent as multipart/form-data");
            }
            var form = await req.ReadFormAsync();
            var responses = new JsonArray();
            lock (store.Gate)
            {
                var qb = store.Section(Service);
                foreach (var content in form.Files.Where(f => f.Name.StartsWith("file_content_")))
                {
                    var index = content.Name.Substring("file_content_".Length);
                    var metadataText = form["file_metadata_" + index].ToString();
                    var metadataFile = form.Files["file_metadata_" + index];
                    if (string.IsNullOrEmpty(metadataText) && metadataFile != null)
                    {
                        using (var reader = new System.IO.StreamReader(metadataFile.OpenReadStream()))
                        {
                            metadataText = reader.ReadToEnd();
                        }
                    }
                    JsonObject metadata;
                    try
                    {
                        metadata = JsonNode.Parse(metadataText).AsObject();
                    }
                    catch
                    {
                        return Fault(400, "ValidationFault", "2020", "Required param missing, need to supply the required value for the API", "file_metadata_" + index + " is missing or not JSON");
                    }
                    foreach (var reference in (metadata["AttachableRef"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                    {
                        var type = Store.Text(reference["EntityRef"]?["type"]);
                        var id = Store.Text(reference["EntityRef"]?["value"]);
                        if (type == null || !(qb[type] is JsonArray targets) || Store.Find(targets, "Id", id) == null)
                        {
                            return InvalidReference(type ?? "EntityRef", id);
                        }
                    }
                    metadata["Id"] = store.NewId();
                    metadata["FileName"] = Store.Text(metadata["FileName"]) ?? content.FileName;
                    metadata["ContentType"] = Store.Text(metadata["ContentType"]) ?? content.ContentType;
                    metadata["Size"] = content.Length;
                    Store.List(qb, "Attachable").Add(metadata);
                    responses.Add(new JsonObject { ["Attachable"] = metadata.DeepClone() });
                }
            }
            if (responses.Count == 0)
            {
                return Fault(400, "ValidationFault", "2020", "Required param missing, need to supply the required value for the API", "No file_content_N part in the request");
            }
            return Store.Json(200, new JsonObject { ["AttachableResponse"] = responses, ["time"] = Now() });
        }
    }
}
