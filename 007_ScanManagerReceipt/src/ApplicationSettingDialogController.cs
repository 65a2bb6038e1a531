/*
 * Drives a settings sheet whose left column of buttons swaps child view controllers into
 * detailViewBox, highlighting the chosen button and resetting every other one. The child
 * controllers are created together with the dialog. The database passed to the constructor reaches
 * only langCtrl and qif. When the nib wakes, langCtrl receives Currencies and the user currency.
 * AwakeFromNib also lays out the buttons by locale country, sets their titles, opens the column
 * page first and relays database-updated events from the collection page. Closing saves the column
 * settings and then ends the sheet on its parent window.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using ReceiptDB;
using ScanManagerReceipt.ReceiptTable;
using TfxUtility;

namespace ScanManagerReceipt
{
    public partial class ApplicationSettingDialogController : NSWindowController
    {
        /// <summary>
        /// Child page controllers are built once per dialog instance and reused. Each page button
        /// puts the matching controller's View into detailViewBox, so returning to a page shows the
        /// same view instance again.
        /// </summary>
        private ManageCollectionSettingViewController mngCollectionCtrl = new ManageCollectionSettingViewController();
        private ManageColumnSettingViewController mngColumnCtrl = new ManageColumnSettingViewController();
        private LanguageSettingViewController langCtrl = new LanguageSettingViewController();
        private ApplicationSetting.ManageLicenseViewController licCtrl =
            new ApplicationSetting.ManageLicenseViewController();
        private ApplicationSetting.QuickenViewController qif = 
            new ApplicationSetting.QuickenViewController();
        private ApplicationSetting.QBViewController quickbooks =
            new ApplicationSetting.QBViewController();
        private ApplicationSetting.XeroViewController xero =
            new ApplicationSetting.XeroViewController();
        private ApplicationSetting.MYOBViewController myob =
            new ApplicationSetting.MYOBViewController();
        /// <summary>
        /// Raised when the collection page reports a completed import. AwakeFromNib wires the relay
        /// and passes this dialog as the sender, not the child controller.
        /// </summary>
        public event EventHandler OnDataBaseUpdated;
        /// <summary>
        /// The Active pair styles the highlighted page button. The Inactive pair is applied by the
        /// ToUnSelected helpers to every other button.
        /// </summary>
        private readonly NSColor ActiveCaptionColor = NSColor.FromRgb(1f, 1f, 1f);
        private readonly NSColor ActiveBgColor = NSColor.FromRgb(0.12941177f, 0.3529412f, 0.68235296f);
        private readonly NSColor InactiveCaptionColor = NSColor.FromRgb(0f, 0f, 0f);
        private readonly NSColor InactiveBgColor = NSColor.FromRgb(0.96862745f, 0.96862745f, 0.96862745f);

        /// <summary>
        /// Runtime constructor for an existing native object. It assigns no database to any child
        /// controller.
        /// </summary>
        public ApplicationSettingDialogController (IntPtr handle) : base (handle)
		{
		}

        [Export("initWithCoder:")]
        public ApplicationSettingDialogController(NSCoder coder)
            : base(coder)
        {
        }

        /// <summary>
        /// Loads the ApplicationSettingDialog nib. Only langCtrl and qif are given the database;
        /// the other child controllers keep the state they were created with.
        /// </summary>
        public ApplicationSettingDialogController(IDataBaseController dataBase)
            : base("ApplicationSettingDialog")
        {
            langCtrl.dataBase = dataBase;
            qif.dataBase = dataBase;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // For AU or NZ the license button and its icon are hidden, myob and xero are shown,
            // and the visible buttons and icons are moved to fixed origins. Each icon sits just
            // above its button; for example, QBButton is at y 292 and QBIcon at y 319. For any
            // other country myob and xero are hidden and the nib layout is kept.
            var country = NSLocale.CurrentLocale.CountryCode;
            if ("AU" == country || "NZ" == country)
            {
                upgradeFunctionButton.Hidden = true;
                upgradeIcon.Hidden = true;
                myoBImage.Hidden = false;
                myOBButton.Hidden = false;
                xeroImage.Hidden = false;
                xeroButton.Hidden = false;
                QuickenCollaboration.SetFrameOrigin(new CGPoint(0, 106));
                QuickenIcon.SetFrameOrigin(new CGPoint(20, 134));
                manageReceiptCollectionButton.SetFrameOrigin(new CGPoint(0, 13));
                manageReceiptIcon.SetFrameOrigin(new CGPoint(20, 43));
                QBButton.SetFrameOrigin(new CGPoint(0, 292));
                QBIcon.SetFrameOrigin(new CGPoint(18, 319));
                myOBButton.SetFrameOrigin(new CGPoint(0, 385));
                myoBImage.SetFrameOrigin(new CGPoint(5, 415));
                xeroButton.SetFrameOrigin(new CGPoint(0, 199));
                xeroImage.SetFrameOrigin(new CGPoint(5, 220));
            }
            else
            {
                myoBImage.Hidden = true;
                myOBButton.Hidden = true;
                xeroImage.Hidden = true;
                xeroButton.Hidden = true;
            }

            // Titles come from localization keys. An empty string is passed as the second argument
            // to GetLocalizedString.
            languageCurrencySettingButton.Title =
                LocalizeManager.Instance.GetLocalizedString("RECEIPT_LANGUAGE_CURRENCY_SETTING", "");
            manageDisplayColumnButton.Title =
                LocalizeManager.Instance.GetLocalizedString("RECEIPT_MANAGE_DISPLAY_COLUMS", "");
            manageReceiptCollectionButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MANAGE_RECEIPT_COLLECTION", "");
            QBButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_QUICKBOOKS_SETTING", "");
            upgradeFunctionButton.Title = "CONFIG_LICENSE_MANAGEMENT".ToLocalize();
            QuickenCollaboration.Title = "MANAGEMENT_ITEM".ToLocalize();
            closeButton.Title = "RECEIPT_CLOSE".ToLocalize();
            // Currencies is copied into langCtrl only here, so the caller must set it before the
            // window loads. Assigning it after that does not reach the language page.
            langCtrl.Currencies = Currencies;
            // Shows the column page as the starting page and highlights its button, so the sheet
            // never opens with an empty detail box.
            manageColumnButtonTapped(this);
            langCtrl.SelectedCurrency = ReceiptTableUtility.GetUserCurrency();
            // Forwards the collection page's event to this dialog's subscribers. A
            // null-conditional call means nothing happens when no one subscribed.
            mngCollectionCtrl.OnDataBaseUpdated += (s, e) => OnDataBaseUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Casts the base window to the nib's window class. This assumes the nib's window really is
        /// an ApplicationSettingDialog.
        /// </summary>
        public new ApplicationSettingDialog Window
        {
            get { return (ApplicationSettingDialog)base.Window; }
        }

        /// <summary>
        /// Does the same steps as the close button. Column settings are saved first, so edits on
        /// that page are kept even when another page is showing. SheetParent is dereferenced, so
        /// the window must have been presented as a sheet.
        /// </summary>
        public void CloseSheet()
        {
            mngColumnCtrl.SaveSettings();
            Window.SheetParent.EndSheet(Window);
        }

        private enum ReceiptOcrLanguage
        {
            en_US,
            en_CA,
            en_AU,
            fr_CA,
        }

        /// <summary>
        /// Reads defaultOcrLanguage from the standard user defaults. A missing key gives null,
        /// which matches no case. Unknown values and exceptions also fall through to en_US. For
        /// example, a stored "fr_CA" returns fr_CA, while a stored "fr_FR" returns en_US.
        /// </summary>
        private ReceiptOcrLanguage GetUserOcrLanguage()
        {
            try
            {
                var lang = NSUserDefaults.StandardUserDefaults.StringForKey("defaultOcrLanguage");
                switch (lang)
                {
                    case "en_US": return ReceiptOcrLanguage.en_US;
                    case "en_CA": return ReceiptOcrLanguage.en_CA;
                    case "fr_CA": return ReceiptOcrLanguage.fr_CA;
                    case "en_AU": return ReceiptOcrLanguage.en_AU;
                }
            }
            catch (Exception ex) { }

            return ReceiptOcrLanguage.en_US;
        }

        #region Button Controller

        /// <summary>
        /// Saves column settings before ending the sheet. Ending it first would drop unsaved column
        /// edits.
        /// </summary>
        partial void closeButtonTapped(NSObject sender)
        {
            mngColumnCtrl.SaveSettings();
            Window.SheetParent.EndSheet(Window);
        }

        /// <summary>
        /// Each page handler follows one pattern: show its page, highlight its own button, reset
        /// the other seven. Adding a page means adding its UnSelected call to every handler;
        /// otherwise its button stays highlighted after the user leaves it.
        /// </summary>
        partial void languageSettingButtonTapped(NSObject sender)
        {
            detailViewBox.ContentView = langCtrl.View;
            ChangeLangSetingsButtonToSelected();
            ChangeManageDisplayButtonToUnSelected();
            ChangeManageReceiptCollectionButtonToUnSelecte();
            ChangeLicSettingButtonToUnSelected();
            ChangeqifSettingButtonToUnSelected();
            ChangeQBButtonToUnSelected();
            ChangeMyOBButtonToUnSelected();
            ChangeXeroButtonToUnSelected();
        }

        /// <summary>
        /// Also called from AwakeFromNib with the controller as sender, which makes this the
        /// default page.
        /// </summary>
        partial void manageColumnButtonTapped(NSObject sender)
        {
            detailViewBox.ContentView = mngColumnCtrl.View;
            ChangeManageDisplayButtonToSelected();
            ChangeManageReceiptCollectionButtonToUnSelecte();
            ChangeLangSetingsButtonToUnSelected();
            ChangeLicSettingButtonToUnSelected();
            ChangeqifSettingButtonToUnSelected();
            ChangeQBButtonToUnSelected();
            ChangeMyOBButtonToUnSelected();
            ChangeXeroButtonToUnSelected();
        }

        /// <summary>
        /// The collection button is reset and then highlighted, so it ends in the highlighted
        /// state.
        /// </summary>
        partial void manageReceiptButtonTapped(NSObject sender)
        {
            detailViewBox.ContentView = mngCollectionCtrl.View;
            ChangeManageReceiptCollectionButtonToUnSelecte();
            ChangeManageReceiptCollectionButtonToSelected();
            ChangeLangSetingsButtonToUnSelected();
            ChangeLicSettingButtonToUnSelected();
            ChangeqifSettingButtonToUnSelected();
            ChangeManageDisplayButtonToUnSelected();
            ChangeQBButtonToUnSelected();
            ChangeMyOBButtonToUnSelected();
            ChangeXeroButtonToUnSelected();
        }

        /// <summary>
        /// This button is visible only in AU or NZ, but the other handlers still reset it in every
        /// locale.
        /// </summary>
        partial void myObButtonTapped(NSObject sender)
        {
            detailViewBox.ContentView = myob.View;
            ChangeQBButtonToUnSelected();
            ChangeManageDisplayButtonToUnSelected();
            ChangeManageReceiptCollectionButtonToUnSelecte();
            ChangeLicSettingButtonToUnSelected();
            ChangeqifSettingButtonToUnSelected();
            ChangeLangSetingsButtonToUnSelected();
            ChangeXeroButtonToUnSelected();
            ChangeMyOBButtonToSelected();
        }

        partial void QBButtonTapped(NSObject sender)
        {
            detailViewBox.ContentView = quickbooks.View;
            ChangeQBSettingButtonToSelected();
            ChangeManageDisplayButtonToUnSelected();
            ChangeManageReceiptCollectionButtonToUnSelecte();
            ChangeLicSettingButtonToUnSelected();
            ChangeqifSettingButtonToUnSelected();
            ChangeLangSetingsButtonToUnSelected();
            ChangeMyOBButtonToUnSelected();
            ChangeXeroButtonToUnSelected();
        }

        partial void QuickenButtonTapped(NSObject sender)
        {
            detailViewBox.ContentView = qif.View;
            ChangeqifSettingButtonToSelected();
            ChangeManageDisplayButtonToUnSelected();
            ChangeManageReceiptCollectionButtonToUnSelecte();
            ChangeLicSettingButtonToUnSelected();
            ChangeLangSetingsButtonToUnSelected();
            ChangeQBButtonToUnSelected();
            ChangeMyOBButtonToUnSelected();
            ChangeXeroButtonToUnSelected();
        }

        /// <summary>
        /// Shows the license page. Its button is hidden for AU or NZ, so there this page is
        /// reachable only through code.
        /// </summary>
        partial void upgradeFunctionButtonTapped(NSObject sender)
        {
            detailViewBox.ContentView = licCtrl.View;
            ChangeLangSetingsButtonToUnSelected();
            ChangeManageDisplayButtonToUnSelected();
            ChangeManageReceiptCollectionButtonToUnSelecte();
            ChangeLicSettingButtonToSelected();
            ChangeqifSettingButtonToUnSelected();
            ChangeQBButtonToUnSelected();
            ChangeMyOBButtonToUnSelected();
            ChangeXeroButtonToUnSelected();
        }

        partial void xeroButtonTapped(NSObject sender)
        {
            detailViewBox.ContentView = xero.View;
            ChangeQBButtonToUnSelected();
            ChangeManageDisplayButtonToUnSelected();
            ChangeManageReceiptCollectionButtonToUnSelecte();
            ChangeLicSettingButtonToUnSelected();
            ChangeqifSettingButtonToUnSelected();
            ChangeLangSetingsButtonToUnSelected();
            ChangeXeroButtonToSelected();
            ChangeMyOBButtonToUnSelected();
        }
        #endregion

        #region Button State Changer

        /// <summary>
        /// Selected and unselected helpers set the title color, background color and icon image
        /// together. Most buttons switch between two image names.
        /// </summary>
        private void ChangeManageReceiptCollectionButtonToSelected()
        {
            manageReceiptCollectionButton.TitleColor = ActiveCaptionColor;
            manageReceiptCollectionButton.BackgroundColor = ActiveBgColor;
            manageReceiptIcon.Image = NSImage.ImageNamed("database_backup_psh");
        }

        private void ChangeManageReceiptCollectionButtonToUnSelecte()
        {
            manageReceiptCollectionButton.TitleColor = InactiveCaptionColor;
            manageReceiptCollectionButton.BackgroundColor = InactiveBgColor;
            manageReceiptIcon.Image = NSImage.ImageNamed("database_backup");
        }

        private void ChangeManageDisplayButtonToSelected()
        {
            manageDisplayColumnButton.TitleColor = ActiveCaptionColor;
            manageDisplayColumnButton.BackgroundColor = ActiveBgColor;
            manageDisplayIcon.Image = NSImage.ImageNamed("btn_Rec_settings_columns_hi");
        }

        private void ChangeManageDisplayButtonToUnSelected()
        {
            manageDisplayColumnButton.TitleColor = InactiveCaptionColor;
            manageDisplayColumnButton.BackgroundColor = InactiveBgColor;
            manageDisplayIcon.Image = NSImage.ImageNamed("btn_Rec_settings_columns_bk");
        }

        /// <summary>
        /// Uses the same image name as ChangeQBSettingButtonToSelected, so the QuickBooks icon does
        /// not change between states; only the colors do.
        /// </summary>
        private void ChangeQBButtonToUnSelected()
        {
            QBButton.TitleColor = InactiveCaptionColor;
            QBButton.BackgroundColor = InactiveBgColor;
            QBIcon.Image = NSImage.ImageNamed("icn_menu_quiqbooks");
        }

        private void ChangeLangSetingsButtonToSelected()
        {
            languageCurrencySettingButton.TitleColor = ActiveCaptionColor;
            languageCurrencySettingButton.BackgroundColor = ActiveBgColor;
            languageIcon.Image = NSImage.ImageNamed("btn_Rec_settings_Lang_hi");
        }

        private void ChangeLangSetingsButtonToUnSelected()
        {
            languageCurrencySettingButton.TitleColor = InactiveCaptionColor;
            languageCurrencySettingButton.BackgroundColor = InactiveBgColor;
            languageIcon.Image = NSImage.ImageNamed("btn_Rec_settings_Lang_bk");
        }

        private void ChangeLicSettingButtonToSelected()
        {
            upgradeFunctionButton.TitleColor = ActiveCaptionColor;
            upgradeFunctionButton.BackgroundColor = ActiveBgColor;
            upgradeIcon.Image = NSImage.ImageNamed("btn_Rec_settings_Upgrade_hi");
        }

        private void ChangeLicSettingButtonToUnSelected()
        {
            upgradeFunctionButton.TitleColor = InactiveCaptionColor;
            upgradeFunctionButton.BackgroundColor = InactiveBgColor;
            upgradeIcon.Image = NSImage.ImageNamed("btn_Rec_settings_Upgrade_bk");
        }

        private void ChangeqifSettingButtonToSelected()
        {
            QuickenCollaboration.TitleColor = ActiveCaptionColor;
            QuickenCollaboration.BackgroundColor = ActiveBgColor;
            QuickenIcon.Image = NSImage.ImageNamed("btn_Rec_settings_classification_hi");
        }


        /// <summary>
        /// Highlights the QB button with the Active colors. The icon is the one named in the
        /// unselected helper.
        /// </summary>
        private void ChangeQBSettingButtonToSelected()
        {
            QBButton.TitleColor = ActiveCaptionColor;
            QBButton.BackgroundColor = ActiveBgColor;
            QBIcon.Image = NSImage.ImageNamed("icn_menu_quiqbooks");
        }


        private void ChangeqifSettingButtonToUnSelected()
        {
            QuickenCollaboration.TitleColor = InactiveCaptionColor;
            QuickenCollaboration.BackgroundColor = InactiveBgColor;
            QuickenIcon.Image = NSImage.ImageNamed("btn_Rec_settings_classification_bk");
        }

        /// <summary>
        /// Xero and MYOB use one image name for both states, so only the title and background
        /// colors show the selection.
        /// </summary>
        private void ChangeXeroButtonToSelected()
        {
            xeroButton.TitleColor = ActiveCaptionColor;
            xeroButton.BackgroundColor = ActiveBgColor;
            xeroImage.Image = NSImage.ImageNamed("settings_xero");
        }

        private void ChangeXeroButtonToUnSelected()
        {
            xeroButton.TitleColor = InactiveCaptionColor;
            xeroButton.BackgroundColor = InactiveBgColor;
            xeroImage.Image = NSImage.ImageNamed("settings_xero");
        }

        private void ChangeMyOBButtonToSelected()
        {
            myOBButton.TitleColor = ActiveCaptionColor;
            myOBButton.BackgroundColor = ActiveBgColor;
            myoBImage.Image = NSImage.ImageNamed("settings_myob");
        }

        private void ChangeMyOBButtonToUnSelected()
        {
            myOBButton.TitleColor = InactiveCaptionColor;
            myOBButton.BackgroundColor = InactiveBgColor;
            myoBImage.Image = NSImage.ImageNamed("settings_myob");
        }

        #endregion

        /// <summary>
        /// List handed to the language page in AwakeFromNib. Changes made after the nib wakes do
        /// not reach langCtrl.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> Currencies { get; set; }
    }
}
