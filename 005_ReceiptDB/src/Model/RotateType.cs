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

        /// <summary>
        /// Names the receipt manager (007) uses for the same angles; Clockwise and
        /// CounterClockwise are added to the current angle as one step.
        /// </summary>
        Degree_0 = Rotate0,
        Normal = Rotate0,
        Degree_90 = Rotate90,
        Right = Rotate90,
        ClockwiseWith90 = Rotate90,
        Clockwise = Rotate90,
        Degree_180 = Rotate180,
        UpsideDown = Rotate180,
        Degree_270 = Rotate270,
        Left = Rotate270,
        ClockwiseWith270 = Rotate270,
        CounterClockwise = Rotate270,
    }
}
