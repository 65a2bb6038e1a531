using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Accounting.Invoice
{
    /// <summary>
    /// Invoice payment analysis: runs its element analyzers (total, then tax) in order over the
    /// same intermediate data. They read and write the amounts kept here, and the price search
    /// helpers they share live here too.
    /// </summary>
    public class InvoiceOcrPaymentAnalyzerBase : IInvoiceOcrElementAnalyzer
    {
        /// <summary>
        /// One payment step; it reads from and writes to the parent's amounts.
        /// </summary>
        public abstract class AbsInvoiceOcrPaymentElementAnalyzer
        {
            protected InvoiceOcrPaymentAnalyzerBase Parent { get; private set; }

            public AbsInvoiceOcrPaymentElementAnalyzer(InvoiceOcrPaymentAnalyzerBase parent)
            {
                Parent = parent ?? throw new ArgumentNullException("InvoiceOcrPaymentAnalyzer is null.");
            }

            /// <summary>
            /// Returns true when the step found its value.
            /// </summary>
            public abstract bool AnalyzeElementMethod(InvoiceIntermediateOcredData interData);
        }

        protected AbsInvoiceOcrPaymentElementAnalyzer[] _elementAnalyzers;

        protected virtual AbsInvoiceOcrPaymentElementAnalyzer[] ElementAnalyzers
        {
            get { return _elementAnalyzers; }
            set { _elementAnalyzers = value; }
        }

        public virtual AmountOcredObject Total { get; set; }
        public virtual AmountOcredObject SubTotal { get; set; }
        public virtual AmountOcredObject Tax { get; set; }
        public virtual AmountOcredObject Tax_GST { get; set; }
        public virtual AmountOcredObject Tax_HST { get; set; }
        public virtual AmountOcredObject Tax_PST { get; set; }
        public virtual AmountOcredObject Tax_QST { get; set; }
        public virtual AmountOcredObject Tax_Other { get; set; }
        public virtual CurrencyOcredObject Currency { get; set; }

        /// <summary>
        /// Labels of the amount to pay, most specific first.
        /// </summary>
        public virtual string[] searchTotalKeywordList { get { return new string[0]; } }

        /// <summary>
        /// Labels whose amount is never the total; a total candidate overlapping one is skipped.
        /// </summary>
        public virtual string[] ignoreTotalList { get { return new string[0]; } }

        /// <summary>
        /// Labels of the amount before tax.
        /// </summary>
        public virtual string[] searchSubTotalKeywordList { get { return new string[0]; } }

        /// <summary>
        /// Amount patterns joined after a total or subtotal label, strictest first. Each holds the
        /// named groups PriceInt and, when there are cents, PriceDec.
        /// </summary>
        public virtual string[] PRICE_EXPRESSION_FORTOTALLIST { get { return new string[0]; } }

        /// <summary>
        /// Amount patterns for a tax amount, used both after a label and on a single word; they
        /// hold the same named groups.
        /// </summary>
        public virtual string[] PRICE_EXPRESSION_FORTAXLIST { get { return new string[0]; } }

        /// <summary>
        /// Builds the element analyzers; each region overrides it.
        /// </summary>
        public virtual void InitializeElementAnalyzer()
        {
        }

        /// <summary>
        /// The amounts are cleared first, so nothing from an earlier invoice is left over.
        /// </summary>
        public virtual void Clean()
        {
            Total = null;
            SubTotal = null;
            Tax = null;
            Tax_GST = null;
            Tax_HST = null;
            Tax_PST = null;
            Tax_QST = null;
            Tax_Other = null;
            Currency = null;
        }

        public virtual InvoiceOcrAnalyzedData[] AnalyzeMethod(InvoiceIntermediateOcredData interData)
        {
            Clean();
            if (ElementAnalyzers != null)
            {
                foreach (var element in ElementAnalyzers)
                {
                    element?.AnalyzeElementMethod(interData);
                }
            }

            return new InvoiceOcrAnalyzedData[]
            {
                new InvoiceOcrAnalyzedData(InvoiceOcredData.TotalKey, Total),
                new InvoiceOcrAnalyzedData(InvoiceOcredData.SubTotalKey, SubTotal),
                new InvoiceOcrAnalyzedData(InvoiceOcredData.TaxKey, Tax),
                new InvoiceOcrAnalyzedData(InvoiceOcredData.Tax_GSTKey, Tax_GST),
                new InvoiceOcrAnalyzedData(InvoiceOcredData.Tax_HSTKey, Tax_HST),
                new InvoiceOcrAnalyzedData(InvoiceOcredData.Tax_PSTKey, Tax_PST),
                new InvoiceOcrAnalyzedData(InvoiceOcredData.Tax_QSTKey, Tax_QST),
                new InvoiceOcrAnalyzedData(InvoiceOcredData.Tax_OtherKey, Tax_Other),
                new InvoiceOcrAnalyzedData(InvoiceOcredData.CurrencyKey, Currency),
            };
        }

        /// <summary>
        /// Every label joined with every amount pattern, label order first.
        /// </summary>
        public static string[] JoinExpressions(string[] keywords, string[] expressions)
        {
            return keywords.SelectMany(keyword => expressions.Select(expression => keyword + expression)).ToArray();
        }

        /// <summary>
        /// Finds the first amount in srcObj's text with the tax amount patterns; positions are
        /// shifted to the whole text. Null when there is none.
        /// </summary>
        public virtual AmountOcredObject SearchPrice(OcredObject srcObj)
        {
            if (string.IsNullOrEmpty(srcObj?.Value))
            {
                return null;
            }
            var expressions = PRICE_EXPRESSION_FORTAXLIST;
            for (int i = 0; i < expressions.Length; i++)
            {
                var result = ParsePrice(srcObj, expressions[i]);
                if (result != null)
                {
                    // Each looser pattern needed costs 3 points.
                    result.AdjustReliability(-(i * 3), "Search Price Expression");
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the amount out of found, the text a label-and-amount pattern matched, with that
        /// same pattern; falls back to SearchPrice when the pattern does not match again.
        /// </summary>
        public virtual AmountOcredObject SearchPrice2(OcredObject found, string expression)
        {
            if (string.IsNullOrEmpty(found?.Value))
            {
                return null;
            }
            return ParsePrice(found, expression) ?? SearchPrice(found);
        }

        /// <summary>
        /// Matches expression in srcObj's text and builds the amount from PriceInt and PriceDec.
        /// Anything but digits inside PriceInt is a thousands mark or a misread sign; "1 234" and
        /// "1,234" both give 1234. The box is PriceInt to PriceDec.
        /// </summary>
        protected virtual AmountOcredObject ParsePrice(OcredObject srcObj, string expression)
        {
            Match match;
            try
            {
                match = Regex.Match(srcObj.Value, expression, RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                return null;
            }
            if (!match.Success || !match.Groups["PriceInt"].Success)
            {
                return null;
            }

            var intGroup = match.Groups["PriceInt"];
            var decGroup = match.Groups["PriceDec"];
            string intPart = Regex.Replace(intGroup.Value, @"[^\d\-]", "");
            string decPart = decGroup.Success ? Regex.Replace(decGroup.Value, @"\s", "") : string.Empty;
            if (intPart == "-" || intPart.Length == 0)
            {
                return null;
            }
            string value = decPart.Length > 0 ? intPart + "." + decPart : intPart;
            if (!decimal.TryParse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal amount))
            {
                return null;
            }

            int begin = intGroup.Index;
            int end = decGroup.Success ? decGroup.Index + decGroup.Length - 1 : intGroup.Index + intGroup.Length - 1;
            var priceObj = new OcredObject(srcObj)
            {
                Value = value,
                Begin = srcObj.Begin + begin,
                End = srcObj.Begin + end,
            };
            var result = new AmountOcredObject(priceObj, amount);
            if (decPart.Length == 0)
            {
                result.AdjustReliability(-10, "No cents in price string");
            }
            return result;
        }

        /// <summary>
        /// Widens keyword over the words beside it on the same line that are not amounts, such as
        /// "(5%)" after "GST", so a search under it covers the whole label. Begin, End and the box
        /// are updated in place.
        /// </summary>
        public virtual void ExpandKeywordArea(InvoiceIntermediateOcredData interData, OcredObject keyword)
        {
            if (keyword == null || interData?.ocredObjectList == null)
            {
                return;
            }
            interData.ChrInfoList.UpdateOcredObjectRect(keyword);
            int height = Math.Max(keyword.Height, 1);
            bool expanded = true;
            while (expanded)
            {
                expanded = false;
                foreach (var word in interData.ocredObjectList)
                {
                    if (word.End < keyword.Begin - 40 || word.Begin > keyword.End + 40)
                    {
                        continue;
                    }
                    if ((word.Begin >= keyword.Begin && word.End <= keyword.End) || !OcrHelper.IsHorizontalOverlapingCenterPoint(keyword, word))
                    {
                        continue;
                    }
                    bool nextToRight = word.Left >= keyword.Right && word.Left - keyword.Right <= height * 2;
                    bool nextToLeft = word.Right <= keyword.Left && keyword.Left - word.Right <= height * 2;
                    if ((nextToRight || nextToLeft) && OcrHelper.IsTargetExpressionMatch(word, PRICE_EXPRESSION_FORTAXLIST) == false)
                    {
                        keyword.Begin = Math.Min(keyword.Begin, word.Begin);
                        keyword.End = Math.Max(keyword.End, word.End);
                        int left = Math.Min(keyword.Left, word.Left);
                        int top = Math.Min(keyword.Top, word.Top);
                        int right = Math.Max(keyword.Right, word.Right);
                        int bottom = Math.Max(keyword.Bottom, word.Bottom);
                        keyword.Left = left;
                        keyword.Top = top;
                        keyword.Width = right - left;
                        keyword.Height = bottom - top;
                        expanded = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tax step for one region's tax labels. This base reads a single sales tax: a tax label with
    /// an amount on its line, else an amount under or right of a tax label; with no tax label but
    /// both totals known, the tax is the total less the subtotal.
    /// </summary>
    public class InvoiceOcrPayment_TaxAnalyzerBase : InvoiceOcrPaymentAnalyzerBase.AbsInvoiceOcrPaymentElementAnalyzer
    {
        /// <summary>
        /// The region's tax keyword patterns.
        /// </summary>
        protected ITaxKeywordSearchRegexPatterns SearchPatternImpl_ { get; private set; }

        public InvoiceOcrPayment_TaxAnalyzerBase(InvoiceOcrPaymentAnalyzerBase parent, ITaxKeywordSearchRegexPatterns searchPattern)
            : base(parent)
        {
            SearchPatternImpl_ = searchPattern ?? throw new ArgumentNullException("Tax regex pattern is null.");
        }

        public override bool AnalyzeElementMethod(InvoiceIntermediateOcredData interData)
        {
            AmountOcredObject tax = null;
            var searchList = SearchPatternImpl_.TaxSearchString;
            CFoundObject found = OcrHelper.SearchString(interData.OcredString, searchList, SearchPatternImpl_.TaxIgnoreSearchString, true, 0, null);
            if (found != null)
            {
                tax = Parent.SearchPrice2(found.OcredObj, searchList[found.KeywordIndex]);
                tax?.WriteReasonTax(found.OcredObj.Value, searchList[found.KeywordIndex]);
            }

            // An amount equal to the total is the total read by mistake.
            if (tax != null && Parent.Total != null && tax.Amount == Parent.Total.Amount)
            {
                tax = null;
            }

            if (tax == null && interData.ocredObjectList != null)
            {
                // A label in one cell and its amount in the cell below or to the right.
                OcrHelper.SearchString(interData.OcredString, SearchPatternImpl_.SearchTaxKeywordList, SearchPatternImpl_.TaxIgnoreSearchString, true, 0, (ref CFoundObject canInfo) =>
                {
                    var price = SearchPriceNearKeyword(canInfo.OcredObj, interData);
                    if (price != null && (Parent.Total == null || price.Amount != Parent.Total.Amount))
                    {
                        tax = price;
                        return true;
                    }
                    return false;
                });
            }

            if (tax == null && Parent.SubTotal != null && Parent.Total != null
                && Parent.SubTotal.Amount > 0 && Parent.SubTotal.Amount < Parent.Total.Amount
                && (Parent.Total.Amount - Parent.SubTotal.Amount) / Parent.Total.Amount < 0.5M)
            {
                // No tax line: the difference of the totals is the tax when it is under half the
                // total, e.g. 100.00 and 108.00 give 8.00.
                tax = new AmountOcredObject(new OcredObject(), Parent.Total.Amount - Parent.SubTotal.Amount);
                tax.Value = tax.Amount.ToString(CultureInfo.InvariantCulture);
                tax.AdjustReliability(-50, "Tax from Total - SubTotal");
            }
            else if (tax != null)
            {
                interData.ChrInfoList.UpdateOcredObjectRect(tax);
            }

            Parent.Tax = tax;
            return tax != null;
        }

        /// <summary>
        /// The nearest amount under the label, else right of it; the label is widened once over
        /// its neighbouring words when neither holds one.
        /// </summary>
        protected AmountOcredObject SearchPriceNearKeyword(OcredObject keyword, InvoiceIntermediateOcredData interData)
        {
            var expressions = Parent.PRICE_EXPRESSION_FORTAXLIST;
            interData.ChrInfoList.UpdateOcredObjectRect(keyword);
            for (int pass = 0; pass < 2; pass++)
            {
                var word = OcrHelper.SearchUnderKeyword(interData.ocredObjectList, keyword, expressions, null, 7, interData.OcredString);
                if (string.IsNullOrEmpty(word.Value))
                {
                    word = OcrHelper.SearchRightSideKeyword(interData.ocredObjectList, keyword, expressions, null, 7, interData.OcredString);
                }
                if (!string.IsNullOrEmpty(word.Value))
                {
                    return Parent.SearchPrice(word);
                }
                Parent.ExpandKeywordArea(interData, keyword);
            }
            return null;
        }
    }
}
