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
        Invoice,

        /// <summary>
        /// The receipt manager's names: its default mode tells receipts from invoices (Auto), an
        /// invoice document is read as one (Invoice), any other document as a receipt (Receipt).
        /// </summary>
        Commercial = Auto,
        ExpensePlus = Invoice,
        DefaultMivolixOcr = Receipt,
    }
}
