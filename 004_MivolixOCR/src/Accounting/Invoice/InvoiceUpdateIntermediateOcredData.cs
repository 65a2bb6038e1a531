/*
 * Splits the character list of an OCR'd page into words. Each run of characters between delimiters
 * becomes an OcredObject with its text, its inclusive Begin and End indexes in the character list,
 * and a rect from ChrInfoList.UpdateOcredObjectRect. The new list replaces
 * interData.ocredObjectList, which the font-size vendor search groups by height.
 */
using System.Collections.Generic;
using Mivolix.OCR.Analyzer;

namespace Mivolix.OCR.Accounting.Invoice
{
    internal class InvoiceUpdateIntermediateOcredData
    {
        /// <summary>
        /// 単語⇒文章(';'文字列)のリストを形成する
        /// </summary>
        /// <param name="interData"></param>
        public void MakeWordList(InvoiceIntermediateOcredData interData)
        {
            // With no character list, the existing ocredObjectList is left as it is.
            if(interData.ChrInfoList != null)
            {
                interData.ocredObjectList = new List<OcredObject>();
                OcredObject ocredObject = new OcredObject();
                int count = 0;
                bool beginFlag = false;

                for(count=0; count < interData.ChrInfoList.Count; ++count)
                {
                    // Space, newline, tab, ';' and '#' end a word, as does any character whose err
                    // is 0xFF; consecutive delimiters add nothing because empty words are skipped.
                    if (interData.ChrInfoList[count].code == " " || interData.ChrInfoList[count].code == "\n" || 
                        interData.ChrInfoList[count].code == "\t" || interData.ChrInfoList[count].code == ";" || 
                        interData.ChrInfoList[count].code == "#" || interData.ChrInfoList[count].err == 0xFF)
                    {
                        if (!string.IsNullOrEmpty(ocredObject.Value) )
                        {
                            // End points to the last character before the delimiter: in "AB C" the
                            // first word has Begin 0 and End 1, and the final word, closed after
                            // the loop with count 4, has Begin 3 and End 3.
                            ocredObject.End = count - 1;        // 間に来た文字は除くエンドにする
                            interData.ChrInfoList.UpdateOcredObjectRect(ocredObject);
                            interData.ocredObjectList.Add(ocredObject);
                            ocredObject = new OcredObject();
                            beginFlag = false;
                        }
                    }
                    else
                    {
                        ocredObject.Value += interData.ChrInfoList[count].code;
                        if (!beginFlag)
                        {
                            ocredObject.Begin = count;
                            beginFlag = true;
                        }
                    }
                }

                // 最後のwordを確保
                if (!string.IsNullOrEmpty(ocredObject.Value))
                {
                    ocredObject.End = count - 1;        // 間に来た文字は除くエンドにする
                    interData.ChrInfoList.UpdateOcredObjectRect(ocredObject);
                    interData.ocredObjectList.Add(ocredObject);
                }
            }
        }
    }
}
