/*
 * Defines a holder that pairs a receipt with a page index and a focus rectangle, and a nib-loaded
 * view that paints itself white.
 */
using System;
using ReceiptDB;
using ReceiptDB.Model;
using CoreGraphics;

using Foundation;
using AppKit;


namespace ScanManagerReceipt {
	class LoadReceiptInfo {
		public ReceiptInfo Receipt { get; set; }
		public int PageIndex { get; set; }
		public DBRect FocusRect { get; set; }
	}

	[Register ("EditReceiptView")]
	public class EditReceiptView : NSView {
		public EditReceiptView (IntPtr handle) : base (handle) {
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public EditReceiptView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// WantsLayer creates the backing layer, so Layer exists when its colour is set.
			this.WantsLayer = true;
			this.Layer.BackgroundColor = new CGColor (1, 1, 1, 1);
		}
	}
}
