using System.Xml.Serialization;
using System.Security.Cryptography;

namespace ReceiptDB.Model
{
    /// <summary>
    /// 支払方法プリセット
    /// </summary>
    public static class PaymentMethodPreset
    {
        /// <summary>
        /// 現金
        /// </summary>
        public const string Cash = "Cash";

        /// <summary>
        /// カード
        /// </summary>
        public const string Card = "Card";

        /// <summary>
        /// デビットカード
        /// </summary>
        public const string Debit = "Debit";

        /// <summary>
        /// チェック
        /// </summary>
        public const string Check = "Check";
    }
}
