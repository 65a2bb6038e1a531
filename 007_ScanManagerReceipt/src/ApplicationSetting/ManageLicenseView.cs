/*
 * Nib-loadable view class for the license management screen; both constructors, one for a native
 * handle and one for unarchiving, run an Initialize that does nothing.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace ScanManagerReceipt.ApplicationSetting
{
	[Register ("ManageLicenseView")]
	public class ManageLicenseView : NSView
	{
		public ManageLicenseView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ManageLicenseView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}


		void Initialize ()
		{

		}



	}
}
