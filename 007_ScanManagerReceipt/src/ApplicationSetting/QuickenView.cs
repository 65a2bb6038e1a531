/*
 * NSView subclass registered as QuickenView for nib loading; both constructors call an Initialize
 * that does nothing.
 */
using System;
using Foundation;
using AppKit;

namespace ScanManagerReceipt.ApplicationSetting
{
	[Register ("QuickenView")]
	public class QuickenView : NSView
	{
		public QuickenView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public QuickenView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
	}
}
