/*
 * Defines two JSON payload shapes for creating a bill. The old Essentials shape wraps its fields
 * as data, then type "bill", then attributes, with lowercase names and supplier and account
 * references given by id. MyObForBill uses capitalised names and references by UID. Get-only
 * expression properties such as Type, isGstInclusive and PaymentIsDue always serialize their fixed
 * value and cannot be set. The string given to JsonObject does not rename anything; the output
 * names come from JsonProperty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MYOBUtility
{
	public class BillForOldMYOBEssentials
	{
		[JsonProperty("data")]
		public BilldataForOldMYOBEssentials data { get; set; }

	}

	[JsonObject("data")]
	public class BilldataForOldMYOBEssentials
	{
		[JsonProperty("type")]
		public string Type => "bill";

		[JsonProperty("attributes")]
		public BillAttributeForOldMYOBEssentials attributes { get; set; }


	}

	[JsonObject("attributes")]
	public class BillAttributeForOldMYOBEssentials
	{
		/// <summary>
		/// This is the quoted string "true", unlike the boolean IsTaxInclusive below.
		/// </summary>
		[JsonProperty("isGstInclusive")]
		public string  isGstInclusive => "true";

		[JsonProperty("supplierInvoiceNumber")]
		public string supplierInvoiceNumber { get; set; }

		/// <summary>
		/// The dates are sent exactly as the caller formats them, and nothing here checks them.
		/// </summary>
		[JsonProperty("dateIssued")]
		public string dateIssued { get; set; }

		[JsonProperty("dateDue")]
		public string dateDue { get; set; }

		[JsonProperty("supplier")]
		public IDReffernceForOldEssentials Supplier { get; set; }

		[JsonProperty("lineItems")]
		public List<LineItemsForOldEssentials> lineItems { get; set; }

		[JsonProperty("notes")]
		public string notes { get; set; }

	}

	[JsonObject("MyObForBill")]
	public class MyObForBill
	{
		[JsonProperty("Date")]
		public string Date { get; set; }

		[JsonProperty("SupplierInvoiceNumber")]
		public string SupplierInvoiceNumber { get; set; }

		[JsonProperty("Supplier")]
		public Supplier Supplier { get; set; }

		[JsonProperty("Lines")]
		public List<Line> Lines { get; set; }

		[JsonProperty("Terms")]
		public Terms Terms { get; set; }

		[JsonProperty("FreightTaxCode")]
		public FreightTaxCode FreightTaxCode { get; set; }

		[JsonProperty("Comment")]
		public string Comment { get; set; }

		/// <summary>
		/// A bool, so it serializes as a bare JSON true or false.
		/// </summary>
		[JsonProperty("IsTaxInclusive")]
		public bool IsTaxInclusive { get; set; }
	}

	/// <summary>
	/// Also used for the line-item account, so both references serialize as an object with only an
	/// id.
	/// </summary>
	[JsonObject("supplier")]
	public class IDReffernceForOldEssentials
	{
		[JsonProperty("id")]
		public string id { get; set; }
	}

	[JsonObject("Supplier")]
	public class Supplier
	{
		[JsonProperty("UID")]
		public string UID { get; set; }
	}

	[JsonObject("TaxCode")]
	public class TaxCode
	{
		[JsonProperty("UID")]
		public string UID { get; set; }
	}

	[JsonObject("Account")]
	public class Account
	{
		[JsonProperty("UID")]
		public string UID { get; set; }
	}

	[JsonObject("FreightTaxCode")]
	public class FreightTaxCode
	{
		[JsonProperty("UID")]
		public string UID { get; set; }
	}

	[JsonObject("Terms")]
	public class Terms
	{
		[JsonProperty("PaymentIsDue")]
		public string PaymentIsDue => "InAGivenNumberOfDays";

		[JsonProperty("BalanceDueDate")]
		public int BalanceDueDate { get; set; }
	}
}
