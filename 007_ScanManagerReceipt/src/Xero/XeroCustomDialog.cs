/*
 * Registers the window class used by the Xero custom dialog XIB; it adds no behavior of its own.
 */
using System;

using Foundation;
using AppKit;

namespace ScanManagerReceipt.Xero
{
    [Register ("XeroCustomDialog")]

	public class XeroCustomDialog : NSWindow
	{
		public XeroCustomDialog ()
		{ }

		public XeroCustomDialog (IntPtr handle) : base (handle)
		{ }

		[Export ("initWithCoder:")]
		public XeroCustomDialog (NSCoder coder) : base (coder)
		{ }

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
