// Stand-in replacement for QuickBooks Online (sign-in and the v3 accounting calls the receipt
// manager makes), answering from the data file's "quickbooks" section. Not Intuit's code.
using System;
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
    /// ("realmId"), "companyName", "requireTaxCode" and one array per entity, named as the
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
            // The id in the path is never compared, and only CompanyName is returned, where the
            // service's CompanyInfo also carries the company's address, country, fiscal year start
            // and other fields.
            app.MapGet(api + "/companyinfo/{id}", (HttpRequest req, string realm) =>
                Guard(store, req, realm) ?? Answer(store, qb => new JsonObject
                {
                    ["CompanyInfo"] = new JsonObject
                    {
                        ["CompanyName"] = Store.Text(qb["companyName"]),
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

        /// <summary>
        /// The service's error body: {"Fault":{"Error":[{"Message","Detail","code"}],"type"}}.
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
                    }),
                    ["type"] = type,
                },
            });
        }

        /// <summary>
        /// Null when the call may go on; else the answer: 401 without a live access token, 403 for
        /// another company than the signed-in one.
        /// </summary>
        private static IResult Guard(Store store, HttpRequest req, string realm)
        {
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
                return Store.Json(200, body);
            }
        }

        private static readonly Regex QueryPattern = new Regex(
            @"^select \* from (\w+) STARTPOSITION (\d+) MAXRESULTS (\d+)$");

        /// <summary>
        /// "select * from Entity STARTPOSITION n MAXRESULTS m". Inactive rows ("Active": false) are
        /// left out as the service does. No rows give an empty QueryResponse.
        /// </summary>
        private static IResult Query(Store store, string query)
        {
            // Only this one statement shape is accepted, while the service also takes WHERE and
            // ORDERBY clauses; any other text here leaves the groups empty, so int.Parse below
            // throws instead of answering with a query fault.
            var match = QueryPattern.Match(query);
            lock (store.Gate)
            {
                var qb = store.Section(Service);
                var name = qb.Select(p => p.Key).FirstOrDefault(k => qb[k] is JsonArray && string.Equals(k, match.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                var rows = name == null ? Enumerable.Empty<JsonObject>() : ((JsonArray)qb[name]).OfType<JsonObject>();
                rows = rows.Where(r => Store.Text(r["Active"]) != "false");
                var start = int.Parse(match.Groups[2].Value);
                var max = int.Parse(match.Groups[3].Value);
                var page = rows.Skip(start - 1).Take(max).Select(r => r.DeepClone()).ToArray();
                // The service's QueryResponse also gives startPosition and maxResults beside the
                // rows, and its body a time field; here only the rows are returned.
                var response = new JsonObject();
                if (page.Length > 0)
                {
                    response[name] = new JsonArray(page);
                }
                return Store.Json(200, new JsonObject { ["QueryResponse"] = response });
            }
        }

        /// <summary>
        /// Creates a Bill, Purchase (expense or check), VendorCredit or Vendor after the checks the
        /// service makes on what the receipt manager sends, and answers {"Entity":{...,"Id"}}.
        /// </summary>
        private static IResult Create(Store store, string entity, JsonNode body)
        {
            var names = new[] { "Bill", "Purchase", "VendorCredit", "Vendor" };
            var name = names.FirstOrDefault(n => string.Equals(n, entity, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                return Fault(400, "ValidationFault", "500", "Unsupported Operation", "Operation create is not supported for " + entity);
            }
            var item = (JsonObject)body;
            lock (store.Gate)
            {
                var qb = store.Section(Service);
                var error = name == "Vendor" ? CheckVendor(qb, item) : CheckTransaction(qb, name, item);
                if (error != null)
                {
                    return error;
                }
                // Only an Id is added, whereas the service also gives a new entity a SyncToken and
                // MetaData with its create and update times and works out totals such as TotalAmt,
                // none of which appear here.
                item["Id"] = store.NewId();
                Store.List(qb, name).Add(item);
                return Store.Json(200, new JsonObject { [name] = item.DeepClone() });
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
                var accountId = Store.Text(item["AccountRef"]["value"]);
                var account = Store.Find(accounts, "Id", accountId);
                if (account == null)
                {
                    return InvalidReference("Accounts", accountId);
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
            foreach (var line in ((JsonArray)item["Line"]).OfType<JsonObject>())
            {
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
        /// an existing transaction; answers {"AttachableResponse":[{"Attachable":{...}}]}.
        /// </summary>
        private static async Task<IResult> Upload(Store store, HttpRequest req)
        {
            // The file_content parts are read but only their metadata is kept: no file bytes are
            // stored, and no size or download link is added to the Attachable as the service adds.
            var form = await req.ReadFormAsync();
            var responses = new JsonArray();
            lock (store.Gate)
            {
                var qb = store.Section(Service);
                foreach (var content in form.Files.Where(f => f.Name.StartsWith("file_content_")))
                {
                    var index = content.Name.Substring("file_content_".Length);
                    var metadata = JsonNode.Parse(form["file_metadata_" + index].ToString()).AsObject();
                    foreach (var reference in ((JsonArray)metadata["AttachableRef"]).OfType<JsonObject>())
                    {
                        var type = Store.Text(reference["EntityRef"]["type"]);
                        var id = Store.Text(reference["EntityRef"]["value"]);
                        if (Store.Find(Store.List(qb, type), "Id", id) == null)
                        {
                            return InvalidReference(type, id);
                        }
                    }
                    metadata["Id"] = store.NewId();
                    Store.List(qb, "Attachable").Add(metadata);
                    responses.Add(new JsonObject { ["Attachable"] = metadata.DeepClone() });
                }
            }
            return Store.Json(200, new JsonObject { ["AttachableResponse"] = responses });
        }
    }
}
