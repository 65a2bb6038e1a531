/*
 * Combo box that raises GotFocus when AppKit asks it to become first responder and LostFocus when
 * asked to resign; both events fire before the base call, even if that call refuses.
 */
using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt{
	[Register ("FocusComboBox")]
	public class FocusComboBox : NSComboBox
	{
		public event EventHandler GotFocus;
		public event EventHandler LostFocus;
		public FocusComboBox (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public FocusComboBox (NSCoder coder) : base (coder)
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
