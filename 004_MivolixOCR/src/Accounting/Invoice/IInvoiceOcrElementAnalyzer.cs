namespace Mivolix.OCR.Accounting.Invoice
{
    /// <summary>
    /// インボイス解析処理のインターフェース
    /// </summary>
    public interface IInvoiceOcrElementAnalyzer
    {
        /// <summary>
        /// インボイススキャンを行いたいデータを処理する
        /// </summary>
        /// <param name="interData">スキャンを行いたいデータ</param>
        /// <returns>検索結果</returns>
        InvoiceOcrAnalyzedData[] AnalyzeMethod(InvoiceIntermediateOcredData interData);
    }
}
