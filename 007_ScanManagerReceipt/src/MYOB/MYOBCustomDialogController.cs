/*
 * Controller for a modal MYOB error dialog that lists invalid classifications and bank accounts.
 * errorDialog must be called before the window loads, because it only stores texts and counts in
 * static fields. AwakeFromNib later reads those fields to fill the message and size both the field
 * and the window. openWindow runs the window modally until the OK action stops the modal session
 * and closes the window.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using ScanManagerReceipt.MYOB;

namespace ScanManagerReceipt.MYOB
{
	[Register ("MYOBCustomDialogController")]
	public class MYOBCustomDialogController : NSWindowController
	{
		/// <summary>
		/// These fields are shared by every instance, so values from errorDialog persist across
		/// dialogs until the next call.
		/// </summary>
		static string noClassificationError = "";
		static string noBankAccountError = "";
		static int classifiError = 0;
		static int BankError = 0;
		public MYOBCustomDialogController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public MYOBCustomDialogController (NSCoder coder) : base (coder)
		{
		}
		public MYOBCustomDialogController () : base ("MYOBCustomDialog")
		{
		}

		public override void AwakeFromNib ()
		{
			// The whole string gets a Link attribute, and the field is set to keep attributed text
			// and be selectable, which makes the link clickable.
			NSMutableAttributedString attributedString = new NSMutableAttributedString ("https://myob.com/");
			attributedString.AddAttribute (NSStringAttributeKey.Link, new NSString ("https://myob.com/"), new NSRange (0, attributedString.Length));


			linkText.AllowsEditingTextAttributes = true;
			linkText.StringValue = "";
			linkText.AttributedStringValue = attributedString;
			linkText.Selectable = true;
			// When both counts are set, height follows the larger count doubled; for example, 3
			// and 5 give Max 5, a field of 60 + 150 = 210 and a window of 350.
			if (classifiError != 0 && BankError != 0) {
				int Max = 0;
				classificationInvalidTextField.StringValue =noClassificationError+noBankAccountError;
				if (classifiError > BankError) {
					Max = classifiError;
				} else {
					Max = BankError;
				}
				classificationInvalidTextField.SetFrameOrigin (new CGPoint (20,70));
				classificationInvalidTextField.SetFrameSize (new CGSize (410, 60 + 15 * Max*2));
				Window.SetContentSize (new CGSize (450,200 + 15 * (Max*2)));
			} else {

				// Only one kind of error is present, so the empty list's text is cleared in the
				// static field too. Height follows the count of the kind present, e.g. 4 gives a
				// field of 110 and a window of 260.
				if (classifiError == 0) {
					noClassificationError = "";
				} else {
					noBankAccountError = "";
				}
				classificationInvalidTextField.StringValue =noClassificationError+noBankAccountError;

				classificationInvalidTextField.SetFrameOrigin (new CGPoint (20, 75));
				// With both counts zero, only the bank account text remains, in a field 50 high
				// inside a window 200 high.
				classificationInvalidTextField.SetFrameSize (new CGSize (410, 50 + 15 * (classifiError + BankError)));
				Window.SetContentSize (new CGSize (450,200 + 15 * (classifiError + BankError)));

			}
			base.AwakeFromNib ();

		}
		public new MYOBCustomDialog Window {
			get { return (MYOBCustomDialog)base.Window; }
		}

		public nint openWindow()
		{
			Window.BackgroundColor = NSColor.White;
			// Blocks until StopModal is called, here by customButtonTapped, and returns the modal
			// response code.
			return NSApplication.SharedApplication.RunModalForWindow(Window);
		}
		/// <summary>
		/// Only stores values, so it has no effect on a dialog whose window has already loaded.
		/// </summary>
		public void errorDialog(string invalidClassifications,string invalidBankAccounts, int classifiErrorCount,int BankErrorCount)
		{
			noClassificationError = invalidClassifications;
			noBankAccountError = invalidBankAccounts;
			classifiError = classifiErrorCount;
			BankError = BankErrorCount;

		}

		[Outlet]
		NSTextField classificationInvalidTextField { get; set; }

		[Outlet]
		NSButton customDialogOKButton { get; set; }

		[Outlet]
		NSTextField linkText { get; set; }

		[Outlet]
		NSTextField myobClassificationErrorTitle { get; set; }

		[Action ("customButtonTapped:")]
		void customButtonTapped (Foundation.NSObject sender)
		{
			// Stopping the modal session before closing the window lets RunModalForWindow in
			// openWindow return.
			NSApplication.SharedApplication.StopModal ();
			Window.Close ();
		}

		void ReleaseDesignerOutlets ()
		{
			if (classificationInvalidTextField != null) {
				classificationInvalidTextField.Dispose ();
				classificationInvalidTextField = null;
			}

			if (customDialogOKButton != null) {
				customDialogOKButton.Dispose ();
				customDialogOKButton = null;
			}

			if (linkText != null) {
				linkText.Dispose ();
				linkText = null;
			}

			if (myobClassificationErrorTitle != null) {
				myobClassificationErrorTitle.Dispose ();
				myobClassificationErrorTitle = null;
			}
		}

	}
}
