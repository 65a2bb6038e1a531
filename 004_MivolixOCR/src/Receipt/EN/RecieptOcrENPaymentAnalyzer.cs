/*
 * Reads payment figures from an OCR'd receipt: subtotal, taxes, total, change, purchase price,
 * payment method, card type and card number. RecieptOcrENPaymentAnalyzer holds the shared state.
 * AnalyzeMethod clears the earlier results, stores the OCR data and string, then runs a fixed
 * chain of element analyzers that read that state and write results back into the parent's
 * properties. The finalizer runs last and reconciles tax against the subtotal, total and purchase
 * price set before it. SearchPrice is the common helper that turns a text fragment into an
 * AmountOcredObject, accepting letters OCR often confuses with digits.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Receipt.EN
{
	/// <summary>
	/// Each element analyzer is bound to one parent at construction and throws when given none.
	/// AnalyzeElementMethod works only through the parent's properties.
	/// </summary>
	public abstract class AbsReceiptOcrPaymentElementAnalyzer
	{
		public AbsReceiptOcrPaymentElementAnalyzer(RecieptOcrENPaymentAnalyzer parent)
		{
			Parent = parent ?? throw new ArgumentNullException("RecieptOcrENPaymentAnalyzer is null.");
		}

		protected RecieptOcrENPaymentAnalyzer Parent { get; private set; }
		public abstract bool AnalyzeElementMethod();

	}

	public class RecieptOcrENPaymentAnalyzer : IReceiptOcrElementAnalyzer
	{
		/// <summary>
		/// "(NUM)" is a placeholder replaced with NUMBER before use. Each pattern needs two
		/// digit-like characters after a separator, and (?!%) rejects a match followed by a percent
		/// sign.
		/// </summary>
		public const string PRICE_EXPRESSION_BASE = @"[\b \t\-](\$|,|o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| )*[., ][ ]*(NUM)[ ]*(NUM)[\D](?!%)";
		public const string PRICE_EXPRESSION_FOR_TAX = @"[\:\b \t\-](\$|,|o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |\t)*[., ][ ]*(NUM)[ ]*(NUM)\b(?!%)\-?";
		/// <summary>
		/// The OVER_1 patterns need at least one character between "$" and the cents, while the
		/// WITH_DALLER patterns allow none. The WTHDOT variants accept only "." or "," as the
		/// separator, where the others also accept a space.
		/// </summary>
		public const string PRICE_EXPRESSION_OVER_1_DALLERWTHDOT = @"[\r\n|\r|\n]?\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)+(NUM)[ ]*[.,][ ]*(NUM)[ ]*(NUM)(?!%)";
		public const string PRICE_EXPRESSION_OVER_1_DALLER = @"[\r\n|\r|\n]?\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)+(NUM)[ ]*[., ][ ]*(NUM)[ ]*(NUM)(?!%)";

		public const string PRICE_EXPRESSION_WITH_DALLERWITHDOT = @"[\r\n|\r|\n]?\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*(NUM)[ ]*[.,][ ]*(NUM)[ ]*(NUM)(?!%)";
		public const string PRICE_EXPRESSION_WITH_DALLER = @"[\r\n|\r|\n]?\$(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*(NUM)[ ]*[., ][ ]*(NUM)[ ]*(NUM)(?!%)";

		/// <summary>
		/// Forms without a dollar sign, tried after every "$" form. The last two also allow no
		/// separator before the cents and repeated final digits.
		/// </summary>
		public const string PRICE_EXPRESSION_WITHOUT_DOLLER1WITHDOT = @"[\r\n|\r|\n]?[\b \t\-](o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)+[ ]?[.,][ ]*(NUM)[ ]*(NUM)\-?(?!%)";

		public const string PRICE_EXPRESSION_WITHOUT_DOLLER1 = @"[\r\n|\r|\n]?[\b \t\-](o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)+[ ]?[., ][ ]*(NUM)[ ]*(NUM)(?!%)";
		public const string PRICE_EXPRESSION_WITHOUT_DOLLER2 = @"[\r\n|\r|\n]?[\b \t\-](o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*[., ][ ]*(NUM)[ ]*(NUM)(?!%)";
		public const string PRICE_EXPRESSION_WITHOUT_DOLLER3 = @"[\r\n|\r|\n]?[\b \t\-](o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*[., ]*(NUM)[ ]*(NUM)+(?!%)";
		public const string PRICE_EXPRESSION_WITHOUT_DOLLER4 = @"[\r\n|\r|\n]?(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\/|8|E3|9| |,)*[., ]*(NUM)[ ]*(NUM)+(?!%)";

		public const string PAYMENT_CASH = "CASH";
		public const string PAYMENT_CARD = "CARD";
		public const string PAYMENT_DEBIT = "DEBIT";
		public const string PAYMENT_CHECK = "CHECK";
		protected AbsReceiptOcrPaymentElementAnalyzer[] _elementAnalyzers;

		/// <summary>
		/// One digit-like token: a real digit, or a character OCR misreads as one, such as "E3" for
		/// 8 or "/" for 7.
		/// </summary>
		public static string NUMBER { get { return "(o|0|D|C|1|i|I|2|z|Z|3|4|5|S|6|7|\\/|8|E3|9)"; } }

		/// <summary>
		/// Normalize number for OCR fault.
		/// </summary>
		protected virtual string NormalizeNumber(string PriceString)
		{
			// [o,D,C]->0
			PriceString = OcrHelper.ReplaceWithExpressionNocase("(o|D|C)", "0", PriceString);
			// [1,i,I]->1
			PriceString = OcrHelper.ReplaceWithExpressionNocase("(i)", "1", PriceString);
			// z,Z-> 2
			PriceString = OcrHelper.ReplaceWithExpressionNocase("z", "2", PriceString);
			// s,S ->5
			PriceString = OcrHelper.ReplaceWithExpressionNocase("s", "5", PriceString);
			// The "/" to 7 and "E3" to 8 mappings complete the NUMBER alternatives. The earlier
			// replacements ignore case, so "O", "d" and "c" also become 0 and "S" becomes 5.
			PriceString = OcrHelper.ReplaceWithExpressionNocase(@"\/", "7", PriceString);
			PriceString = OcrHelper.ReplaceWithExpressionNocase("(E3)", "8", PriceString);

			return PriceString;
		}

		public virtual string PaymentCash { get { return PAYMENT_CASH; } }


		public virtual string PRICE_EXPRESSION { get { return RecieptOcrENPaymentAnalyzer.PRICE_EXPRESSION_BASE.Replace("(NUM)", RecieptOcrENPaymentAnalyzer.NUMBER); } }

		public virtual string PRICE_EXPRESSION_FORTAX { get { return RecieptOcrENPaymentAnalyzer.PRICE_EXPRESSION_FOR_TAX.Replace("(NUM)", RecieptOcrENPaymentAnalyzer.NUMBER); } }

		protected virtual AbsReceiptOcrPaymentElementAnalyzer[] ElementAnalyzers
		{
			get { return this._elementAnalyzers; }
			set { this._elementAnalyzers = value; }
		}


		/// <summary>
		/// Returns the constant for the found method, or "" when no method was found or the enum
		/// value is not one of the four cases.
		/// </summary>
		public virtual string PaymentMethodString
		{
			get
			{
				if (this.PaymentMethod != null)
					switch (this.PaymentMethod.PaymentMethod)
					{
						case PaymentMethodOcredObject.EnumPaymentMethod.eCash: return PAYMENT_CASH;
						case PaymentMethodOcredObject.EnumPaymentMethod.eCard: return PAYMENT_CARD;
						case PaymentMethodOcredObject.EnumPaymentMethod.eDebit: return PAYMENT_DEBIT;
						case PaymentMethodOcredObject.EnumPaymentMethod.eCheck: return PAYMENT_CHECK;
					}
				return "";
			}
		}

		public virtual ChrInfoList OcredData { get; private set; }
		public virtual string OcredString { get; private set; }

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

		public RecieptOcrENPaymentAnalyzer()
		{
			// Runs in this order for every receipt. The finalizer must stay last, because it reads
			// SubTotal, Total, PurchasePrice and Tax set by the analyzers before it.
			this.ElementAnalyzers = new AbsReceiptOcrPaymentElementAnalyzer[]
			{
				new RecieptOcrENPayment_SubTotalAnalyzer(this),
				new RecieptOcrENPayment_TaxAnalyzer(this),
				new RecieptOcrENPayment_CardTypeAnalyzer(this),
				new RecieptOcrENPayment_ChangeAnalyzer(this),
				new RecieptOcrENPayment_PaymentMethodAnalyzer(this),
				new RecieptOcrENPayment_CardNumberAnalyzer(this),
				new RecieptOcrENPayment_PurchasePriceAnalyzer(this),
				new RecieptOcrENPayment_TotalAnalyzer(this),
				new RecieptOcrENPayment_AnalizeFinalizer(this)
			};
		}

		public virtual void Clean()
		{
			// OcredData is not cleared here, so the value from an earlier run stays until it is
			// overwritten.
			this.SubTotal = null;
			this.Tax = null;
			this.Tax_GST = null;
			this.Tax_HST = null;
			this.Tax_PST = null;
			this.Tax_QST = null;
			this.Tax_Other = null;
			this.Currency = null;
			this.CardType = null;
			this.Change = null;
			this.PaymentMethod = null;
			this.CardNumber = null;
			this.PurchasePrice = null;
			this.Total = null;
		}

		public virtual ReceiptOcrAnalyzedData[] AnalyzeMethod(ChrInfoList ocredData, string ocredString)
		{
			// Clearing first keeps results from the previous receipt out of this one when an
			// analyzer finds nothing.
			this.Clean();
			this.OcredData = ocredData;
			this.OcredString = ocredString;

			foreach (var analyzer in this.ElementAnalyzers)
				analyzer?.AnalyzeElementMethod();

			// Returns one entry per key, even when its value is null.
			return new ReceiptOcrAnalyzedData[] {
				new ReceiptOcrAnalyzedData(ReceiptOcredData.SubTotalKey, this.SubTotal),
				new ReceiptOcrAnalyzedData(ReceiptOcredData.TaxKey, this.Tax),

				new ReceiptOcrAnalyzedData(ReceiptOcredData.Tax_GSTKey, this.Tax_GST),
				new ReceiptOcrAnalyzedData(ReceiptOcredData.Tax_HSTKey, this.Tax_HST),
				new ReceiptOcrAnalyzedData(ReceiptOcredData.Tax_PSTKey, this.Tax_PST),
				new ReceiptOcrAnalyzedData(ReceiptOcredData.Tax_QSTKey, this.Tax_QST),
				new ReceiptOcrAnalyzedData(ReceiptOcredData.Tax_OtherKey, this.Tax_Other),

				new ReceiptOcrAnalyzedData(ReceiptOcredData.CurrencyKey, this.Currency),
				new ReceiptOcrAnalyzedData(ReceiptOcredData.ChangeKey, this.Change),

				new ReceiptOcrAnalyzedData(ReceiptOcredData.PurchasePriceKey, this.PurchasePrice),
				new ReceiptOcrAnalyzedData(ReceiptOcredData.TotalKey, this.Total),
				new ReceiptOcrAnalyzedData(ReceiptOcredData.PaymentMethodKey, this.PaymentMethod),
				new ReceiptOcrAnalyzedData(ReceiptOcredData.CardTypeKey, this.CardType),
				new ReceiptOcrAnalyzedData(ReceiptOcredData.CardNumberKey, this.CardNumber),
			};
		}

		public virtual bool IsFoundValueOverOneDoller(OcredObject obj)
		{
			// Needs a digit, a dot and two more digits, with single optional spaces between them,
			// such as "3.99" or "3 . 9 9". SearchPrice must also succeed on the object.
			return Regex.IsMatch(obj.Value, @".*\d[ ]?[.][ ]?\d[ ]?\d(?:\b|[ .])") && this.IsFoundValue(obj);
		}

		public virtual bool IsFoundValue(OcredObject obj)
		{
			if (this.SearchPrice(obj) != null)
				return true;
			
			return false;
		}

		public virtual AmountOcredObject SearchPrice(OcredObject srcObj)
		{
			if (srcObj == null)
				return null;
			// Most specific patterns come first. The index of the matching pattern lowers
			// reliability by 3 per step, so a WITHOUT_DOLLER2 match at index 6 costs 18.
			var expressions = new string[]{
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

			// Percentages such as tax rates are excluded, so they are not read as prices.
			var noIgnoreList = new string[] {
				@"\d+\%"
			};

			for (int i = 0; i < expressions.Length; i++)
			{
				// Placeholders are filled in a fresh local array, so the constants are left
				// untouched.
				expressions[i] = expressions[i].Replace("(NUM)", RecieptOcrENPaymentAnalyzer.NUMBER);
			}

			string pricestr = this.NormalizeString(srcObj);

			var result = OcrHelper.SearchString(pricestr, expressions, noIgnoreList, false, 0);

			if (result == null)
				return null;
			// Receipts marked "XXXXX RETURN" yield a negative amount with all whitespace removed.
			if (pricestr.Contains("XXXXX RETURN"))
			{
				result.OcredObj.Value = Regex.Replace(result.OcredObj.Value, @"\s", "");
				result.OcredObj.Value = "-" + result.OcredObj.Value;
			}
			// A trailing minus after the cents marks a negative amount. For example, "12.50-"
			// gives "-12.50", keeping any thousands groups.
			if(Regex.IsMatch(pricestr, @"[\,\.]\d{1,2}\-"))
			{
				Regex regex = new Regex(@"\d{1,4}(?:,\d{3})*[\,\.]\d{1,2}");
				var match= regex.Match(result.OcredObj.Value);
				if (match.Success) {
					result.OcredObj.Value = "-"+ match.ToString();
				}
			}
			result.OcredObj.AdjustReliability(-result.KeywordIndex * 3, "Search Price Expression");

			string value = result.OcredObj.Value;

			value = NormalizeNumber(value);

			// remove space
			value = value.Replace(" ", "");

			// A comma in the cents position is treated as the decimal point: "12,50" becomes
			// "12.50", while "1,234" is left alone.
			if ((value.IndexOf(',')) == (value.Length - 3))
				value = value.Replace(',', '.');

			int dotIndex = value.IndexOf('.');
			int dotLastIndex = value.LastIndexOf('.');
			// A leading dot with another dot later is dropped, and costs 5 reliability. For
			// example, ".12.50" becomes "12.50".
			if (value.IndexOf('.') == 0 && dotLastIndex > 0) {
				value = value.Trim('.');
				result.OcredObj.AdjustReliability(-5, "Found multi dot in price string");
			}
			else {
				// insert dot for no dot price
				if (dotIndex == -1 && value.Length > 2) {
					value = value.Insert(value.Length - 2, ".");
					result.OcredObj.AdjustReliability(-20, "Dot Not Found  in price string");
				}
			}

			result.OcredObj.Value = value;


			decimal price = 0;
			// Unparsable text gives null. NumberStyles.Any with en-US accepts "$", thousands
			// commas and a leading minus.
			if (this.SafeParse(value, ref price))
			{
				var amountObj = new AmountOcredObject(result.OcredObj, price);
				// Match positions are relative to srcObj.Value, so they are shifted by
				// srcObj.Begin. The source's shortfall from 100 carries over, so a source at 80
				// subtracts 20.
				amountObj.Begin += srcObj.Begin;
				amountObj.End += srcObj.Begin;
				amountObj.AnalyzeLog = srcObj.AnalyzeLog + amountObj.AnalyzeLog;
				amountObj.AdjustReliability(srcObj.Reliability - 100, "Src Releability");
				return amountObj;
			}
			else
				return null;
		}

		/// <summary>
		/// A colon third from the end is read as a decimal point, and runs of dots collapse to one.
		/// For example, "12:50" and "12..50" both become "12.50".
		/// </summary>
		protected virtual string NormalizeString(OcredObject srcObj)
		{
			string pricestr = srcObj.Value;
			// a colon at the decimal position -> change to dot
			if (pricestr.IndexOf(':') == (pricestr.Length -3))
				pricestr = pricestr.Replace(':', '.');

			while (pricestr.IndexOf("..") >= 0)
			{
				pricestr = pricestr.Replace("..", ".");
			}

			return pricestr;
		}


		protected virtual bool SafeParse(string NumberString, ref decimal value)
		{
			var cultureInfo = new CultureInfo("en-US");
			return decimal.TryParse(NumberString, NumberStyles.Any, cultureInfo, out value);
		}
	}




	/// <summary>
	/// Runs last and reconciles tax only when subtotal, total and purchase price were all found. A
	/// tax larger than the total is reset to zero.
	/// </summary>
	class RecieptOcrENPayment_AnalizeFinalizer:AbsReceiptOcrPaymentElementAnalyzer
	{
		public RecieptOcrENPayment_AnalizeFinalizer(RecieptOcrENPaymentAnalyzer parent):base(parent)
		{
		}

		public override bool AnalyzeElementMethod()
		{
			if (this.Parent.SubTotal == null || this.Parent.Total == null || this.Parent.PurchasePrice == null) {
				return true;
			}

			decimal total = this.Parent.Total.Amount;

			if (this.Parent.Tax?.Amount > total) {
				this.Parent.Tax.Amount = 0;
				this.Parent.Tax.Value = "0";
			}

			// A missing tax is derived only when the total equals the purchase price and exceeds a
			// nonzero subtotal. The amount is filled only when the difference is under half the
			// total. For example, subtotal 10.00 and total 10.80 give 0.80/10.80 ≈ 0.074, so the
			// tax is 0.80. The created object always loses 50 reliability.
			if (this.Parent.Tax==null && this.Parent.SubTotal.Amount != 0 && this.Parent.Total.Amount == this.Parent.PurchasePrice.Amount) {
				if (this.Parent.SubTotal?.Amount < this.Parent.Total?.Amount) {
					this.Parent.Tax = new AmountOcredObject();
					if (((this.Parent.Total.Amount - this.Parent.SubTotal.Amount) / this.Parent.Total.Amount) < 0.5m) {
						this.Parent.Tax.Amount = Math.Round(this.Parent.Total.Amount - this.Parent.SubTotal.Amount, 2);
						this.Parent.Tax.Value = this.Parent.Tax.Amount.ToString(CultureInfo.InvariantCulture);
					}
					this.Parent.Tax.AdjustReliability(-50, "Parent Tax is null");
				}
			}
			return true;
		}
	}
}
