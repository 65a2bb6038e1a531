/*
 * Finds the shop name on an OCR'd receipt string. AnalyzeMethod first searches for the known
 * vendor names, which are the keys of VendorInfoDictionary or the built-in list. It scores each
 * hit with CreateLikelihoodList and keeps the best one. If that hit is a fuzzy bitap match, or
 * there is no hit at all, it tries to map a phone number or URL on the receipt back to a
 * dictionary vendor. As a last resort it uses generic regex patterns, strips filler words from the
 * result and, for a ".com" match, looks for a nearby line that agrees with the domain. The chosen
 * text is trimmed, positioned through UpdateOcredObjectRect and wrapped in a VenderOcredObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Receipt.EN
{
	public class ReceiptOcrENVendorAnalyzer: IReceiptOcrElementAnalyzer
	{
		private string[] strShopNameList = new string[] { };


		/// <summary>
		/// Passed as the ignore list to every vendor, phone and URL search in this class, and to
		/// the candidate search in FindVendorNameFromUri.
		/// </summary>
		private string[] strShopNameNGList = new string[] {
			"Thank[ ]?you",
			"[#\\*$\"]+",
			"HMSHOST",
			"tastesonthefly",
			"GGI\\*",
			"Amount",
			"survey",
			"Sales",
			"Receipt",
			"Voice",
			"Fax",
			"Email",
			"Page",
			"\\r\\n\\d+\\r\\n",
			"Welcome to our",
			"signature",
			"accnt",
			"amex",
			"visa",
			"EXCHANGE" ,
			"PURCHASE",
		};

		/// <summary>
		/// Deleted case-insensitively from a candidate, both inside VendorValidate and when
		/// cleaning a pattern-found name. For example, "Welcome to Acme" becomes " Acme". The "\r"
		/// and "\n" entries also join a name that was split across lines.
		/// </summary>
		private string[] strShopNameRemoveList = new string[] {
			"www.",
			"//",
			"\\.com",
			"\\bWelcome to\\b",
			"\\bWelcome\\b",
			"\\bvisiting\\b",
			"\\bFOR SHO..ING A.\\b",
			"\\r",
			"\\n",
			"\\btell\\b",
			"\\btalkto\\b",
			"\\blistens\\b",
			"\\binform\\b",
			"\\breward\\b",
			"\\bfeedback\\b",
			"\\bvisit\\b",
			"\\bus\\b",
			"\\bfor\\b",
			"\\bat\\b",
			"\\bStores of\\b",
			"\\byour\\b"
		};

		/// <summary>
		/// Generic patterns appended after the known names in SearchListWithExpression.
		/// KeywordIndex indexes that combined list, and AnalyzeMethod recognises the URL pattern by
		/// its literal "[.]com" text, so that text must stay in it. The last entry matches almost
		/// any run of words ending in a space, a line break or "!".
		/// </summary>
		private string[] shopNameRegex = new string[] {
			"..?elcome to [a-zA-Z]{2,}([a-zA-Z 0-9',\\.\\-&/!])*[a-zA-Z24\\.][ \\r\\n!]",
			"visiting ([a-zA-Z -]+){3,}",
			"FOR SHO..ING A. [a-zA-Z]{2,}([a-zA-Z 0-9',\\.\\-&/!])*[a-zA-Z24\\.][ \\r\\n!]",
			@"[a-zA-Z\-]+[.]com",
			"[a-zA-Z]{1,}([a-zA-Z 0-9',\\.\\-&/!])*[a-zA-Z24\\.][ \\r\\n!]",
		};

		/// <summary>
		/// Names that are moved to the end of the known-name list whatever their length, so they
		/// are tried after every other known name.
		/// </summary>
		private string[] ListLastItem = new string[] { "CHASE", "LAKEWOOD", "rewards", "PAYLESS" };

		private const string TelKey = "Tel";
		private const string UrlKey = "URL";
		private const string IgnoreUrl = "host.com";

		/// <summary>
		/// Maps vendor name to a key ("Tel" or "URL") and then to that vendor's known values. When
		/// it is null, FindFromTel and FindFromUrl return null and the empty built-in name list is
		/// used.
		/// </summary>
		public Dictionary<string, Dictionary<string, List<string>>> VendorInfoDictionary { get; set; }

		public string[] UsersVendor => VendorInfoDictionary?.Select(v => v.Key).ToArray();

		public string Label { get { return ReceiptOcredData.VendorKey; } }

		private string[] SearchListWithExpression
		{
			get {
				// Known names come first, so any KeywordIndex past their count points at a
				// shopNameRegex pattern.
				return SearchListWithoutExpression.Concat(this.shopNameRegex).ToArray();
			}
		}

		private string[] SearchListWithoutExpression {
			get {
				if (VendorInfoDictionary != null) {
					// Longest first, so "Runner Pro" is tried before "Runner". The loop then moves
					// each ListLastItem name that is present to the tail, keeping the order those
					// names have in ListLastItem.
					List<string> list = VendorInfoDictionary.Keys.OrderByDescending(s => s.Length).ToList();
					foreach (string latest in this.ListLastItem) {
						if (list.Contains(latest)) {
							list.Remove(latest);
							list.Add(latest);
						}
					}
					return list.ToArray();
				}
				else{
					return this.strShopNameList.OrderByDescending((string s) => s.Length).ToArray();
				}
			}
		}

		private string[] IgnoreList {
			get { return this.strShopNameNGList; }
		}

		private string[] RemoveList {
			get { return this.strShopNameRemoveList; }
		}

		/// <summary>
		/// VendorName with vaild character only.
		/// </summary>
		protected bool VendorValidate(ref CFoundObject data)
		{
			// A candidate passes when, after the RemoveList words are stripped, it still holds
			// four ASCII letters in a row. "Welcome to Acme" passes; "Welcome to us" leaves only
			// spaces and fails.
			string vendorName = data.OcredObj.Value;
			if(data.OcredObj.Value != null )
			foreach (string r in RemoveList) {
					vendorName= OcrHelper.ReplaceWithExpressionNocase(r, "", vendorName);
			}
			return Regex.IsMatch(vendorName, "[a-zA-Z]{4,}") && vendorName.Length > 0;
		}

		public ReceiptOcrAnalyzedData[] AnalyzeMethod(ChrInfoList ocredData, string ocredString)
		{
			CFoundObject resultFoundObj = null;
			double resultReliability = 0;
			// Scores every known-name hit and keeps the highest. FirstOrDefault yields null when
			// nothing matched.
			VendorLikelihood maxLikelihoodVendor = CreateLikelihoodList(ocredString, OcrHelper.SearchString2(ocredString, SearchListWithoutExpression, IgnoreList, true, 0, VendorValidate, null, 4))
				.OrderByDescending(v => v.Likelihood)
				.FirstOrDefault();
			resultFoundObj = maxLikelihoodVendor?.FoundObject;
			resultReliability = maxLikelihoodVendor == null ? resultReliability : maxLikelihoodVendor.Likelihood;

			// A bitap capture with a nonzero distance is a fuzzy hit, so an exact phone or URL
			// match from the dictionary is preferred. The fuzzy hit is kept only if neither
			// matches, and then loses 10 reliability. In all three cases the reliability applied
			// later is 1.0 rather than the score.
			if (resultFoundObj?.CaptureResult is BiTapCapture && ((BiTapCapture)resultFoundObj.CaptureResult).LevenstineDistance > 0)
			{
				var telObj = FindFromTel(ocredString);
				if (telObj != null) {
					resultFoundObj = telObj;
				}
				else {
					var urlObj = FindFromUrl(ocredString);
					if (urlObj != null) {
						resultFoundObj = urlObj;
					}
					else {
						resultFoundObj.OcredObj.AdjustReliability(-10, "Found by bitap");
					}
				}
				resultReliability = 1.0;
			}
			else {

				// Nothing found in the vendor list: search by tel or url
				if (resultFoundObj == null) {
					resultFoundObj = FindFromTel(ocredString);
				}
				if (resultFoundObj == null) {
					resultFoundObj = FindFromUrl(ocredString);
				}
			}


			// Fallback pattern search. It costs 30 reliability, and its value has the RemoveList
			// words stripped, as VendorValidate did.
			if (resultFoundObj == null) {
				resultFoundObj = OcrHelper.SearchString(ocredString, SearchListWithExpression, IgnoreList, true, 0, VendorValidate, null, 4);
				if (resultFoundObj == null) {
					return null;
				}

				resultFoundObj.OcredObj.AdjustReliability(-30, "found by expression");
				foreach (string item in RemoveList) {
					resultFoundObj.OcredObj.Value = OcrHelper.ReplaceWithExpressionNocase(item, "", resultFoundObj.OcredObj.Value);
				}
				// KeywordIndex -1 means no pattern index. When the ".com" pattern won, a
				// plain-text line matching the domain replaces the URL text if one exists.
				if (resultFoundObj.KeywordIndex != -1 && SearchListWithExpression[resultFoundObj.KeywordIndex].IndexOf(@"[.]com") != -1) {
					resultFoundObj = this.FindVendorNameFromUri(ocredString, resultFoundObj);
				}
			}

			OcredObject resultOcredObj = resultFoundObj.OcredObj;
			// Passed by ref, so the call may replace the object; hence the null check that
			// follows.
			ocredData.UpdateOcredObjectRect(ref resultOcredObj);
			if (resultOcredObj != null) {
				resultOcredObj.Value = resultOcredObj.Value?.Trim();
			}

			var venderOcredObject = new VenderOcredObject(resultOcredObj);
			// Adds the likelihood score, or 1.0 after a fuzzy hit, or 0 when only the phone, URL
			// or pattern search found the name.
			venderOcredObject.AdjustReliability(resultReliability, string.Empty);

			return new ReceiptOcrAnalyzedData[] { new ReceiptOcrAnalyzedData(Label, venderOcredObject) };
		}

		/// <summary>
		/// Takes the first phone number found, normalises it with NormalizeTelNo and returns it
		/// renamed to the first vendor whose "Tel" list holds that number. The rectangle is reset
		/// because the position belongs to the number, not to a name.
		/// </summary>
		private CFoundObject FindFromTel(string ocredString)
		{
			CFoundObject result = null;
			if (VendorInfoDictionary == null) {
				return null;
			}

			var telNo = OcrHelper.SearchString(ocredString, ReceiptOcrTelNoAnalyzer.SearchTelNoList, IgnoreList, true, 0);

			foreach (var tel in VendorInfoDictionary.Keys) {

				if (VendorInfoDictionary[tel].ContainsKey(TelKey)) {
					if (VendorInfoDictionary[tel][TelKey].FindIndex(s => s == ReceiptOcrTelNoAnalyzer.NormalizeTelNo(telNo?.OcredObj?.Value)) >= 0) {
						telNo.OcredObj.Value = tel.Trim();
						result = telNo;
						break;
					}
				}
			}

			result?.OcredObj?.ResetRectInfo();
			return result;
		}

		/// <summary>
		/// Same as FindFromTel for the first URL, which is compared trimmed and lower-cased. Stored
		/// URLs containing "host.com" never match. With no URL found, the empty string is compared.
		/// </summary>
		private CFoundObject FindFromUrl(string ocredString)
		{
			CFoundObject result = null;
			if (VendorInfoDictionary == null) {
				return null;
			}

			CFoundObject url=OcrHelper.SearchString(ocredString, ReceiptOcrURLAnalyzer.SearchURLList, IgnoreList, true, 0);
			string urlString = url?.OcredObj?.Value?.Trim()?.ToLowerInvariant() ?? string.Empty;

			foreach (var tel in VendorInfoDictionary?.Keys) {

				if (VendorInfoDictionary[tel].ContainsKey(UrlKey)) {
					if (VendorInfoDictionary[tel][UrlKey].FindIndex(s => s == urlString && !s.Contains(IgnoreUrl)) >= 0) {
						url.OcredObj.Value = tel.Trim();
						result = url;
						result.OcredObj.ResetRectInfo();
						break;
					}
				}
			}

			result?.OcredObj?.ResetRectInfo();
			return result;
		}

		/// <summary>
		/// Bitap hits score length minus distance plus position plus index. Other hits score min(1,
		/// len/10) + (1 - Begin/textLength). For example, an 8-character name at offset 100 of 1000
		/// scores 0.8 + 0.9 = 1.7.
		/// </summary>
		private static IEnumerable<VendorLikelihood> CreateLikelihoodList(string ocredString, IEnumerable<CFoundObject> foundObjList)
		{
			List<VendorLikelihood> resultList = new List<VendorLikelihood>();
			foreach (var foundObj in foundObjList)
			{
				if (foundObj.CaptureResult is BiTapCapture)
				{
					BiTapCapture capture = (BiTapCapture)foundObj.CaptureResult;

					double lengthLikelihood = GetLengthLikelihood(capture);
					double distanceLikelihood = GetDistanceLikelihood(capture);
					double positionLikelihood = GetPositionLikelihood(ocredString, capture);
					double indexLikelihood = GetIndexLikelihood(capture);

					resultList.Add(new VendorLikelihood
					{
						Likelihood = lengthLikelihood - distanceLikelihood + positionLikelihood + indexLikelihood,
						Name = capture.Value,
						FoundObject = foundObj,
					});
				}
				else
				{
					resultList.Add(new VendorLikelihood
					{
						Likelihood = Math.Min(1, foundObj.OcredObj.Value.Length / 10d) + (1d - (double)foundObj.OcredObj.Begin / (double)ocredString.Length),
						Name = foundObj.OcredObj.Value,
						FoundObject = foundObj,
					});
				}
			}
			return resultList;
		}

		private static double GetPositionLikelihood(string ocredString, BiTapCapture capture)
		{
			// Earlier hits score closer to 1, and the edit distance shifts the position back. For
			// example, index 50 with distance 1 in 1000 characters gives 1 - 51/1000 = 0.949.
			return Math.Min(1d, 1d - ((double)(capture.Index + capture.LevenstineDistance) / (double)ocredString.Length));
		}

		private static double GetIndexLikelihood(BiTapCapture capture)
		{
			// (Run+ Runner Pro) -> Runner Pro is the best
			return (double)capture.NumberFromBackofList / (double)capture.VendorNameListLength;
		}

		private static double GetDistanceLikelihood(BiTapCapture capture)
		{
			// The penalty shrinks with 2^length, so errors in long names cost almost nothing.
			// Distance 1 costs 1/16 for a 4-character name and about 0.001 for a 10-character one.
			return (capture.LevenstineDistance) / (Math.Pow(2, capture.Length));
		}

		private static double GetLengthLikelihood(BiTapCapture capture)
		{
			// Grows by 0.1 per character and caps at 1 from 10 characters on; a 5-character name
			// gives 0.5.
			return Math.Min(1, capture.Length / 10d);
		}

		/// <summary>
		/// Checks the first four generic-pattern candidates and takes the first one that does not
		/// overlap the URL match and whose squeezed form contains the domain name or is contained
		/// in it, ignoring case. The squeeze drops spaces, commas, hyphens, slashes and "!" and
		/// turns "&amp;" into "and", so "Bed Bath &amp; Beyond" matches "bedbathandbeyond". Without
		/// such a candidate, the URL-based object is returned unchanged.
		/// </summary>
		private CFoundObject FindVendorNameFromUri(string ocredString, CFoundObject foundObj)
		{
			string vendorpattern = "[a-zA-Z]{2,}([a-zA-Z 0-9',\\.\\-&/!])*[a-zA-Z24\\.][ \\r\\n]";
			foreach (var data in OcrHelper.SearchStrings(ocredString, new string[] { vendorpattern }, this.strShopNameNGList, this.VendorValidate).Select((Value, Index) => new { Index, Value })) {
				if (data.Index > 3) {
					break;
				}

				if (!data.Value.IsOverlappingWithRange(foundObj)) {
					string vendorName = data?.Value?.OcredObj?.Value?.Replace(" ", "") ?? "";
					vendorName = vendorName.Replace(",", "");
					vendorName = vendorName.Replace(",", "");
					vendorName = vendorName.Replace("-", "");
					vendorName = vendorName.Replace("/", "");
					vendorName = vendorName.Replace("!", "");
					vendorName = vendorName.Replace("&", "and");
					if (vendorName.IndexOf(foundObj.OcredObj.Value, StringComparison.OrdinalIgnoreCase) != -1
						|| foundObj.OcredObj.Value.IndexOf(vendorName, StringComparison.OrdinalIgnoreCase) != -1) {
						foundObj = data.Value;
						foreach (string item in this.RemoveList) {
							foundObj.OcredObj.Value = OcrHelper.ReplaceWithExpressionNocase(item, "", foundObj.OcredObj.Value);
						}

						break;
					}
				}
			}
			return foundObj;
		}

		/// <summary>
		/// Pairs a candidate found object with its score so that AnalyzeMethod can sort by
		/// Likelihood.
		/// </summary>
		private class VendorLikelihood
		{
			public string Name { get; set; }
			public double Likelihood { get; set; }
			public CFoundObject FoundObject { get; set; }
		}

	}
}
