/*
 * Drives a Cocoa table of receipts: it pulls receipts from the database controller, narrows them
 * by the filter combo box and the search field, sorts them by the last clicked column, and hands
 * the result to a ReceiptTableDataSource for display. UpdateTableView is the single refresh path;
 * the filter combo, the search field, column clicks, SortInfo, SearchKeyword and
 * DataBaseController all lead to it. Columns are rebuilt from saved column settings each time the
 * view appears, and both search matching and cell formatting depend on which column identifiers
 * are currently present. Menu actions and selection changes are not handled here but relayed as
 * events to whoever owns the controller, and UpdateButtonStatus enables the menu items from the
 * current selection and busy state.
 */
using AppKit;
using Foundation;
using ReceiptDB.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ScanManagerReceipt.ReceiptTable
{
    /// <summary>
    /// The registered name is what the Objective-C runtime and the XIB use to find this class, so
    /// it must match the class name in the interface file.
    /// </summary>
    [Register("ReceiptTableViewController")]
    public class ReceiptTableViewController : NSViewController, INSTableViewDelegate
	{
        /// <summary>
        /// Current sort column and direction; null means the list keeps the order returned by the
        /// filter step.
        /// </summary>
        TableSortInfo sortInfo;
        /// <summary>
        /// Source of the receipts; UpdateTableView and UpdateStatusText read it, and while it is
        /// null no rows are loaded and the status text is left unchanged.
        /// </summary>
        IDataBaseController _databaseController;
        /// <summary>
        /// A public delegate field rather than an event; the column-header click handler raises it
        /// after re-sorting and selecting the first row.
        /// </summary>
        public EventHandler SelectedReceiptChange;
        /// <summary>
        /// Backing store for HasInvoice only; UpdateButtonStatus computes its own local of the same
        /// name and does not write this field.
        /// </summary>
        bool hasInvoice;
        /// <summary>
        /// Relays a table double-click to DoubleClicked, keeping the table's sender rather than
        /// this controller.
        /// </summary>
        void ReceiptTable_DoubleClick(object sender, EventArgs e)
        {

            DoubleClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// Runs before each cell is drawn, so styling here follows the current data without
        /// touching the data source.
        /// </summary>
        void ReceiptTable_WillDisplayCell1(object sender, NSTableViewCellEventArgs e)
        {
            // Every column in this table is expected to use text field cells; the font and
            // formatter below are set on that cell type.
            NSTextFieldCell aCell = (NSTextFieldCell)(e.Cell);


            // Guards against a row index outside the current list, which can happen while the list
            // is being replaced; out-of-range rows keep whatever font the cell already had.
            if (ReceiptList?.Count > e.Row && e.Row >= 0)
            {
                // Unreviewed receipts are shown in bold and every other status in the regular
                // system font; the else branch is needed because cells are reused, so a bold cell
                // must be reset.
                if (ReceiptList[(int)e.Row].Status == DocumentStatus.unReviewed)
                {
                    aCell.Font = NSFont.BoldSystemFontOfSize(NSFont.SystemFontSize);
                }
                else
                {
                    aCell.Font = NSFont.SystemFontOfSize(NSFont.SystemFontSize);
                }
            }

            //Set only number for total/tax/tips
            if (e.TableColumn.Identifier == "totalCol" || e.TableColumn.Identifier == "taxCol" || e.TableColumn.Identifier == "tipCol")
            {
                // A new number-only formatter is attached on every draw of the total, tax and tip
                // columns, so values typed into those cells are limited to numbers.
                var numberFormatter = new TextFormatter();
                numberFormatter.AcceptsOnlyNumber = new NSNumber(true);
                // Only the tip column also accepts a blank entry; total and tax must hold a
                // number.
                if (e.TableColumn.Identifier == "tipCol")
                {
                    numberFormatter.acceptsBlankInNumber = true;
                }

                ((NSCell)aCell).Formatter = numberFormatter;
            }
        }

        #region Properties

        //Row
        public int SelectedIndex
        {
            // Returns the table's selected row, which AppKit reports as -1 when nothing is
            // selected; any exception also yields -1.
            get
            {
                try
                {
                    return ((int)receiptTable.SelectedRow);
                }
                catch (Exception)
                {

                }
                return -1;
            }

            // Selects one row and drops any other selection, since the extend argument is false;
            // errors are swallowed so a bad index leaves the selection unchanged.
            set
            {
                try
                {
                    receiptTable.SelectRow(value, false);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Index into the filter combo box; the meaning of each index is fixed by the item order in
        /// InitializeFilterCombo and read back in GetFilteredItems.
        /// </summary>
        public int FilterIndex
        {
            get
            {
                // Nothing selected gives -1 here, which GetFilteredItems treats like the
                // not-confirmed filter.
                return (int)(filterComboBox.SelectedIndex);
            }
            set
            {
                try
                {
                    filterComboBox.SelectItem(value);
                }
                catch (Exception)
                {

                }
            }
        }

        //Search Text
        public string SearchKeyword
        {
            get
            {
                return searchTextField.StringValue;
            }
            // Setting the keyword refreshes the table at once, while typing in the field itself
            // only refreshes when editing ends.
            set
            {
                this.searchTextField.StringValue = value;
                UpdateTableView();
            }
        }

        //Edit & View switch
        public bool ShowEditMenu
        {
            // A missing outlet counts as hidden, so this reports false before the nib has loaded.
            get
            {
                return !(editMenuItem?.Hidden ?? true);
            }

            set
            {
                // Writes are ignored while the outlet is null.
                if (editMenuItem != null) editMenuItem.Hidden = !value;
            }
        }

        public bool ShowCloseMenu
        {
            get
            {
                return !(closeMenuItem?.Hidden ?? true);
            }

            set
            {
                if (closeMenuItem != null) closeMenuItem.Hidden = !value;
            }
        }

        //Sort status
        public TableSortInfo SortInfo
        {
            // Getter and setter both work on the sortInfo field, which UpdateTableSortInfo also
            // replaces on column clicks.
            get
            {
                try
                {
                    return sortInfo;
                }
                catch (Exception)
                {

                }
                return null;
            }

            // Assigning null clears the sort without a refresh, so the current order stays on
            // screen until the next UpdateTableView.
            set
            {
                try
                {
                    sortInfo = value;
                    // A non-null value re-sorts the table immediately using its SortKey and
                    // IsAscending.
                    if (value != null)
                    {


                        UpdateTableView();
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Assigning a controller resets the selection to the first row and reloads the table from
        /// the new database.
        /// </summary>
        public IDataBaseController DataBaseController
        {
            get
            {
                return _databaseController;
            }
            set
            {
                _databaseController = value;
                // Selection is set before the refresh, so the row index refers to the old list if
                // one was loaded.
                SelectedIndex = 0;
                OnDatabaseUpdated();
            }
        }

        /// <summary>
        /// Number of rows the table currently shows, i.e. after filter and search, not the total in
        /// the database.
        /// </summary>
        public nint RowCount
        {
            get
            {
                return receiptTable.RowCount;
            }
        }

        public nint SelectedRowCount
        {
            get
            {
                return receiptTable.SelectedRowCount;
            }
        }

        /// <summary>
        /// Returns the columns in their current display order, which SaveTableStatus walks to store
        /// widths.
        /// </summary>
        public NSTableColumn[] TableColumns()
        {
            return receiptTable.TableColumns();
        }

        /// <summary>
        /// Owns the list the table displays; UpdateTableView replaces its list on each refresh.
        /// </summary>
        ReceiptTableDataSource receiptDataSource = new ReceiptTableDataSource();
        public nint SelectedRow
        {
            get
            {
                return receiptTable.SelectedRow;
            }
        }

        public NSIndexSet SelectedRows
        {
            get
            {
                return receiptTable.SelectedRows;
            }
        }

        /// <summary>
        /// Returns the data source's list itself, so its indexes line up with table rows and any
        /// change to it shows on the next reload.
        /// </summary>
        public List<ReceiptInfo> ReceiptList
        {
            get
            {
                return receiptDataSource.receiptInfoList;
            }
        }

        #endregion


        #region Constructors

        // Called when created from unmanaged code
        public ReceiptTableViewController(IntPtr handle) : base(handle)
        {
            // All three construction paths share Initialize, so setup placed there runs whichever
            // way the controller is created.
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ReceiptTableViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public ReceiptTableViewController() : base("ReceiptTableView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion
        
        /// <summary>
        /// Runs on every appearance, so localized titles are reapplied and the columns are rebuilt
        /// from saved settings each time.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Localize runs first; InitilizeTableColumn then replaces every column with new ones
            // titled by ReceiptDataUtility.GetHeaderName.
            Localize();
            InitilizeTableColumn();
        }
        /// <summary>
        /// Export menu items depend on the user's region, read once when the nib is loaded.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Region code of the current locale, such as AU or US.
            var countryCode = NSLocale.CurrentLocale.CountryCode;

            // For Australia or New Zealand the sendToQuickenMenu and saveToTurbotaxMenu items are
            // hidden; for every other region the sendToMYOBItem and sendToXeroItem items are
            // hidden instead.
            if (countryCode == "AU" || countryCode == "NZ")
            {
                sendToQuickenMenu.Hidden = true;
                saveToTurbotaxMenu.Hidden = true;
            }
            else
            {
                sendToMYOBItem.Hidden = true;
                sendToXeroItem.Hidden = true;
            }
        }
        #region Override Methods


        /// <summary>
        /// Wires every view event to this controller; all handlers are attached once here, and each
        /// refresh goes through OnDatabaseUpdated or UpdateTableView.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();


            // The combo items must exist before item 0 is selected below.
            InitializeFilterCombo();
            // The data source object is kept in a field, so the table reads its rows from
            // receiptDataSource for the controller's lifetime.
            receiptTable.DataSource = receiptDataSource;
            // Selection changes are relayed outward and also update the selection count text.
            receiptTable.SelectionDidChange += ReceiptTable_SelectionDidChange;
            receiptTable.WillDisplayCell += ReceiptTable_WillDisplayCell1;
            receiptTable.DoubleClick += ReceiptTable_DoubleClick;
            // The Delete key follows the same rule as the delete menu item: it only raises
            // DeleteRequested while UpdateButtonStatus has that item enabled.
            View.OnDeleteKeyDown += (object sender, EventArgs e) =>
            {
                if (deleteMenuItem.Enabled) DeleteRequested.Invoke(sender, e);
            };

            // Starts on the first filter, which shows all receipts.
            filterComboBox.SelectItem(0);
            // Changing the filter reloads the table with the new subset.
            filterComboBox.SelectionChanged += (object sender, EventArgs e) =>
            {
                OnDatabaseUpdated();
            };

            // Search runs when editing ends, not on each keystroke.
            searchTextField.EditingEnded += (sender, e) =>
            {
                OnDatabaseUpdated();
            };

            // Header clicks drive sorting: each click on a column toggles the direction and
            // re-sorts.
            receiptTable.DidClickTableColumn += (object sender, NSTableViewTableEventArgs e) =>
            {
                // The handler reads the table's selected column index rather than the clicked
                // column from the event arguments, and only proceeds when that index is within the
                // column range.
                var selectedColumnIndex = receiptTable.SelectedColumn;

                if (selectedColumnIndex >= 0 && receiptTable.ColumnCount > selectedColumnIndex)
                {

                    // The sort state must be updated before the refresh so UpdateTableView sorts
                    // by the new key and direction.
                    UpdateTableSortInfo();
                    UpdateTableView();
                    if (receiptTable.RowCount > 0)
                    {
                        // After re-sorting, the first row is selected so the selection stays on a
                        // visible receipt; an empty table selects nothing.
                        receiptTable.SelectRow(0, false);
                    }
                    // Listeners are told the selected receipt may have changed, since row 0 now
                    // holds a different receipt.
                    SelectedReceiptChange?.Invoke(this, EventArgs.Empty);

                }
            };

            // The status and send columns show icons instead of text headers.
            SetHeaderImage(statusColumn, "status-check");
            SetHeaderImage(sendColumn, "status-send");

            // Menu item images are forced to a common size so icons line up.
            AdjustMenuImageSize();

        }

        /// <summary>
        /// Sets every listed menu item's image to 16 by 16 points; items without an image are
        /// skipped by ResizeMenuImage.
        /// </summary>
        private void AdjustMenuImageSize()
        {
            var sz = new CoreGraphics.CGSize();

            sz.Width = sz.Height = 16;

            ResizeMenuImage(this.editMenuItem, ref sz);
            ResizeMenuImage(this.deleteMenuItem, ref sz);
            ResizeMenuImage(this.closeMenuItem, ref sz);
            ResizeMenuImage(this.combineMenuItem, ref sz);
            ResizeMenuImage(this.duplicateMenuItem, ref sz);
            ResizeMenuImage(this.fromFileMenuItem, ref sz);
            ResizeMenuImage(this.fromScannerMenuItem, ref sz);
            ResizeMenuImage(this.ocrMenuItem, ref sz);
        }

        /// <summary>
        /// Replaces a column's header with an attributed string that holds only the named image, so
        /// the header shows an icon and no text; any failure leaves the header as it was.
        /// </summary>
        static void SetHeaderImage(NSTableColumn col, string imageName)
        {
            try
            {
                // An attachment's cell carries the image, and FromAttachment wraps it as a
                // single-character attributed string.
                NSTextAttachment textAttach = new NSTextAttachment();

                textAttach.AttachmentCell.Image = NSImage.ImageNamed(imageName);
                NSAttributedString attrString = NSAttributedString.FromAttachment(textAttach);

                col.HeaderCell.AttributedStringValue = attrString;
            }
            catch (Exception)
            {
            }
        }

        #endregion
        /// <summary>
        /// Builds new sort state from the selected column; any exception leaves the previous sort
        /// state in place.
        /// </summary>
        void UpdateTableSortInfo()
        {
            try
            {
                // Same range check as in the click handler; an out-of-range index leaves sortInfo
                // unchanged.
                var selectedColumnIndex = (int)receiptTable.SelectedColumn;

                if (selectedColumnIndex >= 0 && selectedColumnIndex < receiptTable.ColumnCount)
                {
                    //Update Status
                    var columnKey = receiptTable.TableColumns()[selectedColumnIndex].Identifier;
                    // The direction flips on every click whatever column is clicked: with no prior
                    // state the first click gives ascending (!false), the next gives descending,
                    // then ascending again. Clicking column A then column B therefore sorts A
                    // ascending and B descending.
                    sortInfo = new TableSortInfo
                    {
                        SortKey = columnKey,
                        IsAscending = !(sortInfo?.IsAscending ?? false)
                    };

                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Maps the combo index to a database query; the index order must stay in step with the
        /// items added in InitializeFilterCombo, otherwise a filter label would run the wrong
        /// query.
        /// </summary>
        IEnumerable<ReceiptInfo> GetFilteredItems()
        {

            //ALL
            if (filterComboBox.SelectedIndex == 0)
            {
                // Index 0, the All item, returns every receipt unfiltered.
                return _databaseController.DataBase.Receipts();
            }

            //Invoice
            if (filterComboBox.SelectedIndex == 6)
            {
                // Index 6 is the INVOICE item: sales documents only.
                return this._databaseController.DataBase.Receipts().Where((item) => item.DocumentType == AccountingDocumentType.Sales);
            }
            else if (filterComboBox.SelectedIndex == 5)
            {
                // Index 5 is the RECEIPT item: expense documents only.
                return this._databaseController.DataBase.Receipts().Where((item) => item.DocumentType == AccountingDocumentType.Expense);
            }
            else if (filterComboBox.SelectedIndex == 4)
            {
                // Index 4 is the UPLOADED item: any positive ExportedState counts as exported.
                return this._databaseController.DataBase.Receipts().Where((item) => item.ExportedState > 0);
            }
            else if (filterComboBox.SelectedIndex == 3)
            {
                // Index 3 is the UnExported item: ExportedState exactly zero.
                return this._databaseController.DataBase.Receipts().Where((item) => item.ExportedState == 0);
            }
            else if (filterComboBox.SelectedIndex == 2)
            {
                // Index 2 is the CONFIRMED item: only reviewed receipts.
                return this._databaseController.DataBase.Receipts().Where((item) => item.Status == DocumentStatus.Reviewed);

            }
            else
            {
                // Index 1, the NOTCONFIRMED item, and any other index including -1 land here:
                // receipts that are unreviewed or still being reviewed.
                return this._databaseController.DataBase.Receipts().Where((item) => item.Status == DocumentStatus.unReviewed || item.Status == DocumentStatus.Reviewing);
            }
        }

        /// <summary>
        /// Rebuilds the combo box items from localized strings in a fixed order whose positions
        /// GetFilteredItems relies on.
        /// </summary>
        void InitializeFilterCombo()
        {
            // Clearing first keeps the items from doubling if this runs again.
            filterComboBox.RemoveAll();

            filterComboBox.Add(new NSString(LocalizeManager.Instance.GetLocalizedString("RECEIPT_FILTER_ALL", "All")));
            filterComboBox.Add(new NSString(LocalizeManager.Instance.GetLocalizedString("RECEIPT_FILTER_NOTCONFIRMED", "")));
            filterComboBox.Add(new NSString(LocalizeManager.Instance.GetLocalizedString("RECEIPT_FILTER_CONFIRMED", "")));
            filterComboBox.Add(new NSString(LocalizeManager.Instance.GetLocalizedString("RECEIPT_FILTER_UnExported", "")));
            filterComboBox.Add(new NSString(LocalizeManager.Instance.GetLocalizedString("RECEIPT_FILTER_UPLOADED", "")));
            filterComboBox.Add(new NSString(LocalizeManager.Instance.GetLocalizedString("RECEIPT_FILTER_RECEIPT", "")));
            filterComboBox.Add(new NSString(LocalizeManager.Instance.GetLocalizedString("RECEIPT_FILTER_INVOICE", "")));
        }

        /// <summary>
        /// Single hook used when the data or the filter changes; today it just refreshes the table.
        /// </summary>
        protected void OnDatabaseUpdated()
        {
            UpdateTableView();
        }
        /// <summary>
        /// The one refresh path: filter, then search, then sort, then swap the list in on the main
        /// thread and reload. Any exception, such as a null database controller, is swallowed and
        /// leaves the table showing its previous rows.
        /// </summary>
        internal void UpdateTableView()
        {
            try
            {
                // Starts empty so a failure reading the field means no search filter is applied.
                string searchText = string.Empty;
                try
                {
                    searchText = searchTextField.StringValue;
                }
                catch (Exception)
                {

                }


                // The Where clauses built from here on are deferred, so they run when the sequence
                // is enumerated, at the latest when the new list is built below.
                var itemList = GetFilteredItems();

                // Blank or whitespace-only text applies no search, so all filtered receipts stay.
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    itemList = itemList.Where((item) =>
                     {
                         return IsMatched(searchText, item);

                     });
                }


                //Sort
                try
                {
                    // Sort failures are swallowed separately so an unsortable key still leaves the
                    // filtered list displayed unsorted.
                    if (SortInfo != null)
                    {
                        itemList = ReceiptDataUtility.SortByColumn(SortInfo.SortKey, itemList, SortInfo.IsAscending);
                    }
                }
                catch (Exception)
                {
                }


                // The list swap and reload are done on the main thread, as AppKit requires for
                // view updates, and in one block so the data source never holds a list the table
                // has not reloaded.
                InvokeOnMainThread(() =>
                {
                    // A new list is built, which fixes the row order for the table and the
                    // ReceiptList property until the next refresh.
                    this.receiptDataSource.receiptInfoList = new List<ReceiptInfo>(itemList);
                    this.receiptTable.ReloadData();
                    // The status text reads the new list count, so it must follow the swap.
                    UpdateStatusText();

                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Exposes the hasInvoice field; UpdateButtonStatus does not change it.
        /// </summary>
        public bool HasInvoice { get => hasInvoice; set => hasInvoice = value; }
        /// <summary>
        /// Enables or disables the context menu items from the selection, the busy flag and the
        /// activation status. currentlySelected, when given, stands in for the list row with the
        /// same Id when deciding whether a sales document is involved.
        /// </summary>
        internal void UpdateButtonStatus(bool isBusy, ReceiptInfo currentlySelected = null)
        {
            // Any selected row counts; most single-receipt actions below instead require exactly
            // one.
            bool selected = SelectedRowCount > 0;
            // If any selected index is past the end of ReceiptList the method returns before
            // touching any menu item, leaving every item as it was.
            foreach (nuint index in this.SelectedRows)
            {
                if ((int)index >= this.ReceiptList.Count)
                {

                    return;
                }
            }



            // Maps selected row indexes to receipts; the check above keeps these indexes within
            // the list.
            var rows = this.SelectedRows.Select((i) => this.ReceiptList[(int)i]).ToArray();

            // True when any involved receipt is a sales document; it disables the two exports that
            // only accept non-sales receipts.
            var hasInvoice = false;
            // currentlySelected is checked on its own, so it counts even when its row is not
            // selected.
            if (currentlySelected != null && currentlySelected.DocumentType == AccountingDocumentType.Sales)
            {
                hasInvoice = true;
            }

            foreach (ReceiptInfo item in rows)
            {
                // The selected row with the same Id as currentlySelected is skipped, so the passed
                // object's type wins. Example: row Id 7 is stored as Sales but currentlySelected
                // Id 7 is Expense, so hasInvoice stays false.
                if (currentlySelected == null || currentlySelected.Id != item.Id)
                {
                    if (item.DocumentType == AccountingDocumentType.Sales)
                    {
                        hasInvoice = true;
                    }
                }
            }



            // Edit and delete need at least one selection and no background work; the Delete key
            // handler reads deleteMenuItem.Enabled.
            editMenuItem.Enabled = selected && !isBusy;
            deleteMenuItem.Enabled = selected && !isBusy;

            // Combine needs two or more rows, while duplicate and OCR need exactly one. Example:
            // two selected rows, not busy, give combine enabled and duplicate and OCR disabled.
            combineMenuItem.Enabled = SelectedRowCount > 1 && !isBusy;
            duplicateMenuItem.Enabled = SelectedRowCount == 1 & !isBusy;
            ocrMenuItem.Enabled = SelectedRowCount == 1 & !isBusy;

            // These three send items also require ActivationStatus.IsAvailable; the
            // non-short-circuit operators give the same results as && for these bools.
            sendToQBMenuItem.Enabled = selected & !isBusy & ActivationStatus.IsAvailable;

            sendToMYOBItem.Enabled = selected & !isBusy & ActivationStatus.IsAvailable;
            sendToXeroItem.Enabled = selected & !isBusy & ActivationStatus.IsAvailable;

            // sendToQuickenMenu and saveToTurbotaxMenu are disabled whenever a sales document is
            // involved. Example: two rows selected, one of them Sales, not busy, activation
            // available: the other send items are enabled but these two are not.
            sendToQuickenMenu.Enabled = selected & !isBusy & !hasInvoice  & ActivationStatus.IsAvailable;
            saveToTurbotaxMenu.Enabled = selected & !isBusy & !hasInvoice & ActivationStatus.IsAvailable;

            saveAsCSVMenuItem.Enabled = selected & !isBusy;
            saveAsImageMenuItem.Enabled = selected & !isBusy;

            // Adding receipts needs no selection, only idle state and activation.
            fromFileMenuItem.Enabled = !isBusy && ActivationStatus.IsAvailable;
            fromScannerMenuItem.Enabled = !isBusy && ActivationStatus.IsAvailable;


            markReviewMenuItem.Enabled = selected & !isBusy;
            markAsNotReviewMenuItem.Enabled = selected & !isBusy;
            // Mark-all needs only a non-empty table, counted after filter and search.
            markReviewAllMenuItem.Enabled = !isBusy && RowCount > 0;
        }



        /// <summary>
        /// Raised with this controller as sender, not the table, whenever the table selection
        /// changes.
        /// </summary>
        public event EventHandler SelectionDidChange;
        public event EventHandler DoubleClicked;
        /// <summary>
        /// Relays the table's selection change and refreshes the selection count shown below the
        /// table.
        /// </summary>
        void ReceiptTable_SelectionDidChange(object sender, EventArgs e)
        {
            //Relay
            SelectionDidChange?.Invoke(this, e);
            UpdateStatusText();
        }

        /// <summary>
        /// Shows how many rows are selected and, when there is a selection, out of how many rows
        /// are displayed; nothing changes while no database controller is set.
        /// </summary>
        void UpdateStatusText()
        {
            if (DataBaseController != null)
            {
                // Example: with 3 of 20 displayed rows selected the text becomes the localized
                // label followed by " 3/20 "; with none selected it is the label followed by " 0
                // ".
                var txt = StringExtensions.ToLocalize("RECEIPT_SELECTED_RECEIPTS_INFO") + " " + SelectedRowCount.ToString();

                if (this.SelectedRowCount > 0)
                {
                    txt = txt + "/" + ReceiptList.Count.ToString();
                }
                selectionStatusText.StringValue = txt + " ";

            }
        }

        /// <summary>
        /// Rebuilds all table columns from the saved column settings, falling back to freshly
        /// written defaults if loading fails.
        /// </summary>
        void InitilizeTableColumn()
        {

            // Always removes index 0 until none are left, since removing shifts the remaining
            // columns down.
            while (receiptTable.ColumnCount > 0)
            {
                receiptTable.RemoveColumn(receiptTable.TableColumns()[0]);
            }
            try
            {
                // Adds only the visible saved columns, in their saved order.
                LoadColumn();

            }
            catch (Exception)
            {
                // On failure the default column settings are written and loading is tried once
                // more; a second failure is swallowed.
                ReceiptTableUtility.SaveDefaultColumn();
                try
                {
                    LoadColumn();
                }
                catch (Exception)
                {


                }
            }
        }



        /// <summary>
        /// Enables or disables the whole table, which stops the user from changing the selection.
        /// </summary>
        public bool CanSelectReceipt
        {
            get
            {
                return receiptTable.Enabled;
            }
            set
            {
                receiptTable.Enabled = value;
            }
        }

        ///
        /// Call this to save Table's status to the preferences database
        ///
        public void SaveTableStatus()
        {

            // Only the columns currently in the table are written; stored entries for other
            // columns are kept as they are.
            var columns = this.TableColumns();

            // Column state lives in the standard user defaults under the tableColumns key, the
            // same store the column settings are loaded from.
            NSUserDefaults sd = NSUserDefaults.StandardUserDefaults;


            try
            {

                // The stored dictionary is copied into a mutable one so entries can be changed
                // before writing it back; if anything here throws, nothing is saved.
                NSMutableDictionary rootDIc = new NSMutableDictionary((NSDictionary)(sd.ValueForKey(new NSString("tableColumns"))));

                foreach (NSTableColumn item in columns)
                {
                    // Each column's existing entry is copied so other stored keys for that column
                    // survive and only Width is replaced.
                    NSMutableDictionary colDic = new NSMutableDictionary((NSDictionary)(rootDIc.ValueForKey(new NSString(item.Identifier))));


                    // The invariant culture keeps the decimal point fixed, so a width of 120.5 is
                    // stored as "120.5" even in locales that write "120,5".
                    colDic.SetValueForKey(new NSString(((float)item.Width).ToString(CultureInfo.InvariantCulture)), new NSString("Width"));
                    rootDIc.SetValueForKey(colDic, new NSString(item.Identifier));


                }

                // The whole dictionary is written back under the same key.
                sd.SetValueForKey(rootDIc, new NSString("tableColumns"));

                // Synchronize forces the defaults to be written out now.
                sd.Synchronize();

            }
            catch (Exception)
            {
            }

        }

        //match function
        bool IsMatched(string searchText, ReceiptInfo item)
        {
            // Matching is an OR over every searchable column present in the table, so a receipt
            // matches if any visible column's text contains the search text.
            bool isMatch = false;
            // Each field is searched only when its column is currently in the table, so hiding a
            // column also removes it from search.
            if (receiptTable.FindTableColumn(new NSString("cardNumberCol")) != null)
            {
                // Case-insensitive substring test in the current culture; a null field turns the
                // comparison into false, so empty fields never match.
                isMatch |= item.CardNumber?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            if (receiptTable.FindTableColumn(new NSString("invoiceNoCol")) != null)
            {
                isMatch |= item.InvoiceNo?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }


            if (receiptTable.FindTableColumn(new NSString("cardTypeCol")) != null)
            {
                isMatch |= item.CardType?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
            if (receiptTable.FindTableColumn(new NSString("classificationCol")) != null)
            {
                isMatch |= item.Category?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
            if (receiptTable.FindTableColumn(new NSString("commentCol")) != null)
            {
                isMatch |= item.Comments?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
            if (receiptTable.FindTableColumn(new NSString("currencyCol")) != null)
            {
                isMatch |= item.Currency?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            // Issue date is compared in short date form, so the search text must match the current
            // culture's date format.
            if (receiptTable.FindTableColumn(new NSString("dateCol")) != null)
            {
                // Example: with a culture that prints short dates as 3/14/2024, searching "3/14"
                // matches that receipt.
                isMatch |= item.DateIssued?.ToShortDateString().IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            if (receiptTable.FindTableColumn(new NSString("dueDateCol")) != null)
            {
                isMatch |= item.DueDate?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            // Date added is matched against short date and short time joined by a space, so text
            // spanning both parts, or either part alone, matches.
            if (receiptTable.FindTableColumn(new NSString("dateAddedCol")) != null)
            {
                // The same format is used for the modified date below.
                var txt = string.Format("{0} {1}", item.CreatedDate.ToShortDateString(), item.CreatedDate.ToShortTimeString());
                isMatch |= (txt.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }

            if (receiptTable.FindTableColumn(new NSString("dateModifiedCol")) != null)
            {
                var txt = string.Format("{0} {1}", item.ModifiedDate.ToShortDateString(), item.ModifiedDate.ToShortTimeString());
                isMatch |= (txt.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }

            if (receiptTable.FindTableColumn(new NSString("subClassificationCol")) != null)
            {
                isMatch |= item.SubCategory?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            //double
            if (receiptTable.FindTableColumn(new NSString("taxCol")) != null)
            {
                // Amounts are matched against the number-only formatter's text, the same formatter
                // type installed on these cells for display.
                TextFormatter numberFormatter = new TextFormatter();
                numberFormatter.AcceptsOnlyNumber = new NSNumber(true);



                // Tax is converted to a double for the formatter, so the search compares against
                // the formatted text, not the stored value.
                var txt = numberFormatter.StringFor(NSNumber.FromDouble((double)item.Tax));

                isMatch |= (txt.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }

            if (receiptTable.FindTableColumn(new NSString("tipCol")) != null)
            {
                TextFormatter numberFormatter = new TextFormatter();
                numberFormatter.AcceptsOnlyNumber = new NSNumber(true);
                var txt = numberFormatter.StringFor(NSNumber.FromDouble((double)item.Tip));

                isMatch |= (txt.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }

            if (receiptTable.FindTableColumn(new NSString("totalCol")) != null)
            {
                TextFormatter numberFormatter = new TextFormatter();
                numberFormatter.AcceptsOnlyNumber = new NSNumber(true);

                var txt = numberFormatter.StringFor(NSNumber.FromDouble((double)item.Total));
                isMatch |= (txt.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }

            // Terms are matched through their culture-aware text form like the string fields.
            if (receiptTable.FindTableColumn(new NSString("termsCol")) != null)
            {
                var txt = item.Terms;

                isMatch |= (txt.ToString(CultureInfo.CurrentCulture).IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }

            //string

            if (receiptTable.FindTableColumn(new NSString("vendorCol")) != null)
            {
                isMatch |= item.Vendor?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            if (receiptTable.FindTableColumn(new NSString("salesTaxCol")) != null)
            {
                isMatch |= item.SalesTax?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
            if (receiptTable.FindTableColumn(new NSString("payAccountCol")) != null)
            {
                isMatch |= item.PaymentAccount?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            if (receiptTable.FindTableColumn(new NSString("descriptionCol")) != null)
            {
                isMatch |= item.Description?.ToString(CultureInfo.CurrentCulture)?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            // False when no visible searchable column contains the text, including when none of
            // these columns is present.
            return isMatch;

        }

        /// <summary>
        /// Creates table columns from ReceiptTableUtility.LoadColumnSettings; exceptions propagate
        /// so InitilizeTableColumn can fall back to defaults.
        /// </summary>
        void LoadColumn()
        {
            // Hidden columns are skipped and the rest are added in ascending Order.
            var columns = ReceiptTableUtility.LoadColumnSettings()
                                            .Where((i) =>
                                            {
                                                return i.IsVisible;
                                            })
                                            .OrderBy((i) => i.Order);


            foreach (var item in columns)
            {
                // Each column keeps its saved identifier, which the cell formatting, search and
                // sort code compare against.
                var newColumn = new NSTableColumn(item.Identifier)
                {
                    Title = ReceiptDataUtility.GetHeaderName(item.Identifier, false)

                };
                // A width of zero or less leaves the table's default width for the new column.
                if (item.Width > 0)
                {
                    newColumn.Width = (float)item.Width;
                }

                // Columns are appended, so the order above becomes the display order.
                receiptTable.AddColumn(newColumn);
            }

            // After rebuilding, the status and send columns are looked up by identifier, since the
            // earlier column objects were removed.
            var statusCol = receiptTable.FindTableColumn(new NSString("statusCol"));
            var sendCol = receiptTable.FindTableColumn(new NSString("sendCol"));

            if (statusCol != null)
            {
                // The outlets are pointed at the new column objects and their icon headers are set
                // again, as the new columns only have text titles.
                statusColumn = statusCol;
                SetHeaderImage(statusCol, "status-check");
            }
            if (sendCol != null)
            {
                sendColumn = sendCol;
                SetHeaderImage(sendCol, "status-send");
            }
        }

        /// <summary>
        /// Hides the base View with the custom view type, which supplies the OnDeleteKeyDown event
        /// used in ViewDidLoad.
        /// </summary>
        public new ReceiptTableView View
        {
            get
            {
                // The cast fails if the nib's root view is not a ReceiptTableView.
                return (ReceiptTableView)base.View;
            }
        }



        /// <summary>
        /// Rebuilds columns and then refreshes; the columns come first because search matching
        /// depends on which columns are present.
        /// </summary>
        internal void UpdateColumn()
        {
            InitilizeTableColumn();
            UpdateTableView();
        }


        #region View to controller update Events

        #region Import Export selct
        /// <summary>
        /// These OCR events, like the ones below, are raised by the menu action methods in this
        /// region, each passing this controller and EventArgs.Empty; with no subscriber the click
        /// does nothing.
        /// </summary>
        public event EventHandler OcrAsFrCaRequested;
        public event EventHandler OcrAsEnCaRequested;
        public event EventHandler OcrAsEnUsRequested;
        public event EventHandler OcrAsEnAuRequested;
        /// <summary>
        /// The selector string in each Action attribute must match the action name wired in the XIB
        /// exactly, including its spelling; renaming it breaks the menu connection.
        /// </summary>
        [Action("ocrAsAUMenuItemClicked:")]
        void ocrAsAUMenuItemClicked(NSObject sender)
        {
            OcrAsEnAuRequested?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Requests relayed from the context menu; the owner performs the work, and
        /// UpdateButtonStatus decides which items can be clicked.
        /// </summary>
        public event EventHandler MarkReviewAllRequested;
        public event EventHandler MarkAsNotReviewRequested;
        public event EventHandler MarkAsReviewRequested;

        public event EventHandler AddFromFileRequested;
        public event EventHandler AddFromScannerRequested;
        public event EventHandler SaveAsCSVRequested;
        public event EventHandler SaveAsImageRequested;
        public event EventHandler SaveAsQIFRequested;
        public event EventHandler SaveAsTAXRequested;

        public event EventHandler SendToQBRequested;
        public event EventHandler SendToXeroRequest;
        public event EventHandler SendToMYOBRequest;
        public event EventHandler DuplicateRequested;
        public event EventHandler CombineRequested;
        public event EventHandler DeleteRequested;
        public event EventHandler EditRequested;


        [Action("combineMenuItemClicked:")]
        void combineMenuItemClicked(NSObject sender)
        {
            CombineRequested?.Invoke(this,EventArgs.Empty);

        }
        [Action("deleteMenuItemClicked:")]
        void deleteMenuItemClicked(NSObject sender)
        {
            DeleteRequested?.Invoke(this, EventArgs.Empty);
        }
        [Action("duplicateMenuItemClicked:")]
        void duplicateMenuItemClicked(NSObject sender)
        {
            DuplicateRequested?.Invoke(this, EventArgs.Empty);
        }
        [Action("editMenuItemClicked:")]
        void editMenuItemClicked(NSObject sender)
        {
            EditRequested?.Invoke(this, EventArgs.Empty);
        }
        [Action("fromFileMenuItemClicked:")]
        void fromFileMenuItemClicked(NSObject sender)
        {
            AddFromFileRequested?.Invoke(this, EventArgs.Empty);

        }
        [Action("fromScannerMenuItemClicked:")]
        void fromScannerMenuItemClicked(NSObject sender)
        {
            AddFromScannerRequested?.Invoke(this, EventArgs.Empty);

        }
        [Action("markAsNotReviewMenuItemClicked:")]
        void markAsNotReviewMenuItemClicked(NSObject sender)
        {
            MarkAsNotReviewRequested?.Invoke(this, EventArgs.Empty);
        }
        [Action("markAsReviewMenuItemClicked:")]
        void markAsReviewMenuItemClicked(NSObject sender)
        {
            MarkAsReviewRequested?.Invoke(this, EventArgs.Empty);

        }
        /// <summary>
        /// The selector keeps the spelling used in the XIB, so it must not be corrected on its own.
        /// </summary>
        [Action("markReviewAllMenuItemCliked:")]
        void markReviewAllMenuItemCliked(NSObject sender)
        {
            MarkReviewAllRequested?.Invoke(this, EventArgs.Empty);

        }
        [Action("ocrAsEnCaMenuItemClicked:")]
        void ocrAsEnCaMenuItemClicked(NSObject sender)
        {
            OcrAsEnCaRequested?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// This action's selector ends in Tapped, unlike the others; the XIB connection uses this
        /// exact name.
        /// </summary>
        [Action("ocrAsEnUsMenuTapped:")]
        void ocrAsEnUsMenuTapped(NSObject sender)
        {
            OcrAsEnUsRequested?.Invoke(this, EventArgs.Empty);

        }
        [Action("ocrAsFrCaMenuItemClicked:")]
        void ocrAsFrCaMenuItemClicked(NSObject sender)
        {
            OcrAsFrCaRequested?.Invoke(this, EventArgs.Empty);


        }
        [Action("saveAsCSVMenuItemClicked:")]
        void saveAsCSVMenuItemClicked(NSObject sender)
        {
            SaveAsCSVRequested?.Invoke(this, EventArgs.Empty);
        }
        [Action("saveASImageMenuItemClicked:")]
        void saveASImageMenuItemClicked(NSObject sender)
        {
            SaveAsImageRequested?.Invoke(this, EventArgs.Empty);
        }
        [Action("saveAsQIFMenuItemClicked:")]
        void saveAsQIFMenuItemClicked(NSObject sender)
        {
            SaveAsQIFRequested?.Invoke(this, EventArgs.Empty);

        }
        [Action("saveToTurbotaxClicked:")]
        void saveToTurbotaxClicked(NSObject sender)
        {
            SaveAsTAXRequested?.Invoke(this, EventArgs.Empty);


        }
        [Action("sendToMYOBItemClicked:")]
        void sendToMYOBItemClicked(NSObject sender)
        {
            SendToMYOBRequest?.Invoke(this, EventArgs.Empty);

        }
        [Action("sendToQBMenuItemClicked:")]
        void sendToQBMenuItemClicked(NSObject sender)
        {
            SendToQBRequested?.Invoke(this, EventArgs.Empty);

        }
        [Action("sendToXeroClicked:")]
        void sendToXeroClicked(NSObject sender)
        {
            SendToXeroRequest?.Invoke(this, EventArgs.Empty);

        }
        #endregion

        #endregion

        #region Outlets

        /// <summary>
        /// Outlets are assigned by the nib loader when the view loads; before that they are null.
        /// </summary>
        [Outlet]
        NSMenu addMenu { get; set; }

        [Outlet]
        NSMenuItem addMenuItem { get; set; }

        [Outlet]
        NSTableColumn cardNumberColumn { get; set; }

        [Outlet]
        NSTableColumn cardTypeColumn { get; set; }

        [Outlet]
        NSTableColumn classificationColumn { get; set; }

        [Outlet]
        NSMenuItem closeMenuItem { get; set; }

        [Outlet]
        NSMenuItem combineMenuItem { get; set; }

        [Outlet]
        NSTableColumn commentColumn { get; set; }

        [Outlet]
        NSTableColumn currencyColumn { get; set; }

        [Outlet]
        NSTableColumn dateAddedColumn { get; set; }

        [Outlet]
        NSTableColumn dateModifiedColumn { get; set; }

        [Outlet]
        NSMenuItem deleteMenuItem { get; set; }

        [Outlet]
        NSTableColumn descriptionColumn { get; set; }

        [Outlet]
        NSTableColumn dueDateComun { get; set; }

        [Outlet]
        NSMenuItem duplicateMenuItem { get; set; }

        [Outlet]
        NSMenuItem editMenuItem { get; set; }

        [Outlet]
        NSMenuItem exportAndSaveMenu { get; set; }

        [Outlet]
        NSMenuItem exportMenu { get; set; }

        /// <summary>
        /// Holds the filter items; its selected index decides the query in GetFilteredItems.
        /// </summary>
        [Outlet]
        NSComboBox filterComboBox { get; set; }

        [Outlet]
        NSTextField filterLabel { get; set; }

        [Outlet]
        NSMenuItem fromFileMenuItem { get; set; }

        [Outlet]
        NSMenuItem fromScannerMenuItem { get; set; }

        [Outlet]
        NSTableColumn invoiceNoColumn { get; set; }

        [Outlet]
        NSTableColumn issueDateColumn { get; set; }

        [Outlet]
        NSMenuItem markAsNotReviewMenuItem { get; set; }

        /// <summary>
        /// Two separate outlets for marking as not reviewed; UpdateButtonStatus enables
        /// markAsNotReviewMenuItem, and Localize titles only that one.
        /// </summary>
        [Outlet]
        NSMenuItem markNotReviewMenuItem { get; set; }

        [Outlet]
        NSMenuItem markReviewAllMenuItem { get; set; }

        [Outlet]
        NSMenuItem markReviewMenuItem { get; set; }

        [Outlet]
        NSMenuItem ocrAsAUMenuItem { get; set; }

        [Outlet]
        NSMenuItem ocrAsFrCaMenuItem { get; set; }

        [Outlet]
        NSMenuItem ocrMenuItem { get; set; }

        [Outlet]
        NSMenuItem ocsAsEnCaMenuItem { get; set; }

        [Outlet]
        NSMenuItem ocsAsEnUsMenuItem { get; set; }

        [Outlet]
        NSTableColumn payAccountColumn { get; set; }

        [Outlet]
        NSTableColumn payDateColumn { get; set; }

        [Outlet]
        NSTableColumn paymentMethodColumn { get; set; }

        /// <summary>
        /// The table every property and refresh in this controller reads and writes.
        /// </summary>
        [Outlet]
        NSTableView receiptTable { get; set; }

        [Outlet]
        NSTableColumn salesTaxColumn { get; set; }

        [Outlet]
        NSMenuItem saveAsCSVMenuItem { get; set; }

        [Outlet]
        NSMenuItem saveAsImageMenuItem { get; set; }

        [Outlet]
        NSMenuItem saveAsQIFMenuItem { get; set; }

        [Outlet]
        NSMenuItem saveAsTAXMenuItem { get; set; }

        [Outlet]
        NSMenuItem saveToQuickenClicked { get; set; }

        [Outlet]
        NSMenuItem saveToTurbotaxMenu { get; set; }

        [Outlet]
        NSTextField searchTextField { get; set; }

        [Outlet]
        NSTextField selectionStatusText { get; set; }

        /// <summary>
        /// Reassigned by LoadColumn to the rebuilt column whose identifier is sendCol, when
        /// present.
        /// </summary>
        [Outlet]
        NSTableColumn sendColumn { get; set; }

        [Outlet]
        NSMenuItem sendToMYOBItem { get; set; }

        [Outlet]
        NSMenuItem sendToQBMenuItem { get; set; }

        [Outlet]
        NSMenuItem sendToQuickenMenu { get; set; }

        [Outlet]
        NSMenuItem sendToXeroItem { get; set; }

        /// <summary>
        /// Reassigned by LoadColumn to the rebuilt column whose identifier is statusCol, when
        /// present.
        /// </summary>
        [Outlet]
        NSTableColumn statusColumn { get; set; }

        [Outlet]
        NSTableColumn subClassificationColumn { get; set; }

        [Outlet]
        NSTableColumn taxColumn { get; set; }

        [Outlet]
        NSTableColumn taxTypeColumn { get; set; }

        [Outlet]
        NSTableColumn termsColumn { get; set; }

        [Outlet]
        NSTableColumn tipColumn { get; set; }

        [Outlet]
        NSTableColumn totalColumn { get; set; }

        [Outlet]
        NSTableColumn typeColumn { get; set; }

        [Outlet]
        NSTableColumn vendorColumn { get; set; }

        #endregion

        #region Language Code

        /// <summary>
        /// Disposes each outlet's native object and nulls the reference; every block checks for
        /// null first, so running it twice does nothing the second time.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (this.addMenu != null)
            {
                this.addMenu.Dispose();
                this.addMenu = null;
            }

            if (this.addMenuItem != null)
            {
                this.addMenuItem.Dispose();
                this.addMenuItem = null;
            }

            if (this.cardNumberColumn != null)
            {
                this.cardNumberColumn.Dispose();
                this.cardNumberColumn = null;
            }

            if (this.cardTypeColumn != null)
            {
                this.cardTypeColumn.Dispose();
                this.cardTypeColumn = null;
            }

            if (this.classificationColumn != null)
            {
                this.classificationColumn.Dispose();
                this.classificationColumn = null;
            }

            if (this.closeMenuItem != null)
            {
                this.closeMenuItem.Dispose();
                this.closeMenuItem = null;
            }

            if (this.combineMenuItem != null)
            {
                this.combineMenuItem.Dispose();
                this.combineMenuItem = null;
            }

            if (this.commentColumn != null)
            {
                this.commentColumn.Dispose();
                this.commentColumn = null;
            }

            if (this.currencyColumn != null)
            {
                this.currencyColumn.Dispose();
                this.currencyColumn = null;
            }

            if (this.dateAddedColumn != null)
            {
                this.dateAddedColumn.Dispose();
                this.dateAddedColumn = null;
            }

            if (this.dateModifiedColumn != null)
            {
                this.dateModifiedColumn.Dispose();
                this.dateModifiedColumn = null;
            }

            if (this.deleteMenuItem != null)
            {
                this.deleteMenuItem.Dispose();
                this.deleteMenuItem = null;
            }

            if (this.descriptionColumn != null)
            {
                this.descriptionColumn.Dispose();
                this.descriptionColumn = null;
            }

            if (this.dueDateComun != null)
            {
                this.dueDateComun.Dispose();
                this.dueDateComun = null;
            }

            if (this.duplicateMenuItem != null)
            {
                this.duplicateMenuItem.Dispose();
                this.duplicateMenuItem = null;
            }

            if (this.editMenuItem != null)
            {
                this.editMenuItem.Dispose();
                this.editMenuItem = null;
            }

            if (this.exportAndSaveMenu != null)
            {
                this.exportAndSaveMenu.Dispose();
                this.exportAndSaveMenu = null;
            }

            if (this.exportMenu != null)
            {
                this.exportMenu.Dispose();
                this.exportMenu = null;
            }

            if (this.filterComboBox != null)
            {
                this.filterComboBox.Dispose();
                this.filterComboBox = null;
            }

            if (this.filterLabel != null)
            {
                this.filterLabel.Dispose();
                this.filterLabel = null;
            }

            if (this.fromFileMenuItem != null)
            {
                this.fromFileMenuItem.Dispose();
                this.fromFileMenuItem = null;
            }

            if (this.fromScannerMenuItem != null)
            {
                this.fromScannerMenuItem.Dispose();
                this.fromScannerMenuItem = null;
            }

            if (this.invoiceNoColumn != null)
            {
                this.invoiceNoColumn.Dispose();
                this.invoiceNoColumn = null;
            }

            if (this.issueDateColumn != null)
            {
                this.issueDateColumn.Dispose();
                this.issueDateColumn = null;
            }

            if (this.markAsNotReviewMenuItem != null)
            {
                this.markAsNotReviewMenuItem.Dispose();
                this.markAsNotReviewMenuItem = null;
            }

            if (this.markNotReviewMenuItem != null)
            {
                this.markNotReviewMenuItem.Dispose();
                this.markNotReviewMenuItem = null;
            }

            if (this.markReviewAllMenuItem != null)
            {
                this.markReviewAllMenuItem.Dispose();
                this.markReviewAllMenuItem = null;
            }

            if (this.markReviewMenuItem != null)
            {
                this.markReviewMenuItem.Dispose();
                this.markReviewMenuItem = null;
            }

            if (this.ocrAsAUMenuItem != null)
            {
                this.ocrAsAUMenuItem.Dispose();
                this.ocrAsAUMenuItem = null;
            }

            if (this.ocrAsFrCaMenuItem != null)
            {
                this.ocrAsFrCaMenuItem.Dispose();
                this.ocrAsFrCaMenuItem = null;
            }

            if (this.ocrMenuItem != null)
            {
                this.ocrMenuItem.Dispose();
                this.ocrMenuItem = null;
            }

            if (this.ocsAsEnCaMenuItem != null)
            {
                this.ocsAsEnCaMenuItem.Dispose();
                this.ocsAsEnCaMenuItem = null;
            }

            if (this.ocsAsEnUsMenuItem != null)
            {
                this.ocsAsEnUsMenuItem.Dispose();
                this.ocsAsEnUsMenuItem = null;
            }

            if (this.salesTaxColumn != null)
            {
                this.salesTaxColumn.Dispose();
                this.salesTaxColumn = null;
            }

            if (this.payAccountColumn != null)
            {
                this.payAccountColumn.Dispose();
                this.payAccountColumn = null;
            }

            if (this.payDateColumn != null)
            {
                this.payDateColumn.Dispose();
                this.payDateColumn = null;
            }

            if (this.paymentMethodColumn != null)
            {
                this.paymentMethodColumn.Dispose();
                this.paymentMethodColumn = null;
            }

            if (this.receiptTable != null)
            {
                this.receiptTable.Dispose();
                this.receiptTable = null;
            }

            if (this.saveAsCSVMenuItem != null)
            {
                this.saveAsCSVMenuItem.Dispose();
                this.saveAsCSVMenuItem = null;
            }

            if (this.saveAsImageMenuItem != null)
            {
                this.saveAsImageMenuItem.Dispose();
                this.saveAsImageMenuItem = null;
            }

            if (this.saveAsQIFMenuItem != null)
            {
                this.saveAsQIFMenuItem.Dispose();
                this.saveAsQIFMenuItem = null;
            }

            if (this.saveAsTAXMenuItem != null)
            {
                this.saveAsTAXMenuItem.Dispose();
                this.saveAsTAXMenuItem = null;
            }

            if (this.saveToQuickenClicked != null)
            {
                this.saveToQuickenClicked.Dispose();
                this.saveToQuickenClicked = null;
            }

            if (this.saveToTurbotaxMenu != null)
            {
                this.saveToTurbotaxMenu.Dispose();
                this.saveToTurbotaxMenu = null;
            }

            if (this.searchTextField != null)
            {
                this.searchTextField.Dispose();
                this.searchTextField = null;
            }

            if (this.selectionStatusText != null)
            {
                this.selectionStatusText.Dispose();
                this.selectionStatusText = null;
            }

            if (this.sendColumn != null)
            {
                this.sendColumn.Dispose();
                this.sendColumn = null;
            }

            if (this.sendToQBMenuItem != null)
            {
                this.sendToQBMenuItem.Dispose();
                this.sendToQBMenuItem = null;
            }

            if (this.sendToXeroItem != null)
            {
                this.sendToXeroItem.Dispose();
                this.sendToXeroItem = null;
            }

            if (this.sendToMYOBItem != null)
            {
                this.sendToMYOBItem.Dispose();
                this.sendToMYOBItem = null;
            }

            if (this.sendToQuickenMenu != null)
            {
                this.sendToQuickenMenu.Dispose();
                this.sendToQuickenMenu = null;
            }

            if (this.statusColumn != null)
            {
                this.statusColumn.Dispose();
                this.statusColumn = null;
            }

            if (this.subClassificationColumn != null)
            {
                this.subClassificationColumn.Dispose();
                this.subClassificationColumn = null;
            }

            if (this.taxColumn != null)
            {
                this.taxColumn.Dispose();
                this.taxColumn = null;
            }

            if (this.taxTypeColumn != null)
            {
                this.taxTypeColumn.Dispose();
                this.taxTypeColumn = null;
            }

            if (this.termsColumn != null)
            {
                this.termsColumn.Dispose();
                this.termsColumn = null;
            }

            if (this.tipColumn != null)
            {
                this.tipColumn.Dispose();
                this.tipColumn = null;
            }

            if (this.totalColumn != null)
            {
                this.totalColumn.Dispose();
                this.totalColumn = null;
            }

            if (this.typeColumn != null)
            {
                this.typeColumn.Dispose();
                this.typeColumn = null;
            }

            if (this.vendorColumn != null)
            {
                this.vendorColumn.Dispose();
                this.vendorColumn = null;
            }
        }

        /// <summary>
        ///  Localize using the language Service
        /// </summary>
        public void Localize()
        {
            // Each title is set only when its outlet exists, so this can run before every outlet
            // is connected.
            if (this.vendorColumn != null)
                this.vendorColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_VENDOR", "");
            if (this.filterLabel != null)
                this.filterLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_FILTER", "");

            if (this.searchTextField != null)
            {

                // The search placeholder uses the ToLocalize string extension instead of
                // LocalizeManager directly.
                this.searchTextField.PlaceholderString = "DEVICE_SEARCH".ToLocalize();
            }

            if (this.issueDateColumn != null)
                this.issueDateColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ISSUE_DATE", "");
            if (this.typeColumn != null)
                this.typeColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_TYPE", "");
            if (this.classificationColumn != null)
                this.classificationColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CLASS", "");
            if (this.salesTaxColumn != null)
                this.salesTaxColumn.Title = LocalizeManager.Instance.GetLocalizedString("SALESTAX", "");
            if (this.subClassificationColumn != null)
                this.subClassificationColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_SUBCLASS", "");
            if (this.currencyColumn != null)
                this.currencyColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CURRENCY", "");
            if (this.totalColumn != null)
                this.totalColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_TOTAL", "");
            if (this.taxColumn != null)
                this.taxColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_TAX", "");
            if (this.tipColumn != null)
                this.tipColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CHIP", "");
            if (this.cardTypeColumn != null)
                this.cardTypeColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CARD_TYPE", "");
            if (this.cardNumberColumn != null)
                this.cardNumberColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CARD_NUMBER", "");
            if (this.paymentMethodColumn != null)
                this.paymentMethodColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_METHOD", "");
            if (this.taxTypeColumn != null)
                this.taxTypeColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_TAX_CATEGORY", "");
            if (this.dateAddedColumn != null)
                this.dateAddedColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADDED_DAY", "");
            if (this.dateModifiedColumn != null)
                this.dateModifiedColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MODIFIED_DAY", "");
            if (this.commentColumn != null)
                this.commentColumn.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CARD_COMMENT", "");
            if (this.fromScannerMenuItem != null)
                this.fromScannerMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADD_FROM_SCANNER", "");
            if (this.fromFileMenuItem != null)
                this.fromFileMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADD_FROM_FILE", "");
            if (this.editMenuItem != null)
                this.editMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_OPEN_EDITOR", "");
            if (this.closeMenuItem != null)
                this.closeMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_CLOSE_EDITOR", "");
            if (this.deleteMenuItem != null)
                this.deleteMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_DELETE", "");
            if (this.ocrMenuItem != null)
                this.ocrMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_OCR", "");
            if (this.combineMenuItem != null)
                this.combineMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_COMBINE", "");
            if (this.duplicateMenuItem != null)
                this.duplicateMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_DUPLICATE", "");
            if (this.exportAndSaveMenu != null)
                this.exportAndSaveMenu.Title = LocalizeManager.Instance.GetLocalizedString("MAIN_CONTEXT_MENU_EXPORT", "");
            if (this.sendToQBMenuItem != null)
                this.sendToQBMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_QB", "");
            if (this.sendToQuickenMenu != null)
                this.sendToQuickenMenu.Title = LocalizeManager.Instance.GetLocalizedString("MAIN_CONTEXT_MENU_EXPORT_QUICKEN", "");
            if (this.saveToTurbotaxMenu != null)
                this.saveToTurbotaxMenu.Title = LocalizeManager.Instance.GetLocalizedString("MAIN_CONTEXT_MENU_EXPORT_TURBOTAX", "");
            if (this.saveAsCSVMenuItem != null)
                this.saveAsCSVMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_CSV", "");
            if (this.saveAsImageMenuItem != null)
                this.saveAsImageMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_IMG", "");
            if (this.saveAsQIFMenuItem != null)
                this.saveAsQIFMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_QIF", "");
            if (this.saveAsTAXMenuItem != null)
                this.saveAsTAXMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_TAX", "");
            if (this.ocrAsFrCaMenuItem != null)
                this.ocrAsFrCaMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_OCR_FR_CA", "");
            if (this.ocsAsEnCaMenuItem != null)
                this.ocsAsEnCaMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_OCR_EN_CA", "");
            if (this.ocsAsEnUsMenuItem != null)
                this.ocsAsEnUsMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_OCR_EN_US", "");
            if (this.ocrAsAUMenuItem != null)
                this.ocrAsAUMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_LANG_EN_AU", "");
            if (this.markReviewMenuItem != null)
                this.markReviewMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MARK_REVIEW", "");
            if (this.markAsNotReviewMenuItem != null)
                this.markAsNotReviewMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MARK_NOT_REVIEW", "");
            if (this.markReviewAllMenuItem != null)
                this.markReviewAllMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MARK_REVIEW_ALL", "");
        }
        #endregion
        /// <summary>
        /// Shared helper for AdjustMenuImageSize; the size is passed by reference but not changed.
        /// </summary>
        static void ResizeMenuImage(NSMenuItem menuItem, ref CoreGraphics.CGSize size)
        {
            // Items that are null or have no image are skipped.
            if (menuItem?.Image != null)
            {
                menuItem.Image.Size = size;
            }
        }
    }
}
