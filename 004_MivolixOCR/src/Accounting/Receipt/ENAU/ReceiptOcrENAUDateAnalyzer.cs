/*
 * Supplies the regex fragments, date pattern list, normalization and parsing that the EN receipt
 * date analyzer base uses, specialised for ENAU receipts. The time, day and month fragments accept
 * OCR lookalike characters such as O, l, B and E in place of digits. StrDateList joins them with
 * the inherited strDateIgnore, strMonth and year fragments into numeric, keyword-anchored and
 * month-name patterns. NormalizeReplaceDateTime extends the base normalization so hyphen and
 * ordinal forms become slash-separated, and ParseDateTime turns the resulting string into a date
 * or null.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Mivolix.OCR.Accounting.Receipt.ENAU
{
	public class ReceiptOcrENAUDateAnalyzer : Mivolix.OCR.Accounting.Receipt.EN.ReceiptOcrENDateAnalyzer
	{
		/// <summary>
		/// Matches one to five spaces and then a time of day: an hour of 0-23 and minutes,
		/// separated by a colon or dot. O, l and B may stand in for digits, so " 2O:3O" still
		/// matches, and the second minute digit is optional.
		/// </summary>
		protected override string plusTime
		{
			get
			{
				return " {1,5}([01Ol]?[0-9|O|B|l]|2[0-3|O|l])[:.][0-5|O|l][0-9|O|B|l]?";
			}
		}

		/// <summary>
		/// Day of month 1-31 with OCR lookalikes. "l5" matches through [12lz] followed by a digit,
		/// and "O7" through [O0] followed by 1-9. The first alternative also takes a bare digit
		/// with an optional leading digit and dot.
		/// </summary>
		protected override string NumberDay
		{
			get
			{
				return "([0-9]?\\.?[1-9]|3[01Ol]|[12lz][0-9OBlcE]|[O0][1-9BE])";
			}
		}

		/// <summary>
		/// Month 1-12 with an optional leading zero, O or dot. "O3" matches the first alternative
		/// and "l2" the second, where l and O stand for 1 and 0.
		/// </summary>
		protected override string NumberMonth
		{
			get
			{
				return "([O0.]?[1-9|B|l|f]|[1l][O012])";
			}
		}

		/// <summary>
		/// Each entry is one full date pattern. "( ?){4}" lets up to four stray spaces sit around a
		/// separator, and the "(?&lt;=date\\s?)" entries only match right after the word date. For
		/// example "12/03/24" fits the first entry as day 12, month 03 and a two-digit year, while
		/// "March 5, 2024" fits the month-name entry that has a comma before a four-digit year.
		/// </summary>
		protected override string[] StrDateList
		{
			get
			{
				string[] result = new string[]
				{
					this.strDateIgnore + "\\b" + this.NumberDay + "[/,.\\s]" + this.NumberMonth + "[/,.\\s]?" + this.Number2Year,
					"(?<=date\\s?)" + this.NumberMonth + "( ?){4}[/,.]?( ?){4}" + this.NumberDay + "( ?){4}[/,.]( ?){4}" + this.Number4Year,
					"(?<=date\\s?)" + this.Number4Year + "( ?){4}[/,.]( ?){4}" + this.NumberMonth + "( ?){4}[/,.]( ?){4}" + this.NumberDay,
					"(?<=date\\s?)" + this.NumberMonth + "( ?){4}[/,.]( ?){4}" + this.NumberDay + "( ?){4}[/:,.]( ?){4}" + this.Number2Year,
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.NumberMonth,
						"( ?){4}[/,.]( ?){4}",
						this.NumberDay,
						"( ?){4}[/,.]( ?){4}",
						this.Number4Year
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.Number4Year,
						"( ?){4}[/,.]( ?){4}",
						this.NumberMonth,
						"( ?){4}[/,.]( ?){4}",
						this.NumberDay
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.NumberDay,
						"( ?){4}[-/:,.]( ?){4}",
						this.NumberMonth,
						"( ?){4}[-/:,.]{1,2}( ?){4}",
						this.Number4Year
					}),
					this.strDateIgnore + "\\b" + this.strMonth + "( ?){4}" + this.NumberDay + "( ?){4},( ?){4}" + this.Number4Year,
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.strMonth,
						"( ?){4}",
						this.NumberDay,
						"( ?){4}[.,]( ?){4}",
						this.Number2Year
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.strMonth,
						"( ?){4}",
						this.NumberDay,
						"( ?){4}[':;]( ?){4}",
						this.Number2Year
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.strMonth,
						"( ?){4}-( ?){4}",
						this.NumberDay,
						"( ?){4}-( ?){4}",
						this.Number4Year
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.strMonth,
						"( ?){4}-( ?){4}",
						this.NumberDay,
						"( ?){4}-( ?){4}",
						this.Number2Year
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.strMonth,
						"( ?){4}[\\.,]( ?){4}",
						this.NumberDay,
						"( ?){4}[':;]( ?){4}",
						this.Number2Year
					}),
					this.strDateIgnore + "\\b" + this.strMonth + "( ?){4}" + this.NumberDay + "( ?){4}" + this.Number4Year,
					this.strDateIgnore + "\\b" + this.NumberDay + "(th)?( ?){4}" + this.strMonth + "( ?){4}" + this.Number4Year,
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.NumberDay,
						"( ?){4}-( ?){4}",
						this.strMonth,
						"( ?){4}-( ?){4}",
						this.Number4Year
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.NumberDay,
						"( ?){4}-( ?){4}",
						this.strMonth,
						"( ?){4}-( ?){4}",
						this.Number2Year
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.NumberDay,
						"( ?){4}",
						this.strMonth,
						"( ?){4}",
						this.Number2Year
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.Number4Year,
						"( ?){4}-( ?){4}",
						this.strMonth,
						"( ?){4}-( ?){4}",
						this.NumberDay
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.Number4Year,
						"( ?){4}",
						this.strMonth,
						"( ?){4}",
						this.NumberDay
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.NumberDay,
						"( ?){4}( ?){4}",
						this.strMonth,
						"( ?){4}[':;]( ?){4}",
						this.Number2Year
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.strMonth,
						"( ?){4} ( ?){4}",
						this.NumberDay,
						"( ?){4}[ 1':;]( ?){4}",
						this.Number2Year
					}),
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.strMonth,
						"( ?){4}\\.( ?){4}",
						this.NumberDay,
						"( ?){4}[,:;]( ?){4}",
						this.Number4Year
					}),
					this.strDateIgnore + "\\b" + this.strMonth + this.NumberDay + "\\/" + this.Number4Year,
					string.Concat(new string[]
					{
						this.strDateIgnore,
						"\\b",
						this.NumberDay,
						"( ?){4}[/,.]( ?){4}",
						this.NumberMonth,
						"( ?){4}[/:,.]( ?){4}",
						this.Number2Year
					})
				};
				return result;
			}
		}

		/// <summary>
		/// Builds on the base normalization, then turns every hyphen and every "th" into a slash.
		/// So "12-Mar-2024" becomes "12/Mar/2024" and "5th March 2024" becomes "5/ March 2024"
		/// before parsing.
		/// </summary>
		protected override string NormalizeReplaceDateTime(string dateString)
		{
			string tmpData = base.NormalizeReplaceDateTime(dateString);
			if (tmpData.IndexOf("-") != -1)
			{
				tmpData = tmpData.Replace("-", "/");
			}
			if (tmpData.IndexOf("th") != -1)
			{
				tmpData = tmpData.Replace("th", "/");
			}
			return tmpData;
		}

		protected override DateTime? ParseDateTime(string date)
		{
			DateTime? result;
			// Any exception raised while building the culture or parsing is swallowed, so bad
			// input ends in a null result instead of propagating.
			try
			{
				DateTime tmpDateTime;
				// The en-AT culture decides day/month order here. A date after today, including a
				// future date misread by OCR, is rejected.
				if (DateTime.TryParse(date, new CultureInfo("en-AT"), DateTimeStyles.AssumeLocal, out tmpDateTime) && tmpDateTime.Date <= DateTime.Today)
				{
					result = new DateTime?(tmpDateTime);
					return result;
				}
			}
			catch (ArgumentNullException)
			{
			}
			catch (FormatException)
			{
			}
			catch (ArgumentException)
			{
			}
			catch
			{
			}
			// Reached when parsing fails, when the date lies after today, or when an exception was
			// caught.
			result = null;
			return result;
		}
	}
}
