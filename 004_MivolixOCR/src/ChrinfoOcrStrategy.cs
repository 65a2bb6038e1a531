/*
 * Runs the external chrinfo OCR process on an image, loads the tab-separated CSV it writes at the
 * image path with a csv extension, and hands the result to an analyzer. OcrMethod builds the
 * command line from the setting file, the engine directory, the languages and the rotation, waits
 * for the process, and stores the sorted character list in OcredData; OcredString is then built
 * lazily from that list. AnalyzeMethod passes both to the IChrinfoOcrAnalyzer given to the
 * constructor, so it belongs after OcrMethod has returned true. The CSV is deleted after each run
 * unless bReuseCSV is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Mivolix.OCR
{
    public class ChrinfoOcrStrategy<T>: IOcrStrategy<T>
    {
        /// <summary>
        /// Image rotation passed to the engine; RotationParam turns each value into its /ROT
        /// option.
        /// </summary>
        public enum RotationAngle
        {
            eRotateNone = 0,
            eRotate90,
            eRotate180,
            eRotate270,
            eRotateAuto
        }

        /// <summary>
        /// Extra recognition languages; CharinfoLangCode maps each one to the name used in the
        /// /LANGUAGES option.
        /// </summary>
        public enum OCRLanguage
        {
            eLANG_RUS = 0,	            //ロシア語
            eLANG_TUR,                  //トルコ語
            eLANG_GRE,                  //ギリシャ語
            eLANG_JPN,                  //日本語
            eLANG_KRN,                  //韓国語
            eLANG_CHS,                  //簡体中国語
            eLANG_CHT,                  //繁体中国語
            eLANG_ENG,                  //英語
            eLANG_FRE,                  //フランス語
            eLANG_GER,                  //ドイツ語
            eLANG_SPA,                  //スペイン語
            eLANG_ITA,                  //イタリア語
            eLANG_POR,                  //ポルトガル語
            eLANG_DUT,                  //オランダ語
            eLANG_NOR,                  //ノルウェー語
            eLANG_SWE,                  //スウェーデン語
            eLANG_FIN,                  //フィンランド語
            eLANG_UKR,                  //ウクライナ語
            eLANG_POL,                  //ポーランド語
            eLANG_CZH,                  //チェコ語
            eLANG_HUN,                  //ハンガリー語
            eLANG_ROM,                  //ルーマニア語
            eLANG_SLK,                  //スロバキア語
            eLANG_DAN,                  //デンマーク語
            eLANG_VIE,                  //ベトナム語
            eLANG_ARA,                  //アラビア語
            eLANG_MLY,                  //マレー語
            eLANG_THA,                  //タイ語
            eLANG_HEB                   //ヘブライ語
        }

        public static class CharinfoLangID
        {
            public static string LANG_RUS = "LANG_RUS";
            public static string LANG_TUR = "LANG_TUR";
            public static string LANG_GRE = "LANG_GRE";
            public static string LANG_JPN = "LANG_JPN";
            public static string LANG_KRN = "LANG_KRN";
            public static string LANG_CHS = "LANG_CHS";
            public static string LANG_CHT = "LANG_CHT";
            public static string LANG_ENG = "LANG_ENG";
            public static string LANG_FRE = "LANG_FRE";
            public static string LANG_GER = "LANG_GER";
            public static string LANG_SPA = "LANG_SPA";
            public static string LANG_ITA = "LANG_ITA";
            public static string LANG_POR = "LANG_POR";
            public static string LANG_DUT = "LANG_DUT";
            public static string LANG_NOR = "LANG_NOR";
            public static string LANG_SWE = "LANG_SWE";
            public static string LANG_FIN = "LANG_FIN";
            public static string LANG_UKR = "LANG_UKR";
            public static string LANG_POL = "LANG_POL";
            public static string LANG_CZH = "LANG_CZH";
            public static string LANG_HUN = "LANG_HUN";
            public static string LANG_ROM = "LANG_ROM";
            public static string LANG_SLK = "LANG_SLK";
            public static string LANG_DAN = "LANG_DAN";
            public static string LANG_VIE = "LANG_VIE";
            public static string LANG_ARA = "LANG_ARA";
            public static string LANG_MLY = "LANG_MLY";
            public static string LANG_THA = "LANG_THA";
            public static string LANG_HEB = "LANG_HEB";
        }

        /// <summary>
        /// Values not listed fall back to LANG_ENG, so an out-of-range cast still yields a language
        /// name.
        /// </summary>
        public string CharinfoLangCode(OCRLanguage id)
        {
            switch (id)
            {
                case OCRLanguage.eLANG_RUS: return CharinfoLangID.LANG_RUS;
                case OCRLanguage.eLANG_TUR: return CharinfoLangID.LANG_TUR;
                case OCRLanguage.eLANG_GRE: return CharinfoLangID.LANG_GRE;
                case OCRLanguage.eLANG_JPN: return CharinfoLangID.LANG_JPN;
                case OCRLanguage.eLANG_KRN: return CharinfoLangID.LANG_KRN;
                case OCRLanguage.eLANG_CHS: return CharinfoLangID.LANG_CHS;
                case OCRLanguage.eLANG_CHT: return CharinfoLangID.LANG_CHT;
                case OCRLanguage.eLANG_ENG: return CharinfoLangID.LANG_ENG;
                case OCRLanguage.eLANG_FRE: return CharinfoLangID.LANG_FRE;
                case OCRLanguage.eLANG_GER: return CharinfoLangID.LANG_GER;
                case OCRLanguage.eLANG_SPA: return CharinfoLangID.LANG_SPA;
                case OCRLanguage.eLANG_ITA: return CharinfoLangID.LANG_ITA;
                case OCRLanguage.eLANG_POR: return CharinfoLangID.LANG_POR;
                case OCRLanguage.eLANG_DUT: return CharinfoLangID.LANG_DUT;
                case OCRLanguage.eLANG_NOR: return CharinfoLangID.LANG_NOR;
                case OCRLanguage.eLANG_SWE: return CharinfoLangID.LANG_SWE;
                case OCRLanguage.eLANG_FIN: return CharinfoLangID.LANG_FIN;
                case OCRLanguage.eLANG_UKR: return CharinfoLangID.LANG_UKR;
                case OCRLanguage.eLANG_POL: return CharinfoLangID.LANG_POL;
                case OCRLanguage.eLANG_CZH: return CharinfoLangID.LANG_CZH;
                case OCRLanguage.eLANG_HUN: return CharinfoLangID.LANG_HUN;
                case OCRLanguage.eLANG_ROM: return CharinfoLangID.LANG_ROM;
                case OCRLanguage.eLANG_SLK: return CharinfoLangID.LANG_SLK;
                case OCRLanguage.eLANG_DAN: return CharinfoLangID.LANG_DAN;
                case OCRLanguage.eLANG_VIE: return CharinfoLangID.LANG_VIE;
                case OCRLanguage.eLANG_ARA: return CharinfoLangID.LANG_ARA;
                case OCRLanguage.eLANG_MLY: return CharinfoLangID.LANG_MLY;
                case OCRLanguage.eLANG_THA: return CharinfoLangID.LANG_THA;
                case OCRLanguage.eLANG_HEB: return CharinfoLangID.LANG_HEB;
                default: return CharinfoLangID.LANG_ENG;
            }
        }

        /// <summary>
        /// Read by OcrMethod on every run; the default eRotateNone sends /ROT 0.
        /// </summary>
        public RotationAngle Angle { get; set; }

        /// <summary>
        /// Languages appended after LANG_ENG, which MakeOcrCommand always sends first; an empty
        /// list means English only.
        /// </summary>
        public List<OCRLanguage> Languages { get; set; } = new List<OCRLanguage>();

        private string basePath_ = string.Empty;

        private string engineBasePath_ = string.Empty;

        /// <summary>
        /// Runner executable, relative to EngineBasePath and combined by RunnerPath.
        /// </summary>
        private const string OcrProcessName = "chrinfo.app/Contents/MacOS/chrinfo";

        /// <summary>
        /// Settings file, looked up under BasePath rather than under the engine directory.
        /// </summary>
        private const string OcrSettingName = "setting.ini";

        /// <summary>
        /// Engine resources directory under EngineBasePath, passed with /ENGINE.
        /// </summary>
        private const string EngineDirName = "NuanceSDKHelper.app/Contents/Resources";
 
        private string runnerPath_ = string.Empty;

        private string settingPath_ = string.Empty;

        private string enginePath_ = string.Empty;

        /// <summary>
        /// basePath holds setting.ini, and engineBasePath holds the runner and the engine
        /// resources. A null analyzer throws here, so AnalyzeMethod never meets one.
        /// </summary>
        public ChrinfoOcrStrategy(string basePath, string engineBasePath,IChrinfoOcrAnalyzer<T> analyzer)
        {
            this.EngineBasePath = engineBasePath;
            this.BasePath = basePath;

            this.Analyzer = analyzer ??
                throw new ArgumentNullException("Analyzer is null.");
        }

        private string BasePath
        {
            get { return basePath_; }
            set { basePath_ = value; }
        }

        private string EngineBasePath
        {
            get { return engineBasePath_; }
            set { engineBasePath_ = value; }
        }

        /// <summary>
        /// Combined on first read and then cached in runnerPath_, as are SettingPath and EnginePath
        /// below.
        /// </summary>
        private string RunnerPath
        {
            get
            {
                if (string.IsNullOrEmpty(runnerPath_))
                {
                    string path = Path.Combine(EngineBasePath, OcrProcessName);
                    runnerPath_ = path;
                }
                return runnerPath_;
            }
        }

        private string SettingPath
        {
            get
            {
                if (string.IsNullOrEmpty(settingPath_))
                {
                    string path = Path.Combine(BasePath, OcrSettingName);
                    settingPath_ = path;
                }
                return settingPath_;
            }
        }

        private string EnginePath
        {
            get
            {
                if (string.IsNullOrEmpty(enginePath_))
                {
                    string path = Path.Combine(EngineBasePath, EngineDirName);
                    enginePath_ = path;
                }
                return enginePath_;
            }
        }

        /// <summary>
        /// Each result begins with a space so it can be appended directly to the argument string;
        /// unknown values send /ROT 0.
        /// </summary>
        private string RotationParam(RotationAngle angle)
        {
            switch (angle)
            {
                case RotationAngle.eRotateNone:
                    return " /ROT 0";

                case RotationAngle.eRotate90:
                    return " /ROT 90";

                case RotationAngle.eRotate180:
                    return " /ROT 180";

                case RotationAngle.eRotate270:
                    return " /ROT 270";

                case RotationAngle.eRotateAuto:
                    return " /ROT AUTO";

                default:
                    return " /ROT 0";
            }
        }

        /// <summary>
        /// Builds the runner's argument string in the fixed order INPUT, SETTING, ENGINE,
        /// LANGUAGES, ROT, OUTPUT. For example, with eLANG_FRE in Languages and eRotate90, the
        /// middle reads /LANGUAGES LANG_ENG,LANG_FRE /ROT 90, and every path is quoted by
        /// QuoteArgument.
        /// </summary>
        private string MakeOcrCommand(string imageFilePath, RotationAngle rotaionAngle)
        {
            string param = string.Empty;
            param += "/INPUT " + QuoteArgument(imageFilePath);
            param += " /SETTING " + QuoteArgument(SettingPath);
            param += " /ENGINE " + QuoteArgument(EnginePath);
            param += " /LANGUAGES LANG_ENG";
            foreach (OCRLanguage lang in Languages)
            {
                param += "," + CharinfoLangCode(lang);
            }
            param += RotationParam(rotaionAngle);
            param += " /OUTPUT " + QuoteArgument(OcrResultFilePath(imageFilePath));
            return param;
        }

        /// <summary>
        /// Wraps a value in double quotes and escapes inner quotes with a backslash, so a path with
        /// spaces stays one argument; null becomes an empty quoted string.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// The engine's output file is the image path with its extension replaced, e.g. scan.jpg
        /// becomes scan.csv in the same folder; an empty path gives an empty string.
        /// </summary>
        private static string OcrResultFilePath(string imageFilePath)
        {
            string ocrResultFilePath = string.Empty;
            if(string.IsNullOrEmpty(imageFilePath) == false)
            {
                ocrResultFilePath = Path.ChangeExtension(imageFilePath, "csv");
            }

            return ocrResultFilePath;
        }

        private IChrinfoOcrAnalyzer<T> Analyzer
        {
            get;
            set;
        }

        private ChrInfoList ocredData_;

        /// <summary>
        /// Setting new data clears the cached OcredString so that it is rebuilt from the new list.
        /// </summary>
        public ChrInfoList OcredData
        {
            get
            {
                return ocredData_;
            }
            protected set
            {
                ocredData_ = value;
                OcredString = null;
            }
        }

        private string ocredString_ = string.Empty;

        /// <summary>
        /// Joins the characters' codes into one string on first read and caches it. A character
        /// with err 255 contributes a space instead of its code, and the newline and tab markers
        /// pass through as their codes. Only a non-empty cache is reused, so an empty result is
        /// rebuilt on each read; with no OcredData the result is null.
        /// </summary>
        public string OcredString
        {
            get
            {
                if (!string.IsNullOrEmpty(ocredString_))
                {
                    return ocredString_;
                }

                if (this.OcredData != null)
                {
                    string word = string.Empty;

                    foreach (var ocr in this.OcredData)
                    {
                        if (!string.IsNullOrEmpty(ocr.code))
                        {
                            if (ocr.err == 255)
                            {
                                word += " ";
                            }
                            else
                            {
                                word += ocr.code;
                            }
                        }
                    }
                    ocredString_ = word;
                    return ocredString_;
                }
                else
                {
                    return null;
                }
            }
            private set
            {
                ocredString_ = value;
            }
        }

        /// <summary>
        /// Returns true only when a CSV was loaded, and fails at once when the image or the runner
        /// executable is missing. With bReuseCSV and an existing CSV, the process is skipped and
        /// the CSV is kept; otherwise the process runs, its output is loaded only on exit code 0,
        /// and the CSV is then deleted.
        /// </summary>
        public bool OcrMethod(string imageFilePath, bool bReuseCSV = false)
        {
            bool bRes = false;

            if (!string.IsNullOrEmpty(imageFilePath) &&
                File.Exists(imageFilePath) && File.Exists(RunnerPath))
            {
                // Clears OcredData first, so a failed run leaves it null rather than holding the
                // previous image's result.
                BeforeOcrMethod();

                string param = MakeOcrCommand(imageFilePath, this.Angle);
                string ocrResultFilePath = OcrResultFilePath(imageFilePath);
                // The character filter in LoadOcrResultData applies only when T is
                // ReceiptOcredData.
                bool bNeedFilter = (this is ChrinfoOcrStrategy<Mivolix.OCR.Receipt.ReceiptOcredData>);

                if (bReuseCSV && File.Exists(ocrResultFilePath))
                {
                    this.OcredData = LoadOcrResultData(ocrResultFilePath, bNeedFilter);
                    if (this.OcredData == null)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }

                ProcessStartInfo processInfo = new ProcessStartInfo(RunnerPath, param);

                processInfo.UseShellExecute = false;
                processInfo.CreateNoWindow = true;

                using (Process process = Process.Start(processInfo))
                {
                    // Blocks with no timeout until the engine exits.
                    process.WaitForExit();

                    if (process.ExitCode == 0 && File.Exists(ocrResultFilePath))
                    {
                        this.OcredData = LoadOcrResultData(ocrResultFilePath, bNeedFilter);

                        if (this.OcredData != null)
                        {
                            bRes = true;
                        }
                    }
                }

                if (!bReuseCSV)
                {
                    AfterOcrMethod(ocrResultFilePath);
                }
            }

            return bRes;
        }

        private void BeforeOcrMethod()
        {
            this.OcredData = null;
        }

        /// <summary>
        /// Deletes the CSV. The listed file errors are swallowed, so cleanup does not change
        /// OcrMethod's result.
        /// </summary>
        private void AfterOcrMethod(string ocrResultFilePath)
        {
            try
            {
                if (File.Exists(ocrResultFilePath))
                {
                    File.Delete(ocrResultFilePath);
                }
            }
            catch (ArgumentException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (IOException)
            {
            }
            catch (NotSupportedException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Reads the engine's CSV as UTF-16 (Encoding.Unicode), skipping a header line and then
        /// taking one tab-separated row per character. It sorts the rows into reading order and
        /// inserts newline and tab markers. Any exception, including a missing file or a bad
        /// number, is written to Debug output and yields null.
        /// </summary>
        private static ChrInfoList LoadOcrResultData(string strPath, bool bNeedFilter)
        {
            ChrInfoList ocredList = null;

            try
            {
                using (StreamReader sr = new StreamReader(new FileStream(strPath, FileMode.Open), Encoding.Unicode))
                {
                    if (sr != null)
                    {
                        ocredList = new ChrInfoList();
                        string line;
                        bool isFirst = true;

                        //CSVをリストに追加
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (isFirst)
                            {
                                isFirst = false;
                                continue;
                            }

                            string[] split = line.Split('\t');
                            chrinfo ci = new chrinfo(ref split);

                            // Rows without exactly 34 fields leave code null and are dropped here.
                            if (ci.code != null)
                            {
                                if (bNeedFilter)
                                {
                                    // When filtering, a character is kept only if its code
                                    // contains at least one ASCII letter, digit or whitespace, or
                                    // one of the listed punctuation marks; IsMatch searches
                                    // anywhere in the code.
                                    if (System.Text.RegularExpressions.Regex.IsMatch(ci.code, @"[a-zA-Z0-9,.\/\-:%\$@*'&\s]"))
                                    {
                                        ocredList.Add(ci);
                                    }
                                }
                                else
                                {
                                    ocredList.Add(ci);
                                }

                            }
                        }

                        // List.Sort uses chrinfo.CompareTo, giving the line-by-line, left-to-right
                        // order that the marker pass below relies on.
                        ocredList.Sort();

                        int oldBaseLine = 0;
                        int oldRight = 0;
                        int oldCharacterWidth = 0;

                        //文字間スペースCount算出
                        for (int i = 0; i < ocredList.Count; i++)
                        {
                            // oldBaseLine is 0 before the first character, so no marker is placed
                            // ahead of it.
                            if (oldBaseLine != 0)
                            {
                                //行送りがあるかチェック
                                if (oldBaseLine < ocredList[i].top)
                                {
                                    // The character starts below the previous one's baseline, so a
                                    // newline marker goes in front of it; i++ steps back onto the
                                    // real character.
                                    chrinfo br = new chrinfo("\n");
                                    ocredList.Insert(i, br);
                                    i++;
                                }
                                else
                                {
                                    //半角６文字分の距離以上は離れているかチェック
                                    if (ocredList[i].width > 0 && oldRight + ((ocredList[i].width + oldCharacterWidth) * 6) < ocredList[i].left)
                                    {
                                        // Gap test: oldRight plus six times the sum of the two
                                        // widths. Example: a previous right edge of 100 with both
                                        // widths 10 gives 100 + 20*6 = 220, so a tab goes in only
                                        // when this character's left is past 220. Zero-width
                                        // characters never get a tab.
                                        chrinfo br = new chrinfo("\t");
                                        ocredList.Insert(i, br);
                                        i++;
                                    }
                                }
                            }
                            // The previous-character state comes from the real character, since i
                            // has already moved past any inserted marker.
                            oldBaseLine = ocredList[i].baseLine;
                            oldRight = ocredList[i].left + ocredList[i].width;
                            oldCharacterWidth = ocredList[i].width;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                ocredList = null;
            }

            return ocredList;
        }

        /// <summary>
        /// Passes the current OcredData and OcredString to the analyzer; before a successful
        /// OcrMethod both are null.
        /// </summary>
        public T AnalyzeMethod()
        {
            return this.Analyzer.AnalyzeMethod(this.OcredData, this.OcredString);
        }
    }
}
