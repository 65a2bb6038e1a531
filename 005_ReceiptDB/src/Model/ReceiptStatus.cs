namespace ReceiptDB.Model
{
	public enum ReceiptStatus
	{
		// The following are the different types of default receipt status
		UnRead = 0,
		/// <summary>
		/// Statuses run in order from zero, unread first and confirmed last.
		/// </summary>
		NotConfirmed = 1,
		Confirmed = 2,
	}
}
