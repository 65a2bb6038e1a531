using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Analyzer
{
    /// <summary>
    /// 解析用インタフェース
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IOcrAnalyzer<T>
    {
        /// <summary>
        /// 結果ファイル読み込み
        /// </summary>
        /// <param name="ocrdata"></param>
        /// <returns></returns>
        bool LoadIntermediateData(ref IntermediateOcredData ocrdata);

        /// <summary>
        /// 解析処理開始
        /// </summary>
        /// <param name="ocrdata"></param>
        /// <returns></returns>
        T DoAnalyze(IntermediateOcredData ocrdata);
    }
}
