/*
 * Four upload targets, each on its own bit (1, 2, 4, 8); the default value, zero, names none.
 */
namespace ReceiptDB.Model
{
	public enum ReceiptUploadService
	{
		QuickBooks			= 1,
		QuickDesktop		= 2,
		Quicken				= 4,
		TurboTax			= 8
	}
}
