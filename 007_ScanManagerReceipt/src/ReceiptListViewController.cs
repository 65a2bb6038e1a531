/*
 * Drives the receipt review screen: it places a receipt table controller in the left pane, an
 * image preview in the right pane and a trial-status view in its box, then keeps buttons, menus
 * and preview in step with the table selection. Most table, button and menu actions are turned
 * into events that carry the selected receipts, for an outside owner to handle. Page rotation,
 * page deletion and OCR are done here, through the database controller, with OCR run on a
 * background thread. The busy flag gates nearly every control through UpdateButtonState. The
 * database controller should be set before selection or image actions, because those handlers use
 * it without a null check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using CoreGraphics;
using CoreFoundation;
using System.Linq;
using ReceiptDB.Model;
using Mivolix.OCR.Accounting;
using System.Net.Http;
using Newtonsoft.Json;
using ScanManagerReceipt.ReceiptTable;
using ScanManagerReceipt.Traial;

namespace ScanManagerReceipt
{
	[Register ("ReceiptListViewController")]
	public class ReceiptListViewController : NSViewController
	{
		/// <summary>
		/// Volatile because it may be set from another thread while LoadImage reads it on the main
		/// thread; while it is true, LoadImage returns at once.
		/// </summary>
		private volatile bool updatingImage = false;
		public bool UpdateingImage
		{
			get { return updatingImage; }
			set { updatingImage = value; }
		}

		private IDataBaseController _databaseController;
		public IDataBaseController DataBaseController
		{
			get { return _databaseController; }
			set
			{
				// The table controller gets the new database first, so the refresh in
				// OnDatabaseUpdated reloads rows from that database.
				_databaseController = value;
				tableViewController.DataBaseController = value;
				OnDatabaseUpdated();
			}
		}
		ImagePreviewController preview = new ImagePreviewController();
		ReceiptTableViewController tableViewController = new ReceiptTableViewController();
		TrialStatusViewController trialStatusViewController = new TrialStatusViewController();

		ExportWindowController exportWindow;
		ApplicationSettingDialogController appDlg;
		SplitViewDelegateSource splitViewSource = new SplitViewDelegateSource();

		#region Constructors

		// Called when created from unmanaged code
		public ReceiptListViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ReceiptListViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		// Call to load from the XIB/NIB file
		public ReceiptListViewController() : base("ReceiptListView", NSBundle.MainBundle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}

		#endregion

		public ReceiptListView View
		{
			get
			{
				return (ReceiptListView)base.View;
			}
		}

		/// <summary>
		/// Backing field for IsBusy; UpdateButtonState reads both this field and the property,
		/// which always hold the same value.
		/// </summary>
		private bool isBusy;

		protected void OnDatabaseUpdated()
		{
			this.UpdateTableView();
		}

		public void UpdateTableView()
		{
			tableViewController.UpdateTableView();
		}

		/// <summary>
		/// Row indexes reported by the table are used directly as indexes into this list, so the
		/// table's rows must follow the list's order.
		/// </summary>
		internal List<ReceiptInfo> ReceiptList
		{
			get { return tableViewController.ReceiptList; }
		}

		#region Override Methods

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			// Whenever license validation is posted, the button states are worked out again, so
			// the add controls follow the current activation status.
			NSNotificationCenter.DefaultCenter.AddObserver(new NSString("LMNotificationDidValidateLicense"), (notification) =>
			{
				UpdateButtonState();
			});

			receiptTableView.TranslatesAutoresizingMaskIntoConstraints = true;
			// The table controller's view takes the left pane's frame and is added inside the
			// table outlet, resizing with it in both directions.
			tableViewController.View.Frame = leftPaneView.Frame;
			tableViewController.View.AutoresizesSubviews = true;
			tableViewController.View.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			receiptTableView.AddSubview(tableViewController.View);

			tableViewController.ShowCloseMenu = false;

			InitializeTableViewHandler();

			// The preview keeps its own width but takes the right pane's height before it is added
			// to the image preview outlet.
			var newFrame = preview.View.Frame;
			newFrame.Height = rightPaneView.Frame.Height;
			preview.View.Frame = newFrame;
			preview.View.AutoresizesSubviews = true;
			preview.View.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

			preview.DeletePageClicked += Preview_DeletePageClicked;
			preview.RotateLeftClicked += Preview_RotateLeftClicked;
			preview.RotateRightClicked += Preview_RotateRightClicked;

			mImagePreview.AddSubview(preview.View);

			preview.PageChanged += Preview_PageChanged ;

			sendButton.BackgroundColor = NSColor.FromRgb(28, 88, 177);
			sendButton.TitleColor = NSColor.White;

			UpdateButtonState();

			trialStatusBox.AddSubview(trialStatusViewController.View);
		}

		/// <summary>
		/// Rotates only the preview's current page of the selected receipt; with no valid selected
		/// row, nothing happens.
		/// </summary>
		private void Preview_RotateRightClicked(object sender, EventArgs e)
		{
			ReceiptInfo receipt = this.GetSelectedReceipt();

			if (receipt != null)
			{
				_databaseController.Rotate(receipt, preview.SelectedPageIndex, RotateType.Clockwise);
			}
		}

		private void Preview_RotateLeftClicked(object sender, EventArgs e)
		{
			ReceiptInfo receipt = this.GetSelectedReceipt();
			if (receipt != null)
			{
				_databaseController.Rotate(receipt, preview.SelectedPageIndex, RotateType.CounterClockwise);
			}
		}

		/// <summary>
		/// Deletes the preview's current page of the selected receipt through the database
		/// controller; with no valid selection, nothing happens.
		/// </summary>
		private void Preview_DeletePageClicked(object sender, EventArgs e)
		{
			ReceiptInfo receipt = this.GetSelectedReceipt();

			if (receipt != null)
			{
				_databaseController.DeleteReceiptPage(receipt, preview.SelectedPageIndex);
			}
		}

		private void TableViewController_DoubleClicked(object sender, EventArgs e)
		{
			EditReceiptRequested?.Invoke(this, e);
		}

		/// <summary>
		/// Wires every table-controller request to this controller's own handler or event, so
		/// context menu and toolbar actions go the same way.
		/// </summary>
		private void InitializeTableViewHandler()
		{
			tableViewController.SelectionDidChange += ReceiptTable_SelectionDidChange;
			tableViewController.DoubleClicked += TableViewController_DoubleClicked;

			// The action handlers ignore their sender, so null is passed.
			tableViewController.DeleteRequested += (a, e) =>
			{
				deleteButtonTapped(null);
			};
			tableViewController.EditRequested += (a, e)=>
			{
				editButtonTapped(null);
			};
			tableViewController.CombineRequested += (a, e) =>
			{
				combineButtonTapped(null);
			};
			tableViewController.DuplicateRequested += (a, e) =>
			{
				duplicateButtonTapped(null);
			};
			tableViewController.SaveAsCSVRequested += saveAsCSVMenuItemClicked;
			tableViewController.SaveAsImageRequested += (sender, e) =>
			{
				saveAsImageMenuItemClicked(null);
			};
			tableViewController.SaveAsQIFRequested += saveAsQIFMenuItemClicked;
			tableViewController.SaveAsTAXRequested += saveAsTAXMenuItemClicked;
			tableViewController.SendToQBRequested += (sender, e) =>
			{
				// Invoked without a null check, unlike the mark-review events, so a listener must
				// be attached before the table raises this request.
				SendToQuickBooksRequested(this, CreateReceiptEventArgs());
			};
			tableViewController.SendToXeroRequest += (sender, e) =>
			{
				SendToXeroRequested(this, CreateReceiptEventArgs());
			};
			tableViewController.SendToMYOBRequest += (sender, e) =>
			{
				SendToMyOBRequested(this, CreateReceiptEventArgs());
			};


			tableViewController.AddFromFileRequested += fromFileMenuItemClicked;
			tableViewController.AddFromScannerRequested += fromScannerMenuItemClicked;

			tableViewController.MarkAsReviewRequested += (sender, e) =>
			{
				MarkReviewRequested?.Invoke(this, CreateReceiptEventArgs());
			};
			tableViewController.MarkAsNotReviewRequested += (sender, e) =>
			{
				MarkNotReviewRequested?.Invoke(this, CreateReceiptEventArgs());
			};
			tableViewController.MarkReviewAllRequested += (sender, e) =>
			{
				// Unlike the other requests, this carries the whole receipt list, not just the
				// selection.
				MarkReviewAllRequested?.Invoke(this, new ReceiptEventArgs(ReceiptList.ToArray()));
			};

			// Each language choice runs the same OCR path; as an async lambda on an event handler,
			// its exceptions are not seen by the table controller.
			tableViewController.OcrAsEnUsRequested += async (object sender, EventArgs e) => await DoOcrAs(AccountingOcrLanguage.EN_US);
			tableViewController.OcrAsEnCaRequested += async (object sender, EventArgs e) => await DoOcrAs(AccountingOcrLanguage.EN_CA);
			tableViewController.OcrAsFrCaRequested += async (object sender, EventArgs e) => await DoOcrAs(AccountingOcrLanguage.FR_CA);
			tableViewController.OcrAsEnAuRequested += async (object sender, EventArgs e) => await DoOcrAs(AccountingOcrLanguage.EN_AU);

			// Called here so labels are set as soon as the view loads; ViewWillAppear calls it
			// again so the window title is set once a window exists.
			Localize();
		}

		public override void ViewWillAppear()
		{
			Localize();
		}

		public override void ViewDidAppear()
		{
			//Xamarin Mac Designer Not Support for NSSplitView Delegate Properties.
			receiptSplitView.Delegate = splitViewSource;
		}


		private void Preview_PageChanged(object sender, EventArgs e)
		{
			LoadImage();
		}

		private void ReceiptTable_SelectionDidChange(object sender, EventArgs e)
		{
			// Page count comes from the selected receipt's images; with no database controller, no
			// selection or no image list, the count is 0.
			preview.TotalPageCount = this.DataBaseController?.EnumReceiptImages(GetSelectedReceipt()?.Id ?? 0)?.Count() ?? 0;
			UpdateButtonState();
		}

		public void UpdateButtonState()
		{
			// A row counts as selected only when its index is inside the table's row count;
			// SelectedIndex is -1 or past the end otherwise.
			bool hasSelectedRow = tableViewController.SelectedIndex >= 0 && tableViewController.RowCount > tableViewController.SelectedIndex;
			saveMenuItem.Enabled = hasSelectedRow && !IsBusy;
			editButton.Enabled = hasSelectedRow && !IsBusy;
			editMenuItem.Enabled = hasSelectedRow && !IsBusy;
			editToolButton.Enabled = hasSelectedRow && !IsBusy;
			deleteButton.Enabled = hasSelectedRow && !IsBusy;
			deleteMenuItem.Enabled = hasSelectedRow && !IsBusy;
			// Adding receipts needs both an idle view and an available license; the tooltip below
			// explains why the button is off.
			addButton.Enabled = !IsBusy && ActivationStatus.IsAvailable;
			addMenuItem.Enabled = !IsBusy && ActivationStatus.IsAvailable;
			if (!ActivationStatus.IsAvailable) {
				addButton.ToolTip = "WARNING_NEED_LICENSE_TOUSE".ToLocalize();
			} else {
				addButton.ToolTip = "";
			}
			// Duplicate needs exactly one selected row, while combine below needs two or more; for
			// example two selected rows enable combine but not duplicate.
			duplicateButton.Enabled = tableViewController.SelectedRowCount == 1 && !IsBusy;
			duplicateMenu.Enabled = tableViewController.SelectedRowCount == 1 && !IsBusy;
			ocrButton.Enabled = hasSelectedRow && !IsBusy;
			sendMenuItem.Enabled = !IsBusy && hasSelectedRow;
			settingsButton.Enabled = !IsBusy;
			combineButton.Enabled = tableViewController.SelectedRowCount > 1 && !IsBusy;
			combineMenuItem.Enabled = tableViewController.SelectedRowCount > 1 && !IsBusy;

			tableViewController.UpdateButtonStatus(isBusy);
			tableViewController.CanSelectReceipt = !isBusy;

			// The send button follows the receipts that would really be sent: selected rows
			// outside ReceiptList are dropped, so a selection with no valid row leaves it off.
			var eventArgs = CreateReceiptEventArgs();
			sendButton.Enabled = eventArgs.SelectedReceipts.Any() && !isBusy;
		}

		/// <summary>
		/// Loads the preview's current page of the selected receipt asynchronously through the
		/// shared image loader, and clears the image when no valid row is selected.
		/// </summary>
		private void LoadImage()
		{
			if (updatingImage)
			{
				return;
			}

			// The loader is a shared instance; it is reinitialized whenever it holds a different
			// database controller from this view.
			if (ReceiptImageLoader.Instance?.DataBaseController != DataBaseController)
			{
				ReceiptImageLoader.Initialize(_databaseController);
			}

			try
			{
				var row = (int)tableViewController.SelectedRow;
				if (row >= 0 && row < ReceiptList.Count)
				{
					var receipt = ReceiptList[row];
					var info = new LoadReceiptInfo()
					{
						Receipt = receipt,
						PageIndex = preview.SelectedPageIndex
					};
					if (ReceiptImageLoader.Instance?.DataBaseController != DataBaseController)
					{
						ReceiptImageLoader.Initialize(DataBaseController);
					}
					ReceiptImageLoader.Instance.LoadImage
					(
						info, (img) =>
						{
							// The loader's callback may come on another thread, so the image and
							// zoom are changed on the main thread.
							InvokeOnMainThread(() =>
							{
								var scale = preview.Scale;
								var maxScale = preview.MaxScale;
								var minScale = preview.MinScale;
								preview.Image = img?.Value;
								// For a free zoom, the old scale is mapped onto the new image's
								// scale range with the same relative position. Example: scale 50,
								// min 10, old max 100 and new max 200 give 40 times 190 divided by
								// 90, about 84.4, rounded to 84, plus 10 is 94.
								if (scale != minScale && preview.ZoomMode != PreviewZoomMode.Width && preview.ZoomMode != PreviewZoomMode.Page)
								{
									var rate = (double) ((scale - minScale) * (preview.MaxScale - minScale)) / (maxScale - minScale);
									preview.Scale = (int)Math.Round(rate) + minScale;
								}
							});
						}
					);
				}
				else
				{
					preview.Image = null;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Event-style overload used by the table controller and the export sheet; the NSObject
		/// overload below serves the menu action and raises the same event.
		/// </summary>
		void saveAsCSVMenuItemClicked(object sender, EventArgs e)
		{
			SaveAsCSVRequested?.Invoke(this, CreateReceiptEventArgs());
		}

		void saveAsQIFMenuItemClicked(object sender, EventArgs e)
		{
			SaveAsQIFRequested?.Invoke(this, CreateReceiptEventArgs());
		}

		void saveAsTAXMenuItemClicked(object sender, EventArgs e)
		{
			SaveAsTAXRequested?.Invoke(this, CreateReceiptEventArgs());
		}

		public int SelectedIndex
		{
			get
			{
				return tableViewController.SelectedIndex;
			}
			set
			{
				tableViewController.SelectedIndex = value;
			}
		}

		/// <summary>
		/// Uses the table's single selected row; returns null when that row is negative or past the
		/// end of ReceiptList.
		/// </summary>
		private ReceiptInfo GetSelectedReceipt()
		{
			int row = (int)tableViewController.SelectedRow;
			if (row >= 0 && row < ReceiptList.Count) {
				return ReceiptList[row];
			}
			return null;
		}

		/// <summary>
		/// Keeps the table's selection order and skips any index outside ReceiptList, so the result
		/// can be shorter than the selected row count.
		/// </summary>
		IEnumerable<ReceiptInfo> GetSelectedReceiptList()
		{
			var list = new List<ReceiptInfo>();
			foreach (var index in tableViewController.SelectedRows)
			{
				var row = (int)index;
				if (row >= 0 && row < ReceiptList.Count)
				{
					list.Add(ReceiptList[row]);
				}
			}
			return list;
		}

		/// <summary>
		/// Joins the bundle path from ReceiptDataUtility with its Contents/Resources folder.
		/// </summary>
		private static string GetEnginePath()
		{
			return Path.Combine(ReceiptDataUtility.ScanSmartAppBundlePath, "Contents/Resources");
		}
		#endregion

		/// <summary>
		/// Marshals LoadImage onto the main thread, so callers on any thread can ask for a preview
		/// refresh.
		/// </summary>
		public void UpdateImagePreview()
		{
			InvokeOnMainThread(LoadImage);
		}


		public bool IsBusy
		{
			get { return isBusy; }
			// Both branches store the flag, start or stop the processing indicator, then refresh
			// all controls so they reflect the new state.
			set
			{
				if (value)
				{
					isBusy = true;
					processingIndicator.StartProcessing();
					UpdateButtonState();
				}
				else
				{
					isBusy = false;
					processingIndicator.StopProcessing();
					UpdateButtonState();
				}
			}
		}

		/// <summary>
		/// Appended to titles of buttons that open a menu.
		/// </summary>
		private const string DOWNARROW = " ▼";
		public int FilterIndex
		{
			get { return tableViewController.FilterIndex; }
			internal set { tableViewController.FilterIndex = value; }
		}

		public string SearchKeyword
		{
			get { return tableViewController.SearchKeyword; }
			set { tableViewController.SearchKeyword = value; }
		}

		public ReceiptTable.TableSortInfo SortInfo
		{
			get { return tableViewController.SortInfo; }
			set { tableViewController.SortInfo = value; }
		}

		public event ReceiptEventHandler MarkReviewAllRequested;
		public event ReceiptEventHandler MarkNotReviewRequested;
		public event ReceiptEventHandler MarkReviewRequested;

		public event ReceiptEventHandler SaveAsCSVRequested;
		public event ReceiptEventHandler SaveAsImageRequested;
		public event ReceiptEventHandler SaveAsQIFRequested;
		public event ReceiptEventHandler SaveAsTAXRequested;
		public event ReceiptEventHandler SendToQuickBooksRequested;
		public event ReceiptEventHandler CombineReceiptRequested;
		public event ReceiptEventHandler DeleteReceiptRequested;
		public event ReceiptEventHandler DuplicateReceiptRequested;
		public event ReceiptEventHandler SendToMyOBRequested;
		public event ReceiptEventHandler SendToXeroRequested;

		public event EventHandler EditReceiptRequested;
		public event EventHandler AdditionalScanRequested;
		public event EventHandler OpenFileRequeted;

		/// <summary>
		/// The sender is passed through unchanged; from the menu action overload it is this
		/// controller and e is null.
		/// </summary>
		private void fromFileMenuItemClicked(object sender, EventArgs e)
		{
			this.OpenFileRequeted?.Invoke(sender, e);
		}

		/// <summary>
		/// Always raised with this controller as sender and empty arguments, whichever sender
		/// called it.
		/// </summary>
		private void fromScannerMenuItemClicked(object sender, EventArgs e)
		{
			this.AdditionalScanRequested?.Invoke(this, EventArgs.Empty);
		}

		public override void ViewWillDisappear()
		{
			base.ViewWillDisappear();
			// Table state is saved whenever the view goes away, so it can be restored later.
			tableViewController?.SaveTableStatus();
		}

		private ReceiptEventArgs CreateReceiptEventArgs()
		{
			// GetSelectedReceiptList checks the indexes, so a selected row beyond the end of
			// ReceiptList is skipped.
			return new ReceiptEventArgs(GetSelectedReceiptList().ToArray());
		}

		/// <summary>
		/// Runs OCR one selected receipt at a time: each call runs on the thread pool, and the
		/// table is refreshed after each one so results appear as they finish. The view stays busy
		/// for the whole run.
		/// </summary>
		private async Task DoOcrAs(AccountingOcrLanguage receiptOcrType)
		{
			IsBusy = true;
			try
			{
				foreach (var index in tableViewController.SelectedRows)
				{
					// Index is not checked against ReceiptList; any exception here or from OCR
					// ends the loop and the remaining rows are skipped.
					var receipt = ReceiptList[(int)index];
					await Task.Run(() =>
					{
						DataBaseController.DoOcr((int)receipt.Id, 0, receiptOcrType, AccountingOcrType.Receipt);
					});
					UpdateTableView();
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// Cleared in finally, so controls come back even when OCR throws.
				IsBusy = false;
			}
		}

		/// <summary>
		/// Recounts the selected receipt's pages and keeps the page index in range. Example: with 3
		/// pages and page 5 selected, the index becomes 2; with no pages it becomes -1.
		/// </summary>
		internal void UpdatePreviewImages()
		{
			int pageIndex = preview.SelectedPageIndex;
			preview.TotalPageCount = this.DataBaseController?.EnumReceiptImages(GetSelectedReceipt()?.Id ?? 0)?.Count() ?? 0;
			pageIndex = Math.Min(preview.TotalPageCount - 1, pageIndex);
			preview.SelectedPageIndex = pageIndex;
			UpdateButtonState();
		}

		private void Localize()
		{
			// The window exists only once the view is shown, so the title is set only when one is
			// present.
			if (View.Window != null)
			{
				View.Window.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_APP_TITLE", "");
			}
			// Outlets may still be null when this runs, so each is checked before its text is set.
			if (appTitle != null)
			{
				appTitle.StringValue = "RECEIPT_REVIEW_TITLE".ToLocalize();
			}
			if (appTitleDescription != null)
			{
				appTitleDescription.StringValue = "RECEIPT_REVIEW_DESC".ToLocalize();
				// Long localized descriptions get a smaller font: over 100 characters gives 12
				// points, otherwise 13.
				int fontSize = appTitleDescription.StringValue.Length > 100 ? 12 : 13;
				appTitleDescription.Font = NSFont.SystemFontOfSize(fontSize);
			}
			if (addButton != null)
			{
				addButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADD", "") + DOWNARROW;
			}
			if (fromScannerMenuItem != null)
			{
				fromScannerMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADD_FROM_SCANNER", "");
			}
			if (fromFileMenuItem != null)
			{
				fromFileMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADD_FROM_FILE", "");
			}
			if (deleteButton != null)
			{
				deleteButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_DEL", "");
			}
			if (deleteMenuItem != null)
			{
				deleteMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_DEL", "");
			}
			if (combineButton != null)
			{
				combineButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_COMBINE", "");
			}
			if (combineMenuItem != null)
			{
				combineMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_COMBINE", "");
			}
			if (duplicateButton != null)
			{
				duplicateButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_DUPLICATE", "");
			}
			if (ocrButton != null)
			{
				ocrButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_RE_OCR", "") + DOWNARROW;
			}
			if (ocrENUSMenuItem != null)
			{
				ocrENUSMenuItem.Title = "RECEIPT_LANG_EN_US".ToLocalize();
			}
			if (ocrAUMenuItem != null)
			{
				ocrAUMenuItem.Title = "RECEIPT_LANG_EN_AU".ToLocalize();
			}
			if (ocrENCAMenuItem != null)
			{
				ocrENCAMenuItem.Title = "RECEIPT_LANG_EN_CA".ToLocalize();
			}
			if (ocrFRCAMenuItem != null)
			{
				ocrFRCAMenuItem.Title = "RECEIPT_LANG_FR_CA".ToLocalize();
			}
			if (helpButton != null)
			{
				helpButton.Title = LocalizeManager.Instance.GetLocalizedString("HELP", "");
			}
			if (settingsButton != null)
			{
				settingsButton.Title = LocalizeManager.Instance.GetLocalizedString("APP_CONFIG", "");
			}
			if (editButton != null)
			{
				editButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EDIT", "");
			}
			if (sendButton != null)
			{
				sendButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_AND_SAVE", "") + DOWNARROW;
				sendButton.TitleColor = NSColor.White;
				// The length includes the arrow suffix, so a title of 17 characters plus the
				// two-character arrow is 19, above 18, and gets 16 points instead of 18.
				int fontSize = sendButton.Title.Length > 18 ? 16 : 18;
				sendButton.Font = NSFont.SystemFontOfSize(fontSize);
			}
		}

		#region Actions

		[Action("addButtonTapped:")]
		void addButtonTapped(NSObject sender)
		{
			var menu = addMenu;
			// Converts the button's origin to window coordinates, since a null target view means
			// the window, so the menu opens at the button with its first item at that point.
			var location = addButton.Superview.ConvertPointToView(addButton.Frame.Location, null);
			menu.PopUpMenu(menu.ItemAt(0), location, View);
		}

		[Action("combineButtonTapped:")]
		void combineButtonTapped(NSObject sender)
		{
			CombineReceiptRequested?.Invoke(this, CreateReceiptEventArgs());
		}

		[Action("deleteButtonTapped:")]
		void deleteButtonTapped(NSObject sender)
		{
			DeleteReceiptRequested?.Invoke(this, CreateReceiptEventArgs());
		}

		[Action("duplicateButtonTapped:")]
		void duplicateButtonTapped(NSObject sender)
		{
			DuplicateReceiptRequested?.Invoke(this, CreateReceiptEventArgs());
		}

		[Action("editButtonTapped:")]
		void editButtonTapped(NSObject sender)
		{
			// Sends empty arguments; the listener must read the selection itself, unlike delete,
			// combine and duplicate.
			EditReceiptRequested?.Invoke(this, EventArgs.Empty);
		}

		[Action("fromFileMenuItemClicked:")]
		void fromFileMenuItemClicked(NSObject sender)
		{
			// Menu action forwards to the event-style overload, with this controller as sender and
			// null arguments.
			fromFileMenuItemClicked(this, null);
		}

		[Action("fromScannerMenuItemClicked:")]
		void fromScannerMenuItemClicked(NSObject sender)
		{
			fromScannerMenuItemClicked(this, null);
		}

		[Action("helpButtonTapped:")]
		void helpButtonTapped(NSObject sender)
		{
			// The help address comes from the localized string table under this key, so each
			// language can point to its own page.
			NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(LocalizeManager.Instance.GetLocalizedString("SCANSMART_HELP_URL_WITH_RECEIPT", "")));
		}

		[Action("ocrAsAuTapped:")]
		async void ocrAsAuTapped(NSObject sender)
		{
			await DoOcrAs(AccountingOcrLanguage.EN_AU);
		}

		[Action("ocrAsEnCaTapped:")]
		async void ocrAsEnCaTapped(NSObject sender)
		{
			await DoOcrAs(AccountingOcrLanguage.EN_CA);
		}

		[Action("ocrAsEnUsTapped:")]
		async void ocrAsEnUsTapped(NSObject sender)
		{
			await DoOcrAs(AccountingOcrLanguage.EN_US);
		}

		[Action("ocrAsFrCaTapped:")]
		async void ocrAsFrCaTapped(NSObject sender)
		{
			await DoOcrAs(AccountingOcrLanguage.FR_CA);
		}

		/// <summary>
		/// Pops up the OCR language menu at the button's position, in the same way as the add
		/// button.
		/// </summary>
		[Action("ocrButtonTapped:")]
		void ocrButtonTapped(NSObject sender)
		{
			var menu = ocrMenu;
			var location = ocrButton.Superview.ConvertPointToView(ocrButton.Frame.Location, null);
			menu.PopUpMenu(menu.ItemAt(0), location, View);
		}

		/// <summary>
		/// Toolbar form of the preview's rotate handler: acts on the selected receipt's current
		/// page, and does nothing without a selection.
		/// </summary>
		[Action("rorateClockwiseButtonTapped:")]
		void rorateClockwiseButtonTapped(NSObject sender)
		{
			ReceiptInfo receipt = this.GetSelectedReceipt();
			if (receipt != null)
			{
				_databaseController.Rotate(receipt, preview.SelectedPageIndex, RotateType.Clockwise);
			}
		}

		[Action("rorateCounterClockwiseButtonTapped:")]
		void rorateCounterClockwiseButtonTapped(NSObject sender)
		{
			ReceiptInfo receipt = this.GetSelectedReceipt();
			if (receipt != null)
			{
				_databaseController.Rotate(receipt, preview.SelectedPageIndex, RotateType.CounterClockwise);
			}
		}

		[Action("rotateButtonTapped:")]
		void rotateButtonTapped(NSObject sender)
		{
		}

		[Action("saveAsCSVMenuItemClicked:")]
		void saveAsCSVMenuItemClicked(NSObject sender)
		{
			SaveAsCSVRequested?.Invoke(this, CreateReceiptEventArgs());
		}

		[Action("saveAsImageMenuItemClicked:")]
		void saveAsImageMenuItemClicked(NSObject sender)
		{
			SaveAsImageRequested?.Invoke(this, CreateReceiptEventArgs());
		}

		[Action("saveAsQIFMenuItemClicked:")]
		void saveAsQIFMenuItemClicked(NSObject sender)
		{
			SaveAsQIFRequested?.Invoke(this, CreateReceiptEventArgs());
		}

		[Action("saveAsTAXMenuItemClicked:")]
		void saveAsTAXMenuItemClicked(NSObject sender)
		{
			SaveAsTAXRequested?.Invoke(this, CreateReceiptEventArgs());
		}

		[Action("saveButtonTapped:")]
		void saveButtonTapped(NSObject sender)
		{
		}

		[Action("sendButtonTapped:")]
		void sendButtonTapped(NSObject sender)
		{
			// Ignored while busy, as well as being disabled by UpdateButtonState.
			if (isBusy)
			{
				return;
			}

			exportWindow = new ExportWindowController();
			// The selection is captured once here; the accounting-service send actions use this
			// snapshot, while the file exports rebuild the selection when chosen.
			var args = CreateReceiptEventArgs();
			foreach (var receipt in args.SelectedReceipts)
			{
				// One invoice among the selected receipts is enough to mark the export window as
				// holding an invoice.
				if (receipt.DocumentType == AccountingDocumentType.Invoice)
				{
					exportWindow.HasInvoice = true;
				}
			}
			exportWindow.CanSend = args.SelectedReceipts.Any();
			var selectionText = "RECEIPT_SELECTED_RECEIPTS_INFO".ToLocalize();
			// The count shown is the table's selected row count, which can be more than the
			// receipts actually in args.
			exportWindow.SelectionStatusText = selectionText + " " + tableViewController.SelectedRowCount.ToString();
			exportWindow.sendToQuickBooksAction = () =>
			{
				SendToQuickBooksRequested?.Invoke(this, args);
			};
			exportWindow.exportAsCSVAction = () =>
			{
				saveAsCSVMenuItemClicked(this, EventArgs.Empty);
			};
			exportWindow.exportAsPDFAction = () =>
			{
				SaveAsImageRequested?.Invoke(this, CreateReceiptEventArgs());
			};
			exportWindow.exportAsQIFAction = () =>
			{
				saveAsQIFMenuItemClicked(this, EventArgs.Empty);
			};
			exportWindow.exportAsTAXAction = () =>
			{
				saveAsTAXMenuItemClicked(this, EventArgs.Empty);
			};
			exportWindow.sendToMyOBAction = () =>
			{
				SendToMyOBRequested?.Invoke(this, args);
			};
			exportWindow.sendToXeroAction = () =>
			{
				SendToXeroRequested?.Invoke(this, args);
			};
			// The field keeps the export window alive while the sheet is shown and is cleared when
			// the sheet ends.
			View.Window.BeginSheet(exportWindow.Window, (obj) =>
			{
				exportWindow = null;
			});
		}

		[Action("settingButtonTapped:")]
		void settingButtonTapped(NSObject sender)
		{
			// Table state is saved before settings open, so column changes made in the dialog
			// start from the current layout.
			tableViewController.SaveTableStatus();
			appDlg = new ApplicationSettingDialogController(_databaseController);
			appDlg.Currencies = DatabaseExtensions.GetCurrencies(DataBaseController);
			View.Window.BeginSheet(appDlg.Window, (obj) =>
			{
				appDlg = null;
				// Columns are rebuilt after the sheet closes, since settings may change which
				// fields are shown.
				tableViewController.UpdateColumn();
			});
			// Attached after the sheet begins; on a database change, the sheet closes, the
			// database reinitializes, then table and preview reload from it.
			appDlg.OnDataBaseUpdated += (sender2, e) =>
			{
				appDlg.CloseSheet();
				DataBaseController.InitDatabase();
				UpdateTableView();
				LoadImage();
			};
		}

		#endregion

		#region Outlets

		[Outlet]
		ImageButton addButton { get; set; }

		[Outlet]
		NSMenu addMenu { get; set; }

		[Outlet]
		NSMenuItem addMenuItem { get; set; }

		[Outlet]
		NSTextField appTitle { get; set; }

		[Outlet]
		NSTextField appTitleDescription { get; set; }

		[Outlet]
		ImageButton combineButton { get; set; }

		[Outlet]
		NSMenuItem combineMenuItem { get; set; }

		[Outlet]
		NSMenu contextMenu { get; set; }

		[Outlet]
		ImageButton deleteButton { get; set; }

		[Outlet]
		NSMenuItem deleteMenuItem { get; set; }

		[Outlet]
		ImageButton duplicateButton { get; set; }

		[Outlet]
		NSMenuItem duplicateMenu { get; set; }

		[Outlet]
		ImageButton editButton { get; set; }

		[Outlet]
		NSMenuItem editMenuItem { get; set; }

		[Outlet]
		ImageButton editToolButton { get; set; }

		[Outlet]
		NSMenuItem fromFileMenuItem { get; set; }

		[Outlet]
		NSMenuItem fromScannerMenuItem { get; set; }

		[Outlet]
		ImageButton helpButton { get; set; }

		[Outlet]
		NSView leftPaneView { get; set; }

		[Outlet]
		ImagePreview mImagePreview { get; set; }

		[Outlet]
		NSMenuItem ocrAUMenuItem { get; set; }

		[Outlet]
		ImageButton ocrButton { get; set; }

		[Outlet]
		NSMenuItem ocrENCAMenuItem { get; set; }

		[Outlet]
		NSMenuItem ocrENUSMenuItem { get; set; }

		[Outlet]
		NSMenuItem ocrFRCAMenuItem { get; set; }

		[Outlet]
		NSMenu ocrMenu { get; set; }

		[Outlet]
		ProcessingView processingIndicator { get; set; }

		[Outlet]
		NSSplitView receiptSplitView { get; set; }

		[Outlet]
		ReceiptTableView receiptTableView { get; set; }

		[Outlet]
		NSView rightPaneView { get; set; }

		[Outlet]
		NSMenu saveMenu { get; set; }

		[Outlet]
		NSMenuItem saveMenuItem { get; set; }

		[Outlet]
		ImageButton sendButton { get; set; }

		[Outlet]
		NSMenuItem sendMenuItem { get; set; }

		[Outlet]
		ImageButton settingsButton { get; set; }

		[Outlet]
		NSSplitView splitView { get; set; }

		[Outlet]
		NSBox trialStatusBox { get; set; }

		/// <summary>
		/// Disposes each non-null outlet it lists and sets it to null, so a second call finds
		/// nothing to dispose.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (addButton != null)
			{
				addButton.Dispose();
				addButton = null;
			}

			if (addMenu != null)
			{
				addMenu.Dispose();
				addMenu = null;
			}

			if (addMenuItem != null)
			{
				addMenuItem.Dispose();
				addMenuItem = null;
			}

			if (appTitle != null)
			{
				appTitle.Dispose();
				appTitle = null;
			}

			if (appTitleDescription != null)
			{
				appTitleDescription.Dispose();
				appTitleDescription = null;
			}

			if (combineButton != null)
			{
				combineButton.Dispose();
				combineButton = null;
			}

			if (combineMenuItem != null)
			{
				combineMenuItem.Dispose();
				combineMenuItem = null;
			}

			if (contextMenu != null)
			{
				contextMenu.Dispose();
				contextMenu = null;
			}

			if (deleteButton != null)
			{
				deleteButton.Dispose();
				deleteButton = null;
			}

			if (deleteMenuItem != null)
			{
				deleteMenuItem.Dispose();
				deleteMenuItem = null;
			}

			if (duplicateButton != null)
			{
				duplicateButton.Dispose();
				duplicateButton = null;
			}

			if (duplicateMenu != null)
			{
				duplicateMenu.Dispose();
				duplicateMenu = null;
			}

			if (editButton != null)
			{
				editButton.Dispose();
				editButton = null;
			}

			if (editMenuItem != null)
			{
				editMenuItem.Dispose();
				editMenuItem = null;
			}

			if (editToolButton != null)
			{
				editToolButton.Dispose();
				editToolButton = null;
			}

			if (fromFileMenuItem != null)
			{
				fromFileMenuItem.Dispose();
				fromFileMenuItem = null;
			}

			if (fromScannerMenuItem != null)
			{
				fromScannerMenuItem.Dispose();
				fromScannerMenuItem = null;
			}

			if (helpButton != null)
			{
				helpButton.Dispose();
				helpButton = null;
			}

			if (leftPaneView != null)
			{
				leftPaneView.Dispose();
				leftPaneView = null;
			}

			if (mImagePreview != null)
			{
				mImagePreview.Dispose();
				mImagePreview = null;
			}

			if (ocrButton != null)
			{
				ocrButton.Dispose();
				ocrButton = null;
			}

			if (ocrENCAMenuItem != null)
			{
				ocrENCAMenuItem.Dispose();
				ocrENCAMenuItem = null;
			}

			if (ocrENUSMenuItem != null)
			{
				ocrENUSMenuItem.Dispose();
				ocrENUSMenuItem = null;
			}

			if (ocrFRCAMenuItem != null)
			{
				ocrFRCAMenuItem.Dispose();
				ocrFRCAMenuItem = null;
			}

			if (ocrAUMenuItem != null)
			{
				ocrAUMenuItem.Dispose();
				ocrAUMenuItem = null;
			}

			if (ocrMenu != null)
			{
				ocrMenu.Dispose();
				ocrMenu = null;
			}

			if (processingIndicator != null)
			{
				processingIndicator.Dispose();
				processingIndicator = null;
			}

			if (receiptSplitView != null)
			{
				receiptSplitView.Dispose();
				receiptSplitView = null;
			}

			if (receiptTableView != null)
			{
				receiptTableView.Dispose();
				receiptTableView = null;
			}

			if (rightPaneView != null)
			{
				rightPaneView.Dispose();
				rightPaneView = null;
			}

			if (saveMenu != null)
			{
				saveMenu.Dispose();
				saveMenu = null;
			}

			if (saveMenuItem != null)
			{
				saveMenuItem.Dispose();
				saveMenuItem = null;
			}

			if (sendButton != null)
			{
				sendButton.Dispose();
				sendButton = null;
			}

			if (sendMenuItem != null)
			{
				sendMenuItem.Dispose();
				sendMenuItem = null;
			}

			if (settingsButton != null)
			{
				settingsButton.Dispose();
				settingsButton = null;
			}

			if (splitView != null)
			{
				splitView.Dispose();
				splitView = null;
			}

			if (trialStatusBox != null)
			{
				trialStatusBox.Dispose();
				trialStatusBox = null;
			}
		}

		#endregion
	}
}
