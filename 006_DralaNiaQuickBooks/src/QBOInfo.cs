/*
 * Turns JSON records into small typed objects with a name and an integer id. QBInfo is the base:
 * each subclass overrides FromJsonObject2 to read its own record layout and DataName to report the
 * record kind, and the base versions of both return null. FromJsonObject2 does not fill the
 * instance it is called on; it builds and returns a new object, so any instance of the subclass,
 * even an empty one, can do the parsing. Most parsers return null when a field cannot be read, so
 * callers must expect null results.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace DralaNia.QuickBooks
{
    public class QBInfo
    {
        public string Name { get; set; }
        public int Id { get; set; }

        /// <summary>
        /// Returns object rather than QBInfo, so callers cast the result. The base returns null for
        /// any input.
        /// </summary>
        public virtual object FromJsonObject2(JObject jsonAnonymousObj)
        {
            return null;
        }

        public virtual string DataName { get { return null; } }
    }

    /// <summary>
    /// Account Info
    /// </summary>
    public class AccountInfo : QBInfo
    {
        /// <summary>
        /// Id is required: int.Parse throws on a missing, non-numeric or out-of-range Id, and the
        /// catch turns that into a null result instead of an exception.
        /// </summary>
        public override object FromJsonObject2(JObject jsonAnonymousObj)
        {
            try
            {
                // ParentId comes from the nested value of ParentRef and stays null when the record
                // has no ParentRef. For example, ParentRef with value 12 gives ParentId 12.
                return new AccountInfo
                {
                    Name = jsonAnonymousObj.GetValue("Name")?.ToString(),
                    Id = int.Parse(jsonAnonymousObj.GetValue("Id")?.ToString()),
                    AccountType = jsonAnonymousObj.GetValue("AccountType")?.ToString(),
                    AccountSubType = jsonAnonymousObj.GetValue("AccountSubType")?.ToString(),
                    ParentId = jsonAnonymousObj.GetValue("ParentRef")?.Value<long>("value"),
                    FullyQualifiedName = jsonAnonymousObj.GetValue("FullyQualifiedName")?.ToString()
                };
            }
            catch
            {
                return null;
            }
        }

        public override string DataName { get { return "Account"; } }

        public string AccountType { get; set; }
        public string AccountSubType { get; set; }
        public long? ParentId { get; set; }
        public string FullyQualifiedName { get; set; }
    }

    /// <summary>
    /// Customer Info
    /// </summary>
    public class CustomerInfo : QBInfo
    {
        public override object FromJsonObject2(JObject jsonAnonymousObj)
        {
            try
            {
                // The name comes from DisplayName, not Name as in AccountInfo.
                return new CustomerInfo
                {
                    Name = jsonAnonymousObj.GetValue("DisplayName")?.ToString(),
                    Id = int.Parse(jsonAnonymousObj.GetValue("Id")?.ToString())
                };
            }
            catch
            {
                return null;
            }
        }
        public override string DataName { get { return "Customer"; } }
    }

    /// <summary>
    /// Vendor info
    /// </summary>
    public class VendorInfo : QBInfo
    {
        public override object FromJsonObject2(JObject jsonAnonymousObj)
        {
            try
            {
                // Vendors, like customers, take their name from DisplayName. A bad Id is caught
                // and gives null.
                return new VendorInfo
                {
                    Name = jsonAnonymousObj.GetValue("DisplayName")?.ToString(),
                    Id = int.Parse(jsonAnonymousObj.GetValue("Id")?.ToString())
                };
            }
            catch
            {
                return null;
            }
        }
        public override string DataName { get { return "Vendor"; } }
    }

    /// <summary>
    /// Terms info
    /// </summary>
    public class TermsInfo : QBInfo
    {
        public override object FromJsonObject2(JObject jsonAnonymousObj)
        {
            try
            {
                // DueDays is parsed before Id and is required too. A record with no DueDays makes
                // int.Parse throw, and the catch returns null, just as for a malformed record.
                return new TermsInfo
                {
                    Name = jsonAnonymousObj.GetValue("Name")?.ToString(),
                    DueDays = int.Parse(jsonAnonymousObj.GetValue("DueDays")?.ToString()),
                    Id = int.Parse(jsonAnonymousObj.GetValue("Id")?.ToString())
                };
            }
            catch
            {
                return null;
            }
        }
        public override string DataName { get { return "Term"; } }
        public int DueDays { get; set; }
    }

    public class PaymentMethodInfo : QBInfo
    {
        public override object FromJsonObject2(JObject jsonAnonymousObj)
        {
            // There is no try/catch here, so a missing or non-numeric Id throws out of this method
            // instead of giving null.
            return new PaymentMethodInfo
            {
                Name = jsonAnonymousObj.GetValue("Name")?.ToString(),
                Id = int.Parse(jsonAnonymousObj.GetValue("Id")?.ToString())
            };
        }
        public override string DataName { get { return "PaymentMethod"; } }
    }

    /// <summary>
    /// Sales tax
    /// </summary>
    public class SalesTaxInfo : QBInfo
    {
        public override object FromJsonObject2(JObject jsonAnonymousObj)
        {
            // The test passes when SalesTaxRateList exists and TaxRateDetail either has entries or
            // is absent, because a null HasValues is not equal to false. An empty TaxRateDetail
            // fails the test, and the method returns null.
            if (jsonAnonymousObj.GetValue("SalesTaxRateList") != null &&
                jsonAnonymousObj.GetValue("SalesTaxRateList")?["TaxRateDetail"]?.HasValues != false)
            {
                var rateIdList = new List<string>();
                // When TaxRateDetail is absent, Count() yields null, the comparison is false, and
                // the list stays empty. With two entries the loop runs for i 0 and 1, walking the
                // path again on each pass.
                for (var i = 0; i < jsonAnonymousObj.GetValue("SalesTaxRateList")?["TaxRateDetail"]?.Count(); ++i)
                {
                    // Collects each entry's TaxRateRef value as a string. For example, details
                    // with values 3 and 5 give the list 3, 5.
                    rateIdList.Add(jsonAnonymousObj.GetValue("SalesTaxRateList")?["TaxRateDetail"]?[i]?["TaxRateRef"]?["value"].ToString());
                }

                // Id is parsed with no catch, so a bad Id throws to the caller instead of
                // returning null.
                return new SalesTaxInfo
                {
                    Name = jsonAnonymousObj.GetValue("Name")?.ToString(),
                    Id = int.Parse(jsonAnonymousObj.GetValue("Id")?.ToString()),
                    RateIdList = rateIdList
                };
            }
            return null;
        }
        public override string DataName { get { return "TaxCode"; } }

        /// <summary>
        /// Tax rate list since tax code contains several tax rates
        /// </summary>
        public List<string> RateIdList { get; private set; }
    }
}
