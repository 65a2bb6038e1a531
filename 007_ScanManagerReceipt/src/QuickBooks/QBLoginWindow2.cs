/*
 * NSWindow subclass registered under its class name so the nib can create it; it adds no behavior
 * of its own.
 */
using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt.QuickBooks
{
	[Register("QBLoginWindow2")]
	public class QBLoginWindow2 : NSWindow
	{
		public QBLoginWindow2(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public QBLoginWindow2(NSCoder coder) : base(coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
