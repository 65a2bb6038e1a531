/*
 * Formatter that limits input length and can restrict a field to amounts. With AcceptsOnlyNumber
 * it displays values as currency with two decimals, and with AcceptsOnlyInt with none; otherwise
 * it passes the text through. Typed input is checked by IsPartialStringValid after group
 * separators are stripped. The flags and MaxCount are exported as Objective-C properties.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using Newtonsoft.Json;
using TfxUtility;
using ReceiptDB;
using System.Globalization;

namespace ScanManagerReceipt
{
	[Register("TextFormatter")]
	public class TextFormatter : NSFormatter
	{
		bool acceptsOnlyNumber = false;
		bool acceptsOnlyInt = false;
		/// <summary>
		/// When true together with acceptsOnlyNumber, a null or empty value displays as blank
		/// instead of a zero amount.
		/// </summary>
		public bool acceptsBlankInNumber = false;
		int maxCharacterCount = 64;

		[Export("init")]
		public TextFormatter() : base (NSObjectFlag.Empty)
		{
		}

		[Export ("initWithCoder:")]
		public TextFormatter (NSCoder coder) : base (coder)
		{
		}

		public virtual NSNumber MaxCount
		{
			[Export ("maxCount")]
			get{ return new NSNumber(maxCharacterCount);}
			[Export ("setMaxCount:")]
			set{
				// A null value keeps the current limit; the flag setters below follow the same
				// rule.
				if (value != null)
				{
					maxCharacterCount = value.Int32Value;
				}
			}
		}

		public virtual NSNumber AcceptsOnlyNumber
		{
			[Export("acceptsOnlyNumber")]
			get{ return new NSNumber (acceptsOnlyNumber); }
			[Export("setAcceptsOnlyNumber:")]
			set{ 
				if (value != null) {
					acceptsOnlyNumber = value.BoolValue;
				}
			}
		}

		public virtual NSNumber AcceptsOnlyInt
		{
			[Export("acceptsOnlyInt")]
			get{ return new NSNumber (acceptsOnlyInt); }
			[Export("setAcceptsOnlyInt:")]
			set{ 
				if (value != null) {
					acceptsOnlyInt = value.BoolValue;
				}
			}
		}
	
		string commaString()
		{
			return NumberFormatInfo.CurrentInfo.NumberGroupSeparator;
		}

		string dotString() 
		{ 
			return NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
		}

		/// <summary>
		/// Uses the current culture; unparsable text yields 0.
		/// </summary>
		double parseString(string stringValue)
		{
			double number = 0;
			double.TryParse (stringValue, out number);
			return number;
		}
			
		public override string StringFor(NSObject value)
		{
			if (acceptsOnlyNumber) {
				if ((value?.ToString () ?? "") == "" && acceptsBlankInNumber) {
					return "";
				}
				
				var numberFormatter = new NSNumberFormatter ();
				numberFormatter.NumberStyle = NSNumberFormatterStyle.Currency;
				numberFormatter.GroupingSeparator = commaString ();
				numberFormatter.GroupingSize = 3;
				numberFormatter.MaximumFractionDigits = 2;
				numberFormatter.MinimumFractionDigits = 2;
				numberFormatter.MaximumIntegerDigits = 13;
				numberFormatter.RoundingMode = NSNumberFormatterRoundingMode.RoundDown;
				// A null value parses as "0". With RoundDown and two fraction digits, 12.349
				// displays as 12.34 in the locale's currency.
				var number = parseString (value?.ToString() ?? "0");
				Math.Truncate (number);
				    
				return numberFormatter.StringFor (NSNumber.FromDouble(number));
			}else if(acceptsOnlyInt){
				var numberFormatter = new NSNumberFormatter ();
				numberFormatter.NumberStyle = NSNumberFormatterStyle.Currency;
				numberFormatter.GroupingSeparator = commaString ();
				numberFormatter.GroupingSize = 3;
				numberFormatter.MaximumFractionDigits = 0;
				numberFormatter.MinimumFractionDigits = 0;
				numberFormatter.MaximumIntegerDigits = 13;
				numberFormatter.RoundingMode = NSNumberFormatterRoundingMode.RoundDown;
				var number = parseString (value?.ToString() ?? "0");
				Math.Truncate (number);

				return numberFormatter.StringFor (NSNumber.FromDouble(number));
			}
			// The cast requires value to be an NSString.
			return new NSString ((NSString)value);
		}


		public override bool GetObjectValue(out NSObject obj, string str, out NSString error)
		{
			// Every string is accepted unchanged; numeric formatting happens only in StringFor.
			obj = new NSString (str);
			error = null;
			return true;
		}



		public override bool IsPartialStringValid (String partialString, out string newString, out NSString error)
		{

            // Group separators are removed before any check, and newString carries the stripped
            // text, so "1,234" counts as 4 characters and comes back as "1234".
            partialString = partialString.Replace(commaString(), "");
            newString = partialString;
			error = null;
			if(partialString.Length > maxCharacterCount){
				newString = null;
				return false;
			}
			if (acceptsOnlyNumber) {

				// Only digits, '-' and the locale's decimal separator may appear, and '-' is
				// allowed in any position.
				NSCharacterSet set = NSCharacterSet.FromString (partialString);
				if (!(NSCharacterSet.FromString ("0123456789-" + dotString ()).IsSupersetOf (set))) {
					newString = null;
					return false;
				}

				var partialNSString = new NSString (partialString);
				// A leading decimal separator such as ".5" is rejected.
				if (partialNSString.HasPrefix(new NSString (dotString ()))) {
					newString = null;
					return false;
				}

				if (partialString.Count (isDecimalSeparator) > 1) {
					newString = null;
					return false;
				}
				// Caps the integer part at 13 characters, matching MaximumIntegerDigits; a minus
				// sign counts toward the 13.
				var number = Math.Truncate(parseString (partialString));
				if (number.ToString ().Length > 13) {
					newString = null;
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Compares only against the first character of the decimal separator.
		/// </summary>
		bool isDecimalSeparator(char c) {
			return c == dotString().ToCharArray()[0];
		}
	}
}
