/*
 * One table column's identifier, visibility, display order and width, as stored in preferences.
 */
namespace ScanManagerReceipt.ReceiptTable
{
	public class ReceiptTableColumnItem
	{
		public string Identifier { get; set; }
		public bool IsVisible { get; set; }
		public int Order { get; set; }
        public float Width { get; set; }
	}
}
