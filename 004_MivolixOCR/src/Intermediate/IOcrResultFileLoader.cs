namespace Mivolix.OCR.Intermediate
{
    /// <summary>
    /// 結果ファイル読み込みインタフェース
    /// </summary>
    public interface IOcrResultFileLoader
    {
        /// <summary>
        /// 結果ファイルを読み込む
        /// </summary>
        /// <param name="interData"></param>
        /// <returns></returns>
        bool LoadData(IntermediateOcredData interData);
    }
}
