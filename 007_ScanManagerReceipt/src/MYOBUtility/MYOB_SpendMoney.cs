/*
 * Shapes a spend-money payload in which PayFrom is always "Account". The caller supplies the bank
 * account, contact, date, memo, lines and the tax-inclusive flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MYOBUtility
{
	public class Contact
	{
		[JsonProperty("UID")]
		public string UID { get; set; }
	}
	[JsonObject("MyObForSpendMoney")]
	public class MyObForSpendMoney
	{
		[JsonProperty("PayFrom")]
		public string PayFrom => "Account";

		/// <summary>
		/// The C# name is BankAccount, but the JSON key is "Account", holding only a UID.
		/// </summary>
		[JsonProperty("Account")]
		public Account BankAccount { get; set; }

		[JsonProperty("Contact")]
		public Contact Contact { get; set; }

		[JsonProperty("Date")]
		public string Date { get; set; }

		[JsonProperty("Memo")]
		public string Memo { get; set; }

		[JsonProperty("Lines")]
		public List<SpendMoneyLine> Lines { get; set; }

		[JsonProperty("IsTaxInclusive")]
		public bool IsTaxInclusive { get; set; }
	}
}
