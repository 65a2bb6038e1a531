/*
 * Extracts Canadian sales-tax amounts from OCR text: HST, GST, PST, QST, an "other" tax and a
 * general tax label. For each kind it first searches for a keyword pattern and reads the price
 * from the hit. If nothing is found, it searches for a bare keyword and looks for a price below it
 * or to its right. Candidates equal to the parent's Total are dropped, the rest are summed into
 * one tax result, and each is stored on the parent's per-kind field. If the sum disagrees with
 * those fields, the fields are collapsed into a single HST entry. The parent's Total must already
 * be set for the total check to take effect.
 */
using Mivolix.OCR.Accounting.Invoice.EN;
using System;
using System.Linq;
using static Mivolix.OCR.Accounting.Invoice.EN.InvoiceOcrENPaymentAnalyzer;

namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    public class InvoiceOcrENCAPayment_TaxAnalyzer : InvoiceOcrPayment_TaxAnalyzerBase 
    {
        /// <summary>
        /// The limit is compared against text length after spaces are removed. A 36-character
        /// capture is rejected and a 35-character one is accepted.
        /// </summary>
        private const int TOO_LONG_LENGTH = 35;

        #region Local Member Differences

        /// <summary>
        /// A field rather than a local, so it is only overwritten when the general tax keyword is
        /// found in a call.
        /// </summary>
        AmountOcredObject taxPrice = null;
        /// <summary>
        /// Each private property here forwards to the same-named list on the base's
        /// SearchPatternImpl_, which the constructors supply by passing a Canada pattern set. The
        /// *SearchString lists drive the first search, whose hit goes to SearchPrice2 with its
        /// keyword. The *SearchWordString lists drive the fallback that looks below or beside a
        /// keyword.
        /// </summary>
        private string[] TaxSearchString
        {
            get
            {
                return SearchPatternImpl_.TaxSearchString;
            }
        }
        private string[] HSTSearchString
        {
            get
            {
                return SearchPatternImpl_.HSTSearchString;
            }
        }
        private string[] GSTSearchString
        {
            get
            {
                return SearchPatternImpl_.GSTSearchString;
            }
        }
        private string[] PSTSearchString
        {
            get
            {
                return SearchPatternImpl_.PSTSearchString;
            }
        }
        private string[] QSTSearchString
        {
            get
            {
                return SearchPatternImpl_.QSTSearchString;
            }
        }
        private string[] OtherSearchString
        {
            get
            {
                return SearchPatternImpl_.OtherSearchString;
            }
        }
        private string[] TaxIgnoreSearchString
        {
            get
            {
                return SearchPatternImpl_.TaxIgnoreSearchString;
            }
        }
        private string[] HSTIgnoreSearchString
        {
            get
            {
                return SearchPatternImpl_.HSTIgnoreSearchString;
            }
        }
        private string[] GSTIgnoreSearchString
        {
            get
            {
                return SearchPatternImpl_.GSTIgnoreSearchString;
            }
        }
        private string[] PSTIgnoreSearchString
        {
            get
            {
                return SearchPatternImpl_.PSTIgnoreSearchString;
            }
        }
        private string[] QSTIgnoreSearchString
        {
            get
            {
                return SearchPatternImpl_.QSTIgnoreSearchString;
            }
        }
        private string[] OtherIgnoreSearchString
        {
            get
            {
                return SearchPatternImpl_.OtherIgnoreSearchString;
            }
        }
        private string[] HSTSearchWordString
        {
            get
            {
                return SearchPatternImpl_.HSTSearchWordString;
            }
        }
        private string[] GSTSearchWordString
        {
            get
            {
                return SearchPatternImpl_.GSTSearchWordString;
            }
        }
        private string[] PSTSearchWordString
        {
            get
            {
                return SearchPatternImpl_.PSTSearchWordString;
            }
        }
        private string[] QSTSearchWordString
        {
            get
            {
                return SearchPatternImpl_.QSTSearchWordString;
            }
        }
        private string[] OtherSearchWordString
        {
            get
            {
                return SearchPatternImpl_.OtherSearchWordString;
            }
        }
        private string[] HSTIgnoreSearchWordString
        {
            get
            {
                return SearchPatternImpl_.HSTIgnoreSearchWordString;
            }
        }
        private string[] GSTIgnoreSearchWordString
        {
            get
            {
                return SearchPatternImpl_.GSTIgnoreSearchWordString;
            }
        }
        private string[] PSTIgnoreSearchWordString
        {
            get
            {
                return SearchPatternImpl_.PSTIgnoreSearchWordString;
            }
        }
        private string[] QSTIgnoreSearchWordString
        {
            get
            {
                return SearchPatternImpl_.QSTIgnoreSearchWordString;
            }
        }
        #endregion

        /// <summary>
        /// Uses a new default Canada pattern set.
        /// </summary>
        public InvoiceOcrENCAPayment_TaxAnalyzer(InvoiceOcrENCAPaymentAnalyzer parent) :base(parent ,new CanadaTaxKeywordSearchRegexPatterns())
        {
        }
        /// <summary>
        /// Lets a caller supply its own Canada pattern set, for example a subclass with different
        /// keywords.
        /// </summary>
        public InvoiceOcrENCAPayment_TaxAnalyzer(InvoiceOcrENCAPaymentAnalyzer parent, CanadaTaxKeywordSearchRegexPatterns regexpattern)
            : base(parent, regexpattern)
        {
        }

        /// <summary>
        /// Returns true when any tax amount was found. The method also writes Tax, Currency and
        /// each per-kind tax field on the parent as side effects.
        /// </summary>
        public override bool AnalyzeElementMethod(InvoiceIntermediateOcredData interData)
        {
            AmountOcredObject resultTaxPrice = null;

            OcredObject canIncludeTaxKeywordObject = null;
            // The general tax label is searched first, but its amount is only used at the end,
            // when no per-kind amount survives.
            CFoundObject foundTaxObject = OcrHelper.SearchString(interData.OcredString, TaxSearchString, TaxIgnoreSearchString, true);
            if (foundTaxObject != null)
            {
                taxPrice = Parent.SearchPrice2(foundTaxObject.OcredObj, TaxSearchString[foundTaxObject.KeywordIndex]);
            }
                       

            AmountOcredObject HSTPrice = null;
            CFoundObject foundHSTObject = OcrHelper.SearchString(interData.OcredString, HSTSearchString, HSTIgnoreSearchString);
            if (foundHSTObject != null)
            {
                HSTPrice = Parent.SearchPrice2(foundHSTObject.OcredObj, HSTSearchString[foundHSTObject.KeywordIndex]);
            }
            else
            {
                // Fallback search: each bare-keyword candidate goes to SerachUnderKeywordDelegate,
                // which writes HSTPrice by ref and returns true only when a price was found.
                OcrHelper.SearchString(interData.OcredString, HSTSearchWordString, HSTIgnoreSearchWordString, true, 0,
                    (ref CFoundObject canInfo) => { return SerachUnderKeywordDelegate(canInfo.OcredObj, interData, ref HSTPrice, HSTIgnoreSearchWordString); });
            }

            AmountOcredObject GSTPrice = null;
            // The validation callback rejects a GST hit whose capture is longer than
            // TOO_LONG_LENGTH once spaces are removed. A rejected hit makes this search return
            // null, which leads to the bare-keyword fallback.
            CFoundObject foundGSTObject = OcrHelper.SearchString(interData.OcredString, GSTSearchString, GSTIgnoreSearchString
                , validationMethod: (ref CFoundObject canInfo) =>
                {
                    if (canInfo.CaptureResult.Value.Replace(" ", "").Length > TOO_LONG_LENGTH)
                    {
                        return false;
                    }
                    return true;
                });
            if (foundGSTObject != null)
            {
                GSTPrice = Parent.SearchPrice2(foundGSTObject.OcredObj, GSTSearchString[foundGSTObject.KeywordIndex]);
            }
            else
            {
                OcrHelper.SearchString(interData.OcredString, GSTSearchWordString, GSTIgnoreSearchWordString, true, 0,
                    (ref CFoundObject canInfo) => { return SerachUnderKeywordDelegate(canInfo.OcredObj, interData, ref GSTPrice, GSTIgnoreSearchWordString); });
            }

            AmountOcredObject PSTPrice = null;
            // PST uses the same length check and fallback as GST.
            CFoundObject foundPSTObject = OcrHelper.SearchString(interData.OcredString, PSTSearchString, PSTIgnoreSearchString
                , validationMethod: (ref CFoundObject canInfo) =>
                {
                    if (canInfo.CaptureResult.Value.Replace(" ", "").Length > TOO_LONG_LENGTH)
                    {
                        return false;
                    }
                    return true;
                });
            if (foundPSTObject != null)
            {
                PSTPrice = Parent.SearchPrice2(foundPSTObject.OcredObj, PSTSearchString[foundPSTObject.KeywordIndex]);
            }
            else
            {
                OcrHelper.SearchString(interData.OcredString, PSTSearchWordString, PSTIgnoreSearchWordString, true, 0,
                    (ref CFoundObject canInfo) => { return SerachUnderKeywordDelegate(canInfo.OcredObj, interData, ref PSTPrice, PSTIgnoreSearchWordString); });
            }

            AmountOcredObject QSTPrice = null;
            // QST uses the same length check and fallback as GST.
            CFoundObject foundQSTObject = OcrHelper.SearchString(interData.OcredString, QSTSearchString, QSTIgnoreSearchString
                , validationMethod: (ref CFoundObject canInfo) =>
                {
                    if (canInfo.CaptureResult.Value.Replace(" ", "").Length > TOO_LONG_LENGTH)
                    {
                        return false;
                    }
                    return true;
                });
            if (foundQSTObject != null)
            {
                QSTPrice = Parent.SearchPrice2(foundQSTObject.OcredObj, QSTSearchString[foundQSTObject.KeywordIndex]);
            }
            else
            {
                OcrHelper.SearchString(interData.OcredString, QSTSearchWordString, QSTIgnoreSearchWordString, true, 0,
                    (ref CFoundObject canInfo) => { return SerachUnderKeywordDelegate(canInfo.OcredObj, interData, ref QSTPrice, QSTIgnoreSearchWordString); });
            }
            // This runs before the comparison with Total, so if QST then equals Total, PST and QST
            // are both left null.
            if (PSTPrice != null && QSTPrice != null)
            {
                // ifPST is double hit[PST, QST], QST is correct number
                PSTPrice = null;
            }

            AmountOcredObject OtherPrice = null;
            // Unlike the other kinds, the "other" tax search has no length check.
            CFoundObject foundOtherObject = OcrHelper.SearchString(interData.OcredString, OtherSearchString, OtherIgnoreSearchString);

            CFoundObject foundOtherObject2 = null;
            if (foundOtherObject != null)
            {
                OtherPrice = Parent.SearchPrice2(foundOtherObject.OcredObj, OtherSearchString[foundOtherObject.KeywordIndex]);
            }
            else
            {
                // The fallback for "other" searches with no ignore list and does not use
                // SearchUnderPrice. It looks only below the keyword, never to its right.
                foundOtherObject2 = OcrHelper.SearchString(interData.OcredString, OtherSearchWordString, null, true);
                if (foundOtherObject2 != null)
                {
                    canIncludeTaxKeywordObject = foundOtherObject2.OcredObj;
                    interData.ChrInfoList.UpdateOcredObjectRect(canIncludeTaxKeywordObject);
                    // The search reaches down 7 keyword heights.
                    OcredObject test = OcrHelper.SearchUnderKeyword(interData.ocredObjectList, canIncludeTaxKeywordObject,
                        Parent.PRICE_EXPRESSION_FORTAXLIST, null, 7, interData.OcredString);
                    if (!string.IsNullOrEmpty(test.Value))
                    {
                        OtherPrice = Parent.SearchPrice(test);
                    }
                    else
                    {
                        // Widens the keyword's area and repeats the same downward search once.
                        Parent.ExpandKeywordArea(interData, canIncludeTaxKeywordObject);
                        test = OcrHelper.SearchUnderKeyword(interData.ocredObjectList, canIncludeTaxKeywordObject,
                            Parent.PRICE_EXPRESSION_FORTAXLIST, null, 7, interData.OcredString);
                        if (!string.IsNullOrEmpty(test.Value))
                        {
                            OtherPrice = Parent.SearchPrice(test);
                        }
                    }
                }
            }

            // Any candidate whose amount equals the invoice total is discarded. For example, with
            // a total of 113.00, an HST reading of 113.00 is dropped and one of 13.00 is kept.
            var total = Parent.Total;
            if (total != null)
            {
                if (HSTPrice != null && total.Amount == HSTPrice.Amount)
                {
                    HSTPrice = null;
                }
                if (GSTPrice != null && total.Amount == GSTPrice.Amount)
                {
                    GSTPrice = null;
                }
                if (PSTPrice != null && total.Amount == PSTPrice.Amount)
                {
                    PSTPrice = null;
                }
                if (QSTPrice != null && total.Amount == QSTPrice.Amount)
                {
                    QSTPrice = null;
                }
                if (OtherPrice != null && total.Amount == OtherPrice.Amount)
                {
                    OtherPrice = null;
                }
                if (taxPrice != null && total.Amount == taxPrice.Amount)
                {
                    taxPrice = null;
                }
            }

            // Only the per-kind amounts that survive the total check are summed. A reason is
            // recorded only when the amount came from the first pattern search, not from the
            // keyword fallback.
            if (HSTPrice != null)
            {
                AddTaxValue(ref resultTaxPrice, HSTPrice);
                Parent.Tax_HST = HSTPrice;
                if (foundHSTObject != null) { Parent.Tax_HST.WriteReasonTax( foundHSTObject.OcredObj.Value, HSTSearchString[foundHSTObject.KeywordIndex]); }
            }

            if (GSTPrice != null)
            {
                AddTaxValue(ref resultTaxPrice, GSTPrice);
                Parent.Tax_GST = GSTPrice;
                if (foundGSTObject != null) { Parent.Tax_GST.WriteReasonTax( foundGSTObject.OcredObj.Value, GSTSearchString[foundGSTObject.KeywordIndex]); }
            }

            if (PSTPrice != null)
            {
                AddTaxValue(ref resultTaxPrice, PSTPrice);
                Parent.Tax_PST = PSTPrice;
                if (foundPSTObject != null) { Parent.Tax_PST.WriteReasonTax( foundPSTObject.OcredObj.Value, PSTSearchString[foundPSTObject.KeywordIndex]); }
            }

            if (QSTPrice != null)
            {
                AddTaxValue(ref resultTaxPrice, QSTPrice);
                Parent.Tax_QST = QSTPrice;
                if (foundQSTObject != null) { Parent.Tax_QST.WriteReasonTax(foundQSTObject.OcredObj.Value, QSTSearchString[foundQSTObject.KeywordIndex]); }
            }

            if (OtherPrice != null)
            {
                AddTaxValue(ref resultTaxPrice, OtherPrice);
                Parent.Tax_Other = OtherPrice;
                if (foundOtherObject != null) { Parent.Tax_Other.WriteReasonTax( foundOtherObject.OcredObj.Value, OtherSearchString[foundOtherObject.KeywordIndex]); }
            }

            // The general tax amount is used only when no per-kind amount survived.
            if (resultTaxPrice == null)
            {
                resultTaxPrice = taxPrice;
                if (foundTaxObject != null && resultTaxPrice != null){ resultTaxPrice.WriteReasonTax( foundTaxObject.OcredObj.Value, TaxSearchString[foundTaxObject.KeywordIndex]); }
            }
            // The consistency check compares the summed result with the sum of the per-kind
            // fields. AddTaxValue skips an amount equal to the running sum, so GST 5 plus PST 5
            // gives a result of 5 against fields summing to 10. This mismatch empties every field
            // except Tax_HST, which is replaced by a copy of the result, 5. A general tax of 12
            // with no per-kind fields also fails the check (12 against 0) and becomes Tax_HST.
            if ((resultTaxPrice?.Amount ?? 0) != (Parent.Tax_HST?.Amount ?? 0) + (Parent.Tax_GST?.Amount ?? 0) + (Parent.Tax_PST?.Amount ?? 0) + (Parent.Tax_QST?.Amount ?? 0) + (Parent.Tax_Other?.Amount ?? 0))
            {
                Parent.Tax_GST = null;
                Parent.Tax_PST = null;
                Parent.Tax_QST = null;
                Parent.Tax_Other = null;
                if (resultTaxPrice != null)
                {
                    Parent.Tax_HST = new AmountOcredObject(resultTaxPrice);
                }
            }
            // Each stored tax object gets its rectangle refreshed from the character info before
            // the result is published.
            if (Parent.Tax_HST != null)
            {
                OcredObject tmpObjHst = Parent.Tax_HST;
                interData.ChrInfoList.UpdateOcredObjectRect(tmpObjHst);
            }
            if (Parent.Tax_GST != null)
            {
                OcredObject tmpObjGst = Parent.Tax_GST;
                interData.ChrInfoList.UpdateOcredObjectRect(tmpObjGst);
            }
            if (Parent.Tax_PST != null)
            {
                OcredObject tmpObjPst = Parent.Tax_PST;
                interData.ChrInfoList.UpdateOcredObjectRect(tmpObjPst);
            }
            if (Parent.Tax_QST != null)
            {
                OcredObject tmpObjQst = Parent.Tax_QST;
                interData.ChrInfoList.UpdateOcredObjectRect(tmpObjQst);
            }
            if (Parent.Tax_Other != null)
            {
                OcredObject tmpObjOther = Parent.Tax_Other;
                interData.ChrInfoList.UpdateOcredObjectRect(tmpObjOther);
            }
            OcredObject tmpObj = resultTaxPrice;
            interData.ChrInfoList.UpdateOcredObjectRect(tmpObj);

            Parent.Tax = resultTaxPrice;

            // Value is rewritten from Amount, and reliability is adjusted from the per-kind
            // entries' reliabilities, with 0 used when they are null.
            if (Parent?.Tax?.Amount != null)
            {
                Parent.Tax.Value = resultTaxPrice?.Amount.ToString();
                Parent.Tax.AdjustReliability(Parent.Tax_HST?.Reliability + Parent.Tax_GST?.Reliability ?? Parent.Tax_PST?.Reliability + Parent.Tax_QST?.Reliability + Parent.Tax_Other?.Reliability ?? 0, "Concat releabilith");
            }

            return resultTaxPrice != null;
        }

        /// <summary>
        /// Used as the fallback callback for HST, GST, PST and QST. resultPrice is assigned on
        /// every call that passes the length check, and that assignment can be null.
        /// </summary>
        public bool SerachUnderKeywordDelegate(OcredObject tmpKeywordObj, InvoiceIntermediateOcredData interData, ref AmountOcredObject resultPrice, string[] ignoreList)
        {
            if (tmpKeywordObj.Value.Replace(" ", "").Length > TOO_LONG_LENGTH)
            {
                // Prevent it from reading "Net Amount GST 48445.55" as kw.
                return false;
            }

            // The lookup tries below the keyword first and then to its right.
            resultPrice = SearchUnderPrice(tmpKeywordObj, interData, ignoreList);

            if (resultPrice != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Search
        /// </summary>
        /// <param name="tmpKeywordObj"></param>
        /// <param name="interData"></param>
        /// <returns></returns>
        public AmountOcredObject SearchUnderPrice(OcredObject tmpKeywordObj, InvoiceIntermediateOcredData interData, string[] IgnoreList)
        {
            // The keyword's rectangle must be current before the neighbour searches, which locate
            // prices relative to it.
            interData.ChrInfoList.UpdateOcredObjectRect(tmpKeywordObj);
            var test = OcrHelper.SearchUnderKeyword(interData.ocredObjectList, tmpKeywordObj, Parent.PRICE_EXPRESSION_FORTAXLIST, IgnoreList, 7, interData.OcredString);
            if (!string.IsNullOrEmpty(test.Value))
            {
                return Parent.SearchPrice(test);
            }
            else
            {
                // Used only when nothing price-like was found under the keyword.
                test = OcrHelper.SearchRightSideKeyword(interData.ocredObjectList, tmpKeywordObj, Parent.PRICE_EXPRESSION_FORTAXLIST, IgnoreList, 7, interData.OcredString);
                if (!string.IsNullOrEmpty(test.Value))
                {
                    return Parent.SearchPrice(test);
                }
            }

            // After both directions fail, the keyword area is widened and both searches run again
            // in the same order. Null is returned only when all four searches fail.
            Parent.ExpandKeywordArea(interData, tmpKeywordObj);

            test = OcrHelper.SearchUnderKeyword(interData.ocredObjectList, tmpKeywordObj, Parent.PRICE_EXPRESSION_FORTAXLIST, IgnoreList, 7, interData.OcredString);
            if (!string.IsNullOrEmpty(test.Value))
            {
                return Parent.SearchPrice(test);
            }
            else
            {
                test = OcrHelper.SearchRightSideKeyword(interData.ocredObjectList, tmpKeywordObj, Parent.PRICE_EXPRESSION_FORTAXLIST, IgnoreList, 7, interData.OcredString);
                if (!string.IsNullOrEmpty(test.Value))
                {
                    return Parent.SearchPrice(test);
                }
            }

            return null;
        }

        /// <summary>
        /// Adds one tax amount into the running result and sets the parent's currency to CAD on
        /// every call.
        /// </summary>
        protected virtual void AddTaxValue(ref AmountOcredObject result, AmountOcredObject Price)
        {
            Parent.Currency = new CurrencyOcredObject(CurrencyOcredObject.EnumCurrencyType.eCAD);

            // Same Tax Label does not exist
            if (result == null)
            {
                // The first amount is copied so that later additions do not change the per-kind
                // object. Value becomes the invariant-culture string of Amount, for example 12.5
                // becomes "12.5".
                result = new AmountOcredObject(Price);
                result.Value = result.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                // AmountValue does not exist. If the bottom is the same, it's skip.
                if (result.Amount != Price.Amount)
                {
                    // An amount equal to the current sum is not added at all.
                    result.Amount += Price.Amount;
                    result.Value = result.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    // The spans merge when the gap between them is under 30. For example, 100–140
                    // and 150–180 give 150−140=10 and merge into 100–180, while 100–140 and
                    // 200–230 give 60, which resets the rectangle.
                    if (Math.Max(result.Begin, Price.Begin) - Math.Min(result.End, Price.End) < 30)
                    {
                        result.Begin = Math.Min(result.Begin, Price.Begin);
                        result.End = Math.Max(result.End, Price.End);
                    }
                    else
                    {
                        result.ResetRectInfo();
                    }
                }
            }
        }
    }
}
