/*
 * Serves localized UI text from one strings table, chosen and parsed the first time Instance is
 * read. The table is never reloaded, so a later change of UI culture has no effect. FindTable
 * picks the file, and LoadStrings parses it with SkipSpace and ReadQuoted, which share one
 * advancing position; GetLocalizedString looks keys up in the result. The tax-type and
 * expense-type texts are built on GetLocalizedString. Tax categories other than 0 to 2 are looked
 * up in the bundle's CategoryInformation.txt through TaxCategoryUtility, which is loaded on first
 * need.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Foundation;
using ReceiptDB.Model;
using TfxUtility;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Localized UI strings, read once from the bundle's &lt;language&gt;.lproj/Localizable.strings
    /// ("KEY" = "text"; lines). The UI culture picks the table (fr-CA, then fr, then en). A key
    /// missing from the table comes back as the key itself.
    /// </summary>
    public class LocalizeManager
    {
        static readonly object lockObj = new object();
        static LocalizeManager instance;

        readonly Dictionary<string, string> strings;
        TaxCategoryUtility taxCategories;

        LocalizeManager()
        {
            strings = LoadStrings(FindTable());
        }

        public static LocalizeManager Instance
        {
            get
            {
                // The lock is taken on every read, not only the first, so two threads reading
                // Instance together never build two managers.
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new LocalizeManager();
                    }
                    return instance;
                }
            }
        }

        public string GetLocalizedString(string key, string comment = "")
        {
            // A null key gives an empty string instead of reaching TryGetValue, which throws on a
            // null key. The comment argument is never read.
            if (key == null)
            {
                return string.Empty;
            }
            string value;
            return strings.TryGetValue(key, out value) ? value : key;
        }

        /// <summary>
        /// 0 is blank, 1 deductible, 2 not deductible; any other value is a TurboTax category id
        /// shown as "schedule-category", as TaxTypePopUpButton titles it.
        /// </summary>
        public NSString GetTaxTypeString(int taxCategory)
        {
            return new NSString(TaxTypeText(taxCategory));
        }

        string TaxTypeText(int taxCategory)
        {
            switch (taxCategory)
            {
                case 0:
                    return string.Empty;
                case 1:
                    // These keys are looked up as spelt, DEDUCATABLE included, so the strings
                    // files must use the same spelling.
                    return GetLocalizedString("RECEIPT_DEDUCATABLE", "");
                case 2:
                    return GetLocalizedString("RECEIPT_NOT_DEDUCATABLE", "");
            }

            try
            {
                // Created on the first category id outside 0 to 2. If the constructor throws, the
                // catch returns an empty string and the field stays null, so the next call tries
                // again.
                if (taxCategories == null)
                {
                    taxCategories = new TaxCategoryUtility(Path.Combine(NSBundle.MainBundle.ResourcePath, "CategoryInformation.txt"));
                }
                var schedule = taxCategories.GetScheduleFromID(taxCategory);
                var category = taxCategories.GetCategoryFromID(taxCategory);
                // Returns empty rather than a bare "-" when neither lookup knows the id. With only
                // one part found the dash stays, as in "A-" for schedule "A" and no category.
                if (string.IsNullOrEmpty(schedule) && string.IsNullOrEmpty(category))
                {
                    return string.Empty;
                }
                return schedule + "-" + category;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public NSString GetExpenseTypeString(ExpenseType type)
        {
            return new NSString(ExpenseTypeText(type));
        }

        string ExpenseTypeText(ExpenseType type)
        {
            switch (type)
            {
                case ExpenseType.Personal:
                    return GetLocalizedString("RECEIPT_PERSONAL", "");
                case ExpenseType.Business:
                    return GetLocalizedString("RECEIPT_BUSSINESS", "");
                case ExpenseType.Business2:
                    return GetLocalizedString("RECEIPT_BUSSINESS2", "");
                // Any other ExpenseType value shows as blank.
                default:
                    return string.Empty;
            }
        }

        static string FindTable()
        {
            // A null ResourcePath becomes empty, so Path.Combine builds paths relative to the
            // working directory instead of throwing on null.
            var resources = NSBundle.MainBundle.ResourcePath ?? string.Empty;
            var culture = CultureInfo.CurrentUICulture;
            // Tries the full culture name, then its language, then English; for de-AT that is
            // de-AT.lproj, then de.lproj, then en.lproj. The invariant culture's empty Name is
            // skipped, leaving its two-letter name and then en.
            foreach (var name in new[] { culture.Name, culture.TwoLetterISOLanguageName, "en" })
            {
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                var path = Path.Combine(resources, name + ".lproj", "Localizable.strings");
                if (File.Exists(path))
                {
                    return path;
                }
            }
            // With no table found, LoadStrings returns an empty dictionary and every key is shown
            // as itself.
            return null;
        }

        /// <summary>
        /// Reads a strings file: "key" = "value"; pairs, with \n, \t, \" and \\ escapes and /* */
        /// or // comments between them.
        /// </summary>
        static Dictionary<string, string> LoadStrings(string path)
        {
            var table = new Dictionary<string, string>();
            if (path == null)
            {
                return table;
            }

            var text = File.ReadAllText(path);
            int pos = 0;
            // Each pass reads one "key" = "value" pair. The first malformed pair (a missing quote,
            // a missing = or a missing value) ends parsing and keeps only the pairs read before
            // it. A repeated key keeps its last value.
            while (true)
            {
                var key = ReadQuoted(text, ref pos);
                if (key == null)
                {
                    break;
                }
                SkipSpace(text, ref pos);
                if (pos >= text.Length || text[pos] != '=')
                {
                    break;
                }
                pos++;
                var value = ReadQuoted(text, ref pos);
                if (value == null)
                {
                    break;
                }
                table[key] = value;
            }
            return table;
        }

        static void SkipSpace(string text, ref int pos)
        {
            while (pos < text.Length)
            {
                // Semicolons are skipped like spaces, which steps over the ; that ends each pair
                // before the next key is read.
                if (char.IsWhiteSpace(text[pos]) || text[pos] == ';')
                {
                    pos++;
                }
                else if (string.CompareOrdinal(text, pos, "/*", 0, 2) == 0)
                {
                    int end = text.IndexOf("*/", pos + 2, StringComparison.Ordinal);
                    pos = end < 0 ? text.Length : end + 2;
                }
                else if (string.CompareOrdinal(text, pos, "//", 0, 2) == 0)
                {
                    int end = text.IndexOf('\n', pos);
                    pos = end < 0 ? text.Length : end + 1;
                }
                else
                {
                    break;
                }
            }
        }

        static string ReadQuoted(string text, ref int pos)
        {
            SkipSpace(text, ref pos);
            if (pos >= text.Length || text[pos] != '"')
            {
                return null;
            }
            pos++;
            var sb = new StringBuilder();
            while (pos < text.Length && text[pos] != '"')
            {
                char c = text[pos++];
                // n, t and r become control characters; any other escaped character is kept as it
                // is. That is how \" gives a quote without ending the string and \\ gives one
                // backslash. A backslash at the very end of the text is kept.
                if (c == '\\' && pos < text.Length)
                {
                    c = text[pos++];
                    switch (c)
                    {
                        case 'n': c = '\n'; break;
                        case 't': c = '\t'; break;
                        case 'r': c = '\r'; break;
                    }
                }
                sb.Append(c);
            }
            // Steps past the closing quote. For an unterminated string this puts pos past the end,
            // so the next ReadQuoted returns null and parsing stops.
            pos++;
            return sb.ToString();
        }
    }
}
