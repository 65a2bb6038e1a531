/*
 * Fills a popup menu with the Xero companies stored in XeroConfig and writes the user's pick back
 * as the config's TenantId. Reload builds one item per company and tags it with that company's
 * position in the list. Save reads the selected tag back as an index, so both calls rely on
 * Companies keeping the same order in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;
using DralaNia.Xero;

namespace ScanManagerReceipt.Xero
{
    public static class IEnumerableExtension
    {
        /// <summary>
        /// Pairs each element with its zero-based position, e.g. [a, b] yields (a, 0), (b, 1).
        /// </summary>
        public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> ts)
            => ts.Select((t, i) => (t, i));
    }

    [Register ("XeroComanyPopupButton")]
	public class XeroComanyPopupButton : NSPopUpButton
	{
		#region Constructors

		// Called when created from unmanaged code
		public XeroComanyPopupButton (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public XeroComanyPopupButton (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

        public void Reload()
        {
            RemoveAllItems();
            var companies = XeroConfig.Instance.Companies;
            // The tag is the list index, not the tenant ID, which Save later uses to index
            // Companies.
            foreach(var (c, i) in XeroConfig.Instance.Companies.WithIndex())
            {
                // Title
                NSMenuItem item = new NSMenuItem();
                item.Title = c.Name;

                // Index of company
                item.Tag = i;
                Menu.AddItem(item);

                // With no stored TenantId nothing is selected explicitly, so the popup shows its
                // default first item.
                if (XeroConfig.Instance.TenantId != null)
                {
                    if (XeroConfig.Instance.TenantId == c.TenantID)
                    {
                        this.SelectItem(item);
                    }
                }
            }
        }

        public void Save()
        {
            var t = this.SelectedTag;
            // SelectedTag is -1 when nothing is selected; the bounds check skips that case and any
            // stale index. For example, with 3 companies and tag 2 selected, TenantId becomes
            // Companies[2].TenantID.
            if (t >= 0 && t < XeroConfig.Instance.Companies.Count)
            {
                XeroConfig.Instance.TenantId = XeroConfig.Instance.Companies[(int)t].TenantID;
            }
        }
    }
}
