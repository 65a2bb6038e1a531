/*
 * Finds the receipt total for Australian English receipts. The three list properties build on the
 * base class's label patterns: total labels are added, the words that must not appear are replaced
 * outright, and ignore patterns are added. AnalyzeElementMethod searches the OCR text with these
 * lists and picks one candidate through mostCrossInfo. It masks the label words and parses the
 * price, then checks the amount against the parent's Tax, SubTotal, PurchasePrice and Change.
 * Those checks can reject, rebuild or recompute the amount, with a fallback to the largest price
 * in the text. The outcome is written to Parent.Total, and it may also clear every tax field on
 * the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Mivolix.OCR.Accounting.Receipt.ENAU
{
	/// <summary>
	/// Australian variant of the English total analyzer; all shared state (OCR text, price
	/// expression, other parsed amounts) is read from and written back to the parent analyzer.
	/// </summary>
	internal class ReceiptOcrENAUPayment_TotalAnalyzer : Accounting.Receipt.EN.RecieptOcrENPayment_TotalAnalyzer
	{
		public ReceiptOcrENAUPayment_TotalAnalyzer(ReceiptOcrENAUPaymentAnalyzer parent) : base(parent)
		{

		}

        /// <summary>
        /// 検索対象文字列リストを得る
        /// </summary>
        protected override string[] SearchTotalList
        {
            get
            {
                // Each pattern ends with Parent.PRICE_EXPRESSION, so a label only counts when a
                // price follows it; character classes such as [0D] or [TI] accept common OCR
                // misreads of the same letter.
                return base.SearchTotalList.Concat(new[] {
                    "EFT\\s?(POS)?"+Parent.PRICE_EXPRESSION,
                    "(t|\\-)otal inc. GST"+Parent.PRICE_EXPRESSION,
                    "Total for \\d items\\:"+Parent.PRICE_EXPRESSION,
                    "INV [DI]E\\.?POSIT"+Parent.PRICE_EXPRESSION,
                    "PURCHASE AU[0D]"+Parent.PRICE_EXPRESSION, // 2001/11/25 purchase AUD
                    "Total includes GST AU$"+Parent.PRICE_EXPRESSION,
                    "TOTAL EFT -[$S]AUD"+Parent.PRICE_EXPRESSION,
                    "[TI]OTAL AUD"+Parent.PRICE_EXPRESSION,
                    "Total for \\d{1,2} items\\:"+Parent.PRICE_EXPRESSION,
                }).ToArray();
            }
        }

        
        /// <summary>
        /// 含んではならない単語
        /// </summary>
        protected override string[] StrTotalNGList
        {
            get
            {
                // Unlike the other two lists, this one does not concatenate the base list, so none
                // of the base class's entries are kept here.
                return new[] {
                    "NUMBER", "%", "cash back", "[Ss]avin[rg\\,]*", "save", "Tendered", "Discount....", "Balance Added",
                    "axable..", "Card Balance.", "tip Amount.", "Amount Due:", "Payment: Thank you",
					"Balance\\s*\\-", "Eli[sg9][i1]ble Total","DATE:",
                    "Balance(:|\\*?\\*|\\s?\\t)", "You have saved \\$", "INCLUDES [G1]ST?", "GST? Incl. In Total",
                };
            }
        }

        protected override string[] IgnoreTotalList
        {
            get
            {
                // Appended to the base ignore list and passed with the search list to
                // OcrHelper.SearchStrings, so lines such as GST notes, tendered amounts or
                // discounts are not taken as the total.
                return base.IgnoreTotalList.Concat(new[] {
                    "G?ST Included in Total", "TOTAL\\.? INCLUDE[SB] (GST|6T|I,)\\s?(OF|10)?", "balance owing", 
                    "charge Anth No Expires", "Amount Serial Numbr", "payment b[ya] (visa|cash)",
                    "TOTAL [Tf]ENDERED", 
                    "[GO]ST AMOUNT",
                    "Total price Includes G[OS]T",
                    "Starter Pack Fees",
                    "DISCOUN[TI]",
                    "Total S[ai]ving[se]?",
                    "Change",
                    "BALANCE FB",
                    "visa \\(?c\\)? cr",
                    "recharge a(mo|u)unts include"
                }).ToArray();
            }
        }

        /// <summary>
        /// Returns true only when a total was set. The order of the checks matters: each later
        /// block sees the result left by the earlier ones, and a result nulled by one check can
        /// still be rebuilt by a later block.
        /// </summary>
        public override bool AnalyzeElementMethod()
        {
            // Multipliers for the sanity check further down: a result is dropped when it is more
            // than 2 times PurchasePrice and more than 100 times Tax (e.g. purchase 10, tax 1,
            // result 150).
            const int DEFAULT_VALUE_PRICE = 2;
            const int DEFAULT_VALUE_TAX = 100;
            CFoundObject foundObj = null;

            // The lambda filters every match through IsFoundTotalValue before it becomes a
            // candidate.
            List<CFoundObject> found = OcrHelper.SearchStrings(Parent.OcredString, SearchTotalList, IgnoreTotalList, (ref CFoundObject canInfo) => IsFoundTotalValue(canInfo.OcredObj));

            foundObj = null;
            bool checkError = false;

            if (found.Count > 0)
            {
                // The anchor handed to mostCrossInfo is chosen by priority: Tax first, then
                // CardType, then Change, and otherwise a synthetic object at the end of the text.
                if (Parent.Tax != null)
                {
                    foundObj = mostCrossInfo(found, Parent.Tax,true, out checkError);
                }
                else if (Parent.CardType != null)
                {
                    foundObj = mostCrossInfo(found, Parent.CardType,false, out checkError);
                }
                else if(Parent.Change != null)
                {
                    foundObj = mostCrossInfo(found, Parent.Change,true, out checkError);
                }
                else
                {
                    // Synthetic anchor covering the last two characters of the OCR string;
                    // choosing by this position is less certain, so reliability is lowered by 10.
                    OcredObject obj = new OcredObject();
                    obj.End = Parent.OcredString.Length -1;
                    obj.Begin = obj.End -1;
                    foundObj = mostCrossInfo(found, obj, false, out checkError);
                    foundObj.OcredObj.AdjustReliability(-10,"Total value is bottom position");
                }

                // The log lists every candidate's raw value followed by the chosen one, for
                // tracing why a total was picked.
                foundObj.OcredObj.AnalyzeLog += "\n";
                foreach(var pitem in found)
                {
                    foundObj.OcredObj.AnalyzeLog += string.Format(" Candidate [{0}]\n",pitem.OcredObj.Value);
                }
                foundObj.OcredObj.AnalyzeLog += string.Format("Choice [{0}]\n",foundObj.OcredObj.Value);
            }

            AmountOcredObject result = null;
            if (foundObj != null)
            {
                // Label words are overwritten with X so SearchPrice cannot read them as digits;
                // for example "T0tal" becomes "XXXXX".
                foundObj.OcredObj.Value = OcrHelper.ReplaceWithExpressionNocase("[tf][o0a][tf][a9].", "XXXXX", foundObj.OcredObj.Value);
                foundObj.OcredObj.Value = OcrHelper.ReplaceWithExpressionNocase("BAL\\b", "XXX ", foundObj.OcredObj.Value);	
                foundObj.OcredObj.Value = OcrHelper.ReplaceWithExpressionNocase("paid", "XXXX", foundObj.OcredObj.Value);


                // Item counts would otherwise look like prices: "for 3 items" becomes "XXX X
                // XXXXX", and the two-digit form is handled by the next line because this pattern
                // needs a space right after one digit.
                foundObj.OcredObj.Value = OcrHelper.ReplaceWithExpressionNocase("for \\d items", "XXX X XXXXX", foundObj.OcredObj.Value);
                foundObj.OcredObj.Value = OcrHelper.ReplaceWithExpressionNocase("for \\d\\d items", "XXX XX XXXXX", foundObj.OcredObj.Value);


                // SearchPrice may return null; every later step checks for that before using the
                // result.
                result = Parent.SearchPrice(foundObj.OcredObj);

                OcredObject forUpdate = result;
                Parent.OcredData.UpdateOcredObjectRect(forUpdate);
            }

            // 消費税に比べて不自然に小さいならnull
            if (result != null)
            {
                // A tax above 20% of the total is treated as suspicious. The total is dropped when
                // SubTotal or PurchasePrice is large enough to make that tax plausible. Example:
                // total 10, tax 5 (> 2) and subtotal 40 (8 > 5) gives null.
                if (Parent.Tax != null && Parent.Tax.Amount != 0)
                {
                    decimal tmpdec = result.Amount * 0.2m;
                    if (Parent.Tax.Amount > tmpdec)
                    {
                        if(Parent.SubTotal != null && Parent.SubTotal.Amount * 0.2m > Parent.Tax.Amount)
                        {
                            result = null;
                        }
                        if (Parent.PurchasePrice != null && Parent.PurchasePrice.Amount * 0.2m > Parent.Tax.Amount)
                        {
                            result = null;
                        }
                    }
                }
            }

            if (result != null)
            {
                // tax + subtotalの金額と異なるならやり直し
                if (Parent.SubTotal?.Amount > decimal.Zero && Parent.Tax?.Amount > decimal.Zero)
                {
                    // With a plausible tax (under 20% of SubTotal), a total more than twice
                    // SubTotal+Tax is replaced by their sum. Example: subtotal 50, tax 5, result
                    // 200 > 110 gives 55.
                    if (Parent.SubTotal.Amount * 0.2m > Parent.Tax.Amount)
                    {
                        if(result.Amount > (Parent.SubTotal.Amount + Parent.Tax.Amount) * 2 )
                        {   // subtotalからTotal金額を計算する
                            result = new AmountOcredObject(Parent.SubTotal);
                            result.Amount += Parent.Tax.Amount;
                            result.Value = result.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }

                }
            }

            if (result != null)
            {
                // Missing amounts count as zero here. When SubTotal exceeds the result and
                // PurchasePrice − Change equals SubTotal + Tax, the read total is discarded.
                if (Parent.SubTotal?.Amount > result.Amount && Parent.SubTotal?.Amount > decimal.Zero)
                {
                    if ((Parent.PurchasePrice?.Amount ?? decimal.Zero) - (Parent.Change?.Amount ?? decimal.Zero)
                        ==  
                        (Parent.SubTotal?.Amount ?? decimal.Zero) + (Parent.Tax?.Amount ?? decimal.Zero))
                    {
                        checkError = true;
                        result = null;
                    }
                }



                // This block runs even if the result was just nulled. Example: subtotal 40, tax 4,
                // purchase 44, change 6 gives a rebuilt result of 38.
                if ((Parent.PurchasePrice?.Amount ?? decimal.Zero)
                ==
                (Parent.SubTotal?.Amount ?? decimal.Zero) + (Parent.Tax?.Amount ?? decimal.Zero))
                {
                    if (Parent.PurchasePrice?.Amount > decimal.Zero)
                    {
                        try
                        {
                            result = new AmountOcredObject(Parent.PurchasePrice);
                            result.Amount -= (Parent.Change?.Amount ?? decimal.Zero);
                            result.Value = result.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            result = null;
                        }
                    }
                }

                // A null result counts as zero. Example: result 40, tax 4, purchase 44 means the
                // read value was pre-tax, so the purchase price 44 is used instead.
                if ((result?.Amount ?? decimal.Zero) + (Parent.Tax?.Amount ?? decimal.Zero) ==
                    (Parent.PurchasePrice?.Amount ?? decimal.Zero))
                {
                    if (Parent.PurchasePrice?.Amount > decimal.Zero)
                    {
                        try
                        {
                            result = new AmountOcredObject(Parent.PurchasePrice);
                            result.Value = result.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            result = null;
                        }
                    }
                }

                if (result != null)
                {
                    if (result.Amount > decimal.Zero)
                    {
                        if (Parent.PurchasePrice?.Amount > decimal.Zero)
                        {
                            if (result.Amount > (Parent.PurchasePrice?.Amount * DEFAULT_VALUE_PRICE))
                            {
                                if ((Parent.Tax?.Amount ?? decimal.Zero) != decimal.Zero)
                                {
                                    if (result.Amount > (Parent.Tax?.Amount * DEFAULT_VALUE_TAX))
                                    {
                                        result = null;
                                    }
                                }
                            }
                        }
                    }
                }

                // A result below both PurchasePrice and SubTotal is dropped unless their
                // difference exceeds 2 times SubTotal. Example: result 5, purchase 50, subtotal 45
                // gives a difference of 5, which is not > 90, so null.
                if (result != null)
                {
                    if (result.Amount > decimal.Zero)
                    {
                        if (Parent.PurchasePrice?.Amount > result?.Amount)
                        {
                            if (Parent.SubTotal?.Amount > result?.Amount)
                            {
                                // The ?? applies to the whole subtraction; both values are
                                // non-null here because the comparisons above only pass when they
                                // exist.
                                decimal valueResult = Parent.PurchasePrice?.Amount - Parent.SubTotal?.Amount ?? decimal.Zero;

                                if (!(Math.Abs(valueResult) > Parent?.SubTotal.Amount * DEFAULT_VALUE_PRICE))
                                {
                                    result = null;
                                }
                            }
                        }
                    }
                }
            }

            // Fallbacks when no read total survived, tried in order: a computed figure from
            // PurchasePrice, then SubTotal+Tax, then the largest price in the text. Each lowers
            // reliability by a different amount.
            if (result == null)
            {
                if (Parent.PurchasePrice?.Amount > decimal.Zero && IsValidPurchasePrice())
                {
                    // A subtotal larger than the purchase price suggests the purchase figure is
                    // incomplete, so SubTotal+Tax is used instead.
                    if (Parent.SubTotal?.Amount > Parent.PurchasePrice?.Amount)
                    {
                        result = new AmountOcredObject(Parent.SubTotal);
                        result.Amount += Parent.Tax?.Amount ?? decimal.Zero;
                        result.Value = result.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        result.AdjustReliability(-35, "Calc subtotal and tax");
                        if (Parent.Tax?.Amount > decimal.Zero)
                        {
                            result.ResetRectInfo(); // Tax+Subtotalの場合、商品価格表示と相殺され、RectInfoがTaxにかたよることがある ex : 0934
                        }
                    }
                    else
                    {
                        result = new AmountOcredObject(Parent.PurchasePrice);
                        // If Change is null the lifted subtraction yields null, the comparison is
                        // false and control goes to the else branch. The same happens when change
                        // is greater than or equal to the purchase price.
                        if (result.Amount - Parent.Change?.Amount > decimal.Zero)
                        {
                            // Change is only subtracted for cash or debit payments; for other
                            // methods the purchase price is kept as the total.
                            if (Parent.PaymentMethod?.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCash
                                || Parent.PaymentMethod?.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eDebit)
                            {
                                result.Amount -= Parent.Change?.Amount ?? decimal.Zero;
                                result.Value = result.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                result.AdjustReliability(-40, "Calc amount and change");
                                result.ResetRectInfo(); // 商品価格表示と相殺され、RectInfoがTaxにかたよることがある ex : 0939 g90015
                            }
                        }
                        else
                        {
                            if (Parent.Change is null)
                            { 
                                result.AdjustReliability(-40, "Result and change are Null");
                            }
                        }
                    }
                }
                else if (Parent.SubTotal?.Amount > decimal.Zero)
                {
                    result = new AmountOcredObject(Parent.SubTotal);
                    result.Amount += Parent.Tax?.Amount ?? decimal.Zero;
                    result.Value = result.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    result.AdjustReliability(-30, "Calc SubTotal and tax");
                    if (Parent.Tax?.Amount > decimal.Zero)
                    {
                        result.ResetRectInfo(); // Tax+Subtotalの場合、商品価格表示と相殺され、RectInfoがTaxにかたよることがある ex : 0934
                    }
                }

                else
                {
                    // Last resort: every number with exactly two decimals not followed by % is
                    // parsed. The callback itself keeps the largest parsed amount and always
                    // returns false.
                    CFoundObject foundObj2 = null;
                    string[] srchPrice = new[] {
                        "\\b[\\d]+[.]\\d\\d\\b(?!%)",
                     };
                    AmountOcredObject canPrice = null;
                    OcrHelper.SearchString(Parent.OcredString, srchPrice, null, false, 0, (ref CFoundObject canInfo) =>
                    {
                        if (Parent.IsFoundValue(canInfo.OcredObj))
                        {
                            AmountOcredObject tmp = Parent.SearchPrice(canInfo.OcredObj);
                            if (tmp != null)
                            {
                                if (canPrice == null || canPrice.Amount < tmp.Amount)
                                {
                                    foundObj2 = canInfo;
                                    canPrice = tmp;
                                }
                            }
                        }
                        return false;
                    }, null);

                    if (foundObj2 != null && canPrice != null)
                    {
                        // The heaviest penalty (−60), since the largest price only guesses at the
                        // total.
                        canPrice.AdjustReliability(-60, "Use most Expensive price");
                        result = canPrice;
                    }
                }
            }

            if (result != null)
            {
                if (Parent.Change != null)
                {
                    if (Parent.Change.Amount != decimal.Zero)
                    {
                        // If the total equals SubTotal plus Change, the change was folded in, so
                        // SubTotal is used. Example: subtotal 30, change 20, total 50 gives 30. A
                        // null SubTotal makes the sum null and the equality false.
                        if (Parent.SubTotal?.Amount + Parent.Change?.Amount == result.Amount)
                        {
                            if (Parent.SubTotal?.Amount > decimal.Zero)
                            {
                                try
                                {
                                    result = new AmountOcredObject(Parent.SubTotal);
                                    result.AdjustReliability(-20, "Use SubTotal because Amount is Subtotal+change");

                                }
                                catch
                                {
                                    result = null;
                                }
                            }
                        }
                        else if (Parent.SubTotal?.Amount + Parent.Change?.Amount + Parent.Tax?.Amount == result.Amount)
                        {
                            if (Parent.SubTotal?.Amount > decimal.Zero)
                            {
                                try
                                {
                                    result = new AmountOcredObject(Parent.SubTotal);
                                    result.Amount += Parent.Tax?.Amount ?? decimal.Zero;
                                    result.Value = result.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);

                                    result.AdjustReliability(+20, "Use SubTotal+Tax ");
                                    result.ResetRectInfo();
                                }
                                catch
                                {
                                    result = null;
                                }
                            }
                        }
                    }
                }
            }


            // A tax larger in magnitude than the total (a null total counts as zero) is taken as
            // misread, so every tax field on the parent is cleared.
            if (Math.Abs(Parent.Tax?.Amount ?? decimal.Zero) > Math.Abs(result?.Amount ?? decimal.Zero))
            {
                Parent.Tax = null;
                Parent.Tax_HST = null;
                Parent.Tax_PST = null;
                Parent.Tax_GST = null;
                Parent.Tax_QST = null;
                Parent.Tax_Other = null;
            }

            if(result != null)
            {
                OcredObject forUpdate = result;
                Parent.OcredData.UpdateOcredObjectRect(forUpdate);
            }

            // Parent.Total is assigned even when null, so a failed analysis also overwrites any
            // previous total.
            Parent.Total = result;
            // Value is rewritten from Amount with the current culture's formatting, unlike the
            // invariant-culture strings built above.
            if(Parent?.Total?.Amount != null) Parent.Total.Value = Parent.Total.Amount.ToString();

            return (result != null);
		}

        ///<summary>
        ///Total or Amount Dueを含む
        ///金額として組み立て可能
        ///で、かつ、Cash や、Debitの場合にPayment Method以降にあれば
        ///TotalValueとして有効
        ///</summary>
        private bool IsFoundTotalValue(OcredObject ocred)
        {
            // Used as the candidate filter in AnalyzeElementMethod's search; the decision itself
            // is made by the parent analyzer.
            return Parent.IsFoundTotalValue(ocred);
        }

    }
}
