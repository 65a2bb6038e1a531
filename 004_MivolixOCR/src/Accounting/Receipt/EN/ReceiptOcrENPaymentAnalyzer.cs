/*
 * Extracts the payment figures of an English receipt from OCR text: subtotal, taxes, currency,
 * change, purchase price, total, payment method, card type and card number. AnalyzeMethod clears
 * the previous results, stores the OCR data and string, then runs a fixed chain of element
 * analyzers. Each analyzer reads the shared input through its Parent reference and writes its
 * result into one of the parent's properties. The parent also supplies SearchPrice, which turns an
 * OCR fragment into a decimal amount by matching a ranked list of price patterns that accept
 * letters standing in for digits, then normalizing them. The last analyzer cross-checks tax
 * against subtotal, total and purchase price after all the others have written.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mivolix.OCR.Intermediate;

namespace Mivolix.OCR.Accounting.Receipt.EN
{
    /// <summary>
    /// Base for the steps run by RecieptOcrENPaymentAnalyzer.AnalyzeMethod; steps exchange data
    /// only through the parent's properties, so a step can rely on values written by steps placed
    /// earlier in the parent's array.
    /// </summary>
    public abstract class AbsReceiptOcrPaymentElementAnalyzer
    {
        /// <summary>
        /// 判定オブジェクトからデータを抽出し、このクラスのプロパティに格納する。
        /// </summary>
        public abstract bool AnalyzeElementMethod();

        /// <summary>
        /// Shared parent whose OcredData, OcredString and result properties the steps read and
        /// write; it is set only in the constructor and is never null.
        /// </summary>
        protected RecieptOcrENPaymentAnalyzer Parent { get; private set; }

        public AbsReceiptOcrPaymentElementAnalyzer(RecieptOcrENPaymentAnalyzer parent)
        {
            // A null parent throws ArgumentNullException here, so later code can use Parent
            // without a null check.
            Parent = parent ?? throw new ArgumentNullException("RecieptOcrENPaymentAnalyzer is null.");
        }
    }

    /// <summary>
    /// One instance holds only the results of its most recent AnalyzeMethod call; because the steps
    /// share its properties, analyzing two receipts concurrently on one instance would mix their
    /// values.
    /// </summary>
    public class RecieptOcrENPaymentAnalyzer : IReceiptOcrElementAnalyzer
    {
        /// <summary>
        /// Template for a price after a space, tab or hyphen; PRICE_EXPRESSION replaces both (NUM)
        /// slots with NUMBER, and the (?!%) after the closing non-digit keeps text followed by a
        /// percent sign from matching.
        /// </summary>
        public const string PRICE_EXPRESSION_BASE = @"[\b \t\-](\$|,|o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| )*[., ][ ]*(NUM)[ ]*(NUM)[\D](?!%)";
        /// <summary>
        /// Tax variant: it also allows a colon before the price and tabs inside it, ends on a word
        /// boundary instead of a non-digit, and accepts an optional trailing hyphen.
        /// </summary>
        public const string PRICE_EXPRESSION_FOR_TAX = @"[\:\b \t\-](\$|,|o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |\t)*[., ][ ]*(NUM)[ ]*(NUM)\b(?!%)\-?";
        /// <summary>
        /// SearchPrice lists the nine patterns below in this order, and each position further down
        /// costs a match three reliability points; the dollar forms come first, the OVER_1 forms
        /// need at least one character before the last three digits, and the WITHDOT forms accept
        /// only a dot or comma as the decimal mark, while the others also accept a space.
        /// </summary>
        public const string PRICE_EXPRESSION_OVER_1_DALLERWTHDOT   = @"[\r\n|\r|\n]?\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)+(NUM)[ ]*[.,][ ]*(NUM)[ ]*(NUM)(?!%)";
        public const string PRICE_EXPRESSION_OVER_1_DALLER         = @"[\r\n|\r|\n]?\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)+(NUM)[ ]*[., ][ ]*(NUM)[ ]*(NUM)(?!%)";
        public const string PRICE_EXPRESSION_WITH_DALLERWITHDOT    = @"[\r\n|\r|\n]?\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*(NUM)[ ]*[.,][ ]*(NUM)[ ]*(NUM)(?!%)";
        public const string PRICE_EXPRESSION_WITH_DALLER           = @"[\r\n|\r|\n]?\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*(NUM)[ ]*[., ][ ]*(NUM)[ ]*(NUM)(?!%)";
        /// <summary>
        /// This WITHDOT form also allows a hyphen after the cents.
        /// </summary>
        public const string PRICE_EXPRESSION_WITHOUT_DOLLER1WITHDOT = @"[\r\n|\r|\n]?[\b \t\-](o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)+[ ]?[.,][ ]*(NUM)[ ]*(NUM)\-?(?!%)";
        public const string PRICE_EXPRESSION_WITHOUT_DOLLER1       = @"[\r\n|\r|\n]?[\b \t\-](o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)+[ ]?[., ][ ]*(NUM)[ ]*(NUM)(?!%)";
        public const string PRICE_EXPRESSION_WITHOUT_DOLLER2       = @"[\r\n|\r|\n]?[\b \t\-](o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*[., ][ ]*(NUM)[ ]*(NUM)(?!%)";
        /// <summary>
        /// Forms 3 and 4 make the decimal mark optional and let the last (NUM) repeat, so a run of
        /// digit-like characters with no separator can match; form 4 also drops the required
        /// leading space, tab or hyphen.
        /// </summary>
        public const string PRICE_EXPRESSION_WITHOUT_DOLLER3       = @"[\r\n|\r|\n]?[\b \t\-](o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*[., ]*(NUM)[ ]*(NUM)+(?!%)";
        public const string PRICE_EXPRESSION_WITHOUT_DOLLER4       = @"[\r\n|\r|\n]?(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*[., ]*(NUM)[ ]*(NUM)+(?!%)";

        /// <summary>
        /// Strings returned by PaymentMethodString for each recognized payment method.
        /// </summary>
        public const string PAYMENT_CASH = "CASH";
        public const string PAYMENT_CARD = "CARD";
        public const string PAYMENT_DEBIT = "DEBIT";
        public const string PAYMENT_CHECK = "CHECK";

        #region private変数
        /// <summary>
        /// Ordered steps run by AnalyzeMethod; the constructor fills it, and subclasses reach it
        /// through ElementAnalyzers.
        /// </summary>
        protected AbsReceiptOcrPaymentElementAnalyzer[] _elementAnalyzers;
        #endregion
        #region propaty
        public static string NUMBER
        {
            get
            {
                // Alternation of the ten digits plus the substitute characters that
                // NormalizeNumber maps back to digits; 'E3' takes up one slot as a pair.
                return @"(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9)";
            }
        }

        protected virtual string NormalizeNumber(string PriceString)
        {
            // Maps substitutes to digits: o, D and C to 0, i to 1, z to 2, s to 5, slash to 7 and
            // E3 to 8; for example 'iz.5o' becomes '12.50'.
            PriceString = OcrHelper.ReplaceWithExpressionNocase(@"(o|D|C)", "0", PriceString);
            PriceString = OcrHelper.ReplaceWithExpressionNocase(@"(i)", "1", PriceString);
            PriceString = OcrHelper.ReplaceWithExpressionNocase(@"z", "2", PriceString);
            PriceString = OcrHelper.ReplaceWithExpressionNocase(@"s", "5", PriceString);
            PriceString = OcrHelper.ReplaceWithExpressionNocase(@"\/", "7", PriceString);
            return OcrHelper.ReplaceWithExpressionNocase(@"(E3)", "8", PriceString);
        }

        public virtual string PaymentCash
        {
            get
            {
                return PAYMENT_CASH;
            }
        }
        public virtual string PRICE_EXPRESSION
        {
            get
            {
                // Fills both (NUM) slots with NUMBER; SearchPrice builds its own pattern list and
                // does not read this property.
                return PRICE_EXPRESSION_BASE.Replace("(NUM)", NUMBER);
            }
        }
        public virtual string PRICE_EXPRESSION_FORTAX
        {
            get
            {
                return PRICE_EXPRESSION_FOR_TAX.Replace("(NUM)", NUMBER);
            }
        }

        protected virtual AbsReceiptOcrPaymentElementAnalyzer[] ElementAnalyzers
        {
            get
            {
                return _elementAnalyzers;
            }
            set
            {
                _elementAnalyzers = value;
            }
        }

        /// <summary>
        /// PaymentMethodOcredObjectのenumのToString()
        /// ※本メソッドでPaymentMethodOcredObjectを参照するため、本プロパティで使用しない事。
        /// </summary>
        public virtual string PaymentMethodString
        {
            get
            {
                // eUnknown, and any value not listed in the switch, fall through to the empty
                // string, the same result as a missing PaymentMethod.
                if (PaymentMethod != null)
                    switch (PaymentMethod.PaymentMethod)
                    {
                        case PaymentMethodOcredObject.EnumPaymentMethod.eUnknown: break;
                        case PaymentMethodOcredObject.EnumPaymentMethod.eCash:
                            return PAYMENT_CASH;
                        case PaymentMethodOcredObject.EnumPaymentMethod.eCard:
                            return PAYMENT_CARD;
                        case PaymentMethodOcredObject.EnumPaymentMethod.eDebit:
                            return PAYMENT_DEBIT;
                        case PaymentMethodOcredObject.EnumPaymentMethod.eCheck:
                            return PAYMENT_CHECK;
                    }
                else
                    return "";
                return "";
            }
        }
        /// <summary>
        /// Set only by AnalyzeMethod before the steps run and not reset by Clean, so these keep the
        /// last receipt's input.
        /// </summary>
        public virtual ChrInfoList OcredData { get; private set; }
        public virtual string OcredString { get; private set; }
        /// <summary>
        /// Results written by the steps; Clean nulls every one of them, and AnalyzeMethod returns
        /// each under its ReceiptOcredData key.
        /// </summary>
        public virtual AmountOcredObject SubTotal { get; set; }
        public virtual AmountOcredObject Tax { get; set; }
        public virtual AmountOcredObject Tax_GST { get; set; }
        public virtual AmountOcredObject Tax_HST { get; set; }
        public virtual AmountOcredObject Tax_PST { get; set; }
        public virtual AmountOcredObject Tax_QST { get; set; }
        public virtual AmountOcredObject Tax_Other { get; set; }
        public virtual CurrencyOcredObject Currency { get; set; }
        public virtual CardTypeOcredObject CardType { get; set; }
        public virtual AmountOcredObject Change { get; set; }
        public virtual PaymentMethodOcredObject PaymentMethod { get; set; }
        public virtual CardNumberOcredObject CardNumber { get; set; }
        public virtual AmountOcredObject PurchasePrice { get; set; }
        public virtual AmountOcredObject Total { get; set; }

        #endregion

        /// <summary>
        /// The array order is the run order: the finalizer must stay last because it reads
        /// SubTotal, Total, PurchasePrice and Tax written by the earlier steps; each step gets this
        /// instance as its Parent.
        /// </summary>
        public RecieptOcrENPaymentAnalyzer()
        {
            /// 各特徴量に対する処理回数は、特徴量の出現頻度に従って処理回数を決定
            /// 1枚のレシートあたり、TAXは、0-5回、SUBTOTALとTOTALは、1回.
            /// 値抽出処理を順番に行う。
            ElementAnalyzers = new AbsReceiptOcrPaymentElementAnalyzer[]
            {
                        /// 「SubTotal」の次の値を取得
                new RecieptOcrENPayment_SubTotalAnalyzer(this),
                        /// 「TAX」の次の値を取得し、Taxに格納
                new RecieptOcrENPayment_TaxAnalyzer(this),
                        /// 「VISA」or「JCB」を探し、CardTypeに格納
                new RecieptOcrENPayment_CardTypeAnalyzer(this),
                        /// 「Change」の次の値を取得
                new RecieptOcrENPayment_ChangeAnalyzer(this),
                        /// PaymentMethodの抽出
                new RecieptOcrENPayment_PaymentMethodAnalyzer(this),
                        /// カード番号(4桁)を抽出
                new RecieptOcrENPayment_CardNumberAnalyzer(this),
                        /// テレビ特有の値 
                new RecieptOcrENPayment_PurchasePriceAnalyzer(this),
                        /// 「Total」の次の値を取得
                new RecieptOcrENPayment_TotalAnalyzer(this),
                        /// 抽出結果の整合性を確認し、PurchasePriceの変更及びTAXの初期化
                new RecieptOcrENPayment_AnalizeFinalizer(this),
            };
        }

        /// <summary>
        /// Tax_GST, Tax_HST, Tax_PST, Tax_QST and Tax_Other are cleared here as well, so no values
        /// from an earlier receipt remain.
        /// </summary>
        public virtual void Clean()
        {
            SubTotal = null;
            Tax = null;
            Tax_GST = null;
            Tax_HST = null;
            Tax_PST = null;
            Tax_QST = null;
            Tax_Other = null;
            Currency = null;
            CardType = null;
            Change = null;
            PaymentMethod = null;
            CardNumber = null;
            PurchasePrice = null;
            Total = null;
        }

        public virtual ReceiptOcrAnalyzedData[] AnalyzeMethod(ChrInfoList ocredData, string ocredString)
        {
            // Without this call, a step that finds nothing would leave the previous receipt's
            // value in place.
            Clean();
            // The input must be stored before the loop because the steps read it through Parent.
            this.OcredData = ocredData;
            this.OcredString = ocredString;
            foreach (AbsReceiptOcrPaymentElementAnalyzer elementAnalyzers in ElementAnalyzers)
            {
                // Null entries are skipped and the bool results are ignored; nothing here catches
                // exceptions, so a step that throws ends the whole analysis.
                elementAnalyzers?.AnalyzeElementMethod();
            }

            // Returns fourteen entries in this fixed order, passing null data for any item that no
            // step set.
            return new[]
            {
                new ReceiptOcrAnalyzedData(ReceiptOcredData.SubTotalKey, SubTotal),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.TaxKey, Tax),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.Tax_GSTKey, Tax_GST),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.Tax_HSTKey, Tax_HST),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.Tax_PSTKey, Tax_PST),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.Tax_QSTKey, Tax_QST),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.Tax_OtherKey, Tax_Other),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.CurrencyKey, Currency),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.ChangeKey, Change),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.PurchasePriceKey, PurchasePrice),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.TotalKey, Total),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.PaymentMethodKey, PaymentMethod),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.CardTypeKey, CardType),
                new ReceiptOcrAnalyzedData(ReceiptOcredData.CardNumberKey, CardNumber)
            };
        }

        #region method

        /// <summary>
        /// 内容物が1ドル以上かどうかを文字の内容から判断する
        /// </summary>
        /// <param name="obj">ocred対象の文字列</param>
        /// <returns>0.09以外は1ドル以上である</returns>
        public virtual bool IsFoundValueOverOneDoller(OcredObject obj)
        {
            // Requires a digit, a dot and two more digits, each optionally separated by one space,
            // followed by a word boundary, space or dot; '12.50' passes on to SearchPrice, while
            // '1250' fails here.
            if (Regex.IsMatch(obj.Value, @".*\d[ ]?[.][ ]?\d[ ]?\d(?:\b|[ .])"))
            {
                return IsFoundValue(obj);
            }
            return false;
        }

        /// <summary>
        /// 内容物が存在するかどうかを文字の内容から判断する
        /// </summary>
        /// <param name="obj">ocred対象の文字列</param>
        /// <returns>金額が見つかった場合はTrue</returns>
        public virtual bool IsFoundValue(OcredObject obj)
        {
            // Runs the full SearchPrice parse, so a pattern hit that then fails decimal parsing
            // also counts as not found.
            return SearchPrice(obj) != null;
        }

        /// <summary>
        /// オブジェクトの数値が有効な数値がどうかをチェックする。
        /// 合計欄の文字列が「:」→「00」になることウンサーチがよくしてしまうため、0は検索結果に含まれないようにする。
        /// </summary>
        /// <returns>True:有効な数値.</returns>
        public virtual bool IsFoundTotalValue(OcredObject obj)
        {
            AmountOcredObject amount = SearchPrice(obj);
            // Negative amounts, such as returns, are rejected along with zero.
            return (null != amount && amount.Amount > 0);
        }
        /// <summary>
        /// 文字列の中から金額の書式の値を検索し、OcredObjectに返す。
        /// </summary>
        /// <param name="srcObj">検索したい領域のオブジェクト</param>
        /// <returns></returns>
        public virtual AmountOcredObject SearchPrice(OcredObject srcObj)
        {
            // A null source yields null rather than an exception.
            if (srcObj == null)
                return null;
            var searchStrings = new[] {
                RecieptOcrENPaymentAnalyzer.PRICE_EXPRESSION_OVER_1_DALLERWTHDOT,
                RecieptOcrENPaymentAnalyzer.PRICE_EXPRESSION_OVER_1_DALLER,
                RecieptOcrENPaymentAnalyzer.PRICE_EXPRESSION_WITH_DALLERWITHDOT,
                RecieptOcrENPaymentAnalyzer.PRICE_EXPRESSION_WITH_DALLER,
                RecieptOcrENPaymentAnalyzer.PRICE_EXPRESSION_WITHOUT_DOLLER1WITHDOT,
                RecieptOcrENPaymentAnalyzer.PRICE_EXPRESSION_WITHOUT_DOLLER1,
                RecieptOcrENPaymentAnalyzer.PRICE_EXPRESSION_WITHOUT_DOLLER2,
                RecieptOcrENPaymentAnalyzer.PRICE_EXPRESSION_WITHOUT_DOLLER3,
                RecieptOcrENPaymentAnalyzer.PRICE_EXPRESSION_WITHOUT_DOLLER4 };
            // Percentage text such as '8%' is passed as the ignore list for this search.
            var searchStringsIgnoreddress = new[] { @"\d+\%" };
            // NUMBER is substituted into a fresh local array, so the constants themselves stay
            // unchanged.
            for (int searchStringsIndex = 0; searchStringsIndex < searchStrings.Length; searchStringsIndex++)
            {
                searchStrings[searchStringsIndex] = searchStrings[searchStringsIndex].Replace("(NUM)", RecieptOcrENPaymentAnalyzer.NUMBER);
            }
            string normalizedString = NormalizeString(srcObj);
            CFoundObject found = OcrHelper.SearchString(normalizedString, searchStrings, searchStringsIgnoreddress, false, 0, null, null);
            if (found == null)
                return null;

            // When the text contains the return marker, whitespace is removed and a minus sign is
            // prepended, so the line parses as negative; for example '12. 50' becomes '-12.50'.
            if (normalizedString.Contains("XXXXX RETURN"))
            {
                found.OcredObj.Value = Regex.Replace(found.OcredObj.Value, @"\s", "");
                found.OcredObj.Value = "-" + found.OcredObj.Value;
            }

            // A decimal part followed by a hyphen anywhere in the normalized text marks a credit;
            // the first amount-shaped run in the match, such as '4.99' from ' 4.99-', is kept with
            // a leading minus, and any other characters in the match are dropped.
            if (Regex.IsMatch(normalizedString, @"[\,\.]\d{1,2}\-"))
            {
                Regex reg = new Regex(@"\d{1,4}(?:,\d{3})*[\,\.]\d{1,2}");
                Match match = reg.Match(found.OcredObj.Value);
                if (match.Success)
                {
                    found.OcredObj.Value = "-" + match.ToString();
                }
            }

            // Each step down the pattern list costs three points, so a hit on the fifth pattern
            // (index 4) loses 12.
            found.OcredObj.AdjustReliability(-(found.KeywordIndex * 3), "Search Price Expression");
            string value = found.OcredObj.Value;
            value = NormalizeNumber(value);
            // Spaces are removed before the comma test; a comma exactly three characters from the
            // end is treated as a decimal comma, so '12,50' becomes '12.50'.
            value = value.Replace(" ", "");
            if (value.IndexOf(',') == (value.Length - 3))
            {
                value = value.Replace(",", ".");
            }
            decimal price;
            int firstDotIndex = value.IndexOf('.');
            int lastDotIndex = value.LastIndexOf('.');
            // A leading dot with another dot later, such as '.12.50', is trimmed at both ends to
            // '12.50' at a cost of 5 points. A value with no dot and more than two characters gets
            // a dot inserted before its last two, so '1250' becomes '12.50' at a cost of 20. A
            // value such as '50' is left as is and parses as 50.
            if (value.IndexOf('.') == 0 && value.LastIndexOf('.') > 0)
            {
                value = value.Trim('.');
                found.OcredObj.AdjustReliability(-5, "Found multi dot in price string");
            }
            else if (firstDotIndex == -1 && value.Length > 2)
            {
                value = value.Insert(value.Length - 2, ".");
                found.OcredObj.AdjustReliability(-20, "Dot Not Found  in price string");
            }
            // The normalized text is written back to the match before the match is wrapped in the
            // amount object.
            found.OcredObj.Value = value;

            // en-US with NumberStyles.Any accepts a sign, thousands commas and a dollar sign, so
            // '$1,234.50' parses; text that does not parse returns null.
            if (true == SafeParse(value, out price))
            {
                AmountOcredObject newObj = new AmountOcredObject(found.OcredObj, price);
                // Match offsets are relative to the source Value, so adding srcObj.Begin places
                // them in the whole OCR text. Reliability then drops by the source's shortfall
                // from 100; a source at 90 costs 10 more points.
                newObj.Begin += srcObj.Begin;
                newObj.End += srcObj.Begin;
                newObj.AnalyzeLog = srcObj.AnalyzeLog + newObj.AnalyzeLog;
                newObj.AdjustReliability((srcObj.Reliability - 100), "Src Releability");
                return newObj;
            }
            return null;
        }


        /// <summary>
        /// 検索する文字列の品質を良くする。
        /// </summary>
        /// <param name="srcObj">コアデータ</param>
        /// <returns>整形後の文字列</returns>
        protected virtual string NormalizeString(OcredObject srcObj)
        {
            // If the first colon sits exactly third from the end, it is read as a decimal point
            // and every colon becomes a dot, so '12:50' becomes '12.50'.
            string str = srcObj.Value;

            ///値右端に"2.53::"のように.が複数並んでいる場合がある。
            if (str.IndexOf(':') == (str.Length - 3))
            {
                str = str.Replace(':', '.');
            }
            // Runs of dots are collapsed until none remain, so '3...25' becomes '3.25'.
            while (str.IndexOf("..") >= 0)
            {
                str = str.Replace("..", ".");
            }
            return str;
        }


        protected virtual bool SafeParse(string NumberString, out decimal value)
        {
            // Parsing is pinned to en-US, so the dot is the decimal mark whatever the machine's
            // culture.
            var ci = new CultureInfo("en-US");
            if (!decimal.TryParse(NumberString, NumberStyles.Any, ci, out value))
            {
                return false;
            };
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Runs last and changes only Tax, and only when SubTotal, Total and PurchasePrice are all set.
    /// </summary>
    class RecieptOcrENPayment_AnalizeFinalizer : AbsReceiptOcrPaymentElementAnalyzer
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="parent"></param>
        public RecieptOcrENPayment_AnalizeFinalizer(RecieptOcrENPaymentAnalyzer parent) : base(parent) { }

        /// <summary>
        /// 抽出結果の整合性を確認する
        /// </summary>
        /// <returns>常にTrue</returns>
        public override bool AnalyzeElementMethod()
        {
            ///候補が全てそろっているときのみ
            if (Parent.SubTotal != null
                && Parent.Total != null
                && Parent.PurchasePrice != null)
            {
                ///不整合:Taxが合計より大きい場合はTax無しと判定
                if (Parent.Tax?.Amount > Parent.Total.Amount)
                {
                    // A tax larger than the total keeps its object but is zeroed in both Amount
                    // and Value; for example, a tax of 25.00 against a total of 12.00 becomes 0.
                    Parent.Tax.Amount = 0;
                    Parent.Tax.Value = "0";
                }

                //Taxの抽出漏れ
                if (Parent.Tax == null
                    && (Parent.SubTotal.Amount != 0)
                    && (Parent.Total.Amount == Parent.PurchasePrice.Amount)
                    && Parent.SubTotal?.Amount < Parent.Total?.Amount)
                {
                    // When no tax was found and a nonzero subtotal is below a total that equals
                    // the purchase price, the gap becomes the tax only if it is under half the
                    // total. A subtotal of 10.00 and a total of 10.80 give 0.80/10.80, about
                    // 0.074, so Tax is 0.80. A subtotal of 4.00 and a total of 10.00 give 0.6, so
                    // Tax is created with no amount set. In both cases Tax loses 50 points.
                    Parent.Tax = new AmountOcredObject();
                    if ((Parent.Total.Amount - Parent.SubTotal.Amount) / Parent.Total.Amount < 0.5M)
                    {
                        Parent.Tax.Amount = Math.Round((decimal)(Parent.Total.Amount - Parent.SubTotal.Amount), 2);
                        // Invariant culture keeps a dot in Value, giving '0.80' for the example
                        // above.
                        Parent.Tax.Value = Parent.Tax.Amount.ToString(CultureInfo.InvariantCulture);
                    }
                    Parent.Tax.AdjustReliability(-50, "Parent Tax is null");

                }

            }

            return true;
        }
    }
}
