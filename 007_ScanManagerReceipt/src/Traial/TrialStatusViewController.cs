/*
 * Controller for the trial banner that copies ActivationStatus into the view on load and again on
 * each LMNotificationDidValidateLicense notification. It hides the view outside the trial, enables
 * the license button only when activation is possible, and shows the days remaining. Its buttons
 * open the purchase URL or ask another process to start license activation, and an alert appears
 * if that request fails.
 */
using System;

using Foundation;
using AppKit;

namespace ScanManagerReceipt.Traial
{
	[Register ("TrialStatusViewController")]
	public class TrialStatusViewController : NSViewController
	{
		public TrialStatusViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public TrialStatusViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public TrialStatusViewController () : base ("TrialStatusView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		/// <summary>
		/// Reads the static ActivationStatus values on every call and writes to outlets, so it must
		/// run only after the outlets are connected.
		/// </summary>
		void OnStateDidChange(){
			if (ActivationStatus.IsShowTraial) {

				View.Hidden = false;
			} else {
				View.Hidden = true;
			}
			if (ActivationStatus.CanActivate) {
				inputLicenseButton.Enabled = true;
			} else {
				inputLicenseButton.Enabled = false;
			}
			daysRemain.IntValue = ActivationStatus.traialDateRemains;
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			OnStateDidChange ();

			// Each license validation notification re-runs the refresh, so the banner follows
			// later status changes without reloading the view.
			NSNotificationCenter.DefaultCenter.AddObserver (new NSString ("LMNotificationDidValidateLicense"), (notification) => {
				OnStateDidChange ();
			});

			purcheaseButton.Title = StringExtensions.ToLocalize ("PURCHASE");
			inputLicenseButton.Title = StringExtensions.ToLocalize ("ENTER_LICENSE_KEY");
			daysLabel.StringValue = StringExtensions.ToLocalize ("DURING_RECEIPTTRIAL");

		}

		public new TrialStatusView View {
			get { return (TrialStatusView)base.View; }
		}

		[Outlet]
		NSTextField daysLabel { get; set; }

		[Outlet]
		NSTextField daysRemain { get; set; }

		[Outlet]
		ImageButton inputLicenseButton { get; set; }

		[Outlet]
		ImageButton purcheaseButton { get; set; }

		[Action ("pushPurcheaseButton:")]
		void pushPurcheaseButton (NSObject sender)
		{
			// Hands the purchase URL from GoMivolixURLBuilder to the shared workspace, which opens
			// it in the default application for its scheme.
			NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.FromString (GoMivolixURLBuilder.GetURLForPurchase ()));
		}

		[Action ("pusuInputLicenseButton:")]
		void pusuInputLicenseButton (NSObject sender)
		{
			var communication = new InterProcessCommnication ();
			// As with the license settings request, a false result shows an alert with the
			// localized MESSAGE_SCAN_FAIL text.
			if (!communication.RequestLinceseActivate ()) {
				using (var alert = new NSAlert ()) {
					alert.MessageText = LocalizeManager.Instance.GetLocalizedString ("MESSAGE_SCAN_FAIL", "");
					alert.RunModal ();
				}
			}
		}

		void ReleaseDesignerOutlets ()
		{
			if (daysRemain != null) {
				daysRemain.Dispose ();
				daysRemain = null;
			}

			if (daysLabel != null) {
				daysLabel.Dispose ();
				daysLabel = null;
			}

			if (inputLicenseButton != null) {
				inputLicenseButton.Dispose ();
				inputLicenseButton = null;
			}

			if (purcheaseButton != null) {
				purcheaseButton.Dispose ();
				purcheaseButton = null;
			}
		}
	}
}
