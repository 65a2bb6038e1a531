/*
 * Holds the working state of invoice analysis for one document: the generic intermediate data it
 * is attached to, its word lists, the candidate objects for invoice number, date, terms and due
 * date, their layout relations, and the result that DoAnalyze assembles.
 */
using System.Collections.Generic;
using Mivolix.OCR.Accounting.Invoice;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Accounting.Invoice
{
    public class InvoiceIntermediateOcredData : IntermediateOcredData
    {
        public List<OcredObject> ocredObjectList;
        public List<OcredObject> ocredDateObjectList;
        public OcredObject candidateInvoiceNumberOcredObj;
        public OcredObject candidateInvoiceDateOcredObj;
        public OcredObject candidateTermsOcredObj;
        public OcredObject candidateDueDateOcredObj;
        public InvoiceOcredData intermediateResultData;
        /// <summary>
        /// Records whether two related fields sit one above the other, side by side, or in neither
        /// arrangement.
        /// </summary>
        public enum VerticalHorizontalRelation { Vertical, Horizontal, NoRelationship };
        public VerticalHorizontalRelation numberDateVerticalHorizontalRelation;
        public VerticalHorizontalRelation termsDuedateVerticalHorizontalRelation;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="source"></param>
        public InvoiceIntermediateOcredData(ref IntermediateOcredData source)
        {
            // 一旦引数の文字列データを格納する.
            AttachData(ref source);
        }
    }
}
