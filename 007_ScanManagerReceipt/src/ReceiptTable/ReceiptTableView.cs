/*
 * An AppKit view that raises a .NET event when either delete key is pressed; both native
 * constructors share one initialization path.
 */
using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt.ReceiptTable
{
    [Register("ReceiptTableView")]
    public class ReceiptTableView : NSView
    {
        public ReceiptTableView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ReceiptTableView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        public event EventHandler OnDeleteKeyDown;

        public override void KeyDown(NSEvent theEvent)
        {
            if (theEvent.KeyCode == 51 || theEvent.KeyCode == 117) // Delete or Forward Delete keys
            {
                OnDeleteKeyDown?.Invoke(this, EventArgs.Empty);
            }
            // Called for every key, delete included, so subscribers are notified before the
            // default handling runs rather than in place of it.
            base.KeyDown(theEvent);
        }
    }
}
