/*
 * Runs a modal Xero export dialog in which the user picks the transaction kind, a company and
 * whether to import data, and connects or disconnects the Xero account. openWindow first counts
 * the READY receipts among the selected ones and may ask for confirmation. It then returns the
 * code that the OK (1) or cancel (-1001) handler passes to StopModalWithCode, or 0 if the
 * confirmation was cancelled. When the window loads and a login exists, it refreshes the tokens
 * and company list in XeroConfig behind a progress sheet, then mirrors the stored settings into
 * the controls. UpdateWindow swaps the connect, disconnect and OK controls to match the login
 * state after each change.
 */
using System;
using AppKit;
using ScanManagerReceipt;
using Foundation;
using DralaNia.Xero;
using System.Collections.Generic;
using System.Threading;
using ReceiptDB.Model;
using System.Linq;

namespace ScanManagerReceipt.Xero
{
	[Register("XeroImportWindowController")]
	public class XeroImportWindowController : NSWindowController
	{
		private IEnumerable<ReceiptInfo> receipts;
		/// <summary>
		/// Used for every login check, login and logout in this dialog.
		/// </summary>
		private XeroUploadWindowController upload = new XeroUploadWindowController();

		[Outlet]
		NSButtonCell billButton { get; set; }

		[Outlet]
		ImageButton cancelButton { get; set; }

		[Outlet]
		XeroComanyPopupButton comanyPopUpButton { get; set; }

		[Outlet]
		NSButton connectButton { get; set; }

		[Outlet]
		ImageButton disconnectButton { get; set; }

		[Outlet]
		NSTextField exportToLabel { get; set; }

		[Outlet]
		ImageButton grayOKButton { get; set; }

		[Outlet]
		NSButton importCheckBox { get; set; }

		[Outlet]
		ImageButton okButton { get; set; }

		[Outlet]
		NSButtonCell spendMoneyButton { get; set; }

		[Outlet]
		NSTextField statusLabel { get; set; }

		[Outlet]
		NSTextField subTitle { get; set; }

		[Outlet]
		NSTextField title { get; set; }

        // Called when created from unmanaged code
        [Export("initWithCoder:")]
        public XeroImportWindowController(NSCoder coder)
            : base(coder)
        {
        }
        public XeroImportWindowController(IEnumerable<ReceiptInfo> reeipts, IDataBaseController dataBaseController)
            : base("XeroImportWindow")
        {
            this.receipts = reeipts;
        }

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			title.StringValue = "Select expense transaction";
			subTitle.StringValue = "Select the expense transaction you want to export and log in to your Xero account if\nnecessary.";
			cancelButton.Title = LocalizeManager.Instance.GetLocalizedString("CANCEL");
			okButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_OK");
			grayOKButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_OK");
			importCheckBox.Title = LocalizeManager.Instance.GetLocalizedString("Import data from Xero");
			importCheckBox.ToolTip = "You can import suppliers and accounts from Xero.";
			exportToLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("MESSAGE_EXPORT_LABEL");

			connectButton.Title = "";
			disconnectButton.Title = "";
		}

		/// <summary>
		/// Returns 0 without showing the dialog if the confirmation alert is cancelled; with
		/// suppression on, or with no READY receipts, the dialog opens directly.
		/// </summary>
		public nint openWindow(ReceiptEventArgs e)
		{
			XeroUploadWindowController xeroUpload = new XeroUploadWindowController();
			xeroUpload.Receipts = e.SelectedReceipts.ToArray();

			var unconfirmed = 0;
			foreach (ReceiptInfo ri in xeroUpload.Receipts)
			{
				if (ri.Status == DocumentStatus.READY)
				{
					unconfirmed++;
				}
			}

			if (unconfirmed > 0 && CommonConfig.Instance.SuppressConfirmationBeforeSends == false)
			{
                using (var alert = new NSAlert())
                {
                    alert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_CONFIRM_NOREVIEW_DB");
                    alert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK"));
                    alert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL"));
                    alert.ShowsSuppressionButton = true;
                    // Buttons map in the order they were added, so Second is Cancel.
                    if ((long)alert.RunModal() == (long)NSAlertButtonReturn.Second)
                    {
						return 0;
					}

					// suppress confirm before sending
					if (alert.SuppressionButton.State == NSCellStateValue.On)
					{
						// Ticking the suppression box is persisted in user defaults, so later
						// calls skip the alert even when READY receipts exist.
						CommonConfig.Instance.SuppressConfirmationBeforeSends = true;
					}

                }
			}
			// Blocks until StopModalWithCode runs, then returns 1 from OK or -1001 from cancel.
			return NSApplication.SharedApplication.RunModalForWindow(Window);
		}

