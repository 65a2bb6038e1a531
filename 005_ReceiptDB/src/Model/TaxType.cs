using Microsoft.Data.Sqlite;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace ReceiptDB.Model
{
    /// <summary>
    /// 税種別
    /// </summary>
    public enum TaxType
    {
        /// <summary>
        /// 未分類
        /// </summary>
        None = 0,

        /// <summary>
        /// 経費可
        /// </summary>
        Deducatable = 1,

        /// <summary>
        /// 経費不可
        /// </summary>
        NotDeducatable = 2,
    }

}
