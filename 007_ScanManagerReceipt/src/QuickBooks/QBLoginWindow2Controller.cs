/*
 * Drives an authorization-code login. On load it opens the browser at the authorization endpoint
 * with the client id, accounting scope, redirect URI and a random state. The user then pastes the
 * returned code into the text field. Each edit keeps `code` in sync and swaps the disabled gray OK
 * for the real one. OK passes `code` to Receiver.AccessCodeEntered, and Cancel closes the window
 * and ends the modal loop with 1.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using DralaNia.QuickBooks;
using System;
using System.Diagnostics;
using System.Timers;

using Newtonsoft.Json.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using CoreAnimation;

namespace ScanManagerReceipt.QuickBooks
{
    public partial class QBLoginWindow2Controller : NSWindowController
    {
        #region Constructors
        // Called when created from unmanaged code
        String code = string.Empty;
        public QBLoginWindow2Controller(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public QBLoginWindow2Controller(NSCoder coder) : base(coder)
        {
        }


        public QBLoginWindow2Controller() : base("QBLoginWindow2")
		{
        }
        #endregion

		/// <summary>
		/// Must be assigned before OK is pressed, because okButtonTapped dereferences it.
		/// </summary>
		public ActionReceiver Receiver { get; set; }


        public override void WindowDidLoad()
		{
			base.WindowDidLoad();

            // On every edit the text is copied into `code`; empty text brings back the disabled
            // gray OK at 0.5 alpha and hides the real one.
            this.QBTextField.Changed += (sender, e) => {
                code = QBTextField.StringValue;
                if (code == "")
                {
                    this.grayokButton.Hidden = false;
                    this.okButton.Hidden = true;
                    this.grayokButton.Enabled = false;
                    this.grayokButton.AlphaValue = 0.5f;
                }else{
                    this.grayokButton.Hidden = true;
                    this.okButton.Hidden = false;
                
                }
            };
            


            // 32 hex digits with no hyphens, because of the "N" format.
            var state = Guid.NewGuid().ToString("N");

            string authURL = Setting.kOuth2EndPoint + "?client_id=" + Setting.kClientID + "&response_type=code&scope=com.intuit.quickbooks.accounting&redirect_uri=" + Setting.kRedirectURI + "&state=" + state;

			try {
				// Waits 100 ms on a background task and then opens the URL on the main thread,
				// where AppKit calls must run.
				Task.Run(async () => {
					await Task.Delay(100);
					InvokeOnMainThread(() => NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(authURL)));
				});
			}catch { }

        }
        
        /// <summary>
        /// Starts with the real OK hidden and the gray OK visible, disabled and at half opacity,
        /// until text is typed.
        /// </summary>
        public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			Window.BackgroundColor = NSColor.White;
			okButton.Title = LocalizeManager.Instance.GetLocalizedString("OK", "");
			cancelButton.Title = LocalizeManager.Instance.GetLocalizedString("CANCEL", "");
			mainLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("WINDOW_MESSAGE", "");
            accesscodelabel.StringValue = LocalizeManager.Instance.GetLocalizedString("ACCESSCODE_LABEL", "");
            exsamplelabel.StringValue = LocalizeManager.Instance.GetLocalizedString("EXSAMPLE_STRING", "");
            Window.Title = LocalizeManager.Instance.GetLocalizedString("WINDOW_TITLE", "");
            grayokButton.Hidden = true;
            grayokButton.Hidden = false;
            okButton.Hidden = true;
            grayokButton.Enabled = false;
            grayokButton.AlphaValue = 0.5f;
       }

		public new QBLoginWindow2 Window
        {
            get { return (QBLoginWindow2)base.Window; }
        }

        

        [Export("cancelButtonTapped:")]
        void cancelButtonTapped(NSObject sender)
        {
            Window.Close();
            NSApplication.SharedApplication.StopModalWithCode(1);
		}

        [Export("okButtonTapped:")]
        void okButtonTapped(NSObject sender)
        {
            // Skips the call while a login is already in progress, so repeated clicks do not
            // submit the code twice.
            if (!Receiver.loginProcessing) {//多重起動していない場合
                Receiver.AccessCodeEntered(code);
            }
        }

        [Export("QBTextFieldTapped:")]
        void QBTextFieldTapped(NSObject sender)
        {
        }
    }
}
