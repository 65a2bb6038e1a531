/*
 * Controller for the license management pane. It loads the ManageLicenseView nib and, once the
 * outlets are connected, fills the title, description and button with localized text. When the
 * open button is pressed, it asks another process through InterProcessCommnication to show license
 * settings, and alerts the user if that request returns false. The nib loader sets the outlets, so
 * they can be used only from AwakeFromNib onward; ReleaseDesignerOutlets disposes each one and
 * clears its property.
 */
using System;

using Foundation;
using AppKit;

namespace ScanManagerReceipt.ApplicationSetting
{
	[Register ("ManageLicenseViewController")]
	public class ManageLicenseViewController : NSViewController
	{
		public ManageLicenseViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ManageLicenseViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		/// <summary>
		/// Loads the nib named ManageLicenseView from the main bundle, so a nib with that name must
		/// exist there.
		/// </summary>
		public ManageLicenseViewController () : base ("ManageLicenseView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		void Initialize ()
		{

		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// Outlets are usable only after base.AwakeFromNib, so setting text earlier would hit
			// null properties. This label calls LocalizeManager directly with an empty second
			// argument; the other two use the ToLocalize extension.
			manageLiceseTextField.StringValue = LocalizeManager.Instance.GetLocalizedString ("CONFIG_LICENSE_MANAGEMENT", "");
			licenseManageDesc.StringValue = "LICENSE_MANAGEMENT_DESC".ToLocalize ();
			openLiceseSettingButton.Title = "OPEN_BUTTON".ToLocalize ();
		}

		/// <summary>
		/// Hides the base View with a typed property; the cast throws if the nib's root view is not
		/// a ManageLicenseView.
		/// </summary>
		public new ManageLicenseView View {
			get { return (ManageLicenseView)base.View; }
		}

		[Outlet]
		ImageButton activationButton { get; set; }

		[Outlet]
		NSTextField activationDescription { get; set; }

		[Outlet]
		NSTextField activationTitleText { get; set; }

		[Outlet]
		NSTextField licenseKeyLabel { get; set; }

		[Outlet]
		NSTextField licenseKeySeparator { get; set; }

		[Outlet]
		NSTextField licenseKeyText { get; set; }

		[Outlet]
		NSTextField licenseManageDesc { get; set; }

		[Outlet]
		NSTextField manageLiceseTextField { get; set; }

		[Outlet]
		ImageButton openLiceseSettingButton { get; set; }

		[Outlet]
		NSTextField statusInfoText { get; set; }

		[Outlet]
		NSTextField statusLabel { get; set; }

		[Action ("openLicenseSettingsButtonTapped:")]
		void openLicenseSettingsButtonTapped (NSObject sender)
		{
			var communication = new InterProcessCommnication ();
			// A false result opens a modal alert whose message is the localized MESSAGE_SCAN_FAIL
			// text; a true result ends the handler with nothing more shown.
			if (!communication.RequestLinceseSetting ()) {
				using (var alert = new NSAlert ()) {
					alert.MessageText = LocalizeManager.Instance.GetLocalizedString ("MESSAGE_SCAN_FAIL", "");
					alert.RunModal ();
				}
			}
		}

		/// <summary>
		/// Disposes each connected outlet and sets it to null, so calling this a second time does
		/// nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (licenseManageDesc != null) {
				licenseManageDesc.Dispose ();
				licenseManageDesc = null;
			}

			if (activationButton != null) {
				activationButton.Dispose ();
				activationButton = null;
			}

			if (activationDescription != null) {
				activationDescription.Dispose ();
				activationDescription = null;
			}

			if (activationTitleText != null) {
				activationTitleText.Dispose ();
				activationTitleText = null;
			}

			if (licenseKeyLabel != null) {
				licenseKeyLabel.Dispose ();
				licenseKeyLabel = null;
			}

			if (licenseKeySeparator != null) {
				licenseKeySeparator.Dispose ();
				licenseKeySeparator = null;
			}

			if (licenseKeyText != null) {
				licenseKeyText.Dispose ();
				licenseKeyText = null;
			}

			if (manageLiceseTextField != null) {
				manageLiceseTextField.Dispose ();
				manageLiceseTextField = null;
			}

			if (openLiceseSettingButton != null) {
				openLiceseSettingButton.Dispose ();
				openLiceseSettingButton = null;
			}

			if (statusInfoText != null) {
				statusInfoText.Dispose ();
				statusInfoText = null;
			}

			if (statusLabel != null) {
				statusLabel.Dispose ();
				statusLabel = null;
			}
		}
	}
}
