/*
 * Declares the window class registered as ExportWindow so nib loading can create it; it adds no
 * behavior beyond the base NSWindow.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace ScanManagerReceipt
{
	[Register ("ExportWindow")]
	public class ExportWindow : NSWindow
	{
		public ExportWindow (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public ExportWindow (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
