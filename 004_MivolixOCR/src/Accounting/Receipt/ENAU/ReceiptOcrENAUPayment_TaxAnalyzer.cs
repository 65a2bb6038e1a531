/*
 * Finds the Australian GST amount in the parent analyzer's OCR text. OcrHelper.SearchString tries
 * SearchTaxList against the text, skips anything matching IgnoreTaxList and keeps only candidates
 * that Parent.IsFoundValue accepts. The found line's reliability is lowered according to its
 * pattern's position, then Parent.SearchPrice turns it into an amount, whose rectangle and
 * reliability are refreshed through the parent's OcredData. Parent.Tax is always written, so a
 * failed search clears an earlier tax, while Tax_GST and Currency change only on success.
 */
using Mivolix.OCR.Accounting.Receipt.EN;

namespace Mivolix.OCR.Accounting.Receipt.ENAU
{
    /// <summary>
    /// Australian GST: the GST amount, usually printed as included in the total, goes to Tax and
    /// Tax_GST, and the receipt is taken to be in Australian dollars.
    /// </summary>
    public class ReceiptOcrENAUPayment_TaxAnalyzer : AbsReceiptOcrPaymentElementAnalyzer
    {
        protected virtual string[] SearchTaxList
        {
            get => new string[]
            {
                @"\bINCL?(UDES?|\.)?\s?[G6]ST\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\b[G6]ST\s?INCL?(UDED|\.)?[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\b[G6]ST\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\bTAX\b[^\n]*?" + Parent.PRICE_EXPRESSION_FORTAX,
            };
        }

        /// <summary>
        /// Registration numbers, amounts before GST and GST-free lines.
        /// </summary>
        protected virtual string[] IgnoreTaxList
        {
            get => new string[]
            {
                @"\bABN\b",
                @"\b[G6]ST\s?(REG|#|NO\b)",
                @"\b(EX|EXCL|EXCLUDING|BEFORE)\.?\s?[G6]ST",
                @"\b[G6]ST\s?FREE",
                @"\bTAX\s?INVOICE",
            };
        }

        public ReceiptOcrENAUPayment_TaxAnalyzer(ReceiptOcrENAUPaymentAnalyzer parent) : base(parent)
        {
        }

        public override bool AnalyzeElementMethod()
        {
            AmountOcredObject tax = null;
            var foundObj = OcrHelper.SearchString(Parent.OcredString, SearchTaxList, IgnoreTaxList,
                validationMethod: (ref CFoundObject canInfo) => Parent.IsFoundValue(canInfo.OcredObj));
            if (foundObj != null)
            {
                // The found pattern's index costs 3 reliability points per step, so a match by the
                // bare TAX pattern, index 3, is adjusted by -9.
                foundObj.OcredObj.AdjustReliability(-foundObj.KeywordIndex * 3, "Search Expression Index");
                tax = Parent.SearchPrice(foundObj.OcredObj);
            }
            if (tax != null)
            {
                // UpdateReliabilityByCaractorConfidence takes a ref OcredObject, which C# accepts
                // only for a variable of exactly that type, so tax is passed through obj. An
                // object that call assigns to obj would not reach tax or the values stored below.
                OcredObject obj = tax;
                Parent.OcredData?.UpdateOcredObjectRect(obj);
                Parent.OcredData?.UpdateReliabilityByCaractorConfidence(ref obj);
                Parent.Tax_GST = new AmountOcredObject(tax);
                Parent.Currency = new CurrencyOcredObject(CurrencyOcredObject.EnumCurrencyType.eAUD);
            }
            // Written even when tax is null, so a failed search leaves Tax empty; the return value
            // tells the caller whether a tax was found.
            Parent.Tax = tax;
            return tax != null;
        }
    }
}
