/*
 * Defines two supplier-creation payloads. The old Essentials one sends name, the fixed individual
 * "False" and types ["supplier"]. The newer one sends the fixed IsIndividual "false", a
 * CompanyName and BuyingDetails that carry tax and freight tax code UIDs. These flags are strings
 * and go out exactly as written, capital F included.
 */
using Newtonsoft.Json;

namespace MYOBUtility
{
	[JsonObject("SupplierForOldEssentials")]
	public class SupplierForOldEssentials
	{
		[JsonProperty("name")]
		public string name { get; set; }

		[JsonProperty("individual")]
		public string individual => "False";

		/// <summary>
		/// Each read builds a new one-element array, which serializes as a JSON array.
		/// </summary>
		[JsonProperty("types")]
		public string[] types => new string[] { "supplier" };
	}

	[JsonObject("MyObForCreateSupplier")]
	public class MyObForCreateSupplier
	{
		[JsonProperty("IsIndividual")]
		public string IsIndividual => "false";

		[JsonProperty("CompanyName")]
		public string CompanyName { get; set; }

		[JsonProperty("BuyingDetails")]
		public BuyingDetails BuyingDetails { get; set; }
	}

	/// <summary>
	/// This has the same shape as TaxCode in the bill payload but is a separate type, so the two
	/// can change independently.
	/// </summary>
	[JsonObject("TaxCode")]
	public class CreateSupplierTaxCode
	{
		[JsonProperty("UID")]
		public string UID { get; set; }
	}

	[JsonObject("FreightTaxCode")]
	public class CreateSupplierFreightTaxCode
	{
		[JsonProperty("UID")]
		public string UID { get; set; }
	}

	[JsonObject("BuyingDetails")]
	public class BuyingDetails
	{
		[JsonProperty("TaxCode")]
		public CreateSupplierTaxCode taxCode { get; set; }

		[JsonProperty("FreightTaxCode")]
		public CreateSupplierFreightTaxCode FreightTaxCode { get; set; }

	}
}
