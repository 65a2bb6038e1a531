/*
 * Controller for the language and currency settings pane. It fills an OCR-language popup and a
 * currency popup and preselects each from NSUserDefaults keys "defaultOcrLanguage" and
 * "defaultCurrency", with locale-based fallbacks. When the user picks an entry, the choice is
 * written back to those keys. A currency choice can also show or hide the Canadian tax columns in
 * the saved receipt-table column settings, depending on the receipts in dataBase. The currency
 * menu is built both in ViewDidLoad and whenever Currencies is set, so callers may assign the list
 * before or after the view loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using System.Runtime.Serialization.Json;
using ReceiptDB.Model;
using System.Collections;
using CoreServices;
using static ScanManagerReceipt.ReceiptTable.ReceiptTableUtility;

namespace ScanManagerReceipt
{
    [Register("LanguageSettingViewController")]
    public class LanguageSettingViewController : NSViewController
    {
        #region Constructors
        public LanguageSettingViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public LanguageSettingViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the nib named "LanguageSettingView" from the main bundle.
        /// </summary>
        public LanguageSettingViewController() : base("LanguageSettingView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        /// <summary>
        /// Member names are stored in defaults and parsed back with Enum.Parse, so renaming a
        /// member makes saved choices fail to parse; InitLanguages then falls back to en_US. The
        /// integer values double as popup item tags.
        /// </summary>
        public enum OCRLanguage
        {
            en_US,
            en_CA,
            en_AU,
            fr_CA
        }
        #endregion

        /// <summary>
        /// Optional. When it is null, SetCurrencyForUser acts as if no receipt is in CAD.
        /// </summary>
        public IDataBaseController dataBase;
        /// <summary>
        /// Starts at en_US, the enum's zero value; InitLanguages only sets the popup title from
        /// defaults and does not update this field.
        /// </summary>
        private OCRLanguage selectedOCRLanguage;
        public OCRLanguage SelectedOCRLanguage
        {
            get { return selectedOCRLanguage; }
            set { selectedOCRLanguage = value; }
        }
        /// <summary>
        /// The field initializer calls GetUserCurrency, imported statically from
        /// ReceiptTableUtility, when the controller is constructed and before any nib outlets
        /// exist.
        /// </summary>
        private string selectedCurrency = GetUserCurrency();
        public string SelectedCurrency
        {
            get { return selectedCurrency; }
            set { selectedCurrency = value; }
        }

        private IEnumerable<string> currencies;
        #region Outlets
        [Outlet]
        NSPopUpButton currencyPopupButton { get; set; }
        [Outlet]
        NSTextField defaultCurrencyLabel { get; set; }
        [Outlet]
        NSTextField languageCurrencySettingDesc { get; set; }
        [Outlet]
        NSTextField languageCurrencySettingLabel { get; set; }
        [Outlet]
        NSTextField ocrLangLabel { get; set; }
        [Outlet]
        NSPopUpButton ocrLanguagePopupButton { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (languageCurrencySettingLabel != null)
            {
                languageCurrencySettingLabel.Dispose();
                languageCurrencySettingLabel = null;
            }
            if (languageCurrencySettingDesc != null)
            {
                languageCurrencySettingDesc.Dispose();
                languageCurrencySettingDesc = null;
            }
            if (defaultCurrencyLabel != null)
            {
                defaultCurrencyLabel.Dispose();
                defaultCurrencyLabel = null;
            }
            if (ocrLangLabel != null)
            {
                ocrLangLabel.Dispose();
                ocrLangLabel = null;
            }
            if (currencyPopupButton != null)
            {
                currencyPopupButton.Dispose();
                currencyPopupButton = null;
            }
            if (ocrLanguagePopupButton != null)
            {
                ocrLanguagePopupButton.Dispose();
                ocrLanguagePopupButton = null;
            }
        }
        #endregion
        #region Actions
        [Action("currencySelected:")]
        void currencySelected(NSObject sender)
        {
            // The popup's Title is the selected item's title, which is the currency code string
            // added in InitCurrencies.
            selectedCurrency = ((NSPopUpButton)sender).Title;
            SetCurrencyForUser();
        }
        [Action("ocrLanguageSelected:")]
        void ocrLanguageSelected(NSObject sender)
        {
            // SelectedTag is the tag set in InitLanguages, equal to the enum value; for example,
            // tag 2 casts back to en_AU.
            selectedOCRLanguage = (OCRLanguage)((NSPopUpButton)sender).SelectedTag;
            SetLanguageForUser();
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            languageCurrencySettingLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_LANGUAGE_CURRENCY_SETTING", "");
            defaultCurrencyLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_DEFAULT_CURRENCY_SETTING", "");
            ocrLangLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_OCR_LANGUAGE", "");
        }
        /// <summary>
        /// Hides the base View to return the typed view. The cast throws if the nib's view is of
        /// another class.
        /// </summary>
        new public LanguageSettingView View
        {
            get
            {
                return (LanguageSettingView)base.View;
            }
        }

        public IEnumerable<string> Currencies {
            get { return currencies; }
            // The setter rebuilds the menu at once; if the outlets are not yet connected,
            // InitCurrencies returns early and ViewDidLoad builds the menu later.
            set {
                currencies = value;
                InitCurrencies();
           }
        }

        public override void ViewDidLoad()
        {
            InitLanguages();
            InitCurrencies();
        }

        /// <summary>
        /// The default branch is never reached for declared members, but it covers out-of-range
        /// casts, such as tag 7, by returning the en_US name.
        /// </summary>
        string GetLanguageName(OCRLanguage language)
        {
            switch (language)
            {
                case OCRLanguage.en_CA:
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_LANG_EN_CA", "");

                case OCRLanguage.en_US:
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_LANG_EN_US", "");


                case OCRLanguage.en_AU:
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_LANG_EN_AU", "");

                case OCRLanguage.fr_CA:
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_LANG_FR_CA", "");


                default:
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_LANG_EN_US", "");

            }
        }


        /// <summary>
        /// Returns a member name, not an enum value, so it can be fed to Enum.Parse in place of the
        /// stored string. For example, "en" with country "AU" gives "en_AU", "fr-CA" gives "fr_CA"
        /// in any country, and "fr" alone gives "en_US".
        /// </summary>
        string defaultOcrLanguage()
        {
            string languageCode = LocalizeManager.Instance.GetLocalizedString("ESLanguageCode", "");
            string countryCode = NSLocale.CurrentLocale.CountryCode;
            if (languageCode == "fr-CA")
            {
                return OCRLanguage.fr_CA.ToString();
            }
            else if (languageCode == "en")
            {
                if (countryCode == "CA")
                {
                    return OCRLanguage.en_CA.ToString();
                }
                else if (countryCode == "AU")
                {
                    return OCRLanguage.en_AU.ToString();
                }

                return OCRLanguage.en_US.ToString();
            }
            else
            {
                return OCRLanguage.en_US.ToString();
            }
        }

        void InitLanguages()
        {
            // Items are added in enum order, so each item's index equals its tag.
            NSMenu menu = new NSMenu();
            NSMenuItem item = new NSMenuItem();
            item.Tag = (int)OCRLanguage.en_US;
            item.Title = GetLanguageName(OCRLanguage.en_US);
            menu.AddItem(item);
            item = new NSMenuItem();
            item.Tag = (int)OCRLanguage.en_CA;
            item.Title = GetLanguageName(OCRLanguage.en_CA);

            menu.AddItem(item);
            item = new NSMenuItem();
            item.Tag = (int)OCRLanguage.en_AU;
            item.Title = GetLanguageName(OCRLanguage.en_AU);
            menu.AddItem(item);

            item = new NSMenuItem();
            item.Tag = (int)OCRLanguage.fr_CA;
            item.Title = GetLanguageName(OCRLanguage.fr_CA);
            menu.AddItem(item);
            ocrLanguagePopupButton.Menu = menu;
            try
            {
                var defaults = NSUserDefaults.StandardUserDefaults;
                // The stored name wins, and the locale-based default is used only when the key is
                // absent. Enum.Parse throws on an unknown name, which the catch below handles.
                var language = (OCRLanguage)Enum.Parse(typeof(OCRLanguage), defaults.StringForKey("defaultOcrLanguage") ?? defaultOcrLanguage());
                // Chooses the entry by its displayed, localized name rather than by its tag.
                ocrLanguagePopupButton.Title = GetLanguageName(language);
            }
            catch(Exception e)
            {
                ocrLanguagePopupButton.Title = GetLanguageName(OCRLanguage.en_US);
            }
        }

        void InitCurrencies() {
            // Guards against Currencies being set before the nib has connected the outlet.
            if (currencyPopupButton == null) return;
            NSMenu menu = new NSMenu();
            // Until Currencies is set the menu stays empty; the setter rebuilds it.
            foreach (var currency in Currencies ?? Enumerable.Empty<string>())
            {
                menu.AddItem(new NSMenuItem { Title = currency });
            }
            currencyPopupButton.Menu = menu;
            try
            {
                var defaults = NSUserDefaults.StandardUserDefaults;
                // Uses the saved currency if there is one, else GetUserCurrency. Any exception is
                // swallowed, and the popup keeps whatever it showed.
                currencyPopupButton.Title = defaults.StringForKey("defaultCurrency") ?? GetUserCurrency();

            }
            catch (Exception e) 
            {
            }
        }

        /// <summary>
        /// Loads the column settings, flips IsVisible on the five tax columns found by identifier,
        /// skips any that are missing, and saves the whole list back.
        /// </summary>
        void SetCanadaTaxVisible(bool isVisible)
        {
            var columnSettings = LoadColumnSettings();
            var pstColumn = columnSettings.FirstOrDefault(t => t.Identifier == "pstCol");
            if (pstColumn != null) pstColumn.IsVisible = isVisible;
            var qstColumn = columnSettings.FirstOrDefault(t => t.Identifier == "qstCol");
            if (qstColumn != null) qstColumn.IsVisible = isVisible;
            var gstColumn = columnSettings.FirstOrDefault(t => t.Identifier == "gstCol");
            if (gstColumn != null) gstColumn.IsVisible = isVisible;
            var hstColumn = columnSettings.FirstOrDefault(t => t.Identifier == "hstCol");
            if (hstColumn != null) hstColumn.IsVisible = isVisible;
            var otherColumn = columnSettings.FirstOrDefault(t => t.Identifier == "otherCol");
            if (otherColumn != null) otherColumn.IsVisible = isVisible;
            SaveSettings(columnSettings);
        }

        void SetCurrencyForUser()
        {
            var defaults = NSUserDefaults.StandardUserDefaults;
            defaults.SetString(selectedCurrency, "defaultCurrency");
            // For USD or AUD, the Canadian columns are hidden only if no receipt is in CAD; a
            // single CAD receipt among many leaves them as they were. Other currencies, such as
            // EUR, leave the columns untouched.
            if (selectedCurrency == "USD" || selectedCurrency == "AUD")
            {
                bool isContainsCAD = false;
                if(dataBase != null)
                {
                    foreach (ReceiptInfo receiptInfo in dataBase.DataBase.Receipts())
                    {
                        if (receiptInfo.Currency == "CAD")
                        {
                            isContainsCAD = true;
                        }
                    }
                }
                
                if (!isContainsCAD) SetCanadaTaxVisible(false);
            }
            // CAD always shows the Canadian tax columns.
            if (selectedCurrency == "CAD") SetCanadaTaxVisible(true);
            defaults.Synchronize();
        }

        void SetLanguageForUser()
        {
            var defaults = NSUserDefaults.StandardUserDefaults;
            // Stores the enum name, for example "fr_CA", which InitLanguages parses back on the
            // next load.
            defaults.SetString(selectedOCRLanguage.ToString(),"defaultOcrLanguage");
            defaults.Synchronize();
        }
    }
}
