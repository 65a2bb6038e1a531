using AppKit;

namespace ScanManagerReceipt
{
    static class TableColumnExtensions
    {
        /// <summary>
        /// The column's identifier as set in the nib.
        /// </summary>
        public static string GetIdentifier(this NSTableColumn column)
        {
            return column?.Identifier;
        }
    }
}
