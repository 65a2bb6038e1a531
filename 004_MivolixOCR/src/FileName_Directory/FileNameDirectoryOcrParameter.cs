using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.FileName_Directory
{
    /// <summary>
    /// Custom OCR parameter for file name and directory suggestion.
    /// </summary>
    public class FileNameDirectoryOcrParameter : OcrParameter
    {
        //
        //Current directory. This is used to search for folder candidate.
        //
        public string CurrentDirectory { get; set; } = string.Empty;

        //
        //デバイスアクセス先のパスを設けてのディレクトリ・ファイル名取得
        //MRCより設定され、ワードとして記録して、それが上位に違うと使用されない
        //
        public string[] UserFilenameKeyword { get; set; } = null;

        //
        //Size information of the scanned image.
        //
        public OCRImageSizeInfo OCRImageSizeInfo { get; set; }
    }
}
