/*
 * Runs a modal dialog where the user picks the transaction type that receipts are exported as, and
 * connects or disconnects the account through a QBUploadWindowController. The chosen type and an
 * import toggle are kept in NSUserDefaults under "SelectAccount" and "PayAccountList".
 * WindowDidLoad restores the radio buttons and toggle from those keys, and each click handler
 * writes its value straight back. The caller calls openWindow, which blocks until OK or cancel
 * ends the modal loop, and then reads ReturnCode.
 */
using System;
using System.Collections.Generic;
using AppKit;
using global::ReceiptDB.Model;
using Foundation;
using CoreGraphics;
using DralaNia.QuickBooks;


namespace ScanManagerReceipt.QuickBooks
{
	public partial class ImportWindowController : NSWindowController
    {
        /// <summary>
        /// Set only by okButtonTapped or the ReturnCode setter, so after a cancel it keeps its
        /// earlier value, which is null at first.
        /// </summary>
        private string returnCode;
		private IEnumerable<ReceiptInfo> receipts;
        /// <summary>
        /// This controller's own upload instance; its IsLogin, CompanyName, login and logout calls
        /// drive which connection controls are shown.
        /// </summary>
        QBUploadWindowController upload = new QBUploadWindowController();

        [Export("initWithCoder:")]
		public ImportWindowController(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// The base constructor loads the nib named "ImportWindow"; the receipts are only stored
		/// here.
		/// </summary>
		public ImportWindowController(IEnumerable<ReceiptInfo> reeipts, IDataBaseController dataBaseController) : base("ImportWindow")
		{
			this.receipts = reeipts;
		}

		/// <summary>
		/// Localizes every label and button title once the nib's outlets are connected, passing an
		/// empty string as the second argument.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			this.title.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_SELECT_TRANSACTION", "");
			this.subTitle.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_SELECT_TRANSACTION_SUB", "");
			this.label.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_SELECT_COMPANYNAME", "");
			this.BillButtonState.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_IMPORT_BILL", "");
			this.CreditButtonState.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_IMPORT_CREDIT", "");
			this.CheckButtonState.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_IMPORT_CHECK", "");
			this.ExpenceButtonState.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_IMPORT_EXPENSE", "");
			this.cancelQB.Title = LocalizeManager.Instance.GetLocalizedString("CANCEL", "");
			this.okQB.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_OK", "");
			this.grayOKButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_OK", "");
			this.disconnectButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_SELECT_DISCONNECT", "");
			this.importButton.Title = LocalizeManager.Instance.GetLocalizedString("MESSAGE_IMPORT_QUICKBOOKS", "");
			this.importButton.ToolTip = LocalizeManager.Instance.GetLocalizedString("MESSAGE_IMPORT_QUICKBOOKS_TOOLTIP", "");
			this.exportLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("MESSAGE_EXPORT_LABEL", "");
		}

		/// <summary>
		/// Blocks until a handler calls StopModalWithCode and returns that code: 1 after OK, -1001
		/// after cancel.
		/// </summary>
		public nint openWindow()
		{
			return NSApplication.SharedApplication.RunModalForWindow(Window);
		}

        public string ReturnCode
        {
            get
            {
                return returnCode;
            }
            set
            {
                returnCode = value;
            }
        }

        public override void WindowDidLoad()
		{
			PrepareWindow();
			base.WindowDidLoad();
			// When "SelectAccount" was never saved it reads null, and neither null nor an unknown
			// string matches a case, so the radio states stay as the nib left them.
			switch (SelectAccount)
			{
				case "Bill":
					this.BillButtonState.State = NSCellStateValue.On;
					this.ExpenceButtonState.State = NSCellStateValue.Off;
					this.CheckButtonState.State = NSCellStateValue.Off;
					this.CreditButtonState.State = NSCellStateValue.Off;
					break;
				case "Expence":
					this.BillButtonState.State = NSCellStateValue.Off;
					this.ExpenceButtonState.State = NSCellStateValue.On;
					this.CheckButtonState.State = NSCellStateValue.Off;
					this.CreditButtonState.State = NSCellStateValue.Off;
					break;
				case "Check":
					this.BillButtonState.State = NSCellStateValue.Off;
					this.ExpenceButtonState.State = NSCellStateValue.Off;
					this.CheckButtonState.State = NSCellStateValue.On;
					this.CreditButtonState.State = NSCellStateValue.Off;
					break;
				case "Credit":
					this.BillButtonState.State = NSCellStateValue.Off;
					this.ExpenceButtonState.State = NSCellStateValue.Off;
					this.CheckButtonState.State = NSCellStateValue.Off;
					this.CreditButtonState.State = NSCellStateValue.On;
					break;
			}

			// On first use PayAccountList reads true, so the toggle starts on.
			if (PayAccountList)
			{
				this.importButton.State = NSCellStateValue.On;
			} else
			{
				this.importButton.State = NSCellStateValue.Off;
			}

			// Runs last so the connection controls match the current login state each time the
			// window loads.
			UpdateWindow();
		}

