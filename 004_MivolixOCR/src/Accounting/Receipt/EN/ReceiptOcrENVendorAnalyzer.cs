/*
 * Finds the vendor name in a receipt's OCR text and returns it as one analyzed item under the
 * vendor key, or null when nothing is found. When a dictionary of known vendors is set, their
 * names are searched first with boundaries, then by approximate BiTap matching, then from a short
 * list held back for last, and a hit's text is replaced by the registered name. A fuzzy hit
 * reporting a nonzero distance gives way to a vendor whose registered phone number or URL appears
 * in the text. With no hit at all, phone, then URL, then generic shop-name patterns are tried. The
 * chosen match's rectangle is updated in the OCR data, and its likelihood becomes a reliability
 * adjustment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Accounting.Receipt.EN
{
    public class ReceiptOcrENVendorAnalyzer : IReceiptOcrElementAnalyzer
    {
        /// <summary>
        /// Maps each vendor name to a per-vendor table; this class reads only that table's Tel and
        /// URL lists.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<string>>> vendorInfoDictionary_;
        private const string TelKey = "Tel";
        private const string UrlKey = "URL";
        /// <summary>
        /// Registered URLs containing this text never match in FindFromUrl.
        /// </summary>
        private const string IgnoreUrl = "host.com";
        /// <summary>
        /// Used by FindVendorNameFromUri: a run that starts with two letters and ends in a letter,
        /// 2, 4 or dot, followed by a space or line break.
        /// </summary>
        private const string vendorExpressionBeforeUrl = @"[a-zA-Z]{2,}([a-zA-Z 0-9',\.\-&/!])*[a-zA-Z24\.][ \r\n]";

        public Dictionary<string, Dictionary<string, List<string>>> VendorInfoDictionary
        {
            get
            {
                return vendorInfoDictionary_;
            }
            set
            {
                // Null or empty is stored as given. Otherwise the outer dictionary is copied into
                // a new one that uses the default key comparer, while the inner tables stay shared
                // with the caller, so later edits to them show through.
                if ((value == null) || (0 == value.Count))
                {
                    vendorInfoDictionary_ = value;
                    return;
                }
                Dictionary<string, Dictionary<string, List<string>>> result =
                    new Dictionary<string, Dictionary<string, List<string>>>();
                foreach (KeyValuePair<string, Dictionary<string, List<string>>> data in value)
                {
                    string key = data.Key;
                    result[key] = data.Value;
                }
                vendorInfoDictionary_ = result;
            }
        }

        private string[] CandicateVendorsBoundaries
        {
            get
            {
                // Escaped and wrapped in boundaries in the same order as
                // SearchListWithoutExpression, so a match's KeywordIndex indexes back into that
                // list for the registered name; the result is never null.
                return SearchListWithoutExpression?.Select(s => OcrHelper.AddBoundaries(OcrHelper.ExcapeExpressionString(s)))?.ToArray() ?? new string[0];
            }
        }

        public string[] UsersVendor
        {
            get
            {
                // Null when no dictionary is set.
                return VendorInfoDictionary?.Select(v => v.Key)?.ToArray() ?? null;
            }
        }

        public string Label
        {
            get { return ReceiptOcredData.VendorKey; }
        }

        private string[] SearchListWithoutExpression
        {
            get
            {
                if (VendorInfoDictionary != null)
                {
                    // Longest names come first, and ties keep dictionary order because the sort is
                    // stable; ListLastItem names are removed here because AnalyzeMethod searches
                    // them in a separate last pass.
                    List<string> searchlist = VendorInfoDictionary.Keys.OrderByDescending(s => s.Length).ToList();
                    foreach (string listLastItem in ListLastItem)
                    {
                        if (searchlist.Contains(listLastItem))
                        {
                            searchlist.Remove( listLastItem);
                        }
                    }
                    return searchlist.ToArray();
                }
                else
                {
                    // Without a dictionary the built-in list is used, and that list is empty.
                    return strShopNameList.OrderByDescending(s => s.Length).ToArray();
                }
            }
        }

        private string[] IgnoreList
        {
            get
            {
                return strShopNameNGList;
            }
        }

        private string[] RemoveList
        {
            get
            {
                return strShopNameRemoveList;
            }
        }

        /// <summary>
        /// Accepts a candidate only if it still has four ASCII letters in a row after every
        /// RemoveList pattern is removed; 'Welcome to ABC' loses 'Welcome to' and leaves ' ABC',
        /// which is rejected.
        /// </summary>
        protected bool VendorValidate(ref CFoundObject data)
        {
            string ocredString = data.OcredObj.Value;
            if (data.OcredObj.Value != null)
            {
                foreach (var removeString in RemoveList)
                {
                    ocredString = OcrHelper.ReplaceWithExpressionNocase(removeString, "", ocredString);
                }
            }
            bool found = Regex.IsMatch(ocredString, @"[a-zA-Z]{4,}");
            return found && ocredString.Length > 0;
        }

        public ReceiptOcrAnalyzedData[] AnalyzeMethod(Intermediate.ChrInfoList ocredData, string ocredString)
        {
            CFoundObject foundObj = null;
            double isDefalutValue = 0;
            VenderOcredObject newObj;

            VendorLikelihood vendorlikelihood = null;
            // All three dictionary passes share one shape: search, rank by likelihood, keep the
            // best, then swap the matched text for the registered name through KeywordIndex. An
            // exception in a pass is swallowed and counts as no match.
            if (VendorInfoDictionary != null)
            {
                try
                {
                    vendorlikelihood = OcrHelper.CreateLikelihoodList(
                            ocredString,
                            OcrHelper.SearchString2(ocredString, CandicateVendorsBoundaries, IgnoreList, true, 0, VendorValidate, null, true)).OrderByDescending(vendor => vendor.Likelihood).FirstOrDefault();
                    if (vendorlikelihood != null)
                    {
                        string foundValue1 = SearchListWithoutExpression[vendorlikelihood.FoundObject.KeywordIndex];
                        vendorlikelihood.FoundObject.OcredObj.Value = foundValue1;
                    }
                }
                catch
                {
                    vendorlikelihood = null;
                }

                if (vendorlikelihood == null)
                {
                    try
                    {
                        // Approximate BiTap search over the raw names, tried only when the
                        // boundary search found nothing.
                        vendorlikelihood = OcrHelper.CreateLikelihoodList(
                                ocredString,
                                OcrHelper.SearchStringWithBitAP(ocredString, SearchListWithoutExpression, IgnoreList, true, 0, VendorValidate, null, 4, false))
                                .OrderByDescending(vendor => vendor.Likelihood).FirstOrDefault();
                        if (vendorlikelihood != null)
                        {
                            string foundValue2 = SearchListWithoutExpression[vendorlikelihood.FoundObject.KeywordIndex];
                            vendorlikelihood.FoundObject.OcredObj.Value = foundValue2;
                        }
                    }
                    catch
                    {
                        vendorlikelihood = null;
                    }
                }

                if (vendorlikelihood == null)
                {
                    try
                    {
                        // Names held back from SearchListWithoutExpression are searched last, so
                        // they win only when no other registered name matched.
                        vendorlikelihood = OcrHelper.CreateLikelihoodList(
                                ocredString,
                                OcrHelper.SearchString2(ocredString, ListLastItem, IgnoreList, true, 0, VendorValidate, null, true)).OrderByDescending(vendor => vendor.Likelihood).FirstOrDefault();
                        if (vendorlikelihood != null)
                        {
                            string foundValue3 = ListLastItem[vendorlikelihood.FoundObject.KeywordIndex];
                            vendorlikelihood.FoundObject.OcredObj.Value = foundValue3;
                        }
                    }
                    catch
                    {
                        vendorlikelihood = null;
                    }
                }
            }
            // The winning likelihood is later added to the returned object's reliability; it stays
            // 0 when no dictionary pass matched.
            if (vendorlikelihood != null)
            {
                foundObj = vendorlikelihood?.FoundObject;
                isDefalutValue = vendorlikelihood.Likelihood;
            }

            // A fuzzy hit with a nonzero distance is replaced by a vendor found through a
            // registered phone number, or failing that through a registered URL. Only when neither
            // exists is the fuzzy hit kept, at 10 points less. In every case the adjustment is set
            // to 1.
            if (foundObj?.CaptureResult is BiTapCapture biTap && biTap.LevenstineDistance > 0)
            {
                CFoundObject foundFromTel = FindFromTel(ocredString);
                if (foundFromTel != null)
                    foundObj = foundFromTel;
                else
                {
                    CFoundObject foundFromUrl = FindFromUrl(ocredString);
                    if (foundFromUrl != null)
                        foundObj = foundFromUrl;
                    else
                        foundObj.OcredObj.AdjustReliability(-10, "Found by bitap");
                }
                isDefalutValue = 1;
            }

            if (foundObj == null)
            {
                // With no name hit, the phone lookup runs before the URL lookup; both return null
                // when no dictionary is set.
                foundObj = FindFromTel(ocredString) ?? FindFromUrl(ocredString);
            }

            if (foundObj == null)
            {
                // Last resort: generic shop-name patterns, which cost 30 points; if none matches,
                // the method returns null and produces no vendor item.
                foundObj = OcrHelper.SearchString(
                        ocredString, shopNameRegex, IgnoreList, true, 0, VendorValidate);
                if (foundObj == null)
                    return null;

                foundObj.OcredObj.AdjustReliability(-30, "found by expression");
                foreach (string removeString in RemoveList)
                {
                    // 削除リストに登録されている文字列を削除
                    foundObj.OcredObj.Value =
                        OcrHelper.ReplaceWithExpressionNocase(removeString, "", foundObj.OcredObj.Value);
                }
                // Index 3 is the only pattern in shopNameRegex containing '[.]com', so a
                // domain-style hit leads to a search for a nearby name line.
                if (foundObj.KeywordIndex != -1
                    && shopNameRegex[foundObj.KeywordIndex].IndexOf(@"[.]com") != -1)  //shop.comを発見した場合、////までの範囲を探す
                {
                    foundObj = FindVendorNameFromUri(ocredString, foundObj);
                }
            }

            // 他の値と紐付けるために必要
            ocredData.UpdateOcredObjectRect(foundObj.OcredObj);

            // 文字列のみ余白を削除
            if (foundObj.OcredObj != null && foundObj.OcredObj.Value != null)
                foundObj.OcredObj.Value = foundObj.OcredObj.Value?.Trim();

            // The object is built after the rectangle update and the trim; isDefalutValue adds the
            // winning likelihood, 1 for a replaced fuzzy hit, or 0.
            newObj = new VenderOcredObject(foundObj.OcredObj);
            newObj.AdjustReliability(isDefalutValue, string.Empty);

            return new[] { new ReceiptOcrAnalyzedData(Label, newObj) };
        }

        private CFoundObject FindFromTel(string ocredString)
        {
            // Takes one phone number from the text and returns it relabeled with the first vendor,
            // in dictionary enumeration order, whose Tel list holds that number as normalized by
            // NormalizeTelNo, with its rectangle info reset.
            CFoundObject returnValue = null;
            if (VendorInfoDictionary == null)
                return null;
            CFoundObject telNo = OcrHelper.SearchString(
                ocredString, ReceiptOcrTelNoAnalyzer.SearchTelNoList, IgnoreList, true, 0);
            foreach (string vendorName in VendorInfoDictionary.Keys)
            {
                if (VendorInfoDictionary[vendorName].ContainsKey(TelKey))
                {
                    // Registered numbers must already be in normalized form, because they are
                    // compared with == against the normalized OCR number.
                    int resultIndex = VendorInfoDictionary[vendorName][TelKey].FindIndex((s) => s == ReceiptOcrTelNoAnalyzer.NormalizeTelNo(telNo?.OcredObj?.Value));
                    if (resultIndex >= 0)
                    {
                        telNo.OcredObj.Value = vendorName.Trim();
                        returnValue = telNo;
                        break;
                    }
                }
            }
            returnValue?.OcredObj?.ResetRectInfo();
            return returnValue;
        }

        private CFoundObject FindFromUrl(string ocredString)
        {
            // Takes one URL, trims and lowercases it, and returns it relabeled with the first
            // vendor whose URL list holds exactly that string; since only the OCR side is
            // lowercased, a registered URL with capital letters never matches.
            CFoundObject returnValue = null;
            if (VendorInfoDictionary == null)
                return null;
            CFoundObject url = OcrHelper.SearchString(
                ocredString, ReceiptOcrURLAnalyzer.SearchURLList, IgnoreList, true, 0);
            if (url != null)
            {
                string urlString = url?.OcredObj?.Value?.Trim()?.ToLowerInvariant() ?? string.Empty;
                foreach (string vendorName in VendorInfoDictionary?.Keys)
                {
                    if (VendorInfoDictionary[vendorName].ContainsKey(UrlKey))
                    {
                        int resultIndex = VendorInfoDictionary[vendorName][UrlKey].FindIndex((s) => s == urlString && !s.Contains(IgnoreUrl));
                        if (resultIndex >= 0)
                        {
                            url.OcredObj.Value = vendorName.Trim();
                            returnValue = url;
                            returnValue.OcredObj.ResetRectInfo();
                            break;
                        }
                    }
                }
            }
            returnValue?.OcredObj?.ResetRectInfo();
            return returnValue;
        }
        /// <summary>
        /// Given a hit on the domain pattern, checks the first four matches of
        /// vendorExpressionBeforeUrl, skipping any that overlap the hit, for text that contains the
        /// hit's value or is contained in it, ignoring case.
        /// </summary>
        private CFoundObject FindVendorNameFromUri(string ocredString, CFoundObject foundObj)
        {
            /// s.com よりも前に出てくる、顧客名以外にマッチしそうな英文を無視リストに登録しない。
            /// 実質的に "Service" という記録している人が少ないと思われる名前だけ無視リストに入っている
            foreach (var item in
                OcrHelper.SearchStrings(
                    ocredString,
                    new string[] { vendorExpressionBeforeUrl },
                    IgnoreList, VendorValidate).Select((Value, Index) => new { Index, Value }))
            {
                // Index counts every match, so only matches 0 to 3 are examined.
                if (item.Index > 3)
                {
                    break;
                }
                if (item != null)
                {
                    /// 比較する文字列に空白、カンマ、ハイフン、スラッシュ、エクスクラメーション、アンド記号 があれば取り除く
                    if (!item.Value.IsOverlappingWithRange(foundObj))
                    {
                        // Spaces, commas, hyphens, slashes and exclamation marks are dropped and
                        // '&' becomes 'and' before comparing. With a hit value of 'bluebird', the
                        // line 'Bluebird Cafe' becomes 'BluebirdCafe', contains the hit ignoring
                        // case, and replaces it.
                        string value1 = item.Value?.OcredObj?.Value?.Replace(" ", "") ?? "";
                        value1 = value1.Replace(",", "");
                        value1 = value1.Replace(",", "");
                        value1 = value1.Replace("-", "");
                        value1 = value1.Replace("/", "");
                        value1 = value1.Replace("!", "");
                        value1 = value1.Replace("&", "and");

                        if (value1.IndexOf(foundObj.OcredObj.Value, StringComparison.OrdinalIgnoreCase) != -1
                            || foundObj.OcredObj.Value.IndexOf(value1, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            // Only the first qualifying line is taken, and it goes through the
                            // same RemoveList filtering as the fallback match.
                            foundObj = item.Value;
                            //候補の文字列をフィルターに通(過去に見つかっている国公共団体名やULRを削除)す
                            foreach (string removeString in RemoveList)
                            {
                                foundObj.OcredObj.Value = OcrHelper.ReplaceWithExpressionNocase(removeString, "", foundObj.OcredObj.Value);
                            }
                            break;
                        }
                    }
                }
            }
            return foundObj;
        }

        /// <summary>
        /// Built-in name list, used only when no dictionary is set; it is empty.
        /// </summary>
        private string[] strShopNameList = new string[0];
        /// <summary>
        /// Passed as the ignore list to every vendor, phone and URL search in this class.
        /// </summary>
        private string[] strShopNameNGList = new string[]
        {
            "Thank[ ]?you", @"[#\*$""]+", "HMSHOST", "tastesonthefly", @"GGI\*", "Amount", "survey", "Sales", "Receipt",
            "Voice", "Fax", "Email", "Page", @"\r\n\d+\r\n", "Welcome to our", "signature", "accnt", "amex", "visa",
            "EXCHANGE", "PURCHASE"
        };
        /// <summary>
        /// Regex patterns deleted from candidates in VendorValidate and from fallback and
        /// domain-derived names, applied in array order.
        /// </summary>
        private string[] strShopNameRemoveList = new string[]
        {
            "www.", "//", @"\.com", @"\bWelcome to\b", @"\bWelcome\b", @"\bvisiting\b", @"\bFOR SHO..ING A.\b",
            @"\r", @"\n", @"\btell\b", @"\btalkto\b", @"\blistens\b", @"\binform\b", @"\breward\b", @"\bfeedback\b",
            @"\bvisit\b", @"\bus\b", @"\bfor\b", @"\bat\b", @"\bStores of\b", @"\byour\b"
        };
        /// <summary>
        /// Fallback patterns; the position of the '[.]com' entry matters because AnalyzeMethod
        /// checks the matched index against it.
        /// </summary>
        private string[] shopNameRegex = new string[]
        {
            @"..?elcome to [a-zA-Z]{2,}([a-zA-Z 0-9',\.\-&/!])*[a-zA-Z24\.][ \r\n!]",
            "visiting ([a-zA-Z -]+){3,}",
            @"FOR SHO..ING A. [a-zA-Z]{2,}([a-zA-Z 0-9',\.\-&/!])*[a-zA-Z24\.][ \r\n!]",
            @"[a-zA-Z\-]+[.]com",
            @"[a-zA-Z]{1,}([a-zA-Z 0-9',\.\-&/!])*[a-zA-Z24\.][ \r\n!]"
        };
        /// <summary>
        /// Excluded from the first two dictionary passes and searched only in the third; that pass
        /// can return a name from this list even if it is not a dictionary key.
        /// </summary>
        private string[] ListLastItem = new string[] { "CHASE", "LAKEWOOD", "rewards", "PAYLESS" };
    }
}
