namespace Mivolix.OCR.FileName_Directory
{
    /// <summary>
    /// ファイル名とディレクトリ解析の言語
    /// </summary>
    public enum FileNameDirectoryOcrType
    {
        /// <summary>
        /// ファイル名とディレクトリ解析英語
        /// </summary>
        EnglishFileDirectory,

        /// <summary>
        /// Document file name and folder suggestion, as the helper program asks for it.
        /// </summary>
        TouchRead,

        Document = TouchRead,
    }
}
