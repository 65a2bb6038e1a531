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
        Confirmed,

        /// <summary>
        /// Names the receipt manager (007) uses for the same three states.
        /// </summary>
        New = UnRead,
        unReviewed = UnRead,
        READY = UnRead,
        NotReviewed = UnRead,
        PendingReview = UnRead,
        Reviewing = NotConfirmed,
        Exporting = NotConfirmed,
        SaveTemporarily = NotConfirmed,
        Reviewed = Confirmed,
        SAVED = Confirmed,
    }
}
