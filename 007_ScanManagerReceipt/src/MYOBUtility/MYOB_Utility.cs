/*
 * Line-item types shared by the bill and spend-money payloads.
 */
using Newtonsoft.Json;

namespace MYOBUtility
{
	[JsonObject("Line")]
	public class Line
	{
		/// <summary>
		/// Line has no JsonProperty attributes, so its keys serialize under the C# names.
		/// </summary>
		public string Description { get; set; }
		public decimal Total { get; set; }
		public TaxCode TaxCode { get; set; }
		public Account Account { get; set; }
	}


	[JsonObject("lineItems")]
	public class LineItemsForOldEssentials
	{
		[JsonProperty("description")]
		public string description { get; set; }

		[JsonProperty("quantity")]
		public decimal quantity => 1;

		[JsonProperty("unitPrice")]
		public decimal unitPrice { get; set; }

		[JsonProperty("account")]
		public IDReffernceForOldEssentials account { get; set; }
	}

	[JsonObject("Line")]
	public class SpendMoneyLine
	{
		public Account Account { get; set; }
		public TaxCode TaxCode { get; set; }
		/// <summary>
		/// Amount is a string, so it serializes quoted, unlike the decimal Line.Total.
		/// </summary>
		public string Amount { get; set; }
		public string Memo { get; set; }
	}
}
