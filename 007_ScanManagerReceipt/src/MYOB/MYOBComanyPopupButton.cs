/*
 * Pop-up button that lists the MYOB companies stored in MYOBConfig and saves the chosen one back.
 * Reload rebuilds the menu, tags each item with its list index and selects the item whose URL
 * matches the saved company. Save reads the selected tag back as an index into the same list, so
 * the stored list must not change between the two calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;
using AppKit;
using CoreGraphics;
using ScanManagerReceipt.MYOB;
using System.Net.Http;


using DralaNia.QuickBooks;

using System.Security.Cryptography;

using TfxUtility;

namespace ScanManagerReceipt.MYOB
{
	public static class IEnumerableExtension
	{
		/// <summary>
		/// Pairs each element with its zero-based position; for example, [a, b] yields (a, 0) and
		/// (b, 1).
		/// </summary>
		public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> ts)
		=> ts.Select((t, i) => (t, i));
	}
	[Register ("MYOBComanyPopupButton")]
	public class MYOBComanyPopupButton : NSPopUpButton
	{
		public MYOBComanyPopupButton (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public MYOBComanyPopupButton (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public void Reload()
		{
			this.RemoveAllItems ();
			var companies = MYOBConfig.Instance.Companies;
			foreach (var item in MYOBConfig.Instance.Companies.WithIndex())
			{
				var info = item.item;
				var index = item.index;
				var menuItem = new NSMenuItem ();
				menuItem.Title = info.CompanyName;
				menuItem.Tag = index;

				Menu.AddItem (menuItem);

				// When several companies share the saved URL, each one is selected in turn, so the
				// last one stays selected.
				if (MYOBConfig.Instance.CompanyURL != null && MYOBConfig.Instance.CompanyURL == info.CompanyURL) {
					SelectItem (menuItem);
				}
			}
		}

		public void Save()
		{
			var index = SelectedTag;
			// SelectedTag is -1 when no item is selected; that value and any other out-of-range
			// tag leave the saved company unchanged.
			if (index >= 0 && index < MYOBConfig.Instance.Companies.Count) {
				
				MYOBConfig.Instance.CompanyURL = MYOBConfig.Instance.Companies [(int)index].CompanyURL;
				MYOBConfig.Instance.IsOldEssentials = MYOBConfig.Instance.Companies [(int)index].IsOldEssentials;
				if (MYOBConfig.Instance.Companies [(int)index].IsOldEssentials) {
					
					MYOBConfig.Instance.IsOldEssentials = true;
				} else {
					MYOBConfig.Instance.IsOldEssentials = false;
				}
			}
		}
	}
}