		/// <summary>
		/// When logged in, shows the real OK button and the company name; otherwise shows the gray
		/// OK, disabled at 0.5 alpha, and blanks the name, so OK cannot be pressed without a
		/// connection.
		/// </summary>
		private void UpdateWindow()
		{
			if (upload.IsLogin())
			{
				this.okQB.Hidden = false;
				this.grayOKButton.Hidden = true;
				this.connectButton.Hidden = true;
				this.disconnectButton.Hidden = false;
				this.companyLabel.StringValue = upload.CompanyName();
			} else
			{
				this.connectButton.Hidden = false;
				this.disconnectButton.Hidden = true;
				this.grayOKButton.AlphaValue = 0.5f;
				this.grayOKButton.Enabled = false;
				this.okQB.Hidden = true;
				this.grayOKButton.Hidden = false;
				this.companyLabel.StringValue = "";
			}
		}

		public new ImportWindow Window
		{
			get { return (ImportWindow)base.Window; }
		}

		/// <summary>
		/// A missing key is first written as true, so the first read both returns true and stores
		/// that default.
		/// </summary>
		public Boolean PayAccountList
		{
			get
			{
				if (NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("PayAccountList")) == null)
				{
					NSUserDefaults.StandardUserDefaults.SetBool(true, "PayAccountList");
				}
				return NSUserDefaults.StandardUserDefaults.BoolForKey("PayAccountList");
			}
			set
			{
				NSUserDefaults.StandardUserDefaults.SetBool(value, "PayAccountList");
			}
		}

		/// <summary>
		/// Returns null until one of the radio handlers has stored a value.
		/// </summary>
		public String SelectAccount
		{
			get { return NSUserDefaults.StandardUserDefaults.StringForKey("SelectAccount"); }
			set { NSUserDefaults.StandardUserDefaults.SetString(value, "SelectAccount"); }
		}

		[Export("cancelButton:")]
		void cancelButton(NSObject sender)
		{
			// -1001 lets the caller tell a cancel apart from OK, which stops with 1.
			NSApplication.SharedApplication.StopModalWithCode(-1001);
			Window.Close();
		}


		/// <summary>
		/// Copies the toggle state into defaults right away, so it is kept even if the dialog is
		/// cancelled.
		/// </summary>
		[Export("importButtonTapped:")]
		void importButtonTapped(NSObject sender)
		{
			if (this.importButton.State == NSCellStateValue.On)
			{
				this.PayAccountList = true;
			} else
			{
				this.PayAccountList = false;
			}
		}

		[Export("connectButtonTapped:")]
		void connectButtonTapped(NSObject sender)
		{
			// Refreshes afterwards so the buttons reflect whatever IsLogin reports once login
			// returns.
			upload.login();
			UpdateWindow();
		}


		[Export("disconnectButtonTapped:")]
		void disconnectButtonTapped(NSObject sender)
		{
			upload.logout();
			UpdateWindow();
		}


		/// <summary>
		/// The radio handlers store the choice at click time, before OK, so a cancelled dialog
		/// still keeps the new selection.
		/// </summary>
		[Export("billButtonTapped:")]
		void billButtonTapped(NSObject sender)
		{
			this.SelectAccount = "Bill";
		}

		[Export("expenceButtonTapped:")]
		void expenceButtonTapped(NSObject sender)
		{
			this.SelectAccount = "Expence";

		}

		[Export("checkButtonTapped:")]
		void checkButtonTapped(NSObject sender)
		{
			this.SelectAccount = "Check";
	   
		}

		[Export("creditButtonTapped:")]
		void creditButtonTapped(NSObject sender)
		{
			this.SelectAccount = "Credit";
		}

		/// <summary>
		/// Checks the radio states in the order Bill, Expence, Credit, Check, and the first one
		/// that is on wins. For example, a window restored with "Check" sets returnCode to "Check";
		/// if none is on, it is "".
		/// </summary>
		[Export("okButtonTapped:")]
		void okButtonTapped(NSButton sender)
		{
			if (this.BillButtonState.State == NSCellStateValue.On)
			{
				this.returnCode = "Bill";
			} else if (this.ExpenceButtonState.State == NSCellStateValue.On)
			{
				this.returnCode = "Expence";
			} else if (this.CreditButtonState.State == NSCellStateValue.On)
			{
				this.returnCode = "Credit";
			} else if (this.CheckButtonState.State == NSCellStateValue.On)
			{
				this.returnCode = "Check";
			} else
			{
				this.returnCode = "";
			}
			// Ends the modal loop with 1 so openWindow returns, then closes the window.
			NSApplication.SharedApplication.StopModalWithCode(1);
			Window.Close();
		}

		internal static void PrepareWindow()
		{
		}
	}
}
