/*
 * Holds the per-character records read from the OCR engine's tab-separated output and puts them in
 * reading order. chrinfo parses one 34-field row and compares characters first by line and then by
 * horizontal centre, so List.Sort on a ChrInfoList orders them top to bottom and left to right.
 * ChrInfoList adds geometry helpers: UpdateRect sizes the whole list, while UpdateOcredObjectRect
 * and UpdateReliabilityByCaractorConfidence work on the index range Begin..End of an OcredObject.
 * Those indexes must therefore point into this same list as it stands.
 */
using System;
using System.Collections.Generic;

namespace Mivolix.OCR.Intermediate
{
    /// <summary>
    /// One recognised character; a row whose field count does not match leaves every property at
    /// its default, including a null code.
    /// </summary>
    public class chrinfo : IComparable
    {
        /// <summary>
        /// Orders two characters for reading: on the same line by horizontal centre, otherwise top
        /// to bottom. A null argument makes this one greater, and an argument of another runtime
        /// type throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            if (obj == this)    return 0;

            if (GetType() != obj.GetType())
            throw new ArgumentException("別の型とは比較できません。", "obj");

            //以下の場合は左と判定する
            //・自身のSegの垂直中心が比較対称の範囲にある場合
            //・比較対称のSegの垂直中心が自身の範囲にある場合

            chrinfo comp = obj as chrinfo;

            // Same line when either vertical centre falls within the other's span from top to
            // baseLine. Example: this has top 10 and baseLine 30; comp has top 15 and height 20,
            // so its centre is 25, which lies in 10..30, and the horizontal test decides.
            if(((this.top <= comp.top + comp.height/2) && (this.baseLine >= comp.top + comp.height/2)) ||
               ((comp.top <= this.top + this.height/2) && (comp.baseLine >= this.top + this.height/2)))
            {
                if((this.left + this.width/2) < ((chrinfo)obj).left + ((chrinfo)obj).width/2)
                    return -1;
                else
                    return 1;
            }
            else
            {
                // On different lines, this sorts after comp when its top lies below comp's
                // vertical centre, and before it when its baseLine lies above that centre; e.g.
                // this top 40 against a comp centre of 25 returns 1.
                if(this.top > comp.top + comp.height/2)
                    return 1;
                else if(this.baseLine < comp.top + comp.height/2)
                    return -1;
                else if ((this.left + this.width / 2) < ((chrinfo)obj).left + ((chrinfo)obj).width / 2)
                    return -1;
                else
                    return 1;
            }
        }

        /// <summary>
        /// Builds a character from one split CSV row. Only a row with exactly 34 fields is parsed;
        /// any other count leaves code null, which LoadOcrResultData uses to drop the row. Numbers
        /// use the invariant culture, except err, which uses the current culture, and a malformed
        /// number throws FormatException.
        /// </summary>
        public chrinfo(ref string[] src)
        {
            if(src.Length == 34)
            {
                System.Globalization.CultureInfo c = System.Globalization.CultureInfo.InvariantCulture;

                left = Int32.Parse(src[0], c);
                top = Int32.Parse(src[1], c);
                width = Int32.Parse(src[2], c);
                height = Int32.Parse(src[3], c);
                pointSize = Single.Parse(src[4], c);
                capHeight = Int32.Parse(src[5], c);
                baseLine = Int32.Parse(src[6], c);
                zone = Int32.Parse(src[7], c);
                // Text fields arrive wrapped in double quotes, and Trim strips them from both
                // ends, so a quoted A becomes A.
                code = src[8].Trim(new char[] { '"' });
                // code_hex and info are read as hexadecimal text, so a field of 41 becomes 65.
                code_hex = Convert.ToInt32(src[9], 16);
                err = Int32.Parse(src[10]);
                cntChoices = Int32.Parse(src[11], c);
                ndxChoices = Int32.Parse(src[12], c);
                choice0 = src[13].Trim(new char[] { '"' });
                choice1 = src[14].Trim(new char[] { '"' });
                choice2 = src[15].Trim(new char[] { '"' });
                choice3 = src[16].Trim(new char[] { '"' });
                choice4 = src[17].Trim(new char[] { '"' });
                cntSuggestions = Int32.Parse(src[18], c);
                ndxSuggestions = Int32.Parse(src[19], c);
                suggestion0 = src[20].Trim(new char[] { '"' });
                suggestion1 = src[21].Trim(new char[] { '"' });
                suggestion2 = src[22].Trim(new char[] { '"' });
                suggestion3 = src[23].Trim(new char[] { '"' });
                suggestion4 = src[24].Trim(new char[] { '"' });
                fontAttrib = Int32.Parse(src[25], c);
                ndxFontFace = Int32.Parse(src[26], c);
                info = Convert.ToInt32(src[27], 16);
                makeup = Int32.Parse(src[28], c);
                cellNum = Int32.Parse(src[29], c);
                lang = Int32.Parse(src[30], c);
                lang2 = Int32.Parse(src[31], c);
                spcCount = Int32.Parse(src[32], c);
                spcType = Int32.Parse(src[33], c);
            }
        }

