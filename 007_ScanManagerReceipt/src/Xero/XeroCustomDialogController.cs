/*
 * Shows a modal Xero error dialog whose message and height depend on an error count. The caller
 * first calls errorDialog, which stores the text and count in static fields. AwakeFromNib then
 * reads those fields when the XIB loads to size the text field and window. openWindow runs the
 * dialog modally until the custom button stops it.
 */
using System;
using System.Linq;

using Foundation;
using AppKit;
using CoreGraphics;

namespace ScanManagerReceipt.Xero
{
	[Register ("XeroCustomDialogController")]
	public partial class XeroCustomDialogController : NSWindowController
	{
		#region Constructors

		// Called when created from unmanaged code
		public XeroCustomDialogController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public XeroCustomDialogController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public XeroCustomDialogController () : base ("XeroCustomDialog")
		{
		}

		#endregion

        /// <summary>
        /// Static fields: their values persist across dialog instances, and they must be set before
        /// the XIB loads to affect the layout.
        /// </summary>
        static string noClassificationError = "";
        static int classifiError = 0;

		public override void AwakeFromNib ()
		{
			// Builds the link text with a Link attribute covering its full length. Editable
			// attributes and selectability are turned on so the link shows in the text field.
			NSMutableAttributedString stringValue = new NSMutableAttributedString("https://xero.com");
			stringValue.AddAttribute(NSStringAttributeKey.Link, new NSString("https://xero.com"), new NSRange(0, stringValue.Length));

			linkText.AllowsEditingTextAttributes = true;
			linkText.StringValue = @"";
			linkText.AttributedStringValue = stringValue;
			linkText.Selectable = true;

			classificationErrorTextField.StringValue = noClassificationError;
			classificationErrorTextField.SetFrameOrigin(new CGPoint(20, 75));
			// Each counted error adds 15 points of height. For example, a count of 4 gives a
			// 110-point field and a 260-point content height.
			classificationErrorTextField.SetFrameSize(new CGSize(410, 50 + 15 * classifiError));
			Window.SetContentSize(new CGSize(440, 200 + 15 * classifiError));

			base.AwakeFromNib ();
		}
        /// <summary>
        /// Opens the window.
        /// </summary>
        public nint openWindow()
        {
            Window.BackgroundColor = NSColor.White;
            // Blocks until customButtonTapped calls StopModal.
            return NSApplication.SharedApplication.RunModalForWindow(Window);
        }
		public void errorDialog(string classificationInvalid, int classifiErrorCount)
		{
			// Has no effect on a dialog whose XIB has already loaded, since AwakeFromNib has
			// already read these fields.
			noClassificationError = classificationInvalid;
			classifiError = classifiErrorCount;
		}

        public new XeroCustomDialog Window {
			get { return (XeroCustomDialog)base.Window; }
		}

		partial void customButtonTapped (NSObject sender)
		{
			// StopModal ends the run with AppKit's stop response, which openWindow then returns.
			NSApplication.SharedApplication.StopModal ();
			this.Window.Close();
		}
	}
}
