/*
 * Runs as a one-shot command-line helper. At launch it reads option arguments for an image file, a
 * directory, and an image size and resolution. It loads filename keywords and OCR language choices
 * from another application's persistent defaults, then runs filename/directory OCR on the file.
 * DidFinishLaunching drives the whole flow, and each static Add helper copies one part of the OCR
 * result into a shared NSMutableDictionary under its own key. That dictionary is written to
 * standard output as an XML property list, and the application then terminates.
 */
using AppKit;
using Foundation;
using System;
using System.Globalization;
using System.Collections.Generic;
using Mivolix.OCR.Parameter;
using Mivolix.OCR.FileName_Directory;
using Mivolix.OCR;
using System.Runtime.InteropServices;

namespace FileNameOCRHelper
{
    [Register ("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        #region Option
        /// <summary>
        /// Each option is matched as a case-insensitive prefix of an argument, and the text after
        /// the prefix is the value, so "/WIDTH:640" gives 640.
        /// </summary>
        private const string FileOpt = "/f:";
        private const string DirOpt = "/dir:";
        private const string WidthOpt = "/width:";
        private const string HeightOpt = "/height:";
        private const string ResolutionOpt = "/resolution:";
        #endregion

        public AppDelegate ()
        {
        }

        #region uttility
        /// <summary>
        /// Gets the file name OCR language identifier from language identifier.
        /// </summary>
        /// <returns>The file name OCR language identifier from language identifier.</returns>
        /// <param name="id">Language identifier.</param>
        private OCRLanguage GetFilenameOCRLangIdFromLangId(string id)
        {
            // Matching is exact and case-sensitive, so "EN", "zh-CN" with a hyphen, or a regional
            // code such as "pt_BR" all fall through to English.
            switch (id)
            {
                case "ru": return OCRLanguage.Russian;
                case "tr": return OCRLanguage.Turkish;
                case "el": return OCRLanguage.Greek;
                case "ja": return OCRLanguage.Japanese;
                case "ko": return OCRLanguage.Korean;
                case "zh_CN": return OCRLanguage.ChineseSimple;
                case "zh_TW": return OCRLanguage.ChineseTraditional;
                case "en": return OCRLanguage.English;
                case "fr": return OCRLanguage.French;
                case "de": return OCRLanguage.German;
                case "es": return OCRLanguage.Spanish;
                case "it": return OCRLanguage.Italian;
                case "pt": return OCRLanguage.Portuguese;
                case "nl": return OCRLanguage.Dutch;
                case "no": return OCRLanguage.Norwegian;
                case "sv": return OCRLanguage.Swedish;
                case "fi": return OCRLanguage.Finnish;
                case "uk": return OCRLanguage.Ukrainian;
                case "pl": return OCRLanguage.Polish;
                case "cs": return OCRLanguage.Czech;
                case "hu": return OCRLanguage.Hungarian;
                case "ro": return OCRLanguage.Romanian;
                case "sk": return OCRLanguage.Slovak;
                case "da": return OCRLanguage.Danish;
                case "vi": return OCRLanguage.Vietnamese;
                case "ar": return OCRLanguage.Arabic;
                case "ms": return OCRLanguage.Malay;
                case "th": return OCRLanguage.Thai;
                case "he": return OCRLanguage.Hebrew; 
            }
            return OCRLanguage.English;//default language
        }
        #endregion

        /// <summary>
        /// A null OCR result leaves results empty, and an empty dictionary is still serialized and
        /// written out.
        /// </summary>
        public override void DidFinishLaunching (NSNotification notification)
        {
            string filepath = string.Empty;
            string directory = string.Empty;
            // Width, height and resolution stay at 300 only when their option is absent.
            int size_w = 300;
            int size_h = 300;
            int resolution = 300;
            var results = new NSMutableDictionary();

            #region オプションの解析
            // The first element is the executable path, which matches no prefix and is ignored. A
            // repeated option overwrites the earlier value, so the last occurrence wins.
            foreach (var OptionStr in Environment.GetCommandLineArgs()) { 
                if (OptionStr.StartsWith(FileOpt, StringComparison.OrdinalIgnoreCase)) {
                    // With no /f: option the path stays empty and is passed unchanged to DoOcr.
                    filepath = OptionStr.Substring(FileOpt.Length);
                }
                if (OptionStr.StartsWith(DirOpt, StringComparison.OrdinalIgnoreCase)) {
                    directory = OptionStr.Substring(DirOpt.Length);
                }
                if (OptionStr.StartsWith(WidthOpt, StringComparison.OrdinalIgnoreCase)) {
                    // TryParse writes 0 when the text is not a valid integer, so "/width:abc"
                    // leaves size_w at 0 rather than 300.
                    int.TryParse(OptionStr.Substring(WidthOpt.Length) ,out size_w);
                }
                if (OptionStr.StartsWith(HeightOpt, StringComparison.OrdinalIgnoreCase)) {
                    int.TryParse(OptionStr.Substring(HeightOpt.Length) ,out size_h);
                }
                if (OptionStr.StartsWith(ResolutionOpt, StringComparison.OrdinalIgnoreCase)) {
                    int.TryParse(OptionStr.Substring(ResolutionOpt.Length), out resolution);
                }
            }
            #endregion

            var info = new OCRImageSizeInfo (){ width = size_w, height = size_h, resolution = resolution };
            var filenameKeyWord = new List<string>();
            var selectedOCRLanguage = new List<OCRLanguage>();

            var userDefaults = NSUserDefaults.StandardUserDefaults;
            // Reads another application's defaults domain directly; when that domain is missing,
            // both the keyword list and the language list stay empty.
            var scanSmartSettings = userDefaults.PersistentDomainForName("com.mivolix.scan.Mivolix-ScanSmart");
            if (scanSmartSettings != null) {
                // A missing key casts null and is skipped; the cast assumes any stored value is an
                // array.
                var filenameKeyWordForDefaults = (NSArray)scanSmartSettings.ValueForKey(new NSString("saveFileNames"));
                if (filenameKeyWordForDefaults != null) {
                    for (uint i = 0; i < filenameKeyWordForDefaults.Count; i++) {
                        // ValueAt yields a native object handle, which FromHandle turns into a
                        // managed string.
                        var keyWord = NSString.FromHandle (filenameKeyWordForDefaults.ValueAt (i));
                        filenameKeyWord.Add (keyWord);
                    }
                }

                var selectedOCRLanguageForDefaults = 
                    (NSArray)scanSmartSettings.ValueForKey(new NSString("SelectedOCRLanguage_FileNameSetting"));
                if (selectedOCRLanguageForDefaults != null) {
                    for (uint i = 0; i < selectedOCRLanguageForDefaults.Count; i++) {
                        string langId = NSString.FromHandle (selectedOCRLanguageForDefaults.ValueAt (i));
                        // Unrecognized codes add English, so the language list can hold
                        // duplicates, for example two English entries for "en" and "xx".
                        selectedOCRLanguage.Add (GetFilenameOCRLangIdFromLangId(langId));
                    }
                }
            }

            // The file path is not part of this parameter object and is passed separately to
            // DoOcr.
            var param = new FileNameDirectoryOcrParameter() {
                CurrentDirectory = directory,
                UserFilenameKeyword = filenameKeyWord.ToArray(),
                OCRImageSizeInfo = info
            };

            FileNameDirectoryOcredData ocrResult = null;
            // The two identical paths point into another application's bundle resources. The
            // context is disposed at the end of the block, after every result has been copied into
            // Foundation objects.
            using (var ocrContext = FileNameDirectoryOcrContextFactory.Create(
                "/Applications/Mivolix Software/Mivolix ScanSmart.app/Contents/Resources",
                "/Applications/Mivolix Software/Mivolix ScanSmart.app/Contents/Resources",
                selectedOCRLanguage,
                FileNameDirectoryOcrType.Document))
            {
                ocrResult = ocrContext.DoOcr(filepath, param);
                if (ocrResult != null) {
                    AddDateInfo (results, ocrResult);
                    AddFileNameSuggestList (results, ocrResult);
                    AddDirectorySuggestList (results, ocrResult);
                    AddAllWords (results, ocrResult);
                }
            }

            NSError error;
            // The plist is a dictionary with up to four keys: dates, fileNameSuggestList,
            // directorySuggestList and allwords. Each key maps to an array of dictionaries holding
            // x, y, width, height and value.
            var data = NSPropertyListSerialization.DataWithPropertyList(
                results, 
                NSPropertyListFormat.Xml, 
                NSPropertyListWriteOptions.Immutable, 
                out error);

            // Marshal.Copy moves the bytes from the NSData's native memory into a managed array
            // that a Stream can write. Convert.ToInt32 throws OverflowException if the length is
            // beyond int range.
            var buffer = new byte[(ulong)data.Length];
            Marshal.Copy(data.Bytes, buffer, 0, Convert.ToInt32((ulong)data.Length));
            // Disposing the stream closes it before the application terminates.
            using (var output = Console.OpenStandardOutput()) {
                output.Write(buffer, 0, (int)data.Length);
            }

            // Ends the application once output is written; WillTerminate adds no cleanup.
            NSApplication.SharedApplication.Terminate(this);
        }

        /// <summary>
        /// Each OCR'd region becomes a dictionary of its bounding box (Left to x, Top to y, Width,
        /// Height) and recognized text. If the suggest list or its OcredList is null, the key is
        /// left out entirely rather than set to an empty array.
        /// </summary>
        private static void AddDirectorySuggestList(NSMutableDictionary results, FileNameDirectoryOcredData data)
        {
            if (data.DirectorySuggestList?.OcredList == null) return;
            var list = new NSMutableArray();

            foreach (var ocredObject in data.DirectorySuggestList.OcredList) {
                var element = new NSMutableDictionary ();
                element.SetValueForKey (new NSNumber (ocredObject.Left), new NSString ("x"));
                element.SetValueForKey (new NSNumber (ocredObject.Top), new NSString ("y"));
                element.SetValueForKey (new NSNumber (ocredObject.Width), new NSString ("width"));
                element.SetValueForKey (new NSNumber (ocredObject.Height), new NSString ("height"));
                element.SetValueForKey (new NSString (ocredObject.Value), new NSString ("value"));

                list.Add (element);
            }

            results.SetValueForKey (list, new NSString ("directorySuggestList"));
        }

        /// <summary>
        /// Uses the same element layout as AddDirectorySuggestList, stored under
        /// fileNameSuggestList.
        /// </summary>
        private static void AddFileNameSuggestList(NSMutableDictionary results, FileNameDirectoryOcredData data)
        {
            if (data.FileNameSuggestList?.OcredList == null) return;
            var list = new NSMutableArray();

            foreach (var ocredObject in data.FileNameSuggestList.OcredList) {
                var element = new NSMutableDictionary ();
                element.SetValueForKey (new NSNumber (ocredObject.Left), new NSString ("x"));
                element.SetValueForKey (new NSNumber (ocredObject.Top), new NSString ("y"));
                element.SetValueForKey (new NSNumber (ocredObject.Width), new NSString ("width"));
                element.SetValueForKey (new NSNumber (ocredObject.Height), new NSString ("height"));
                element.SetValueForKey (new NSString (ocredObject.Value), new NSString ("value"));

                list.Add (element);
            }

            results.SetValueForKey (list, new NSString ("fileNameSuggestList"));
        }

        /// <summary>
        /// Uses the same element layout, stored under the all-lowercase key allwords.
        /// </summary>
        private static void AddAllWords (NSMutableDictionary results, FileNameDirectoryOcredData data)
        {
            if (data.AllWords?.OcredList == null) return;
            var list = new NSMutableArray();

            foreach (var ocredObject in data.AllWords.OcredList) {
                var element = new NSMutableDictionary ();
                element.SetValueForKey (new NSNumber (ocredObject.Left), new NSString ("x"));
                element.SetValueForKey (new NSNumber (ocredObject.Top), new NSString ("y"));
                element.SetValueForKey (new NSNumber (ocredObject.Width), new NSString ("width"));
                element.SetValueForKey (new NSNumber (ocredObject.Height), new NSString ("height"));
                element.SetValueForKey (new NSString (ocredObject.Value), new NSString ("value"));

                list.Add (element);
            }

            results.SetValueForKey (list, new NSString ("allwords"));
        }

        /// <summary>
        /// Wraps the single date in a one-element array under dates, so its shape matches the other
        /// lists.
        /// </summary>
        private static void AddDateInfo (NSMutableDictionary results, FileNameDirectoryOcredData data)
        {
            if (data.DateInfo == null) return;

            var list = new NSMutableArray();

            var dateInfo = new NSMutableDictionary ();
            dateInfo.SetValueForKey (new NSNumber (data.DateInfo.Left), new NSString ("x"));
            dateInfo.SetValueForKey (new NSNumber (data.DateInfo.Top), new NSString ("y"));
            dateInfo.SetValueForKey (new NSNumber (data.DateInfo.Width), new NSString ("width"));
            dateInfo.SetValueForKey (new NSNumber (data.DateInfo.Height), new NSString ("height"));
            // Formatted as yyyyMMdd in the invariant culture, so 3 March 2024 becomes "20240303".
            // A null DateTime gives an empty string.
            dateInfo.SetValueForKey (new NSString (data.DateInfo.DateTime?.ToString("yyyyMMdd", CultureInfo.InvariantCulture) ?? string.Empty), new NSString ("value"));

            list.Add (dateInfo);

            results.SetValueForKey (list, new NSString ("dates"));
        }

        /// <summary>
        /// Nothing to release here, because the OCR context is already disposed inside
        /// DidFinishLaunching.
        /// </summary>
        public override void WillTerminate (NSNotification notification)
        {
        }
    }
}
