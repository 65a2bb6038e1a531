/*
 * Extracts a receipt's tax both as one total and as HST, GST/TPS, PST, QST/TVQ and other parts,
 * and writes them onto the parent analyzer. Each part is searched independently with its own
 * pattern and ignore lists, and a QST hit discards the PST hit. Found parts are summed through
 * AddTaxValue, which also sets the currency to CAD; if no part is found, the generic tax search
 * result is used as the total. When that total differs from the parts stored on the parent, the
 * parts are replaced by a single HST entry. The total's reliability is then adjusted by the parts'
 * reliabilities.
 */
using Mivolix.OCR.Accounting.Receipt.EN;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    public class RecieptOcrENCAPayment_TaxAnalyzer : RecieptOcrENPayment_TaxAnalyzer
    {
        /// <summary>
        /// Expression for Tax detection
        /// </summary>
        protected override string[] SearchTaxList
        {
            // Appends a "Sales Tax"/"Sales Tex" pattern at the end; its index matters because
            // AnalyzeElementMethod subtracts 3 reliability per keyword index.
            get => base.SearchTaxList.Concat(new string[]
                {
                   "Sales T[ea]x " + Parent.PRICE_EXPRESSION_FORTAX
                }).ToArray();
        }
        /// <summary>
        /// Keyword List to remove from Tax text
        /// </summary>
        protected override string[] IgnoreTexList
        {
            get =>
                base.IgnoreTexList.Concat(new string[]
                {
                    "PURCHASE",
                    "NON [Tl]AX ",
                    "TAX PRODUCT",
                    "Cake",
                    "Tax Free",
                    @"TA\d",
                    @"TX\d",
                    @"TPS\s\(.{1,3}\)\sTAXE",
                    @"TVQ\s\(.{1,7}\)\sTAXE",
                    @"T\.P\.S\.\s\(Taxe\)",
                    @"T\.V\.[QO]\.\s\(Taxe\)",
                    @"HST\s\(.{1,8}\)\sTax",
                    "RAKE", // OCR Issue
                    // specific manufacture taxes don't match to Any GST/HST/TPS Ty
                    @"TAXE\. FEDE[RP]AL[EL]"
                }).ToArray();
        }

        /// <summary>
        /// Ignore list for the QST search, built from the GST/TPS and other-tax patterns plus two
        /// literal words.
        /// </summary>
        protected string[] IgnoreQSTTexList
        {
            get => SearchGSTTPSTaxList.Concat(SearchOtherTaxList.Concat(new string[] { "COSTCO", "OSTCO" }).ToArray()).ToArray();
        }

        /// <summary>
        /// Ignore list for the other-tax search, made of the HST, GST/TPS, PST and QST/TVQ
        /// patterns.
        /// </summary>
        protected string[] IgnoreOtherTaxList
        {
            get => SearchHSTTaxList.Concat(SearchGSTTPSTaxList.Concat(SearchPSTTaxList.Concat(SearchQSTTVQTaxList).ToArray()).ToArray()).ToArray();
        }

        /// <summary>
        /// Search Expression
        /// </summary>
        private string[] SearchTPSTaxList
        {
            // The tempered part ((?!TV[QO0]).)* stops a match from spanning a TVQ label (or its
            // TVO/TV0 readings) before the amount, so a combined TPS/TVQ line does not yield the
            // TVQ value as TPS; the TPS/GST form uses its own number pattern instead of the tax
            // price expression.
            get => new string[]
            {
                @"\b[TUI]PS((?!TV[QO0]|TVP).)*" + Parent.PRICE_EXPRESSION_FORTAX,

                @"T[.]P[.]S((?!TV[QO0]).)*" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\bTPS\/T[VU][RH]((?!TV[QO0]).)*" + Parent.PRICE_EXPRESSION_FORTAX,
                @"\bTPS((?!TV[QO0]).)*TAXE " + Parent.PRICE_EXPRESSION_FORTAX,
                @"\bTPS\/GST((?!TV[QO0]).)*\d{1,3}[\,\.]?\d{1,2}\b",
                @"TPS - Carb[^VQ\n]*" + Parent.PRICE_EXPRESSION_FORTAX,
            };
        }

        protected virtual string[] IgnoreTVQTaxList
        {
            get => new string[]
            {
                    @"[GST|PST|HST] Reg",
                    "TOTAL",
                    "OST",
                    "TVH"
            };
        }
        /// <summary>
        /// Adds TOTAL, PST and any TVC/TVQ/TVO/TVU label to the inherited TPS ignore list.
        /// </summary>
        protected override string[] IgnoreTPSTaxList
        {
            get => base.IgnoreTPSTaxList.Concat(new string[]
                {
                    "TOTAL",
                    "psi",
                    "PST",
                    "TV[CQOU]"
                }).ToArray();
        }


        public RecieptOcrENCAPayment_TaxAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }

        public override bool AnalyzeElementMethod()
        {
            AmountOcredObject currentTax = null;
            AmountOcredObject lastTax = null;

            // search complete tax method.
            var foundObj = OcrHelper.SearchString(Parent.OcredString, SearchTaxList, IgnoreTexList);
            if (foundObj != null)
            {
                // A lower-priority expression costs reliability, e.g. a match from index 2 of
                // SearchTaxList loses 6 points.
                foundObj.OcredObj.AdjustReliability(-foundObj.KeywordIndex * 3, "Search Expression Index");
                // This generic total is used only when none of the parts below is found.
                currentTax = Parent.SearchPrice(foundObj.OcredObj);
            }
            AmountOcredObject currentHSTTax = null;
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchHSTTaxList, IgnoreHSTTexList);
            if (foundObj != null)
            {
                currentHSTTax = Parent.SearchPrice(foundObj.OcredObj);
            }

            // search GST/TPS method
            AmountOcredObject currentGSTTax = null;
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchGSTTPSTaxList, IgnoreGSTTexList);
            if (foundObj != null)
            {
                currentGSTTax = Parent.SearchPrice(foundObj.OcredObj);
            }
            // search PST Method
            AmountOcredObject currentPSTTax = null;
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPSTTaxList, IgnorePSTTexList);
            if (foundObj != null)
            {
                currentPSTTax = Parent.SearchPrice(foundObj.OcredObj);
            }

            // search QST/TVQ method
            AmountOcredObject currentQSTTax = null;
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchQSTTVQTaxList, IgnoreQSTTexList);
            if (foundObj != null)
            {
                // A QST/TVQ hit clears the PST hit, so only QST enters the sum and PST stays
                // unset.
                currentQSTTax = Parent.SearchPrice(foundObj.OcredObj);
                currentPSTTax = null;
            }

            // search other combination method
            AmountOcredObject currentOtherTax = null;
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchOtherTaxList, IgnoreOtherTaxList);
            if (foundObj != null)
            {
                currentOtherTax = Parent.SearchPrice(foundObj.OcredObj);
            }

            // Parts are summed in the order HST, GST, PST, QST, other; each parent field is
            // written only when its part was found.
            if (currentHSTTax != null)
            {
                AddTaxValue(ref lastTax, currentHSTTax);
                Parent.Tax_HST = currentHSTTax;
            }
            if (currentGSTTax != null)
            {
                AddTaxValue(ref lastTax, currentGSTTax);
                Parent.Tax_GST = currentGSTTax;
            }
            if (currentPSTTax != null)
            {
                AddTaxValue(ref lastTax, currentPSTTax);
                Parent.Tax_PST = currentPSTTax;
            }
            if (currentQSTTax != null)
            {
                AddTaxValue(ref lastTax, currentQSTTax);
                Parent.Tax_QST = currentQSTTax;
            }
            if (currentOtherTax != null)
            {
                AddTaxValue(ref lastTax, currentOtherTax);
                Parent.Tax_Other = currentOtherTax;
            }

            // unify to common Tax expression
            if (lastTax == null)
            {
                // The generic result bypasses AddTaxValue, so on this path the currency is not set
                // here.
                lastTax = currentTax;
            }
            // If the running sum differs from the stored parts, the parts are dropped and the
            // whole amount is kept as HST.
            if ((lastTax?.Amount ?? decimal.Zero)
                != ((Parent.Tax_HST?.Amount ?? decimal.Zero)
                    + (Parent.Tax_GST?.Amount ?? decimal.Zero)
                    + (Parent.Tax_PST?.Amount ?? decimal.Zero)
                    + (Parent.Tax_QST?.Amount ?? decimal.Zero)
                    + (Parent.Tax_Other?.Amount ?? decimal.Zero))
                )
            {
                // Calculated root is differ, this may be OCR tax interleave issue.
                Parent.Tax_GST = null;
                Parent.Tax_PST = null;
                Parent.Tax_QST = null;
                Parent.Tax_Other = null;
                if (lastTax != null)
                {
                    // Example: only the generic search found 1.30, so the stored parts sum to 0
                    // and a new HST object built from the 1.30 total takes their place.
                    Parent.Tax_HST = new AmountOcredObject(lastTax);
                }
            }
            if (Parent.Tax_HST != null)
            {
                Parent.OcredData?.UpdateOcredObjectRect(Parent.Tax_HST);
            }
            if (Parent.Tax_GST != null)
            {
                Parent.OcredData?.UpdateOcredObjectRect(Parent.Tax_GST);
            }
            if (Parent.Tax_PST != null)
            {
                Parent.OcredData?.UpdateOcredObjectRect(Parent.Tax_PST);
            }
            if (Parent.Tax_QST != null)
            {
                Parent.OcredData?.UpdateOcredObjectRect(Parent.Tax_QST);
            }
            if (Parent.Tax_Other != null)
            {
                Parent.OcredData?.UpdateOcredObjectRect(Parent.Tax_Other);
            }
            // Parent.Tax and lastTax are the same object from here on, so the value and
            // reliability changes below apply to the returned total.
            Parent.OcredData?.UpdateOcredObjectRect(lastTax);
            Parent.Tax = lastTax;
            if (Parent?.Tax?.Amount != null)
            {
                // The text is rewritten from Amount so it shows the summed number rather than the
                // first part's OCR text.
                Parent.Tax.Value = lastTax?.Amount.ToString();
                // Each missing tax part counts as zero reliability in the sum.
                Parent.Tax.AdjustReliability((Parent.Tax_HST?.Reliability ?? 0) + (Parent.Tax_GST?.Reliability
                    ?? 0) + (Parent.Tax_PST?.Reliability
                    ?? 0) + (Parent.Tax_QST?.Reliability
                    ?? 0) + (Parent.Tax_Other?.Reliability
                    ?? 0), "Concat releabilith");
            }
            // True whenever either a part or the generic search produced an amount.
            return lastTax != null;
        }

        /// <summary>
        /// Adds Price into result and sets the currency to CAD each time.
        /// </summary>
        protected virtual void AddTaxValue(ref AmountOcredObject result, AmountOcredObject Price)
        {
            Parent.Currency = new CurrencyOcredObject(CurrencyOcredObject.EnumCurrencyType.eCAD);
            if (result == null)
            {
                // The first part is wrapped in a new object, so the additions below change that
                // object rather than the Price passed in.
                result = new AmountOcredObject(Price);
                // Value is reformatted with the invariant culture, so it always uses a dot
                // decimal, e.g. 1.5 becomes "1.5".
                result.Value = result.Amount.ToString(CultureInfo.InvariantCulture);
                return;
            }
            result.Amount += Price.Amount;
            result.Value = result.Amount.ToString(CultureInfo.InvariantCulture);

            // The gap is the later begin minus the earlier end; e.g. spans 10-20 and 25-35 give 5
            // and merge into 10-35, while 10-20 and 60-70 give 40 and the position is reset.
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

        /// <summary>
        /// Turns OCR HST text into a bare amount by cleaning separators and then stripping a label
        /// prefix when the text fits one of the known layouts.
        /// </summary>
        protected virtual string NormalizeReplaceHSTValue(string hstString)
        {
            if (!string.IsNullOrEmpty(hstString))
            {
                // Commas and apostrophes are handled first so the prefix checks below only see dot
                // decimals, e.g. "HST S 3,30'" becomes "HST S 3.30" and then "3.30".
                if (hstString.IndexOf(",") != -1)
                {
                    hstString = hstString.Replace(",", ".");
                }

                if (hstString.IndexOf("'") != -1)
                {
                    hstString = hstString.Replace("'", "");
                }

                // HST S 3.3 => 3,3
                if (OcrHelper.IsMatchExact(hstString, @"HST\sS\s\d\.[0-9][0-9]"))
                {
                    hstString = Regex.Replace(hstString, @"HST\sS\s", "");
                }

                // HST S 0.5 ==> 0.5
                if (OcrHelper.IsMatchExact(hstString, @"HST\s5\s0\.[0-9][0-9]"))
                {
                    hstString = Regex.Replace(hstString, @"HST\s\d\s", "");
                }

                // HST 8- 1.50 ==> 1.50
                if (OcrHelper.IsMatchExact(hstString, @"HST\s8\-\s[1-9]\.[0-9][0-9]"))
                {
                    hstString = Regex.Replace(hstString, @"HST\s8\-\s", "");
                }

                // HST NB 15%  12851 1927.65'
                if (OcrHelper.IsMatchExact(hstString, @"HST.*\d\%\s\d{1,6}.*\d\.\d{2}"))
                {
                    hstString = Regex.Replace(hstString, @"HST\s\d\%\s\d{1,6}\s", "");
                }

                // HST 13% on $39.55 5.14 D
                if (OcrHelper.IsMatchExact(hstString, @"HST.*\son\s\$\d{1,2}\.\d{1,2}\s*\d{1,2}\.\d{1,2}"))
                {
                    // The greedy removal drops everything up to and including the base amount
                    // after "on $", so the example line leaves "5.14 D".
                    hstString = Regex.Replace(hstString, @"HST.*\son\s\$\d{1,2}\.\d{1,2}\s*", "");
                }

                // HST    13 HST ON 6 / 51.76' 6.73T
                if (OcrHelper.IsMatchExact(hstString, @"HST\s\d{1,2}\/\s\d{1,2}\.\d{1,2}"))
                {
                    hstString = Regex.Replace(hstString, @"HST\s\d{1,2}\/\s", "");
                }

            }

            return hstString;
        }

        /// <summary>
        /// Compares the found object's Value with each earlier value using ordinal, case-sensitive
        /// equality and returns true on the first equal string; an empty list gives false.
        /// </summary>
        protected virtual bool SearchSameHSTValue(List<string> addedHSTValueList, CFoundObject HSTFoundObj)
        {
            for (int ix = 0; ix < addedHSTValueList.Count; ix++)
            {
                if (string.Equals(addedHSTValueList[ix], HSTFoundObj.OcredObj.Value))
                {
                    return true;
                }
            }
            return false;
        }

    }
}
