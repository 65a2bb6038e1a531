/*
 * Provides payment analysis for French receipts. The constructor installs French element
 * analyzers, each holding this analyzer as its parent; they read the OCR text through it and write
 * results such as card number and card type back onto it. SearchPrice turns one OCR object into an
 * amount by matching price patterns on a normalized copy of its text, repairing separators and the
 * decimal point. It then maps positions and reliability back to the source object. The card-number
 * analyzer reads Parent.PaymentMethod and is listed after the payment-method analyzer.
 */
using Mivolix.OCR.Accounting.Receipt.ENCA;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Mivolix.OCR.Engine;

namespace Mivolix.OCR.Accounting.Receipt.FR
{
    public class RecieptOcrFRPaymentAnalyzer : ENCA.RecieptOcrENCAPaymentAnalyzer
    {

        protected override EN.AbsReceiptOcrPaymentElementAnalyzer[] ElementAnalyzers { get => _elementAnalyzers; set => _elementAnalyzers = value; }
        /// <summary>
        /// base() runs first, then the inherited analyzer list is replaced with the French one; the
        /// card-number entry, which checks Parent.PaymentMethod, sits after the payment-method
        /// entry.
        /// </summary>
        public RecieptOcrFRPaymentAnalyzer()
            : base()
        {
            ElementAnalyzers = new EN.AbsReceiptOcrPaymentElementAnalyzer[] {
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
        
        override public AmountOcredObject SearchPrice(OcredObject srcObj)
        {
            if (srcObj == null)
                return null;

            string[] searchList = {
                //未　税　対　象　10,000　消費税（10 %)　1,000　11,000
                PRICE_EXPRESSION_OVER_1_DALLERWTHDOT,
                PRICE_EXPRESSION_OVER_1_DALLER,
                PRICE_EXPRESSION_WITH_DALLERWITHDOT,
                PRICE_EXPRESSION_WITH_DALLER,
                // $ 33.28
                // $ 31,46 HJ  n ＄
                PRICE_EXPRESSION_WITHOUT_DOLLER1WITHDOT,
                PRICE_EXPRESSION_WITHOUT_DOLLER1,
                PRICE_EXPRESSION_WITHOUT_DOLLER2,
                PRICE_EXPRESSION_WITHOUT_DOLLER3,
                // Change  $0.00
                // TOTAL  141.75 
                PRICE_EXPRESSION_WITHOUT_DOLLER4,            
            };

            // Matches with a percentage or the literal 9.975 or 9,975 are rejected.
            string[] searchNGList = new string[] { @"\d+\%", @"9.975", "9,975" };

            for (int i = 0; i < searchList.Length; i++)
            {
                // Each pattern's (NUM) placeholder is expanded to NUMBER in this local array
                // before matching.
                searchList[i] = searchList[i].Replace("(NUM)", NUMBER);
            }

            string ocredStr = NormalizeString(srcObj);

            CFoundObject found = OcrHelper.SearchString(ocredStr, searchList, searchNGList);

            if (found == null)
                return null;

            // CREDIT CARD #1: A C **** **** **** 1002 XXXXX RETURN $-13.97 
            if (ocredStr.Contains("XXXXX RETURN"))
            {
                // All whitespace is removed from the matched value and a minus is prefixed, so a
                // RETURN line yields a negative amount.
                found.OcredObj.Value = System.Text.RegularExpressions.Regex.Replace(found.OcredObj.Value , @"\s", "");
                found.OcredObj.Value = "-" + found.OcredObj.Value;
            }

            // Reliability drops by three points per KeywordIndex, e.g. KeywordIndex 2 costs 6.
            found.OcredObj.AdjustReliability(-found.KeywordIndex * 3, "Search Price Expression");

            string strValue = found.OcredObj.Value;

            strValue = NormalizeNumber(strValue);
            strValue = strValue.Replace(" ", "");

            // A comma third from the end is taken as a decimal comma and every comma becomes a
            // dot, e.g. 12,34 becomes 12.34; other comma positions are left as they are.
            if (strValue.IndexOf(',') == strValue.Length - 3)
                strValue = strValue.Replace(",", ".");

            int indexOfDot = strValue.IndexOf('.');

            // A leading dot with another dot later is trimmed from both ends at a cost of 5
            // points, e.g. .12.34 becomes 12.34.
            if (strValue.IndexOf('.') == 0 && strValue.LastIndexOf('.') > 0)
            {
                //multi Dot
                strValue = strValue.Trim('.');
                found.OcredObj.AdjustReliability(-5, "Found multi dot in price string");
            }
            else if (indexOfDot == -1 && strValue.Length > 2)
            {
                // Not Found Dot

                strValue = strValue.Insert(strValue.Length - 2, @".");

                // With no dot and more than two characters, the last two become cents at a cost of
                // 20 points, e.g. 1234 becomes 12.34; values of two characters or fewer stay as
                // they are.
                found.OcredObj.AdjustReliability(-20, "Dot Not Found  in price string");
            }

            found.OcredObj.Value = strValue;
            decimal decimalValue = 0;
            if (SafeParse(strValue, out decimalValue))
            {
                AmountOcredObject newObj = new AmountOcredObject(found.OcredObj, decimalValue);
                // Begin and End are shifted by srcObj.Begin, turning positions in the searched
                // string into positions in the source; the source log is prepended and the
                // source's shortfall from 100 is carried over, e.g. reliability 90 subtracts 10. A
                // failed parse returns null.
                newObj.Begin += srcObj.Begin;
                newObj.End += srcObj.Begin;

                newObj.AnalyzeLog = srcObj.AnalyzeLog + newObj.AnalyzeLog;
                newObj.AdjustReliability(srcObj.Reliability - 100, "Src Releability");

                return newObj;
            }
            else
                return null;
        }
     

        protected override string NormalizeString(OcredObject srcObj)
        {
            string strString = srcObj.Value;

            if (strString.IndexOf(':') == strString.Length - 3)
                strString = strString.Replace(':', '.');

            while (strString.IndexOf("..") >= 0)
            {
                strString = strString.Replace("..", ".");
            }

            if (Regex.IsMatch(strString, @"\d\,\d"))
            {
                strString = Regex.Replace(strString, @"\,", @".");
            }

            if (Regex.IsMatch(strString, @"\s\:\d"))
            {
                strString = Regex.Replace(strString, @"\:", "");
            }

            if (Regex.IsMatch(strString, @"\sI\s"))
            {
                strString = Regex.Replace(strString, @"\sI\s", " ");
            }

            if (Regex.IsMatch(strString, @"\-\$"))
            {
                strString = Regex.Replace(strString, @"\-\$", "-");
            }

            if (Regex.IsMatch(strString, @"\dE1\."))
            {
                strString = Regex.Replace(strString, @"E1", "8");
            }

             return strString;
        }
    }

    /// <summary>
    /// Adds nothing to the Canadian English finalizer except requiring the French analyzer as
    /// parent.
    /// </summary>
    class RecieptOcrFRPayment_AnalizeFinalizer : ENCA.RecieptOcrENCAPayment_AnalizeFinalizer
    {
        public RecieptOcrFRPayment_AnalizeFinalizer(RecieptOcrFRPaymentAnalyzer parent) : base(parent) { }
    }
    class RecieptOcrFRPayment_CardNumberAnalyzer : EN.RecieptOcrENPayment_CardNumberAnalyzer
    {
        protected override string[] SearchCardNumberList => base.SearchCardNumberList.Concat(new string[] {
            // (×4桁){4} -> ×|.を4文字以上 ＋ スペース0以上 ＋ 4桁(0~9 or x or ☓ or .) ＋ ¥b
            @"(\*{2,12}|x{2,12}|\.{2,12}) ?[0-9]{4}\b",
            @"Last\s4\sdigits\:\s?[0-9]{4}\b",
            @"Card Nu[nm]ber\:?\s*.{12,16}\d{4}\b",
            @"CREDIT CARD \#?\:\s*((A C )|(\d{4}))\*\s?\d{4}\b",
            @"CARTE DE CREDIT\:\s*\d{4}\*\d{4}\b",
        }).ToArray();
        /// <summary>
        /// Rejects runs of 13 or more mask characters before four digits; the first added pattern
        /// accepts only 2 to 12.
        /// </summary>
        private string[] CardNumberNGList = new string[] { @"(\*{13,}|x{13,}|\.{13,}) ?[0-9]{4}\b",  };       

        public RecieptOcrFRPayment_CardNumberAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent) { }
       
        /// <summary>
        /// Clears CardNumber and returns false unless the payment method is card or debit.
        /// Otherwise it keeps the last four characters of the match, e.g. **** 4342 gives 4342, and
        /// stores the result, which is null when nothing matched.
        /// </summary>
        public override bool AnalyzeElementMethod()
        {
            if (Parent.PaymentMethod == null || (Parent.PaymentMethod.PaymentMethod != PaymentMethodOcredObject.EnumPaymentMethod.eCard && Parent.PaymentMethod.PaymentMethod != PaymentMethodOcredObject.EnumPaymentMethod.eDebit))
            {
                Parent.CardNumber = null;
                return false;
            }

            //ex) x4342 
            CFoundObject found = OcrHelper.SearchString(Parent.OcredString, SearchCardNumberList, CardNumberNGList);
            CardNumberOcredObject result = null;
            if (found != null)
            {
                found.OcredObj.Value = found.OcredObj.Value.Substring(found.OcredObj.Value.Length - 4, 4);

                result = new CardNumberOcredObject(found.OcredObj);
                Parent.OcredData.UpdateOcredObjectRect(result);

            }
            
            Parent.CardNumber = result;
            return result != null;           
        }
    }   
    public class RecieptOcrFRPayment_CardTypeAnalyzer : ENCA.RecieptOcrENCAPayment_CardTypeAnalyzer
    {
        /// <summary>
        /// Passed as the negative list to every card search below.
        /// </summary>
        protected string[] strIgnoreCardStr = new string[]
        {
            "CARTE MASTER CARD PC",
            @"PC A[UV]E[C\:] LA CARTE MASTERCARD"
        };


        public RecieptOcrFRPayment_CardTypeAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }

        /// <summary>
        /// A card type is kept only when exactly one entry of SearchCardInfoList matches; a second
        /// match resets the result to null and ends the loop, so text matching two different card
        /// entries yields no card type.
        /// </summary>
        public override bool AnalyzeElementMethod()
        {
            CardTypeOcredObject result = null;

            foreach (var info in SearchCardInfoList)
            {
                // Check Negative AnyWhere
                CFoundObject found = OcrHelper.SearchString(Parent.OcredString, info.SearchList, strIgnoreCardStr);
                if (found != null)
                {
                    if (result == null)
                    {
                        result = new CardTypeOcredObject(found.OcredObj, info.CardName);
                        result.Value = info.CardName;
                    }
                    else
                    {
                        result = null;
                        break;
                    }
                }
            }

            if(result!=null)
                Parent.OcredData.UpdateOcredObjectRect(result);
            Parent.CardType = result;
            return result != null;
        }

    }
}
