namespace Mivolix.OCR.Parameter
{
    /// <summary>
    /// OCR処理のパラメータ
    /// </summary>
    public class OcrParameter
    {
        /// <summary>
        /// Rotation handed to the engine's /ROT option.
        /// </summary>
        public RotationAngle Angle { get; set; }
    }
}
