/*
 * Restricts the generic OCR context to accounting parameters: OCR of a target and analysis of
 * existing intermediate data both throw ArgumentException unless the parameter is an
 * AccountingOcrParameter, and otherwise defer to the base OcrContext.
 */
using System;
using Mivolix.OCR.Accounting;
using Mivolix.OCR.Accounting.Invoice;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Intermediate;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Accounting.Invoice
{
    public class InvoiceOcrContext : OcrContext<InvoiceOcredData>
    {
        public InvoiceOcrContext(IOcrEngine ocrEngine, IOcrAnalyzer<InvoiceOcredData> analyzer) : base(ocrEngine, analyzer)
        {
        }
        /// <summary>
        /// OCR処理実行
        /// </summary>
        /// <param name="target">解析対象のOCR結果CSVファイルパス</param>
        /// <param name="parameter">解析用パラメータ</param>
        /// <returns>解析結果</returns>
        public override InvoiceOcredData DoOcr(string target, OcrParameter parameter)
        {
            if (parameter is AccountingOcrParameter == false )
            { 
                // 対応パラメータ外
                throw new ArgumentException("unsupported parameter.");
            }

            return base.DoOcr(target, parameter);
        }
        public override InvoiceOcredData DoAnalyze(ref IntermediateOcredData interData)
        {
            // The check reads the parameter stored on the intermediate data, so that data must
            // carry an AccountingOcrParameter; subclasses of it pass the is test.
            if (interData.OcrParameter is AccountingOcrParameter == false)
            {
                // 対応パラメータ外
                throw new ArgumentException("unsupported parameter.");
            }
            return base.DoAnalyze(ref interData);
        }
    }
}
