/*
 * Text view that caps its content at maxCount characters by undoing any edit that overshoots. A
 * FocusTextViewResponder set as its delegate relays begin-editing and change notifications. The
 * view snapshots its text on begin and after each accepted change, and restores that snapshot when
 * a change makes the text too long. Focus changes are reported through GotFocus and LostFocus.
 */
using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt{
	public class FocusTextViewResponder : NSTextViewDelegate
	{
		public event EventHandler OnBegin;
		public event EventHandler OnChange;
		public override void TextDidBeginEditing (Foundation.NSNotification notification)
		{
			OnBegin?.Invoke (this, EventArgs.Empty);
		}

		public override void TextDidChange (Foundation.NSNotification notification)
		{
			OnChange?.Invoke (this, EventArgs.Empty);
		}
	}

	[Register ("FocusTextView")]
	public class FocusTextView : NSTextView
	{
		string storeValue = "";
		int maxCount = 1024;

		FocusTextViewResponder responder = new FocusTextViewResponder();

		public event EventHandler GotFocus;
		public event EventHandler LostFocus;
		public FocusTextView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		[Export ("initWithCoder:")]
		public FocusTextView(NSCoder coder) : base(coder)
		{
			Initialize ();
		}

		void Initialize()
		{
			Delegate = responder;
			responder.OnBegin += OnBegin;
			responder.OnChange += OnChange;
		}
		void OnBegin(object sender, EventArgs eventArgs)
		{
			storeValue = String;			
		}

		void OnChange(object sender, EventArgs eventArgs)
		{
			if (String.Length > maxCount) {
				// Puts back the whole last accepted text, so a paste that takes 1000 characters to
				// 1030 reverts to the 1000.
				ReplaceCharactersInRangewithString (new NSRange (0, String.Length), storeValue);
			}
			storeValue = String;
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
