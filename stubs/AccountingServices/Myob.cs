// Stand-in replacement for MYOB (sign-in, the AccountRight API v2 and the older Essentials API
// calls the receipt manager makes), answering from the data file's "myob" section. Not MYOB's code.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AccountingServices
{
    /// <summary>
    /// Paths: /myob/oauth2/account/authorize, /myob/oauth2/v1/authorize (token), /myob/accountright
    /// (company files, each Uri /myob/accountright/{Id}) with Contact/Supplier, GeneralLedger/Account,
    /// Purchase/Bill/Service and Banking/SpendMoneyTxn under it, and
    /// /myob/au/essentials/businesses (each uri /myob/au/essentials/businesses/{uid}) with contacts,
    /// generalledger/accounts and purchases/bills under it. The section holds "companyFiles" [{Id,
    /// Name}], "businesses" [{uid, name, status}], "conversionDate" (earlier dates are refused with
    /// code 4224), "TaxCode" [{UID, Code}], "Account" [{UID, Name, Type, TaxCode{UID, Code}}] and
    /// "Supplier" [{UID, CompanyName} or {UID, FirstName, LastName}]; every file and business sees
    /// the same ledger. Posts add "Bill" and "SpendMoneyTxn".
    /// </summary>
    public static class Myob
    {
        private const string Service = "myob";

        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/myob/oauth2/account/authorize", (HttpRequest req) => store.Authorize(Service, req));
            app.MapPost("/myob/oauth2/v1/authorize", (HttpRequest req) => store.Token(Service, req));

            // Each company file entry here carries only Name and Uri; MYOB's own list also returns
            // the file's Id and further fields such as its product version.
            app.MapGet("/myob/accountright", (HttpRequest req) => Guard(store, req, null, false) ?? Answer(store, myob =>
                new JsonArray(Store.List(myob, "companyFiles").OfType<JsonObject>().Select(f => (JsonNode)new JsonObject
                {
                    ["Name"] = f["Name"]?.DeepClone(),
                    ["Uri"] = Base(req) + "/myob/accountright/" + Store.Text(f["Id"]),
                }).ToArray())));
            app.MapGet("/myob/au/essentials/businesses", (HttpRequest req) => Guard(store, req, null, true) ?? Answer(store, myob =>
                new JsonObject
                {
                    ["items"] = new JsonArray(Store.List(myob, "businesses").OfType<JsonObject>().Select(b => (JsonNode)new JsonObject
                    {
                        ["name"] = b["name"]?.DeepClone(),
                        ["status"] = b["status"]?.DeepClone(),
                        ["uri"] = Base(req) + "/myob/au/essentials/businesses/" + Store.Text(b["uid"]),
                    }).ToArray()),
                }));

            const string file = "/myob/accountright/{cf}/";
            app.MapGet(file + "Contact/Supplier", (HttpRequest req, string cf) =>
                Guard(store, req, cf, false) ?? Answer(store, myob => Items(myob, "Supplier")));
            app.MapGet(file + "GeneralLedger/Account", (HttpRequest req, string cf) =>
                Guard(store, req, cf, false) ?? Answer(store, myob => Items(myob, "Account")));
            app.MapPost(file + "Contact/Supplier", async (HttpRequest req, string cf) =>
                Guard(store, req, cf, false) ?? CreateSupplier(store, req, await Store.ReadJson(req)));
            app.MapPost(file + "Purchase/Bill/Service", async (HttpRequest req, string cf) =>
                Guard(store, req, cf, false) ?? Post(store, req, "Bill", await Store.ReadJson(req)));
            app.MapPost(file + "Banking/SpendMoneyTxn", async (HttpRequest req, string cf) =>
                Guard(store, req, cf, false) ?? Post(store, req, "SpendMoneyTxn", await Store.ReadJson(req)));

            const string business = "/myob/au/essentials/businesses/{biz}/";
            app.MapGet(business + "contacts", (HttpRequest req, string biz) =>
                Guard(store, req, biz, true) ?? Answer(store, myob => new JsonObject
                {
                    ["items"] = new JsonArray(Store.List(myob, "Supplier").OfType<JsonObject>().Select(OldSupplier).ToArray()),
                }));
            app.MapGet(business + "generalledger/accounts", (HttpRequest req, string biz) =>
                Guard(store, req, biz, true) ?? Answer(store, myob => new JsonObject
                {
                    ["items"] = new JsonArray(Store.List(myob, "Account").OfType<JsonObject>().Select(OldAccount).ToArray()),
                }));
            app.MapPost(business + "contacts", async (HttpRequest req, string biz) =>
                Guard(store, req, biz, true) ?? CreateOldContact(store, await Store.ReadJson(req)));
            app.MapPost(business + "purchases/bills", async (HttpRequest req, string biz) =>
                Guard(store, req, biz, true) ?? PostOldBill(store, await Store.ReadJson(req)));
        }

        private static string Base(HttpRequest req)
        {
            return req.Scheme + "://" + req.Host.Value;
        }

        private static IResult Errors(int status, string name, string message, int code)
        {
            return Store.Json(status, new JsonObject
            {
                ["Errors"] = new JsonArray(new JsonObject
                {
                    ["Name"] = name,
                    ["Message"] = message,
                    ["ErrorCode"] = code,
                    ["Severity"] = "Error",
                }),
            });
        }

        private static IResult OldErrors(int status, string detail)
        {
            return Store.Json(status, new JsonObject
            {
                ["errors"] = new JsonArray(new JsonObject { ["detail"] = detail }),
            });
        }

        /// <summary>
        /// Null when the call may go on; else 401 without a live access token, 404 for an unknown
        /// company file or business (a cancelled business included).
        /// </summary>
        private static IResult Guard(Store store, HttpRequest req, string id, bool old)
        {
            if (!store.IsAuthorized(Service, req))
            {
                return old ? OldErrors(401, "The supplied OAuth token is not valid")
                    : Errors(401, "OAuthTokenIsInvalid", "The supplied OAuth token (Bearer) is not valid", 31001);
            }
            if (id == null)
            {
                return null;
            }
            lock (store.Gate)
            {
                var myob = store.Section(Service);
                var found = old
                    ? Store.Find(Store.List(myob, "businesses"), "uid", id) is JsonObject b && Store.Text(b["status"]) != "CANCELLED"
                    : Store.Find(Store.List(myob, "companyFiles"), "Id", id) != null;
                if (!found)
                {
                    return old ? OldErrors(404, "Business " + id + " not found")
                        : Errors(404, "ResourceNotFound", "The company file " + id + " was not found", 404);
                }
            }
            return null;
        }

        private static IResult Answer(Store store, Func<JsonObject, JsonNode> build)
        {
            lock (store.Gate)
            {
                return Store.Json(200, build(store.Section(Service)));
            }
        }

        private static JsonObject Items(JsonObject myob, string name)
        {
            var items = Store.List(myob, name).Select(i => i.DeepClone()).ToArray();
            return new JsonObject { ["Items"] = new JsonArray(items) };
        }

        private static JsonNode OldSupplier(JsonObject supplier)
        {
            var old = new JsonObject { ["uid"] = supplier["UID"]?.DeepClone() };
            if (Store.Text(supplier["CompanyName"]) != null)
            {
                old["name"] = supplier["CompanyName"].DeepClone();
            }
            else
            {
                old["firstName"] = supplier["FirstName"]?.DeepClone();
                old["lastName"] = supplier["LastName"]?.DeepClone();
            }
            return old;
        }

        private static JsonNode OldAccount(JsonObject account)
        {
            var type = Store.Text(account["Type"]);
            var old = new JsonObject
            {
                ["uid"] = account["UID"]?.DeepClone(),
                ["name"] = account["Name"]?.DeepClone(),
                ["type"] = new JsonObject { ["name"] = type == "Bank" ? "Banking" : type == "CreditCard" ? "Credit Card" : type },
                ["taxType"] = new JsonObject(),
            };
            if (account["TaxCode"] is JsonObject tax)
            {
                old["taxType"] = new JsonObject { ["uid"] = tax["UID"]?.DeepClone(), ["code"] = tax["Code"]?.DeepClone() };
            }
            return old;
        }

        private static IResult Created(HttpRequest req, string uid)
        {
            return Results.Created(Base(req) + req.Path.Value + "/" + uid, null);
        }

        private static bool HasTaxCode(JsonObject myob, string uid)
        {
            return Store.Find(Store.List(myob, "TaxCode"), "UID", uid) != null;
        }

        private static IResult CreateSupplier(Store store, HttpRequest req, JsonNode body)
        {
            var supplier = (JsonObject)body;
            lock (store.Gate)
            {
                var myob = store.Section(Service);
                var name = Store.Text(supplier["CompanyName"]);
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Errors(400, "ValidationError", "A company name is required", 4);
                }
                foreach (var field in new[] { "TaxCode", "FreightTaxCode" })
                {
                    var uid = Store.Text(supplier["BuyingDetails"]?[field]?["UID"]);
                    if (!HasTaxCode(myob, uid))
                    {
                        return Errors(400, "ValidationError", "BuyingDetails." + field + " is missing or not a tax code", 4);
                    }
                }
                var uidNew = Guid.NewGuid().ToString();
                supplier["UID"] = uidNew;
                Store.List(myob, "Supplier").Add(supplier);
                return Created(req, uidNew);
            }
        }

        /// <summary>
        /// A bill or spend-money transaction of the current API: every UID it names must exist (the
        /// pay-from account must be a bank or credit-card account) and its date must not be before the
        /// conversion date (error 4224).
        /// </summary>
        private static IResult Post(Store store, HttpRequest req, string kind, JsonNode body)
        {
            var item = (JsonObject)body;
            lock (store.Gate)
            {
                var myob = store.Section(Service);
                var accounts = Store.List(myob, "Account");
                var suppliers = Store.List(myob, "Supplier");
                if (kind == "Bill")
                {
                    if (Store.Find(suppliers, "UID", Store.Text(item["Supplier"]?["UID"])) == null)
                    {
                        return Errors(400, "ValidationError", "Supplier is missing or not found", 4);
                    }
                    var freight = Store.Text(item["FreightTaxCode"]?["UID"]);
                    if (freight != null && !HasTaxCode(myob, freight))
                    {
                        return Errors(400, "ValidationError", "The freight tax code was not found", 4);
                    }
                }
                else
                {
                    var payFrom = Store.Find(accounts, "UID", Store.Text(item["Account"]?["UID"]));
                    if (payFrom == null || (Store.Text(payFrom["Type"]) != "Bank" && Store.Text(payFrom["Type"]) != "CreditCard"))
                    {
                        return Errors(400, "ValidationError", "The account to pay from is missing or not a bank account", 4);
                    }
                    var contact = Store.Text(item["Contact"]?["UID"]);
                    if (contact != null && Store.Find(suppliers, "UID", contact) == null)
                    {
                        return Errors(400, "ValidationError", "The contact was not found", 4);
                    }
                }
                var dateError = CheckDate(myob, Store.Text(item["Date"]));
                if (dateError != null)
                {
                    return dateError;
                }
                foreach (var line in ((JsonArray)item["Lines"]).OfType<JsonObject>())
                {
                    if (Store.Find(accounts, "UID", Store.Text(line["Account"]?["UID"])) == null)
                    {
                        return Errors(400, "ValidationError", "The line account was not found", 4);
                    }
                    if (!HasTaxCode(myob, Store.Text(line["TaxCode"]?["UID"])))
                    {
                        return Errors(400, "ValidationError", "The line tax code was not found", 4);
                    }
                }
                var uid = Guid.NewGuid().ToString();
                item["UID"] = uid;
                Store.List(myob, kind).Add(item);
                return Created(req, uid);
            }
        }

        private static IResult CheckDate(JsonObject myob, string text)
        {
            var date = DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var conversion = Store.Text(myob["conversionDate"]);
            if (conversion != null && date < DateTime.ParseExact(conversion, "yyyy-MM-dd", CultureInfo.InvariantCulture))
            {
                return Errors(400, "DateBeforeConversionMonth", "The date is earlier than the conversion month", 4224);
            }
            return null;
        }

        private static IResult CreateOldContact(Store store, JsonNode body)
        {
            var name = Store.Text(body?["name"]);
            if (string.IsNullOrWhiteSpace(name))
            {
                return OldErrors(400, "name is required");
            }
            lock (store.Gate)
            {
                var uid = Guid.NewGuid().ToString();
                Store.List(store.Section(Service), "Supplier").Add(new JsonObject { ["UID"] = uid, ["CompanyName"] = name });
                return Store.Json(201, new JsonObject { ["uid"] = uid });
            }
        }

        /// <summary>
        /// A bill of the older Essentials API ({"data":{"type":"bill","attributes":{...}}}).
        /// </summary>
        private static IResult PostOldBill(Store store, JsonNode body)
        {
            var attributes = body["data"]["attributes"];
            lock (store.Gate)
            {
                var myob = store.Section(Service);
                if (Store.Find(Store.List(myob, "Supplier"), "UID", Store.Text(attributes["supplier"]?["id"])) == null)
                {
                    return OldErrors(400, "supplier is missing or not found");
                }
                foreach (var line in ((JsonArray)attributes["lineItems"]).OfType<JsonObject>())
                {
                    if (Store.Find(Store.List(myob, "Account"), "UID", Store.Text(line["account"]?["id"])) == null)
                    {
                        return OldErrors(400, "account is missing or not found");
                    }
                }
                var id = Guid.NewGuid().ToString();
                var bill = (JsonObject)body.DeepClone();
                bill["data"]["id"] = id;
                Store.List(myob, "Bill").Add(bill["data"].DeepClone());
                return Store.Json(201, bill);
            }
        }
    }
}
