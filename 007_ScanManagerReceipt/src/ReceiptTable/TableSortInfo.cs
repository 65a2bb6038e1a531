/*
 * Holds a table's sort column key and whether the sort is ascending.
 */
namespace ScanManagerReceipt.ReceiptTable
{
    public class TableSortInfo
    {
        public string SortKey { get; set; }
		public bool IsAscending { get; set; }
    }
}
