/*
 * Runs the main window of a receipt app: it hosts a list view and a lazily built edit view,
 * crossfades between them and routes both views' request events to the handlers here. Picked image
 * and PDF files, and folders of TIFFs delivered by the ReceiptImported event, are copied or moved
 * into the receipt image folder under GUID names. They are then run through the accounting OCR
 * engine and stored as receipt or invoice rows. The same rows feed CSV, QIF, TXF and image exports
 * and the Xero, MYOB and QuickBooks uploads; the TXF export and the uploads OR a service bit into
 * ExportedState. InitDatabase, called from ViewDidLoad, opens the database that the handlers use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AppKit;
using Mivolix.OCR.Accounting;
using Mivolix.OCR.Accounting.Invoice;
using Mivolix.OCR.Accounting.Receipt;
using Mivolix.OCR.Parameter;
using Foundation;
using ReceiptDB;
using ReceiptDB.Model;
using ScanManagerReceipt.MYOB;
using ScanManagerReceipt.Xero;
using TfxUtility;

namespace ScanManagerReceipt
{
    [Register("ViewController")]
    public class ViewController : NSViewController, IDataBaseController
    {
        /// <summary>
        /// Controllers of the account-import sheets that may follow a QuickBooks, Xero or MYOB
        /// upload. Each field holds its controller only while that sheet is shown; the sheet's
        /// completion handler sets it back to null.
        /// </summary>
        ProcessImportCategoryController progress;
        XeroProcessImportCategoryController xeroProgress;
        MYOBProcessImportCategoryController myobProgress;

        /// <summary>
        /// Guards EnumReceiptImages. The image query is copied to an array inside the lock, so the
        /// whole read finishes before another thread can enter, and callers enumerate a finished
        /// snapshot after the lock is released.
        /// </summary>
        object lockObj = new object();

        /// <summary>
        /// Set only by InitDatabase and read through the DataBase property; the calls written as
        /// DataBase?. do nothing while it is null.
        /// </summary>
        ReceiptDataBase database;

        enum ViewMode
        {
            Edit,
            List
        }

        ReceiptListViewController receiptListView;
        EditReceiptViewController editReceiptView;

        /// <summary>
        /// Tracks which child view is on screen. It changes only in the completion callback of
        /// TransitionFromViewController, so during a crossfade it still holds the previous mode.
        /// </summary>
        ViewMode viewMode = ViewMode.List;
        /// <summary>
        /// RequestAdditionalScan on this object backs the additional-scan request, and its
        /// ReceiptImported event hands a folder and an action type to
        /// _interCommunication_ReceiptImported.
        /// </summary>
        InterProcessCommnication _interCommunication = new InterProcessCommnication();

        #region Constructors
        /// <summary>
        /// Uniform type identifier for TIFF, passed to CGImageDestination.Create by
        /// ImageResizerImpl so the half-size image is written as a TIFF file.
        /// </summary>
        private const string kUTTypeTIFF = "public.tiff";

        // Called when created from unmanaged code
        public ViewController(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Handler for AdditionalScanRequested from either child view. Only a false result from
        /// RequestAdditionalScan produces output here, the localized scan-failure alert; success
        /// shows nothing.
        /// </summary>
        private void ReceiptListView_AdditionalScanRequested(object sender, EventArgs e)
        {
            if (!_interCommunication.RequestAdditionalScan())
            {
                using (NSAlert currentAlert = new NSAlert())
                {
                    currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_SCAN_FAIL", "");
                    currentAlert.RunModal();
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the image rows of one receipt, or null when no database is open. GetFiles,
        /// PrepareExportFiles, DeleteReceipt, Rotate, DoOcr, DuplicateReceipt and DeleteReceiptPage
        /// all read page data through it, so they share the lock.
        /// </summary>
        public IEnumerable<ImageInfo> EnumReceiptImages(long receiptId)
        {
            lock (lockObj)
            {
                return DataBase?.EnumReceiptImages(receiptId).ToArray();
            }
        }

        /// <summary>
        /// Combine flow: confirm, merge the selected receipts into the oldest one, refresh both
        /// views, then select the merged receipt. From the list view it opens the edit screen at
        /// that receipt; from the edit view it only moves the selection. Exceptions thrown during
        /// the merge or the refresh are swallowed.
        /// </summary>
        private void ReceiptListView_CombineReceiptRequested(object sender, ReceiptEventArgs e)
        {
            try
            {
                /* Confirm combine receipt requested. */
                using (NSAlert currentAlert = new NSAlert())
                {
                    currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_CONFIRM_RECEIPT_COMBINE", "");
                    currentAlert.AlertStyle = NSAlertStyle.Warning;
                    currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("RECEIPT_OK", ""));
                    currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL", ""));
                    // RunModal returns 1000 for the first added button (RECEIPT_OK) and 1001 for
                    // the second, so any response but OK cancels the combine.
                    if (currentAlert.RunModal() != 1000)
                    {
                        return;
                    }
                }

                ReceiptDB.Model.ReceiptInfo receipt = this.CombineReceipt(e);
                editReceiptView?.UpdateReceit(receipt);
                receiptListView.UpdateTableView();
                receiptListView.UpdateImagePreview();
                editReceiptView?.UpdateTableView();
                editReceiptView?.UpdateImagePreview();

                if (this.viewMode == ViewMode.List)
                {
                    // FindIndex gives -1 when the merged receipt is not in the list, and
                    // ShowEditScreen returns at once for -1.
                    var index = receiptListView.ReceiptList.FindIndex(r => r.Id == receipt.Id);
                    ShowEditScreen(index);
                }
                else
                {
                    var index = editReceiptView.ReceiptList.FindIndex(r => r.Id == receipt.Id);
                    editReceiptView.SelectedIndex = index;
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }
        /// <summary>
        /// Merges receipts by creation date: the earliest one survives, and every later one adds
        /// its Total, Tax, the five named tax fields and Tip to it and goes into deleteReceipts,
        /// which DataBase.CombineReceipt receives with the survivor. Example: A created first with
        /// Total 10.00 and Tax 1.00 and B created later with Total 5.50 and Tax 0.50 give A with
        /// Total 15.50 and Tax 1.50, and B in the delete list.
        /// </summary>
        private ReceiptDB.Model.ReceiptInfo CombineReceipt(ReceiptEventArgs e)
        {
            ReceiptDB.Model.ReceiptInfo totalReceipt = null;
            List<ReceiptDB.Model.ReceiptInfo> deleteReceipts = new List<ReceiptDB.Model.ReceiptInfo>();

            //add info, delete others
            foreach (ReceiptDB.Model.ReceiptInfo info in e.SelectedReceipts.OrderBy(inR => inR.CreatedDate))
            {
                if (totalReceipt == null)
                {
                    totalReceipt = info;
                }
                else
                {
                    deleteReceipts.Add(info);

                    //add data
                    totalReceipt.Total += info.Total;
                    totalReceipt.Tax += info.Tax;
                    totalReceipt.Tax_GST += info.Tax_GST;
                    totalReceipt.Tax_HST += info.Tax_HST;
                    totalReceipt.Tax_PST += info.Tax_PST;
                    totalReceipt.Tax_QST += info.Tax_QST;
                    totalReceipt.Tax_Other += info.Tax_Other;
                    totalReceipt.Tip += info.Tip;
                }
            }

            //update
            totalReceipt.ExportedState = 0;
            totalReceipt.Status = DocumentStatus.NotReviewed;
            totalReceipt.TotalRect = null;
            totalReceipt.TaxRect = null;
            totalReceipt.Tax_HSTRect = null;
            totalReceipt.Tax_GSTRect = null;
            totalReceipt.Tax_PSTRect = null;
            totalReceipt.Tax_QSTRect = null;
            totalReceipt.Tax_OtherRect = null;

            //combine
            DataBase.CombineReceipt(totalReceipt, deleteReceipts);

            return totalReceipt;
        }
        /// <summary>
        /// Assigned as JpegFilesDelegate by the three upload paths. Each page image of the receipt
        /// is re-encoded as JPEG from its first representation into its own temp file, and the
        /// paths are returned. An exception ends the loop and the paths made so far are returned;
        /// the sheet completion handlers later pass upload.SentFiles to DeleteFiles.
        /// </summary>
        private string[] GetFiles(ReceiptDB.Model.ReceiptInfo receipt)
        {
            var files = new List<string>();
            try
            {
                foreach (ImageInfo info in EnumReceiptImages(receipt.Id))
                {
                    using (NSImage image = new NSImage(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), info.ImageFile)))
                    {
                        using (NSData data = (image.Representations()[0] as NSBitmapImageRep)?.RepresentationUsingTypeProperties(NSBitmapImageFileType.Jpeg, null))
                        {
                            string tempName = Path.GetTempFileName();
                            data.Save(tempName, true);
                            files.Add(tempName);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }

            return files.ToArray();
        }
        /// <summary>
        /// Best-effort cleanup: each file is deleted on its own, and a failure on one file does not
        /// stop the rest.
        /// </summary>
        private static void DeleteFiles(List<string> files)
        {
            try
            {
                foreach (string file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                        // Continue to delete other files if it fails.
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// Starts the executable under ScanSmartAppBundlePath with -s followed by every exported
        /// file path, then blocks until it exits. SaveAsImage calls it through Task.Run, so the
        /// wait does not hold the main thread.
        /// </summary>
        void LaunchScanManagerAsExporter(List<string> files)
        {
            using (var task = new NSTask())
            {
                task.LaunchPath = ReceiptDataUtility.ScanSmartAppBundlePath + "/Contents/MacOS/Mivolix ScanSmart";
                List<string> arguments = new List<string>();
                arguments.Add("-s");
                arguments.AddRange(files);
                task.Arguments = arguments.ToArray();
                task.Launch();
                task.WaitUntilExit();
            }
        }
        /// <summary>
        /// Writes the receipt's fields as an XML property list to fileName; PrepareExportFiles puts
        /// one beside each exported TIFF. Null strings become empty strings. Total uses the 0.##
        /// format of the current culture, so 12.50 gives 12.5 and 12.00 gives 12; dates use the
        /// default DateTime.ToString. documentType is Receipt for receipts and Invoice for every
        /// other document type.
        /// </summary>
        private void SaveReceiptProperty(string fileName, ReceiptDB.Model.ReceiptInfo receipt)
        {
            NSMutableDictionary dicReceipt = new NSMutableDictionary();
            dicReceipt.SetValueForKey(new NSString(receipt.Vendor ?? string.Empty), new NSString("vendorName"));
            dicReceipt.SetValueForKey(new NSString(receipt.Total.ToString("0.##")), new NSString("total"));
            dicReceipt.SetValueForKey(new NSString(receipt.DateIssued?.ToString() ?? string.Empty), new NSString("date"));
            dicReceipt.SetValueForKey(LocalizeManager.Instance.GetTaxTypeString(receipt.TaxCategory), new NSString("taxType"));
            dicReceipt.SetValueForKey(new NSString(receipt.PaymentMethod ?? string.Empty), new NSString("paymentMethod"));
            dicReceipt.SetValueForKey(new NSString(receipt.CardType ?? string.Empty), new NSString("cardType"));
            dicReceipt.SetValueForKey(new NSString(receipt.Category ?? string.Empty), new NSString("classification"));
            dicReceipt.SetValueForKey(new NSString(receipt.SubCategory ?? string.Empty), new NSString("subclassification"));

            switch (receipt.DocumentType)
            {
                case AccountingDocumentType.Receipt:
                    dicReceipt.SetValueForKey(new NSString("Receipt"), new NSString("documentType"));
                    break;
                default:
                    dicReceipt.SetValueForKey(new NSString("Invoice"), new NSString("documentType"));
                    break;
            }
            dicReceipt.SetValueForKey(new NSString(receipt.InvoiceNo ?? string.Empty), new NSString("invoiceNo"));
            dicReceipt.SetValueForKey(new NSString(receipt.DueDate?.ToString() ?? string.Empty), new NSString("dueDate"));
            dicReceipt.SetValueForKey(new NSString(receipt.PaymentAccount ?? string.Empty), new NSString("paymentAccount"));
            NSError outError;
            var data = NSPropertyListSerialization.DataWithPropertyList(dicReceipt, NSPropertyListFormat.Xml, NSPropertyListWriteOptions.Immutable, out outError);
			// The serialized NSData is copied into a managed array and written with
			// FileMode.Create, which replaces any file of that name.
			byte[] byteArray = new byte[data.Length];
            Marshal.Copy(data.Bytes, byteArray, 0, Convert.ToInt32(data.Length));
			using (var fs = new FileStream(fileName, FileMode.Create))
			{
				fs.Write(byteArray, 0, (int)data.Length);
			}
        }
        /// <summary>
        /// Builds the file list for the image export: one TIFF per page of every receipt, each with
        /// a plist of its receipt's fields next to it. GetTempFileName creates an empty .tmp file,
        /// which is deleted so only derived names are used; tmp123.tmp, for example, gives
        /// tmp123.tmp.tiff and tmp123.tmp.tiff.plist. Only the TIFF paths are returned, in receipt
        /// then page order.
        /// </summary>
        async Task<List<string>> PrepareExportFiles(IEnumerable<ReceiptDB.Model.ReceiptInfo> items)
        {
            var files = new List<string>();
            foreach (var receipt in items)
            {
                // A receipt with no image rows, or no open database, yields a count of 0 and adds
                // no files.
                int count = EnumReceiptImages(receipt.Id)?.Count() ?? 0;
                for (int i = 0; i < count; ++i)
                {
                    using (var image = await ReceiptDataUtility.LoadImage(this, receipt, null, i))
                    {
                        var data = image?.Value.AsTiff();
                        string tempName = Path.GetTempFileName();
                        File.Delete(tempName);
                        tempName += ".tiff";
                        SaveReceiptProperty(tempName + ".plist", receipt);
                        data.Save(tempName, true);
                        files.Add(tempName);
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Exports the selected receipts to a CSV file chosen in a save panel. When the edit view
        /// is showing, its pending edits are saved, its undo list cleared and e rebuilt from the
        /// edit view, so the export reads the saved data; every other export and send handler here
        /// repeats this step. Only columns marked visible in the table settings are written, in
        /// their saved order. Errors appear in an alert with the exception message.
        /// </summary>
        void SaveAsCSV(ReceiptEventArgs e)
        {
            if (editReceiptView != null && viewMode == ViewMode.Edit)
            {
                editReceiptView.SaveChanges();
                editReceiptView.clearUndoList();
                editReceiptView.UpdateTableView();
                e = editReceiptView.CreateReceiptEventArgs();
            }

            try
			{
				var panel = NSSavePanel.SavePanel;
				panel.AllowedFileTypes = new string[] {"csv"};
				// Save panel RunModal returns 1 for OK; any other response skips the export.
				if (1 == panel.RunModal())
				{
					string[] displayedColumnList = ReceiptTable.ReceiptTableUtility.LoadColumnSettings().Where(i => i.IsVisible).Select(i => i.Identifier).ToArray();
					ReceiptDataUtility.WriteCSV(panel.Url.Path, e.SelectedReceipts, displayedColumnList);
				}
			}
			catch (Exception ex)
			{
                using (NSAlert currentAlert = new NSAlert())
                {
                    currentAlert.MessageText = ex.Message;
                    currentAlert.RunModal();
                }
			}
        }

        /// <summary>
        /// async void, so control returns to the caller at the first await. A progress sheet is
        /// shown, the TIFF and plist files are prepared, the exporter runs on a worker thread, and
        /// the sheet is closed once the exporter has exited.
        /// </summary>
        async void SaveAsImage(ReceiptEventArgs e)
        {
            if (editReceiptView != null && viewMode == ViewMode.Edit)
            {
                editReceiptView.SaveChanges();
                editReceiptView.clearUndoList();
                editReceiptView.UpdateTableView();
                e = editReceiptView.CreateReceiptEventArgs();
            }

			var progress = new ProgressWindow2Controller() {ProgressTitle = LocalizeManager.Instance.GetLocalizedString("MESSAGE_SAVE_IN_PROGRESS", "")};
			// The sheet's completion handler is empty; the sheet is dismissed by
			// progress.CloseWindow below.
			View.Window.BeginSheet(progress.Window, (result) => 
			{});

			List<string> files = await PrepareExportFiles(e.SelectedReceipts);
			await Task.Run(() => LaunchScanManagerAsExporter(files));
			progress.CloseWindow();
        }

        /// <summary>
        /// Opens the QIF window for the selected receipts with this controller passed in. When the
        /// edit view is showing, it is then refreshed with UpdateView(false, true), the same call
        /// the other export paths use.
        /// </summary>
        void SaveAsQIF(ReceiptEventArgs e)
        {
            if (editReceiptView != null && viewMode == ViewMode.Edit)
            {
                editReceiptView.SaveChanges();
                editReceiptView.clearUndoList();
                editReceiptView.UpdateTableView();
                e = editReceiptView.CreateReceiptEventArgs();
            }

            var controller = new QifwindowController(e.SelectedReceipts, this);
            controller.openWindow();
            if (viewMode == ViewMode.Edit && editReceiptView != null)
            {
                editReceiptView.UpdateView(false, true);
            }
        }

        /// <summary>
        /// TurboTax export. Each selected receipt is checked three ways and may be counted more
        /// than once: NotReviewed raises not_export, CAD raises not_cad, and a TaxCategory of 2 or
        /// less raises not_category. Example: four receipts, one CAD with category 5, one non-CAD
        /// with category 1 and two non-CAD with category 5, give not_cad 1, not_category 1 and two
        /// receipts in other_cannotExport. The user may cancel at each warning; if nothing
        /// qualifies, an error is shown and nothing is written.
        /// </summary>
        void SaveAsTAX(ReceiptEventArgs e)
        {
            if (editReceiptView != null && viewMode == ViewMode.Edit)
            {
                editReceiptView.SaveChanges();
                editReceiptView.clearUndoList();
                editReceiptView.UpdateTableView();
                e = editReceiptView.CreateReceiptEventArgs();
            }

            try
            {
                int not_category = 0;
                int not_export = 0;
                int not_cad = 0;
                List<ReceiptDB.Model.ReceiptInfo> other_cannotExport = new List<ReceiptDB.Model.ReceiptInfo>();
                foreach (ReceiptDB.Model.ReceiptInfo receipt in e.SelectedReceipts)
                {
                    if (receipt.Status == DocumentStatus.NotReviewed)
                    {
                        not_export++;
                    }

                    if (receipt.Currency == "CAD")
                    {
                        not_cad++;
                    }

                    if (receipt.TaxCategory <= 2)
                    {
                        not_category++;
                    }

                    // Only non-CAD receipts with a tax category above 2 (one listed in
                    // CategoryInformation.txt) are written; those counted above are left out.
                    if (receipt.Currency != "CAD" && receipt.TaxCategory > 2)
                    {
                        other_cannotExport.Add(receipt);
                    }
                }

                // The not-reviewed warning is skipped once ShowMessageTurboTaxDialog is true.
                // Ticking the suppression box sets it, so the warning appears on every export
                // until the user opts out.
                if (not_export > 0 && ShowMessageTurboTaxDialog == false)
                {
                    using (NSAlert currentAlert = new NSAlert())
                    {
                        currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_CONFIRM_NOREVIEW_DB", "");
                        currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
                        currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL", ""));

                        currentAlert.ShowsSuppressionButton = true;
                        if (currentAlert.RunModal() == 1001)
                        {
                            return;
                        }
                        if (currentAlert.SuppressionButton.State == NSCellStateValue.On)
                        {
                            ShowMessageTurboTaxDialog = true;
                        }
                    }
                }

                string errMessage = "";
                // Both problems go into one alert, one line each, with the count put in place of
                // {0}. Cancel (1001) stops the export, and OK goes on with the receipts that
                // qualify.
                if (not_category != 0 || not_cad != 0)
                {
                    if (not_category != 0)
                    {
                        errMessage += "\n" + StringExtensions.ToLocalize("ERROR_TAX_CATEGORY_EMPTY").Replace("{0}", not_category.ToString());
                    }

                    if (not_cad != 0)
                    {
                        errMessage += "\n" + StringExtensions.ToLocalize("ERROR_CANADIAN_DALLER").Replace("{0}", not_cad.ToString());
                    }

                    using (NSAlert currentAlert = new NSAlert())
                    {
                        currentAlert.MessageText = StringExtensions.ToLocalize("ERROR_TURBO_TAX_EXPORT") + errMessage;
                        currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
                        currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL", ""));
                        if (currentAlert.RunModal() == 1001)
                        {
                            return;
                        }
                    }
                }
                // Also reached when OK was chosen above but every selected receipt was left out by
                // the checks.
                if (other_cannotExport.Count == 0)
                {
                    using (NSAlert noHavedataBase = new NSAlert())
                    {
                        noHavedataBase.MessageText = LocalizeManager.Instance.GetLocalizedString("ERROR_NO_EXPORT_RECEIPT", "");
                        noHavedataBase.RunModal();
                        return;
                    }
                }
                var panel = NSSavePanel.SavePanel;
                panel.AllowedFileTypes = new string[] { "txf" };
                if (1 == panel.RunModal())
                {
                    // The TXF writer is built from CategoryInformation.txt in the bundle
                    // resources. After writing, each written receipt gets the TurboTax bit ORed
                    // into ExportedState, which keeps bits set by other services, and only Status,
                    // ModifiedDate and ExportedState are saved.
                    var writer = new TurboTaxWrite(NSBundle.MainBundle.ResourcePath + "/CategoryInformation.txt");
                    writer.Write(panel.Url.Path, other_cannotExport);
                    foreach (ReceiptDB.Model.ReceiptInfo info in other_cannotExport)
                    {
                        info.ExportedState |= (int)ExportedService.TurboTax;
                        info.UpdateModify();
                        DataBase?.UpdateReceiptInfo(info, new string[] { "Status", "ModifiedDate", "ExportedState" });
                    }

                    if (viewMode == ViewMode.Edit && editReceiptView != null)
                    {
                        editReceiptView.UpdateView(false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                using (NSAlert currentAlert = new NSAlert())
                {
                    currentAlert.MessageText = ex.Message;
                    currentAlert.RunModal();
                }
            }
        }

        /// <summary>
        /// Stored in NSUserDefaults under the same key. BoolForKey gives false for a key that was
        /// never set, so the warning shows by default.
        /// </summary>
        public bool ShowMessageTurboTaxDialog
        {
            get
            {
                return NSUserDefaults.StandardUserDefaults.BoolForKey("ShowMessageTurboTaxDialog");
            }
            set
            {
                NSUserDefaults.StandardUserDefaults.SetBool(value, "ShowMessageTurboTaxDialog");
            }
        }

        /// <summary>
        /// Xero send. The import window must return 1 before anything else happens. Receipts
        /// missing Vendor or Category are counted and reported, and the user may stop there; the
        /// others are uploaded in the upload window's sheet. Each receipt the upload reports gets
        /// the Xero bit in ExportedState. When the sheet closes, the sent temp files are deleted,
        /// the list is refreshed and, if XeroConfig.ImportAccount is set, the account import sheet
        /// follows.
        /// </summary>
        void SendToXero(ReceiptEventArgs e)
        {
            var wnd = new XeroImportWindowController(e.SelectedReceipts, this);
            if (wnd.openWindow(e) == 1)
            {
                // Check changed documents.
                if (editReceiptView != null && viewMode == ViewMode.Edit)
                {
                    editReceiptView.SaveChanges();
                    editReceiptView.clearUndoList();
                    editReceiptView.UpdateTableView();
                    e = editReceiptView.CreateReceiptEventArgs();
                }

                var upload = new XeroUploadWindowController();
                upload.Receipts = e.SelectedReceipts.ToArray();
                // ToArray never returns null, so this returns only for an empty selection.
                if (upload.Receipts == null || upload.Receipts.Length == 0)
                {
                    return;
                }

			    List<ReceiptDB.Model.ReceiptInfo> postReceipts = null;

				// Check for mandatory data.
				int count1 = e.SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Vendor)).Count();
				int count2 = e.SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Category)).Count();

				if (count1 > 0 || count2 > 0)
				{
					string info = LocalizeManager.Instance.GetLocalizedString("The following invoices/receipts are not available to export.Do you want to continue?", "");
					if (count1 > 0)
					{
						// The count replaces {0} in the localized text before it is appended as a
						// new line of the alert message.
						string message = string.Format(LocalizeManager.Instance.GetLocalizedString("-Vendor is empty.({0} invoice(s)/receipt(s))", "").Replace("{0}", count1.ToString()));
						info = info + "\n" + message;
					}
					if (count2 > 0)
					{
						string message = string.Format(LocalizeManager.Instance.GetLocalizedString("-Classification is empty.({0} invoice(s)/receipt(s))", "").Replace("{0}", count2.ToString()));
						info = info + "\n" + message;
					}

					using (NSAlert currentAlert = new NSAlert())
					{
						currentAlert.MessageText = info;
						currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("YES", ""));
						currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("NO", ""));
						if (currentAlert.RunModal() == 1001)
						{
							return;
						}
					}
				}
				postReceipts = e.SelectedReceipts.Where(x => x.Vendor != null && x.Category != null).ToList();

				// Check for not upload item.
				if (postReceipts == null ||
					postReceipts.Count == 0)
				{
					// No buttons are added, so the alert shows its default OK; both outcomes
					// return without uploading.
					using (NSAlert currentAlert = new NSAlert())
					{
						currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("There is no available invoice/receipt data to export.", "");
						if (currentAlert.RunModal() == 1001)
						{
							return;
						}
					}
					return;
				}

				upload.Receipts = postReceipts.ToArray();

			    // The upload controller is handed GetFiles to obtain JPEG temp files for a
			    // receipt.
			    upload.JpegFilesDelegate = GetFiles;
			    // Runs for each receipt the upload controller reports: ORs the Xero bit into
			    // ExportedState, stamps the modified date and saves only three columns, leaving
			    // other receipt data untouched.
			    upload.onReceiptUploadEvent += (r) =>
			    {
				    r.ExportedState |= (int)ExportedService.Xero;
				    r.UpdateModify();
				    DataBase?.UpdateReceiptInfo(r, new string[] { "Status", "ModifiedDate", "ExportedState" });
			    };
                try
                {

					// BeginSheet returns at once; the completion handler runs when the upload
					// sheet ends. It deletes upload.SentFiles, refreshes the list and may open a
					// second sheet, whose controller stays in xeroProgress until that sheet
					// closes.
					View.Window.BeginSheet(upload.Window, (result) =>
					{
						DeleteFiles(upload.SentFiles);
						receiptListView.UpdateTableView();
						
						if (XeroConfig.Instance.ImportAccount)
						{
							xeroProgress = new XeroProcessImportCategoryController(this);
							View.Window.BeginSheet(xeroProgress.Window, (obj) => 
							{
								xeroProgress = null;
							});
						}
						if (viewMode == ViewMode.Edit && editReceiptView != null)
						{
							editReceiptView.UpdateView(false, true);
						}
					});
				}
				catch (Exception)
				{
					// Do nothing.
				}
			}
        }

        /// <summary>
        /// MYOB send, following the same steps as SendToXero with the mandatory fields set by
        /// MYOBConfig.TransitionType: Bill needs Vendor and Category, and SpendMoney also needs
        /// PaymentAccount. Uploaded receipts get the Myob bit in ExportedState, and
        /// MYOBConfig.ImportAccount decides whether the account import sheet follows.
        /// </summary>
        void SendToMyOB(ReceiptEventArgs e)
        {
            var wnd = new MYOBImportWindowController(e.SelectedReceipts, this);
            if (wnd.openWindow(e) == 1)
            {
                // Check changed documents.
                if (editReceiptView != null && viewMode == ViewMode.Edit)
                {
                    editReceiptView.SaveChanges();
                    editReceiptView.clearUndoList();
                    editReceiptView.UpdateTableView();
                    e = editReceiptView.CreateReceiptEventArgs();
                }

                var upload = new MYOBUploadWindowController();
                upload.Receipts = e.SelectedReceipts.ToArray();
                if (upload.Receipts == null || upload.Receipts.Length == 0)
                {
                    return;
                }

                List<ReceiptDB.Model.ReceiptInfo> postReceipts = null;

                switch (MYOBConfig.Instance.TransitionType)
                {
                    case MYOBTransitionType.Bill:
                        { 
                            // Check for mandatory data.
                            int count1 = e.SelectedReceipts.Where((x) => string.IsNullOrEmpty(x.Vendor)).Count();
                            int count2 = e.SelectedReceipts.Where((x) => string.IsNullOrEmpty(x.Category)).Count();

                            if (count1 > 0 || count2 > 0)
                            {
                                string info = LocalizeManager.Instance.GetLocalizedString("The following invoices/receipts are not available to export.Do you want to continue?", "");
                                if (count1 > 0)
                                {
                                    string message = string.Format(LocalizeManager.Instance.GetLocalizedString("-Vendor is empty.({0} invoice(s)/receipt(s))", "").Replace("{0}", count1.ToString()));
                                    info = info + "\n" + message;
                                }
                                if (count2 > 0)
                                {
                                    string message = string.Format(LocalizeManager.Instance.GetLocalizedString("-Classification is empty.({0} invoice(s)/receipt(s))", "").Replace("{0}", count2.ToString()));
                                    info = info + "\n" + message;
                                }

                                using (NSAlert currentAlert = new NSAlert())
                                {
                                    currentAlert.MessageText = info;
                                    currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("YES", ""));
                                    currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("NO", ""));
                                    if (currentAlert.RunModal() == 1001)
                                    {
                                        return;
                                    }
                                }
                            }
                            postReceipts = e.SelectedReceipts.Where((x) => x.Vendor != null && x.Category != null).ToList();

                            // Check for not upload item.
                            if (postReceipts == null ||
                                postReceipts.Count == 0)
                            {
                                using (NSAlert currentAlert = new NSAlert())
                                {
                                    currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("There is no available invoice/receipt data to export.", "");
                                    if (currentAlert.RunModal() == 1001)
                                    {
                                        return;
                                    }
                                }
                                return;
                            }
                        }
                        break;
                    case MYOBTransitionType.SpendMoney:
                        {
                            // Check for mandatory data.
                            int count1 = e.SelectedReceipts.Where((x) => string.IsNullOrEmpty(x.PaymentAccount)).Count();
                            int count2 = e.SelectedReceipts.Where((x) => string.IsNullOrEmpty(x.Vendor)).Count();
                            int count3 = e.SelectedReceipts.Where((x) => string.IsNullOrEmpty(x.Category)).Count();

                            if (count2 > 0 || count3 > 0 || count1 > 0)
                            {
                                string info = LocalizeManager.Instance.GetLocalizedString("The following invoices/receipts are not available to export.Do you want to continue?", "");
                                if (count2 > 0)
                                {
                                    string message = string.Format(LocalizeManager.Instance.GetLocalizedString("-Vendor is empty.({0} invoice(s)/receipt(s))", "").Replace("{0}", count2.ToString()));
                                    info = info + "\n" + message;
                                }
                                if (count3 > 0)
                                {
                                    string message = string.Format(LocalizeManager.Instance.GetLocalizedString("-Classification is empty.({0} invoice(s)/receipt(s))", "").Replace("{0}", count3.ToString()));
                                    info = info + "\n" + message;
                                }
                                if (count1 > 0)
                                {
                                    string message = string.Format(LocalizeManager.Instance.GetLocalizedString("-PayAccount is empty.({0} invoice(s)/receipt(s))", "").Replace("{0}", count1.ToString()));
                                    info = info + "\n" + message;
                                }

                                using (NSAlert currentAlert = new NSAlert())
                                {
                                    currentAlert.MessageText = info;
                                    currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("YES", ""));
                                    currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("NO", ""));
                                    if (currentAlert.RunModal() == 1001)
                                    {
                                        return;
                                    }
                                }
                            }
                            // Only receipts with all three fields non-null are kept for upload.
                            postReceipts = e.SelectedReceipts.Where((x) => x.Vendor != null && x.Category != null && x.PaymentAccount != null).ToList();

                            // Check for not upload item.
                            if (postReceipts == null ||
                                postReceipts.Count == 0)
                            {
                                using (NSAlert currentAlert = new NSAlert())
                                {
                                    currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("There is no available invoice/receipt data to export.", "");
                                    if (currentAlert.RunModal() == 1001)
                                    {
                                        return;
                                    }
                                }
                                return;
                            }
                        }
                        break;
                }

                upload.Receipts = postReceipts.ToArray();

                upload.JpegFilesDelegate = GetFiles;
                upload.onReceiptUploadEvent += (r) =>
                {
                    r.ExportedState |= (int)ExportedService.Myob;
                    r.UpdateModify();
                    DataBase?.UpdateReceiptInfo(r, new string[] { "Status", "ModifiedDate", "ExportedState" });
                };
                try
                {
                    View.Window.BeginSheet(upload.Window, (result) =>
                    {
                        DeleteFiles(upload.SentFiles);
                        receiptListView.UpdateTableView();

                        if (MYOBConfig.Instance.ImportAccount)
                        {
                            myobProgress = new MYOBProcessImportCategoryController(this);
                            View.Window.BeginSheet(myobProgress.Window, (obj) =>
                            {
                                myobProgress = null;
                            });
                        }
                        if (viewMode == ViewMode.Edit && editReceiptView != null)
                        {
                            editReceiptView.UpdateView(false, true);
                        }
                    });
                }
                catch (Exception)
                {
                    // Do nothing.
                }
            }
        }

        /// <summary>
        /// QuickBooks send. The import window's ReturnCode is passed to the upload controller.
        /// Before uploading, a CAD receipt without SalesTax stops the send; then a not-reviewed
        /// warning is shown unless CommonConfig.SuppressConfirmationBeforeSends is set. Receipts
        /// are not filtered by vendor or category here, so the whole selection is uploaded.
        /// </summary>
        void SendToQuickBooks(ReceiptEventArgs e)
        {
            var wnd = new QuickBooks.ImportWindowController(e.SelectedReceipts, this);
            if (wnd.openWindow() == 1)
            {
                // Check changed documents.
                if (editReceiptView != null && viewMode == ViewMode.Edit)
                {
                    editReceiptView.SaveChanges();
                    editReceiptView.clearUndoList();
                    editReceiptView.UpdateTableView();
                    e = editReceiptView.CreateReceiptEventArgs();
                }

                var upload = new QuickBooks.QBUploadWindowController(wnd.ReturnCode);
                upload.Receipts = e.SelectedReceipts.ToArray();
                if (upload.Receipts == null || upload.Receipts.Length == 0)
                {
                    return;
                }
                // The alert has a single RECEIPT_OK button, whose response is 1000, so the first
                // CAD receipt with no SalesTax ends the whole send.
                foreach (ReceiptDB.Model.ReceiptInfo info in e.SelectedReceipts)
                {
                    if (info.Currency == "CAD" && String.IsNullOrEmpty(info.SalesTax))
                    {
                        using (NSAlert currentAlert = new NSAlert())
                        {
                            currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("SALESTAX_NOT_SELECT", "");
                            currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("RECEIPT_OK", ""));
                            if (currentAlert.RunModal() == 1000)
                            {
                                return;
                            }
                        }
                    }
                }

                int notReview = 0;
                foreach (ReceiptDB.Model.ReceiptInfo receipt in upload.Receipts)
                {
                    if (receipt.Status == DocumentStatus.NotReviewed)
                    {
                        notReview++;
                    }
                }
                // Ticking the suppression box stores SuppressConfirmationBeforeSends in
                // CommonConfig, so later sends skip this warning.
                if (notReview != 0 && CommonConfig.Instance.SuppressConfirmationBeforeSends == false)
                {
                    using (NSAlert currentAlert = new NSAlert())
                    {
                        currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_CONFIRM_NOREVIEW_DB", "");
                        currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
                        currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL", ""));

                        currentAlert.ShowsSuppressionButton = true;
                        if (currentAlert.RunModal() == 1001)
                        {
                            return;
                        }
                        if (currentAlert.SuppressionButton.State == NSCellStateValue.On)
                        {
                            CommonConfig.Instance.SuppressConfirmationBeforeSends = true;
                        }
                    }
                }

                upload.JpegFilesDelegate = GetFiles;
                upload.onReceiptUploadEvent += (r) =>
                {
                    r.ExportedState |= (int)ExportedService.QuickBooks;
                    r.UpdateModify();
                    DataBase?.UpdateReceiptInfo(r, new string[] { "Status", "ModifiedDate", "ExportedState" });
                };
                try
                {
                    View.Window.BeginSheet(upload.Window, (result) =>
                    {
                        DeleteFiles(upload.SentFiles);
                        receiptListView.UpdateTableView();

                        // Here the follow-up sheet depends on the PayAccountList user default
                        // rather than a service config, and its controller is held in progress
                        // until that sheet closes.
                        if (NSUserDefaults.StandardUserDefaults.BoolForKey("PayAccountList"))
                        {
                            progress = new ProcessImportCategoryController(this);
                            View.Window.BeginSheet(progress.Window, (obj) =>
                            {
                                progress = null;
                            });
                        }

                        if (viewMode == ViewMode.Edit && editReceiptView != null)
                        {
                            editReceiptView.UpdateView(false, true);
                        }
                    });
                }
                catch (Exception)
                {
                    // Do nothing.
                }
            }
        }

        /// <summary>
        /// Deletes the selected receipts after confirmation. While deleting, busy state and
        /// UpdateingImage are set; the finally block clears both and refreshes previews even after
        /// a cancel or an error. If anything was deleted while the edit view was showing, the list
        /// view returns at the edit view's selected index.
        /// </summary>
        private void ReceiptListView_DeleteReceiptRequested(object sender, ReceiptEventArgs e)
        {
            bool remove = false;
            try
            {
                /* Confirm delete receipt requested. */
                using (NSAlert currentAlert = new NSAlert())
                {
                    currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_CONFIRM_RECEIPT_DELETE", "");
                    currentAlert.AlertStyle = NSAlertStyle.Warning;
                    currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("RECEIPT_OK", ""));
                    currentAlert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL", ""));
                    if (currentAlert.RunModal() == 1000)
                    {
                        receiptListView.UpdateingImage = true;
                        SetBusyStatus(true);
                        remove = true;
                        // Iterates over a copy of the selection, while DeleteReceipt refreshes
                        // both tables after each row.
                        foreach (ReceiptDB.Model.ReceiptInfo selected in e.SelectedReceipts.ToArray())
                        {
                            DeleteReceipt((int)selected.Id);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }
            finally
            {
                SetBusyStatus(false);
				receiptListView.UpdateingImage = false;
                receiptListView?.UpdatePreviewImages();
                editReceiptView?.UpdatePreviewImages();
                receiptListView.UpdateImagePreview();
            }

            if (this.viewMode == ViewMode.Edit & remove)
            {
                ShowListView(editReceiptView?.SelectedIndex ?? -1);
            }
        }
        /// <summary>
        /// Duplicates each selected receipt on a worker thread, one after another, and refreshes
        /// both tables after each copy so rows appear as they are made. async void: the caller
        /// returns at the first await, and exceptions end the loop and are swallowed here.
        /// </summary>
        private async void ReceiptListView_DuplicateReceiptRequested(object sender, ReceiptEventArgs e)
        {
            SetBusyStatus(true);
            try
            {
                foreach (ReceiptDB.Model.ReceiptInfo selected in e.SelectedReceipts)
                {
                    await Task.Run(() =>
                    {
                        DuplicateReceipt((int)selected.Id);
                    });
                    receiptListView.UpdateTableView();
                    editReceiptView?.UpdateTableView();
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }
            finally
            {
                SetBusyStatus(false);
            }
        }
        /// <summary>
        /// Adds receipts from JPEG or PDF files picked in an open panel. Each file is imported and
        /// OCRed on a worker thread, one after another, and files are copied, not moved. currentSel
        /// holds the last index before the import, and if rows were added the first new index is
        /// selected. Example: with 5 receipts before and 2 files added the count becomes 7 and
        /// index 5 is selected, opening the edit screen when the list view is showing.
        /// </summary>
        private async void ReceiptListView_OpenFileClicked(object sender, EventArgs e)
        {
            int currentSel = receiptListView.ReceiptList.Count - 1;

            var openPanel = NSOpenPanel.OpenPanel;
            openPanel.CanChooseDirectories = false;
            openPanel.AllowsMultipleSelection = true;
            openPanel.AllowedFileTypes = new string[] { "jpg", "jpe", "jpeg", "pdf" };
            if (1 == openPanel.RunModal())
            {
                SetBusyStatus(true);
                try
                {
                    foreach (var url in openPanel.Urls)
                    {
                        await Task.Run(() => AddReceipt(new ReceiptFileInfo() { ImageFile = url.Path, OcrTargetFile = string.Empty }, false));
                    }
                }
                catch (AggregateException)
                {
                    using (NSAlert currentAlert = new NSAlert())
                    {
                        currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_FAILS_TO_LOAD_IMAGE", "");
                        currentAlert.RunModal();
                    }
                }
                catch (Exception)
                {
                    using (NSAlert currentAlert = new NSAlert())
                    {
                        currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_FAILS_TO_LOAD_IMAGE", "");
                        currentAlert.RunModal();
                    }
                }
                finally
                {
                    SetBusyStatus(false);
                }
            }

            if (currentSel + 1 < receiptListView?.ReceiptList?.Count)
            {
                receiptListView.SelectedIndex = currentSel + 1;
                if (editReceiptView != null)
                {
                    editReceiptView.SelectedIndex = currentSel + 1;
                }

                if (this.viewMode == ViewMode.List)
                {
                    ShowEditScreen(currentSel + 1);
                }
            }
        }

        /// <summary>
        /// Builds the list view once and wires each of its request events, subscribes to
        /// ReceiptImported, opens the database and hands this controller to the list view. Then,
        /// when the import-service flag is set, only the AU and NZ country codes go on to the
        /// import service window; any other country clears the flag and returns. async void, so the
        /// window and QIF import below run after ViewDidLoad has returned.
        /// </summary>
        public override async void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (receiptListView == null)
            {
                receiptListView = new ReceiptListViewController();
                AddChildViewController(receiptListView);
                receiptListView.View.Frame = this.View.Frame;

                receiptListView.EditReceiptRequested += ReceiptListView_EditButtonClicked;
                receiptListView.OpenFileRequeted += ReceiptListView_OpenFileClicked;
                receiptListView.DuplicateReceiptRequested += ReceiptListView_DuplicateReceiptRequested;
                receiptListView.DeleteReceiptRequested += ReceiptListView_DeleteReceiptRequested;
                receiptListView.CombineReceiptRequested += ReceiptListView_CombineReceiptRequested;
                receiptListView.AdditionalScanRequested += this.ReceiptListView_AdditionalScanRequested;

                // The same handlers are wired again on the edit view in ShowEditScreen, so both
                // views route to one set of methods.
                receiptListView.SendToQuickBooksRequested += (o, e) => 
				{ 
					SendToQuickBooks(e); 
				};
                receiptListView.SendToMyOBRequested += (o, e) =>
                {
                    SendToMyOB(e);
                };
                receiptListView.SendToXeroRequested += (o, e) =>
                {
	                SendToXero(e);
                };
                receiptListView.SaveAsImageRequested += (o, e) => 
				{
					SaveAsImage(e);
				};
                receiptListView.SaveAsCSVRequested += (o, e) =>
                {
                    SaveAsCSV(e);
                };
                receiptListView.SaveAsQIFRequested += (o, e) =>
                {
                    SaveAsQIF(e);
                };
                receiptListView.SaveAsTAXRequested += (o, e) =>
                {
                    SaveAsTAX(e);
                };

                receiptListView.MarkReviewRequested += (object sender, ReceiptEventArgs e) =>
                {
                    UpdateReviewStatus(e.SelectedReceipts, DocumentStatus.Reviewed);
                };
                receiptListView.MarkNotReviewRequested += (object sender, ReceiptEventArgs e) =>
                {
                    UpdateReviewStatus(e.SelectedReceipts, DocumentStatus.NotReviewed);
                };
                receiptListView.MarkReviewAllRequested += (object sender, ReceiptEventArgs e) =>
                {
                    UpdateReviewStatus(e.SelectedReceipts, DocumentStatus.Reviewed);
                };

                this.View.AddSubview(receiptListView.View);
            }

            _interCommunication.ReceiptImported += _interCommunication_ReceiptImported;

            if (DataBase == null)
            {
                InitDatabase();
                receiptListView.DataBaseController = this;
            }

            if (ScanManagerReceipt.ApplicationSetting.ImportServiceWindowController.suppressOpenWindowState)
            {
                String currentCountryCode = NSLocale.CurrentLocale.CountryCode;
                if (currentCountryCode != "AU" && currentCountryCode != "NZ")
                {
                    ScanManagerReceipt.ApplicationSetting.ImportServiceWindowController.suppressOpenWindowState = false;
                    return;
                }

                // The worker thread only marshals back with InvokeOnMainThread, which waits, so
                // the window runs on the main thread while the await keeps ViewDidLoad from
                // blocking on it.
                await Task.Run(() =>
                {
                    InvokeOnMainThread(() =>
                    {
                        var wnd = new ScanManagerReceipt.ApplicationSetting.ImportServiceWindowController(this, true);
                        // When openWindow returns 10, a QIF open panel follows. A cancelled panel
                        // ends the import; a file with no vendors shows the failure alert;
                        // otherwise each vendor read is added with CategoryValuesId(vendor, null,
                        // true).
                        if (wnd.openWindow() == 10) 
                        {
                            NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
                            openPanel.AllowedFileTypes = new String[] { "qif" };
                            String selectedFilePath = String.Empty;

                            if (openPanel.RunModal() == 1)
                            {
                                selectedFilePath = openPanel.Url.Path;
                            }
                            else
                            {
                                return;
                            }

                            new QifUtility.QifReader().Read(selectedFilePath, out List<String> vendorList, out List<Tuple<String, String>> categoryList);
                            if (vendorList.Count == 0)
                            {
                                using (NSAlert currentAlert = new NSAlert())
                                {
                                    currentAlert.MessageText = LocalizeManager.Instance.GetLocalizedString("\nFails To Import Quicken", "");
                                    currentAlert.RunModal();
                                }
                            }

                            if (vendorList.Count > 0)
                            {
                                foreach (string vendor in vendorList)
                                {
                                    database.CategoryValuesId(vendor, null, true);
                                }
                            }
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Sets one status on every receipt given, saving Status and ModifiedDate for each, then
        /// refreshes both tables. MarkReviewAllRequested takes the same path with the receipts in
        /// its event args.
        /// </summary>
        void UpdateReviewStatus(IEnumerable<ReceiptDB.Model.ReceiptInfo> receipts, DocumentStatus status)
        {
            foreach (ReceiptDB.Model.ReceiptInfo info in receipts)
            {
                SetConfirmationStatus(info, status);
            }
            receiptListView.UpdateTableView();
            editReceiptView?.UpdateTableView();
        }

        /// <summary>
        /// Marshals to the main thread, so background import and OCR code can call it; a view that
        /// has not been created yet is skipped.
        /// </summary>
        void SetBusyStatus(bool isBusy)
        {
            InvokeOnMainThread(() => {
                                       if(editReceiptView != null){
                                           editReceiptView.IsBusy = isBusy;
                                       }
                                       if(receiptListView != null){
                                           receiptListView.IsBusy = isBusy;
                                       }
                                   });
        }

        /// <summary>
        /// Imports a folder of numbered TIFFs. For each i from 1, i_f.tif is the first page image,
        /// i_f_g.tif its optional OCR target and i_b.tif an optional second page. With i_b.tif the
        /// pages form one two-page receipt, without it a one-page receipt; the loop stops at the
        /// first missing i_f.tif, and 10000 is the last index tried. Example: 1_f.tif, 1_b.tif and
        /// 2_f.tif give two receipts and stop at 3. Returns true when the loop completes, false if
        /// an exception escapes.
        /// </summary>
        internal bool ImportFolderFromScanManager(string folder, bool shouldMove)
        {
            int currentSel = receiptListView.ReceiptList.Count - 1;
            try
            {
                SetBusyStatus(true);

                // AppKit's cross-thread check is switched off for the import and switched back on
                // in finally.
                NSApplication.CheckForIllegalCrossThreadCalls = false;
                int i = 0;
                do
                {
                    i++;
                    string tiff_f = Path.Combine(folder, i.ToString(CultureInfo.InvariantCulture) + "_f.tif");
                    if (!File.Exists(tiff_f))
                    {
                        break;
                    }
                    string tiff_f_g = Path.Combine(folder, i.ToString(CultureInfo.InvariantCulture) + "_f_g.tif");
                    if (!File.Exists(tiff_f_g))
                    {
                        tiff_f_g = string.Empty;
                    }

                    string tiff_b = Path.Combine(folder, i.ToString(CultureInfo.InvariantCulture) + "_b.tif");
                    if (File.Exists(tiff_b))
                    {
                        AddReceiptFiles(new ReceiptFileInfo[] { new ReceiptFileInfo() { ImageFile = tiff_f, OcrTargetFile = tiff_f_g }, new ReceiptFileInfo() { ImageFile = tiff_b } }, shouldMove);
                    }
                    else
                    {
                        AddReceipt(new ReceiptFileInfo() { ImageFile = tiff_f, OcrTargetFile = tiff_f_g }, shouldMove);
                    }
                }
                while (i <= 9999);

                // Selects the first imported row, as ReceiptListView_OpenFileClicked does, then
                // passes the same index to the edit view's UpdateSelectedIndex.
                if (currentSel + 1 < receiptListView?.ReceiptList?.Count)
                {
                    InvokeOnMainThread(() =>
                                       {
                                           receiptListView.SelectedIndex = currentSel + 1;
                                           if (editReceiptView != null)
                                           {
                                               editReceiptView.SelectedIndex = currentSel + 1;
                                           }

                                           if (this.viewMode == ViewMode.List)
                                           {
                                               ShowEditScreen(currentSel + 1);
                                           }
                                       });
                    InvokeOnMainThread(() => editReceiptView.UpdateSelectedIndex(currentSel + 1));
                }

                return true;
            }
            catch (Exception)
            {
                // Do nothing.
            }
            finally
            {
                NSApplication.CheckForIllegalCrossThreadCalls = true;
                SetBusyStatus(false);

                // Button states are refreshed on the main thread whether the import succeeded or
                // not.
                InvokeOnMainThread(receiptListView.UpdateButtonState);
            }

            return false;
        }
        /// <summary>
        /// Opens receipt.db in the data folder. The callback decides whether an old or invalid
        /// database may go on being used. If setup fails, the app exits after OK is pressed. A
        /// database already open (before a restore) is closed first.
        /// </summary>
        public void InitDatabase()
        {
            database?.Dispose();
            var folder = ReceiptDataUtility.GetReceiptDataFolder();
            folder = Path.Combine(folder, "receipt.db");
            if (ReceiptDataBase.InitializeDataBase(folder, initErr =>
                                                              {
                                                                  bool initContinue = false;
                                                                  // UnmatchVersion and ValidateBox return true only
                                                                  // when OK (1000) is pressed. NoExistVersion shows
                                                                  // its message and returns false, as does any other
                                                                  // value.
                                                                  switch (initErr)
                                                                  {
                                                                      case ReceiptDataBase.InitizaliseError.UnmatchVersion:
                                                                      {
                                                                          using (NSAlert alert = new NSAlert())
                                                                          {
                                                                              alert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_OLD_RECEIPT_DB_FOUND", "");
                                                                              alert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
                                                                              alert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL", ""));
                                                                              if (alert.RunModal() == 1000)
                                                                              {
                                                                                  initContinue = true;
                                                                              }
                                                                          }
                                                                      }
                                                                          break;
                                                                      case ReceiptDataBase.InitizaliseError.NoExistVersion:
                                                                      {
                                                                          using (NSAlert alert = new NSAlert())
                                                                          {
                                                                              alert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_NEW_RECEIPT_DB_FOUND", "");
                                                                              alert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
                                                                              alert.RunModal();
                                                                          }
                                                                      }
                                                                          break;
                                                                      case ReceiptDataBase.InitizaliseError.ValidateBox:
                                                                      {
                                                                          using (NSAlert alert = new NSAlert())
                                                                          {
                                                                              alert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_RECEIPT_DB_LOAD", "");
                                                                              alert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
                                                                              alert.AddButton(LocalizeManager.Instance.GetLocalizedString("CANCEL", ""));
                                                                              if (alert.RunModal() == 1000)
                                                                              {
                                                                                  initContinue = true;
                                                                              }
                                                                          }
                                                                      }
                                                                          break;
                                                                  }
                                                                  return initContinue;
                                                              }))
            {
                // The database object is created only when InitializeDataBase reports success.
                this.database = new ReceiptDataBase(folder);
            }
            else
            {
                using (NSAlert alert = new NSAlert())
                {
                    alert.MessageText = LocalizeManager.Instance.GetLocalizedString("MESSAGE_INIT_FAILS", "");
                    alert.AddButton(LocalizeManager.Instance.GetLocalizedString("OK", ""));
                    if (alert.RunModal() == 1000)
                    {
                        Environment.Exit(0);
                    }
                }
            }
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
            }
        }

        private void ReceiptListView_EditButtonClicked(object sender, EventArgs e)
        {
            ShowEditScreen(receiptListView.SelectedIndex);
        }

        /// <summary>
        /// Creates the edit view on first use and wires its events to the same handlers as the list
        /// view. It then copies the list's filter, search, sort and selection, so both views show
        /// the same rows before the crossfade. viewMode becomes Edit only in the transition's
        /// completion callback, and an index of -1 returns without any change.
        /// </summary>
        private void ShowEditScreen(int selectedIndex)
        {
            if (selectedIndex == -1)
            {
                return;
            }

            if (editReceiptView == null)
            {
                editReceiptView = new EditReceiptViewController();
                AddChildViewController(editReceiptView);
                editReceiptView.View.Frame = this.View.Frame;
                editReceiptView.ReturnButtonClicked += EditReceiptView_ReturnButtonClicked;
                editReceiptView.OpenFileRequeted += ReceiptListView_OpenFileClicked;
                editReceiptView.DuplicateReceiptRequested += ReceiptListView_DuplicateReceiptRequested;
                editReceiptView.DeleteReceiptRequested += ReceiptListView_DeleteReceiptRequested;
                editReceiptView.CombineReceiptRequested += ReceiptListView_CombineReceiptRequested;
                this.editReceiptView.AdditionalScanRequested += this.ReceiptListView_AdditionalScanRequested;

                editReceiptView.SendToQuickBooksRequested += (o, e) => 
				{ 
					SendToQuickBooks(e); 
				};

				editReceiptView.SaveAsImageRequested += (o, e) => 
				{ 
					SaveAsImage(e); 
				};

                editReceiptView.MarkReviewRequested += (object sender, ReceiptEventArgs e) =>
                {
                    UpdateReviewStatus(e.SelectedReceipts, DocumentStatus.Reviewed);
                };
                editReceiptView.MarkNotReviewRequested += (object sender, ReceiptEventArgs e) =>
                {
                    UpdateReviewStatus(e.SelectedReceipts, DocumentStatus.NotReviewed);
                };
                editReceiptView.MarkReviewAllRequested += (object sender, ReceiptEventArgs e) =>
                {
                    UpdateReviewStatus(e.SelectedReceipts, DocumentStatus.Reviewed);
                };
                editReceiptView.DataBaseController = this;
                this.View.AddSubview(editReceiptView.View);

                editReceiptView.SaveAsCSVRequested += (object sender, ReceiptEventArgs e) => 
                {
                    SaveAsCSV(e);
                };
                editReceiptView.SaveAsQIFRequested += (object sender, ReceiptEventArgs e) =>
                {
                    SaveAsQIF(e);
                };
                editReceiptView.SaveAsTAXRequested += (object sender, ReceiptEventArgs e) =>
                {
                    SaveAsTAX(e);
                };
                editReceiptView.SendToXeroRequested += (o, e) =>
                {
	                 SendToXero(e);
                };
                editReceiptView.SendToMyOBRequested += (o, e) =>
                {
                    SendToMyOB(e);
                };
            }
            editReceiptView.FilterIndex = receiptListView.FilterIndex;
            editReceiptView.SearchKeyword = receiptListView.SearchKeyword;
            editReceiptView.SortInfo = receiptListView.SortInfo;
            editReceiptView.SelectedIndex = selectedIndex;
            editReceiptView.UpdateView(true, false);

            this.TransitionFromViewController( receiptListView, editReceiptView, NSViewControllerTransitionOptions.Crossfade, () => viewMode = ViewMode.Edit);
        }

        private void EditReceiptView_ReturnButtonClicked(object sender, EventArgs e)
        {
            ShowListView(editReceiptView?.SelectedIndex ?? -1);
        }

        /// <summary>
        /// Reverse of ShowEditScreen: crossfades back, then copies filter, search and sort from the
        /// edit view and restores the selection only when the index is 0 or more. The table is
        /// refreshed before the filter settings are copied back.
        /// </summary>
        private void ShowListView(int selectedIndex)
        {
            this.TransitionFromViewController(editReceiptView, receiptListView, NSViewControllerTransitionOptions.Crossfade, () => viewMode = ViewMode.List);
            receiptListView.UpdateTableView();
            receiptListView.FilterIndex = editReceiptView.FilterIndex;
            receiptListView.SearchKeyword = editReceiptView.SearchKeyword;
            receiptListView.SortInfo = editReceiptView.SortInfo;
            if (selectedIndex >= 0)
            {
                receiptListView.SelectedIndex = selectedIndex;
            }

            receiptListView.UpdateImagePreview();
        }

        /// <summary>
        /// The move flag is true only for kActionTypeMove; every other action copies. The handler
        /// returns false only when the import call throws.
        /// </summary>
        private bool _interCommunication_ReceiptImported(string folder, ImportActionType actionType)
        {
            try
            {
                this.ImportFolderFromScanManager(folder, actionType == ImportActionType.kActionTypeMove);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Brings one image, and its OCR target when that file exists, into the receipt image
        /// folder under fresh GUID names without an extension. TempFileInfo provides converted data
        /// for TIFF sources and, on dispose, deletes its temp files plus the originals when
        /// shouldMove is true. With shouldMove the converted file is moved in and the original
        /// removed; otherwise files are copied. Returns full paths, with destOcrFile left empty
        /// when there is no OCR target.
        /// </summary>
        private IReceiptFileInfo ImportFile(IReceiptFileInfo fileInfo, bool shouldMove)
        {
            string imageFolder = ReceiptDataUtility.GetReceiptDbImageFolder();
            // Opening the file for reading throws if it is missing, which ends the import before
            // any destination name is made.
            VerifyImageFile(fileInfo);
            string destImageFile = string.Empty;
            string destOcrFile = string.Empty;
            destImageFile = GetImageFileName(imageFolder);
            if (File.Exists(fileInfo.OcrTargetFile))
            {
                destOcrFile = GetImageFileName(imageFolder);
            }

            using (TempFileInfo tempInfo = new TempFileInfo(fileInfo, shouldMove))
            {
                if (shouldMove)
                {
                    File.Move(tempInfo.ImageFile, destImageFile);
                    if (File.Exists(tempInfo.OcrTargetFile))
                    {
                        File.Move(tempInfo.OcrTargetFile, destOcrFile);
                    }
                }
                else
                {
                    File.Copy(tempInfo.ImageFile, destImageFile);
                    if (File.Exists(tempInfo.OcrTargetFile))
                    {
                        File.Copy(tempInfo.OcrTargetFile, destOcrFile);
                    }
                }
            }

            return new ReceiptFileInfo() { ImageFile = destImageFile, OcrTargetFile = destOcrFile };
        }

        private static void VerifyImageFile(IReceiptFileInfo fileInfo)
        {
            using (FileStream fileStream = File.Open(fileInfo.ImageFile, FileMode.Open, FileAccess.Read))
            {
                using (NSImage image = NSImage.FromStream(fileStream))
                {
                    if (image == null)
                    {
                        if (image.Size.Width <= 0)
                        {
                            throw new ArgumentException("Invalid file.", "fileInfo");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a path in the folder named by a new GUID, drawing again until no file has that
        /// name; the caller then creates the file.
        /// </summary>
        private static string GetImageFileName(string path)
        {
            string fileName = Path.Combine(path, Guid.NewGuid().ToString());
            while (File.Exists(fileName))
            {
                fileName = Path.Combine(path, Guid.NewGuid().ToString());
            }

            return fileName;
        }

        /// <summary>
        /// All files become pages of one receipt: each is imported first, then one OCR pass and one
        /// database row cover the whole list. Exceptions reach the caller.
        /// </summary>
        public void AddReceiptFiles(IEnumerable<IReceiptFileInfo> fileInfo, bool shouldMove)
        {
            ProcessReceiptData(fileInfo.Select(f => ImportFile(f, shouldMove)).ToList());
        }

        /// <summary>
        /// Adds one file as a receipt. A PDF is split into TIFF pages by PDFLoader and each page
        /// becomes its own receipt, always moved into the image folder so the page TIFFs are
        /// removed; a PDF error shows its message on the main thread. Any other file is imported
        /// with the caller's shouldMove. Other exceptions are swallowed here.
        /// </summary>
        public void AddReceipt(IReceiptFileInfo fileInfo, bool shouldMove)
        {
            try
            {
                if (IsPDF(fileInfo))
                {
                    try
                    {
                        using (PDFLoader loader = new PDFLoader(fileInfo.ImageFile))
                        {
                            foreach (string tiffFile in loader.ConvertToTiff())
                            {
                                IReceiptFileInfo imported = ImportFile(new ReceiptFileInfo() { ImageFile = tiffFile, OcrTargetFile = string.Empty }, true);
                                ProcessReceiptData(new IReceiptFileInfo[] { imported });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        InvokeOnMainThread(() =>
                        {
                            using (NSAlert currentAlert = new NSAlert())
                            {
                                currentAlert.MessageText = ex.Message;
                                currentAlert.RunModal();
                            }
                        });
                    }
                }
                else
                {
                    IReceiptFileInfo imported = ImportFile(fileInfo, shouldMove);
                    ProcessReceiptData(new IReceiptFileInfo[] { imported });
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// IReceiptFileInfo wrapper used inside ImportFile's using block. On construction, each
        /// existing TIFF source is converted into a temp file; ImageFile and OcrTargetFile return
        /// the converted path while it exists, else the original. Dispose removes the temp files,
        /// and the original files too when shouldDeleteOriginal is set, then clears the converted
        /// names.
        /// </summary>
        private class TempFileInfo : IReceiptFileInfo, IDisposable
        {
            private IReceiptFileInfo originalInfo;
            private bool shouldDeleteOriginal;

            /// <summary>
            /// Returns an empty string for any extension other than .tif or .tiff, compared without
            /// case, which leaves the original in use. A TIFF whose image has 1 bit per pixel is
            /// re-encoded as PNG, and any other as JPEG, from its first representation into a new
            /// temp file. Example: scan.TIF at 8 bits per pixel gives a JPEG temp file, and
            /// line.tiff at 1 bit gives a PNG one.
            /// </summary>
            public string ConvertFileTypeIfRequired(string fileName)
            {
                string extension = Path.GetExtension(fileName);
                if (string.Compare(extension, ".tif", StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare(extension, ".tiff", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return string.Empty;
                }

                using (FileStream fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read))
                {
                    using (NSImage image = NSImage.FromStream(fileStream))
                    {
                        if (image.CGImage.BitsPerPixel == 1)
                        {
                            using (NSData data = (image.Representations()[0] as NSBitmapImageRep)?.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, null))
                            {
                                string tempName = Path.GetTempFileName();
                                data.Save(tempName, true);
                                return tempName;
                            }
                        }

                        using (NSData data = (image.Representations()[0] as NSBitmapImageRep)?.RepresentationUsingTypeProperties(NSBitmapImageFileType.Jpeg, null))
                        {
                            string tempName = Path.GetTempFileName();
                            data.Save(tempName, true);
                            return tempName;
                        }
                    }
                }
            }

            /// <summary>
            /// Empty until a conversion happens. File.Exists on an empty string is false, so the
            /// properties then fall back to the originals.
            /// </summary>
            private string convertedImageFile = string.Empty;
            private string convertedOcrFile = string.Empty;

            public TempFileInfo(IReceiptFileInfo fileInfo, bool shouldDeleteOriginal)
            {
                this.shouldDeleteOriginal = shouldDeleteOriginal;
                originalInfo = fileInfo;
                if (File.Exists(originalInfo.ImageFile))
                {
                    convertedImageFile = ConvertFileTypeIfRequired(originalInfo.ImageFile);
                }
                if (File.Exists(originalInfo.OcrTargetFile))
                {
                    convertedOcrFile = ConvertFileTypeIfRequired(originalInfo.OcrTargetFile);
                }
            }

            public string ImageFile
            {
                get
                {
                    if (File.Exists(convertedImageFile))
                    {
                        return convertedImageFile;
                    }

                    return originalInfo.ImageFile;
                }
            }
            public string OcrTargetFile
            {
                get
                {
                    if (File.Exists(convertedOcrFile))
                    {
                        return convertedOcrFile;
                    }

                    return originalInfo.OcrTargetFile;
                }
            }

            public void Dispose()
            {
                DeleteFileIfExists(convertedOcrFile);
                DeleteFileIfExists(convertedImageFile);
                if (shouldDeleteOriginal)
                {
                    DeleteFileIfExists(originalInfo.ImageFile);
                    DeleteFileIfExists(originalInfo.OcrTargetFile);
                }
                convertedImageFile = string.Empty;
                convertedOcrFile = string.Empty;
            }

            private void DeleteFileIfExists(string file)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception)
                {
                    // Do nothing.
                }
            }
        }

        /// <summary>
        /// Checks only the extension, without regard to case: scan.pdf and scan.Pdf match, but a
        /// PDF saved as scan.bin does not.
        /// </summary>
        private static bool IsPDF(IReceiptFileInfo fileInfo)
        {
            return String.Compare(Path.GetExtension(fileInfo.ImageFile), ".PDF", StringComparison.OrdinalIgnoreCase) == 0;
        }
        
        /// <summary>
        /// Engine resource folder inside the app bundle; ProcessReceiptData and DoOcr pass it as
        /// both path arguments to AccountingOcrContextFactory.Create.
        /// </summary>
        private static string GetEnginePath()
        {
            return Path.Combine(ReceiptDataUtility.ScanSmartAppBundlePath, "Contents/Resources");
        }



        /// <summary>
        /// Resizer handed to the OCR context: Scale is 0.5, and ResizeImage writes a Lanczos-scaled
        /// TIFF to a new temp file, so a 2000 by 3000 pixel source gives about 1000 by 1500. If
        /// Core Image throws, the exception is swallowed and destPath still names the empty temp
        /// file created by GetTempFileName.
        /// </summary>
        private class ImageResizerImpl : IImageResizer
        {
            public double Scale
            {
                get { return 1/2.0; }
            }

            public void ResizeImage(string srcPath, out string destPath, Mivolix.OCR.Parameter.OcrParameter parameter)
            {
                destPath = Path.GetTempFileName();
                using (CoreImage.CIImage ciImage = CoreImage.CIImage.FromUrl(new Foundation.NSUrl(srcPath, false)))
                {
                    try
                    {
                        NSObject filter = CoreImage.CIFilter.FromName("CILanczosScaleTransform");
                        filter.SetValueForKey(ciImage, new NSString("inputImage"));
                        filter.SetValueForKey(NSNumber.FromFloat((float)Scale), new NSString("inputScale"));

                        var outputImage = (CoreImage.CIImage)filter.ValueForKey(new NSString("outputImage"));

                        CoreImage.CIContext context = new CoreImage.CIContext(null);

                        var resultImage = context.CreateCGImage(outputImage, outputImage.Extent);

                        var result = ImageIO.CGImageDestination.Create(new Foundation.NSUrl(destPath, false), kUTTypeTIFF, 1);
                        result.AddImage(resultImage, null);
                        result.Close();
                    }
                    catch (Exception)
                    {
                        //Do nothing.
                    }
                }
            }

        }

        /// <summary>
        /// Picks the OCR language. The defaultOcrLanguage user default wins when it is en_US,
        /// en_CA, fr_CA or en_AU. Otherwise the localized ESLanguageCode decides: fr-CA gives
        /// French Canada, en branches on the system country code CA, AU or anything else, and any
        /// other code falls back to the English variant for countries other than Australia and
        /// Canada. Example: no default set, code en and country AU give EnglishAustraria.
        /// </summary>
        Mivolix.OCR.Accounting.AccountingOcrLanguage GetDefaultLanguageType()
        {
            String radioSelect = NSUserDefaults.StandardUserDefaults.StringForKey("defaultOcrLanguage");
            String currentLocale = LocalizeManager.Instance.GetLocalizedString("ESLanguageCode", "");
            String currentCountryCode = NSLocale.CurrentLocale.CountryCode;

            switch (radioSelect)
            {
                case "en_US":
                    return AccountingOcrLanguage.EnglishOtherThanAustraliaAndCanada;

                case "en_CA":
                    return AccountingOcrLanguage.EnglishCanada;

                case "fr_CA":
                    return AccountingOcrLanguage.FranceCanada;

                case "en_AU":
                    return AccountingOcrLanguage.EnglishAustraria;

            }
        
            if (currentLocale == "fr-CA")
            {
                return AccountingOcrLanguage.FranceCanada;
            }
            if (currentLocale == "en")
            {
                switch (currentCountryCode)
                {
                    case "CA":
					    return AccountingOcrLanguage.EnglishCanada;

                    case "AU":
                        return AccountingOcrLanguage.EnglishAustraria;

                    default:
                        return AccountingOcrLanguage.EnglishOtherThanAustraliaAndCanada;

                }
            }

            return AccountingOcrLanguage.EnglishOtherThanAustraliaAndCanada;
        }

        /// <summary>
        /// IImageInfo filled from the first representation of an image. Resolution is 72 times
        /// pixels over size in points, rounded up, so 2500 pixels across 600 points gives 300. Read
        /// runs its body through InvokeOnMainThread, which waits, so the fields are set when Read
        /// returns; before that they are 0.
        /// </summary>
        class ImageInfoImpl : NSObject, IImageInfo
        {
            int width_;
            int height_;
            int XResolution_;
            int YResolution_;

            public void Read(string path)
            {

                InvokeOnMainThread(() => {
                    using (NSImage image = new NSImage (path)) {
                        NSImageRep nSImageRep = image.Representations () [0];
                        this.width_ = (int)nSImageRep.PixelsWide;
                        this.height_ = (int)nSImageRep.PixelsHigh;
                        this.XResolution_ = (int)Math.Ceiling (72.0 * (double)nSImageRep.PixelsWide / (double)nSImageRep.Size.Width);
                        this.YResolution_ = (int)Math.Ceiling (72.0 * (double)nSImageRep.PixelsHigh / (double)nSImageRep.Size.Height);
                    }
                });
            }

            public int Width { get { return width_; } }
            public int Height { get { return height_; } }
            public int XResolution { get { return XResolution_; } }
            public int YResolution { get { return YResolution_; } }
        }

        /// <summary>
        /// OCR and store for one new receipt. Only the first file is recognized, using its OCR
        /// target when that file exists, else its image; further files become extra pages. The
        /// context uses the Commercial type and no vendor extension data. A null result becomes an
        /// empty receipt dated today; a ReceiptOcredData result is stored as a receipt and anything
        /// else as invoice data. The tables then refresh on the main thread and the list selects
        /// its last row.
        /// </summary>
        void ProcessReceiptData(IEnumerable<IReceiptFileInfo> fileList)
        {
            var enginePath = GetEnginePath();
            using (AccountingOcrContext accountingContext = AccountingOcrContextFactory.Create(enginePath, enginePath,
                                                                GetDefaultLanguageType(),
                                                                AccountingOcrType.Commercial,
                                                                null))
            {
                var currentImage = new ImageInfoImpl();

                currentImage.Read(File.Exists(fileList.FirstOrDefault()?.OcrTargetFile) ? fileList.FirstOrDefault()?.OcrTargetFile : fileList.FirstOrDefault()?.ImageFile);
                var option = new AccountingOcrParameter() {ImageInfo = currentImage};
                accountingContext.ReceiptImageResizer = new ImageResizerImpl();
                var result = accountingContext.DoOcr(File.Exists(fileList.FirstOrDefault()?.OcrTargetFile) ? fileList.FirstOrDefault()?.OcrTargetFile : fileList.FirstOrDefault()?.ImageFile, option);
                if (result == null)
                {
                    result = new ReceiptOcredData() { ReceiptDate = new DateOcredObject() {DateTime = DateTime.Now.Date}}; //not recognized.
                }

                var ocredData = result as ReceiptOcredData;
                if (ocredData != null)
                {
                    var receiptInfo = ConvertToReceiptInfoAndRegisterElementIfNotExist(ocredData);
                    database.AddReceipt(receiptInfo, fileList.Select(CreateImageInfo).ToArray());
                }
                else
				{
					var invoiceOcredData = result as InvoiceOcredData;
					var invoiceInfo = ConvertToInvoiceInfoAndRegisterElementIfNotExist(invoiceOcredData);
					database.AddReceipt(invoiceInfo, fileList.Select(CreateImageInfo).ToArray());
                }

                InvokeOnMainThread(() =>
									{
                                       if(receiptListView != null){
                                           receiptListView?.UpdateTableView();
                                           receiptListView.SelectedIndex = database.Receipts().Count() - 1;
                                       }
                                        editReceiptView?.UpdateTableView();
                                    });
            }
        }

        /// <summary>
        /// Id and page are 0 for a new row. Only file names are stored, relative to the receipt
        /// image folder, and the OCR target name is empty when that file is missing.
        /// </summary>
        private static ImageInfo CreateImageInfo(IReceiptFileInfo fileInfo)
        {
            return new ImageInfo(0, 0, Path.GetFileName(fileInfo.ImageFile), File.Exists(fileInfo.OcrTargetFile) ? Path.GetFileName(fileInfo.OcrTargetFile) : string.Empty);
        }

        /// <summary>
        /// Default currency code: the defaultCurrency user default, else GetUserCurrency; if
        /// reading either throws, USD.
        /// </summary>
        public static string ReceiptOcrTypeToCurrencyString()
		{
			try
			{
				return NSUserDefaults.StandardUserDefaults.StringForKey("defaultCurrency") ?? ReceiptTable.ReceiptTableUtility.GetUserCurrency();
			}
			catch (Exception)
			{
			}
			return "USD";
		}

        /// <summary>
        /// A missing OCR field gives null, so re-running OCR clears the stored rectangle of any
        /// field that is not found again.
        /// </summary>
        private static DBRect ToDBRect(Mivolix.OCR.OcredObject ocredObject)
        {
            if (ocredObject != null)
            {
                return new DBRect(1 /* Dummy page number. It's not needed */, ocredObject.Left, ocredObject.Top, ocredObject.Width, ocredObject.Height);
            }

            return null;
        }

        /// <summary>
        /// Creates a receipt with created and modified dates both set to now and fills it from the
        /// OCR data; nothing is written to the database here.
        /// </summary>
        private ReceiptDB.Model.ReceiptInfo ConvertToReceiptInfoAndRegisterElementIfNotExist(ReceiptOcredData ocredData)
        {
            var receipt = new ReceiptDB.Model.ReceiptInfo(DateTime.Now, DateTime.Now);
            SetOcrData(ocredData, receipt);
            return receipt;
		}

		private ReceiptDB.Model.ReceiptInfo ConvertToInvoiceInfoAndRegisterElementIfNotExist(InvoiceOcredData ocredData)
		{
			var invoice = new ReceiptDB.Model.ReceiptInfo(DateTime.Now, DateTime.Now);
			SetOcrDataInvoice(ocredData, invoice);
			return invoice;
		}

		/// <summary>
		/// Copies OCR results into a receipt and sets DocumentType to Receipt. Missing amounts
		/// become 0 and missing rectangles null, an unrecognized date becomes today, and currency
		/// maps USD, CAD and AUD, using the default currency for anything else. PaymentMethod is
		/// set only when one was recognized, so re-running OCR in DoOcr keeps the earlier value;
		/// any method other than Card, Debit or Check becomes Cash. Category, TaxCategory and
		/// PaymentAccount are not touched.
		/// </summary>
		private static void SetOcrData(ReceiptOcredData ocredData, ReceiptDB.Model.ReceiptInfo receiptInfo)
		{
			receiptInfo.DocumentType = AccountingDocumentType.Receipt;
			receiptInfo.Vendor = ocredData?.Vendor?.Value;
			receiptInfo.VendorRect = ToDBRect(ocredData?.Vendor);
			receiptInfo.VendorTel = ocredData?.TelNo?.Value ?? null;
			receiptInfo.VendorTelRect = ToDBRect(ocredData.TelNo);
			receiptInfo.VendorURL = ocredData?.URL?.Value ?? null;
			receiptInfo.VendorURLRect = ToDBRect(ocredData.URL);
			receiptInfo.CardType = ocredData?.CardType?.CardName;
			receiptInfo.CardTypeRect = ToDBRect(ocredData?.CardType);
			receiptInfo.CardNumber = ocredData?.CardNumber?.Value;
			receiptInfo.CardNumberRect = ToDBRect(ocredData?.CardNumber);
			switch (ocredData?.Currency?.CurrencyType ?? CurrencyOcredObject.EnumCurrencyType.Unknown)
			{
			case CurrencyOcredObject.EnumCurrencyType.USD:
				receiptInfo.Currency = "USD";
				break;
			case CurrencyOcredObject.EnumCurrencyType.CAD:
				receiptInfo.Currency = "CAD";
				break;
			case CurrencyOcredObject.EnumCurrencyType.AUD:
				receiptInfo.Currency = "AUD";
				break;
			default:
				receiptInfo.Currency = ReceiptOcrTypeToCurrencyString();
				break;
			}

			receiptInfo.DateIssued = ocredData?.ReceiptDate?.DateTime ?? DateTime.Now.Date;
			receiptInfo.DateIssuedRect = ToDBRect(ocredData?.ReceiptDate);
			receiptInfo.Total = ocredData?.Total?.Amount ?? 0.0m;
			receiptInfo.TotalRect = ToDBRect(ocredData?.Total);
			receiptInfo.Tax = ocredData?.Tax?.Amount ?? 0.0m;
			receiptInfo.TaxRect = ToDBRect(ocredData?.Tax);
            receiptInfo.Tax_GST = ocredData?.Tax_GST?.Amount ?? 0.0m;
            receiptInfo.Tax_GSTRect = ToDBRect(ocredData?.Tax_GST);
            receiptInfo.Tax_HST = ocredData?.Tax_HST?.Amount ?? 0.0m;
            receiptInfo.Tax_HSTRect = ToDBRect(ocredData?.Tax_HST);
            receiptInfo.Tax_PST = ocredData?.Tax_PST?.Amount ?? 0.0m;
            receiptInfo.Tax_PSTRect = ToDBRect(ocredData?.Tax_PST);
            receiptInfo.Tax_QST = ocredData?.Tax_QST?.Amount ?? 0.0m;
            receiptInfo.Tax_QSTRect = ToDBRect(ocredData?.Tax_QST);
            receiptInfo.Tax_Other = ocredData?.Tax_Other?.Amount ?? 0.0m;
            receiptInfo.Tax_OtherRect = ToDBRect(ocredData?.Tax_Other);

            if (ocredData.PaymentMethod != null)
            {
                switch (ocredData.PaymentMethod.PaymentMethod)
                {
                    case PaymentMethodOcredObject.EnumPaymentMethod.Card:
                        receiptInfo.PaymentMethod = "Card";
                        break;
                    case PaymentMethodOcredObject.EnumPaymentMethod.Debit:
                        receiptInfo.PaymentMethod = "Debit";
                        break;
                    case PaymentMethodOcredObject.EnumPaymentMethod.Check:
                        receiptInfo.PaymentMethod = "Check";
                        break;
                    case PaymentMethodOcredObject.EnumPaymentMethod.Cash:
                    default:
                        receiptInfo.PaymentMethod = "Cash";
                        break;
                }
            }
        }

		/// <summary>
		/// Invoice counterpart of SetOcrData: sets DocumentType to Invoice, clears phone and URL
		/// with their rectangles, and fills invoice number, issue and due dates and the same
		/// amounts. Terms and its rectangle change only when terms were recognized. A missing
		/// invoice date becomes today, while a missing due date stays null. Card and payment method
		/// fields keep their previous values.
		/// </summary>
		private static void SetOcrDataInvoice(Mivolix.OCR.Accounting.Invoice.InvoiceOcredData ocredData, ReceiptDB.Model.ReceiptInfo receiptInfo)
		{
			receiptInfo.DocumentType = AccountingDocumentType.Invoice;
			receiptInfo.Vendor = ocredData.Vendor?.Value;
			receiptInfo.VendorRect = ToDBRect(ocredData.Vendor);
			receiptInfo.VendorTel = null;
			receiptInfo.VendorTelRect = null;
			receiptInfo.VendorURL = null;
			receiptInfo.VendorURLRect = null;
			switch (ocredData?.Currency?.CurrencyType ?? CurrencyOcredObject.EnumCurrencyType.Unknown)
			{
			case CurrencyOcredObject.EnumCurrencyType.USD:
				receiptInfo.Currency = "USD";
				break;
			case CurrencyOcredObject.EnumCurrencyType.CAD:
				receiptInfo.Currency = "CAD";
				break;
			case CurrencyOcredObject.EnumCurrencyType.AUD:
				receiptInfo.Currency = "AUD";
				break;
			default:
				receiptInfo.Currency = ReceiptOcrTypeToCurrencyString();
				break;
			}

			receiptInfo.InvoiceNo = ocredData.InvoiceNo?.Value;
			receiptInfo.InvoiceNoRect = ToDBRect(ocredData.InvoiceNo);
			receiptInfo.DateIssued = ocredData.InvoiceDate?.DateTime ?? DateTime.Today;
			receiptInfo.DateIssuedRect = ToDBRect(ocredData.InvoiceDate);
			receiptInfo.DueDate = ocredData.DueDate?.DateTime;
			receiptInfo.DueDateRect = ToDBRect(ocredData.DueDate);
			if (ocredData.Terms != null)
			{
				receiptInfo.Terms = ocredData.Terms.Int;
				receiptInfo.TermsRect = ToDBRect(ocredData.Terms);
			}
			receiptInfo.Total = ocredData.Total?.Amount ?? 0.0m;
			receiptInfo.TotalRect = ToDBRect(ocredData.Total);
			receiptInfo.Tax = ocredData.Tax?.Amount ?? 0.0m;
			receiptInfo.TaxRect = ToDBRect(ocredData.Tax);
			receiptInfo.Tax_GST = ocredData.Tax_GST?.Amount ?? 0.0m;
			receiptInfo.Tax_GSTRect = ToDBRect(ocredData.Tax_GST);
			receiptInfo.Tax_HST = ocredData.Tax_HST?.Amount ?? 0.0m;
			receiptInfo.Tax_HSTRect = ToDBRect(ocredData.Tax_HST);
			receiptInfo.Tax_PST = ocredData.Tax_PST?.Amount ?? 0.0m;
			receiptInfo.Tax_PSTRect = ToDBRect(ocredData.Tax_PST);
			receiptInfo.Tax_QST = ocredData.Tax_QST?.Amount ?? 0.0m;
			receiptInfo.Tax_QSTRect = ToDBRect(ocredData.Tax_QST);
			receiptInfo.Tax_Other = ocredData.Tax_Other?.Amount ?? 0.0m;
			receiptInfo.Tax_OtherRect = ToDBRect(ocredData.Tax_Other);
		}

        /// <summary>
        /// Linear search of every receipt for the id; null when no row matches or no database is
        /// open.
        /// </summary>
        public ReceiptDB.Model.ReceiptInfo GetReceipt(int id)
        {
            return DataBase?.Receipts()?.FirstOrDefault(r => r.Id == id);
        }

        /// <summary>
        /// Deletes the receipt's page files from the image folder, ignoring file errors, then
        /// removes the row and refreshes both tables. An unknown id does nothing, and an empty OCR
        /// target name is skipped.
        /// </summary>
        public void DeleteReceipt(int id)
        {
            var receipt = GetReceipt(id);
            if (receipt != null)
            {
                foreach (ImageInfo info in EnumReceiptImages(receipt.Id))
                {
                    try
                    {
                        File.Delete(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), info.ImageFile));
                        if (!String.IsNullOrEmpty(info.OCRTargetFile))
                        {
                            File.Delete(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), info.OCRTargetFile));
                        }
                    }
                    catch (Exception)
                    {
                        // Do nothing.
                    }
                }

                DataBase.DeleteReceipt(receipt.Id);
                receiptListView?.UpdateTableView();
                editReceiptView?.UpdateTableView();
            }
        }

        public ReceiptDataBase DataBase
        {
            get { return database; }
        }
        /// <summary>
        /// index is the zero-based page. The new rotation is the stored one plus the requested
        /// turn, saved with index + 1 as the page argument of UpdateRotation. Previews in both
        /// views are refreshed, the one on screen first. An index past the last page does nothing.
        /// </summary>
        public void Rotate(ReceiptDB.Model.ReceiptInfo receipt, int index, RotateType rotation)
        {
            ImageInfo image = EnumReceiptImages(receipt.Id).ElementAtOrDefault(index);
            if (image != null)
            {
                RotateType newRotation = CalcRotation(image.RotateType, rotation);
                DataBase.UpdateRotation(receipt.Id, index + 1, newRotation);
                if (viewMode == ViewMode.Edit)
                {
                    editReceiptView?.UpdateImagePreview();
                    receiptListView?.UpdateImagePreview();
                }
                else
                {
                    receiptListView?.UpdateImagePreview();
                    editReceiptView?.UpdateImagePreview();
                }
            }
        }

        /// <summary>
        /// Adds the two angles from ReceiptDataUtility.GetAngle and wraps at 360 before mapping
        /// back. Example: if the angles are 270 and 180, the sum 450 becomes 90, which FromAngle
        /// maps to Right.
        /// </summary>
        public RotateType CalcRotation(RotateType current, RotateType addRotate)
        {
            int angle = (ReceiptDataUtility.GetAngle(current) + ReceiptDataUtility.GetAngle(addRotate)) % 360;
            return FromAngle(angle);
        }

		/// <summary>
		/// Only the four right angles map; any other value becomes Normal.
		/// </summary>
		private RotateType FromAngle(int angle)
		{
			switch (angle)
			{
			case 0:
				return RotateType.Normal;
			case 90:
				return RotateType.Right;
			case 180:
				return RotateType.UpsideDown;
			case 270:
				return RotateType.Left;
			default:
				return RotateType.Normal;
			}
		}

		/// <summary>
		/// Saves only Status and ModifiedDate; a null receipt is skipped.
		/// </summary>
		private void SetConfirmationStatus(ReceiptDB.Model.ReceiptInfo receipt, DocumentStatus status)
		{
			if (receipt != null)
			{
				receipt.Status = status;
				receipt.UpdateModify();
				DataBase?.UpdateReceiptInfo(receipt, new string[] { "Status", "ModifiedDate" });
			}
		}

		/// <summary>
		/// Reads pixel width and height from the first image representation on the main thread.
		/// InvokeOnMainThread waits, so the locals are set before they are copied to the out
		/// parameters.
		/// </summary>
		private bool GetImageSize(string ImageFilePath, out int width, out int height)
		{
			//-------------------------------------------
			//  Function : Get Image File attribute
			//
			//  Argument : Image file path
			//  Return   : true if success
			//             width
			//             height
			//-------------------------------------------
			int outWidth = 0;
			int outHeight = 0;
			InvokeOnMainThread(() =>
                               {
									using (var image = new NSImage(ImageFilePath))
									{
										var newImageRep = image.Representations()[0];
										outHeight = (int)newImageRep.PixelsHigh;
										outWidth = (int)newImageRep.PixelsWide;
									}
							   });
			width = outWidth;
			height = outHeight;

			return true;
		}
		/// <summary>
		/// Moves each OCR rectangle into the frame of a rotated page, using the pixel size of the
		/// file at path. Null entries and entries with zero width are skipped, and Normal changes
		/// nothing. Right and Left also swap width and height. Example for Right with file height
		/// 1000: Left 100, Top 200, Width 300, Height 50 become Left 200, Top 600, Width 50, Height
		/// 300.
		/// </summary>
		private void AdjustRectRotation(string path, RotateType rotation, ref Mivolix.OCR.OcredData ocredData)
		{
			int fileWidth = 0;
			int fileHeight = 0;
			GetImageSize(path, out fileWidth, out fileHeight);

			foreach (var ocredObject in ocredData.OcredDictionary)
			{
				if (ocredObject.Value != null && ocredObject.Value.Width != 0)
				{
					int temp_Width = ocredObject.Value.Width;
					int temp_Height = ocredObject.Value.Height;
					int tpLeft = ocredObject.Value.Left;
					int tpTop = ocredObject.Value.Top;

					switch (rotation)
					{
					case RotateType.Right:
						ocredObject.Value.Left = tpTop;
						ocredObject.Value.Top = fileHeight - (tpLeft + temp_Width);

						// change width <-> height
						ocredObject.Value.Width = temp_Height;
						ocredObject.Value.Height = temp_Width;
						break;

					case RotateType.UpsideDown:
						ocredObject.Value.Left = fileWidth - (temp_Width + tpLeft);
						ocredObject.Value.Top = fileHeight - (temp_Height + tpTop);
						break;

					case RotateType.Left:
						ocredObject.Value.Left = fileWidth - (tpTop + temp_Height);
						ocredObject.Value.Top = tpLeft;

						// change width <-> height
						ocredObject.Value.Width = temp_Height;
						ocredObject.Value.Height = temp_Width;
						break;

					}
				}
			}
		}

        /// <summary>
        /// Re-runs OCR on one zero-based page of an existing receipt and overwrites its fields. The
        /// page's stored rotation becomes the engine angle, with Normal meaning automatic, and the
        /// OCR target file is used when it exists in the image folder, else the image. The
        /// database's vendor extension dictionary goes to the engine. A null result becomes an
        /// empty invoice or receipt dated now, matching ocrType. For a rotated page the rectangles
        /// are then remapped before being copied onto the receipt.
        /// </summary>
        public void DoOcr(int id, int pageIndex = 0, AccountingOcrLanguage? receiptOcrType = null, AccountingOcrType ocrType = AccountingOcrType.Commercial)
        {
            var enginePath = GetEnginePath();
            using (AccountingOcrContext accountingContext = AccountingOcrContextFactory.Create(enginePath, enginePath,
                                                                                receiptOcrType ?? GetDefaultLanguageType(),
                                                                                ocrType,
                                                                                 DataBase.VendorExtensionInfoDictionary(true)))
            {
                ImageInfo image = EnumReceiptImages(id)?.Skip(pageIndex)?.FirstOrDefault();
                accountingContext.ReceiptImageResizer = new ImageResizerImpl();

                RotationAngle rotateAngle = RotationAngle.RotationAuto;
                switch (image.RotateType)
                {
                case RotateType.Right:
                    rotateAngle = RotationAngle.ClockwiseRotation90;
                    break;
                case RotateType.UpsideDown:
                    rotateAngle = RotationAngle.ClockwiseRotation180;
                    break;
                case RotateType.Left:
                    rotateAngle = RotationAngle.ClockwiseRotation270;
                    break;
                default:
                    rotateAngle = RotationAngle.RotationAuto;
                    break;
                }
                string src = Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), File.Exists(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), image?.OCRTargetFile ?? string.Empty)) ?  image?.OCRTargetFile : image?.ImageFile);

                var currentImage = new ImageInfoImpl();
                currentImage.Read(src);
                var option = new AccountingOcrParameter() {Angle = rotateAngle, ImageInfo = currentImage};
                var result = accountingContext.DoOcr(src, option);
                if (result == null)
                {
                    if (ocrType == AccountingOcrType.Invoice) {
                        result = new InvoiceOcredData() { InvoiceDate = new DateOcredObject() {DateTime = DateTime.Now}}; //not recognized
					} else {
						result = new ReceiptOcredData() { ReceiptDate = new DateOcredObject() {DateTime = DateTime.Now}}; //not recognized
					}
                }

				// rotation
                if (image.RotateType != RotateType.Normal)
                {
                    AdjustRectRotation(src, image.RotateType, ref result);
				}

                var receipt = GetReceipt(id);

                var ocredData = result as ReceiptOcredData;
				if (ocredData != null)
				{
					SetOcrData(ocredData, receipt);
				}
				else
				{
					SetOcrDataInvoice(result as InvoiceOcredData, receipt);
				}

				// Column names come from reflection over the receipt's public properties, so the
				// whole record is written, including the NotReviewed status set next.
				string[] updateColumns = receipt.GetType().GetProperties().Select(p => p.Name).ToArray();
                receipt.Status = DocumentStatus.NotReviewed;
                database.UpdateReceiptInfo(receipt, updateColumns, true);
            }
        }


        /// <summary>
        /// Copies the receipt row and each page's files into new GUID-named files; an empty or
        /// missing file name stays empty. The copy gets new created and modified dates, NotReviewed
        /// status and no export flags.
        /// </summary>
        public void DuplicateReceipt(int id)
        {
            var receipt = GetReceipt(id);

            var images = new List<ImageInfo>();
            foreach (ImageInfo info in EnumReceiptImages(id))
            {
                images.Add(new ImageInfo(0, 0, this.DuplicateReceiptImage(info.ImageFile), this.DuplicateReceiptImage(info.OCRTargetFile)));
            }

            DataBase.AddReceipt(new ReceiptDB.Model.ReceiptInfo(receipt)
            {
                CreatedDate = DateTime.Now,
                ModifiedDate = DateTime.Now,
                Status = DocumentStatus.NotReviewed,
                ExportedState = 0 /* Reset export state because this info is newly registered */
            },
                                images.ToArray());
        }

        /// <summary>
        /// Returns an empty string for an empty name or a missing file, otherwise the path of a
        /// fresh copy in the image folder.
        /// </summary>
        private string DuplicateReceiptImage(string imageFile)
        {
            if (String.IsNullOrEmpty(imageFile))
            {
                return string.Empty;
            }

            imageFile = Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), imageFile);
            if (File.Exists(imageFile))
            {
                string dest = GetImageFileName(ReceiptDataUtility.GetReceiptDbImageFolder());
                File.Copy(imageFile, dest);
                return dest;
            }

            return string.Empty;
        }

        /// <summary>
        /// Removes one page. The database row goes first, and if RemoveReceiptImage returns null
        /// nothing else happens and the files stay. Otherwise the image and any OCR target file are
        /// deleted, each failure ignored on its own, and the previews refresh.
        /// </summary>
        public void DeleteReceiptPage(ReceiptDB.Model.ReceiptInfo receipt, int index)
        {
            ImageInfo image = EnumReceiptImages(receipt.Id).ElementAtOrDefault(index);
            if (image != null)
            {
                if (DataBase.RemoveReceiptImage(receipt.Id, image.Id) == null)
                {
                    return;
                }

                try
                {
                    if (File.Exists(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), image.ImageFile)))
                    {
                        File.Delete(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), image.ImageFile));
                    }
                }
                catch (Exception)
                {
                    // Do nothing.
                }
                try
                {
                    if (!String.IsNullOrEmpty(image.OCRTargetFile) && File.Exists(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), image.OCRTargetFile)))
                    {
                        File.Delete(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), image.OCRTargetFile));
                    }
                }
                catch (Exception)
                {
                    // Do nothing.
                }

                receiptListView?.UpdatePreviewImages();
                editReceiptView?.UpdatePreviewImages();
            }
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
