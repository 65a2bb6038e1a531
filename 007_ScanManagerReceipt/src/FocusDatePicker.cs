/*
 * Date picker that raises GotFocus when asked to become first responder and LostFocus when asked
 * to resign; each event fires before the base call decides, so it fires even on refusal.
 */
using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt{
	[Register ("FocusDatePicker")]
	public class FocusDatePicker : NSDatePicker
	{
		public event EventHandler GotFocus;
		public event EventHandler LostFocus;
		public FocusDatePicker (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public FocusDatePicker (NSCoder coder) : base (coder)
		{
		}

		public override bool BecomeFirstResponder ()
		{
			GotFocus?.Invoke (this, EventArgs.Empty);
			return base.BecomeFirstResponder ();
		}

		public override bool ResignFirstResponder ()
		{
			LostFocus?.Invoke (this, EventArgs.Empty);
			return base.ResignFirstResponder ();
		}
	}
}
