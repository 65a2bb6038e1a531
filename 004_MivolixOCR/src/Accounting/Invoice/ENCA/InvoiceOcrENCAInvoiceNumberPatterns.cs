/*
 * Canada/US invoice number patterns that replace the English keyword lists. The layout keywords
 * cover English and French label spellings, including forms with character substitutions; the
 * ignore list names words and number shapes to drop from candidate text; a short keyword list
 * drives the number search. SearchInvoiceNoList and SearchNumberList turn keyword lists into full
 * regexes by appending INVOICENUMBER_EXPRESSION, so the label and the number must sit side by
 * side. Every getter builds a new array on each read.
 */
using Mivolix.OCR.Accounting.Invoice.EN;
using System.Collections.Generic;
using System.Linq;

namespace Mivolix.OCR.Accounting.Invoice.ENCA
{
    public class InvoiceOcrENCAInvoiceNumberPatterns : InvoiceOcrENInvoiceNumberPatterns
    {
        /// <summary>
        /// 請求番号解析キーワードリスト
        /// </summary>
        public override string[] SearchInvoiceNumberKeywordForLayoutAnalysis
        {
            get
            {
                // These fragments carry no line anchors, and several lack a leading \b, so they
                // also match inside longer text; for example no\s?facture\b matches within 'uno
                // facture'.
                return new string[]
                {
                    @"\binvoice\s?no\.:\b",
                    @"\bour\s?invoice\s?no\b",
                    @"\binvoice/order\s?#/?",
                    @"\bfacture/invoice\s?#?",
                    @"\binvoice/facture",
                    @"\binvoke\s?#",
                    @"\binvoic\s?no\b",
                    @"invoi[cd]e\s*number:?",
                    @"no\s?facture\b",
                    @"invoice\s*no\:?\b",
                    @"inv\.\sno\.\:?",  // ↓順番注意！
                    @"invo[(ic)k]e\s?no\.?",
                    @"invoice\s?no\.",
                    @"invoice\s*no.\b",
                    @"invoice\sID\b",
                    @"invoice\snr\.?\b",
                    @"\bi\s*nv#",
                    @"invoice/order\:",
                    "invoice/order:\\b",
                    @"[1li]nvoi[ct]e\s?(#|(::))",
                    @"[1li]nvo[ti][ct]e\s?((it)|(4I)|(ft)|0)\b",
                    @"[1li]nvoi[ct]e\.?\*",  //例："Invoice."のあとに、半角アスタリスクあり
                    @"\.i.00E\s?#",
                    @"\bvow\s?4t",  // Invoice
                    @"\binvoice\s?-\s?facture\b",
                    @"\bsummary\sinvoice\b",
                    @"\bbill\s?no\s?:",
                    @"\bcredit\s?number\b",
                    @"\bcredit\s?no\b"
                };
            }
        }


        /// <summary>
        /// 解析キーワード消去ワードリスト
        /// </summary>
        public override string[] IgnoreListforWordList
        {
            get
            {
                // The last entry removes digit-slash runs such as 3/8/17: \d+ takes 3, then [/\d]*
                // takes /8/17. The \n entry matches a line break itself.
                return new string[]
                {
                    @"\b\d+\%\b",
                    @"\bdate\b",
                    @"\bdue\sdate\b",
                    @"\bdue\b",
                    @"\bterms\b",
                    @"\benclose\b",
                    @"\bpage\b",
                    @"\bsummary\b",
                    @"\btotal\b",
                    @"\benclosed",
                    @"\bbill\b",
                    @"\bdiscount\b",
                    @"\baccount\b",
                    @"\bNth\b",
                    @"\btransaction\b",
                    @"\bpieces\b",
                    @"\bamt\b",
                    @"\bbalance\b",
                    @"\bacctid\b",
                    @"\bamount\b",
                    @"\n",
                    @"\bmen\b",
                    @"\bmay\b",
                    @"\border\b",
                    @"\beffective\b",
                    @"\bship\b",
                    @"\baddress\b",
                    @"\bdeduct\b",
                    @"\bcust.\b",
                    @"\bvia\b",
                    @"\binsurance\b",
                    @"\balehouse\b",
                    @"\briley\b",
                    @"\bexpiration\b",
                    @"\brev\b",
                    @"\bcapital\b",
                    @"\battention\b",
                    @"\bjordan\b",
                    @"\bcasey\b",
                    @"\bbusiness\b",
                    @"\bcustomer\b",
                    @"\b\d+\/[/\d]*\b"
                };
            }
        }

        /// <summary>
        /// 請求番号検索キーワードリスト
        /// </summary>
        public override string[] SearchInvoiceNumberKeywords
        {
            get
            {
                // The last keyword accepts l, i or 1 first and p or c, c or e later, so invoice,
                // lnvoice and 1nvoipe all match; the closing \b needs a word boundary, so 'invoice
                // 123' matches but a number glued onto the word, as in 'invoice123', does not.
                return new string[]
                {
                    @"\binvoice\s?no\.:\b",
                    @"\border\s?number\b",
                    @"\binvoice\s?:",
                    @"\border\s?#",
                    @"\b[li1]nvoi[pc][ce]\s*\b"
                };
            }
        }

        /// <summary>
        /// 請求番号検索文字列の配列
        /// </summary>
        public override string[] SearchInvoiceNoList
        {
            get
            {
                List<string> list = new List<string>();
                foreach (string keyword in SearchInvoiceNumberKeywords)
                {
                    // For example \border\s?# becomes that keyword immediately followed by
                    // INVOICENUMBER_EXPRESSION, with nothing inserted between; output order
                    // follows keyword order, and an empty keyword list yields an empty array.
                    list.Add(keyword + INVOICENUMBER_EXPRESSION);
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// 番号検索文字列の配列
        /// </summary>
        public override string[] SearchNumberList
        {
            get
            {
                List<string> list = new List<string>();
                // SearchNumberKeywords is not overridden in this class, so these keywords come
                // from the inherited pattern class while the suffix is the same
                // INVOICENUMBER_EXPRESSION.
                foreach (string keyword in SearchNumberKeywords)
                {
                    list.Add(keyword + INVOICENUMBER_EXPRESSION);
                }
                return list.ToArray();
            }
        }

    }
}
