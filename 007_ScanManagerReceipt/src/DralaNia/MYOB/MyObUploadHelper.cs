/*
 * Wraps the accounting service's REST API for a receipt-scanning app. It signs a user in through a
 * browser-based authorization-code flow and exchanges or refreshes OAuth tokens. It lists company
 * files from two back ends, one answering in lowercase JSON under the "v0" header and one in
 * PascalCase under "v2". It fetches suppliers and accounts, creates suppliers, and posts receipts
 * as bills or spend-money transactions. Instance methods rely on the token, company URI, optional
 * company-file credentials and back-end flag given to the five-argument constructor. Each public
 * lookup or upload first checks isOldEssentials and, when it is set, hands off to the matching
 * "Old" method. Every call builds a fresh HttpClient with the right headers through a private
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Security.Cryptography;
using ScanManagerReceipt.MYOB;
using ReceiptDB.Model;
using MYOBUtility;

namespace DralaNia.MYOB
{
    /// <summary>
    /// Holds one company file's connection settings and turns ReceiptInfo records into API
    /// payloads. The static members work without an instance and handle tokens and company
    /// discovery.
    /// </summary>
    public class MyObUploadHelper
    {
        /// <summary>
        /// These five fields are set only by the five-argument constructor and are read by
        /// CreateHttpClient and CreateV1Client for every request. isOldEssentials picks both the
        /// endpoint shapes and the API version header.
        /// </summary>
        private readonly string accessToken;
        private readonly string companyURI;
        private readonly string userName;
        private readonly string password;
        private readonly bool isOldEssentials;

        /// <summary>
        /// companyURI is the base that every instance request appends a path to, such as
        /// "/Contact/Supplier". An empty or null userName means no company-file credential header
        /// is sent.
        /// </summary>
        public MyObUploadHelper(string accessToken, string companyURI, string userName, string password, bool OldEssentials)
        {
            this.accessToken = accessToken;
            this.companyURI = companyURI;
            this.userName = userName;
            this.password = password;
            isOldEssentials = OldEssentials;
        }

        /// <summary>
        /// Leaves all fields at their defaults: null strings and isOldEssentials false. This is
        /// enough for Authenticate, but the list and upload methods would build URLs from a null
        /// companyURI.
        /// </summary>
        public MyObUploadHelper()
        {
        }

        #region Base64 Encoding for UserName and Password
        /// <summary>
        /// Encodes the UTF-8 bytes of the text as standard Base64. For example, "a:b" becomes the
        /// bytes 61 3A 62, which encode to "YTpi". It is used for the Basic client header and the
        /// company-file credential header.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        #endregion

        #region for Old MYOB Essentials
        /// <summary>
        /// One supplier as the lookups return it: a display name used for exact string matching
        /// against a receipt's Vendor, and the UID the API needs.
        /// </summary>
        public class SupplierInfo
        {
            public string supplierName { get; set; }
            public string supplierUID { get; set; }
        }
        /// <summary>
        /// One account that has a tax code. The bank fields are filled only for banking or
        /// credit-card accounts, so UploadSpendMoneyCreateJson can match a payment account by
        /// bankaccountName. accountTaxCode holds the tax code's UID, while taxName holds its short
        /// code, for example "GST".
        /// </summary>
        public class AccountInfo
        {
            public string accountName { get; set; }
            public string accountUID { get; set; }
            public string bankaccountName { get; set; }
            public string bankaccountUID { get; set; }
            public string taxName { get; set; }
            public string accountTaxCode { get; set; }
        }
        /// <summary>
        /// One company file from GetCompanyInfoAsync. IsOldEssentials records which listing it came
        /// from, and Status is filled only for entries from the older listing.
        /// </summary>
        public class CompanyInfo
        {
            public string CompanyName { get; set; }
            public string CompanyURL { get; set; }
            public bool IsOldEssentials { get; set; }
            public string Status { get; set; }
        }

        /// <summary>
        /// Lists suppliers from the older back end's lowercase JSON. Any non-success status throws
        /// HttpRequestException from EnsureSuccessStatusCode, so the caller gets no partial list.
        /// </summary>
        public async Task<List<SupplierInfo>> GetVendorListAsyncOld()
        {
            List<SupplierInfo> supplierInfoList = new List<SupplierInfo>();
            using (HttpClient client = CreateHttpClient())
            {
                string baseUrl1 = companyURI + "/contacts?type=Supplier";
                using (HttpResponseMessage response = await client.GetAsync(baseUrl1))
                {
                    response.EnsureSuccessStatusCode();
                    string json1 = await response.Content.ReadAsStringAsync();

                    JObject jsonData1 = JObject.Parse(json1);
                    // The body must be an object with an "items" array. Each contact takes a
                    // person-style name if it has one, otherwise its business name, and is skipped
                    // when it has neither.
                    foreach (JToken item in (JArray)jsonData1["items"])
                    {

                        SupplierInfo supplierInfo = new SupplierInfo();

                        var checkname = item["name"];
                        // A person's name is built as "first last". When lastName is absent the
                        // result keeps a trailing space, and that name must then match a receipt's
                        // Vendor exactly.
                        if (!string.IsNullOrEmpty(item["firstName"]?.ToString()))
                        {
                            supplierInfo.supplierName = item["firstName"]?.ToString() + " " + item["lastName"]?.ToString();
                            supplierInfo.supplierUID = item["uid"]?.ToString();
                        }
                        else if (checkname!=null){
                            supplierInfo.supplierName = item["name"]?.ToString();
                            supplierInfo.supplierUID = item["uid"]?.ToString();
                        }
                        else
                            continue;
                        supplierInfoList.Add(supplierInfo);

                    }
                }
            }

            return supplierInfoList;
        }

        /// <summary>
        /// Returns the supplier list for whichever back end this instance targets. Both upload
        /// paths call it before and after auto-creating a supplier.
        /// </summary>
        public async Task<List<SupplierInfo>> GetVendorListAsync()
        {

            // Older-back-end instances are routed here, so callers never need to choose the
            // endpoint themselves.
            if (isOldEssentials)
            {
                return await this.GetVendorListAsyncOld();
            }

            List<SupplierInfo> supplierInfoList = new List<SupplierInfo>();
            using (HttpClient client = CreateHttpClient())
            {
                string baseUrl1 = companyURI + "/Contact/Supplier";
                using (HttpResponseMessage response = await client.GetAsync(baseUrl1))
                {
                    response.EnsureSuccessStatusCode();
                    string json1 = await response.Content.ReadAsStringAsync();

                    JObject jsonData1 = JObject.Parse(json1);
                    foreach (JToken item in (JArray)jsonData1["Items"])
                    {

                        SupplierInfo supplierInfo = new SupplierInfo();

                        var checkname = item["CompanyName"];
                        // Unlike the older variant, this branch checks only that the FirstName key
                        // exists, so a present but empty FirstName still wins over CompanyName and
                        // yields a name such as " Smith".
                        if (item["FirstName"] != null)
                        {
                            supplierInfo.supplierName = item["FirstName"]?.ToString() + " " + item["LastName"]?.ToString();
                            supplierInfo.supplierUID = item["UID"]?.ToString();
                        }
                        else if (checkname != null)
                        {
                            supplierInfo.supplierName = item["CompanyName"]?.ToString();
                            supplierInfo.supplierUID = item["UID"]?.ToString();
                        }
                        else
                            continue;
                        supplierInfoList.Add(supplierInfo);

                    }
                }
            }

            return supplierInfoList;
        }

        /// <summary>
        /// Lists general-ledger accounts from the older back end. Accounts whose taxType has no
        /// child values or no uid are left out, so every returned entry carries a tax code UID.
        /// </summary>
        public async Task<List<AccountInfo>> GetAccountListListAsyncOld()
        {
            List<AccountInfo> accountInfoList = new List<AccountInfo>();
            using (HttpClient client = CreateHttpClient())
            {
                string baseUrl1 = companyURI + "/generalledger/accounts";
                using (HttpResponseMessage response = await client.GetAsync(baseUrl1))
                {
                    response.EnsureSuccessStatusCode();
                    string json1 = await response.Content.ReadAsStringAsync();

                    JObject jsonData1 = JObject.Parse(json1);
                    foreach (JToken item in (JArray)jsonData1["items"])
                    {

                        AccountInfo accountInfo = new AccountInfo();

                        var checktaxType = item["taxType"];
                        // HasValues is false for an empty object or an empty array, which excludes
                        // accounts with no tax type before any uid lookup is tried.
                        if (checktaxType.HasValues)
                        {
                            var tempvalue = checktaxType["uid"];
                            if (tempvalue != null)
                            {
                                accountInfo.accountName = item["name"]?.ToString();
                                accountInfo.accountUID = item["uid"]?.ToString();
                                accountInfo.accountTaxCode = tempvalue.ToString();
                                accountInfo.taxName = item["taxType"]["code"]?.ToString();
                                // Only accounts whose type name is exactly "Banking" or "Credit
                                // Card" get the bank fields. Only these can later be matched as a
                                // spend-money payment account.
                                if (item["type"]["name"]?.ToString() == "Banking" || item["type"]["name"]?.ToString() == "Credit Card")
                                {
                                    accountInfo.bankaccountName = item["name"]?.ToString();
                                    accountInfo.bankaccountUID = item["uid"]?.ToString();
                                }
                                accountInfoList.Add(accountInfo);
                            }
                        }


                    }
                }
            }

            return accountInfoList;
        }

        /// <summary>
        /// Returns the account list for this instance's back end. Bill and spend-money uploads use
        /// it to turn the receipt's category and payment account names into UIDs.
        /// </summary>
        public async Task<List<AccountInfo>> GetAccountListListAsync()
        {
            if (isOldEssentials)
            {
                return await this.GetAccountListListAsyncOld();
            }

            List<AccountInfo> accountInfoList = new List<AccountInfo>();
            using (HttpClient client = CreateHttpClient())
            {
                string baseUrl1 = companyURI + "/GeneralLedger/Account";
                using (HttpResponseMessage response = await client.GetAsync(baseUrl1))
                {
                    response.EnsureSuccessStatusCode();
                    string json1 = await response.Content.ReadAsStringAsync();

                    JObject jsonData1 = JObject.Parse(json1);
                    foreach (JToken item in (JArray)jsonData1["Items"])
                    {

                        AccountInfo accountInfo = new AccountInfo();

                        // An account is kept only when TaxCode has child values including a UID.
                        // For example, an account whose TaxCode is an object with UID and Code is
                        // kept, while one with an empty TaxCode is dropped.
                        if (item["TaxCode"].HasValues && item["TaxCode"]["UID"] != null)
                        {
                                accountInfo.accountName = item["Name"]?.ToString();
                                accountInfo.accountUID = item["UID"]?.ToString();
                                accountInfo.accountTaxCode = item["TaxCode"]["UID"]?.ToString();
                                accountInfo.taxName = item["TaxCode"]["Code"]?.ToString();
                                // Here the type is a plain string, and only the values "Bank" and
                                // "CreditCard" mark an account usable as a bank account.
                                if (item["Type"]?.ToString() == "Bank" || item["Type"]?.ToString() == "CreditCard")
                                {
                                    accountInfo.bankaccountName = item["Name"]?.ToString();
                                    accountInfo.bankaccountUID = item["UID"]?.ToString();
                                }
                                accountInfoList.Add(accountInfo);
                            
                        }


                    }
                }
            }

            return accountInfoList;
        }

        /// <summary>
        /// Collects company files from both back ends into one list using only an access token.
        /// Each listing runs in its own try block, so if one request or parse fails the entries
        /// from the other are still returned. The result is empty when both fail.
        /// </summary>
        public static async Task<List<CompanyInfo>> GetCompanyInfoAsync(string accessToken)
        {
            List<CompanyInfo> companyList = new List<CompanyInfo>();

            // This first listing expects a bare JSON array and sends the "v2" version header. Its
            // entries are marked IsOldEssentials false.
            try
            {
                using (HttpClient newEssentialsClient = new HttpClient())
                {
                    newEssentialsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    newEssentialsClient.DefaultRequestHeaders.Add("x-myobapi-key", Setting.kClientID);
                    newEssentialsClient.DefaultRequestHeaders.Add("x-myobapi-version", "v2");

                    string baseUrl = Setting.kApiBaseURL + "/accountright";
                    using (HttpResponseMessage response = await newEssentialsClient.GetAsync(baseUrl))
                    {
                        response.EnsureSuccessStatusCode();
                        string json = await response.Content.ReadAsStringAsync();

                        JArray jsonData = JArray.Parse(json);
                        foreach (JToken item in jsonData)
                        {
                            var newComp = new CompanyInfo
                            {
                                CompanyName = item["Name"]?.ToString(),
                                CompanyURL = item["Uri"]?.ToString(),
                                IsOldEssentials = false
                            };

                            // Entries lacking either a name or a URI are skipped, because the URI
                            // becomes companyURI for later instances.
                            if (newComp.CompanyName != null && newComp.CompanyURL != null)
                            {
                                companyList.Add(newComp);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            // This second listing uses the "v0" header and expects an object whose "items" array
            // holds the businesses. Its entries are marked IsOldEssentials true.
            try
            {
                using (HttpClient oldEssentialsClient = new HttpClient())
                {
                    oldEssentialsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    oldEssentialsClient.DefaultRequestHeaders.Add("x-myobapi-key", Setting.kClientID);
                    oldEssentialsClient.DefaultRequestHeaders.Add("x-myobapi-version", "v0");

                    string baseUrl = Setting.kApiBaseURL + "/au/essentials/businesses";
                    using (HttpResponseMessage response = await oldEssentialsClient.GetAsync(baseUrl))
                    {
                        response.EnsureSuccessStatusCode();
                        string json = await response.Content.ReadAsStringAsync();

                        // If "items" is missing or not an array, jsonArray is null and the loop
                        // throws. The empty catch below swallows that, and only this listing's
                        // entries are lost.
                        JArray jsonArray = JObject.Parse(json).GetValue("items") as JArray;
                        foreach (JToken item in jsonArray)
                        {
                            var newComp = new CompanyInfo
                            {
                                CompanyName = item["name"]?.ToString(),
                                CompanyURL = item["uri"]?.ToString(),
                                Status = item["status"]?.ToString(),
                                IsOldEssentials = true
                            };

                            // Businesses whose status is exactly "CANCELLED" are excluded. A
                            // missing status gives null, which is kept.
                            if (newComp.CompanyName != null && newComp.CompanyURL != null && newComp.Status != "CANCELLED")
                            {
                                companyList.Add(newComp);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            // Order is preserved: entries from the first listing come before those from the
            // second, each in the order the server sent them.
            return companyList;
        }

        /// <summary>
        /// Exchanges a refresh token for a new access and refresh token pair at
        /// Setting.kBearerEndPoint. Both values must be present in the response, or GetValue
        /// returns null and ToString throws.
        /// </summary>
        public static async Task<OAuth2Info> RefreshAccessToken(string refreshToken)
        {
            string accessToken = string.Empty;
            using (HttpClient client = new HttpClient())
            {
                // The client id and secret go both in a Basic authorization header, as Base64 of
                // "id:secret", and in the form body below.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Base64Encode(Setting.kClientID + ":" + Setting.kClientSecret));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var dict = new Dictionary<string, string>();
                dict.Add("client_id", Setting.kClientID);
                dict.Add("client_secret", Setting.kClientSecret);
                dict.Add("grant_type", "refresh_token");
                dict.Add("refresh_token", refreshToken);
                var req = new FormUrlEncodedContent(dict);
                using (HttpResponseMessage response = await client.PostAsync(Setting.kBearerEndPoint, req))
                {
                    // The body is read before the status check. A failure still throws
                    // HttpRequestException without carrying this text.
                    var responsestring=await response.Content.ReadAsStringAsync();
                    response.EnsureSuccessStatusCode();
                    JObject tokens = JObject.Parse(responsestring);
                    accessToken = tokens.GetValue("access_token").ToString();
                    string refreshRoken = tokens.GetValue("refresh_token").ToString();
                    return new OAuth2Info
                    {
                        AccessToken = accessToken,
                        RefreshToken = refreshRoken
                    };
                }
            }
        }

        /// <summary>
        /// Probes a company file's "/CurrentUser" endpoint with the given token and optional
        /// company-file credentials. It returns false only when the server answers 401. Any other
        /// status, successful or not, gives true, and a network failure in GetAsync propagates as
        /// an exception.
        /// </summary>
        public static async Task<bool> CanAccessPreviousCftoken(string accessToken, string companyUri, string userName, string password)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                // As in CreateHttpClient, the credential header is Base64 of "userName:password"
                // and is sent only for a non-empty user name.
                if (!String.IsNullOrEmpty(userName))
                {
                    string nameColonPwd = userName + ":" + password;
                    client.DefaultRequestHeaders.Add("x-myobapi-cftoken", Base64Encode(nameColonPwd));
                }
                client.DefaultRequestHeaders.Add("x-myobapi-key", Setting.kClientID);
                client.DefaultRequestHeaders.Add("x-myobapi-version", "v2");
                string companyURL = companyUri + "/CurrentUser";
                using (HttpResponseMessage response = await client.GetAsync(companyURL))
                {
                    try
                    {
                        response.EnsureSuccessStatusCode();
                    }
                    catch(Exception)
                    {
                        // A non-401 failure falls through the catch without returning, so
                        // execution reaches the final return true.
                        if ((int)response.StatusCode == 401) // Unauthorized response code
                        {
                            // Does not have CFToken access to this company file
                            return false;
                        }
                    }
                }
            }

            // Assume true if any other response codes
            return true;
        }

        /// <summary>
        /// Completes the authorization-code flow by posting the code to the token endpoint. It
        /// returns both tokens, and a non-success status throws before the body is parsed.
        /// </summary>
        public static async Task<OAuth2Info> GetAccessToken(string authorizationCode)
        {
            string accessToken = string.Empty;
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Base64Encode(Setting.kClientID + ":" + Setting.kClientSecret));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var dict = new Dictionary<string, string>();
                dict.Add("client_id", Setting.kClientID);
                dict.Add("client_secret", Setting.kClientSecret);
                dict.Add("grant_type", "authorization_code");
                dict.Add("code", authorizationCode);
                // The redirect_uri must equal the one used when the browser was sent to authorize.
                // StartHttpListner stores it into Setting.kRedirectURI, so Authenticate must start
                // the listener before this call.
                dict.Add("redirect_uri", Setting.kRedirectURI);
                var req = new FormUrlEncodedContent(dict);
                using (HttpResponseMessage response = await client.PostAsync(Setting.kBearerEndPoint, req))
                {
                    response.EnsureSuccessStatusCode();
                    JObject tokens = JObject.Parse(await response.Content.ReadAsStringAsync());
                    accessToken = tokens.GetValue("access_token").ToString();
                    string refreshRoken = tokens.GetValue("refresh_token").ToString();
                    return new OAuth2Info {
                        AccessToken = accessToken,
                        RefreshToken = refreshRoken
                    };
                }
            }
        }

        /// <summary>
        /// Creates a supplier on the older back end by posting only its name to "/contacts". It
        /// returns the new contact's "uid" from the response, so the caller can use it without
        /// reloading the list.
        /// </summary>
        public async Task<string> CreateSupplierOld(string supplier)
        {
            SupplierForOldEssentials contact = new SupplierForOldEssentials
            {
                name = supplier
            };
            var myobJson = JsonConvert.SerializeObject(contact);
            using (var content = new StringContent(myobJson, Encoding.UTF8, "application/json"))
            {
                // With an empty token nothing is posted and the method returns null.
                if (accessToken != String.Empty)
                {
                    using (var client = CreateHttpClient())
                    {
                        var url = companyURI + "/contacts";

                        using (var response = await client.PostAsync(url, content))
                        {
                            var answer = await response.Content.ReadAsStringAsync();
                            try
                            {
                                response.EnsureSuccessStatusCode();
                                // On success the UID comes from the body. On a failure status, the
                                // HttpRequestException is swapped for MyObUploadException carrying
                                // the server's response text.
                                return JObject.Parse(answer)["uid"]?.ToString();
                            }
                            catch (HttpRequestException)
                            {
                                throw new MyObUploadException(answer);
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a supplier on the newer back end with buying tax and freight tax codes. It
        /// returns only true on success, so callers reload the supplier list to learn the new UID.
        /// </summary>
        public async Task<bool> CreateAutoSupplier(string supplier, List<AccountInfo> accountInfos)
        {
            CreateSupplierTaxCode UID = new CreateSupplierTaxCode();
            CreateSupplierFreightTaxCode TaxCodeUID = new CreateSupplierFreightTaxCode();

            // Picks the first account whose tax code short name is "GST" and uses its tax code UID
            // for both supplier tax fields.
            for (int i = 0; i < accountInfos.Count; i++)
            {
                if (accountInfos[i].taxName == "GST")
                {
                    UID.UID = accountInfos[i].accountTaxCode;  // From account list
                    TaxCodeUID.UID = accountInfos[i].accountTaxCode; // From account list
                    break;
                }
            }
            // With no GST account, the first account's tax code is used instead. This needs at
            // least one entry in accountInfos, or the index throws.
            if (UID.UID == null)
                UID.UID = accountInfos[0].accountTaxCode;

            if (TaxCodeUID.UID == null)
                TaxCodeUID.UID = accountInfos[0].accountTaxCode;
            // Both tax code objects are filled from the same value by this point, so the
            // supplier's purchase and freight tax codes always match.
            BuyingDetails buyingDetails = new BuyingDetails
            {
                taxCode = UID,
                FreightTaxCode = TaxCodeUID
            };
            var myob = new MyObForCreateSupplier
            {
                CompanyName = supplier,
                BuyingDetails = buyingDetails
            };
            var myobJson = JsonConvert.SerializeObject(myob);
            using (var content = new StringContent(myobJson, Encoding.UTF8, "application/json"))
            {
                if (accessToken != String.Empty)
                {
                    using (var client = CreateHttpClient())
                    {
                        var url = companyURI + "/Contact/Supplier";

                        using (var response = await client.PostAsync(url, content))
                        {
                            var answer = await response.Content.ReadAsStringAsync();
                            try
                            {
                                response.EnsureSuccessStatusCode();
                                return true;
                            }
                            catch (HttpRequestException)
                            {
                                throw new MyObUploadException(answer);
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the client used by every instance request except the older bill upload. It sends
        /// a Bearer token, the app key and a version header, "v0" for the older back end or "v2"
        /// otherwise. The company-file credential header is added only when userName is non-empty.
        /// The caller owns and disposes the client.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            var client = new HttpClient();
            if (!String.IsNullOrEmpty(userName))
            {
                string nameColonPwd = userName + ":" + password;
                client.DefaultRequestHeaders.Add("x-myobapi-cftoken", Base64Encode(nameColonPwd));
            }
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            client.DefaultRequestHeaders.Add("x-myobapi-key", Setting.kClientID);
            client.DefaultRequestHeaders.Add("x-myobapi-version", this.isOldEssentials ? "v0" : "v2");
            return client;
        }

        /// <summary>
        /// Same headers as CreateHttpClient, but it always sends version "v1" and asks for JSON:API
        /// responses. UploadBillOld posts to the bills endpoint with this client.
        /// </summary>
        private HttpClient CreateV1Client()
        {
            var client = new HttpClient();
            if (!String.IsNullOrEmpty(userName))
            {
                string nameColonPwd = userName + ":" + password;
                client.DefaultRequestHeaders.Add("x-myobapi-cftoken", Base64Encode(nameColonPwd));
            }
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            client.DefaultRequestHeaders.Add("x-myobapi-key", Setting.kClientID);
            client.DefaultRequestHeaders.Add("x-myobapi-version", "v1");
            // Accept is added by name here. A JSON:API error body can then be parsed into the
            // Root/Error types in UploadBillOld.
            client.DefaultRequestHeaders.Add("Accept", "application/vnd.api+json");
            return client;
        }

        /// <summary>
        /// Builds and posts a bill on the older back end. The account and supplier lists are
        /// fetched before the vendor check, so an empty Vendor still costs two requests before
        /// SupplierEmptyException. A missing supplier is created on the fly, and an unknown
        /// category throws AccountNotFoundException.
        /// </summary>
        public async Task<bool> CreateJsonAndUploadBillOld(ReceiptInfo receipt, string[] files = null)
        {
            List<AccountInfo> accountInfos = await GetAccountListListAsync();
            List<SupplierInfo> supplierInfos = await GetVendorListAsync();

            if (string.IsNullOrEmpty(receipt.Vendor))
                throw new SupplierEmptyException();

            IDReffernceForOldEssentials supplierIdRef = new IDReffernceForOldEssentials();
            // Matching is exact and case-sensitive on the display name built by
            // GetVendorListAsyncOld. "Acme" will not match "ACME", and a new supplier would be
            // created.
            var supplier = supplierInfos.FirstOrDefault(a => a.supplierName == receipt.Vendor);
            if (supplier == null)
            {
                supplierIdRef.id = await CreateSupplierOld(receipt.Vendor);
            }
            else
            {
                supplierIdRef.id = supplier.supplierUID;
            }

            // The receipt's Category must equal an account name returned by the lookup, which
            // holds only accounts with a tax code.
            var accountInfo = accountInfos.FirstOrDefault(a => a.accountName == receipt.Category);
            if (accountInfo == null)
                throw new AccountNotFoundException();


            // The bill holds a single line priced at the receipt total against the matched
            // account. Both the issue and due dates fall back to today when absent, formatted as
            // yyyy-MM-dd.
            var billRoot = new BillForOldMYOBEssentials
            {
                data = new BilldataForOldMYOBEssentials
                {
                    attributes = new BillAttributeForOldMYOBEssentials
                    {
                        supplierInvoiceNumber = receipt.InvoiceNo,
                        dateIssued = receipt.DateIssued?.ToString("yyyy-MM-dd") ?? DateTime.Today.ToString("yyyy-MM-dd"),
                        dateDue = receipt.DueDate?.ToString("yyyy-MM-dd") ?? DateTime.Today.ToString("yyyy-MM-dd"),
                        Supplier = supplierIdRef,
                        lineItems = new List<LineItemsForOldEssentials>{new LineItemsForOldEssentials
                        {
                            // The description is passed as-is, so a null or empty one is
                            // serialized unchanged here. This differs from the newer path, which
                            // turns an empty description into null.
                            description=receipt.Description,
                            unitPrice=receipt.Total,
                            account=new IDReffernceForOldEssentials
                            {
                                id=accountInfo.accountUID
                            }
                        }},
                        notes = receipt.Comments
                    }
                }

            };

            // UploadBillOld throws on failure with the first error detail from the server, so a
            // false result is never actually returned from here.
            return await UploadBillOld(billRoot, files);
        }
        #endregion for Old MYOB Essentials

        #region for MYOB AccountRight Relese 2016

        /// <summary>
        /// Turns a receipt into a service bill for the newer back end, or delegates to the older
        /// builder when isOldEssentials is set. The supplier is resolved by exact name and
        /// auto-created if absent. The category must resolve to an account, or
        /// AccountNotFoundException is thrown. Terms come from the date gap or the receipt's Terms
        /// value.
        /// </summary>
        public async Task<bool> UploadBillCreateJson(ReceiptInfo receipt, string[] files = null)
        {
            // Setting the flag means neither the lists nor the payload below are built on the
            // newer path.
            if (isOldEssentials)
            {
                return await this.CreateJsonAndUploadBillOld(receipt, files);
            }

            List<AccountInfo> accountInfos = await GetAccountListListAsync();
            List<SupplierInfo> supplierInfos = await GetVendorListAsync();

            if (string.IsNullOrEmpty(receipt.Vendor))
                throw new SupplierEmptyException();

            // The first supplier whose name equals Vendor supplies the UID. With duplicates, the
            // earliest one in the server's order wins.
            Supplier UID = new Supplier();
            for (int i = 0; i < supplierInfos.Count; i++)
            {
                if (receipt.Vendor == supplierInfos[i].supplierName)
                {
                    UID.UID = supplierInfos[i].supplierUID;
                    break;
                }
            }
            // Creation returns no UID, so the list is fetched again and searched by name. If the
            // new supplier still cannot be matched, UID stays null and the bill is posted with it.
            if (UID.UID == null)
            {
                //Auto Create Supplier
                await CreateAutoSupplier(receipt.Vendor, accountInfos);
                supplierInfos = await GetVendorListAsync();
                for (int i = 0; i < supplierInfos.Count; i++)
                {
                    if (receipt.Vendor == supplierInfos[i].supplierName)
                    {
                        UID.UID = supplierInfos[i].supplierUID;
                        break;
                    }
                }
            }

            // Tax code and freight tax code both come from the matched account's tax code. An
            // account's tax code therefore decides the whole bill's tax treatment.
            TaxCode TaxCodeUID = new TaxCode();
            Account AccountUID = new Account();
            FreightTaxCode FreightTaxCodeUID = new FreightTaxCode();
            for (int i = 0; i < accountInfos.Count; i++)
            {
                if (receipt.Category == accountInfos[i].accountName)
                {
                    TaxCodeUID.UID = accountInfos[i].accountTaxCode;  // From account list
                    AccountUID.UID = accountInfos[i].accountUID;  // From account list
                    FreightTaxCodeUID.UID = accountInfos[i].accountTaxCode; // From account list
                    break;
                }
            }
            if (AccountUID.UID == null)
                throw new AccountNotFoundException();

            // Payment terms are taken as a number of days. When both dates exist, the gap is used.
            // For example, issued 1st and due 31st of the same month gives TotalDays 30. Otherwise
            // the receipt's own Terms value is used.
            double? balanceDue;

            if (receipt.DueDate != null && receipt.DateIssued != null)
                balanceDue = (receipt.DueDate - receipt.DateIssued)?.TotalDays;
            else
                balanceDue = receipt.Terms;
              
            // The day count goes through its text form to become an int. For example, 30.0 prints
            // as "30" and parses to 30. A null count leaves terms null.
            Terms terms = balanceDue == null ? null : new Terms
            {
                BalanceDueDate = int.Parse(balanceDue.ToString())
            };
            // When the text of receipt.Terms is empty, terms is dropped even if a day count was
            // worked out from the two dates.
            if (string.IsNullOrEmpty(receipt.Terms.ToString()))
                terms = null;

            var line = new Line
            {
                Description = string.IsNullOrEmpty(receipt.Description) ? null : receipt.Description,
                Total = receipt.Total,
                TaxCode = TaxCodeUID,
                Account = AccountUID
            };
   
            var lines = new List<Line>();
            lines.Add(line);

            // Amounts are sent as tax inclusive, so the line Total is the receipt total with tax
            // included. The bill date falls back to today.
            var myob = new MyObForBill
            {
                Date = receipt.DateIssued?.ToString("yyyy-MM-dd") ?? DateTime.Today.ToString("yyyy-MM-dd"),
                SupplierInvoiceNumber = receipt.InvoiceNo,
                Supplier = UID,
                Lines = lines,
                Terms = terms,
                FreightTaxCode = FreightTaxCodeUID,
                Comment = receipt.Comments,
                IsTaxInclusive = true
            };

            return await UploadBill(myob, files);
        }

        /// <summary>
        /// Serializes the model and posts it as JSON:API to the older back end's bills endpoint
        /// with the v1 client. Any failure, including one before a response arrives, is rethrown as
        /// a plain Exception whose message is the first error "detail" in the body, or "error
        /// occured" when none is found.
        /// </summary>
        public async Task<bool> UploadBillOld(object model, string[] files = null)
        {
            string answer = "";
            try
            {
                var myobJson = JsonConvert.SerializeObject(model);
                using (var content = new StringContent(myobJson, Encoding.UTF8, "application/vnd.api+json"))
                {
                    using (var client = CreateV1Client())
                    {
                        var url = companyURI + "/purchases/bills";

                        using (var response = await client.PostAsync(url, content))
                        {
                            answer = await response.Content.ReadAsStringAsync();
                            response.EnsureSuccessStatusCode();
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // answer is still empty if the failure came before the response body was read.
                // Otherwise it holds the server's error document, shaped like Root.
                string exception = JsonConvert.DeserializeObject<Root>(answer)?.errors?.FirstOrDefault()?.detail;
                if (string.IsNullOrEmpty(exception))
                    exception = "error occured";
                throw new Exception(exception);
            }
        }

        /// <summary>
        /// Posts a service bill to the newer back end. It returns true only after a success status.
        /// Any exception is replaced by MyObUploadException carrying the response body, which is
        /// empty if no response was read.
        /// </summary>
        public async Task<bool> UploadBill(object model, string[] files = null)
        {
            string answer = "";
            try
            {
                var myobJson = JsonConvert.SerializeObject(model);
                using (var content = new StringContent(myobJson, Encoding.UTF8, "application/json"))
                {
                    using (var client = CreateHttpClient())
                    {
                        var url = companyURI + "/Purchase/Bill/Service";

                        using (var response = await client.PostAsync(url, content))
                        {
                            answer = await response.Content.ReadAsStringAsync();
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw new MyObUploadException(answer);
            }

            return true;
        }

        /// <summary>
        /// Records a receipt as a spend-money transaction paid from a bank or credit-card account.
        /// Both the category and payment account names are required. The contact is optional and is
        /// auto-created when named but unknown.
        /// </summary>
        public async Task<bool> UploadSpendMoneyCreateJson(ReceiptInfo receipt, string[] files = null)
        {
            List<AccountInfo> accountInfos = await GetAccountListListAsync();
            List<SupplierInfo> supplierInfos = await GetVendorListAsync();

            // The check comes after both lists are fetched. An empty PaymentAccount or Category
            // therefore still costs two requests before AccountEmptyException.
            if (string.IsNullOrEmpty(receipt.PaymentAccount) || string.IsNullOrEmpty(receipt.Category))
                throw new AccountEmptyException();

            Account accountUID = new Account();
            TaxCode TaxCodeUID = new TaxCode();
            for (int i = 0; i < accountInfos.Count; i++)
            {
                if (receipt.Category == accountInfos[i].accountName)
                {
                    accountUID.UID = accountInfos[i].accountUID;
                    TaxCodeUID.UID = accountInfos[i].accountTaxCode;
                    break;
                }
            }
            Account bankaccountUID = new Account();
            // The payment account is matched only against bankaccountName, which the account
            // lookups fill for bank and credit-card types. Naming an expense account here finds
            // nothing.
            for (int i = 0; i < accountInfos.Count; i++)
            {
                if (receipt.PaymentAccount == accountInfos[i].bankaccountName)
                {
                    bankaccountUID.UID = accountInfos[i].bankaccountUID;
                    break;
                }
            }

            // Lookup failures are reported by which of the two names failed. When both are
            // unknown, a single combined exception is thrown instead of the account one.
            if (accountUID.UID == null && bankaccountUID.UID == null)
                throw new BankAndAccountNotFoundException();
            else if (accountUID.UID == null)
                throw new AccountNotFoundException();
            else if (bankaccountUID.UID == null)
                throw new BankAccountNotFoundException();

            Contact contactUID = new Contact();
            for (int i = 0; i < supplierInfos.Count; i++)
            {
                if (receipt.Vendor == supplierInfos[i].supplierName)
                {
                    contactUID.UID = supplierInfos[i].supplierUID;
                    break;
                }
            }
            // An empty vendor is normalized to null and needs no supplier. A non-empty unknown
            // vendor is created, and the list is reloaded to find the new UID, because
            // CreateAutoSupplier returns only a bool.
            if (contactUID.UID == null)
            {
                if (String.IsNullOrEmpty(receipt.Vendor))
                    receipt.Vendor = null;
                else
                {
                    //Auto Create Supplier
                    await CreateAutoSupplier(receipt.Vendor, accountInfos);
                    supplierInfos = await GetVendorListAsync();
                    for (int i = 0; i < supplierInfos.Count; i++)
                    {
                        if (receipt.Vendor == supplierInfos[i].supplierName)
                        {
                            contactUID.UID = supplierInfos[i].supplierUID;
                            break;
                        }
                    }
                }

            }
            // With no vendor, the whole contact object is nulled rather than sent with a null UID.
            if (string.IsNullOrEmpty(receipt.Vendor))
                contactUID = null;

            // The amount goes as the text of the receipt total, and an empty description becomes
            // null so no memo is sent for the line.
            var line = new SpendMoneyLine
            {
                Account = accountUID,
                TaxCode = TaxCodeUID,
                Amount = receipt.Total.ToString(),
                Memo = string.IsNullOrEmpty(receipt.Description) ? null : receipt.Description
            };

            var lines = new List<SpendMoneyLine>();
            lines.Add(line);

            var myob = new MyObForSpendMoney
            {
                Date = receipt.DateIssued?.ToString("yyyy-MM-dd") ?? DateTime.Today.ToString("yyyy-MM-dd"),
                Contact = contactUID,
                Memo = string.IsNullOrEmpty(receipt.Comments) ? null : receipt.Comments,
                BankAccount = bankaccountUID,
                Lines = lines,
                IsTaxInclusive = true
            };

            return await UploadSpendMoney(myob, files);
        }

        /// <summary>
        /// Posts a spend-money transaction to the newer back end. A failure status becomes
        /// MyObUploadException carrying the server's response text, while network errors from
        /// PostAsync propagate unchanged.
        /// </summary>
        public async Task<bool> UploadSpendMoney(object model, string[] files = null)
        {
            var myobJson = JsonConvert.SerializeObject(model);
            using (var content = new StringContent(myobJson, Encoding.UTF8, "application/json"))
            {
                if (accessToken != String.Empty)
                {
                    using (var client = CreateHttpClient())
                    {
                        var url = companyURI + "/Banking/SpendMoneyTxn";

                        using (var response = await client.PostAsync(url, content))
                        {
                            var answer = await response.Content.ReadAsStringAsync();
                            try
                            {
                                response.EnsureSuccessStatusCode();
                            }
                            catch (Exception)
                            {
                                throw new MyObUploadException(answer);
                            }
                        }
                    }
                }
            }

            return true;
        }

        #endregion for AccountRight relese 2016

        #region OAuth
        /// <summary>
        /// Used both as the listener prefix, with a trailing slash added, and as the redirect
        /// parameter. The two must agree for the browser's redirect to reach the listener.
        /// </summary>
        private string RedirectUri = "http://localhost:24055/authorize";

        /// <summary>
        /// Runs the interactive sign-in. It starts a local listener, opens the system browser at
        /// the authorization page, waits for the single redirect, then exchanges the returned code
        /// for tokens. It returns null when the redirect carries an error or no code. Cancelling ct
        /// stops the listener and ends the wait with an exception. appKey and appSecret are not
        /// read; the client id and secret come from Setting.
        /// </summary>
        public async Task<OAuth2Info> Authenticate(string appKey, string appSecret, CancellationToken ct)
        {
            HttpListener http = null;
            try
            {
                http = StartHttpListner(ct);

                var code_verifier = randomDataBase64url(32);

                // The scope part contains a space, which is why the whole URL is percent-escaped
                // before it is opened.
                var authorizationUrl = Setting.kOuth2EndPoint + Setting.kClientID + "&redirect_uri=" + RedirectUri + "&response_type=code&scope=CompanyFile la.global";

                // The platform's Foundation and AppKit APIs escape the URL and hand it to the
                // default browser, so this method needs that platform's UI environment.
                var escapedUrl = (string)Foundation.NSUrlUtilities_NSString.CreateStringByAddingPercentEscapes(new Foundation.NSString(authorizationUrl), Foundation.NSStringEncoding.UTF8);
                AppKit.NSWorkspace.SharedWorkspace.OpenUrl(Foundation.NSUrl.FromString(escapedUrl));

                // Waits for exactly one incoming request, the browser's redirect. Any later
                // request is not served.
                var context = await http.GetContextAsync();
                // We only care about request content.
                var response = context.Response;

                // The browser gets a short page telling the user to return to the app, which
                // redirects elsewhere after five seconds.
                var responseString = string.Format(@"<html><head><meta http-equiv='refresh' content='5;url=https://myob.com'></head><body>Please return to the app.</body></html>");
                var buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
                response.ContentLength64 = buffer.Length;

                var responseOutput = response.OutputStream;
                // The write is not awaited. Its continuation closes the stream and stops the
                // listener once the page is sent, while this method reads the query string at the
                // same time.
                responseOutput.WriteAsync(buffer, 0, buffer.Length).ContinueWith(task =>
                {
                    responseOutput.Close();
                    http.Stop();
                    Console.WriteLine("HTTP server stopped.");
                });

                // The redirect's query carries either "error" or "code". Both are checked before
                // any token request is made.
                var queryParams = context.Request.QueryString;
                if (queryParams.Get("error") != null)
                {
                    return null;
                }
                var code = queryParams.Get("code");
                if (code == null)
                {
                    return null;
                }

                // GetAccessToken relies on Setting.kRedirectURI, which StartHttpListner set to
                // this instance's redirect URI.
                var tokens = await GetAccessToken(code);
                return tokens;
            }
            finally
            {
                // Closing may race with the continuation above that stops the listener, so any
                // exception from Close is ignored.
                try
                {
                    http?.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Fills length bytes from the cryptographic random generator and returns them
        /// base64url-encoded. For example, 32 bytes give 44 Base64 characters with one "=", so 43
        /// characters remain.
        /// </summary>
        public static string randomDataBase64url(uint length)
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                var bytes = new byte[length];
                rng.GetBytes(bytes);
                return base64urlencodeNoPadding(bytes);
            }
        }


        /// <summary>
        /// Makes Base64 URL-safe and unpadded. For example, bytes FB FF encode to "+/8=", which
        /// becomes "-_8".
        /// </summary>
        public static string base64urlencodeNoPadding(byte[] buffer)
        {
            var base64 = Convert.ToBase64String(buffer);
            // Convert Base64 to Base64URL by replacing “+” with “-“ and “/” with “_”
            base64 = base64.Replace("+", "-");
            base64 = base64.Replace("/", "_");
            // Strip padding.
            base64 = base64.Replace("=", "");

            return base64;
        }

        /// <summary>
        /// Starts a listener on RedirectUri and ties its shutdown to ct. It records RedirectUri as
        /// the app-wide redirect for the token exchange. Any failure while starting is swallowed
        /// and reported as MyObUploadException without a message.
        /// </summary>
        private HttpListener StartHttpListner(CancellationToken ct)
        {
            try
            {
                var http = new HttpListener();
                // Listener prefixes must end with "/", hence the slash added to the stored URI.
                http.Prefixes.Add(RedirectUri + "/");
                http.Start();

                /// Ensure that the http server is stopped when the operation is cancelled.
                ct.Register(() =>
                {
                    http.Stop();
                });

                // This side effect is what makes GetAccessToken send the matching redirect_uri, so
                // the listener must be started first.
                Setting.kRedirectURI = RedirectUri;

                /// Return the server so the caller can wait for the response or stop it at will.
                return http;
            }
            catch { }
            // Reached only when the try block threw, since success returns from inside it.
            throw new MyObUploadException();
        }
        #endregion
        /// <summary>
        /// Holds the "pointer" of an error's source in the JSON:API error body that UploadBillOld
        /// parses.
        /// </summary>
        public class Source
        {
            public string pointer { get; set; }
        }

        public class Error
        {
            public string detail { get; set; }
            public Source source { get; set; }
        }

        /// <summary>
        /// The top-level error document. UploadBillOld reads only the first entry's detail as its
        /// exception message.
        /// </summary>
        public class Root
        {
            public List<Error> errors { get; set; }
        }
    }
}
