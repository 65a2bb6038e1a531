/*
 * Configures French payment analysis. The constructor installs the French element analyzers, which
 * each receive this object as their parent and share results through it. The payment-method
 * analyzer reads Change and CardType, and the card-number analyzer reads PaymentMethod; each of
 * those is produced by an analyzer listed earlier in the array. SearchPrice turns an OCR text
 * object into an amount: it normalizes the text and matches it against ordered price patterns. It
 * then repairs the decimal separator and scales reliability by pattern rank and by the source's
 * own reliability.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Mivolix.OCR.Receipt.EN;
using Mivolix.OCR.Receipt.ENCA;

namespace Mivolix.OCR.Receipt.FR
{
    public class RecieptOcrFRPaymentAnalyzer : RecieptOcrENCAPaymentAnalyzer
    {
        /// <summary>
        /// Reads and writes the _elementAnalyzers field directly.
        /// </summary>
        protected override AbsReceiptOcrPaymentElementAnalyzer[] ElementAnalyzers { get => _elementAnalyzers; set => _elementAnalyzers = value; }

        public RecieptOcrFRPaymentAnalyzer()
        {
            ElementAnalyzers = new AbsReceiptOcrPaymentElementAnalyzer[]{
                new RecieptOcrFRPayment_SubTotalAnalyzer(this),
                new RecieptOcrFRPayment_TaxAnalyzer(this),
                new RecieptOcrFRPayment_CardTypeAnalyzer(this),
                new RecieptOcrFRPayment_ChangeAnalyzer(this),
                new RecieptOcrFRPayment_PaymentMethodAnalyzer(this),
                new RecieptOcrFRPayment_CardNumberAnalyzer(this),
                new RecieptOcrFRPayment_PurchasePriceAnalyzer(this),
                new RecieptOcrFRPayment_TotalAnalyzer(this),
                new RecieptOcrFRPayment_AnalizeFinalizer(this),
            };
        }

        #region 値段の検索

        /// <summary>
        /// 値段を検索します。
        /// </summary>
        /// <param name="srcObj"></param>
        /// <returns></returns>
        /// 
        public override AmountOcredObject SearchPrice(OcredObject srcObj)
        {

            // A null source yields no amount.
            if (srcObj == null)
            {
                return null;
            }
            // Pattern order matters: the winning pattern's index lowers reliability by 3 per
            // position, so a match on the fifth entry (index 4) loses 12.
            string[] sSearchList = new string[]
            {
                //以下 fr 用
                //1以上でドル
                PRICE_EXPRESSION_OVER_1_DALLERWTHDOT,
                PRICE_EXPRESSION_OVER_1_DALLER,
                PRICE_EXPRESSION_WITH_DALLERWITHDOT,
                PRICE_EXPRESSION_WITH_DALLER,
                PRICE_EXPRESSION_WITHOUT_DOLLER1WITHDOT,
                PRICE_EXPRESSION_WITHOUT_DOLLER1,   
                PRICE_EXPRESSION_WITHOUT_DOLLER2,
                PRICE_EXPRESSION_WITHOUT_DOLLER3,
                PRICE_EXPRESSION_WITHOUT_DOLLER4
            
             };
            // Each call builds a new array, so substituting the "(NUM)" placeholder with the EN
            // number pattern never alters the shared constants.
            for (int ii = 0; ii < sSearchList.Length; ii++)
            {
                sSearchList[ii] = sSearchList[ii].Replace("(NUM)", RecieptOcrENPaymentAnalyzer.NUMBER);
            }

            // Matches resembling a percentage or this tax rate are excluded from price candidates.
            string[] sPriceNg = new string[]
			{
				@"\d+\%",
				"9.975",	//カナダのGST
				"9,975"
			};

            string ocredString = NormalizeString(srcObj);
            
            CFoundObject foundObj = OcrHelper.SearchString(ocredString, sSearchList, sPriceNg, false, 0, null, null, 1);

            if (foundObj == null)
            {
                return null;
            }
            // Return receipts get whitespace stripped and a leading minus, so the parsed amount
            // comes out negative.
            if (ocredString.Contains("XXXXX RETURN")) //返品の場合だけ特殊処理
            {
                foundObj.OcredObj.Value = Regex.Replace(foundObj.OcredObj.Value, @"\s", "");
                foundObj.OcredObj.Value = "-" + foundObj.OcredObj.Value;
            }
            foundObj.OcredObj.AdjustReliability(-foundObj.KeywordIndex * 3, "Search Price Expression");
            string sPrice = foundObj.OcredObj.Value;

            sPrice = NormalizeNumber(sPrice);

            sPrice = sPrice.Replace(" ", "");

            // A comma in the third-to-last place is a decimal separator: "12,50" becomes "12.50".
            // Replace converts every comma.
            if (sPrice.IndexOf(',') == sPrice.Length - 3)
            {
                sPrice = sPrice.Replace(",", ".");
            }
            int nDotIndex = sPrice.IndexOf('.');
            int nDotLastIndex = sPrice.LastIndexOf('.');
            // A leading dot with another dot later is trimmed from both ends, e.g. ".12.50" to
            // "12.50", at a cost of 5 reliability.
            if (sPrice.IndexOf('.') == 0 && sPrice.LastIndexOf('.') > 0)
            {
                sPrice = sPrice.Trim('.');
                foundObj.OcredObj.AdjustReliability(-5, "Found multi dot in price string");
            }
            else if (nDotIndex == -1 && sPrice.Length > 2)
            {
                sPrice = sPrice.Insert(sPrice.Length - 2, ".");
                foundObj.OcredObj.AdjustReliability(-20, "Dot Not Found  in price string");
            }

            foundObj.OcredObj.Value = sPrice;
            decimal nAmount = 0;
            // If parsing fails the method returns null, though the found object's Value has
            // already been rewritten.
            if (SafeParse(sPrice, ref nAmount))
            {
                AmountOcredObject amountObj =  new AmountOcredObject(foundObj.OcredObj, nAmount);
                // Match positions are relative to the source text, so the source's Begin shifts
                // them into the larger text's coordinates.
                amountObj.Begin += srcObj.Begin;
                amountObj.End += srcObj.Begin;
                amountObj.AnalyzeLog = srcObj.AnalyzeLog + amountObj.AnalyzeLog;

                // A source with reliability 80 lowers the amount's reliability by 20; a source at
                // 100 leaves it unchanged.
                amountObj.AdjustReliability(srcObj.Reliability - 100, "Src Releability");

                return amountObj;
            }
            return null;
        }

        protected override string NormalizeString(OcredObject srcObj)
        {
            string result = srcObj.Value;

            // A colon third from the end is read as a decimal point, e.g. "12:50" to "12.50".
            // Every colon is converted, not just that one.
            if (result.IndexOf(':') == result.Length - 3)
            {
                result = result.Replace(':', '.');
            }
            // Looped because one Replace pass turns "..." into "..", not ".".
            while (result.IndexOf("..") >= 0)
            {
                result = result.Replace("..", ".");
            }

            // Once any digit-comma-digit appears, every comma in the text becomes a dot.
            if (Regex.IsMatch(result, @"\d\,\d"))
            {
                result = Regex.Replace(result, @"\,", ".");
            }
            // Removes every colon when one sits between whitespace and a digit, e.g. "TOTAL
            // :12.50" to "TOTAL 12.50".
            if (Regex.IsMatch(result, @"\s\:\d"))
            {
                result = Regex.Replace(result, @"\:", "");
            }
            if (Regex.IsMatch(result, @"\sI\s"))
            {
                result = Regex.Replace(result, @"\sI\s", " ");
            }
            // "-$5.00" becomes "-5.00", so the sign stays next to the digits.
            if (Regex.IsMatch(result, @"\-\$"))
            {
                result = Regex.Replace(result, @"\-\$", "-");
            }
            // When "E1." follows a digit, every "E1" becomes "8", e.g. "1E1.50" to "18.50".
            if (Regex.IsMatch(result, @"\dE1\."))
            {
                result = Regex.Replace(result, "E1", "8");
            }
            return result;
        }
        #endregion
    }
}
