using Microsoft.Data.Sqlite;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace ReceiptDB.Model
{
    /// <summary>
    /// 書類種別
    /// </summary>
    public enum AccountingDocumentType
    {
        /// <summary>
        /// 未分類 (NormalizeReceipt then clears the invoice-only fields)
        /// </summary>
        None = -1,

        /// <summary>
        /// レシート
        /// </summary>
        Receipt = 0,

        /// <summary>
        /// 請求書
        /// </summary>
        Invoice = 1,

        /// <summary>
        /// Names the receipt manager (007) uses for the same kinds.
        /// </summary>
        RECEIPT = Receipt,
        Expense = Receipt,
        INVOICE = Invoice,
        Sales = Invoice,
    }
}
