/*
 * Saves and restores the receipt table's column layout in NSUserDefaults under "tableColumns", and
 * picks the user's currency, which decides whether the Canadian tax columns start visible. Headers
 * fixes the set of columns and their default order. SaveDefaultColumn writes a fresh layout and
 * SaveSettings writes the current one. LoadColumnSettings reads the layout back and fills any gaps
 * with defaults. DatabaseExtensions lists currencies with the three built-in codes first.
 */
using System;
using Foundation;
using AppKit;
using System.Globalization;
using System.Collections.Generic;
using ReceiptDB.Model;
using System.Linq;
using System.Collections;
using System.Threading;

namespace ScanManagerReceipt.ReceiptTable
{
    static class ReceiptTableUtility
    {
        /// <summary>
        /// Every column identifier the table knows. A column's index in this array is its default
        /// Order, and LoadColumnSettings reads back only these identifiers.
        /// </summary>
        static public readonly string[] Headers = new string[]
        {
			"statusCol", // Check, Search Status
			"sendCol", // Send
			"documentTypeCol", // Document Type
			"dateAddedCol", // Data Added
			"dateCol", // Date
			"vendorCol", // Vendor
			"salesTaxCol", // Sales Tax
			"invoiceNoCol", // Invoice No
            "termsCol", // Terms
			"dueDateCol", // Due Date
			"currencyCol", // Currency
			"totalCol", // Total
			"taxCol",	// Tax
            "gstCol",	// GST
			"hstCol",	// HST
			"pstCol", 	// PST
			"qstCol",	// QST
			"otherCol", // Other
			"tipCol", // Tip
			"typeCol", // Type
			"taxTypeCol", // TaxType
			"classificationCol", // Classification
            "subClassificationCol", // SubClassification
			"descriptionCol", // Description
			"paymentMethodCol", // Payment Method
			"payAccountCol", // PayAccount
			"cardTypeCol", // Card Type
			"cardNumberCol", // Card Number
			"dateModifiedCol", // Date Modified
			"commentCol" // Comment
        };

        /// <summary>
        /// Wraps a named image in a text attachment so it can be shown as attributed text.
        /// </summary>
        public static NSAttributedString GetAttributedStringFromImage(string imageNamed)
        {
            var attachment = new NSTextAttachment();
            attachment.AttachmentCell.Image = NSImage.ImageNamed(imageNamed);
            return NSAttributedString.FromAttachment(attachment);
        }

        /// <summary>
        /// The region comes from the UI culture's LCID. RegionInfo throws ArgumentException for
        /// cultures without a region, and GetUserCurrency catches it.
        /// </summary>
        private static bool IsOSSettingCanadaCurrencty()
        {
            return new RegionInfo(Thread.CurrentThread.CurrentUICulture.LCID).ISOCurrencySymbol.ToString() == "CAD";
        }

        private static bool IsOSSettingAuCurrencty()
        {
            return new RegionInfo(Thread.CurrentThread.CurrentUICulture.LCID).ISOCurrencySymbol.ToString() == "AUD";
        }

        /// <summary>
        /// Preference order: the stored "defaultCurrency" first, then CAD or AUD from the OS
        /// region, otherwise "USD". For example, a Canadian region with no stored value gives
        /// "CAD".
        /// </summary>
        public static string GetUserCurrency()
        {
            try
            {
                var currency = NSUserDefaults.StandardUserDefaults.StringForKey("defaultCurrency");
                if (currency != null)
                    return currency;
            }
            catch (Exception e)
            {
            }
            try
            {
                if (IsOSSettingCanadaCurrencty())
                    return "CAD";
                else if (IsOSSettingAuCurrencty())
                    return "AUD";
            }
            catch (ArgumentException)
            {
            }
            return "USD";
        }

        /// <summary>
        /// The PST, GST, HST, QST and Other columns start visible only for CAD users; every other
        /// column starts visible.
        /// </summary>
        public static bool IsColumnVisibleInDefault(string itemID)
        {
            if (itemID == "pstCol"
                || itemID == "gstCol"
                || itemID == "hstCol"
                || itemID == "qstCol"
                || itemID == "otherCol")
            {
                return GetUserCurrency() == "CAD";
            }
            return true;
        }

        /// <summary>
        /// Builds one item per header in Headers order. The stored order goes into Order and is not
        /// applied to the list. A column with no stored entry is visible, takes its index as Order,
        /// and gets width 10 for the status and send columns or 50 otherwise. For example,
        /// "dateAddedCol" with no entry gives Order 3 and width 50.
        /// </summary>
        public static IEnumerable<ReceiptTableColumnItem> LoadColumnSettings()
        {
            var ret = new List<ReceiptTableColumnItem>();
            NSObject col = NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("tableColumns"));

