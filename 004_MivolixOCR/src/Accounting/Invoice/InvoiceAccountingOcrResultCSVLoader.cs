namespace Mivolix.OCR.Accounting.Invoice
{
    /// <summary>
    /// Loads the engine's result file for invoice analysis: characters grouped into words in
    /// reading order, then the word list, then the layout analysis that finds the field labels.
    /// </summary>
    internal class InvoiceAccountingOcrResultCSVLoader
    {
        private Mivolix.OCR.Engine.Chrinfo.OcrResultCSVLoader loader_ = new Mivolix.OCR.Engine.Chrinfo.OcrResultCSVLoader();

        /// <summary>
        /// The file is always read again in word units, replacing any character data an earlier
        /// step (the receipt/invoice check) loaded in character units.
        /// </summary>
        public bool LoadData(InvoiceLayoutAnalysis layoutAnalysis, InvoiceIntermediateOcredData interData)
        {
            if (!loader_.LoadDataInWordUnit(interData, true))
            {
                return false;
            }

            new InvoiceUpdateIntermediateOcredData().MakeWordList(interData);
            layoutAnalysis?.LayoutAnalysis(interData);
            return true;
        }
    }
}
