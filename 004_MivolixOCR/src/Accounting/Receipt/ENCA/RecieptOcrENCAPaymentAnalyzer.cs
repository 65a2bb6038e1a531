/*
 * Extracts money amounts from OCR-read receipt lines for this locale and sets up the element
 * analyzers that fill the payment fields. SearchPrice normalizes a line, tries a ranked list of
 * dollar and digit look-alike patterns, and repairs the match into a decimal string. It returns an
 * AmountOcredObject placed within the source line. CanadianRounding rounds a price to the nearest
 * 0.05.
 */
using System;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    /// <summary>
    /// レシート解析用の管理クラス
    /// </summary>
    public class RecieptOcrENCAPaymentAnalyzer : EN.RecieptOcrENPaymentAnalyzer
    {
        #region Constructors
        public RecieptOcrENCAPaymentAnalyzer() : base()
        {
            // The finalizer is listed last and reads SubTotal, Total, PurchasePrice and Tax from
            // this parent, the values the earlier entries are named for.
            ElementAnalyzers = new EN.AbsReceiptOcrPaymentElementAnalyzer[]
            {
                new RecieptOcrENCAPayment_SubTotalAnalyzer(this),
                new RecieptOcrENCAPayment_TaxAnalyzer(this),
                new RecieptOcrENCAPayment_CardTypeAnalyzer(this),
                new RecieptOcrENCAPayment_ChangeAnalyzer(this),
                new RecieptOcrENCAPayment_PaymentMethodAnalyzer(this),
                new RecieptOcrENCAPayment_CardNumberAnalyzer(this),
                new RecieptOcrENCAPayment_PurchasePriceAnalyzer(this),
                new RecieptOcrENCAPayment_TotalAnalyzer(this),
                new RecieptOcrENCAPayment_AnalizeFinalizer(this)
            };
        }
        #endregion

        public override string PRICE_EXPRESSION_FORTAX
        {
            get
            {
                // A tax amount must follow a space, tab, hyphen or colon and may carry "CA$", "$"
                // and digit look-alikes. It needs a dot, comma or space before one or two NUMBER
                // groups. A trailing "%" rejects the match, so rates are not read as amounts.
                return (@"[\b \t\-\:](CA\$|\$|,|o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |\t)*"
                        + "[., ][ ]*(NUM)[ ]*(NUM)?"
                        + @"\b(?!%)\-?").Replace("(NUM)", EN.RecieptOcrENPaymentAnalyzer.NUMBER)
                        ;
            }
        }

        /// <summary>
        /// The constructor above sets this to the analyzer list for this locale.
        /// </summary>
        protected override EN.AbsReceiptOcrPaymentElementAnalyzer[] ElementAnalyzers
        {
            get;
            set;
        }

        public override AmountOcredObject SearchPrice(OcredObject srcObj)
        {
            if (srcObj == null)
            {
                return null;
            }

            // $によって金額を探す
            var srchStrs = new string[] {
                "[\\r\\n|\\r|\\n|\\-]?\\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\\/|8|E3|9| |,)+(NUM)[ ]*[.,][ ]*(NUM)[ ]*(NUM)(?!%)",
                PRICE_EXPRESSION_OVER_1_DALLER,
                @"\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*(NUM)[ ]*[.,][ ]*(NUM)[ ]*(NUM)(?!%)\-?",
                PRICE_EXPRESSION_WITH_DALLER,
                @"[\b \t\-](o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)+[ ]?[.,][ ]*(NUM)[ ]*(NUM)(?!%)",

                // 紛らわしいのは下に
                @"[\d,]+[., ][ ]*\d[ ]*\d\b(?!%)",
                PRICE_EXPRESSION_WITHOUT_DOLLER2,
                PRICE_EXPRESSION_WITHOUT_DOLLER3,
                PRICE_EXPRESSION_WITHOUT_DOLLER4,
            };
            // Each "(NUM)" placeholder is replaced with the shared NUMBER pattern.
            for (var i = 0; i < srchStrs.Length; i++)
            {
                srchStrs[i] = srchStrs[i].Replace("(NUM)", EN.RecieptOcrENPaymentAnalyzer.NUMBER);
            }
            var myExp = NormalizeString(srcObj);
            // Each step of res.KeywordIndex later costs 3 reliability points, on top of the
            // source's shortfall from 100. A source at 90 with KeywordIndex 2 loses 16.
            var res = OcrHelper.SearchString(myExp, srchStrs);
            if (res == null)
            {
                return null;
            }
            // A decimal part followed by a hyphen marks a negative amount, so "12.50-" gives
            // "-12.50".
            if (Regex.IsMatch(myExp,@"[\,\.]\d{1,2}\-"))
            {
                var exp = new Regex(@"\d{1,4}(?:,\d{3})*[\,\.]\d{1,2}");
                var test = exp.Match(res.OcredObj.Value);
                if (test.Success)
                {
                    res.OcredObj.Value = "-" + test.ToString();
                }
            }

            //残りのスコアと後半の金額確定に加点
            res.OcredObj.AdjustReliability((srcObj.Reliability - 100) - (res.KeywordIndex * 3), "Search Price Expression");

            var rPrice = res.OcredObj.Value;
            rPrice = NormalizeNumber(rPrice);

            //数字の途中のスペース
            rPrice = rPrice.Replace(" ", "");


            //後ろにカンマ
            if (rPrice.IndexOf(',') == (rPrice.Length - 3))
            {
                // A comma with two characters after it is read as the decimal point, so "12,50"
                // becomes "12.50".
                rPrice = rPrice.Replace(",", ".");
            }
            //search a "."
            var startPoint = rPrice.IndexOf('.');
            // A leading dot with another dot later, as in ".12.50", is trimmed from both ends at a
            // cost of 5 points.
            if (rPrice.IndexOf('.') == 0 && rPrice.LastIndexOf('.') > 0)
            {
                rPrice = rPrice.Trim(new[] { '.' });

                res.OcredObj.AdjustReliability(-5, "Found multi dot in price string");
            }
            else if (startPoint == -1 && rPrice.Length > 2)
            {
                //'-'NONE
                if (rPrice.IndexOf("-") == -1)
                {
                    // With no dot, the last two digits are cents: "1250" becomes "12.50" and
                    // "1250-" becomes "-12.50". Values of two characters or fewer, such as "50",
                    // stay whole.
                    rPrice = rPrice.Insert(rPrice.Length - 2, ".");
                }
                else// '-'EXIST
                {
                    rPrice = "-" + rPrice.Replace("-", "");
                    rPrice = rPrice.Insert(rPrice.Length - 2, ".");
                }

                res.OcredObj.AdjustReliability(-20, "Dot Not Found  in price string");
            }
            res.OcredObj.Value = rPrice;

            decimal purePrice = 0;
            // Begin and End are shifted by the source's Begin, so they are offset by where the
            // source object starts. If parsing fails, null is returned.
            if (SafeParse(rPrice, out purePrice))
            {
                //先頭部分のスペースの分を足しておく
                var aObj = new AmountOcredObject(res.OcredObj, purePrice);
                aObj.Begin += srcObj.Begin;
                aObj.End += srcObj.Begin;
                aObj.AnalyzeLog = srcObj.AnalyzeLog + aObj.AnalyzeLog;
                aObj.AdjustReliability(srcObj.Reliability - 100, "Src Releability");
                return aObj;
            }
            return null;
        }

        /// <summary>
        /// OCRの結果文字列の調整
        /// </summary>
        /// <param name="srcObj">認識結果</param>
        /// <returns>正規化済み認識結果</returns>
        protected override string NormalizeString(OcredObject srcObj)
        {
            var ocrStr = srcObj.Value;
            // A colon three characters from the end is read as a decimal point, so "12:50" becomes
            // "12.50". The loop below collapses runs of dots, turning "12...50" into "12.50".
            if (ocrStr.IndexOf(':') == (ocrStr.Length - 3))
            {
                ocrStr = ocrStr.Replace(':', '.');
            }
            while (ocrStr.IndexOf("..") >= 0)
            {
                ocrStr = ocrStr.Replace("..", ".");
            }
            // Once any comma sits between two digits, every comma in the line becomes a dot.
            if (Regex.IsMatch(ocrStr,@"\d\,\d"))
            {
               ocrStr = Regex.Replace(ocrStr,@"\,",".");
            }
            // A colon after whitespace and before a digit removes every colon, so "TOTAL :12.50"
            // becomes "TOTAL 12.50".
            if (Regex.IsMatch(ocrStr, @"\s\:\d"))
            {
                ocrStr = Regex.Replace(ocrStr, @"\:", "");
            }
            // Every capital S in the line becomes "$", not only the lone one, so "TOTAL S 12.50"
            // becomes "TOTAL $ 12.50".
            if (OcrHelper.IsMatchExact(ocrStr, @"\w{3,7}\sS\s\d{1,2}\.\d{1,2}"))
            {
                ocrStr = Regex.Replace(ocrStr, @"S", "$");
            }
            // For an HST line with two dollar amounts, the label and first amount are removed, so
            // "HST 13 $1.30 $11.30" leaves " $11.30".
            if (OcrHelper.IsMatchExact(ocrStr, @"\bHST[\s\w]+\$\d{1,2}\.\d{1,2} \$\d{1,2}\.\d{1,2}\b"))
            {
                ocrStr = Regex.Replace(ocrStr, @"\bHST[\s\w]+\$\d{1,2}\.\d{1,2}", "");
            }
            return ocrStr;
        }



        /// <summary>
        /// 価格を0.05単位に丸めて返す
        /// </summary>
        /// <param name="Price"></param>
        /// <returns></returns>
        public static decimal CanadianRounding(decimal Price)
        {
            if (Price == 0) { return Price; }
            // Doubling, rounding to one decimal away from zero and halving gives the nearest 0.05,
            // so 12.37 gives 12.35 and 12.375 gives 12.40.
            return Math.Round(Price * 2, 1, MidpointRounding.AwayFromZero) / 2;
        }
    }
}
