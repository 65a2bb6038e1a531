/*
 * Writes receipts to a new QIF file, overwriting any existing one, as ASCII text. An optional
 * account block comes first, then one transaction per receipt, each a series of field lines closed
 * by '^'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ReceiptDB.Model;

namespace QifUtility
{
    public class QifWriter
    {
        /// <summary>
        /// With useAccount the output names the account and uses accountType as the transaction
        /// type header; otherwise transactions go under "!Type:Cash".
        /// </summary>
        public void Write(string path, IEnumerable<ReceiptInfo> receipts, bool useAccount, string accountName, string accountType)
        {
            using (StreamWriter sw = new StreamWriter(File.Create(path), Encoding.ASCII))
            {
                if (useAccount)
                {
                    sw.WriteLine("!Account");
                    sw.WriteLine("N" + accountName);
                    sw.WriteLine("T" + accountType);
                    sw.WriteLine("^");
                    sw.WriteLine("!Type:" + accountType);
                    WriteQIFBody(sw, receipts);
                }
                else
                {
                    sw.WriteLine("!Type:Cash");
                    WriteQIFBody(sw, receipts);
                }
            }
        }

        private void WriteQIFBody(StreamWriter sw, IEnumerable<ReceiptInfo> receipts)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var receipt in receipts)
            {
                sb.Clear();
                sb.Append(GetReceiptqifData(receipt));
                sw.Write(sb);
                sw.WriteLine("^");
            }
        }

        /// <summary>
        /// Builds fields in a fixed order: date, total, payee, memo, category. Fields that return
        /// empty are left out, so each field line appears only when the receipt has that value.
        /// </summary>
        private static string GetReceiptqifData(ReceiptInfo receipt)
        {
            var methods = new GetReceiptValueString[] {
                GetDateString,
                GetTotalString,
                GetVenderString,
                GetCommentString,
                GetClassificationString,
            };
            StringBuilder sb = new StringBuilder();
            foreach (var method in methods)
            {
                var line = method(receipt);
                if (!string.IsNullOrEmpty(line))
                {
                    sb.AppendLine(line);
                }
            }
            return sb.ToString();
        }

        private static string GetDateString(ReceiptInfo receipt)
        {
            if (receipt.DateIssued.HasValue)
            {
                var date = receipt.DateIssued.Value;
                // Month and day are not zero-padded: month 3, day 5 gives "D3/5/" followed by the
                // year.
                return $"D{date.Month}/{date.Day}/{date.Year}";
            }
            else
            {
                return string.Empty;
            }
        }

        private static string GetTotalString(ReceiptInfo receipt)
        {
            // The sign is inverted so receipts are recorded as spending: 12.5 gives "T-12.50" and
            // -3 gives "T3.00". N2 adds group separators, e.g. "T-1,234.50", in the invariant
            // culture so that the decimal point stays '.'.
            return receipt.Total < 0 ? FormattableString.Invariant($"T{Math.Abs(receipt.Total):N2}") : FormattableString.Invariant($"T-{receipt.Total:N2}");
        }

        private static string GetVenderString(ReceiptInfo receipt)
        {
            return string.IsNullOrEmpty(receipt.Vendor) ? string.Empty : $"P{receipt.Vendor}";
        }

        /// <summary>
        /// Only the first line of the comments is kept, cut to 74 characters.
        /// </summary>
        private static string GetCommentString(ReceiptInfo receipt)
        {
            if (!string.IsNullOrEmpty(receipt.Comments))
            {
                var lines = receipt.Comments.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                if (lines.Length >= 1)
                {
                    return $"M{(lines[0].Length < 74 ? lines[0] : lines[0].Substring(0, 74))}";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Slashes in either part become '_' so they cannot act as separators in the L field.
        /// Category "Food/Drink" with subcategory "Lunch" gives "LFood_Drink:Lunch". A subcategory
        /// is ignored when the category is empty. The joined text is cut to 40 characters.
        /// </summary>
        private static string GetClassificationString(ReceiptInfo receipt)
        {
            if (!string.IsNullOrEmpty(receipt.Category))
            {
                var category = receipt.Category.Replace("/", "_");
                if (!string.IsNullOrEmpty(receipt.SubCategory))
                {
                    var subcategory = receipt.SubCategory.Replace("/", "_");
                    category += ":" + subcategory;
                }
                return $"L{(category.Length < 40 ? category : category.Substring(0, 40))}";
            }
            return string.Empty;
        }

        /// <summary>
        /// Shared signature of the field builders that GetReceiptqifData calls in turn.
        /// </summary>
        private delegate string GetReceiptValueString(ReceiptInfo receiptInfo);
    }
}