		public override async void WindowDidLoad()
		{
			base.WindowDidLoad();

            bool beLogin = upload.IsLogin();
			if (beLogin)
			{
				statusLabel.StringValue = "Status:Connected";
				connectButton.Hidden = true;

				ProgressWindow2Controller progress = new ProgressWindow2Controller();
				// The title is set before Window is read, because reading Window loads the nib and
				// AwakeFromNib copies the title then.
				progress.ProgressTitle = "Proceccing...";
				Window.BeginSheet(progress.Window, (nint a) => { });

				try
				{

					string refreshToken = XeroConfig.Instance.RefreshToken;
					if (!string.IsNullOrEmpty(refreshToken))
					{
						// New tokens are stored only when at least one company comes back; a
						// missing refresh token or an empty company list clears both tokens and
						// keeps the other settings.
						OAuth2Info oauthInfo = await XEROUploadHelper.RefreshAccessToken(refreshToken);
						var companyInfos = await XEROUploadHelper.GetCompanyInfosAsync(oauthInfo.AccessToken);

						if (companyInfos != null && companyInfos.Count > 0)
						{
							XeroConfig.Instance.Companies = companyInfos;

							XeroConfig.Instance.AccessToken = oauthInfo.AccessToken;
							XeroConfig.Instance.RefreshToken = oauthInfo.RefreshToken;
						}
						else
						{
							XeroConfig.Instance.AccessToken = string.Empty;
							XeroConfig.Instance.RefreshToken = string.Empty;
						}
					}
					else
					{
						XeroConfig.Instance.AccessToken = string.Empty;
						XeroConfig.Instance.RefreshToken = string.Empty;
					}
				}
				catch (Exception)
				{
					// Any exception from the refresh or the company fetch goes to XeroConfig's
					// RemoveAll instead of the token-only clearing above.
					XeroConfig.Instance.RemoveAll();
				}


				// The sheet is ended whether or not the refresh threw, because the catch above
				// handles every exception.
				progress.Close();
				Window.EndSheet(progress.Window);
			}
			else
			{
				statusLabel.StringValue = "Status:Disconnected";
			}

			// Any other TransitionType leaves both cells as the nib set them.
			switch (XeroConfig.Instance.TransitionType)
			{
				case XeroTransitionType.Bill:
					billButton.State = NSCellStateValue.On;
					spendMoneyButton.State = NSCellStateValue.Off;
					break;
				case XeroTransitionType.CreditNote:
					billButton.State = NSCellStateValue.Off;
					spendMoneyButton.State = NSCellStateValue.On;
					break;
			}

			if (XeroConfig.Instance.ImportAccount)
			{
				importCheckBox.State = NSCellStateValue.On;
			}
			else
			{
				importCheckBox.State = NSCellStateValue.Off;
			}

			UpdateWindow();
		}

		/// <summary>
		/// Called after load, login and logout; while logged out, the greyed and disabled OK button
		/// replaces the real one and the company list is emptied.
		/// </summary>
		private void UpdateWindow()
		{
            bool beLogin = upload.IsLogin();
			if (beLogin)
			{
				okButton.Hidden = false;
				grayOKButton.Hidden = true;

				connectButton.Hidden = true;
				disconnectButton.Hidden = false;

				comanyPopUpButton.Reload();

				statusLabel.StringValue = "Status:Connected";
			}
			else
			{
				connectButton.Hidden = false;
				disconnectButton.Hidden = true;
				grayOKButton.AlphaValue = (nfloat)0.5;
				grayOKButton.Enabled = false;
				okButton.Hidden = true;
				grayOKButton.Hidden = false;

				statusLabel.StringValue = "Status:Disconnected";

				comanyPopUpButton.RemoveAllItems();
			}
		}
        
		public new XeroImportWindow Window
		{
			get { return (XeroImportWindow)base.Window; }
		}

		[Action("cancelButtonTapped:")]
		void cancelButtonTapped(NSObject sender)
		{
			// The code given here becomes openWindow's return value, and the OK handler below uses
			// 1.
			NSApplication.SharedApplication.StopModalWithCode(-1001);
			Window.Close();

		}

