/*
 * View that paints its dirty area black at 75% opacity, blended with source-over onto what lies
 * beneath, giving a dim translucent backdrop behind export descriptions.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using ScanManagerReceipt.Export;


namespace ScanManagerReceipt.Export
{
	[Register ("ExportDescView")]
	public class ExportDescView : NSView
	{
		// Constructors

		public ExportDescView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ExportDescView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}


		public override void DrawRect (CGRect dirtyRect)
		{
			NSColor.FromCalibratedWhite(0, 0.75f).Set();
			NSGraphics.RectFill(dirtyRect, NSCompositingOperation.SourceOver);

		}

	}
}
