/*
 * Request shapes for accounting transactions. Each one is a plain object that Newtonsoft.Json
 * writes out, and each JsonProperty sets the exact key that is written and read.
 * Bill_InvoiceModel, Bill_ReceiptModel, CheckModel, VendorCreditModel and PurchaseModel are the
 * transaction roots. They share EntityRef for references by id and Line for amounts. Each Line can
 * carry an AccountBasedExpenseLineDetail that names the expense account and tax code. Dates and
 * document numbers stay strings, while Line.Amount is a decimal, which holds base-ten amounts
 * exactly.
 */
using System.Collections.Generic;

namespace DralaNia.QuickBooks
{
    using Newtonsoft.Json;

    /// <summary>
    /// Has the same JSON title as Bill_ReceiptModel and adds SalesTermRef and a document number,
    /// which InvoiceNo supplies.
    /// </summary>
    [JsonObject("Bill")]
    public class Bill_InvoiceModel
    {
        [JsonProperty("VendorRef")]
        public EntityRef VendorRef { get; set; }

        [JsonProperty("Line")]
        public List<Line> Line { get; set; }

        /// <summary>
        /// Sent under the key TxnDate. The string passes through unchanged, so the caller must
        /// supply the date format the receiver expects.
        /// </summary>
        [JsonProperty("TxnDate")]
        public string Date { get; set; }

        [JsonProperty("DueDate")]
        public string DueDate { get; set; }

        [JsonProperty("SalesTermRef")]
        public EntityRef SalesTermRef { get; set; }

        /// <summary>
        /// InvoiceNo is written as DocNumber, so code reading the JSON back must look for that key.
        /// </summary>
        [JsonProperty("DocNumber")]
        public string InvoiceNo { get; set; }

        [JsonProperty("PrivateNote")]
        public string PrivateNote { get; set; }

        [JsonProperty("GlobalTaxCalculation")]
        public string GlobalTaxCalculation { get; set; }
    }

    /// <summary>
    /// Like Bill_InvoiceModel, but with no terms reference or document number.
    /// </summary>
    [JsonObject("Bill")]
    public class Bill_ReceiptModel
    {
        [JsonProperty("VendorRef")]
        public EntityRef VendorRef { get; set; }

        [JsonProperty("Line")]
        public List<Line> Line { get; set; }

        [JsonProperty("TxnDate")]
        public string Date { get; set; }

        [JsonProperty("DueDate")]
        public string DueDate { get; set; }

        [JsonProperty("PrivateNote")]
        public string PrivateNote { get; set; }

        [JsonProperty("GlobalTaxCalculation")]
        public string GlobalTaxCalculation { get; set; }
    }

    /// <summary>
    /// A Purchase whose payment type and print status are fixed values rather than set by the
    /// caller.
    /// </summary>
    [JsonObject("Purchase")]
    public class CheckModel
    {
        /// <summary>
        /// Written under the key AccountRef, whatever the C# property itself is called.
        /// </summary>
        [JsonProperty("AccountRef")]
        public EntityRef AcountRef { get; set; }

        /// <summary>
        /// Get-only with an initializer, so Newtonsoft still serializes it and every CheckModel
        /// sends PaymentType Check. Deserializing cannot change it.
        /// </summary>
        [JsonProperty("PaymentType")]
        public string PaymentType { get; } = "Check";

        [JsonProperty("EntityRef")]
        public EntityRef EntityRef { get; set; }

        [JsonProperty("Line")]
        public List<Line> Line { get; set; }

        [JsonProperty("TxnDate")]
        public string Date { get; set; }

        /// <summary>
        /// Fixed the same way, so each serialized check carries PrintStatus NeedToPrint.
        /// </summary>
        [JsonProperty("PrintStatus")]
        public string PrintStatus { get; } = "NeedToPrint";

        [JsonProperty("PrivateNote")]
        public string PrivateNote { get; set; }

        [JsonProperty("GlobalTaxCalculation")]
        public string GlobalTaxCalculation { get; set; }
    }

    [JsonObject("VendorCredit")]
    public class VendorCreditModel
    {
        [JsonProperty("VendorRef")]
        public EntityRef VendorRef { get; set; }

        [JsonProperty("Line")]
        public List<Line> Line { get; set; }

        [JsonProperty("TxnDate")]
        public string Date { get; set; }

        [JsonProperty("PrivateNote")]
        public string PrivateNote { get; set; }

        [JsonProperty("DocNumber")]
        public string DocNumber { get; set; }

        [JsonProperty("GlobalTaxCalculation")]
        public string GlobalTaxCalculation { get; set; }
    }

    [JsonObject("Purchase")]
    public class PurchaseModel
    {
        [JsonProperty("AccountRef")]
        public EntityRef AcountRef { get; set; }

        [JsonProperty("EntityRef")]
        public EntityRef EntityRef { get; set; }

        [JsonProperty("PaymentMethodRef")]
        public EntityRef PaymentMethodRef { get; set; }

        /// <summary>
        /// Unlike in CheckModel, the payment type here is settable, and it stays null unless the
        /// caller assigns one.
        /// </summary>
        [JsonProperty("PaymentType")]
        public string PaymentType { get; set; }

        [JsonProperty("Line")]
        public List<Line> Line { get; set; }

        [JsonProperty("TxnDate")]
        public string Date { get; set; }

        [JsonProperty("PrivateNote")]
        public string PrivateNote { get; set; }
        [JsonProperty("DocNumber")]
        public string DocNumber { get; set; }

        [JsonProperty("GlobalTaxCalculation")]
        public string GlobalTaxCalculation { get; set; }
    }

    /// <summary>
    /// Holds only the id of the referenced record, written under the lower-case key value.
    /// </summary>
    [JsonObject("EntityRef")]
    public class EntityRef
    {
        [JsonProperty("value")]
        public string Value { get; set; }
    }

    [JsonObject("CheckPayment")]
    public class CheckPayment
    {
        /// <summary>
        /// Has no JsonProperty, so Newtonsoft uses the property name BankAccountRef as the key.
        /// </summary>
        public EntityRef BankAccountRef { get; set; }
    }

    [JsonObject("Line")]
    public class Line
    {
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// A free string. Nothing here ties its value to whether AccountBasedExpenseLineDetail is
        /// set.
        /// </summary>
        [JsonProperty("DetailType")]
        public string DetailType { get; set; }

        [JsonProperty("AccountBasedExpenseLineDetail")]
        public AccountBasedExpenseLineDetail AccountBasedExpenseLineDetail { get; set; }

        [JsonProperty("Description")] public string Description { get; set; }
    }

    [JsonObject("AccountBasedExpenseLineDetail")]
    public class AccountBasedExpenseLineDetail
    {
        [JsonProperty("AccountRef")]
        public EntityRef AccountRef { get; set; }

        [JsonProperty("TaxCodeRef")]
        public EntityRef TaxCodeRef { get; set; }
    }
}
