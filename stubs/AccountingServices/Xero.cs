// Stand-in replacement for Xero (identity, connections and the accounting calls the receipt manager
// makes), answering from the data file's "xero" section. Not Xero's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AccountingServices
{
    /// <summary>
    /// Paths: /xero/identity/connect/authorize, /xero/identity/connect/token,
    /// /xero/identity/connect/revocation, /xero/connections and /xero/api.xro/2.0/{Contacts, Accounts,
    /// Invoices, CreditNotes} with {Invoices|CreditNotes}/{id}/Attachments/{fileName}. The section
    /// holds "tenants" [{tenantId, tenantName}] (every tenant sees the same ledger), "Contacts",
    /// "Accounts" and what is posted ("Invoices", "CreditNotes", "Attachments").
    /// </summary>
    public static class Xero
    {
        private const string Service = "xero";
        private static readonly string[] Collections = { "Contacts", "Accounts", "Invoices", "CreditNotes" };

        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/xero/identity/connect/authorize", (HttpRequest req) => store.Authorize(Service, req));
            app.MapPost("/xero/identity/connect/token", (HttpRequest req) => store.Token(Service, req));
            // Always answers 200 without checking the client credentials that Xero's revocation
            // endpoint requires with the request.
            app.MapPost("/xero/identity/connect/revocation", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                store.Revoke(form["token"]);
                return Results.Ok();
            });
            app.MapGet("/xero/connections", (HttpRequest req) =>
            {
                if (!store.IsAuthorized(Service, req))
                {
                    return Unauthorized();
                }
                lock (store.Gate)
                {
                    // Each connection carries only tenantId and tenantName, while Xero's
                    // connections also give an id, the tenant type and created and updated dates.
                    var tenants = Store.List(store.Section(Service), "tenants").OfType<JsonObject>().Select(t => (JsonNode)new JsonObject
                    {
                        ["tenantId"] = t["tenantId"]?.DeepClone(),
                        ["tenantName"] = t["tenantName"]?.DeepClone(),
                    });
                    return Store.Json(200, new JsonArray(tenants.ToArray()));
                }
            });

            const string api = "/xero/api.xro/2.0/";
            app.MapGet(api + "{collection}", (HttpRequest req, string collection) =>
                Guard(store, req) ?? List(store, req, collection));
            app.MapPost(api + "{collection}", async (HttpRequest req, string collection) =>
                Guard(store, req) ?? Create(store, collection, await Store.ReadJson(req)));
            app.MapPut(api + "{collection}/{id}/Attachments/{fileName}", (HttpRequest req, string collection, string id, string fileName) =>
                Guard(store, req) ?? Attach(store, collection, id, fileName));
        }

        private static IResult Unauthorized()
        {
            return Store.Json(401, new JsonObject { ["Type"] = null, ["Title"] = "Unauthorized", ["Status"] = 401, ["Detail"] = "TokenExpired: token expired or not valid" });
        }

        /// <summary>
        /// Null when the call may go on; else a failure asked for by a test, 401 without a live access
        /// token, 403 for a tenant that is not connected.
        /// </summary>
        private static IResult Guard(Store store, HttpRequest req)
        {
            // A failure queued by a test is answered before any token or tenant check, so it fires
            // even for a call that would have got 401 or 403; Xero has no such switch.
            var failure = store.TakeFailure(Service);
            if (failure != null)
            {
                return Store.Json(failure.Value, new JsonObject { ["Title"] = "Failure asked for by the test", ["Status"] = failure.Value });
            }
            if (!store.IsAuthorized(Service, req))
            {
                return Unauthorized();
            }
            lock (store.Gate)
            {
                var tenant = req.Headers["xero-tenant-id"].ToString();
                if (Store.Find(Store.List(store.Section(Service), "tenants"), "tenantId", tenant) == null)
                {
                    return Store.Json(403, new JsonObject { ["Type"] = null, ["Title"] = "Forbidden", ["Status"] = 403, ["Detail"] = "AuthenticationUnsuccessful" });
                }
            }
            return null;
        }

        private static string Date(DateTime utc)
        {
            return "/Date(" + new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture) + "+0000)/";
        }

        private static DateTime Updated(Store store, JsonObject item)
        {
            var match = Regex.Match(Store.Text(item["UpdatedDateUTC"]) ?? "", @"/Date\((\d+)");
            return match.Success ? DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(match.Groups[1].Value)).UtcDateTime : store.StartedUtc;
        }

        private static IResult Envelope(string collection, JsonArray items)
        {
            return Store.Json(200, new JsonObject
            {
                [collection] = items,
            });
        }

        private static string Name(string collection)
        {
            return Collections.FirstOrDefault(c => string.Equals(c, collection, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Lists a collection; with If-Modified-Since only what changed after it. Rows of the data
        /// file count as changed when the server started.
        /// </summary>
        private static IResult List(Store store, HttpRequest req, string collection)
        {
            // Query parameters such as where, order and page, which Xero applies to these lists,
            // are ignored here: every row of the collection comes back in one answer.
            var name = Name(collection);
            if (name == null)
            {
                return Results.NotFound("The resource you're looking for cannot be found");
            }
            DateTime? since = null;
            if (DateTime.TryParse(req.Headers.IfModifiedSince.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var parsed))
            {
                since = parsed;
            }
            lock (store.Gate)
            {
                var rows = Store.List(store.Section(Service), name).OfType<JsonObject>()
                    .Where(r => since == null || Updated(store, r) > since.Value)
                    .Select(r => r.DeepClone());
                return Envelope(name, new JsonArray(rows.ToArray()));
            }
        }

        /// <summary>
        /// The validation error body: {"ErrorNumber":10,"Type":"ValidationException","Message",
        /// "Elements":[{...,"ValidationErrors":[{"Message"}]}]}.
        /// </summary>
        private static IResult ValidationError(JsonObject element, IEnumerable<string> messages)
        {
            var copy = (JsonObject)element.DeepClone();
            copy["ValidationErrors"] = new JsonArray(messages.Select(m => (JsonNode)new JsonObject { ["Message"] = m }).ToArray());
            return Store.Json(400, new JsonObject
            {
                ["ErrorNumber"] = 10,
                ["Type"] = "ValidationException",
                ["Message"] = "A validation exception occurred",
                ["Elements"] = new JsonArray(copy),
            });
        }

        /// <summary>
        /// Creates bills and credit notes ({"Invoices":[...]} / {"CreditNotes":[...]}). A contact given
        /// by name is found or created, as the service does.
        /// </summary>
        private static IResult Create(Store store, string collection, JsonNode body)
        {
            var name = Name(collection);
            if (name != "Invoices" && name != "CreditNotes")
            {
                return Results.NotFound("The resource you're looking for cannot be found");
            }
            var items = ((JsonArray)body[name]).OfType<JsonObject>().ToList();
            lock (store.Gate)
            {
                var xero = store.Section(Service);
                var created = new JsonArray();
                foreach (var source in items)
                {
                    var item = (JsonObject)source.DeepClone();
                    var errors = Check(xero, name, item);
                    if (errors.Count > 0)
                    {
                        return ValidationError(source, errors);
                    }
                    var contacts = Store.List(xero, "Contacts");
                    var contact = Store.Find(contacts, "Name", Store.Text(item["Contact"]["Name"]));
                    if (contact == null)
                    {
                        contact = new JsonObject
                        {
                            ["ContactID"] = Guid.NewGuid().ToString(),
                            ["Name"] = Store.Text(item["Contact"]["Name"]),
                            ["UpdatedDateUTC"] = Date(DateTime.UtcNow),
                        };
                        contacts.Add(contact);
                    }
                    item["Contact"] = new JsonObject { ["ContactID"] = contact["ContactID"]?.DeepClone(), ["Name"] = contact["Name"]?.DeepClone() };
                    // Only the new id and the trimmed Contact are added, while Xero also works out
                    // totals, a status and UpdatedDateUTC; lacking UpdatedDateUTC, a created bill
                    // counts in List as changed at server start, so an If-Modified-Since later
                    // than that leaves it out.
                    item[name == "Invoices" ? "InvoiceID" : "CreditNoteID"] = Guid.NewGuid().ToString();
                    Store.List(xero, name).Add(item);
                    created.Add(item.DeepClone());
                }
                return Envelope(name, created);
            }
        }

        private static List<string> Check(JsonObject xero, string name, JsonObject item)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(Store.Text(item["Contact"]["Name"])))
            {
                errors.Add("A Contact must be specified for this type of transaction");
            }
            var accounts = Store.List(xero, "Accounts");
            foreach (var line in ((JsonArray)item["LineItems"]).OfType<JsonObject>())
            {
                var code = Store.Text(line["AccountCode"]);
                var id = Store.Text(line["AccountID"]);
                if (code != null ? Store.Find(accounts, "Code", code) == null : Store.Find(accounts, "AccountID", id) == null)
                {
                    errors.Add("Account code '" + (code ?? id) + "' is not a valid code for this document.");
                }
            }
            return errors;
        }

        /// <summary>
        /// Attaches the request body as a file of an existing bill or credit note.
        /// </summary>
        private static IResult Attach(Store store, string collection, string id, string fileName)
        {
            // The request body is never read, so no file content is kept, and the answer lacks the
            // Url, MimeType and ContentLength that Xero returns for an attachment.
            var name = Name(collection);
            lock (store.Gate)
            {
                var xero = store.Section(Service);
                var idField = name == "Invoices" ? "InvoiceID" : "CreditNoteID";
                if (Store.Find(Store.List(xero, name), idField, id) == null)
                {
                    return Results.NotFound("The resource you're looking for cannot be found");
                }
                var attachment = new JsonObject
                {
                    ["AttachmentID"] = Guid.NewGuid().ToString(),
                    ["FileName"] = fileName,
                    ["ParentID"] = id,
                };
                Store.List(xero, "Attachments").Add(attachment);
                return Envelope("Attachments", new JsonArray(attachment.DeepClone()));
            }
        }
    }
}
