/*
 * Writes receipts as a tax-exchange text file: a header with a version marker and today's date,
 * then one detail record (TD) and one summary record (TS) per receipt, each closed by a caret
 * line. The category table loaded in the constructor supplies the number written after "N", looked
 * up from each receipt's TaxCategory ID.
 */
using ReceiptDB.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace TfxUtility
{
    public class TurboTaxWrite
    {
        private TaxCategoryUtility util;
        /// <summary>
        ///　カテゴリ定義ファイルのパス
        /// </summary>
        /// <param name="path"></param>
        public TurboTaxWrite(string path)
        {
            util = new TaxCategoryUtility(path);
        }

        public void Write(string path, IEnumerable<ReceiptInfo> receipts)
        {
            // File.Create overwrites an existing file, and the using block flushes and closes it
            // even if writing fails.
            using (StreamWriter sw = new StreamWriter(File.Create(path), Encoding.ASCII))
            {
                DateTime dt = DateTime.Now;
                sw.WriteLine("V042\nAMivolixScanSmart\nD" + DateString(dt) + "\n^");

                WriteTAXBody(sw, receipts);
            }
        }

      

        private string DateString(DateTime dt)
        {
            // Gives month/day/year with no zero padding, so single-digit months and days take one
            // character.
            return string.Format($"{dt.Month}/{dt.Day}/{dt.Year}");
        }

        private void WriteTAXBody(StreamWriter sw, IEnumerable<ReceiptInfo> receipts)
        {
            StringBuilder tdTextBuilder = new StringBuilder();
            StringBuilder tsTextBuilder = new StringBuilder();

            foreach (var receipt in receipts)
            {
                tdTextBuilder.Clear();
                tsTextBuilder.Clear();
                tdTextBuilder.Append(GetReceipttaxTDData(receipt));
                tsTextBuilder.Append(GetReceipttaxTSData(receipt));

                // An unknown TaxCategory gives an empty number, which leaves the line as just "N".
                sw.WriteLine("TD\nN" + util.GetNumberFromID(receipt.TaxCategory) + "\nC1\nL1");
                sw.WriteLine(tdTextBuilder);
                sw.WriteLine("^");
                sw.WriteLine("TS\nN" + util.GetNumberFromID(receipt.TaxCategory) + "\nC1\nL1");
                sw.WriteLine(tsTextBuilder);
                sw.WriteLine("^");
            }
        }

        private string GetReceipttaxTDData(ReceiptInfo receipt)
        {
            // TXF amounts are written with two decimals and a '.' whatever the current culture.
            string textLine1st = string.Format(CultureInfo.InvariantCulture, "$-{0:0.00}\n", receipt.Total);
            // Amounts use the invariant culture with two decimals, so 12.5 becomes "12.50"; the
            // date part is omitted when DateIssued has no value.
            string textLine2th = "X"
                + (receipt.DateIssued.HasValue ? DateString(receipt.DateIssued.Value) + " " : string.Empty)
                + "MivolixScanSmart Receipt $"
                + receipt.Total.ToString("0.00", CultureInfo.InvariantCulture) + "    detail";

            return textLine1st + textLine2th;
        }

        private string GetReceipttaxTSData(ReceiptInfo receipt)
        {
            string textLine1st = string.Format(CultureInfo.InvariantCulture, "$-{0:0.00}", receipt.Total);

            return textLine1st;
        }
    }
}
