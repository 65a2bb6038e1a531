/*
 * Finds the receipt's total amount. It searches the OCR text for total-like labels followed by a
 * price, passing the tax, subtotal and keyword patterns as the ignore list, and picks the hit
 * closest to an anchor the parent already holds: card type, tax, change, or else the end of the
 * text. The amount read from that hit is then checked against the parent's SubTotal, Tax,
 * PurchasePrice and Change, and is replaced or dropped when those figures disagree. Fallbacks
 * compute it from those fields or take the largest price in the text. The result goes to
 * Parent.Total, so it depends on those parent fields being filled beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Accounting.Receipt.EN
{
	/// <summary>
	/// Analyzer Total
	/// </summary>
	internal class RecieptOcrENPayment_TotalAnalyzer : AbsReceiptOcrPaymentElementAnalyzer
	{
		/// <summary>
		/// Search pattern list
		/// </summary>
		protected virtual string[] StrTotalList
		{
			get 
			{
				// Every entry but one ends in the parent's PRICE_EXPRESSION; that one ends in its
				// own digit pattern. Character classes such as [tfi][o0a][tf][a9] let OCR misreads
				// of the label still match, e.g. a 0 read in place of O.
				return new string[]
				{
					@"\bBAL\b " + this.Parent.PRICE_EXPRESSION,
					@"\b[tfi][o0a][tf][a9].[ ]*(\(.*\))*[ -$%=:.]*" + this.Parent.PRICE_EXPRESSION,
                    @"\bTota.[ ]*(\(.*\))*[A-Za-z -$%=0-9.,:;]*" + this.Parent.PRICE_EXPRESSION,
                    @"\bBAL\b.*" + this.Parent.PRICE_EXPRESSION,
					@"(AMOUNT|BALANCE|AMT).*" + this.Parent.PRICE_EXPRESSION,
					@"\bTTL[ ]*(\(.*\))*[A-Za-z -$=0-9.,:;]*" + this.Parent.PRICE_EXPRESSION,
                    @"(Payment).*" + this.Parent.PRICE_EXPRESSION,
                    @"Charge.*" + this.Parent.PRICE_EXPRESSION,
					@"[Ttf][Oo0ah][Ttf][Aa9][LlI1i].*[$,\d ]*[., ]*\d[ ]*\d+\b(?!%)",
					"TENDER\\s*" + this.Parent.PRICE_EXPRESSION,
					"Total Withdrawal " + this.Parent.PRICE_EXPRESSION,
            		"VISA\\s*" + this.Parent.PRICE_EXPRESSION,
                    "American Express" + this.Parent.PRICE_EXPRESSION,
					"FRONT DESK AMEX\\s*" + this.Parent.PRICE_EXPRESSION,
					"CL AX\\s*" + this.Parent.PRICE_EXPRESSION,
					"TOTAL AMOUNT\\s*\\t?" + this.Parent.PRICE_EXPRESSION,
					"VS CARD\\s*" + this.Parent.PRICE_EXPRESSION,
				};
			}
		}
		/// <summary>
		/// Search pattern list of invalid
		/// </summary>
		protected virtual string[] StrTotalNGList
		{
			get
			{
				// These are keywords that mark a hit as not being the total. IgnoreTotalList
				// merges them with the tax and subtotal patterns.
				return new string[]
				{
					"ITEM",
					"NUMBER",
					"%",
					"cash back",
					"[Ss]avin[rg\\,]*",
                    "save",
					"Tendered",
					"Discount....",
					"Balance Added",
					"axable..",
					"Card Balance.",
					"tip Amount.",
					"Amount Due:",
					"Payment: Thank you",
					@"Balance\s*\-",
					"Eli[sg9][i1]ble Total",
					"DATE:",
					@"Balance(:|\*?\*|\s?\t)",
                    @"You have saved \$",                    
					};
			}
		}
		/// <summary>
		/// Search pattern list of tax
		/// </summary>
		protected virtual string[] StrTaxList
		{
			get
			{
				return new string[]
				{
                    @"\b(\Sax[ :(es)]|ta\S[ :(es)] )((?!BAL).)*" + this.Parent.PRICE_EXPRESSION,
					@"STATE.*" + this.Parent.PRICE_EXPRESSION,
					@"\bTA[\d].*" + this.Parent.PRICE_EXPRESSION,
					@"TX[\d].*" + this.Parent.PRICE_EXPRESSION,
					@"(\d{1,2})\s*%.*" + this.Parent.PRICE_EXPRESSION,
                    @"TAX[\d].*" + this.Parent.PRICE_EXPRESSION,
				};
			}
		}
		/// <summary>
		/// Search pattern list of SubTotal
		/// </summary>
		protected virtual string[] StrSubTotalList
		{
			get
			{
				return new string[]
				{
					@"SUB-TOTA..*" + this.Parent.PRICE_EXPRESSION,
					@"SUBTOTA..*" + this.Parent.PRICE_EXPRESSION,
					@"SUB TOTA..*" + this.Parent.PRICE_EXPRESSION,
					@"NET TOTA..*" + this.Parent.PRICE_EXPRESSION,
					@"SUB.*\d",
				};
			}
		}

		/// <summary>
		/// Target of search Pattern list
		/// </summary>
		protected virtual string[] SearchTotalList
		{
			get
			{
				return StrTotalList;
			}
		}
	    /// <summary>
	    /// Cache for IgnoreTotalList, filled on first access. Later changes to the pattern
	    /// properties do not reach it after that.
	    /// </summary>
	    protected List<string> _ignoreTotalList;
		/// <summary>
		/// Keyword list of NG of search results
		/// </summary>
		protected virtual string[] IgnoreTotalList
		{
			get 
			{
                if (_ignoreTotalList == null)
                {
                    _ignoreTotalList = new List<string>();
                    _ignoreTotalList.AddRange(StrTotalNGList);
                    _ignoreTotalList.AddRange(StrTaxList);
                    _ignoreTotalList.AddRange(StrSubTotalList);
                }
                // A fresh array is returned on each call, so callers cannot change the cached
                // list.
                return _ignoreTotalList.ToArray();
			}
		}
		
		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="parent">Result of OCR receipt analysis</param>
		public RecieptOcrENPayment_TotalAnalyzer(RecieptOcrENPaymentAnalyzer parent)
			: base(parent)
		{	
		}

		/// <summary>
        /// Execute analysis of  element.
		/// </summary>
		/// <returns>Successful(true)or Failed(false)</returns>
		public override bool AnalyzeElementMethod()
		{
		    int taxByRateCoefficient = 2;
			int taxLimitCoefficient = 100;

			CFoundObject foundObj;
			bool btrusted;
			// Only hits for which Parent.IsFoundValue holds are kept as candidates.
			List<CFoundObject> founds = OcrHelper.SearchStrings(
                Parent.OcredString,
                SearchTotalList,
				this.IgnoreTotalList,
                (ref CFoundObject canInfo) => Parent.IsFoundValue(canInfo.OcredObj)
				);
			foundObj = null;
			if ( founds.Count > 0 )
			{
				// The anchor is chosen in priority order. For tax and change, bPreferUnder is
				// true, so hits starting before the anchor are skipped in the first pass.
				if( Parent.CardType != null )
				{
					foundObj = mostCrossInfo( founds, Parent.CardType,false, out btrusted);
				}
				else if( Parent.Tax != null)
				{
					foundObj = mostCrossInfo( founds, Parent.Tax, true, out btrusted);
				}
				else if( Parent.Change != null)
				{
					foundObj = mostCrossInfo(founds, Parent.Change,true, out btrusted);
				}
				else
				{
					// With no anchor, a two-character span at the very end of the text is used, so
					// the hit nearest the bottom wins; for a 500-character text it covers 498 to
					// 499.
					OcredObject otmp = new OcredObject();
					otmp.End = Parent.OcredString.Length-1;
					otmp.Begin = otmp.End -1;
					foundObj = mostCrossInfo(founds, otmp, false, out btrusted);
				}
				
				// Every candidate and the final choice are appended to the chosen hit's
				// AnalyzeLog.
				foundObj.OcredObj.AnalyzeLog += "\n";
				foreach(var found in founds)
				{
					foundObj.OcredObj.AnalyzeLog += string.Format(" Candidate [{0}]\n", found.OcredObj.Value);
				}
				foundObj.OcredObj.AnalyzeLog += string.Format("Choice [{0}]\n", foundObj.OcredObj.Value);
			}
			
			AmountOcredObject resultObj = null;
			if( foundObj != null )	
			{
				// The label words are overwritten before the price search. The classes include the
				// digits 0 and 9, so a misread label would otherwise be read as part of the
				// amount.
				foundObj.OcredObj.Value = OcrHelper.ReplaceWithExpressionNocase( @"[tf][o0a][tf][a9].", "XXXXX", foundObj.OcredObj.Value);
				foundObj.OcredObj.Value = OcrHelper.ReplaceWithExpressionNocase( @"BAL\b", "XXX ", foundObj.OcredObj.Value);
				foundObj.OcredObj.Value = OcrHelper.ReplaceWithExpressionNocase( @"paid", "XXXX", foundObj.OcredObj.Value);
 
				resultObj = Parent.SearchPrice(foundObj.OcredObj);
				OcredObject obj = resultObj;
				Parent.OcredData.UpdateOcredObjectRect(obj);
			}
			// If tax exceeds 20% of the found total but is under 20% of the subtotal or purchase
			// price, the total is taken as misread and dropped. Example: total 10, tax 5, subtotal
			// 40 gives 5 > 2 and 8 > 5, so it is dropped.
			if( resultObj != null && Parent.Tax != null && Parent.Tax.Amount != 0)
			{
				decimal taxByRate = resultObj.Amount * 0.2m;
				if( Parent.Tax.Amount > taxByRate )
				{
					if( Parent.SubTotal != null && ( Parent.SubTotal.Amount*0.2m ) > Parent.Tax.Amount )
					{
						resultObj = null;
					}
					if( Parent.PurchasePrice != null && ( Parent.PurchasePrice.Amount*0.2m ) > Parent.Tax.Amount )
					{
						resultObj = null;
					}
				}
			}
			// A total more than twice subtotal plus tax, with tax under 20% of subtotal, is
			// replaced by their sum. Example: subtotal 50, tax 4, total 200 > 108, so the total
			// becomes 54.
			if( resultObj != null && Parent.SubTotal != null && Parent.SubTotal.Amount > 0 &&
			    Parent.Tax != null && Parent.Tax.Amount > 0 &&
			    Parent.SubTotal.Amount*0.2m > Parent.Tax.Amount && 
			    resultObj.Amount > (Parent.SubTotal.Amount + Parent.Tax.Amount)*2 )
			{
				resultObj = new AmountOcredObject(Parent.SubTotal);
				resultObj.Amount += Parent.Tax.Amount;
				resultObj.Value = resultObj.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
            if (resultObj != null)
            {
                // The total is dropped when the subtotal exceeds it and the purchase/change and
                // subtotal/tax expressions, as the ?? operators group them, compare equal.
                if (resultObj != null && (Parent.SubTotal?.Amount ?? 0) > resultObj.Amount && Parent.SubTotal?.Amount > 0
                   && (Parent.PurchasePrice?.Amount ?? 0 - Parent.Change?.Amount ?? 0) 
                   == (Parent.SubTotal?.Amount ?? 0 + Parent.Tax?.Amount ?? 0))
                {
                    resultObj = null;
                }
                
                // When purchase price equals subtotal plus tax, the total becomes purchase minus
                // change. Example: 20 + 1.60 = 21.60 with change 0 gives 21.60. Any exception
                // while copying leaves no total.
                if ((Parent.PurchasePrice?.Amount ?? 0) == (Parent.SubTotal?.Amount ?? 0) + (Parent.Tax?.Amount ?? 0) 
                    && (Parent.PurchasePrice?.Amount ?? 0 )> 0)
                {
                    try
                    {
                        resultObj = new AmountOcredObject(Parent.PurchasePrice);
                        resultObj.Amount -= Parent.Change?.Amount ?? 0; 
                        resultObj.Value = resultObj.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        resultObj = null;
                    }
                }
                // If the found amount plus tax equals the purchase price, the found amount was
                // pre-tax and the purchase price is used. Example: 20 + 1.60 = 21.60. resultObj
                // may already be null here, and ?? treats it as 0.
                if ((resultObj?.Amount ?? 0) + (Parent.Tax?.Amount ?? 0) == (Parent.PurchasePrice?.Amount ?? 0)
                    && (Parent.PurchasePrice?.Amount ?? 0) > 0)
                {
                    try
                    {
                        resultObj = new AmountOcredObject(Parent.PurchasePrice);
                        resultObj.Value = resultObj.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        resultObj = null;
                    }
                }

                // A total over twice the purchase price and over 100 times a nonzero tax is
                // dropped. Example: purchase 10, tax 0.80, total 95 gives 95 > 20 and 95 > 80.
                if (resultObj != null && resultObj.Amount > 0 && Parent.PurchasePrice?.Amount > 0
                    && resultObj.Amount > (Parent.PurchasePrice?.Amount* taxByRateCoefficient) )
                {
                    if ((Parent.Tax?.Amount ?? 0) != 0 
                        && resultObj.Amount > (Parent.Tax?.Amount*taxLimitCoefficient) )
                    {
                        resultObj = null;
                    }
                }
                // A total smaller than both purchase price and subtotal is dropped when those two
                // differ by no more than twice the subtotal. The lifted comparisons are false when
                // either is null, so SubTotal is non-null by the last clause.
                if (resultObj != null && resultObj.Amount > 0 &&
                    Parent.PurchasePrice?.Amount > resultObj?.Amount &&
                    Parent.SubTotal?.Amount > resultObj?.Amount 
                    && !(Math.Abs((Parent.PurchasePrice?.Amount - Parent.SubTotal?.Amount)??0) > (Parent?.SubTotal.Amount * taxByRateCoefficient)) )
                {
                    resultObj = null;
                }
            }
            // Fallbacks when no total survived, each lowering reliability. First comes the
            // purchase price, unless IsValidPurchasePrice rejects it. Then subtotal plus tax.
            // Last, the largest plain price in the text.
            if (resultObj == null && Parent.PurchasePrice?.Amount > 0 && IsValidPurchasePrice())
            {
                // When subtotal plus tax is used, ResetRectInfo runs if tax was added, since the
                // value then matches no single spot in the text.
                if (Parent.SubTotal?.Amount > Parent.PurchasePrice.Amount)
                {
                    resultObj = new AmountOcredObject(Parent.SubTotal);
                    resultObj.Amount += Parent.Tax?.Amount ?? 0;
                    resultObj.Value = resultObj.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    resultObj.AdjustReliability(-35, "Calc subtotal and tax");
                    if (Parent.Tax?.Amount > 0 )
                    {
                        resultObj.ResetRectInfo();
                    }
                }
                else
                {
                    resultObj = new AmountOcredObject(Parent.PurchasePrice);
                    var canAmount = resultObj.Amount - Parent.Change?.Amount;
                    // canAmount is null when Change is null, which makes the comparison false.
                    // PaymentMethod is therefore read only when a change amount exists.
                    if (canAmount > 0 && (Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCash ||
                                          Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eDebit) )
                    {
                        resultObj.Amount -= Parent.Change?.Amount??0;
                        resultObj.Value = resultObj.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        resultObj.AdjustReliability(-40, "Calc amount and change");
                        resultObj.ResetRectInfo();
                    }
                    if( Parent.Change == null)
                    {
						resultObj.AdjustReliability(-5, "Result and change are Null");
                    }
                }
            }
		    else if (resultObj == null && Parent.SubTotal?.Amount > 0)
		    {
			    // Subtotal plus tax; a null Tax adds 0.
			    resultObj = new AmountOcredObject(Parent.SubTotal);
			    resultObj.Amount += Parent.Tax?.Amount ?? 0;
			    resultObj.Value = resultObj.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                resultObj.AdjustReliability(-30, "Calc SubTotal and tax");
                if (Parent.Tax?.Amount > 0)
                {
                    resultObj.ResetRectInfo();
                }
            }
            else if (resultObj == null)
            {
                AmountOcredObject canPrice = null;
                foundObj = null;

                // Any number with exactly two decimals and no following %, e.g. 12.34, is checked,
                // and the largest one SearchPrice accepts is kept.
                string[] PRE_SEARCH_PRICE = { @"\b[\d]+[.]\d\d\b(?!%)" };
                OcrHelper.SearchString(
                    Parent.OcredString,
                    PRE_SEARCH_PRICE,
                    null ,
                    false,
                    0,
                    (ref CFoundObject canInfo) =>
                    {
                        if (Parent.IsFoundValue(canInfo.OcredObj))
                        {
                            var canPriceWork = Parent.SearchPrice(canInfo.OcredObj);
                            if (canPriceWork != null && (canPrice == null || canPrice.Amount < canPriceWork.Amount))
                            {
                                foundObj = canInfo;
                                canPrice = canPriceWork;
                            }
                        }
                        return false; //Don't stop searching "hit pattern" until the last pattern (Don't get the first found pattern early)
                    });
                if (foundObj != null && canPrice != null)
                {
                    canPrice.AdjustReliability(-60, "Use most Expensive price");
                    resultObj = canPrice;
                }
            }
		    // If the total equals subtotal plus change, the change was counted in, so the subtotal
		    // is used (-20). If it equals subtotal plus change plus tax, subtotal plus tax is used
		    // (+20). A null operand makes the sum null and the test false.
		    if (resultObj != null && Parent.Change != null && Parent.Change.Amount != 0)
		    {
                if (Parent.SubTotal?.Amount + Parent.Change?.Amount == resultObj.Amount)
                {
                    if (Parent.SubTotal?.Amount > 0)
                    {
                        try
                        {
                            resultObj = new AmountOcredObject(Parent.SubTotal);
                            resultObj.AdjustReliability(-20, "Use SubTotal because Amount is Subtotal+change");
                        }
                        catch
                        {
                            resultObj = null;
                        }
                    }
                }
                else if (Parent.SubTotal?.Amount + Parent.Change?.Amount + Parent.Tax?.Amount == resultObj.Amount)
                {
                    if (Parent.SubTotal?.Amount > 0)
                    {
                        try
                        {
                            resultObj = new AmountOcredObject(Parent.SubTotal);
                            resultObj.Amount += Parent.Tax?.Amount ?? 0; 
                            resultObj.Value = resultObj.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            resultObj.AdjustReliability( 20, "Use SubTotal+Tax ");
                            resultObj.ResetRectInfo();
                        }
                        catch
                        {
                            resultObj = null;
                        }
                    }
				}
			     
            }
		    // Tax larger in magnitude than the total, with a missing total counting as 0, is
		    // treated as misread, and every tax field is cleared.
		    if( Math.Abs(Parent.Tax?.Amount ?? 0) > Math.Abs(resultObj?.Amount ?? 0))
		    {
				Parent.Tax = null;
				Parent.Tax_HST = null;
				Parent.Tax_PST = null;
				Parent.Tax_GST = null;
				Parent.Tax_QST = null;
				Parent.Tax_Other = null;
		    }
            
		    if (resultObj != null) 
		    {
				OcredObject obj = resultObj;
				Parent.OcredData.UpdateOcredObjectRect(obj);
		    }
			
			Parent.Total = resultObj;
			
			// Value is rewritten from Amount here using the current culture, unlike the
			// invariant-culture strings set above.
			if( Parent?.Total?.Amount != null )
			{
				Parent.Total.Value = Parent.Total?.Amount.ToString();
			}
			
			// The parent's Total is assigned even when this returns false, so a failed run leaves
			// it null.
			return resultObj != null;
		}
		/// <summary>
		/// Returns false when subtotal and tax are positive, the purchase price exceeds twice the
		/// subtotal, and it exceeds 25 times the tax (0.2 × price &gt; 5 × tax). Example: subtotal
		/// 10, tax 0.80, price 50 gives 50 &gt; 20 and 10 &gt; 4, so it is rejected. PurchasePrice
		/// is read unguarded, so callers ensure it is set.
		/// </summary>
		protected virtual bool IsValidPurchasePrice()
		{
			int threeFolderCoefficient = 2;
			int fiveFoldCoefficient = 5;
			if (Parent.SubTotal?.Amount > 0 && Parent.Tax?.Amount > 0 
            && Parent.PurchasePrice.Amount > Parent.SubTotal?.Amount*threeFolderCoefficient 
            && Parent.PurchasePrice.Amount*0.2m > Parent.Tax?.Amount*fiveFoldCoefficient)
			{
				return false;
            }
            return true;
        }
        /// <summary>
        /// To choose the most nearest Found object from TargetObj
        /// </summary>
		protected virtual CFoundObject mostCrossInfo( List<CFoundObject> founds, OcredObject targetObj, bool bPreferUnder, out bool btrusted )
		{
			// Runs three passes, each stopping at the first pass that picks something. btrusted
			// stays true only when the first pass succeeds.
			int mostCrossLength = int.MaxValue;
			CFoundObject mostCrossInfo = null;
			btrusted = true;
	
			//Choose the one with the value following the target from candidates
			foreach( CFoundObject found in founds) 
			{
				// With bPreferUnder, hits that start before the anchor are skipped.
				if( bPreferUnder && found.OcredObj.Begin < targetObj.Begin )
				{
					continue;
				}
				// The first pass only accepts hits whose value shows a digit, a dot and two
				// digits, spaces allowed between them.
				if( Regex.IsMatch(found.OcredObj.Value, @".*\d[ ]?[.][ ]?\d[ ]?\d[\b .]?") )
				{
					// The distance is the smaller of the two start offsets, each widened by the
					// other span's length. Example: anchor 100–110, hit 130–140 gives min(|30 +
					// 10|, |-30 + 10|) = 20.
					int crossLength = Math.Min( 
						  Math.Abs(found.OcredObj.Begin - targetObj.Begin + (targetObj.End - targetObj.Begin)) 
						, Math.Abs( targetObj.Begin - found.OcredObj.Begin + (found.OcredObj.End - found.OcredObj.Begin)) );
					if( crossLength < mostCrossLength )
					{
						mostCrossInfo = found;
						mostCrossLength = crossLength;
						// A nearest hit containing RETURN ends the scan at once, so later hits are
						// not compared.
						if( mostCrossInfo.OcredObj.Value.Contains("RETURN") ) {break;}
					}
				}
			}
			if (mostCrossInfo == null)
			{
				btrusted = false;
				mostCrossLength = int.MaxValue;
				//The one with the value following the target from candidates do not match the pattern
				foreach (CFoundObject found in founds)
				{
					// The second pass keeps the hits at or after the anchor but drops the price
					// check.
					if( found.OcredObj.Begin < targetObj.Begin )
					{	continue;	}
					int crossLength = Math.Min( 
						  Math.Abs(found.OcredObj.Begin - targetObj.Begin + (targetObj.End - targetObj.Begin)) 
						, Math.Abs( targetObj.Begin - found.OcredObj.Begin + (found.OcredObj.End - found.OcredObj.Begin)) );
					if( crossLength < mostCrossLength )
					{
						mostCrossInfo = found;
						mostCrossLength = crossLength;
						// The penalty is applied to every hit that becomes the current best,
						// including ones later replaced.
						mostCrossInfo.OcredObj.AdjustReliability(-10, "price expression mismatch");
					}
				}
			}
			if (mostCrossInfo == null)
			{
				mostCrossLength = int.MaxValue;
				//The one with the value near target
				foreach (CFoundObject found in founds ) 
				{
					// The third pass takes the nearest hit in any position, with a smaller
					// penalty.
					int crossLength = Math.Min( 
						  Math.Abs(found.OcredObj.Begin - targetObj.Begin + (targetObj.End - targetObj.Begin)) 
						, Math.Abs( targetObj.Begin - found.OcredObj.Begin + (found.OcredObj.End - found.OcredObj.Begin)) );
					if( crossLength < mostCrossLength )
					{
						mostCrossInfo = found;
						mostCrossLength = crossLength;
						mostCrossInfo.OcredObj.AdjustReliability(-5, "Total value is uppler position by Target object");
					}
				}
			}
			
			return mostCrossInfo;
		}
	}
}