        /// <summary>
        /// Marker character with only code set and zero geometry. LoadOcrResultData inserts these
        /// for line breaks and wide gaps, and UpdateRect skips them because their size is zero.
        /// </summary>
        public chrinfo(string src)
        {
            code = src;
        }

        public int left { get; }
        public int top { get; }
        public int width { get; }
        public int height { get; }
        public float pointSize { get; }
        public int capHeight { get; }
        public int baseLine { get; }
        public int zone { get; }
        public string code { get; }
        public int code_hex { get; }
        public int err { get; }
        public int cntChoices { get; }
        public int ndxChoices { get; }
        public string choice0 { get; }
        public string choice1 { get; }
        public string choice2 { get; }
        public string choice3 { get; }
        public string choice4 { get; }
        public int cntSuggestions { get; }
        public int ndxSuggestions { get; }
        public string suggestion0 { get; }
        public string suggestion1 { get; }
        public string suggestion2 { get; }
        public string suggestion3 { get; }
        public string suggestion4 { get; }
        public int fontAttrib { get; }
        public int ndxFontFace { get; }
        public int info { get; }
        public int makeup { get; }
        public int cellNum { get; }
        public int lang { get; }
        public int lang2 { get; }
        public int spcCount { get; }
        public int spcType { get; }
    }

    public class ChrInfoList : List<chrinfo>, IComparable<ChrInfoList>
    {
        /// <summary>
        /// Bounding box of the characters, set by UpdateRect; marker characters with no size are
        /// left out. Right and Bottom are exclusive, as in OcredObject.
        /// </summary>
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width { get { return Right - Left; } }
        public int Height { get { return Bottom - Top; } }

        /// <summary>
        /// Recomputes Left, Top, Right and Bottom from the characters that have both a width and a
        /// height, with Right and Bottom one past the last covered coordinate. IsSameLine and
        /// CompareTo read these values, so call this first.
        /// </summary>
        public void UpdateRect()
        {
            int left = int.MaxValue;
            int top = int.MaxValue;
            int right = 0;
            int bottom = 0;
            foreach (var ch in this)
            {
                if (ch.width != 0 && ch.height != 0)
                {
                    left = Math.Min(ch.left, left);
                    top = Math.Min(ch.top, top);
                    right = Math.Max(ch.left + ch.width, right);
                    bottom = Math.Max(ch.top + ch.height, bottom);
                }
            }
            // No sized character was seen, so the max-value starting points are replaced and the
            // result is an empty box at 0,0 with Width and Height 0.
            if (right == 0)
            {
                left = top = 0;
            }
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Two words share a line when either one's vertical centre falls inside the other's box,
        /// the rule chrinfo uses for characters.
        /// </summary>
        public static bool IsSameLine(ChrInfoList a, ChrInfoList b)
        {
            return ((a.Top <= b.Top + b.Height / 2) && (a.Bottom >= b.Top + b.Height / 2)) ||
                   ((b.Top <= a.Top + a.Height / 2) && (b.Bottom >= a.Top + a.Height / 2));
        }

        /// <summary>
        /// Reading order of words: upper line first, then left to right.
        /// </summary>
        public int CompareTo(ChrInfoList other)
        {
            if (other == null) return 1;
            if (ReferenceEquals(other, this)) return 0;
            if (IsSameLine(this, other))
            {
                return (Left + Width / 2).CompareTo(other.Left + other.Width / 2);
            }
            // Words on different lines compare by vertical centre; e.g. a word with Top 100 and
            // Height 20 (centre 110) sorts after one centred at 50.
            return (Top + Height / 2).CompareTo(other.Top + other.Height / 2);
        }

        /// <summary>
        /// Convenience overload; the ref call only sets properties on obj, so the caller's object
        /// sees the new box.
        /// </summary>
        public void UpdateOcredObjectRect(OcredObject obj)
        {
            UpdateOcredObjectRect(ref obj);
        }

        /// <summary>
        /// Sets obj's box from the characters at indexes Begin through End inclusive, clipped to
        /// the list length. When the list is empty or End is not greater than Begin, the box is
        /// zeroed instead.
        /// </summary>
        public void UpdateOcredObjectRect(ref OcredObject obj)
        {
            if (obj != null)
            {
                if (this.Count > 0 && obj.End - obj.Begin > 0)
                {
                    int left = int.MaxValue;
                    int top = int.MaxValue;
                    int right = 0;
                    int bottom = 0;

                    for (int i = obj.Begin; i <= obj.End && i < this.Count; i++)
                    {
                        var ocred = this[i];
                        // A coordinate or size of 0 is taken as unknown and skipped, so marker
                        // characters never pull the box toward the origin.
                        left = ocred.left != 0 ? Math.Min(ocred.left, left) : left;
                        top = ocred.top != 0 ? Math.Min(ocred.top, top) : top;
                        // Right and bottom here are the last covered coordinate, not one past it:
                        // a character at left 20 with width 5 gives 24.
                        right = ocred.width != 0 ? Math.Max(ocred.left + ocred.width - 1, right) : right;
                        bottom = ocred.height != 0 ? Math.Max(ocred.top + ocred.height - 1, bottom) : bottom;
                    }

                    obj.Left = left;
                    obj.Top = top;
                    // Width is the last coordinate minus the first: characters spanning 10..14 and
                    // 20..24 give Left 10 and Width 14.
                    obj.Width = right - left;
                    obj.Height = bottom - top;
                }
                else
                {
                    obj.Left = 0;
                    obj.Top = 0;
                    obj.Width = 0;
                    obj.Height = 0;
                }
            }
        }

        /// <summary>
        /// Lowers obj's reliability by one step when any character in Begin..End has an err value
        /// from 65 to 99. The same range rules as in UpdateOcredObjectRect apply, so End equal to
        /// Begin leaves obj unchanged.
        /// </summary>
        public void UpdateReliabilityByCaractorConfidence(ref OcredObject obj)
        {
            if (obj != null && this.Count > 0 && obj.End - obj.Begin > 0)
            {
                for (int i = obj.Begin; i <= obj.End && i < this.Count; i++)
                {
                    var ocred = this[i];

                    //65-99の場合はlessConfidence
                    if (ocred.err > 64 && ocred.err < 100)
                    {
                        // The break limits this to one adjustment per call, however many
                        // low-confidence characters follow.
                        obj.AdjustReliability(-1, "Adjust by charactor confidence value");
                        break;
                    }
                }
            }
        }
    }
}
