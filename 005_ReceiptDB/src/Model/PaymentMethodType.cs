/*
 * Four payment kinds with explicit values; the default value, zero, is Cash.
 */
namespace ReceiptDB.Model
{
	public enum PaymentMethodType
	{
		Cash = 0,
		Card = 1,
		Debit = 2,
		Check = 3
	}
}
