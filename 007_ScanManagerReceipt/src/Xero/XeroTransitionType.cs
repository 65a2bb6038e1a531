/*
 * Transaction kinds for this export target: Bill (0) or CreditNote (1).
 */
namespace ScanManagerReceipt.Xero
{
	public enum XeroTransitionType
	{
		Bill,
		CreditNote
	}
}
