/*
 * Long-backed codes naming the chosen import service: Quicken is 10 and QuickBooksOnline is 11.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ReceiptDB.Model;
using DralaNia.QuickBooks;

namespace ScanManagerReceipt.ApplicationSetting
{
	public enum ImportServiceWindowReturn : long
	{
		Quicken = 10,
		QuickBooksOnline = 11
	}

}
