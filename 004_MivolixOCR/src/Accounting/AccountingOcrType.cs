namespace Mivolix.OCR.Accounting
{
    /// <summary>
    /// Accounting OCR 処理タイプ
    /// </summary>
    public enum AccountingOcrType
    {
        /// <summary>
        /// オート判別
        /// </summary>
        Auto,

        /// <summary>
        /// レシート OCR 処理
        /// </summary>
        Receipt,

        /// <summary>
        /// インボイス OCR 処理
        /// </summary>
        Invoice
    }
}
