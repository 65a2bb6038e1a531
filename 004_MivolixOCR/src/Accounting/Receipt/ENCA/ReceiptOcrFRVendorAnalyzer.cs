/*
 * Adds no behavior of its own; all vendor analysis comes from ReceiptOcrENCAVendorAnalyzer.
 */
using Mivolix.OCR.Accounting.Receipt.EN;

namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
	public class ReceiptOcrFRVendorAnalyzer : ReceiptOcrENCAVendorAnalyzer
	{
		public ReceiptOcrFRVendorAnalyzer() : base()
		{
		}
	}
}
