namespace Mivolix.OCR.FileName_Directory
{
    /// <summary>
    /// OCRイメージデータ情報
    /// </summary>
    public struct OCRImageSizeInfo
    {
        /// <summary>
        /// OCRイメージの幅
        /// </summary>
        public int width;

        /// <summary>
        /// OCRイメージの高さ
        /// </summary>
        public int height;

        /// <summary>
        /// OCRイメージの解像度
        /// </summary>
        public int resolution;
    }
}
