/*
 * Builds the single argument string for the chrinfo runner from an EngineInfo, an image path, a
 * result path and an OcrParameter. MakeCommand writes the switches in a fixed order: input,
 * setting file, engine directory, languages, rotation, output. Each path is quoted with
 * QuoteArgument. The language list always starts with LANG_ENG, and CharinfoLangCode turns each
 * other OCRLanguage into the matching CharinfoLangID string. RotationParam adds the rotation
 * switch and falls back to 0 for any angle it does not list.
 */
using System.Text;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Engine.Chrinfo.Internal
{
    /// <summary>
    /// These are the language codes written into the /LANGUAGES switch; each value is the same text
    /// as its field name and as the OCRLanguage member it stands for.
    /// </summary>
    internal static class CharinfoLangID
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

    internal class CommandCreater
    {
        /// <summary>
        /// With Languages holding LANG_JPN and angle Rotate90 this returns /INPUT "in.png" /SETTING
        /// "s.ini" /ENGINE "e" /LANGUAGES LANG_ENG,LANG_JPN /ROT 90 /OUTPUT "out.csv". Reading
        /// EngineDir and SettingFilePath here fixes their cached values in engineInfo. parameter
        /// must not be null, because its Angle is read.
        /// </summary>
        internal string MakeCommand(EngineInfo engineInfo, string imageFilePath, string resultFilePath, OcrParameter parameter)
        {
            string result = string.Empty;
            {
                result += "/INPUT " + QuoteArgument(imageFilePath);
            }
            result += " /SETTING " + QuoteArgument(engineInfo.SettingFilePath);
            result += " /ENGINE " + QuoteArgument(engineInfo.EngineDir);
            // English is written unconditionally, so the loop skips LANG_ENG to keep it from
            // appearing twice. A null list leaves English alone, and other values are appended in
            // list order, with a value listed twice written twice.
            result += " /LANGUAGES LANG_ENG";

            if (engineInfo.Languages != null)
            {
                foreach (OCRLanguage id in engineInfo.Languages)
                {
                    if (id != OCRLanguage.LANG_ENG)
                    {
                        result += "," + this.CharinfoLangCode(id);
                    }
                }
            }
            result += this.RotationParam(parameter.Angle);
            result += " /OUTPUT " + QuoteArgument(resultFilePath);

            return result;
        }

        /// <summary>
        /// Wraps a value in double quotes so that a reader which treats backslashes as literal,
        /// except in a run before a quote, gets the value back. A run of n backslashes before a
        /// quote becomes 2n+1 followed by the quote, and a run at the end becomes 2n so the closing
        /// quote stays unescaped. For example, a\"b becomes "a\\\"b" and C:\dir\ becomes
        /// "C:\dir\\". A null value gives just two quotes.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    // The run is only counted here, because how many backslashes to write depends
                    // on the character that ends it.
                    backslashes++;
                    continue;
                }
                sb.Append('\\', (c == '"') ? (backslashes * 2 + 1) : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Returns the CharinfoLangID string of the same name. Alias members such as Japanese share
        /// these values, so they map the same way, and any value outside the cases falls back to
        /// LANG_ENG.
        /// </summary>
        private string CharinfoLangCode(OCRLanguage id)
        {
            switch (id)
            {
                case OCRLanguage.LANG_RUS:
                    return CharinfoLangID.LANG_RUS;
                case OCRLanguage.LANG_TUR:
                    return CharinfoLangID.LANG_TUR;
                case OCRLanguage.LANG_GRE:
                    return CharinfoLangID.LANG_GRE;
                case OCRLanguage.LANG_JPN:
                    return CharinfoLangID.LANG_JPN;
                case OCRLanguage.LANG_KRN:
                    return CharinfoLangID.LANG_KRN;
                case OCRLanguage.LANG_CHS:
                    return CharinfoLangID.LANG_CHS;
                case OCRLanguage.LANG_CHT:
                    return CharinfoLangID.LANG_CHT;
                case OCRLanguage.LANG_ENG:
                    return CharinfoLangID.LANG_ENG;
                case OCRLanguage.LANG_FRE:
                    return CharinfoLangID.LANG_FRE;
                case OCRLanguage.LANG_GER:
                    return CharinfoLangID.LANG_GER;
                case OCRLanguage.LANG_SPA:
                    return CharinfoLangID.LANG_SPA;
                case OCRLanguage.LANG_ITA:
                    return CharinfoLangID.LANG_ITA;
                case OCRLanguage.LANG_POR:
                    return CharinfoLangID.LANG_POR;
                case OCRLanguage.LANG_DUT:
                    return CharinfoLangID.LANG_DUT;
                case OCRLanguage.LANG_NOR:
                    return CharinfoLangID.LANG_NOR;
                case OCRLanguage.LANG_SWE:
                    return CharinfoLangID.LANG_SWE;
                case OCRLanguage.LANG_FIN:
                    return CharinfoLangID.LANG_FIN;
                case OCRLanguage.LANG_UKR:
                    return CharinfoLangID.LANG_UKR;
                case OCRLanguage.LANG_POL:
                    return CharinfoLangID.LANG_POL;
                case OCRLanguage.LANG_CZH:
                    return CharinfoLangID.LANG_CZH;
                case OCRLanguage.LANG_HUN:
                    return CharinfoLangID.LANG_HUN;
                case OCRLanguage.LANG_ROM:
                    return CharinfoLangID.LANG_ROM;
                case OCRLanguage.LANG_SLK:
                    return CharinfoLangID.LANG_SLK;
                case OCRLanguage.LANG_DAN:
                    return CharinfoLangID.LANG_DAN;
                case OCRLanguage.LANG_VIE:
                    return CharinfoLangID.LANG_VIE;
                case OCRLanguage.LANG_ARA:
                    return CharinfoLangID.LANG_ARA;
                case OCRLanguage.LANG_MLY:
                    return CharinfoLangID.LANG_MLY;
                case OCRLanguage.LANG_THA:
                    return CharinfoLangID.LANG_THA;
                case OCRLanguage.LANG_HEB:
                    return CharinfoLangID.LANG_HEB;
            }
            return CharinfoLangID.LANG_ENG;
        }

        /// <summary>
        /// Each result starts with a space so it can be appended right after the language list.
        /// Aliases such as ClockwiseRotation90 share values with the listed members, and an
        /// unlisted value gives /ROT 0.
        /// </summary>
        private string RotationParam(RotationAngle angle)
        {
            switch (angle)
            {
                case RotationAngle.RotateNone: return " /ROT 0";
                case RotationAngle.Rotate90: return " /ROT 90";
                case RotationAngle.Rotate180: return " /ROT 180";
                case RotationAngle.Rotate270: return " /ROT 270";
                case RotationAngle.RotateAuto: return " /ROT AUTO";
            }
            return " /ROT 0";
        }
    }
}
