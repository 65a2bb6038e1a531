/*
 * Extension that looks up a string's localized text through LocalizeManager.
 */
namespace ScanManagerReceipt
{
	internal static class StringExtensions
	{
		public static string ToLocalize(this string s)
		{
			return LocalizeManager.Instance.GetLocalizedString(s, ""); 
		}
	}
}
