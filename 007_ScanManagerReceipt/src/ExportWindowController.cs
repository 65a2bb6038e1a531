/*
 * Drives the export sheet. When the nib loads, it lays out the export choices for the current
 * locale's country. It points every button's hover at one shared description panel and makes each
 * click end the sheet, then call the matching public Action. It also enables, dims or flags the
 * buttons by license status and the HasInvoice flag. AwakeFromNib reads HasInvoice, so that flag
 * must be set before the window is loaded, while the status text is held in a field and copied
 * into its label later, in WindowDidLoad, which then localizes the static labels.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using ScanManagerReceipt.Export;
using System.Runtime;

namespace ScanManagerReceipt
{
	[Register ("ExportWindowController")]
	public partial class ExportWindowController : NSWindowController
	{
		/// <summary>
		/// Callbacks run after the sheet ends; each click handler calls its action directly, so the
		/// action for any button that can be clicked must be assigned before the sheet is shown.
		/// </summary>
		public Action exportAsCSVAction;
		public Action exportAsQIFAction;
		public Action exportAsTAXAction;
		public Action exportAsPDFAction;
		public Action sendToQuickBooksAction;
		public Action sendToMyOBAction;
		public Action sendToXeroAction;
		/// <summary>
		/// Pending status text, copied into the selectionStatusText label in WindowDidLoad.
		/// </summary>
		string selectionStatusTextValue;
		bool canSend = false;
		/// <summary>
		/// Read once in AwakeFromNib; changing it afterwards does not update the buttons.
		/// </summary>
		bool hasInvoice = false;

		public ExportWindowController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public ExportWindowController (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Loads the window from the nib named ExportWindow.
		/// </summary>
		public ExportWindowController (): base ("ExportWindow")
		{
			
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// 現在のロケールから地域切り替え
			var countryCode = NSLocale.CurrentLocale.CountryCode;

			// For Australia and New Zealand, Quicken and TurboTax are hidden and the remaining
			// buttons form one row at y=259: MYOB at x=49, QuickBooks at x=222, Xero at x=389,
			// with caution icons moved up to y=374. Any other code, including a null one, hides
			// MYOB and Xero instead.
			if(countryCode == "AU" || countryCode == "NZ")
			{
				// オーストラリア・ニュージーランドの場合
				quickenButton.Hidden = true;
				turbotaxButton.Hidden = true;
				quickBooksButton.SetFrameOrigin (new CGPoint (222, 259));
				quickenCautionView.SetFrameOrigin (new CGPoint (49, 374));

				myobButton.SetFrameOrigin (new CGPoint (49, 259));
				myOBCautionView.SetFrameOrigin (new CGPoint (222, 374));

				xeroButton.SetFrameOrigin (new CGPoint (389, 259));
				myOBCautionView.SetFrameOrigin (new CGPoint (389, 374));
			}
			else
			{
				// その他の国ではMYOB・Xeroを非表示
				myobButton.Hidden = true;
				myOBCautionView.Hidden = true;

				xeroCautionView.Hidden = true;
				xeroButton.Hidden = true;
			}

			//My obマウスボタン
			myobButton.OnMouseEnter += (sender, e) => {
				// One panel serves every button: entering a button overwrites its title and body,
				// and leaving any button hides it again.
				exportDescView.Hidden = false;
				// Unlike the other buttons, the MYOB and Xero texts are passed to
				// GetLocalizedString as full English sentences rather than RECEIPT_ style keys.
				actionDescTitle.StringValue = LocalizeManager.Instance.GetLocalizedString("Export to MYOB Essentials", "");
				actionDescBody.StringValue = LocalizeManager.Instance.GetLocalizedString("Export the selected invoices/receipts to MYOB Essentials." +
					" \nMYOB Essentials is a cloud accounting service offered by MYOB Technology Pty Ltd.", "");
			};

			// The sheet is ended before the action runs, so the export starts with the sheet
			// already closed; SheetParent is only set while this window is presented as a sheet.
			myobButton.OnClick += (sender, e) => {
				// Closing the Export window

				Window.SheetParent.EndSheet(Window);

				// Exporting to My OB

				sendToMyOBAction();
			};

			myobButton.OnMouseLeave += (sender, e) => {
				exportDescView.Hidden = true;
			};

			xeroButton.OnMouseEnter += (sender, e) => {
				exportDescView.Hidden = false;
				actionDescTitle.StringValue = LocalizeManager.Instance.GetLocalizedString("Export to Xero", "");
				actionDescBody.StringValue = LocalizeManager.Instance.GetLocalizedString("Export the selected invoices/receipts to Xero." +
					" \nXero is a cloud accounting service offered by Xero Limited.", "");
			};

			xeroButton.OnClick += (sender, e) => {
				// Closing the Export window

				Window.SheetParent.EndSheet(Window);

				// Exporting to Xero

				sendToXeroAction();
			};

			xeroButton.OnMouseLeave += (sender, e) => {
				exportDescView.Hidden = true;
			};

			// QuickBooksボタンマウスボタン
			quickBooksButton.OnClick += (sender, e) => {
				// Closing the Export window
				Window.SheetParent.EndSheet(Window);
				// Sending to QuickBooks

				sendToQuickBooksAction();
			};

			quickBooksButton.OnMouseEnter += (sender, e) => {
				exportDescView.Hidden = false;
				actionDescTitle.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_TO_QB_TITLE", "");
				actionDescBody.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_TO_QB_DESC", "");
			};

			quickBooksButton.OnMouseLeave += (sender, e) => {
				exportDescView.Hidden = true;
			};

			// CSV出力ボタンマウスボタン
			csvButton.OnClick += (sender, e) => {
				// Closing the Export window
				Window.SheetParent.EndSheet(Window);
				// Exporting to CSV
				exportAsCSVAction();
			};

			csvButton.OnMouseEnter += (sender, e) => {
				exportDescView.Hidden = false;
				actionDescTitle.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_TO_CSV_TITLE", "");
				actionDescBody.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_TO_CSV_DESC", "");
			};

			csvButton.OnMouseLeave += (sender, e) => {
				exportDescView.Hidden = true;
			};

			// Quickenボタンマウスボタン
			quickenButton.OnClick += (sender, e) => {
				// Closing the Export window
				Window.SheetParent.EndSheet(Window);
				// Exporting to QIF
				exportAsQIFAction();
			};
			quickenButton.OnMouseEnter += (sender, e) => {
				exportDescView.Hidden = false;
				actionDescTitle.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_TO_QUICKEN_TITLE", "");
				actionDescBody.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_TO_QUICKEN_DESC", "");
			};
			quickenButton.OnMouseLeave += (sender, e) => {
				exportDescView.Hidden = true;
			};
			// Turbotaxボタンマウスボタン
			turbotaxButton.OnClick += (sender, e) => {
				// Closing the Export window
				Window.SheetParent.EndSheet(Window);
				// Exporting to TurboTax
				exportAsTAXAction();
            };

			turbotaxButton.OnMouseEnter += (sender, e) => {
				exportDescView.Hidden = false;
				actionDescTitle.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_TO_TURBOTAX_TITLE", "");
				actionDescBody.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_TO_TUROBTAX_DESC", "");
			};

			turbotaxButton.OnMouseLeave += (sender, e) => {
				exportDescView.Hidden = true;
			};


			// Export as Imageボタンマウスボタン
			exportAsImageButton.OnClick += (sender, e) => {
				// Closing the Export window
				Window.SheetParent.EndSheet(Window);
				// Exporting to PDFImage
				exportAsPDFAction();
			};

			exportAsImageButton.OnMouseEnter += (sender, e) => {

				exportDescView.Hidden = false;
				actionDescTitle.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_TO_IMAGE_TITLE", "");
				actionDescBody.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_TO_IMAGE_DESC", "");
			};

			exportAsImageButton.OnMouseLeave += (sender, e) => {
				exportDescView.Hidden = true;
			};

			// When licensed, all caution icons are hidden and their tooltips cleared. QuickBooks
			// stays enabled, while Quicken and TurboTax stay enabled only when HasInvoice is
			// false.
			if(ActivationStatus.IsAvailable)
			{
				quickBooksCautionView.Hidden = true;
				quickenCautionView.Hidden = true;
				turbotaxCautionView.Hidden = true;
				myOBCautionView.Hidden = true;
				xeroCautionView.Hidden = true;

				quickBooksCautionView.ToolTip = "";
				quickenCautionView.ToolTip = "";
				turbotaxCautionView.ToolTip = "";

				quickBooksButton.isEnabled = true;
				quickenButton.isEnabled = true;
				turbotaxButton.isEnabled = true;

				// With HasInvoice true, Quicken and TurboTax drop to 0.5 alpha and are disabled;
				// with false they are re-enabled without any change to alpha.
				if (HasInvoice)
				{
					quickenButton.AlphaValue = 0.5f;
					turbotaxButton.AlphaValue = 0.5f;
					quickenButton.isEnabled = false;
					turbotaxButton.isEnabled = false;
				}
				else
				{
					quickenButton.isEnabled = true;
					turbotaxButton.isEnabled = true;
				}
			}
			else 
			{
				// Without a license, AU and NZ disable only QuickBooks, give it the license
				// tooltip, and show the MYOB and Xero caution icons, leaving MYOB and Xero
				// themselves enabled. Other countries show cautions and tooltips on QuickBooks,
				// Quicken and TurboTax and disable all three.
				var currentCountryCode = NSLocale.CurrentLocale.CountryCode;

				if(currentCountryCode == "AU" || currentCountryCode == "NZ")
				{
					quickenCautionView.Hidden = true;
					turbotaxCautionView.Hidden = true;

					//QB CSVをオーストラリア・ニュージーランドでは使わないためquickbooksボタンを非活性にする。
					quickBooksButton.isEnabled = false;
					quickBooksCautionView.ToolTip = "WARNING_NEED_LICENSE_TOUSE".ToLocalize();

					//オーストラリア・ニュージーランドではmyobOBCautionViewを表示
					myOBCautionView.Hidden = false;
					xeroCautionView.Hidden = false;
				}
				else
				{
					quickBooksCautionView.Hidden = false;
					quickenCautionView.Hidden = false;
					turbotaxCautionView.Hidden = false;

					quickBooksCautionView.ToolTip = "WARNING_NEED_LICENSE_TOUSE".ToLocalize();
					quickenCautionView.ToolTip = "WARNING_NEED_LICENSE_TOUSE".ToLocalize();
					turbotaxCautionView.ToolTip = "WARNING_NEED_LICENSE_TOUSE".ToLocalize();

					quickBooksButton.isEnabled = false;
					quickenButton.isEnabled = false;
					turbotaxButton.isEnabled = false;
				}
			}
		}

		/// <summary>
		/// Hides the base Window with a typed version; the cast throws if the loaded window is not
		/// an ExportWindow.
		/// </summary>
		new public ExportWindow Window {
			get { return (ExportWindow)base.Window; }
		}

		/// <summary>
		/// The setter only stores the value for WindowDidLoad, while the getter reads the label
		/// itself, so a value set after loading is not shown and the getter keeps returning the
		/// label's text.
		/// </summary>
		public string SelectionStatusText {
			get { return selectionStatusText.StringValue; }
			set { selectionStatusTextValue = value; }
		}

		public bool CanSend {
			get { return canSend; }
			set { canSend = value; }
		}

		public bool HasInvoice {
			get { return hasInvoice; }
			set { hasInvoice = value; }
		}

		public override void WindowDidLoad ()
		{
			// Blank or whitespace-only text leaves the label with whatever text the nib gave it.
			if (!string.IsNullOrWhiteSpace (selectionStatusTextValue))
			{
				selectionStatusText.StringValue = selectionStatusTextValue;
			}

			Localize();
			base.WindowDidLoad ();
		}

		#region -----
		/// <summary>
		/// Back only closes the sheet; no export action runs.
		/// </summary>
		partial void backButtonTapped(Foundation.NSObject sender)
		{
			Window.SheetParent.EndSheet(Window);
		}

		void Localize()
		{
			// Each label is null-checked, so a label not connected in the loaded nib is skipped
			// instead of throwing.
			if(titleLabel != null)
				this.titleLabel.StringValue = "RECEIPT_EXPORT_TITLE".ToLocalize();

			if(descriptionLabel != null)
				this.descriptionLabel.StringValue = "RECEIPT_EXPORT_DESC".ToLocalize();

			if(backLabel != null)
				this.backLabel.StringValue = "RECEIPT_BACK".ToLocalize();

			// These keys match the hover panel texts for QuickBooks, CSV and image, so the labels
			// and the panel show the same wording.
			if(quickBooksTitleLabel != null)
				this.quickBooksTitleLabel.StringValue = "RECEIPT_EXPORT_TO_QB_TITLE".ToLocalize();
			if(quickBooksDescriptionLabel != null)
				this.quickBooksDescriptionLabel.StringValue = "RECEIPT_EXPORT_TO_QB_DESC".ToLocalize();

			if(csvTitleLabel != null)
				this.csvTitleLabel.StringValue = "RECEIPT_EXPORT_TO_CSV_TITLE".ToLocalize();
			if(csvDescriptionLabel != null)
				this.csvDescriptionLabel.StringValue = "RECEIPT_EXPORT_TO_CSV_DESC".ToLocalize();

			if(imageTitleLabel != null)
				this.imageTitleLabel.StringValue = "RECEIPT_EXPORT_TO_IMAGE_TITLE".ToLocalize();
			if(imageDescriptionLabel != null)
				this.imageDescriptionLabel.StringValue = "RECEIPT_EXPORT_TO_IMAGE_DESC".ToLocalize();
		}
		#endregion
	}
}
