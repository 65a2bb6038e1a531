/*
 * Backs the receipt-collection settings page, which exports the receipt database to a chosen
 * .rctdt file and imports one back. Export runs on a background task behind a progress sheet.
 * Import asks for confirmation, verifies the file and imports it into the receipt data folder. It
 * then raises OnDataBaseUpdated, which the settings dialog passes on.
 */
using System;
using Foundation;
using AppKit;
using System.Threading.Tasks;
using ReceiptDB;
using TfxUtility;
using System.IO;

namespace ScanManagerReceipt
{
    [Foundation.Register("ManageCollectionSettingViewController")]
    public partial class ManageCollectionSettingViewController : NSViewController
    {
        /// <summary>
        /// Raised only after a verified import finishes. Export and cancelled or failed imports
        /// never raise it.
        /// </summary>
        public event EventHandler OnDataBaseUpdated;

        public ManageCollectionSettingViewController(IntPtr handle) : base(handle)
		{
            Initialize();
		}

        [Export("initWithCoder:")]
        public ManageCollectionSettingViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the ManageCollectionSettingView nib from the main bundle.
        /// </summary>
        public ManageCollectionSettingViewController() : base ("ManageCollectionSettingView", NSBundle.MainBundle)
        {
            Initialize();
        }

        private void Initialize()
        {

        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            manageReceiptCollectionLabel.StringValue =
                LocalizeManager.Instance.GetLocalizedString("RECEIPT_MANAGE_RECEIPT_COLLECTION", "");
            exportDesc.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_DB_DESC", "");
            importDesc.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_IMPORT_DB_DESC", "");
            exportButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT", "");
            importButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_IMPORT", "");

        }

        async partial void exportButtonTapped(NSObject sender)
        {
            // The save panel only accepts the rctdt extension.
            NSSavePanel panel = NSSavePanel.SavePanel;

            panel.AllowedFileTypes = new string[] { "rctdt" };
            var path = string.Empty;
            // The suggested name is the current local date as day, month and four-digit year with
            // no separators, followed by "_Exported".
            panel.NameFieldStringValue = DateTime.Now.ToString("ddMMyyyy") + "_Exported";

            // A result of 1 is the OK response. On cancel, path stays empty and nothing is
            // exported.
            if (panel.RunModal() == 1)
            {
                path = panel.Url.Path;
            }
            
            if (!string.IsNullOrEmpty(path))
            {
                ProgressWindow2Controller pc = new ProgressWindow2Controller();
                pc.ProgressTitle = LocalizeManager.Instance.GetLocalizedString("RECEIPT_PROCESSING", "");
                // Awaiting Task.Run keeps the main thread free while the export runs, so the
                // progress sheet can draw. The sheet is closed once the export returns.
                View.Window.BeginSheet(pc.Window, (result) => { });
                await Task.Run(() =>
                {
                    DatabaseUtility.ExportDatabase(path);
                });
                pc.CloseWindow();
            }
            
        }

        partial void importButtonTapped(NSObject sender)
        {
            NSOpenPanel panel = NSOpenPanel.OpenPanel;

            panel.AllowedFileTypes = new string[] { "rctdt" };
            var path = string.Empty;

            if (panel.RunModal() == 1)
            {
                path = panel.Url.Path;
            }
            
            // A cancelled panel leaves path empty, and File.Exists returns false for an empty
            // path, so cancel does nothing.
            if (File.Exists(path))
            {
                using (var alert = new NSAlert())
                {
                    alert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_RECEPT_IMPORT", "");
                    alert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
                    alert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL", ""));
                    // OK is added first and Cancel second, so 1001 is the second-button response.
                    // Cancel returns before any verification or import.
                    if (alert.RunModal() == 1001)
                    {
                        return;
                    }
                }
                // Unlike export, verification and import run on the main thread, so the progress
                // sheet is attached while the UI is blocked.
                if (DatabaseUtility.VerifyDatabase(panel.Url.Path))
                {
                    ProgressWindow2Controller pc = new ProgressWindow2Controller();
                    pc.ProgressTitle = LocalizeManager.Instance.GetLocalizedString("RECEIPT_PROCESSING", "");
                    View.Window.BeginSheet(pc.Window, (result) => { });
                    DatabaseUtility.ImportDatabase(panel.Url.Path, ReceiptDataUtility.GetReceiptDataFolder());
                    pc.CloseWindow();
                    // Raised after the progress sheet closes. The settings dialog relays it as its
                    // own OnDataBaseUpdated.
                    OnDataBaseUpdated?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // Verification failed. The user is told and no data is imported.
                    using (var alert = new NSAlert())
                    {
                        alert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_FAILS_TO_IMPORT_DB", "");
                        alert.RunModal();
                    }
                }
            }
        }

        /// <summary>
        /// Casts the base view to the nib's view class.
        /// </summary>
        public new ManageCollectionSettingView View
        {
            get { return (ManageCollectionSettingView)base.View; }
        }

    }
}
