/*
 * Transaction kinds for this export target: Bill (0) or SpendMoney (1).
 */
namespace ScanManagerReceipt.MYOB
{
	public enum MYOBTransitionType
	{
		Bill,
		SpendMoney
	}
}
