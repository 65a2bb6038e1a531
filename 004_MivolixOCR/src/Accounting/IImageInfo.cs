namespace Mivolix.OCR.Accounting
{
    /// <summary>
    /// 画像情報に依存使用している部分を画像ファイルとスキャナ画像の違いを吸収する修正用IF
    /// </summary>
    public interface IImageInfo
    {
        /// <summary>
        /// 横解像度
        /// </summary>
        int Width { get; }

        /// <summary>
        /// 縦解像度
        /// </summary>
        int Height { get; }

        /// <summary>
        /// X解像度
        /// </summary>
        int XResolution { get; }

        /// <summary>
        /// Y解像度
        /// </summary>
        int YResolution { get; }
    }
}
