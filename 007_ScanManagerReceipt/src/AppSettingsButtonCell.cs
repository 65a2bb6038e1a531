//
// AppSettingButtonCell.cs
//
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace ScanManagerReceipt
{
	[Register ("AppSettingsButtonCell")]
	public class AppSettingsButtonCell : NSButtonCell
	{
		public NSColor TitleColor { get ; internal set; }

		public AppSettingsButtonCell (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public AppSettingsButtonCell (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView)
		{
			// The title rectangle is shifted 60 points right before the standard drawing, so a
			// frame starting at x=10 draws its title from x=70; the returned rect is the base
			// result for that shifted frame.
			frame.Offset(60, 0);
			return base.DrawTitle(title, frame, controlView);
		}
	}
}
