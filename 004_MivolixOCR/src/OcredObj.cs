/*
 * Turns OCR text hits into position ranges that can be compared. A capture comes either from a
 * regex group (MatchCapture) or as stored values that also carry LevenstineDistance,
 * NumberFromBackofList and VendorNameListLength (BiTapCapture). CFoundObject copies any capture's
 * start, inclusive end and text into an OcredObject, keeps the capture itself and can hold a
 * keyword index. Its overlap checks compare these inclusive ranges.
 */
using System.Text.RegularExpressions;

namespace Mivolix.OCR
{
    public class CFoundObject
    {
        public OcredObject OcredObj { get; set; }

        public IOcrCapture CaptureResult { get; private set; }

        /// <summary>
        /// -1 means no keyword index was given, because only the two-argument constructor sets it.
        /// </summary>
        public int KeywordIndex { get; set; } = -1;

        public CFoundObject(IOcrCapture m)
        {
            // End is inclusive: a capture at Index 5 with Length 3 covers 5..7, so End = 5 + 3 - 1
            // = 7. A zero-length capture gets an End one less than its Begin.
            OcredObj = new OcredObject
            {
                Begin = m.Index,
                End = m.Index + m.Length - 1,
                Value = m.Value
            };

            CaptureResult = m;
        }

        public CFoundObject(IOcrCapture m, int keywordIndex)
        {
            KeywordIndex = keywordIndex;
            OcredObj = new OcredObject
            {
                Begin = m.Index,
                End = m.Index + m.Length - 1,
                Value = m.Value
            };

            CaptureResult = m;
        }

        public bool IsOverlappingWithRange(CFoundObject obj)
        {
            // This is an inclusive-range intersection test. For example, 5..7 and 7..9 overlap
            // because they share 7, while 5..7 and 8..9 do not. The result is false when either
            // side has no OcredObj, and obj itself must not be null.
            if (OcredObj != null && obj.OcredObj != null && OcredObj.Begin <= obj.OcredObj.End && OcredObj.End >= obj.OcredObj.Begin)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This runs the same test against a bare OcredObject, and here a null argument returns
        /// false.
        /// </summary>
        public bool IsOverlappingWithRange(OcredObject obj)
        {
            if (OcredObj != null && obj != null && OcredObj.Begin <= obj.End && OcredObj.End >= obj.Begin)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Reads the wrapped regex Group on each access to supply its position, length and matched text
    /// through IOcrCapture.
    /// </summary>
    internal class MatchCapture : IOcrCapture
    {
        public MatchCapture(Group g)
        {
            this.g = g;
        }

        private Group g { get; }

        public int Index
        {
            get
            {
                return g.Index;
            }
        }

        public int Length
        {
            get
            {
                return g.Length;
            }
        }

        public string Value
        {
            get
            {
                return g.Value;
            }
        }
    }

    internal class BiTapCapture : IOcrCapture
    {
        public BiTapCapture(int index, int length, string text, int levenstineDistance, int numberFromBackofList, int vendorNameListLength)
        {
            Index = index;
            Length = length;
            Value = text;

            LevenstineDistance = levenstineDistance;
            NumberFromBackofList = numberFromBackofList;
            VendorNameListLength = vendorNameListLength;
        }

        public int Index { get; set; }

        public int Length { get; set; }

        public string Value { get; set; }

        public int LevenstineDistance { get; set; }

        public int NumberFromBackofList { get; set; }

        public int VendorNameListLength { get; set; }
    }
}
