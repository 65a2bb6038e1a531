/*
 * Defines a window class and a modal controller that asks whether automatic import should be
 * turned on. Each of the three buttons creates a fresh QBViewController to enable or disable auto
 * import, stores the reminder flag IsRemind in NSUserDefaults, and then ends the modal loop with
 * code 1. OK enables import and clears the reminder, cancel disables import and clears it, and
 * remind disables import but sets it to true. Because every button ends the loop with the same
 * code, the result is read from the stored settings, not from the code.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using DralaNia.QuickBooks;

namespace ScanManagerReceipt.QuickBooks
{
    /// <summary>
    /// Registered under this name so the nib can create the window by class name.
    /// </summary>
    [Register("QBLoginDialog")]
    public class QBLoginDialog : NSWindow
    {
        public QBLoginDialog(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public QBLoginDialog(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }

    public partial class QBLoginDialogController : NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public QBLoginDialogController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public QBLoginDialogController(NSCoder coder) : base(coder)
        {
        }


		readonly IDataBaseController dataBase_;
		/// <summary>
		/// Loads the nib named "QBLoginDialog" and keeps the given database controller.
		/// </summary>
		public QBLoginDialogController(IDataBaseController dataBase) : base("QBLoginDialog")
		{
			dataBase_ = dataBase;
		}
		#endregion
		QBUploadWindowController upload = new QBUploadWindowController();
		ScanManagerReceipt.ApplicationSetting.QBViewController check = new ApplicationSetting.QBViewController();

		/// <summary>
		/// Makes the background white before the base load runs.
		/// </summary>
		public override void WindowDidLoad()
		{
			SetWhiteBackground();
			base.WindowDidLoad();
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			this.title.StringValue = StringExtensions.ToLocalize("RECEIPT_REMIND_TITLE");
			this.subtitle.StringValue = StringExtensions.ToLocalize("RECEIPT_REMIND_DESC");
			this.okButton.Title = StringExtensions.ToLocalize("RECEIPT_STATUS_REVIEWED");
			this.cancelButton.Title = StringExtensions.ToLocalize("RECEIPT_STATUS_NOT_REVIEWED");
			this.remindButton.Title = StringExtensions.ToLocalize("RECEIPT_STATUS_REMIND");
		}

		public new QBLoginDialog Window
        {
            get { return (QBLoginDialog)base.Window; }
        }
		/// <summary>
		/// Blocks until one of the buttons calls closeWindow.
		/// </summary>
		public void openWindow()
		{
			NSApplication.SharedApplication.RunModalForWindow(Window);
		}

		/// <summary>
		/// Every button handler ends here with code 1.
		/// </summary>
		private void closeWindow()
		{
            NSApplication.SharedApplication.StopModalWithCode(1);
            Window.Close();
		}

		/// <summary>
		/// A missing key reads as true but, unlike PayAccountList, is not written back.
		/// </summary>
		public Boolean IsRemind
		{
			get
			{
				if (NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("isRemind")) == null)
				{
					return true;
				}
				return NSUserDefaults.StandardUserDefaults.BoolForKey("isRemind");
			}
			set
			{
				NSUserDefaults.StandardUserDefaults.SetBool(value, "isRemind");
			}
		} 
		[Export("cancelButtonTapped:")]
		void cancelButtonTapped(NSObject sender)
		{
			ApplicationSetting.QBViewController check = new ApplicationSetting.QBViewController();
			check.DisableAutoImport();
			IsRemind = false;
			closeWindow();
		}

		[Export("okButtonTapped:")]
		async void okButtonTapped(NSObject sender)
		{
			ApplicationSetting.QBViewController check = new ApplicationSetting.QBViewController();
				check.EnableAutoImport();
                IsRemind = false;
                closeWindow();
		}

		[Export("remindButtonTapped:")]
		async void remindButtonTapped(NSObject sender)
		{
			ApplicationSetting.QBViewController check = new ApplicationSetting.QBViewController();
				IsRemind = true;
				check.DisableAutoImport();
                closeWindow();
		}
		/// <summary>
		/// Makes the content view layer-backed so that Layer exists and can take the white color.
		/// </summary>
		private void SetWhiteBackground()
		{
            this.Window.ContentView.WantsLayer = true;
            this.Window.ContentView.Layer.BackgroundColor = NSColor.White.CGColor;
		}
	}
}