            int defaultOrder = 0;
            foreach (var item in Headers)
            {
                var colDict = (NSDictionary)col.ValueForKey(new NSString(item));

                // SetColDict stores visibility as "True" or "False", and bool.Parse accepts either
                // case.
                var isVisible = bool.Parse(((NSString)colDict?.ValueForKey(new NSString("IsVisible")) ?? "true").ToString());
                var order = int.Parse(((NSString)colDict?.ValueForKey(new NSString("Order")) ?? defaultOrder.ToString()).ToString());
                var width = GetWidth(colDict, (item == "statusCol" || item == "sendCol") ? 10 : 50);
                var newItem = new ReceiptTableColumnItem() { Identifier = item, IsVisible = isVisible, Order = order, Width = width };

                ret.Add(newItem);
                defaultOrder += 1;
            }
            return ret;
        }

        /// <summary>
        /// Any failure, such as a null column dictionary or a non-numeric value, keeps the default.
        /// Parsing is culture-invariant to match how SetColDict writes the width.
        /// </summary>
        private static float GetWidth(NSDictionary col, float defaultWidth = 50f)
        {
            var width = defaultWidth;
            try
            {
                float parsedWidth;
                if (float.TryParse(
                    (NSString)col.ValueForKey(new NSString("Width")),
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out parsedWidth
                ))
                    width = parsedWidth;
            }
            catch (Exception e)
            {

            }
            return width;
        }

        /// <summary>
        /// Writes every header in default order with default visibility and no widths, so the next
        /// load falls back to the default widths.
        /// </summary>
        public static void SaveDefaultColumn()
        {
            var dict = new NSMutableDictionary();
            var order = 0;

            foreach (var item in Headers)
                SetColDict(dict, item, order++, IsColumnVisibleInDefault(item));

            var settings = NSUserDefaults.StandardUserDefaults;
            settings.SetValueForKey(dict, new NSString("tableColumns"));
            settings.Synchronize();
        }

        /// <summary>
        /// All values are stored as strings. A width of zero or less is left out, so the loader
        /// uses its default.
        /// </summary>
        static void SetColDict(NSDictionary columnsDict, string id, int order, bool isVisible, float width = 0)
        {
            var colDict = new NSMutableDictionary();
            colDict.SetValueForKey(new NSString(isVisible.ToString()), new NSString("IsVisible"));
            colDict.SetValueForKey(new NSString(order.ToString(CultureInfo.InvariantCulture)), new NSString("Order"));

            if (width > 0)
                colDict.SetValueForKey(new NSString(width.ToString(CultureInfo.InvariantCulture)), new NSString("Width"));
            columnsDict.SetValueForKey(colDict, new NSString(id));
        }

        /// <summary>
        /// Replaces the whole stored layout. Columns missing from the given items lose their
        /// entries and load with defaults.
        /// </summary>
        internal static void SaveSettings(IEnumerable<ReceiptTableColumnItem> settings)
        {
            var dict = new NSMutableDictionary();

            foreach (var setting in settings)
                SetColDict(dict, setting.Identifier, setting.Order, setting.IsVisible, setting.Width);
            
            var savedSettings = NSUserDefaults.StandardUserDefaults;
            savedSettings.SetValueForKey(dict, new NSString("tableColumns"));
            savedSettings.Synchronize();
        }
    }

	static class DatabaseExtensions
	{
        /// <summary>
        /// Yields USD, CAD and AUD first, then the database currencies, skipping blank values and
        /// any case-insensitive repeat of those three. The database is queried only once
        /// enumeration goes past AUD.
        /// </summary>
        public static IEnumerable<string> GetCurrencies(this IDataBaseController database)
        {
            yield return "USD";
            yield return "CAD";
            yield return "AUD";
            foreach (var info in database.DataBase.Currencies(true))
            {
                if (string.IsNullOrWhiteSpace(info.Value)
	                || String.Compare(info.Value, "USD", StringComparison.OrdinalIgnoreCase) == 0
	                || String.Compare(info.Value, "CAD", StringComparison.OrdinalIgnoreCase) == 0
	                || String.Compare(info.Value, "AUD", StringComparison.OrdinalIgnoreCase) == 0)
                    continue;
                yield return info.Value;
            }
        }		
	}
}
