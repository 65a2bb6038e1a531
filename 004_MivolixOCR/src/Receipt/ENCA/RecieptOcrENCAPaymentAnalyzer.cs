/*
 * Builds the Canadian payment analyzer. Its constructor sets an ordered array of element analyzers
 * for subtotal, tax, card type, change, payment method, card number, purchase price and total,
 * ending with a finalizer, and it supplies the price extraction they use. SearchPrice cleans a
 * fragment through NormalizeString and takes the candidate that OcrHelper.SearchString returns
 * from a list of price patterns. It then repairs the sign and decimal point and returns an amount
 * whose positions and reliability are tied back to the fragment. CanadianRounding rounds to the
 * nearest five cents.
 */
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Mivolix.OCR.Receipt.EN;

namespace Mivolix.OCR.Receipt.ENCA
{
    public class RecieptOcrENCAPaymentAnalyzer : RecieptOcrENPaymentAnalyzer
    {
        public override string PRICE_EXPRESSION_FORTAX
        {
            get
            {
                // Tax price: a separator, optional CA$ or $ and misread digit characters, then a
                // dot, comma or space and up to two NUMBER groups, not followed by %, with an
                // optional trailing minus.
                return @"[\b \t\-\:](CA\$|\$|,|o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |\t)*[., ][ ]*(NUM)[ ]*(NUM)?\b(?!%)\-?".Replace("(NUM)", NUMBER);
            }
        }

        protected override AbsReceiptOcrPaymentElementAnalyzer[] ElementAnalyzers
        {
            get { return _elementAnalyzers; }
            set { _elementAnalyzers = value; }
        }
        public RecieptOcrENCAPaymentAnalyzer()
        {
            // Array order puts change and card type before payment method, payment method before
            // purchase price, and subtotal, purchase price and total before the finalizer, which
            // matches what each of these reads from the parent.
            ElementAnalyzers = new AbsReceiptOcrPaymentElementAnalyzer[] {
                new RecieptOcrENCAPayment_SubTotalAnalyzer(this),
                new RecieptOcrENCAPayment_TaxAnalyzer(this),
                new RecieptOcrENCAPayment_CardTypeAnalyzer(this),
                new RecieptOcrENCAPayment_ChangeAnalyzer(this),
                new RecieptOcrENCAPayment_PaymentMethodAnalyzer(this),
                new RecieptOcrENCAPayment_CardNumberAnalyzer(this),
                new RecieptOcrENCAPayment_PurchasePriceAnalyzer(this),
                new RecieptOcrENCAPayment_TotalAnalyzer(this),
                new RecieptOcrENCAPayment_AnalizeFinalizer(this),
            };
        }


        /// <summary>
        /// values is string format like  "- $ 3000.00" or "? $ 3,000. A5" or "? $ 3,000. Aot" or "? $ 3,000. 35"
        /// </summary>
        /// <param name="srcObj"></param>
        /// <returns></returns>

