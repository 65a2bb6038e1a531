/*
 * View that becomes layer-backed when loaded from its nib and paints its layer opaque white; this
 * is done in AwakeFromNib because the layer exists only once WantsLayer is set.
 */
using System;
using AppKit;
using Foundation;
using ReceiptDB;

namespace ScanManagerReceipt{
	[Register ("ReceiptListView")]
	public class ReceiptListView : NSView
	{
		public ReceiptListView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ReceiptListView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize()
		{

		}
		public override void AwakeFromNib()
		{
			base.AwakeFromNib ();
			this.WantsLayer = true;
			this.Layer.BackgroundColor = new CoreGraphics.CGColor (1f, 1f, 1f, 1f);
		}


		void ReleaseDesignerOutlets(){}
	}
}
