/*
 * Runs a modal dialog that writes a set of receipts to a QIF file for a chosen account. openWindow
 * counts receipts that are pending review or lack a vendor or category, and asks for confirmation
 * before running the window modally. The window's WillClose handler ends that modal loop. The
 * account popup is filled from two parallel string arrays in user defaults, VenderMemory and
 * TagMemory, which importing a QIF file through the popup replaces. Continue writes the file using
 * the entries at the selected popup index and flags each receipt. Cancel restores the arrays
 * captured when the window loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Foundation;
using AppKit;
using ReceiptDB;
using QifUtility;
using ReceiptDB.Model;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Registered under "QifwindowController" so nib and runtime lookups find this class.
    /// </summary>
    [Register("QifwindowController")]
    public class QifwindowController : NSWindowController
    {
        /// <summary>
        /// Index of the account chosen in the popup. Without imported accounts, zero is the cash
        /// account with no vendor or tag.
        /// </summary>
        int selectflow;
        /// <summary>
        /// Title of the popup item last chosen in Cash_Flow. It is compared against the import
        /// item's localized title.
        /// </summary>
        string str;
        /// <summary>
        /// Set once by the constructor. It is counted in openWindow, written by QifWriter, and then
        /// flagged and saved in QifContinue.
        /// </summary>
        IEnumerable<ReceiptInfo> receipts;
        IDataBaseController dataBaseController;
        List<string> cashList = new List<string>();
        List<string> venderList = new List<string>();
        List<string> arrayList = new List<string>();
        /// <summary>
        /// Snapshots of TagMemory and VenderMemory taken in WindowDidLoad. QifCancel writes them
        /// back to undo imports made while the window was open.
        /// </summary>
        NSArray prevTagMemory, prevVendorMemory;
        #region Constructors

        // Called when created from unmanaged code
        public QifwindowController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public QifwindowController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public QifwindowController(IEnumerable<ReceiptInfo> reeipts, IDataBaseController dataBaseController) : base("Qifwindow")
        {
            this.receipts = reeipts;
            this.dataBaseController = dataBaseController;
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
			// Localized texts are applied here, after the nib has connected the outlets.
			this.Window.Title = "EXPORT_QUICKEN_FILE".ToLocalize();
			qifDescLabel.StringValue = "SELECT_ACCOUNT".ToLocalize();
			importFromQuickenMenu.Title = "IMPORT_FROM_QUICKEN".ToLocalize();
			this.cancelButton.Title = "CANCEL".ToLocalize();
        }
		/// <summary>
		/// Validates the receipts before showing the dialog. Either alert's Cancel returns without
		/// opening the window.
		/// </summary>
		public void openWindow()
		{
            int missingVendor = 0;
			int missingExport = 0;
			int needReview = 0;
			foreach (var receiptInfo in receipts)
			{
				if (receiptInfo.Vendor == null)
				{
					missingVendor++;
				}
				if (receiptInfo.Category == null)
				{
					missingExport++;
				}
				if (receiptInfo.Status == DocumentStatus.PendingReview)
				{
					needReview++;
				}
			}
			// The review prompt appears only when at least one receipt is PendingReview and the
			// user has not suppressed it before.
			if(needReview != 0)
			{
				if (!ShowMessageQuickenDialog)
				{
					using (var alert = new NSAlert())
					{
						alert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_CONFIRM_NOREVIEW_DB", "");
						alert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
						alert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL", ""));
						alert.ShowsSuppressionButton = true;
						// 1001 is the second button's return code, which is Cancel here. Nothing
						// is exported and the window never runs.
						if (alert.RunModal() == 1001)
						{
							return;
						}
						// The suppression choice is saved only on OK, because Cancel has already
						// returned above.
						if (alert.SuppressionButton.State == NSCellStateValue.On)
						{
							ShowMessageQuickenDialog = true;
						}
					}
				}
			}

			var errorLog = "";

            if (missingExport != 0 || missingVendor != 0)
            {
                if (missingVendor != 0)
                {
					// For example, with 2 receipts lacking a vendor and 3 lacking a category, the
					// message gets the vendor line with 2, then a newline and the category line
					// with 3. If only categories are missing, the text begins with the newline.
					errorLog += "ERROR_VENDOR_EMPTY".ToLocalize().Replace("{0}", missingVendor.ToString());
                }
				if (missingExport != 0)
				{
					errorLog += "\n" + "ERROR_CLASSIFICATION_EMPTY".ToLocalize().Replace("{0}", missingExport.ToString());
				}

				using (var alert = new NSAlert())
				{
					alert.MessageText = "ERROR_QUICKEN_EXPORT".ToLocalize() + "\n" + errorLog;
					alert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
					alert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL", ""));

					if (alert.RunModal() == 1001)
					{
						return;
					}
				}
			}
			// Blocks here until StopModalWithCode is called, which the WillClose handler does.
			NSApplication.SharedApplication.RunModalForWindow(this.Window);
		}

		public override void WindowDidLoad()
		{
			MyWindowHelper();
			ContinueButton.BackgroundColor = NSColor.FromRgb(28, 88, 177);
			ContinueButton.TitleColor = NSColor.White;
			base.WindowDidLoad();
			// Every route to closing the window ends the modal session with the Abort code:
			// Continue, Cancel or the close button.
			Window.WillClose += (object sender, EventArgs e) =>
			{
				NSApplication.SharedApplication.StopModalWithCode((int)NSModalResponse.Abort);
			};
			// The snapshots below are taken after the popup is built, and before any import in
			// this session changes the defaults.
			LoadQuickenData();
			prevTagMemory = (NSArray)NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("TagMemory"));
			prevVendorMemory = (NSArray)NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("VenderMemory"));
        }

		public new Qifwindow Window
        {
            get { return (Qifwindow)base.Window; }
        }

		/// <summary>
		/// With n stored names, items 0 to n-1 are those names, item n is a separator and item n+1
		/// is the import item. With none stored, a cash item sits at 0.
		/// </summary>
		void LoadQuickenData()
		{
			account.RemoveAllItems();
			var vendorMemory = NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("VenderMemory"));
			if (vendorMemory != null)
			{
				var strList = new List<string>();
				var venderList = (NSArray)vendorMemory;
				// The cast assumes the stored value is an array of strings.
				for (var i = 0;i< (int)venderList .Count;i++)
				{
					strList.Add((NSString)venderList.GetItem<NSString>((nuint)i));
				}
				// The popup keeps the stored order (QifReader already sorts the accounts), because
				// QifContinue indexes the stored parallel arrays with the popup index.
				foreach (var item in strList)
				{
					this.account.AddItem(item);
				}
			}
			// The cash item is added only when no names were stored, so its index 0 lines up with
			// QifContinue's no-array path.
			if (account.Count == 0)
			{
				account.InsertItem("CASH_ACCOUNT".ToLocalize(), 0);
			}
			account.Menu.AddItem(NSMenuItem.SeparatorItem);
			account.AddItem("IMPORT_FROM_QUICKEN".ToLocalize());
		}

        public bool ShowMessageQuickenDialog
        {
            get
            {
                // BoolForKey returns false for a missing key, so the review prompt shows until the
                // user suppresses it.
                return NSUserDefaults.StandardUserDefaults.BoolForKey("ShowMessageQuickenDialog");
            }
            set
            {
                NSUserDefaults.StandardUserDefaults.SetBool(value, "ShowMessageQuickenDialog");
            }
        }

        /// <summary>
        /// Reacts to popup changes. Only choosing the import item does anything beyond recording
        /// the index and title.
        /// </summary>
        [Action("Cash_Flow:")]
        void Cash_Flow(NSObject sender)
        {
            selectflow = (int)account.SelectedItemIndex;
            str = account.TitleOfSelectedItem;
            // SequenceEqual compares the two titles character by character, so the match is exact
            // and case-sensitive.
            if (str.SequenceEqual("IMPORT_FROM_QUICKEN".ToLocalize()))
            {
                var openPanel = NSOpenPanel.OpenPanel;
                openPanel.AllowedFileTypes = new string[] { "qif" };
                var filePath = string.Empty;
                var vendorArray = new NSMutableArray();
                var tagArray = new NSMutableArray();
                if (openPanel.RunModal() == 1)
                {
                    filePath = openPanel.Url.Path;
                }
                else
                {
                    // Cancelling the open panel reselects the first item, so the import item does
                    // not stay selected.
                    account.SelectItemAt(0);
                    return;
                }
                List<string> names;
                List<Tuple<string, string>> accountPairs;
                // Fills names and accountPairs from the file. Only accountPairs is used here.
                new QifReader().Read(filePath, out names, out accountPairs);
                // With no pairs, the alert is shown and the defaults stay as they were, so the
                // popup is rebuilt from the previous arrays.
                if (accountPairs.Count == 0)
                {
                    using (var alert = new NSAlert())
                    {
                        alert.MessageText = LocalizeManager.Instance.GetLocalizedString("BUTTON_CONTINUE".ToLocalize(), "");
                        alert.RunModal();
                    }
                }
                foreach (var pair in accountPairs)
                {
                    vendorArray.Add(new NSString(pair.Item1));
                    tagArray.Add(new NSString(pair.Item2));
                    // Both arrays are rewritten on every pass, so the last write holds all pairs.
                    // They grow together, so index i pairs vendor i with tag i.
                    NSUserDefaults.StandardUserDefaults.SetValueForKey(vendorArray, new NSString("VenderMemory"));
                    NSUserDefaults.StandardUserDefaults.SetValueForKey(tagArray, new NSString("TagMemory"));
                }
                NSUserDefaults.StandardUserDefaults.Synchronize();
                // Rebuilds the popup so it lists the newly stored names.
                LoadQuickenData();
            }
        }

        [Action("QifCancel:")]
        void QifCancel(NSObject sender)
        {
            // Close raises WillClose, which stops the modal loop before the defaults are restored.
            Window.Close();
            // Restores only when both snapshots existed. If there were none at load time, arrays
            // imported in this session remain stored.
            if (prevTagMemory != null && prevVendorMemory != null)
            {
                NSUserDefaults.StandardUserDefaults.SetValueForKey(prevTagMemory, new NSString("TagMemory"));
                NSUserDefaults.StandardUserDefaults.SetValueForKey(prevVendorMemory, new NSString("VenderMemory"));
            }
        }

        [Action("QifContinue:")]
        void QifContinue(NSObject sender)
        {
            // Both arrays are read before the save panel opens, from the values current at this
            // moment.
            var defaults = NSUserDefaults.StandardUserDefaults;
            var tagMemory = defaults.ValueForKey(new NSString("TagMemory"));
            var vendorMemory = defaults.ValueForKey(new NSString("VenderMemory"));
            try
            {
                var savePanel = NSSavePanel.SavePanel;
                savePanel.AllowedFileTypes = new string[] { "qif" };
                // A return code of 1 means the user confirmed the save panel.
                if (savePanel.RunModal() == 1)
                {
                    var writer = new QifWriter();
                    // With imported accounts, the selected item reads the vendor and tag at that
                    // same index from the stored parallel arrays; otherwise item 0 is the cash account.
                    selectflow = (int)account.SelectedItemIndex;
                    if (vendorMemory != null)
                    {
                        var tagArray = (NSArray)tagMemory;
                        var vendorArray = (NSArray)vendorMemory;
                        // The popup index maps to the pair at the same position. For example,
                        // choosing item 2 writes vendor 2 and tag 2.
                        string tag = tagArray.GetItem<NSString>((nuint)selectflow);
                        string vendor = vendorArray.GetItem<NSString>((nuint)selectflow);
                        writer.Write(savePanel.Url.Path, receipts, true, vendor, tag);
                    }
                    else
                    {
                        // Without stored arrays, false and two empty strings are passed, matching
                        // the cash item.
                        writer.Write(savePanel.Url.Path, receipts, false, "", "");
                    }
                }
                else
                {
                    // Cancelling the save panel flags nothing and leaves the dialog open.
                    return;
                }
                foreach (var receiptInfo in receipts)
                {
                    // A bitwise OR sets the bit with value 4 and keeps the others. For example, 1
                    // becomes 5, and 4 stays 4.
                    receiptInfo.ExportedState |= 4;
                    receiptInfo.UpdateModify();
                    // Only the Status, ModifiedDate and ExportedState columns are written. The
                    // null-conditional skips the update when DataBase is null.
                    dataBaseController.DataBase?.UpdateReceiptInfo(receiptInfo, new string[] { "Status", "ModifiedDate", "ExportedState" }, false);
                }
                Window.Close();
            }
            catch (Exception ex)
            {
                // A failure while writing occurs before any receipt is flagged. The alert shows
                // only the message, and the window stays open.
                using (var alert = new NSAlert())
                {
                    alert.MessageText = ex.Message;
                    alert.RunModal();
                }
            }
        }

        /// <summary>
        /// The content view needs a layer before the layer's background color can be set to white.
        /// </summary>
        void MyWindowHelper()
        {
            Window.ContentView.WantsLayer = true;
            Window.ContentView.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        [Outlet]
        NSPopUpButtonCell account { get; set; }

        [Outlet]
        ImageButton cancelButton { get; set; }

        [Outlet]
        NSMenuItem cashAcountMenu { get; set; }

        [Outlet]
        ImageButton ContinueButton { get; set; }

        [Outlet]
        NSMenuItem importFromQuickenMenu { get; set; }

        [Outlet]
        NSTextField qifDescLabel { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null. The null checks make a second call do nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (account != null)
            {
                account.Dispose();
                account = null;
            }
            if (ContinueButton != null)
            {
                ContinueButton.Dispose();
                ContinueButton = null;
            }
            if (qifDescLabel != null)
            {
                qifDescLabel.Dispose();
                qifDescLabel = null;
            }
            if (cashAcountMenu != null)
            {
                cashAcountMenu.Dispose();
                cashAcountMenu = null;
            }
            if (importFromQuickenMenu != null)
            {
                importFromQuickenMenu.Dispose();
                importFromQuickenMenu = null;
            }
            if (cancelButton != null)
            {
                cancelButton.Dispose();
                cancelButton = null;
            }
        }
    }
}
