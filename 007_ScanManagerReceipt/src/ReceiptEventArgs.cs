using System;
using System.Collections.Generic;
using ReceiptDB.Model;

namespace ScanManagerReceipt
{
    public delegate void ReceiptEventHandler(object sender, ReceiptEventArgs e);

    /// <summary>
    /// The receipts a list or editor request applies to.
    /// </summary>
    public class ReceiptEventArgs : EventArgs
    {
        public ReceiptEventArgs(IEnumerable<ReceiptInfo> receipts)
        {
            SelectedReceipts = receipts;
        }

        public IEnumerable<ReceiptInfo> SelectedReceipts { get; }
    }
}