		[Action("okButtonTapped:")]
		void okButtonTapped(NSObject sender)
		{
			NSApplication.SharedApplication.StopModalWithCode(1);
			Window.Close();
		}

		[Action("billButtonTapped:")]
		void billButtonTapped(NSObject sender)
		{
			// The spend-money choice is stored as CreditNote, and WindowDidLoad maps CreditNote
			// back to this button.
			XeroConfig.Instance.TransitionType = XeroTransitionType.Bill;
		}

		[Action("spendMoneyButtonTapped:")]
		void spendMoneyButtonTapped(NSObject sender)
		{
			XeroConfig.Instance.TransitionType = XeroTransitionType.CreditNote;
		}

		[Action("connectButtonTapped:")]
		async void connectButtonTapped(NSObject sender)
		{
			ProgressWindow2Controller progress = new ProgressWindow2Controller();
			progress.ProgressTitle = "Proceccing...";
			Window.BeginSheet(progress.Window, (nint a) => { });

			// Unlike the sheet shown at load time, this one shows the cancel button, which cancels
			// the token passed to LoginAsync.
			progress.ButtonState();

			CancellationTokenSource tokenSource = new CancellationTokenSource();
			progress.CancelToken = tokenSource;
			var cancelToken = tokenSource.Token;
			await upload.LoginAsync(cancelToken);
			progress.CloseWindow();
			// The app is brought to the front again before the controls are refreshed to match the
			// new login state.
			NSApplication.SharedApplication?.ActivateIgnoringOtherApps(true);
			UpdateWindow();

		}

		[Action("disconnectButtonTapped:")]
		async void disconnectButtonTapped(NSObject sender)
		{
			await upload.logout();
			UpdateWindow();

		}

		[Action("importCheckBoxTapped:")]
		void importCheckBoxTapped(Foundation.NSObject sender)
		{
			// The checkbox state is written straight to XeroConfig, and WindowDidLoad reads it
			// back the next time the dialog opens.
			if (importCheckBox.State == NSCellStateValue.On)
			{
				XeroConfig.Instance.ImportAccount = true;
			}
			else
			{
				XeroConfig.Instance.ImportAccount = false;
			}
		}
		[Action("companyPopupButtonTapped:")]
		void companyPopupButtonTapped(Foundation.NSObject sender)
		{
			// Forwards every selection change to the popup's Save.
			comanyPopUpButton.Save();
		}

		/// <summary>
		/// Disposes each outlet and clears its reference, skipping any outlet that is null.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (billButton != null)
			{
				billButton.Dispose();
				billButton = null;
			}

			if (cancelButton != null)
			{
				cancelButton.Dispose();
				cancelButton = null;
			}

			if (comanyPopUpButton != null)
			{
				comanyPopUpButton.Dispose();
				comanyPopUpButton = null;
			}

			if (connectButton != null)
			{
				connectButton.Dispose();
				connectButton = null;
			}

			if (disconnectButton != null)
			{
				disconnectButton.Dispose();
				disconnectButton = null;
			}

			if (exportToLabel != null)
			{
				exportToLabel.Dispose();
				exportToLabel = null;
			}

			if (grayOKButton != null)
			{
				grayOKButton.Dispose();
				grayOKButton = null;
			}

			if (importCheckBox != null)
			{
				importCheckBox.Dispose();
				importCheckBox = null;
			}

			if (okButton != null)
			{
				okButton.Dispose();
				okButton = null;
			}

			if (spendMoneyButton != null)
			{
				spendMoneyButton.Dispose();
				spendMoneyButton = null;
			}

			if (subTitle != null)
			{
				subTitle.Dispose();
				subTitle = null;
			}

			if (statusLabel != null)
			{
				statusLabel.Dispose();
				statusLabel = null;
			}

			if (title != null)
			{
				title.Dispose();
				title = null;
			}
		}
	}

	#region Window

	/// <summary>
	/// Window class loaded from the XeroImportWindow nib; it adds only the typed registration that
	/// the controller's Window property casts to.
	/// </summary>
	[Register("XeroImportWindow")]
    public class XeroImportWindow : NSWindow
	{
		public XeroImportWindow(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public XeroImportWindow(NSCoder coder) : base(coder)
		{
		}


		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}

	#endregion


}