        public override AmountOcredObject SearchPrice(OcredObject srcObj)
        {
            if (null == srcObj) return null;

            // Patterns are listed from strictest to loosest; the KeywordIndex of the one that
            // matched lowers reliability below.
            string[] PriceExpression = new string[] 
            {
                @"[\r\n|\r|\n|\-]?\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)+(NUM)[ ]*[.,][ ]*(NUM)[ ]*(NUM)(?!%)", //Original
                PRICE_EXPRESSION_OVER_1_DALLER, //Original
                @"\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*(NUM)[ ]*[.,][ ]*(NUM)[ ]*(NUM)(?!%)\-?",   //Original
                PRICE_EXPRESSION_WITH_DALLER,     //Original
                @"[\b \t\-](o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)+[ ]?[.,][ ]*(NUM)[ ]*(NUM)(?!%)",     //Original
                @"[\d,]+[., ][ ]*\d[ ]*\d\b(?!%)",   // [ORIGINAL]
                PRICE_EXPRESSION_WITHOUT_DOLLER2,   //Original
                PRICE_EXPRESSION_WITHOUT_DOLLER3,   //Original
                PRICE_EXPRESSION_WITHOUT_DOLLER4,   //Original
            };

            for (int i = 0; i < PriceExpression.Length; i++)
            {
                // Each (NUM) placeholder is replaced by the NUMBER pattern before searching.
                PriceExpression[i] = PriceExpression[i].Replace("(NUM)", NUMBER);
            }

            string strSrc = NormalizeString(srcObj);

            var foundCandidate = OcrHelper.SearchString(strSrc, PriceExpression);
            if (null == foundCandidate) return null;

            // A trailing minus after the decimals in the source, as in "4.50-", rewrites the
            // candidate as "-4.50".
            if (Regex.IsMatch(strSrc, @"[\,\.]\d{1,2}\-"))
            {
                Regex regxtr = new Regex(@"\d{1,4}(?:,\d{3})*[\,\.]\d{1,2}");
                Match strMatch = regxtr.Match(foundCandidate.OcredObj.Value);
                if (strMatch.Success)
                {
                    foundCandidate.OcredObj.Value = "-" + strMatch.ToString();
                }
            }

            // Example: source reliability 100 and a match on the third pattern (index 2) give an
            // adjustment of -6.
            foundCandidate.OcredObj.AdjustReliability(srcObj.Reliability - 100.0 - foundCandidate.KeywordIndex * 3, "Search Price Expression");

            string strTarget = foundCandidate.OcredObj.Value;

            //Replace all noise of price expression 
            strTarget = NormalizeNumber(strTarget);

            // remove " "
            strTarget = strTarget.Replace(" ", "");

            // make xxx,xx -> xxx.xx
            if (strTarget.IndexOf(',') == strTarget.Length - 3)
                strTarget = strTarget.Replace(",", ".");

            int dotIndex = strTarget.IndexOf('.');
            int dotLastIndex = strTarget.LastIndexOf('.');

            // A leading dot followed by another dot: ".147.17" is trimmed to "147.17", at a cost
            // of 5.
            if (strTarget.IndexOf('.') == 0 && dotLastIndex > 0)
            {
                //case: ".147.17" 
                strTarget = strTarget.Trim(new char[] { '.' });
                foundCandidate.OcredObj.AdjustReliability(-5d, "Found multi dot in price string");
            }
            else if (dotIndex == -1 && strTarget.Length > 2)
            {
                //last 2 number must be decimal if not found decimal point.
                if (strTarget.EndsWith("-"))
                { strTarget = "-" + strTarget.TrimEnd('-'); }
                // With no dot and more than two characters, the last two digits become cents and a
                // trailing minus moves to the front: "1250-" becomes "-1250" and then "-12.50", at
                // a cost of 20.
                strTarget = strTarget.Insert(strTarget.Length - 2, ".");

                foundCandidate.OcredObj.AdjustReliability(-20d, "Dot Not Found  in price string");
            }
            foundCandidate.OcredObj.Value = strTarget;

            decimal dlTarget;
            // If parsing fails, null is returned.
            if (SafeParse(strTarget, out dlTarget))
            {
                AmountOcredObject obj = new AmountOcredObject(foundCandidate.OcredObj, dlTarget);

                // Candidate positions are relative to the fragment, so they are shifted by
                // srcObj.Begin. The source log is prepended, and reliability drops by as much as
                // the source is below 100.
                obj.Begin += srcObj.Begin;
                obj.End += srcObj.Begin;
                obj.AnalyzeLog = srcObj.AnalyzeLog + obj.AnalyzeLog;
                obj.AdjustReliability(srcObj.Reliability - 100.0, "Src Releability");
                return obj;
            }

            return null;

        }

        /// <summary>
        /// Normalizes the string
        /// </summary>
        /// <param name="srcObj">The <see cref="OcredObject"/></param>
        /// <returns>The <see cref="string"/></returns>
        protected override string NormalizeString(OcredObject srcObj)
        {
            // Fragment cleanup runs in order, and each step sees the previous step's result.
            string str = srcObj.Value;

            // A colon three characters from the end is read as a decimal point: "12:50" becomes
            // "12.50".
            if (str.IndexOf(':') == str.Length - 3)  // u:aa.bb
                str = str.Replace(':', '.');
            // Runs of dots collapse to one: "12...50" becomes "12.50".
            while (str.IndexOf("..") >= 0)
                str = str.Replace("..", ".");

            // Any digit-comma-digit turns every comma into a dot.
            if (Regex.IsMatch(str, @"\d\,\d"))
            {
                str = Regex.Replace(str, @"\,", ".");
            }

            // Whitespace followed by a colon and a digit removes all colons: "TOTAL :9.35" becomes
            // "TOTAL 9.35".
            if (Regex.IsMatch(str, @"\s\:\d"))
            {
                str = Regex.Replace(str, @"\:", "");
            }

            // "TOTAL S 9.35" becomes "TOTAL $ 9.35"; every capital S in the string is replaced.
            if(OcrHelper.IsMatchExact(str, @"\w{3,7}\sS\s\d{1,2}\.\d{1,2}"))
            {
                str = Regex.Replace(str, "S", "$");
            }

            // "HST 13 $1.20 $9.35" becomes " $9.35": the label and first amount are removed, so
            // the second amount is the one found.
            if(OcrHelper.IsMatchExact(str, @"\bHST[\s\w]+\$\d{1,2}\.\d{1,2} \$\d{1,2}\.\d{1,2}\b"))
            {
                str = Regex.Replace(str, @"\bHST[\s\w]+\$\d{1,2}\.\d{1,2}", "");
            }

            return str;
        }
        /// <summary>
        /// Doubles the price, rounds to one decimal with halves away from zero, then halves it:
        /// 9.37 gives 18.74, then 18.7, then 9.35; 9.375 gives 18.75, then 18.8, then 9.40. Zero is
        /// returned as is.
        /// </summary>
        public static decimal CanadianRounding(decimal Price)
        {
            if (Price == 0)
                return Price;

            Price = Math.Round((Price * 2), 1, MidpointRounding.AwayFromZero) / 2;

            return Price;
        }
    }
}
