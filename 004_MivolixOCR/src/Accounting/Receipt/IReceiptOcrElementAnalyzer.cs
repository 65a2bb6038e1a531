using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Accounting.Receipt
{
    /// <summary>
    /// スキャンを行う型のインターフェース
    /// </summary>
    public interface IReceiptOcrElementAnalyzer
    {
        /// <summary>
        /// レシートスキャンを行いたいデータを処理する
        /// </summary>
        /// <param name="ocredData">スキャンを行いたいデータ</param>
        /// <param name="ocredString">テキストファイルから読み込んだスキャンを行いたいデータ</param>
        /// <returns>検索結果</returns>
        ReceiptOcrAnalyzedData[] AnalyzeMethod(ChrInfoList ocredData, string ocredString);
    }
}
