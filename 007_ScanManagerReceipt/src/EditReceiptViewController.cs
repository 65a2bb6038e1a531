/*
 * Runs a receipt review screen built from three child controllers: a table of receipts, an editor
 * for one receipt and a page preview of its images. The table owns the receipt list, and
 * selectedIndex is the shared cursor into it. The SelectedIndex setter calls UpdateView, which
 * saves the editor, loads the receipt at the cursor, refreshes the table and page count, and
 * copies the index back to the table's selection. Actions such as save, export, delete, duplicate,
 * combine and mark reviewed are not done here; they are raised as events carrying the selected
 * rows from CreateReceiptEventArgs. Rotation, page deletion and OCR call the shared
 * IDataBaseController directly, and UpdateButtonState recomputes which controls are enabled after
 * most changes.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ScanManagerReceipt.ReceiptEditor;
using ScanManagerReceipt.ReceiptTable;
using ScanManagerReceipt.Traial;
using System.Collections.Generic;
using System.Threading.Tasks;
using ReceiptDB.Model;
using System.Linq;
using TfxUtility;
using Mivolix.OCR.Accounting;


namespace ScanManagerReceipt {
	public partial class EditReceiptViewController : NSViewController, INSTextFieldDelegate, INSComboBoxDelegate {
		/// <summary>
		/// Outgoing requests for outer handlers to carry out. Most carry the table's selected
		/// receipts; MarkReviewAllRequested carries the whole list.
		/// </summary>
		public event  ReceiptEventHandler  MarkReviewAllRequested;
		public event  ReceiptEventHandler  MarkNotReviewRequested;
		public event ReceiptEventHandler MarkReviewRequested;
		public event EventHandler ReturnButtonClicked;
		public event ReceiptEventHandler SaveAsCSVRequested;
		public event ReceiptEventHandler SaveAsQIFRequested;
		public event ReceiptEventHandler SaveAsTAXRequested;
		public event ReceiptEventHandler CombineReceiptRequested;
		public event ReceiptEventHandler DeleteReceiptRequested;
		public event ReceiptEventHandler DuplicateReceiptRequested;
		public event ReceiptEventHandler SendToQuickBooksRequested;
		public event ReceiptEventHandler SaveAsImageRequested;
		public event ReceiptEventHandler SendToMyOBRequested;
		public event ReceiptEventHandler SendToXeroRequested;
		public event EventHandler AdditionalScanRequested;
		public event EventHandler OpenFileRequeted;
		/// <summary>
		/// Child controllers are created with this controller and attached to the outlet views in
		/// ViewDidLoad.
		/// </summary>
		TrialStatusViewController trialStatusViewController = new TrialStatusViewController();
		private ScanManagerReceipt.ReceiptEditor.ReceiptEditorViewController editorViewController = new ScanManagerReceipt.ReceiptEditor.ReceiptEditorViewController();
		private ScanManagerReceipt.ReceiptTable.ReceiptTableViewController  tableViewController = new ScanManagerReceipt.ReceiptTable.ReceiptTableViewController();
		private ImagePreviewController preview = new ImagePreviewController();
		/// <summary>
		/// Index into ReceiptList of the receipt shown in the editor; it is -1 until a valid index
		/// is set. UpdateSelectedIndex writes it directly and skips the range check in the
		/// SelectedIndex setter.
		/// </summary>
		private int selectedIndex = -1;
		/// <summary>
		/// Passed as the argument of the editor's SaveChanges in UpdateView. It is true only while
		/// EditorViewController_Reviewed moves the cursor to the next unreviewed receipt.
		/// </summary>
		bool keepReviewedStatus = false;
		ExportWindowController exportWindow = null;
		const int MaxUndoCount = 5;
		/// <summary>
		/// Backing field of IsBusy. Some enablement checks read it directly instead of the
		/// property.
		/// </summary>
		bool isBusy = false;
		SplitViewDelegateSource splitViewSource = new SplitViewDelegateSource();
		/// <summary>
		/// True only while a selection that came from the table is being applied, so that
		/// UpdateView does not write the same index back to the table.
		/// </summary>
		bool suppressSelectionChange=false;
		IDataBaseController  _dataBaseController=null;

		#region Constructors

		// Called when created from unmanaged code
		public EditReceiptViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public EditReceiptViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public EditReceiptViewController() : base("EditReceiptView", NSBundle.MainBundle)
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize()
		{
		}

		#endregion

		/// <summary>
		/// Setting this pushes the same controller into the editor and the table, so all three work
		/// on one database. It must be set before any rotate, delete-page, OCR or settings action
		/// runs, because those call it without a null check.
		/// </summary>
		public IDataBaseController DataBaseController {
			get {
				return _dataBaseController;
			}
			set {
				_dataBaseController = value;
				editorViewController.DataBaseController=value;
				tableViewController.DataBaseController = value;
			}
		}

		#region Methods
		/// <summary>
		/// Attaches each child view to its outlet: the table to receiptTableView, the preview to
		/// mImagePreview, the editor to receiptEditorView and the trial status to trialView. The
		/// event subscriptions made here are how edits in the children flow back into this
		/// controller.
		/// </summary>
		public  override void ViewDidLoad()
		{
			base.ViewDidLoad();
			// addButton depends on Context.Instance.IsAvailable, so button state is recomputed
			// whenever this license-validation notification arrives.
			NSNotificationCenter.DefaultCenter.AddObserver(
		   new NSString("LMNotificationDidValidateLicense"),
		   notification => {
			   UpdateButtonState();
		   });


			editorViewController.CloseEditorClicked += delegate {
				ReturnButtonClicked?.Invoke(this, EventArgs.Empty);
			};
			editorViewController.GoNext += EditorViewController_GoNext;
			editorViewController.GoBack += EditorViewController_GoBack;
			editorViewController.Reviewed += EditorViewController_Reviewed;
			editorViewController.ReceiptValueChanged += EditorViewController_ReceiptValueChanged;
			editorViewController.SelectedFieldChanged += EditorViewController_SelectedFieldChanged;
			editorViewController.DocumentTypeUpdated += EditorViewController_DocumentTypeUpdated;
			this.splitView.Delegate = this.splitViewSource;
			// The table takes pane1's frame and resizes with its container in both directions.
			tableViewController.View.Frame = this.pane1.Frame;
			tableViewController.View.AutoresizesSubviews = true;
			tableViewController.View.AutoresizingMask = NSViewResizingMask.HeightSizable |
													NSViewResizingMask.WidthSizable;

			this.receiptTableView.AddSubview (tableViewController.View);

			tableViewController.ShowEditMenu = false;
			InitTableViewHandler ();
			// The preview is sized to pane2 but gets no autoresizing mask here, unlike the table
			// and the editor.
			var frame = preview.View.Frame;
			frame.Width = pane2.Frame.Width;
			frame.Height=pane2.Frame.Height;
			preview.View.Frame = frame;
			this.mImagePreview.AddSubview (preview.View);
			preview.PageChanged += Preview_PageChanged;
			preview.RotateLeftClicked += Preview_RotateLeftClicked;
			preview.RotateRightClicked += Preview_RotateRightClicked;
			preview.DeletePageClicked += Preview_DeletePageClicked;
			var previewFrame = preview.View.Frame;

			var f = editorViewController.View.Frame;
			// The editor's width is the controller view's width minus the split view's width, and
			// its height matches pane2.
			f.Width = View.Frame.Width - splitView.Frame.Width;
			f.Height = pane2.Frame.Height;
			editorViewController.View.Frame = f;
			editorViewController.View.AutoresizesSubviews = true;
			editorViewController.View.AutoresizingMask = NSViewResizingMask.HeightSizable |
													NSViewResizingMask.WidthSizable;
			this.receiptEditorView.AddSubview (editorViewController.View);

			this.trialView.AddSubview (trialStatusViewController.View);
		}

		/// <summary>
		/// Rotates the preview's current page of the editor's receipt a quarter turn clockwise.
		/// Nothing happens while the editor holds no receipt.
		/// </summary>
		void Preview_RotateRightClicked (object sender, EventArgs e)
		{
			var receipt = editorViewController.Receipt;
			if (receipt != null) {
				DataBaseController.Rotate(receipt, preview.SelectedPageIndex,RotateType.ClockwiseWith90);
			}
		}

		/// <summary>
		/// The same as the right rotation but by 270 degrees clockwise, which is one quarter turn
		/// counterclockwise.
		/// </summary>
		void Preview_RotateLeftClicked (object sender, EventArgs e)
		{
			var receipt = editorViewController.Receipt;
			if (receipt != null) {
				DataBaseController.Rotate(receipt, preview.SelectedPageIndex,RotateType.ClockwiseWith270);
			}
		}

		/// <summary>
		/// Deletes the page shown in the preview from the editor's receipt. The page count and
		/// selected page are refreshed separately, in UpdatePreviewImages.
		/// </summary>
		void Preview_DeletePageClicked (object sender, EventArgs e)
		{
			var receipt = editorViewController.Receipt;
			if (receipt != null) {
				DataBaseController.DeleteReceiptPage (receipt, preview.SelectedPageIndex);
			}
		}
		/// <summary>
		/// Reloads the preview so that it can scroll to the rectangle of the newly selected field.
		/// </summary>
		void EditorViewController_SelectedFieldChanged (object sender, EventArgs e)
		{
			UpdateImagePreview();

		}

		void EditorViewController_DocumentTypeUpdated (object sender, EventArgs e)
		{
			UpdateButtonState ();
		}



		public override void ViewWillDisappear ()
		{
			base.ViewWillDisappear ();
			// Saves the table's state each time the view goes away.
			tableViewController?.SaveTableStatus ();
		}

		/// <summary>
		/// Routes the table's context-menu requests to the same handlers used by the toolbar
		/// buttons and menu items, or straight to this controller's outgoing events. The
		/// mark-review handlers recompute button state afterwards, because CanReview depends on the
		/// receipt's status.
		/// </summary>
		void InitTableViewHandler ()
		{
			tableViewController.SelectionDidChange += TableViewController_SelectionDidChange;
			// UpdateView(false) keeps the zoom mode and, since saveChanges defaults to true, saves
			// pending editor edits before reloading.
			tableViewController.SelectedReceiptChange += (s,e) => {
				UpdateView (false);
			};
			tableViewController.CombineRequested  += (object sender, EventArgs e) => {
				CombineReceipt ();
			};
			tableViewController.DuplicateRequested +=(object sender, EventArgs e) => {
				duplicateButtonClicked(null);
			};
			tableViewController.SaveAsCSVRequested +=saveAsCSVMenuItemClicked;
			tableViewController.SaveAsImageRequested += (object sender, EventArgs e) => {
				SaveAsImageRequested?.Invoke(this, CreateReceiptEventArgs());
			};
			tableViewController.SaveAsQIFRequested +=saveAsQIFMenuItemClicked;
			tableViewController.SaveAsTAXRequested +=saveAsTAXMenuItemClicked;
			tableViewController.AddFromFileRequested += (object sender, EventArgs e) => {
				fromFileMenuItemClicked(null);
			};
			tableViewController.AddFromScannerRequested += (object sender, EventArgs e) => {
				fromScannerMenuItemClicked(null);
			};
			tableViewController.DeleteRequested += (object sender, EventArgs e) => {
				deleteButtonClicked(null);
			};
			tableViewController.MarkAsReviewRequested += (object sender, EventArgs e) => {
				MarkReviewRequested?.Invoke(this, CreateReceiptEventArgs());
				UpdateButtonState();
			};
			tableViewController.MarkAsNotReviewRequested += (object sender, EventArgs e) => {
				MarkNotReviewRequested?.Invoke(this, CreateReceiptEventArgs());
				UpdateButtonState();
			};
			tableViewController.MarkReviewAllRequested += (object sender, EventArgs e) => {
				// Mark-all passes every receipt in the list, not only the selected rows.
				MarkReviewAllRequested?.Invoke(this, new ReceiptEventArgs(ReceiptList.ToArray()));
				UpdateButtonState();
			};
			tableViewController.EditRequested += (object sender, EventArgs e) => {
				ReturnButtonClicked?.Invoke(this, EventArgs.Empty);
			};
			// Each OCR language request runs DoOcrAs, which keeps the controller busy until all
			// selected rows are done.
			tableViewController.OcrAsEnUsRequested += async (object sender, EventArgs e) => {
				await DoOcrAs(AccountingOcrLanguage.USEnglish);
			};
			tableViewController.OcrAsEnAuRequested += async (object sender, EventArgs e) => {
				await DoOcrAs(AccountingOcrLanguage.AUEnglish);
			};
			tableViewController.OcrAsEnCaRequested += async (object sender, EventArgs e) => {
				await DoOcrAs(AccountingOcrLanguage.CAEnglish);
			};
			tableViewController.OcrAsFrCaRequested += async (object sender, EventArgs e) => {
				await DoOcrAs(AccountingOcrLanguage.CAFrench);
			};
		}

		/// <summary>
		/// Saves the confirmed receipt, then moves to the next receipt still needing review. If the
		/// list length is unchanged, the search starts just after the current index; if the count
		/// changed, it starts at the current index itself. For example, with 5 receipts and index 2
		/// reviewed, the count stays 5, so the search checks 3 and 4, then 0 to 2. If no receipt
		/// needs review, it asks to return to the list.
		/// </summary>
		void EditorViewController_Reviewed (object sender, EventArgs e)
		{
			var oldCount = ReceiptList.Count;
			editorViewController.ClearUndo ();
			editorViewController.SaveChanges (false);
			editorViewController.SetConfirmationStatus ();
			tableViewController.UpdateTableView ();

			int newIndex = SelectedIndex;
			if(oldCount==ReceiptList.Count){
				newIndex = selectedIndex + 1;
			}
			var index=GetUnreviewedItem (newIndex);
			if (index >= 0) {
				// When the target is the current index, the setter would see no change and skip
				// UpdateView, so the editor is reloaded directly.
				if (SelectedIndex == index) {
					editorViewController.Receipt = tableViewController.ReceiptList [SelectedIndex];
					SelectedIndexChanged ();
				} else {
					// Keeping the flag true during the setter makes UpdateView pass true to
					// SaveChanges for the receipt being left.
					keepReviewedStatus = true;
					SelectedIndex = index;
					keepReviewedStatus = false;
				}

			} else {
				ReturnButtonClicked?.Invoke(this, EventArgs.Empty);
			}
			UpdateButtonState ();

		}

		/// <summary>
		/// Does a circular search from index to the end, then from 0 to index - 1, for a receipt
		/// that is saved temporarily or not reviewed, and returns -1 if there is none. For example,
		/// with 4 receipts, index 3 and a match only at 1, the first loop checks 3 and the second
		/// checks 0 and then 1, returning 1. An index equal to Count, as after reviewing the last
		/// receipt, skips the first loop, and the second loop covers the whole list.
		/// </summary>
		int GetUnreviewedItem(int index){
			for (int i = index; i < ReceiptList.Count; i++) {
				var item = ReceiptList [i];
				if (item.Status == DocumentStatus.SaveTemporarily||item.Status==DocumentStatus.NotReviewed) {
					return i;
				}
			}
			for (int i = 0; i < index; i++) {
				var item = ReceiptList [i];
				if (item.Status == DocumentStatus.SaveTemporarily||item.Status==DocumentStatus.NotReviewed) {
					return i;
				}
			}
			return -1;
		}

		void EditorViewController_GoNext (object sender, EventArgs e)
		{
			GoNext ();
		}

		/// <summary>
		/// Applies the table's selection here. The flag stops UpdateView from pushing the index
		/// back to the table it came from. A table index of -1 or out of range is ignored by the
		/// setter, but buttons are still refreshed.
		/// </summary>
		void TableViewController_SelectionDidChange (object sender, EventArgs e)
		{
			UpdateButtonState ();
			this.suppressSelectionChange = true;
			SelectedIndex = tableViewController.SelectedIndex;
			this.suppressSelectionChange = false;
		}

		void EditorViewController_ReceiptValueChanged (object sender, EventArgs e)
		{
			tableViewController.UpdateTableView ();
		}

		/// <summary>
		/// Saves, then steps back through the setter. At index 0 the setter rejects -1, so the
		/// cursor stays put.
		/// </summary>
		void EditorViewController_GoBack (object sender, EventArgs e)
		{
			editorViewController.SaveChanges (false);
			tableViewController.UpdateTableView ();
			SelectedIndex--;
		}

		private void saveAsCSVMenuItemClicked (object sender, EventArgs e)
		{
			SaveAsCSVRequested?.Invoke (this, CreateReceiptEventArgs ());
		}

		private void saveAsQIFMenuItemClicked (object sender, EventArgs e)
		{
			SaveAsQIFRequested?.Invoke (this, CreateReceiptEventArgs ());
		}

		private void saveAsTAXMenuItemClicked(object sender, EventArgs e)
		{
			SaveAsTAXRequested?.Invoke (this, CreateReceiptEventArgs ());
		}

		/// <summary>
		/// Converts the table's selected row numbers into receipts. If any selected row is at or
		/// past the end of ReceiptList, it returns an empty array instead of a partial one. No
		/// selection also gives an empty array.
		/// </summary>
		public  ReceiptEventArgs CreateReceiptEventArgs(){
			foreach (var i in tableViewController.SelectedRows) {
				if ((int)i >= ReceiptList.Count) {
					return new ReceiptEventArgs(new ReceiptInfo[0]);
				}
			}
			return new ReceiptEventArgs( tableViewController.SelectedRows.Select(i => ReceiptList[(int)i] ).ToArray()) ;
		}


		/// <summary>
		/// Raises the combine request first, then looks up the first selected receipt by Id in the
		/// list as it stands after the handlers ran. It selects that receipt and refreshes the
		/// preview's page count. If the receipt is gone, or nothing was selected, FindIndex returns
		/// -1 and nothing changes.
		/// </summary>
		private void CombineReceipt ()
		{
			var args = CreateReceiptEventArgs ();
			CombineReceiptRequested?.Invoke (this, args);
			var firstReceipt=args.SelectedReceipts.FirstOrDefault ();
			var index = ReceiptList.FindIndex (receipt => receipt.Id == firstReceipt?.Id);
			if (index >= 0 && index < ReceiptList.Count) {
				editorViewController.Receipt = ReceiptList [index];
				SelectedIndex = index;
				preview.TotalPageCount = DataBaseController?.EnumReceiptImages (editorViewController.Receipt.Id)?.Count() ?? 0;
			}
		} 
		/// <summary>
		/// Replaces the editor's receipt without moving the cursor or touching the table.
		/// </summary>
		public void UpdateReceit (ReceiptInfo receiptInfo)
		{
			editorViewController.Receipt = receiptInfo;
		}

		/// <summary>
		/// Recomputes enablement from the table's selection, IsBusy and license availability.
		/// Delete and OCR need a valid selected row, duplicate needs exactly one selected row, and
		/// combine needs two or more.
		/// </summary>
		private void UpdateButtonState ()
		{
			bool enabled = tableViewController.SelectedIndex >= 0 && tableViewController.RowCount> tableViewController.SelectedIndex;
			deleteButton.Enabled=enabled&&!IsBusy;
			addButton.Enabled = !IsBusy&&Context.Instance.IsAvailable;
			if (!Context.Instance.IsAvailable) {
				addButton.ToolTip = "WARNING_NEED_LICENSE_TOUSE".ToLocalize();
			} else {
				addButton.ToolTip = "";
			}
			duplicateButton.Enabled=tableViewController.SelectedRowCount==1&&!IsBusy;
			ocrButton.Enabled = enabled && !IsBusy;
			settingsButton.Enabled = !IsBusy;
			combineButton.Enabled=tableViewController.SelectedRowCount>1&&!IsBusy;
			tableViewController.UpdateButtonStatus (isBusy,editorViewController.Receipt);
			// Next stays enabled while SelectedIndex < Count - 1. With 3 receipts, index 1 gives 2
			// > 1 and enables it, while index 2 disables it. A null list makes the lifted
			// comparison false.
			editorViewController.CanGoNext = (ReceiptList?.Count - 1 > SelectedIndex) && !isBusy;
			editorViewController.CanGoBack = SelectedIndex > 0&&!isBusy;
			editorViewController.CanReview = editorViewController?.Receipt?.Status != DocumentStatus.Reviewed && !isBusy;
			editorViewController.CanClose = !isBusy;
			tableViewController.CanSelectReceipt = !isBusy;
			closeButton.Enabled = !isBusy;
			// Export is enabled only when the selection maps to at least one receipt.
			var args = CreateReceiptEventArgs ();
			if (args.SelectedReceipts == null) {
				return;
			}
			exportButton.Enabled = args.SelectedReceipts.Any() && !isBusy;
		}

		void Preview_PageChanged (object sender, EventArgs e)
		{
			UpdateImagePreview();
		}

		/// <summary>
		/// Sets the cursor without the setter's range or change checks and always reloads with
		/// saving. The value must be a valid list index, or the List indexer in UpdateView throws.
		/// </summary>
		public void UpdateSelectedIndex(int value){
			this.selectedIndex = value;
			UpdateView (false,true);
		}

		/// <summary>
		/// Values out of range, including -1 and any value while ReceiptList is null, leave the
		/// cursor unchanged. Only a real change reloads the view, and an exception from the reload
		/// is caught so that button state is still refreshed.
		/// </summary>
		public	int SelectedIndex {
			get{ return selectedIndex; }
			set {
				var needUpdate = false;
				if (value >= 0 && value < ReceiptList?.Count) {
					needUpdate = selectedIndex != value;
					this.selectedIndex = value;
				}


				try{
					if (needUpdate) {
						UpdateView (false,true);
					}
				} catch (Exception) {
				}
				UpdateButtonState ();
			}
		}

		/// <summary>
		/// The editor's pending edits are saved before its Receipt is replaced by the one at
		/// selectedIndex, and undo history is cleared between receipts. previewAsDefaultZoomMode
		/// switches the preview to fit-width first.
		/// </summary>
		internal void UpdateView(bool previewAsDefaultZoomMode=false,bool saveChanges=true){
			if (previewAsDefaultZoomMode) {
				preview.ZoomMode = PreviewZoomMode.Width;
			}
			if (saveChanges) {
				editorViewController.SaveChanges (this.keepReviewedStatus);
			}
			editorViewController.ClearUndo ();
			editorViewController.Receipt = ReceiptList [this.selectedIndex];
			tableViewController.UpdateTableView ();
			SelectedIndexChanged();
			// The index is copied to the table only when the change did not come from the table.
			if (!suppressSelectionChange) {
				tableViewController.SelectedIndex = SelectedIndex;
			}
		}

		public void SaveChanges(){
			editorViewController.SaveChanges (false);
		}

		public void clearUndoList(){
			editorViewController.ClearUndo ();
		}

		/// <summary>
		/// Casts the loaded root view to EditReceiptView; the cast throws if the XIB supplies
		/// another view type.
		/// </summary>
		public new EditReceiptView View {
			get {
				return (EditReceiptView)base.View;
			}
		}

		/// <summary>
		/// Setting this shows or hides the processing indicator and recomputes enablement, so every
		/// control guarded by IsBusy is disabled while it is true. DoOcrAs sets it around its loop.
		/// </summary>
		public bool IsBusy {
			get { return this.isBusy; }
			set {
				this.isBusy = value;
				if (isBusy) {
					processingIndicator?.StartProcessing ();
				} else {
					processingIndicator.StopProcessing ();
				}
				UpdateButtonState ();
			}
		}

		/// <summary>
		/// Gives null when the list is null or the index is out of range, because
		/// ElementAtOrDefault is used.
		/// </summary>
		private ReceiptInfo SelectedReceipt{ get { return ReceiptList?.ElementAtOrDefault (SelectedIndex); } }
		/// <summary>
		/// Refreshes the preview's page count for the receipt at the cursor and loads that receipt
		/// into the editor. Nothing happens if the index does not hit a receipt.
		/// </summary>
		protected void SelectedIndexChanged ()
		{
			ReceiptInfo receipt= ReceiptList?.ElementAtOrDefault(selectedIndex);
			if (receipt != null) {
				preview.TotalPageCount =DataBaseController?.EnumReceiptImages (receipt.Id)?.Count ()??0;
				editorViewController.Receipt = receipt;
				editorViewController.ClearUndo();
			}
		}
		/// <summary>
		/// Replaces null text fields of the receipt with empty strings; fields that already hold
		/// text are kept.
		/// </summary>
		private void FillStringValue (ReceiptInfo info)
		{
			Func<string,string> fillStringIfNull = (arg) => arg ?? string.Empty;
			info.Vendor = fillStringIfNull (info.Vendor);
			info.Category=fillStringIfNull (info.Category);
			info.SubCategory=fillStringIfNull (info.SubCategory);
			info.CardType=fillStringIfNull (info.CardType);
			info.Comments=fillStringIfNull (info.Comments);
			info.CardNumber = fillStringIfNull (info.CardNumber);
			info.PaymentMethod=fillStringIfNull (info.PaymentMethod);
		}

		/// <summary>
		/// These pass straight through to the table controller, which holds the search, sort and
		/// filter state.
		/// </summary>
		public string SearchKeyword { 
			get { return this.tableViewController.SearchKeyword;}
			internal set{ tableViewController.SearchKeyword = value;} 
		}

		public TableSortInfo SortInfo { 
			get { return tableViewController.SortInfo; }
			set { tableViewController.SortInfo = value; }
		}

		public int FilterIndex { 
			get { return tableViewController.FilterIndex; }
			set { tableViewController.FilterIndex = value; }
		}

		/// <summary>
		/// The list belongs to the table, and this controller keeps no copy, so every index used
		/// here is an index into the table's list.
		/// </summary>
		public List<ReceiptInfo> ReceiptList { get { return tableViewController.ReceiptList; } }



		/// <summary>
		/// Refreshes localized titles each time the view is about to appear.
		/// </summary>
		public  override void ViewWillAppear ()
		{
			Localize ();
		}

		public override void ViewDidLayout ()
		{
			base.ViewDidLayout ();
			UpdateTableView ();
		}

		public override bool BecomeFirstResponder ()
		{
			return base.BecomeFirstResponder ();
		}

		/// <summary>
		/// Pops up addMenu with its first item at the button's origin, converted from the button's
		/// superview into window coordinates.
		/// </summary>
		partial void addButtonTapped (NSObject sender)
		{
			var menu = addMenu;
			var point = addButton.Superview.ConvertPointToView (addButton.Frame.Location, null);
			menu.PopUpMenu (menu.ItemAt (0), point, View);
		}

		/// <summary>
		/// Once the delete handlers have run, an empty table makes the controller ask to return to
		/// the list.
		/// </summary>
		partial void deleteButtonClicked(NSObject sender){
			DeleteReceiptRequested?.Invoke (this, CreateReceiptEventArgs());
			if (tableViewController.RowCount == 0) {
				ReturnButtonClicked?.Invoke(this, EventArgs.Empty);

			}
		}

		partial void duplicateButtonClicked (NSObject sender)
		{
			DuplicateReceiptRequested?.Invoke (this, CreateReceiptEventArgs ());
		}

		/// <summary>
		/// Builds the same LoadReceiptInfo as UpdateImage, but also drops the focus rectangle for
		/// Tax or Total fields on multi-page receipts. It runs the loader on a thread-pool task and
		/// returns the image its callback stored, or null on any exception.
		/// </summary>
		private async Task<ESMImage> LoadImage(ReceiptInfo receipt)
		{
			try {
				DBRect focusRect = editorViewController.GetSelectedRect (receipt);
				if (preview.SelectedPageIndex != 0) {
					focusRect = null;
				}
				if (editorViewController.SelectedField == SelectionFieldType.Tax || editorViewController.SelectedField == SelectionFieldType.Total) {
					if (preview.TotalPageCount > 1) {
						focusRect = null;
					}
				}
				var info = new LoadReceiptInfo () {
					Receipt = receipt,
					PageIndex = preview.SelectedPageIndex,
					FocusRect = focusRect,
				};
				// The image loader is a singleton. It is reinitialized whenever it is bound to a
				// different database controller than this one.
				if (ScanManagerReceipt.ReceiptImageLoader.Instance?.DataBaseController != DataBaseController) {
					ScanManagerReceipt.ReceiptImageLoader.Initialize (DataBaseController);
				}
				ESMImage img = null;
				await Task.Run (() => {
					ScanManagerReceipt.ReceiptImageLoader.Instance.LoadImage (info, e => {
						img = e;
					});
				});
				return img;
			} catch (Exception) {
				return null;
			}
		}

		async partial void doOCRAsEnAuTapped(Foundation.NSObject sender)
		{
			await DoOcrAs (AccountingOcrLanguage.AUEnglish);
		}

		async partial void doOcrAsEnCaMenuItemClicked(Foundation.NSObject sender)
		{
			await DoOcrAs (AccountingOcrLanguage.CAEnglish);
		}

		async partial void doOCRAsEnUsMenuItemClicked(Foundation.NSObject sender)
		{
			await DoOcrAs (AccountingOcrLanguage.USEnglish);
		}

		async partial void doOcrAsFrCaMenuItemClicked(Foundation.NSObject sender)
		{
			await DoOcrAs (AccountingOcrLanguage.CAFrench);
		}

		/// <summary>
		/// Runs OCR on page 0 of each selected receipt on a worker thread. Invoices use ExpensePlus
		/// and other document types use DefaultMivolixOcr. For the row shown in the editor, the
		/// editor's Receipt is read instead of the list entry. The table refreshes after each
		/// receipt, and an exception stops the remaining rows. IsBusy is cleared in finally, and
		/// then the editor reloads the selected receipt with undo cleared.
		/// </summary>
		private async Task DoOcrAs (AccountingOcrLanguage receiptOcrType)
		{
			IsBusy = true;
			try {
				foreach (var index in tableViewController.SelectedRows) {
					var receipt = ReceiptList [(int)index];
					if (selectedIndex == (int)index) {
						receipt = editorViewController.Receipt;
					}
					if (receipt.DocumentType == AccountingDocumentType.Invoice) {
						await Task.Run (() => {
							DataBaseController.DoOcr ((int)receipt.Id, 0, receiptOcrType, Mivolix.OCR.Accounting.AccountingOcrType.ExpensePlus);
						});
					} else {
						await Task.Run (() => {
							DataBaseController.DoOcr ((int)receipt.Id, 0, receiptOcrType, Mivolix.OCR.Accounting.AccountingOcrType.DefaultMivolixOcr);
						});
					}
					UpdateTableView ();
				}
			} catch (Exception) {
				
			} finally {
				IsBusy = false;
			}
			editorViewController.Receipt = SelectedReceipt;
			editorViewController.ClearUndo();
		}

		/// <summary>
		/// Saves and refreshes the table, then advances. On the last receipt it raises
		/// ReturnButtonClicked instead: with 4 receipts at index 3, 3 &gt;= 3 raises it, and 3 &lt;
		/// 3 is false, so the index stays.
		/// </summary>
		private void GoNext ()
		{
			editorViewController.SaveChanges (false);
			tableViewController.UpdateTableView ();
			if (SelectedIndex >= ReceiptList?.Count - 1) {
				ReturnButtonClicked?.Invoke(this, EventArgs.Empty);		
			}
			if (selectedIndex < ReceiptList?.Count - 1) {
				SelectedIndex++;
			}
			UpdateButtonState ();
		}

		internal void UpdateTableView(){
			tableViewController.UpdateTableView ();
		}

		/// <summary>
		/// Only sets the undo button's enabled state from the editor's CanUndo.
		/// </summary>
		partial void undoButtonTapped (NSObject sender)
		{
			undoButton.Enabled = editorViewController.CanUndo;
		}

		/// <summary>
		/// Called on the main thread through UpdateImagePreview. The loader's result is passed back
		/// to the main thread with InvokeOnMainThread before UpdateImageData touches the preview.
		/// </summary>
		void UpdateImage ()
		{
			ReceiptInfo receipt = editorViewController.Receipt;
			if (ReceiptImageLoader.Instance?.DataBaseController != DataBaseController) {
				ReceiptImageLoader.Initialize (DataBaseController);
			}
			var focusRect = GetFocusRect (receipt);
			var info = new LoadReceiptInfo () {
				Receipt = receipt,
				PageIndex = preview.SelectedPageIndex,
				FocusRect = focusRect,
			};
			ReceiptImageLoader.Instance.LoadImage (info, img => {
				InvokeOnMainThread(()=>{
					UpdateImageData(img,receipt);
				});
			});
		}


		/// <summary>
		/// Only page 0 gets a focus rectangle; other pages load without one.
		/// </summary>
		DBRect GetFocusRect (ReceiptInfo receipt)
		{
			var focusRect = editorViewController.GetSelectedRect (receipt);
			if (preview.SelectedPageIndex != 0) {
				focusRect = null;
			}
			return focusRect;
		}

		/// <summary>
		/// If the zoom was custom (not the minimum, not fit-width and not fit-page), the old scale
		/// keeps its relative place between the old minimum and the new maximum. For example, min
		/// 10, old max 110, scale 60 and new max 210 give p = 50 * 200 / 100 = 100, so the new
		/// scale is 110.
		/// </summary>
		void UpdateImageData (ESMImage img, ReceiptInfo receipt)
		{
			var scale = preview.Scale;
			var max = preview.MaxScale;
			var min = preview.MinScale;
			preview.Image = img?.Value;
			if (scale != preview.MinScale && preview.ZoomMode != PreviewZoomMode.Width && preview.ZoomMode != PreviewZoomMode.Page) {
				var p=(double)((scale - min) * (preview.MaxScale - min)) / (max - min);
				preview.Scale = (int)Math.Round ((double)p) + min;
			}
			var focusRect = editorViewController.GetSelectedRect (receipt);
			// The focus rectangle is rotated into the displayed orientation, and width and height
			// swap for 90 and 270 degree rotations. The scroll point is X / width and (height - Y)
			// / height. For a 1000 x 2000 image with the rectangle at (250, 500), that gives
			// (0.25, 0.75).
			if (focusRect != null && img?.PixelWidth>0 && img?.PixelHeight>0 &&preview.SelectedPageIndex==0) {
				var imageInfo = DataBaseController?.EnumReceiptImages (receipt.Id)?.ElementAtOrDefault(0);
				focusRect = ReceiptDataUtility.RotateRect (focusRect, imageInfo, img.PixelWidth, img.PixelHeight);
				float width = img.PixelWidth;
					float height = img.PixelHeight;
					if (imageInfo.RotateType == RotateType.ClockwiseWith90 || imageInfo.RotateType == RotateType.ClockwiseWith270) {
						width = img.PixelHeight;
						height = img.PixelWidth;
					}
					var pt = new CGPoint(focusRect.X / width , (height - focusRect.Y) / height );
					preview.ScrollPercentage = pt;

			}
		}

		/// <summary>
		/// Queues UpdateImage on the main thread, so callers on any thread can request a refresh.
		/// </summary>
		internal void UpdateImagePreview ()
		{
			InvokeOnMainThread(() => {
				UpdateImage();
			});
			}

		/// <summary>
		/// Recounts the current receipt's pages after changes and clamps the selected page to the
		/// last one. For example, page 3 with the count dropping to 3 gives min(2, 3) = 2. With
		/// zero pages the clamp gives -1.
		/// </summary>
		internal void UpdatePreviewImages ()
		{
			var page = preview.SelectedPageIndex;
			ReceiptInfo receipt = ReceiptList?.ElementAtOrDefault(selectedIndex);
			if (receipt != null) {
				preview.TotalPageCount =DataBaseController?.EnumReceiptImages (receipt?.Id ?? 0)?.Count ()??0;
				page = Math.Min(preview.TotalPageCount-1, page);
				preview.SelectedPageIndex = page;
				UpdateButtonState();
			}
		}

		/// <summary>
		/// Disposes each outlet's native wrapper and clears the reference. The null checks let this
		/// run even when an outlet was never connected.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (addButton != null) {
				addButton.Dispose ();
				addButton = null;
			}

			if (addFromFileMenuItem != null) {
				addFromFileMenuItem.Dispose ();
				addFromFileMenuItem = null;
			}

			if (addFromScannerMenuItem != null) {
				addFromScannerMenuItem.Dispose ();
				addFromScannerMenuItem = null;
			}

			if (addMenu != null) {
				addMenu.Dispose ();
				addMenu = null;
			}

			if (cancelButton != null) {
				cancelButton.Dispose ();
				cancelButton = null;
			}

			if (closeButton != null) {
				closeButton.Dispose ();
				closeButton = null;
			}

			if (combineButton != null) {
				combineButton.Dispose ();
				combineButton = null;
			}

			if (combineMenuItem != null) {
				combineMenuItem.Dispose ();
				combineMenuItem = null;
			}

			if (deleteButton != null) {
				deleteButton.Dispose ();
				deleteButton = null;
			}

			if (deleteMenuItem != null) {
				deleteMenuItem.Dispose ();
				deleteMenuItem = null;
			}

			if (duplicateButton != null) {
				duplicateButton.Dispose ();
				duplicateButton = null;
			}

			if (duplicateMenuItem != null) {
				duplicateMenuItem.Dispose ();
				duplicateMenuItem = null;
			}

			if (exportButton != null) {
				exportButton.Dispose ();
				exportButton = null;
			}

			if (finishButton != null) {
				finishButton.Dispose ();
				finishButton = null;
			}

			if (helpButton != null) {
				helpButton.Dispose ();
				helpButton = null;
			}

			if (mImagePreview != null) {
				mImagePreview.Dispose ();
				mImagePreview = null;
			}

			if (nextButton != null) {
				nextButton.Dispose ();
				nextButton = null;
			}

			if (ocrButton != null) {
				ocrButton.Dispose ();
				ocrButton = null;
			}

			if (ocrENCAMenuItem != null) {
				ocrENCAMenuItem.Dispose ();
				ocrENCAMenuItem = null;
			}

			if (ocrENUSMenuItem != null) {
				ocrENUSMenuItem.Dispose ();
				ocrENUSMenuItem = null;
			}

			if (ocrFRCAMenuItem != null) {
				ocrFRCAMenuItem.Dispose ();
				ocrFRCAMenuItem = null;
			}

			if (ocrENAUMenuItem != null) {
				ocrENAUMenuItem.Dispose ();
				ocrENAUMenuItem = null;
			}

			if (ocrMenu != null) {
				ocrMenu.Dispose ();
				ocrMenu = null;
			}

			if (pane1 != null) {
				pane1.Dispose ();
				pane1 = null;
			}

			if (pane2 != null) {
				pane2.Dispose ();
				pane2 = null;
			}

			if (pane3 != null) {
				pane3.Dispose ();
				pane3 = null;
			}

			if (prevButton != null) {
				prevButton.Dispose ();
				prevButton = null;
			}

			if (previousButton != null) {
				previousButton.Dispose ();
				previousButton = null;
			}

			if (processingIndicator != null) {
				processingIndicator.Dispose ();
				processingIndicator = null;
			}

			if (receiptEditorView != null) {
				receiptEditorView.Dispose ();
				receiptEditorView = null;
			}

			if (receiptTableView != null) {
				receiptTableView.Dispose ();
				receiptTableView = null;
			}

			if (returnToListButton != null) {
				returnToListButton.Dispose ();
				returnToListButton = null;
			}

			if (rotateClockwiseButton != null) {
				rotateClockwiseButton.Dispose ();
				rotateClockwiseButton = null;
			}

			if (rotateCounterClockwiseButton != null) {
				rotateCounterClockwiseButton.Dispose ();
				rotateCounterClockwiseButton = null;
			}

			if (saveAsCSVMenuItem != null) {
				saveAsCSVMenuItem.Dispose ();
				saveAsCSVMenuItem = null;
			}

			if (saveAsImageMenuItem != null) {
				saveAsImageMenuItem.Dispose ();
				saveAsImageMenuItem = null;
			}

			if (saveAsQIFMenuItem != null) {
				saveAsQIFMenuItem.Dispose ();
				saveAsQIFMenuItem = null;
			}

			if (saveAsTAXMenuItem != null) {
				saveAsTAXMenuItem.Dispose ();
				saveAsTAXMenuItem = null;
			}

			if (sendToQBMenuItem != null) {
				sendToQBMenuItem.Dispose ();
				sendToQBMenuItem = null;
			}

			if (settingsButton != null) {
				settingsButton.Dispose ();
				settingsButton = null;
			}

			if (splitView != null) {
				splitView.Dispose ();
				splitView = null;
			}

			if (tbAddFromFileMenuItem != null) {
				tbAddFromFileMenuItem.Dispose ();
				tbAddFromFileMenuItem = null;
			}

			if (tbAddFromScannerMenuItem != null) {
				tbAddFromScannerMenuItem.Dispose ();
				tbAddFromScannerMenuItem = null;
			}

			if (trialView != null) {
				trialView.Dispose ();
				trialView = null;
			}

			if (undoButton != null) {
				undoButton.Dispose ();
				undoButton = null;
			}

			if (viewDescription != null) {
				viewDescription.Dispose ();
				viewDescription = null;
			}

			if (viewTitle != null) {
				viewTitle.Dispose ();
				viewTitle = null;
			}
		}

		/// <summary>
		/// Shares CombineReceipt with the table's combine request.
		/// </summary>
		partial void combineButtonClicked (NSObject sender)
		{
			CombineReceipt ();
		}


		/// <summary>
		/// Sets control titles from localized strings, skipping any outlet that is not connected.
		/// The description font drops from 13 to 12 points when the text is longer than 100
		/// characters.
		/// </summary>
		private void Localize(){
			if (viewTitle != null) {
				viewTitle.StringValue = "RECEIPT_REVIEW_TITLE".ToLocalize ();
			}
			if (viewDescription != null) {
				viewDescription.StringValue = "RECEIPT_REVIEW_DESC".ToLocalize();
				var size = viewDescription.StringValue.Length > 100 ? 12 : 13;
				viewDescription.Font = NSFont.SystemFontOfSize (size);
			}
			// Appended to the titles of the add, OCR and export buttons, which open menus.
			const string DOWNARROW = " ▼";
			if (addButton != null) {
				addButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADD", "") + DOWNARROW;
			}
			if (deleteButton != null) {
				deleteButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_DEL", "");
			}
			if (duplicateButton != null) {
				duplicateButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_DUPLICATE", "");
			}
			if (combineButton != null) {
				combineButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_COMBINE", "");
			}
			if (rotateCounterClockwiseButton != null) {
				rotateCounterClockwiseButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIIPT_ROTATE_LEFT", "");
			}
			if (rotateClockwiseButton != null) {
				rotateClockwiseButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ROTATE_RIGHT", "");
			}
			if (undoButton != null) {
				undoButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_UNDO", "");
			}
			if (previousButton != null) {
				previousButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_PREVIOUS", "");
			}
			if (nextButton != null) {
				nextButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_NEXT", "");
			}
			if (helpButton != null) {
				helpButton.Title = LocalizeManager.Instance.GetLocalizedString("HELP", "");
			}
			if (settingsButton != null) {
				settingsButton.Title = LocalizeManager.Instance.GetLocalizedString("APP_CONFIG", "");
			}
			if (finishButton != null) {
				finishButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CONFIRM_AND_GO_NEXT", "");
				finishButton.TitleColor = NSColor.FromRgb(1, 1, 1);
			}
			if (ocrButton != null) {
				ocrButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_RE_OCR", "")+DOWNARROW;
			}
			if (ocrENUSMenuItem != null) {
				ocrENUSMenuItem.Title ="RECEIPT_LANG_EN_US".ToLocalize();
			}
			if (ocrENCAMenuItem != null) {
				ocrENCAMenuItem.Title ="RECEIPT_LANG_EN_CA".ToLocalize();
			}
			if (ocrENAUMenuItem != null) {
				ocrENAUMenuItem.Title="RECEIPT_LANG_EN_AU".ToLocalize();
			}
			if (ocrFRCAMenuItem != null) {
				ocrFRCAMenuItem.Title="RECEIPT_LANG_FR_CA".ToLocalize();
			}
			if (cancelButton != null) {
				cancelButton.Title = LocalizeManager.Instance.GetLocalizedString("CANCEL", "");
			}
			if (exportButton != null) {
				exportButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_EXPORT_AND_SAVE", "")+DOWNARROW;
				exportButton.TitleColor = NSColor.White;
				// The export button's font drops from 18 to 16 points when its title, arrow
				// included, is longer than 18 characters.
				var fontSize = exportButton.Title.Length > 18 ? 16 : 18;
				exportButton.Font = NSFont.SystemFontOfSize (fontSize);
			}
			if (closeButton != null) {
				closeButton.Title =LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_CLOSE_EDITOR", "");
			}
			if (addFromFileMenuItem != null) {
				addFromFileMenuItem.Title =LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADD_FROM_FILE", "");  
			}
			if (addFromScannerMenuItem != null) {
				addFromScannerMenuItem.Title =LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADD_FROM_SCANNER", "");            
			}
			if (tbAddFromFileMenuItem != null) {
				tbAddFromFileMenuItem.Title =LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADD_FROM_FILE", "");  
			}
			if (tbAddFromScannerMenuItem != null) {
				tbAddFromScannerMenuItem.Title =LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADD_FROM_SCANNER", "");            
			}
		}

		/// <summary>
		/// Opens the export sheet. args is captured once, so the send actions pass the selection as
		/// it was when the sheet opened, while the PDF, CSV, QIF and TAX actions rebuild the
		/// selection when they are clicked.
		/// </summary>
		partial void exportButtonTapped (NSObject sender)
		{
			exportWindow = new ExportWindowController ();
			var args = CreateReceiptEventArgs ();
			exportWindow.CanSend=args.SelectedReceipts.Any ();
			var selectLabel = "RECEIPT_SELECTED_RECEIPTS_INFO".ToLocalize ();
			exportWindow.SelectionStatusText = selectLabel+" "+this.tableViewController.SelectedRowCount.ToString ();
			exportWindow.sendToQuickBooksAction = () => {
				SendToQuickBooksRequested?.Invoke(this, args);
			};
			exportWindow.exportAsCSVAction = () => {
				saveAsCSVMenuItemClicked(this, EventArgs.Empty);
			};
			exportWindow.exportAsPDFAction = () => {
				SaveAsImageRequested?.Invoke (this, CreateReceiptEventArgs ());
			};
			exportWindow.exportAsQIFAction = () => {
				saveAsQIFMenuItemClicked (this, EventArgs.Empty);
			};
			exportWindow.exportAsTAXAction = () => {
				saveAsTAXMenuItemClicked (this, EventArgs.Empty);
			};
			exportWindow.sendToMyOBAction = () => {
				SendToMyOBRequested?.Invoke (this, args);
			};
			exportWindow.sendToXeroAction = () => {
				SendToXeroRequested?.Invoke (this, args);
			};

			//Invoice series
			long receiptID = editorViewController.Receipt.Id;
			// HasInvoice becomes true if the editor's receipt or any selected receipt is an
			// invoice, even when the editor's receipt is not among the selected rows.
			if (editorViewController.Receipt.DocumentType == AccountingDocumentType.Invoice) {
				exportWindow.HasInvoice = true;
			}
			foreach (var receipt in args.SelectedReceipts) {
				if(receipt.Id!=receiptID && receipt.DocumentType == AccountingDocumentType.Invoice) {
					exportWindow.HasInvoice = true;
				}
			}
			// When the sheet ends, the reference to the export window is dropped.
			this.View.Window.BeginSheet (exportWindow.Window, obj => {
				exportWindow = null;
			});
		}

		partial void fromFileMenuItemClicked (NSObject sender)
		{
			OpenFileRequeted?.Invoke(this, EventArgs.Empty);
		}

		partial void fromScannerMenuItemClicked (NSObject sender)
		{
			AdditionalScanRequested?.Invoke(this, EventArgs.Empty);
		}

		partial void helpButtonTapped (NSObject sender)
		{
			// The help address comes from a localized string, so each language can point somewhere
			// different.
			NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.FromString(LocalizeManager.Instance.GetLocalizedString("SCANSMART_HELP_URL_WITH_RECEIPT", "")));
		}

		partial void hideButtonTapped (NSObject sender)
		{
			// Pending edits are saved before the return request is raised.
			editorViewController?.SaveChanges(false);
			ReturnButtonClicked?.Invoke(this, EventArgs.Empty);
		}

		partial void ocrButtonTapped (NSObject sender)
		{
			var menu = ocrMenu;
			var point = ocrButton.Superview.ConvertPointToView (ocrButton.Frame.Location, null);
			menu.PopUpMenu (menu.ItemAt (0), point, View);
		}

		partial void returnButtonTapped (NSObject sender)
		{
			editorViewController.SaveChanges (false);
			ReturnButtonClicked?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// These rotate the list entry at the cursor, while the preview's rotate handlers rotate
		/// the editor's Receipt.
		/// </summary>
		partial void rotateClockwiseButtonTapped (NSObject sender)
		{
			ReceiptInfo receipt = ReceiptList?.ElementAtOrDefault(selectedIndex);
			if (receipt != null) {
				DataBaseController.Rotate(receipt, preview.SelectedPageIndex,RotateType.ClockwiseWith90);
			}
		}

		partial void rotateCounterClockwizeButtonTapped (NSObject sender)
		{
			ReceiptInfo receipt = ReceiptList?.ElementAtOrDefault(selectedIndex);
			if (receipt != null) {
				DataBaseController.Rotate(receipt, preview.SelectedPageIndex,RotateType.ClockwiseWith270);
			}
		}

		/// <summary>
		/// Holds the settings dialog while its sheet is open; the sheet's completion handler clears
		/// it.
		/// </summary>
		ApplicationSettingDialogController appDlg=null;


		/// <summary>
		/// Saves table state before opening the settings sheet. When the sheet ends, the table
		/// columns are refreshed and a return to the list is requested. If the database changes,
		/// the sheet is closed, the database is reinitialized and the table is refreshed.
		/// </summary>
		partial void settingsButtonTapped (NSObject sender)
		{
			tableViewController.SaveTableStatus ();
			appDlg = new ApplicationSettingDialogController (_dataBaseController);
			appDlg.Currencies = this.DataBaseController.GetCurrencies ();
			this.View.Window.BeginSheet(appDlg.Window, obj => {
				appDlg=null;
				tableViewController.UpdateColumn ();
				ReturnButtonClicked?.Invoke(this, EventArgs.Empty);	
			});
			appDlg.OnDataBaseUpdated += (sender2, e) => {
				appDlg.CloseSheet ();
				DataBaseController.InitDatabase ();
				this.UpdateTableView ();
			};	
		}

#endregion

	}



}
