namespace Mivolix.OCR.Parameter
{
    /// <summary>
    /// 回転の指定
    /// </summary>
    public enum RotationAngle
    {
        /// <summary>
        /// 0度回転
        /// </summary>
        RotateNone,

        /// <summary>
        /// 90度回転
        /// </summary>
        Rotate90,

        /// <summary>
        /// 180度回転
        /// </summary>
        Rotate180,

        /// <summary>
        /// 270度回転
        /// </summary>
        Rotate270,

        /// <summary>
        /// 自動回転
        /// </summary>
        RotateAuto,

        // The same angles under the names the receipt manager uses.
        RotationAuto = RotateAuto,
        ClockwiseRotation90 = Rotate90,
        ClockwiseRotation180 = Rotate180,
        ClockwiseRotation270 = Rotate270,
    }
}
