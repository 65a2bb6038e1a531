using System.Security.Cryptography;
using System.Xml.Serialization;

namespace ReceiptDB.Model
{
    /// <summary>
    /// 画像回転角種別
    /// </summary>
    public enum RotateType
    {
        /// <summary>
        /// 回転なし
        /// </summary>
        Rotate0,

        /// <summary>
        /// 時計回りで90度回転
        /// </summary>
        Rotate90,

        /// <summary>
        /// 時計回りで180度回転
        /// </summary>
        Rotate180,

        /// <summary>
        /// 時計回りで270度回転
        /// </summary>
        Rotate270,
    }
}
