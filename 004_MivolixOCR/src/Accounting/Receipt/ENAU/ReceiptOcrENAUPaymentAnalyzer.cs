/*
 * Extracts payment amounts and the payment method from ENAU receipt OCR text.
 * ReceiptOcrENAUPaymentAnalyzer lists its element analyzers in a fixed order, and they share
 * results through it as their parent: the payment-method analyzer reads Change and CardType, the
 * purchase-price analyzer reads PaymentMethod and CardType, and the finalizer reconciles Tax
 * against SubTotal, Total and PurchasePrice. Price extraction is centralised in SearchPrice. It
 * matches price regexes that tolerate OCR lookalike characters and maps them back to digits via
 * NormalizeNumber. It also handles negative amounts and missing decimal points, then parses the
 * value into an AmountOcredObject whose reliability drops for each doubtful step.
 */
using Mivolix.OCR.Accounting.Receipt.EN;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Accounting.Receipt.ENAU
{
	internal class ReceiptOcrENAUPayment_AnalizeFinalizer : AbsReceiptOcrPaymentElementAnalyzer
	{
		public ReceiptOcrENAUPayment_AnalizeFinalizer(ReceiptOcrENAUPaymentAnalyzer parent) : base(parent)
		{
		}

		/// <summary>
		/// Runs only when subtotal, total and purchase price are all known, and always reports
		/// success. It either zeroes a tax larger than a positive total or, when no tax was found,
		/// derives one from the gap between subtotal and total.
		/// </summary>
		public override bool AnalyzeElementMethod()
		{
			if (base.Parent.SubTotal != null && base.Parent.Total != null && base.Parent.PurchasePrice != null)
			{
				decimal? amount = (base.Parent.Tax == null) ? null : new decimal?(base.Parent.Tax.Amount);
				decimal amount2 = base.Parent.Total.Amount;
				// A null tax makes this comparison false. Example: a tax of 15.00 against a total
				// of 12.00 sets the tax to zero and its text to "0", so the tax never stays above
				// a positive total.
				if (amount > amount2)
				{
					if (base.Parent.Tax != null && base.Parent.Tax.Amount > decimal.Zero && base.Parent.Total.Amount > decimal.Zero)
					{
						base.Parent.Tax.Amount = decimal.Zero;
						base.Parent.Tax.Value = "0";
					}
				}
				// Tax is derived only when no tax line was read, the subtotal is nonzero, and the
				// total agrees with the purchase price.
				if (base.Parent.Tax == null && base.Parent.SubTotal.Amount != decimal.Zero && base.Parent.Total.Amount == base.Parent.PurchasePrice.Amount)
				{
					decimal? amount3 = (base.Parent.SubTotal == null) ? null : new decimal?(base.Parent.SubTotal.Amount);
					decimal? amount4 = (base.Parent.Total == null) ? null : new decimal?(base.Parent.Total.Amount);
					if (amount3 < amount4)
					{
						base.Parent.Tax = new AmountOcredObject();
						// new decimal(5, 0, 0, false, 1) is 0.5, so the gap must be under half the
						// total. Example: a total of 11.00 and a subtotal of 10.00 give 1.00 /
						// 11.00 ≈ 0.09, so the tax becomes 1.00 and its reliability is cut by 30.
						if ((base.Parent.Total.Amount - base.Parent.SubTotal.Amount) / base.Parent.Total.Amount < new decimal(5, 0, 0, false, 1))
						{
							base.Parent.Tax.Amount = Math.Round(base.Parent.Total.Amount - base.Parent.SubTotal.Amount, 2);
							AmountOcredObject tax = base.Parent.Tax;
							decimal amount5 = base.Parent.Tax.Amount;
							tax.Value = amount5.ToString(CultureInfo.InvariantCulture);
							base.Parent.Tax.AdjustReliability(-30.0, "Tax is calculated");
							// The derived tax is copied into Tax_HST, and the GST, PST, QST and
							// other tax fields are cleared, so only Tax_HST carries it.
							base.Parent.Tax_HST = new AmountOcredObject(base.Parent.Tax);
							if (base.Parent.Tax_Other != null)
							{
								base.Parent.Tax_Other = null;
							}
							if (base.Parent.Tax_GST != null)
							{
								base.Parent.Tax_GST = null;
							}
							if (base.Parent.Tax_PST != null)
							{
								base.Parent.Tax_PST = null;
							}
							if (base.Parent.Tax_QST != null)
							{
								base.Parent.Tax_QST = null;
							}
						}
						// Applied whenever a tax object was created here. This includes the case
						// where the gap is half the total or more, where the new tax keeps
						// whatever amount its parameterless constructor gives.
						base.Parent.Tax.AdjustReliability(-50.0, "Parent Tax is null");
					}
				}
			}
			return true;
		}
	}

	internal class ReceiptOcrENAUPayment_CardNumberAnalyzer : Mivolix.OCR.Accounting.Receipt.EN.RecieptOcrENPayment_CardNumberAnalyzer
	{
		public ReceiptOcrENAUPayment_CardNumberAnalyzer(ReceiptOcrENAUPaymentAnalyzer parent) : base(parent)
		{
		}
	}

	public class ReceiptOcrENAUPayment_CardTypeAnalyzer : Mivolix.OCR.Accounting.Receipt.EN.RecieptOcrENPayment_CardTypeAnalyzer
	{
		public ReceiptOcrENAUPayment_CardTypeAnalyzer(ReceiptOcrENAUPaymentAnalyzer parent) : base(parent)
		{
		}
	}

	internal class ReceiptOcrENAUPayment_ChangeAnalyzer : Mivolix.OCR.Accounting.Receipt.EN.RecieptOcrENPayment_ChangeAnalyzer
	{
		public ReceiptOcrENAUPayment_ChangeAnalyzer(ReceiptOcrENAUPaymentAnalyzer parent) : base(parent)
		{
		}
	}

	internal class ReceiptOcrENAUPayment_PaymentMethodAnalyzer : Mivolix.OCR.Accounting.Receipt.EN.RecieptOcrENPayment_PaymentMethodAnalyzer
	{
		/// <summary>
		/// Adds "CASH out" to the inherited cash exclusions. This list is passed as the ignore list
		/// of the cash search in AnalyzeElementMethod.
		/// </summary>
		protected override string[] IgnorePaymentMethodCashList
		{
			get
			{
				return base.IgnorePaymentMethodCashList.Concat(new string[]
				{
					"CASH out"
				}).ToArray<string>();
			}
		}

		public ReceiptOcrENAUPayment_PaymentMethodAnalyzer(ReceiptOcrENAUPaymentAnalyzer parent) : base(parent)
		{
		}

		/// <summary>
		/// Picks the payment method in priority order: cash keyword, check keyword, a card type
		/// already on the parent, debit keyword, card keyword, and finally cash as a low-confidence
		/// default. Every branch stores a new object on the parent, so the method always returns
		/// true.
		/// </summary>
		public override bool AnalyzeElementMethod()
		{
			PaymentMethodOcredObject paymentMethod = null;
			bool isReturn = false;
			// A positive change amount skips the card keyword search below. If no earlier rule
			// applies, such a receipt falls through to the cash default.
			if (base.Parent.Change != null && base.Parent.Change.Amount > default(decimal))
			{
				isReturn = true;
			}
			CFoundObject foundTarget = OcrHelper.SearchString(base.Parent.OcredString, base.SearchPaymentMethodCashList, this.IgnorePaymentMethodCashList, false, 0, null, null);
			if (foundTarget != null)
			{
				paymentMethod = new PaymentMethodOcredObject(foundTarget.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCash);
				base.Parent.PaymentMethod = paymentMethod;
				// A cash keyword overrides a card type whose name was already read, clearing it
				// from the parent.
				if (base.Parent != null && base.Parent.CardType != null && base.Parent.CardType.CardName != null)
				{
					base.Parent.CardType = null;
				}
				return paymentMethod != null;
			}
			foundTarget = OcrHelper.SearchString(base.Parent.OcredString, base.SearchPaymentMethodCheckList, base.IgnorePaymentMethodList, false, 0, null, null);
			if (foundTarget != null)
			{
				paymentMethod = new PaymentMethodOcredObject(foundTarget.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCheck);
				base.Parent.PaymentMethod = paymentMethod;
				return paymentMethod != null;
			}
			// A card type already on the parent decides the method without any keyword search, so
			// this result is built without a found OCR object.
			if (base.Parent.CardType != null)
			{
				paymentMethod = new PaymentMethodOcredObject
				{
					PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCard
				};
				base.Parent.PaymentMethod = paymentMethod;
				return paymentMethod != null;
			}
			foundTarget = OcrHelper.SearchString(base.Parent.OcredString, base.SearchPaymentMethodDebitList, null, false, 0, null, null);
			if (foundTarget != null)
			{
				paymentMethod = new PaymentMethodOcredObject(foundTarget.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eDebit);
				base.Parent.PaymentMethod = paymentMethod;
				return paymentMethod != null;
			}
			if (!isReturn)
			{
				foundTarget = OcrHelper.SearchString(base.Parent.OcredString, base.SearchPaymentMethodCardList, base.IgnorePaymentMethodList, false, 0, null, null);
				if (foundTarget != null)
				{
					paymentMethod = new PaymentMethodOcredObject(foundTarget.OcredObj, PaymentMethodOcredObject.EnumPaymentMethod.eCard);
					base.Parent.PaymentMethod = paymentMethod;
					return paymentMethod != null;
				}
			}
			// Nothing matched, so the method defaults to cash with its reliability lowered by 50.
			paymentMethod = new PaymentMethodOcredObject
			{
				PaymentMethod = PaymentMethodOcredObject.EnumPaymentMethod.eCash
			};
			paymentMethod.AdjustReliability(-50.0, "Unkown Payment Method");
			base.Parent.PaymentMethod = paymentMethod;
			return paymentMethod != null;
		}
	}

	public class ReceiptOcrENAUPayment_PurchasePriceAnalyzer : Mivolix.OCR.Accounting.Receipt.EN.RecieptOcrENPayment_PurchasePriceAnalyzer
	{
		public ReceiptOcrENAUPayment_PurchasePriceAnalyzer(ReceiptOcrENAUPaymentAnalyzer parent) : base(parent)
		{
		}

		/// <summary>
		/// Looks for the amount paid in stages. It first tries a price on the text naming the
		/// detected payment method or cash. For cards it then tries a price after a card name, a
		/// card value or the word CREDIT, and finally the general purchase keywords. The result is
		/// stored as the parent's PurchasePrice even when it is null.
		/// </summary>
		public override bool AnalyzeElementMethod()
		{
			AmountOcredObject tmpPurchasePrice = null;
			CFoundObject foundTarget = null;
			if (((base.Parent == null) ? null : base.Parent.PaymentMethod) != null)
			{
				string paymentMethodStr = base.Parent.PaymentMethodString;
				// Index 0 holds the method-specific pattern, and index 1 holds a pattern starting
				// with Cash or Lash.
				string[] checkReg = new string[]
				{
					paymentMethodStr + "\\:?.*" + base.Parent.PRICE_EXPRESSION,
					"[CL]ash\\:?.*" + base.Parent.PRICE_EXPRESSION
				};
				foundTarget = OcrHelper.SearchString(base.Parent.OcredString, checkReg, base.IgnorePaymentMethodList, false, 0, new ValidationDelegate(this.ValidatePaymentMethodPrice), null);
				if (foundTarget == null && ((base.Parent == null) ? null : base.Parent.PaymentMethod) != null && base.Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard)
				{
					foreach (string cardName in this.GetCardNameCandidates((base.Parent.CardType == null) ? null : base.Parent.CardType.CardName))
					{
						string expressionCardPrice = string.Format("(?<={0}.*)" + base.Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString(cardName));
						// Only index 0 is replaced, so the cash pattern at index 1 stays in every
						// card search. The lookbehind keeps the card name out of the match, so the
						// found value starts at the price.
						checkReg[0] = expressionCardPrice;
						foundTarget = OcrHelper.SearchString(base.Parent.OcredString, checkReg, base.IgnoreTotalList, false, 0, new ValidationDelegate(this.ValidateCardNamePrice), null);
						if (foundTarget != null)
						{
							break;
						}
					}
				}
				if (foundTarget == null && ((base.Parent == null) ? null : base.Parent.PaymentMethod) != null && base.Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard)
				{
					// The second card attempt uses CardType.Value instead of CardName, after the
					// name yielded no price.
					foreach (string cardName2 in this.GetCardNameCandidates((base.Parent.CardType == null) ? null : base.Parent.CardType.Value))
					{
						string expressionCardPrice2 = string.Format("(?<={0}.*)" + base.Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString(cardName2));
						checkReg[0] = expressionCardPrice2;
						foundTarget = OcrHelper.SearchString(base.Parent.OcredString, checkReg, base.IgnoreTotalList, false, 0, new ValidationDelegate(this.ValidateCardValuePrice), null);
						if (foundTarget != null)
						{
							break;
						}
					}
				}
				if (foundTarget == null && ((base.Parent == null) ? null : base.Parent.PaymentMethod) != null && base.Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard)
				{
					// The last card attempt anchors on the literal word CREDIT.
					string expressionCardPrice3 = string.Format("(?<={0}.*)" + base.Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString("CREDIT"));
					checkReg[0] = expressionCardPrice3;
					foundTarget = OcrHelper.SearchString(base.Parent.OcredString, checkReg, base.IgnoreTotalList, false, 0, new ValidationDelegate(this.ValidateCreditPrice), null);
				}
				if (foundTarget != null)
				{
					// NormalizePurchase turns an S standing for a dollar sign into $ before
					// SearchPrice extracts the amount.
					foundTarget.OcredObj.Value = this.NormalizePurchase(foundTarget.OcredObj.Value);
					tmpPurchasePrice = base.Parent.SearchPrice(foundTarget.OcredObj);
				}
			}
			// A zero amount counts as not found, so the general purchase keyword search still
			// runs.
			if (tmpPurchasePrice == null || tmpPurchasePrice.Amount == decimal.Zero)
			{
				foundTarget = OcrHelper.SearchString(base.Parent.OcredString, base.SearchPurchaseList, base.IgnoreTotalList, true, 0, new ValidationDelegate(this.ValidatePurchasePrice), null);
				if (foundTarget != null)
				{
					tmpPurchasePrice = base.Parent.SearchPrice(foundTarget.OcredObj);
				}
			}
			if (tmpPurchasePrice != null)
			{
				OcredObject foundTargetObj = tmpPurchasePrice;
				base.Parent.OcredData.UpdateOcredObjectRect(foundTargetObj);
			}
			base.Parent.PurchasePrice = tmpPurchasePrice;
			return tmpPurchasePrice != null;
		}

		/// <summary>
		/// Rewrites two shapes where S stands in for the dollar sign: "DEBIT TEND S 12.34" becomes
		/// "$ 12.34", and " S 4.50" becomes " $ 4.50". Null or empty input is returned unchanged.
		/// </summary>
		protected virtual string NormalizePurchase(string purchaseStr)
		{
			if (!string.IsNullOrEmpty(purchaseStr))
			{
				if (OcrHelper.IsMatchExact(purchaseStr, "DEBIT TEND S \\d{1,2}\\.\\d{1,2}\\s*"))
				{
					purchaseStr = Regex.Replace(purchaseStr, "DEBIT TEND S", "$");
				}
				if (OcrHelper.IsMatchExact(purchaseStr, " S \\d{1,2}\\.\\d{1,2}\\s*"))
				{
					purchaseStr = Regex.Replace(purchaseStr, "S ", "$ ");
				}
			}
			return purchaseStr;
		}

		private bool ValidatePaymentMethodPrice(ref CFoundObject canInfo)
		{
			bool isValid;
			// Requires a digit, a dot and two more digits, with single optional spaces between
			// them, followed by a boundary, space or dot. So "12 . 5 0" passes and "125" is
			// rejected before the parent's IsFoundValueOverOneDoller check runs.
			if (!Regex.IsMatch(canInfo.OcredObj.Value, ".*\\d[ ]?[.][ ]?\\d[ ]?\\d(?:\\b|[ .])"))
			{
				isValid = false;
			}
			else
			{
				isValid = base.Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
			}
			return isValid;
		}

		private bool ValidateCardNamePrice(ref CFoundObject canInfo)
		{
			return base.Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
		}

		private bool ValidateCardValuePrice(ref CFoundObject canInfo)
		{
			return base.Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
		}

		private bool ValidateCreditPrice(ref CFoundObject canInfo)
		{
			return base.Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
		}

		private bool ValidatePurchasePrice(ref CFoundObject canInfo)
		{
			return base.Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
		}
	}

	public class ReceiptOcrENAUPayment_SubTotalAnalyzer : Mivolix.OCR.Accounting.Receipt.EN.RecieptOcrENPayment_SubTotalAnalyzer
	{
		/// <summary>
		/// Adds patterns for SBTL and for SOUS TOTAL, with one optional character between the
		/// words, each followed by the ENAU price expression.
		/// </summary>
		protected override string[] SearchSubTotalList
		{
			get
			{
				return base.SearchSubTotalList.Concat(new string[]
				{
					"SBTL.*" + base.Parent.PRICE_EXPRESSION,
					"SOUS.?TOTAL.*" + base.Parent.PRICE_EXPRESSION
				}).ToArray<string>();
			}
		}

		public ReceiptOcrENAUPayment_SubTotalAnalyzer(ReceiptOcrENAUPaymentAnalyzer parent) : base(parent)
		{
		}
	}

	public class ReceiptOcrENAUPaymentAnalyzer : Mivolix.OCR.Accounting.Receipt.EN.RecieptOcrENPaymentAnalyzer
	{
		/// <summary>
		/// The "(NUM)" placeholders are replaced with the inherited NUMBER fragment by
		/// PRICE_EXPRESSION_FORTAX. The pattern takes a leading separator, a run of digits or
		/// lookalikes such as S, z and E3, a decimal separator and the cents. It then refuses a
		/// following percent sign and allows a trailing minus.
		/// </summary>
		public const string PRICE_EXPRESSION_FOR_TAX_ENAU = "[\\:\\b \\t\\-](\\$|,|o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\\/|8|E3|9| |\\t)*\\.?[., ][ ]*(NUM)?[ ]*(NUM)\\b(?!%)\\-?";

		/// <summary>
		/// Works like the tax expression but without the colon lead-in or the optional dot, and it
		/// requires a non-digit character after the cents. PRICE_EXPRESSION substitutes "(NUM)" the
		/// same way.
		/// </summary>
		public const string PRICE_EXPRESSION_BASE_ENAU = "[\\b \\t\\-](\\$|,|o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\\/|8|E3|9|\\s)*[., ][ ]*(NUM)?[ ]*(NUM)[\\D](?!%)";

		public override string PRICE_EXPRESSION_FORTAX
		{
			get
			{
				return ReceiptOcrENAUPaymentAnalyzer.PRICE_EXPRESSION_FOR_TAX_ENAU.Replace("(NUM)", Mivolix.OCR.Accounting.Receipt.EN.RecieptOcrENPaymentAnalyzer.NUMBER);
			}
		}

		public override string PRICE_EXPRESSION
		{
			get
			{
				return ReceiptOcrENAUPaymentAnalyzer.PRICE_EXPRESSION_BASE_ENAU.Replace("(NUM)", Mivolix.OCR.Accounting.Receipt.EN.RecieptOcrENPaymentAnalyzer.NUMBER);
			}
		}

		protected override AbsReceiptOcrPaymentElementAnalyzer[] ElementAnalyzers
		{
			get
			{
				return this._elementAnalyzers;
			}
			set
			{
				this._elementAnalyzers = value;
			}
		}

		/// <summary>
		/// Maps lookalikes back to digits case-insensitively, so o, O, d, D, c and C all become 0.
		/// E3 is replaced before a single E, so "E3" becomes 8 rather than 63. Example: "S2.i0"
		/// becomes "52.10".
		/// </summary>
		protected override string NormalizeNumber(string PriceString)
		{
			PriceString = OcrHelper.ReplaceWithExpressionNocase("(o|D|C)", "0", PriceString);
			PriceString = OcrHelper.ReplaceWithExpressionNocase("(i)", "1", PriceString);
			PriceString = OcrHelper.ReplaceWithExpressionNocase("z", "2", PriceString);
			PriceString = OcrHelper.ReplaceWithExpressionNocase("s", "5", PriceString);
			PriceString = OcrHelper.ReplaceWithExpressionNocase(Regex.Escape("/"), "7", PriceString);
			PriceString = OcrHelper.ReplaceWithExpressionNocase("(E3)", "8", PriceString);
			return OcrHelper.ReplaceWithExpressionNocase("E", "6", PriceString);
		}

		/// <summary>
		/// Returns null for a null source or when no pattern matches. Otherwise it returns an
		/// AmountOcredObject positioned within the source. The pattern list is searched on the
		/// normalized source text, with percentages such as "10%" excluded.
		/// </summary>
		public override AmountOcredObject SearchPrice(OcredObject srcObj)
		{
			if (srcObj == null)
			{
				return null;
			}
			string[] priceExps = new string[]
			{
				ReceiptOcrENAUPaymentAnalyzer.PRICE_EXPRESSION_OVER_1_DALLERWTHDOT,
				ReceiptOcrENAUPaymentAnalyzer.PRICE_EXPRESSION_OVER_1_DALLER,
				ReceiptOcrENAUPaymentAnalyzer.PRICE_EXPRESSION_WITH_DALLERWITHDOT,
				ReceiptOcrENAUPaymentAnalyzer.PRICE_EXPRESSION_WITH_DALLER,
				ReceiptOcrENAUPaymentAnalyzer.PRICE_EXPRESSION_WITHOUT_DOLLER1WITHDOT,
				ReceiptOcrENAUPaymentAnalyzer.PRICE_EXPRESSION_WITHOUT_DOLLER1,
				ReceiptOcrENAUPaymentAnalyzer.PRICE_EXPRESSION_WITHOUT_DOLLER2,
				ReceiptOcrENAUPaymentAnalyzer.PRICE_EXPRESSION_WITHOUT_DOLLER3,
				"[\\r\\n|\\r|\\n]?\\$?(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\\/|8|E3|9| |,)+(NUM)[ ]*[.,][ ]*(NUM)?[ ]*(NUM)(?!%)",
				"[\\r\\n|\\r|\\n]?(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|E|7|\\/|8|E3|9| |,)*[., ]*(NUM)[ ]*(NUM)+(?!%)"
			};
			// Replaces every "(NUM)" placeholder with the inherited NUMBER fragment before
			// searching.
			for (int i = 0; i < priceExps.Length; i++)
			{
				priceExps[i] = priceExps[i].Replace("(NUM)", Mivolix.OCR.Accounting.Receipt.EN.RecieptOcrENPaymentAnalyzer.NUMBER);
			}
			string[] ignorePrice = new string[]
			{
				"\\d+\\%"
			};
			string srcString = this.NormalizeString(srcObj);
			CFoundObject tmpData = OcrHelper.SearchString(srcString, priceExps, ignorePrice, false, 0, null, null);
			if (tmpData == null)
			{
				return null;
			}
			// Text marked "XXXXX RETURN" makes the amount negative after its whitespace is
			// stripped.
			if (srcString.Contains("XXXXX RETURN"))
			{
				tmpData.OcredObj.Value = Regex.Replace(tmpData.OcredObj.Value, "\\s", "");
				tmpData.OcredObj.Value = "-" + tmpData.OcredObj.Value;
			}
			// The trailing-minus test runs on the whole source text, not only the match. Example:
			// the source "12.50-" yields "-12.50".
			if (Regex.IsMatch(srcString, "[\\,\\.]\\d{1,2}\\-"))
			{
				Regex targetValueRegex = new Regex("\\d{1,4}(?:,\\d{3})*[\\,\\.]\\d{1,2}");
				Match targetValueMatch = targetValueRegex.Match(tmpData.OcredObj.Value);
				if (targetValueMatch.Success)
				{
					tmpData.OcredObj.Value = "-" + targetValueMatch.ToString();
				}
			}
			// A minus followed by $, S or K before the amount, as in "-$ 4.99", also makes the
			// value negative.
			if (Regex.IsMatch(srcString, "\\-[\\$SK].{0,3}\\s*\\d{1,4}[\\,\\.]\\d{1,2}"))
			{
				Regex targetValueRegex = new Regex("\\d{1,4}[\\,\\.]\\d{1,2}");
				Match targetValueMatch = targetValueRegex.Match(tmpData.OcredObj.Value);
				if (targetValueMatch.Success)
				{
					tmpData.OcredObj.Value = "-" + targetValueMatch.ToString();
				}
			}
			// Reliability drops by three points per KeywordIndex; for example, a KeywordIndex of 4
			// costs 12 points.
			tmpData.OcredObj.AdjustReliability(-tmpData.KeywordIndex * 3.0, "Search Price Expression");
			string priceValue = tmpData.OcredObj.Value;
			priceValue = this.NormalizeNumber(priceValue);
			if (Regex.IsMatch(priceValue, "\\d\\s\\d"))
			{
				tmpData.OcredObj.AdjustReliability(-35.0, "Include blank space between the numbers");
			}
			priceValue = priceValue.Replace(" ", "");
			// A comma in the third-to-last place is treated as a decimal comma, so "12,50" becomes
			// "12.50".
			if (priceValue.IndexOf(',') == priceValue.Length - 3)
			{
				priceValue = priceValue.Replace(",", ".");
			}
			int firstDotIndex = priceValue.IndexOf('.');
			int lastDotIndex = priceValue.LastIndexOf('.');
			// A leading dot with another dot later, as in ".12.50", is trimmed to "12.50" at a
			// cost of 5 points.
			if (priceValue.IndexOf('.') == 0 && lastDotIndex > 0)
			{
				priceValue = priceValue.Trim(new char[]
				{
					'.'
				});
				tmpData.OcredObj.AdjustReliability(-5.0, "Found multi dot in price string");
			}
			else if (firstDotIndex == -1 && priceValue.Length > 2)
			{
				// With no dot and more than two characters, the last two are taken as cents:
				// "1250" becomes "12.50" at a cost of 20 points.
				priceValue = priceValue.Insert(priceValue.Length - 2, ".");
				tmpData.OcredObj.AdjustReliability(-20.0, "Dot Not Found  in price string");
			}
			tmpData.OcredObj.Value = priceValue;
			decimal resultParse = default(decimal);
			if (this.SafeParse(priceValue, out resultParse))
			{
				AmountOcredObject ret = new AmountOcredObject(tmpData.OcredObj, resultParse);
				// Match offsets are shifted by srcObj.Begin. Reliability then falls by however
				// much the source is below 100; for example, a source at 80 costs 20 more points.
				ret.Begin += srcObj.Begin;
				ret.End += srcObj.Begin;
				ret.AnalyzeLog = srcObj.AnalyzeLog + ret.AnalyzeLog;
				ret.AdjustReliability(srcObj.Reliability - 100.0, "Src Releability");
				return ret;
			}
			return null;
		}

		public ReceiptOcrENAUPaymentAnalyzer()
		{
			// The finalizer comes last in this list, and it reads the subtotal, total, purchase
			// price and tax that the other analyzers store on this object.
			this.ElementAnalyzers = new AbsReceiptOcrPaymentElementAnalyzer[]
			{
				new ReceiptOcrENAUPayment_SubTotalAnalyzer(this),
				new ReceiptOcrENAUPayment_TaxAnalyzer(this),
				new ReceiptOcrENAUPayment_CardTypeAnalyzer(this),
				new ReceiptOcrENAUPayment_ChangeAnalyzer(this),
				new ReceiptOcrENAUPayment_PaymentMethodAnalyzer(this),
				new ReceiptOcrENAUPayment_CardNumberAnalyzer(this),
				new ReceiptOcrENAUPayment_PurchasePriceAnalyzer(this),
				new ReceiptOcrENAUPayment_TotalAnalyzer(this),
				new ReceiptOcrENAUPayment_AnalizeFinalizer(this)
			};
		}

		/// <summary>
		/// A value counts as a total exactly when SearchPrice can extract and parse a price from
		/// it.
		/// </summary>
		public override bool IsFoundTotalValue(OcredObject obj)
		{
			return this.SearchPrice(obj) != null;
		}
	}
}
