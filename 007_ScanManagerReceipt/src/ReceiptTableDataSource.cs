/*
 * Supplies a table view's rows and cells from receiptInfoList, with one row for each list entry in
 * list order. The column's identifier picks the value for each cell. Most columns become plain
 * strings and amounts are fixed to two decimals. The status, export and document-type columns
 * become a check mark or inline icons. Any exception while a cell is built yields an empty string
 * instead of reaching the table.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using ReceiptDB.Model;
using ScanManagerReceipt.ReceiptTable;

namespace ScanManagerReceipt
{
	/// <summary>
	/// Receipt table data source.
	/// </summary>
	public class ReceiptTableDataSource : NSTableViewDataSource
	{
        /// <summary>
        /// Row n of the table is element n of this list, and nothing here watches the list, so the
        /// table shows changes only after it reloads.
        /// </summary>
        public List<ReceiptInfo> receiptInfoList
			= new List<ReceiptInfo>();

		#region Constructors

		#endregion

        public override nint GetRowCount(NSTableView tableView)
		{
            return receiptInfoList.Count;
		}

		/// <summary>
		/// For example, a row index past the list's end throws inside GetData, is caught here, and
		/// shows a blank cell.
		/// </summary>
		public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			try
			{
                var identifier = tableColumn.GetIdentifier();
				return GetData(row, identifier);
			}
			catch (Exception)
			{
                return new NSString(string.Empty);
			}
		}

		/// <summary>
		/// Only SAVED shows a check mark, READY and every other status show nothing, and
		/// ExportedState is never read.
		/// </summary>
		NSString GetStatusText(DocumentStatus status, int ExportedState)
		{
			switch (status)
            {
				case DocumentStatus.READY:
                    return new NSString("");
				case DocumentStatus.SAVED:
					return new NSString("✓");
			}
			return new NSString("");
		}

        /// <summary>
        /// Maps a column identifier to the cell value for that row; the identifier strings must
        /// match the columns' identifiers exactly, because any other id falls to the empty default.
        /// </summary>
        NSObject GetData(nint row, string colId)
		{
            switch (colId)
            {
				case "statusCol":
					return GetStatusText(receiptInfoList[(int)row].Status, receiptInfoList[(int)row].ExportedState);

				case "sendCol":
                    {
                        // ExportedState is a bit set, and one icon is appended for each set flag
                        // in a fixed order; for example, a receipt with the Myob and Xero bits set
                        // shows the Myob icon and then the Xero icon, while a value of zero gives
                        // an empty cell.
                        var mutichar = new NSMutableAttributedString();
                        if ((receiptInfoList[(int)row].ExportedState & (int)ExportedService.Myob) > 0)
                            mutichar.Append(ReceiptTableUtility.GetAttributedStringFromImage("sent_myob_e"));
                        if ((receiptInfoList[(int)row].ExportedState & (int)ExportedService.QuickBooks) > 0)
                            mutichar.Append(ReceiptTableUtility.GetAttributedStringFromImage("icn_quiqbooks"));
                        if ((receiptInfoList[(int)row].ExportedState & (int)ExportedService.Quicken) > 0)
                            mutichar.Append(ReceiptTableUtility.GetAttributedStringFromImage("icn_export_qif_mini"));
                        if ((receiptInfoList[(int)row].ExportedState & (int)ExportedService.TurboTax) > 0)
                            mutichar.Append(ReceiptTableUtility.GetAttributedStringFromImage("icn_export_tfx_mini"));
                        if ((receiptInfoList[(int)row].ExportedState & (int)ExportedService.Xero) > 0)
                            mutichar.Append(ReceiptTableUtility.GetAttributedStringFromImage("sent_xero"));
                        return mutichar;
                    }

				case "documentTypeCol":
                    var mutichar2 = new NSMutableAttributedString();
					// Any type other than RECEIPT, not only invoices, gets the invoice icon.
					if (receiptInfoList[(int)row].DocumentType == AccountingDocumentType.RECEIPT)
						mutichar2.Append(ReceiptTableUtility.GetAttributedStringFromImage("icn_receipt"));
					else
						mutichar2.Append(ReceiptTableUtility.GetAttributedStringFromImage("icn_invoice"));
					return mutichar2;

                case "vendorCol":
					return new NSString(receiptInfoList[(int)row].Vendor ?? string.Empty);

                case "typeCol":
                    return LocalizeManager.Instance.GetExpenseTypeString(receiptInfoList[(int)row].ExpenseType);

                case "dateCol":
					return new NSString(receiptInfoList[(int)row].DateIssued?.ToString("d"));

                case "classificationCol":
					return new NSString(receiptInfoList[(int)row].Category ?? string.Empty);

                case "subClassificationCol":
					return new NSString(receiptInfoList[(int)row].SubCategory ?? string.Empty);

                case "salesTaxCol":
					return new NSString(receiptInfoList[(int)row].SalesTax ?? string.Empty);

                case "currencyCol":
					return new NSString(receiptInfoList[(int)row].Currency ?? string.Empty);

                case "totalCol":
					// The 0.00 format rounds to two decimals in the current culture, so a total of
					// 12.5 shows as 12.50 and 3.456 shows as 3.46.
					return new NSString($"{receiptInfoList[(int)row].Total:0.00}");

				case "taxCol":
					return new NSString($"{receiptInfoList[(int)row].Tax:0.00}");

                case "hstCol":
					return new NSString($"{receiptInfoList[(int)row].Tax_HST:0.00}");

                case "gstCol":
					return new NSString($"{receiptInfoList[(int)row].Tax_GST:0.00}");

                case "pstCol":
					return new NSString($"{receiptInfoList[(int)row].Tax_PST:0.00}");

                case "qstCol":
					return new NSString($"{receiptInfoList[(int)row].Tax_QST:0.00}");

				case "otherCol":
					return new NSString($"{receiptInfoList[(int)row].Tax_Other:0.00}");

				// Tip is blank for invoices and terms are blank for receipts, so each of these two
				// columns stays empty for one document type.
				case "tipCol":
					if (receiptInfoList[(int)row].DocumentType == AccountingDocumentType.INVOICE)
						return new NSString("");
					return new NSString($"{receiptInfoList[(int)row].Tip:0.00}");

                case "cardTypeCol":
					return new NSString(receiptInfoList[(int)row].CardType ?? string.Empty);

                case "cardNumberCol":
					return new NSString(receiptInfoList[(int)row].CardNumber ?? string.Empty);

                case "paymentMethodCol":
					return new NSString(receiptInfoList[(int)row].PaymentMethod ?? string.Empty);

                case "invoiceNoCol":
					return new NSString(receiptInfoList[(int)row].InvoiceNo ?? string.Empty);

                case "payAccountCol":
					return new NSString(receiptInfoList[(int)row].PaymentAccount ?? string.Empty);

                case "descriptionCol":
					return new NSString(receiptInfoList[(int)row].Description ?? string.Empty);

                case "termsCol":
					if (receiptInfoList[(int)row].DocumentType == AccountingDocumentType.RECEIPT)
						return new NSString("");
					return new NSString($"{receiptInfoList[(int)row].Terms}");

                case "dueDateCol":
					return new NSString(receiptInfoList[(int)row].DueDate?.ToString("d") ?? string.Empty);

                case "taxTypeCol":
					return LocalizeManager.Instance.GetTaxTypeString(receiptInfoList[(int)row].TaxCategory);

				case "dateAddedCol":
					// The g format gives the current culture's short date and short time, while
					// the date columns above use d, the short date alone.
					return new NSString(receiptInfoList[(int)row].CreatedDate.ToString("g"));

				case "dateModifiedCol":
					return new NSString(receiptInfoList[(int)row].ModifiedDate.ToString("g"));

				case "commentCol":
					return new NSString(receiptInfoList[(int)row].Comments ?? string.Empty);


				default:
					return new NSString("");
			}
		}

	}
}
