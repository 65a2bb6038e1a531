using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Accounting.Invoice.EN
{
    /// <summary>
    /// US payment analysis: the total (with the subtotal) first, then the sales tax, which
    /// compares its amounts with the total found.
    /// </summary>
    public class InvoiceOcrENPaymentAnalyzer : InvoiceOcrPaymentAnalyzerBase
    {
        /// <summary>
        /// Integer part of an amount: comma thousands groups ("1,234") or plain digits.
        /// </summary>
        public const string PRICE_INT = @"(?<PriceInt>-?\d{1,3}(,\d{3})+|-?\d+)";

        /// <summary>
        /// Two cents digits; a following "%" means a rate, not an amount.
        /// </summary>
        public const string PRICE_DEC = @"(?<PriceDec>\d{2})\b(?!\s?%)";

        /// <summary>
        /// Right after the label, "$" then an amount with a dot before the cents: "Total: $108.00".
        /// </summary>
        public const string PRICE_EXPRESSION_FOR_TOTAL0 = @"[\:\b \t]*\$\s?" + PRICE_INT + @"\." + PRICE_DEC;

        /// <summary>
        /// Other text may stand between the label and the "$": "Total Due (USD): $108.00".
        /// </summary>
        public const string PRICE_EXPRESSION_FOR_TOTAL1 = @"[^\d\n]*?\$\s?" + PRICE_INT + @"[.,]\s?" + PRICE_DEC;

        /// <summary>
        /// No currency sign: "Total 108.00" or "Total 114,98 $".
        /// </summary>
        public const string PRICE_EXPRESSION_FOR_TOTAL2 = @"[^\d\n]*?\b" + PRICE_INT + @"[.,]\s?" + PRICE_DEC;

        /// <summary>
        /// Whole dollars after "$": "Total $108".
        /// </summary>
        public const string PRICE_EXPRESSION_FOR_TOTAL3 = @"[\:\b \t]*\$\s?" + PRICE_INT + @"\b(?![.,]\d)(?!\s?%)";

        /// <summary>
        /// An amount with cents, alone in a word or after a label: "$8.00", "8.00".
        /// </summary>
        public const string PRICE_EXPRESSION_FOR_TAX0 = @"[\:\b \t]*\$?\s?" + PRICE_INT + @"\." + PRICE_DEC;

        /// <summary>
        /// Same with a comma before the cents: "8,00".
        /// </summary>
        public const string PRICE_EXPRESSION_FOR_TAX1 = @"[\:\b \t]*\$?\s?" + PRICE_INT + @"[.,]\s?" + PRICE_DEC;

        public override string[] PRICE_EXPRESSION_FORTOTALLIST
        {
            get
            {
                return new string[]
                {
                    PRICE_EXPRESSION_FOR_TOTAL0,
                    PRICE_EXPRESSION_FOR_TOTAL1,
                    PRICE_EXPRESSION_FOR_TOTAL2,
                    PRICE_EXPRESSION_FOR_TOTAL3,
                };
            }
        }

        public override string[] PRICE_EXPRESSION_FORTAXLIST
        {
            get
            {
                return new string[]
                {
                    PRICE_EXPRESSION_FOR_TAX0,
                    PRICE_EXPRESSION_FOR_TAX1,
                };
            }
        }

        /// <summary>
        /// The amount to pay, most specific label first; a bare "Total" comes last.
        /// </summary>
        public override string[] searchTotalKeywordList
        {
            get
            {
                return new string[]
                {
                    @"\bTotal\s*Amount\s*Due",
                    @"\bAmount\s*Due",
                    @"\bBalance\s*Due",
                    @"\bTotal\s*Due",
                    @"\bInvoice\s*Total",
                    @"\bGrand\s*Total",
                    @"\bAmount\s*Payable",
                    @"\bTotal\b",
                };
            }
        }

        /// <summary>
        /// Lines that hold the word "Total" or "Due" but another amount.
        /// </summary>
        public override string[] ignoreTotalList
        {
            get
            {
                return new string[]
                {
                    @"\bSub[\s\-]?Total",
                    @"\bTotal\s*(Sales\s*)?Tax",
                    @"\bTax\s*Total",
                    @"\bTotal\s*\(?(before|ex|excl\w*\.?|excluding|pre)[\s\-]*(tax|GST)",
                    @"\bTotal\s*(Qty|Quantity|Items?|Units?|Hours?|Weight|Pieces|Discount|Savings)",
                    @"\b(Previous|Prior|Opening)\s*Balance",
                    @"\bPast\s*Due",
                    @"\bPayments?\s*(Received|Applied)",
                };
            }
        }

        public override string[] searchSubTotalKeywordList
        {
            get
            {
                return new string[]
                {
                    @"\bSub[\s\-]?Total",
                    @"\bSous[\s\-]?total",
                    @"\bTotal\s*\(?(before|ex|excl\w*\.?|excluding|pre)[\s\-]*(tax|GST)",
                    @"\bAmount\s*before\s*tax",
                };
            }
        }

        public override void InitializeElementAnalyzer()
        {
            // The total runs before the tax, which compares its amounts with the total.
            ElementAnalyzers = new InvoiceOcrPaymentAnalyzerBase.AbsInvoiceOcrPaymentElementAnalyzer[]
            {
                new InvoiceOcrENPayment_TotalAnalyzer(this),
                new InvoiceOcrENPayment_TaxAnalyzer(this),
            };
        }

        public InvoiceOcrENPaymentAnalyzer()
        {
            InitializeElementAnalyzer();
        }
    }

    /// <summary>
    /// Finds the subtotal and the total from their labels. A total below the subtotal was read
    /// from another line and is dropped; with no total the largest amount on the page is used.
    /// </summary>
    public class InvoiceOcrENPayment_TotalAnalyzer : InvoiceOcrPaymentAnalyzerBase.AbsInvoiceOcrPaymentElementAnalyzer
    {
        /// <summary>
        /// Amounts considered when no total label is found: "$1,234.56", "$12.34", "1,234.56",
        /// "12.34".
        /// </summary>
        public virtual string[] searchMaxValueExpression
        {
            get
            {
                return new string[]
                {
                    @"\$\s?\d{1,3}(,\d{3})+\.\d{2}\b(?!\s?%)",
                    @"\$\s?\d+\.\d{2}\b(?!\s?%)",
                    @"\b\d{1,3}(,\d{3})+\.\d{2}\b(?!\s?%)",
                    @"\b\d+\.\d{2}\b(?!\s?%)",
                };
            }
        }

        public InvoiceOcrENPayment_TotalAnalyzer(InvoiceOcrENPaymentAnalyzer parent)
            : base(parent)
        {
        }

        public override bool AnalyzeElementMethod(InvoiceIntermediateOcredData interData)
        {
            string text = interData.OcredString;

            Parent.SubTotal = SearchLabeledAmount(text, Parent.searchSubTotalKeywordList, null, true);

            // The last labelled total on the page is taken; the total usually closes the invoice.
            var total = SearchLabeledAmount(text, Parent.searchTotalKeywordList, Parent.ignoreTotalList, false);
            if (total != null && Parent.SubTotal != null && total.Amount < Parent.SubTotal.Amount)
            {
                total = null;
            }
            if (total == null)
            {
                total = SearchMaxValue(text);
                total?.AdjustReliability(-30, "Use max value");
            }

            if (Parent.SubTotal != null)
            {
                interData.ChrInfoList.UpdateOcredObjectRect(Parent.SubTotal);
            }
            if (total != null)
            {
                interData.ChrInfoList.UpdateOcredObjectRect(total);
            }
            Parent.Total = total;
            return total != null;
        }

        /// <summary>
        /// The first label, in list order, followed on its line by an amount above zero.
        /// </summary>
        protected AmountOcredObject SearchLabeledAmount(string text, string[] keywords, string[] ignoreList, bool useFirstTarget)
        {
            var patterns = InvoiceOcrPaymentAnalyzerBase.JoinExpressions(keywords, Parent.PRICE_EXPRESSION_FORTOTALLIST);
            AmountOcredObject result = null;
            OcrHelper.SearchString(text, patterns, ignoreList, useFirstTarget, 0, (ref CFoundObject canInfo) =>
            {
                var price = Parent.SearchPrice2(canInfo.OcredObj, patterns[canInfo.KeywordIndex]);
                if (price != null && price.Amount > 0)
                {
                    result = price;
                    return true;
                }
                return false;
            });
            return result;
        }

        /// <summary>
        /// The largest amount on the page.
        /// </summary>
        protected AmountOcredObject SearchMaxValue(string text)
        {
            AmountOcredObject max = null;
            foreach (var expression in searchMaxValueExpression)
            {
                foreach (Match match in Regex.Matches(text, expression, RegexOptions.IgnoreCase))
                {
                    var price = Parent.SearchPrice(new OcredObject(match.Value, match.Index, match.Index + match.Length - 1, 0, 0, 0, 0));
                    if (price != null && (max == null || price.Amount > max.Amount))
                    {
                        max = price;
                    }
                }
            }
            return max;
        }
    }

    /// <summary>
    /// US sales tax labels. The US has one sales tax, so the Canadian kinds (HST, GST, PST, QST)
    /// are empty here.
    /// </summary>
    public class TaxENKeywordSearchRegexPatterns : ITaxKeywordSearchRegexPatterns
    {
        /// <summary>
        /// Amount patterns for a tax, after a label or alone in a word.
        /// </summary>
        public virtual string[] PRICE_EXPRESSION_FORTAXLIST
        {
            get
            {
                return new string[]
                {
                    InvoiceOcrENPaymentAnalyzer.PRICE_EXPRESSION_FOR_TAX0,
                    InvoiceOcrENPaymentAnalyzer.PRICE_EXPRESSION_FOR_TAX1,
                };
            }
        }

        /// <summary>
        /// Joined after a tax label: any rate such as "(8%)" or "8.25 %" is skipped, then the
        /// amount with its cents.
        /// </summary>
        public virtual string[] TaxExpressionString
        {
            get
            {
                return new string[]
                {
                    @"[^\n\d]*?(\(?\d{1,2}([.,]\d{1,3})?\s?%\)?)?[^\n\d]*?\$?\s?" + InvoiceOcrENPaymentAnalyzer.PRICE_INT + @"\." + InvoiceOcrENPaymentAnalyzer.PRICE_DEC,
                    @"[^\n\d]*?(\(?\d{1,2}([.,]\d{1,3})?\s?%\)?)?[^\n\d]*?\$?\s?" + InvoiceOcrENPaymentAnalyzer.PRICE_INT + @"[.,]\s?" + InvoiceOcrENPaymentAnalyzer.PRICE_DEC,
                };
            }
        }

        /// <summary>
        /// Tax labels, most specific first.
        /// </summary>
        public virtual string[] SearchTaxKeywordList
        {
            get
            {
                return new string[]
                {
                    @"\bSales\s*Tax",
                    @"\bTotal\s*Tax",
                    @"\bTax\s*Amount",
                    @"\bTax(es)?\b",
                    @"\bVAT\b",
                };
            }
        }

        public virtual string[] TaxSearchString
        {
            get { return InvoiceOcrPaymentAnalyzerBase.JoinExpressions(SearchTaxKeywordList, TaxExpressionString); }
        }

        /// <summary>
        /// Tax words that do not label the tax amount: registration numbers, exemptions, the
        /// taxable base and totals that include the tax.
        /// </summary>
        public virtual string[] TaxIgnoreSearchString
        {
            get
            {
                return new string[]
                {
                    @"\bTax\s*(ID|No\.?|Number|#|Reg\w*|Exempt\w*|Invoice)",
                    @"\bTaxable\b",
                    @"\b(pre|before|excl\w*\.?|excluding|incl\w*\.?|including|plus)[\s\-]*tax(es)?",
                    @"\bnon[\s\-]?tax",
                };
            }
        }

        public virtual string[] HSTSearchString { get { return new string[0]; } }
        public virtual string[] GSTSearchString { get { return new string[0]; } }
        public virtual string[] PSTSearchString { get { return new string[0]; } }
        public virtual string[] QSTSearchString { get { return new string[0]; } }
        public virtual string[] OtherSearchString { get { return new string[0]; } }

        public virtual string[] HSTIgnoreSearchString { get { return new string[0]; } }
        public virtual string[] GSTIgnoreSearchString { get { return new string[0]; } }
        public virtual string[] PSTIgnoreSearchString { get { return new string[0]; } }
        public virtual string[] QSTIgnoreSearchString { get { return new string[0]; } }
        public virtual string[] OtherIgnoreSearchString { get { return new string[0]; } }

        public virtual string[] HSTSearchWordString { get { return new string[0]; } }
        public virtual string[] GSTSearchWordString { get { return new string[0]; } }
        public virtual string[] PSTSearchWordString { get { return new string[0]; } }
        public virtual string[] QSTSearchWordString { get { return new string[0]; } }
        public virtual string[] OtherSearchWordString { get { return new string[0]; } }

        public virtual string[] HSTIgnoreSearchWordString { get { return new string[0]; } }
        public virtual string[] GSTIgnoreSearchWordString { get { return new string[0]; } }
        public virtual string[] PSTIgnoreSearchWordString { get { return new string[0]; } }
        public virtual string[] QSTIgnoreSearchWordString { get { return new string[0]; } }
    }

    /// <summary>
    /// US sales tax step.
    /// </summary>
    public class InvoiceOcrENPayment_TaxAnalyzer : InvoiceOcrPayment_TaxAnalyzerBase
    {
        public InvoiceOcrENPayment_TaxAnalyzer(InvoiceOcrENPaymentAnalyzer parent)
            : base(parent, new TaxENKeywordSearchRegexPatterns())
        {
        }
    }
}
