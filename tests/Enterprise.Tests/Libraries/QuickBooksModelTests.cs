/*
 * Checks the models' JSON in three directions. A CheckModel serialized with Json.NET must match an
 * exact string. FromJsonObject2 must turn query rows into AccountInfo and SalesTaxInfo objects, or
 * null when a row cannot be used. QBOUploadException must pick its fields out of a fault reply
 * body.
 */
using System.Collections.Generic;
using DralaNia.QuickBooks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests.Libraries
{
    /// <summary>
    /// QuickBooks Online models (006): the JSON posted, the query rows read, the fault replies.
    /// </summary>
    public class QuickBooksModelTests
    {
        [Fact]
        public void CheckModel_SerializesAsQboPurchaseWithExactAmount()
        {
            // AcountRef is spelled as declared but must serialize as AccountRef. PaymentType and
            // PrintStatus are never set here yet must appear, and Date must come out as TxnDate.
            var check = new CheckModel
            {
                AcountRef = new EntityRef { Value = "35" },
                EntityRef = new EntityRef { Value = "56" },
                Date = "2020-03-07",
                Line = new List<Line> { new Line {
                    // Nine significant digits check that the amount is written exactly, with no
                    // floating-point rounding.
                    Amount = 1234567.89m, DetailType = "AccountBasedExpenseLineDetail",
                    AccountBasedExpenseLineDetail = new AccountBasedExpenseLineDetail { AccountRef = new EntityRef { Value = "7" } } } },
            };

            // Ignoring nulls keeps unset properties out, so the expected string lists only fields
            // that were set or have fixed values.
            var json = JsonConvert.SerializeObject(check, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            Assert.Equal("{\"AccountRef\":{\"value\":\"35\"},\"PaymentType\":\"Check\",\"EntityRef\":{\"value\":\"56\"}," +
                "\"Line\":[{\"Amount\":1234567.89,\"DetailType\":\"AccountBasedExpenseLineDetail\"," +
                "\"AccountBasedExpenseLineDetail\":{\"AccountRef\":{\"value\":\"7\"}}}]," +
                "\"TxnDate\":\"2020-03-07\",\"PrintStatus\":\"NeedToPrint\"}", json);
        }

        [Fact]
        public void FromJsonObject2_ReadsQueryRows_AndDropsUnusableOnes()
        {
            var account = (AccountInfo)new AccountInfo().FromJsonObject2(JObject.Parse(
                "{\"Name\":\"Fuel\",\"Id\":\"12\",\"AccountType\":\"Expense\",\"ParentRef\":{\"value\":\"9\"},\"FullyQualifiedName\":\"Auto:Fuel\"}"));
            var tax = (SalesTaxInfo)new SalesTaxInfo().FromJsonObject2(JObject.Parse(
                "{\"Name\":\"HST ON\",\"Id\":\"5\",\"SalesTaxRateList\":{\"TaxRateDetail\":[{\"TaxRateRef\":{\"value\":\"3\"}},{\"TaxRateRef\":{\"value\":\"4\"}}]}}"));

            // Id arrives as the string "12" and must become an int, and ParentRef.value becomes
            // the long 9.
            Assert.Equal(("Fuel", 12, "Expense", 9L, "Auto:Fuel"), (account.Name, account.Id, account.AccountType, account.ParentId.Value, account.FullyQualifiedName));
            Assert.Equal(new[] { "3", "4" }, tax.RateIdList);
            // A row with no Id, and a tax code whose rate list is empty, are both rejected with
            // null.
            Assert.Null(new AccountInfo().FromJsonObject2(JObject.Parse("{\"Name\":\"No id\"}")));
            Assert.Null(new SalesTaxInfo().FromJsonObject2(JObject.Parse("{\"Name\":\"Exempt\",\"Id\":\"6\",\"SalesTaxRateList\":{\"TaxRateDetail\":[]}}")));
        }

        [Fact]
        public void QBOUploadException_ReadsTheFirstFaultError()
        {
            // Only the first Error entry is read (its Message, Detail and code), together with the
            // Fault's type.
            var e = new QBOUploadException("{\"Fault\":{\"Error\":[{\"Message\":\"A business validation error has occurred\"," +
                "\"Detail\":\"Business Validation Error: Make sure all your transactions have a tax rate\",\"code\":\"6000\"}],\"type\":\"ValidationFault\"}}");
            var notJson = new QBOUploadException("<html>503</html>");

            Assert.Equal(("ValidationFault", "A business validation error has occurred", "6000"), (e.Type, e.Message, e.Code));
            Assert.Contains("tax rate", e.Detail);
            // A body that is not JSON still builds the exception, leaving the parsed fields empty
            // strings rather than null.
            Assert.Equal((string.Empty, string.Empty, string.Empty), (notJson.Type, notJson.Detail, notJson.Code));
        }
    }
}
