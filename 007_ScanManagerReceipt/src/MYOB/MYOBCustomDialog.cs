/*
 * Window subclass for the MYOB error dialog, registered for nib loading; it adds nothing beyond
 * calling the base AwakeFromNib.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using ScanManagerReceipt.MYOB;

namespace ScanManagerReceipt.MYOB
{
	[Register ("MYOBCustomDialog")]
	public class MYOBCustomDialog : NSWindow
	{
		public MYOBCustomDialog (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public MYOBCustomDialog (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

		}
	}
}
