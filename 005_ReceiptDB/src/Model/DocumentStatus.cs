using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace ReceiptDB.Model
{
    /// <summary>
    /// ドキュメント状態
    /// </summary>
    public enum DocumentStatus
    {
        /// <summary>
        /// 未読
        /// </summary>
        UnRead,

        /// <summary>
        /// 未確定
        /// </summary>
        NotConfirmed,

        /// <summary>
        /// 確定済み
        /// </summary>
        Confirmed
    }
}
