/*
 * Backs a settings view with five checkbox lists read from the receipt database: classifications
 * (a two-level outline of categories and subcategories), vendors, sales taxes, payment accounts
 * and payment methods. A checkbox change writes that item's visibility straight back to the
 * database. The controller hands its database reference to one data-source object per list in
 * ViewDidLoad, so that reference must be assigned before the view loads. ViewDidAppear then
 * rebuilds each source's records from the database and reloads the tables. Each source keeps its
 * own record list, serves cells by the column identifiers "showOrNot" and "itemLabel", and finds
 * an item again by its label when its checkbox changes; QuickenImport reads categories from a
 * chosen .qif file, registers new ones in the database and refreshes the lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AppKit;
using Foundation;
using ObjCRuntime;
using ReceiptDB.Model;

namespace ScanManagerReceipt.ApplicationSetting
{
	
	[Register("QuickenViewController")]
	public class QuickenViewController : NSViewController
	{
        #region Constructors
        /// <summary>
        /// Passed to every data source in ViewDidLoad, where each source takes its own copy of the
        /// reference, so assigning a new value afterwards does not reach them.
        /// </summary>
        public IDataBaseController dataBase;
        /// <summary>
        /// One data source per tab, created with the controller; their record lists stay empty
        /// until ViewDidAppear or QuickenImport fills them.
        /// </summary>
        VendorViewDataSource vendorDataSource = new VendorViewDataSource();
        PaymentAccountsDataSource paymentAccountsDataSource = new PaymentAccountsDataSource();
        PaymentMethodDataSource paymentMethodDataSource = new PaymentMethodDataSource();
        ClassificationDataSource classificationDataSource = new ClassificationDataSource();
        SalesTaxAccountsDataSource salesTaxDataSource = new SalesTaxAccountsDataSource();

        // Called when created from unmanaged code
        public QuickenViewController(IntPtr handle) : base(handle)
		{

			// All three construction paths call Initialize, which is empty, so per-instance setup
			// placed there runs however the controller is created.
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public QuickenViewController(NSCoder coder) : base(coder)
		{

			Initialize();
		}

		// Call to load from the XIB/NIB file
		public QuickenViewController() : base("QuickenView", NSBundle.MainBundle)
		{

			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{

		}
		#endregion

		//strongly typed view accessor
		public new QuickenView View
		{
			get
			{
				// Hard cast: if the loaded view is not a QuickenView, reading View throws
				// InvalidCastException.
				return (QuickenView)base.View;
			}
		}

        /// <summary>
        /// These outlets are connected from the nib by the runtime; the table views get their data
        /// sources in ViewDidLoad, and the column and tab titles are localized in AwakeFromNib.
        /// </summary>
        [Outlet]
        AppKit.NSTableColumn accountDisplay { get; set; }

        [Outlet]
        AppKit.NSTableColumn accountLabel { get; set; }

        [Outlet]
        AppKit.NSTableColumn classDisplay { get; set; }

        [Outlet]
        AppKit.NSTextField classificationListLabel { get; set; }

        [Outlet]
        AppKit.NSTabViewItem classificationName { get; set; }

        [Outlet]
        AppKit.NSOutlineView classificationTable { get; set; }

        [Outlet]
        AppKit.NSTableColumn classificationTableColum { get; set; }

        [Outlet]
        AppKit.NSTableColumn classlabel { get; set; }

        [Outlet]
        AppKit.NSTableColumn displayTableColum { get; set; }

        [Outlet]
        ImageButton importButton { get; set; }

        [Outlet]
        AppKit.NSTextField importDataDescription { get; set; }

        [Outlet]
        AppKit.NSTextField importDataLabel { get; set; }

        [Outlet]
        AppKit.NSTableColumn methodDisplay { get; set; }

        [Outlet]
        AppKit.NSTableColumn methodLabel { get; set; }

        [Outlet]
        AppKit.NSScrollView paymaentDataSource { get; set; }

        [Outlet]
        AppKit.NSTabViewItem paymentMethodName { get; set; }

        [Outlet]
        AppKit.NSTableView paymentMethodTableView { get; set; }

        [Outlet]
        AppKit.NSTabViewItem paymentName { get; set; }

        [Outlet]
        AppKit.NSTableView paymentTable { get; set; }

        [Outlet]
        AppKit.NSScrollView qifDatasource { get; set; }

        [Outlet]
        AppKit.NSTableView qifTableView { get; set; }

        [Outlet]
        AppKit.NSTextField quickenSettingTextField { get; set; }

        [Outlet]
        AppKit.NSScrollView salesTaxDatasource { get; set; }

        [Outlet]
        AppKit.NSTableColumn salesTaxdisplayTableColum { get; set; }

        [Outlet]
        AppKit.NSTabViewItem salesTaxName { get; set; }

        [Outlet]
        AppKit.NSTableView salesTaxTable { get; set; }

        [Outlet]
        AppKit.NSTableColumn salesTaxTableColum { get; set; }

        [Outlet]
        AppKit.NSScrollView vendorDatasource { get; set; }

        [Outlet]
        AppKit.NSTableColumn vendordisplayTableColum { get; set; }

        [Outlet]
        AppKit.NSTabViewItem vendorName { get; set; }

        [Outlet]
        AppKit.NSTableView VendorTable { get; set; }

        [Outlet]
        AppKit.NSTableColumn vendorTableColum { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // If dataBase is still null here, every source gets null, and the Update calls in
            // ViewDidAppear throw NullReferenceException when they read dataBase.DataBase.
            vendorDataSource.dataBase = dataBase;
            salesTaxDataSource.dataBase = dataBase;
            paymentAccountsDataSource.dataBase = dataBase;
            paymentMethodDataSource.dataBase = dataBase;
            VendorTable.DataSource = vendorDataSource;
            salesTaxTable.DataSource = salesTaxDataSource;
            paymentTable.DataSource = paymentAccountsDataSource;
            paymentMethodTableView.DataSource = paymentMethodDataSource;
            classificationDataSource.dataBase = dataBase;
            // Raised after each checkbox change in the outline; the reload makes the outline ask
            // GetChild again, so the rows are rebuilt with the new visibility values instead of
            // the ones captured earlier.
            classificationDataSource.onSelectionChanged += (sender, e) =>
            {
                classificationTable.ReloadData();    
            };

            classificationTable.DataSource = classificationDataSource;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Runs on every appearance, so database changes made elsewhere show up when the view
            // comes back; the records are rebuilt first because the reloads read only these
            // in-memory lists, apart from outline children, which are queried from the database
            // directly.
            classificationDataSource.UpdateClassification();
            vendorDataSource.UpdateVendor();
            paymentAccountsDataSource.UpdatepaymentAccounts();
            paymentMethodDataSource.UpdatepaymentMethod();
            salesTaxDataSource.UpdateSalesTax();

            // The reloads come after all five Update calls, so each table reads its finished list.
            classificationTable.ReloadData();
            VendorTable.ReloadData();
            salesTaxTable.ReloadData();
            paymentTable.ReloadData();
            paymentMethodTableView.ReloadData();
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
         }

        [Action("QuickenImport:")]
        void QuickenImport(NSObject sender)
        {
            ImportServiceWindowController importWindow = new ImportServiceWindowController(dataBase,false);
            // The import window decides whether a file is read at all: only a return value of 10
            // goes on to the file panel, and any other value skips straight to the refresh at the
            // end of the method.
            if (importWindow.openWindow() == 10)
            {
                // The panel offers only files with the qif extension.
                NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
                // Set a filter for file extensions
                openPanel.AllowedFileTypes = new[] { "qif" };
                var OpenPath = string.Empty;
                NSMutableArray productArr = new NSMutableArray();
                NSMutableArray statusArr = new NSMutableArray();
                NSMutableDictionary productStatusDic = new NSMutableDictionary();
                if (openPanel.RunModal() == 1) //1:for NSFileHandlingPanelOKButton
                {
                    OpenPath = openPanel.Url.Path;
                }
                else
                {
                    // Cancelling the panel returns at once, so the refresh at the end of the
                    // method does not run on this path.
                    return;
                }
                List<string> categories;
                List<Tuple<string, string>> paymentMethods;
                QifUtility.QifReader QifCategories = new QifUtility.QifReader();
                // Read fills both lists, but only categories is used below; each entry is either a
                // plain name or a "parent:child" pair.
                QifCategories.Read(OpenPath,out categories , out paymentMethods);
                // An empty category list raises an alert; the loop below then has nothing to do,
                // and control falls through to the Synchronize call and the refresh.
                if (0 == categories.Count)
                {
                    using (var alert = new NSAlert())
                    {
                        alert.MessageText = LocalizeManager.Instance.GetLocalizedString("\nFails To Import Quicken", string.Empty);
                        alert.RunModal();                      
                    }

                }

                var classificationItems = categories;
                if (classificationItems.Count > 0)
                {
                    foreach (string category in classificationItems)
                    {
                        // A category is skipped when a record already has its label. Records holds
                        // the top-level labels loaded by UpdateClassification plus any appended
                        // earlier in this loop, so a name that was added the first time it
                        // appeared is skipped on a later line.
                        var categoryList = classificationDataSource.Records.Where(x => x.label == category);
                        if (!categoryList.Any())
                        {
                            // No colon: the whole string is sent as a top-level category with a
                            // null subcategory.
                            if (category.IndexOf(':', 0) == -1)
                            {
                                // A nonzero id is treated as success, and a row with the same
                                // label is appended to the local records.
                                var categoryId = dataBase.DataBase.CategoryValuesId(category, null,true);;
                                if (categoryId != 0)
                                {
                                    var record = new TableRecord(true, category);
                                    classificationDataSource.Records.Add(record);
                                }
                            }
                            else
                            {
                                
                                // Colon form: "Auto:Fuel" splits into ["Auto","Fuel"] and is sent
                                // as category Auto with subcategory Fuel. For "Auto:Fuel:Gas",
                                // only the first two parts are passed.
                                var str = category.Split(':');
                                if (str.Length > 1)
                                {
                                    var categoryId = dataBase.DataBase.CategoryValuesId(str[0], str[1],true);;
                                    if (categoryId != 0)
                                    {
                                        // The appended record keeps the full colon label, so the
                                        // duplicate check above matches it if the same line
                                        // appears again in the file.
                                        var record = new TableRecord(true, category);
                                        classificationDataSource.Records.Add(record);
                                    }
                                }
                            }
                        }
                    }
                }
                // Synchronize flushes pending NSUserDefaults changes to disk.
                NSUserDefaults.StandardUserDefaults.Synchronize();
            }
            // Rebuilds four lists from the database, which replaces the records appended in the
            // loop. The payment-method list is not re-read here, so its table reloads from what
            // ViewDidAppear last loaded.
            classificationDataSource.UpdateClassification();
            vendorDataSource.UpdateVendor();
            salesTaxDataSource.UpdateSalesTax();
            paymentAccountsDataSource.UpdatepaymentAccounts();
            classificationTable.ReloadData();
            VendorTable.ReloadData();
            salesTaxTable.ReloadData();
            paymentTable.ReloadData();
            paymentMethodTableView.ReloadData();
        }

     
        
        /// <summary>
        /// Outlets are connected once the nib has loaded, so titles can be set here. Every Display
        /// column shares LABEL_DISPLAY, and each label column except the sales-tax one takes the
        /// same key as its tab.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            quickenSettingTextField.StringValue = StringExtensions.ToLocalize("MANAGEMENT_ITEM");
            importButton.Title = StringExtensions.ToLocalize("MESSAGE_IMPORT_ACCOUNT");
            vendorName.Label = StringExtensions.ToLocalize("RECEIPT_VENDOR");
            salesTaxName.Label = StringExtensions.ToLocalize("SALESTAX");
            classificationName.Label = StringExtensions.ToLocalize("RECEIPT_CLASS");
            paymentName.Label = StringExtensions.ToLocalize("INVOICE_PAY_ACCOUNT");
            paymentMethodName.Label = StringExtensions.ToLocalize("RECEIPT_METHOD");
            vendordisplayTableColum.Title = StringExtensions.ToLocalize("LABEL_DISPLAY");
            salesTaxdisplayTableColum.Title = StringExtensions.ToLocalize("LABEL_DISPLAY");
            vendorTableColum.Title = StringExtensions.ToLocalize("RECEIPT_VENDOR");
            classDisplay.Title = StringExtensions.ToLocalize("LABEL_DISPLAY");
            classlabel.Title = StringExtensions.ToLocalize("RECEIPT_CLASS");
            accountDisplay.Title = StringExtensions.ToLocalize("LABEL_DISPLAY");
            accountLabel.Title = StringExtensions.ToLocalize("INVOICE_PAY_ACCOUNT");
            methodDisplay.Title = StringExtensions.ToLocalize("LABEL_DISPLAY");
            methodLabel.Title = StringExtensions.ToLocalize("RECEIPT_METHOD");
        }

        /// <summary>
        /// Disposes each connected outlet and sets the property to null, so a second call skips
        /// everything already released; outlets that were never connected are left alone.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (accountDisplay != null)
            {
                accountDisplay.Dispose();
                accountDisplay = null;
            }

            if (accountLabel != null)
            {
                accountLabel.Dispose();
                accountLabel = null;
            }

            if (classDisplay != null)
            {
                classDisplay.Dispose();
                classDisplay = null;
            }

            if (classificationListLabel != null)
            {
                classificationListLabel.Dispose();
                classificationListLabel = null;
            }

            if (classificationName != null)
            {
                classificationName.Dispose();
                classificationName = null;
            }

            if (classificationTable != null)
            {
                classificationTable.Dispose();
                classificationTable = null;
            }

            if (classificationTableColum != null)
            {
                classificationTableColum.Dispose();
                classificationTableColum = null;
            }

            if (classlabel != null)
            {
                classlabel.Dispose();
                classlabel = null;
            }

            if (displayTableColum != null)
            {
                displayTableColum.Dispose();
                displayTableColum = null;
            }

            if (importButton != null)
            {
                importButton.Dispose();
                importButton = null;
            }

            if (importDataDescription != null)
            {
                importDataDescription.Dispose();
                importDataDescription = null;
            }

            if (importDataLabel != null)
            {
                importDataLabel.Dispose();
                importDataLabel = null;
            }

            if (methodDisplay != null)
            {
                methodDisplay.Dispose();
                methodDisplay = null;
            }

            if (methodLabel != null)
            {
                methodLabel.Dispose();
                methodLabel = null;
            }

            if (paymaentDataSource != null)
            {
                paymaentDataSource.Dispose();
                paymaentDataSource = null;
            }

            if (paymentMethodName != null)
            {
                paymentMethodName.Dispose();
                paymentMethodName = null;
            }

            if (paymentMethodTableView != null)
            {
                paymentMethodTableView.Dispose();
                paymentMethodTableView = null;
            }

            if (paymentName != null)
            {
                paymentName.Dispose();
                paymentName = null;
            }

            if (paymentTable != null)
            {
                paymentTable.Dispose();
                paymentTable = null;
            }

            if (qifDatasource != null)
            {
                qifDatasource.Dispose();
                qifDatasource = null;
            }

            if (qifTableView != null)
            {
                qifTableView.Dispose();
                qifTableView = null;
            }

            if (quickenSettingTextField != null)
            {
                quickenSettingTextField.Dispose();
                quickenSettingTextField = null;
            }

            if (vendorDatasource != null)
            {
                vendorDatasource.Dispose();
                vendorDatasource = null;
            }

            if (vendordisplayTableColum != null)
            {
                vendordisplayTableColum.Dispose();
                vendordisplayTableColum = null;
            }

            if (salesTaxName != null)
            {
                salesTaxName.Dispose();
                salesTaxName = null;
            }

            if (salesTaxDatasource != null)
            {
                salesTaxDatasource.Dispose();
                salesTaxDatasource = null;
            }

            if (salesTaxdisplayTableColum != null)
            {
                salesTaxdisplayTableColum.Dispose();
                salesTaxdisplayTableColum = null;
            }

            if (salesTaxTableColum != null)
            {
                salesTaxTableColum.Dispose();
                salesTaxTableColum = null;
            }

            if (salesTaxTable != null)
            {
                salesTaxTable.Dispose();
                salesTaxTable = null;
            }

            if (vendorName != null)
            {
                vendorName.Dispose();
                vendorName = null;
            }

            if (VendorTable != null)
            {
                VendorTable.Dispose();
                VendorTable = null;
            }

            if (vendorTableColum != null)
            {
                vendorTableColum.Dispose();
                vendorTableColum = null;
            }
        }

        #region class ClassificationDataSource
        /// <summary>
        /// One checkbox row: isSelected mirrors the item's visibility in the database, and label is
        /// both the text shown and the key used to find the item again.
        /// </summary>
        public class TableRecord
        {
            public bool isSelected;
            public string label = string.Empty;
            /// <summary>
            /// Parent category id; only the three-argument constructor sets it, which
            /// ClassificationDataSource uses for subcategory rows, and it stays 0 otherwise.
            /// </summary>
            public long parentID;
            /// <summary>
            /// Read only by PaymentMethodDataSource, where a preset row always displays as checked.
            /// </summary>
            public bool isPreset;
            /// <summary>
            /// Set only by TableViewDataSource: the receipt table column the row stands for.
            /// </summary>
            public string identifier;
            public TableRecord(bool isSelected, string label)
            {
                this.isSelected = isSelected;
                this.label = label;
            }
            public TableRecord(bool isSelected, string label, long parentID)
            {
                this.isSelected = isSelected;
                this.label = label;
                this.parentID = parentID;


            }

        }
        /// <summary>
        /// Sales-tax row whose displayed label carries the rate, so internalLabel keeps the bare
        /// name for database lookups.
        /// </summary>
        public class TableRecordForSalesTax
        {
            public bool isSelected;
            public string label = string.Empty;
            public string internalLabel = string.Empty;
            public long parentID;
            public bool isPreset;
            public TableRecordForSalesTax(bool isSelected, string label, string internalLabel)
            {
                this.isSelected = isSelected;
                this.label = label;
                this.internalLabel = internalLabel;
            }
            public TableRecordForSalesTax(bool isSelected, string label, long parentID)
            {
                this.isSelected = isSelected;
                this.label = label;
                this.parentID = parentID;


            }

        }
        /// <summary>
        /// Serves the classification outline. Top-level rows come from the records list, while
        /// children are queried from the database on every request. Every item given to the outline
        /// is an NSDictionary holding itemLabel, showOrNot and, for children only, parentId. A
        /// missing parentId is how the other methods recognise top-level items, because ValueForKey
        /// returns null for an absent key.
        /// </summary>
        public class ClassificationDataSource : NSOutlineViewDataSource
        {
            public IDataBaseController dataBase;
            private List<TableRecord> records = new List<TableRecord>();
            // Items handed to the outline view are kept here so they stay alive while it uses them.
            private List<NSObject> childItems = new List<NSObject>();

            /// <summary>
            /// Raised at the end of SetObjectValue, after the records have been rebuilt.
            /// </summary>
            public event EventHandler onSelectionChanged;
            public List<TableRecord> Records
            {
                get
                {
                    return records;
                }
            }
            /// <summary>
            /// Rebuilds the top-level rows from the database and skips categories with a null
            /// value; GetChild indexes this list by position, so the outline must be reloaded after
            /// every call.
            /// </summary>
            public void UpdateClassification()
            {
                records.Clear();
                foreach (var category in dataBase.DataBase.Categories(false).ToList())
                {
                    if (category.Value != null)
                    {
                        var record = new TableRecord(category.IsVisible, category.Value);
                        records.Add(record);
                    }

                }

            }

            public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
            {

                // A null item is the outline's root, whose children are the records list.
                if (item == null)
                {
                    return records.Count();
                }
                else
                {
                    // Non-root items are the dictionaries built by GetChild, and their label is
                    // used to query subcategories by name.
                    NSString itemLabel = (NSString)((NSDictionary)item).ValueForKey(new NSString("itemLabel"));
                    var subtaxes = dataBase.DataBase.SubCategories(itemLabel.ToString(), false).ToList();
                    // This count must match the filtered list that GetChild builds, since both
                    // skip null values. For example, values [Fuel, null, Parking] give a count of
                    // 2, and GetChild serves indexes 0 and 1 from [Fuel, Parking].
                    int count = 0;
                    foreach (var tax in subtaxes)
                    {
                        if(tax.Value != null)
                        {
                            count++;
                        }
                    }
                    return count;
                }
            }

            public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
            {
                if (item == null)
                {
                    // A new dictionary is built on every call and carries the label and checkbox
                    // state as they are at this moment.
                    NSDictionary product = new NSMutableDictionary();
                    product.SetValueForKey(new NSString(records[(int)childIndex].label), new NSString("itemLabel"));
                    product.SetValueForKey(new NSNumber(records[(int)childIndex].isSelected), new NSString("showOrNot"));
                    childItems.Add(product);
                    return product;
                }
                else
                {
                    NSString itemLabel = (NSString)((NSDictionary)item).ValueForKey(new NSString("itemLabel"));
                    // Children are not cached: the subcategory list is queried again by the
                    // parent's label and filtered as in GetChildrenCount, so that childIndex
                    // addresses the same rows.
                    IList<CategoryInfo> subtaxes = dataBase.DataBase.SubCategories(itemLabel.ToString(), false).ToList();
                    List<TableRecord> subrecords = new List<TableRecord>();
                    foreach (CategoryInfo subtax in subtaxes)
                    {
                        if(subtax.Value != null)
                    	{
                            TableRecord subrecord = new TableRecord(subtax.IsVisible, subtax.Value, subtax.ParentId);
                        	subrecords.Add(subrecord);
                    	}
                    }

                    NSDictionary tax = new NSMutableDictionary();
                    tax.SetValueForKey(new NSString(subrecords[(int)childIndex].label), new NSString("itemLabel"));
                    tax.SetValueForKey(new NSNumber(subrecords[(int)childIndex].isSelected), new NSString("showOrNot"));
                    // parentId is stored only in child dictionaries, which marks them as
                    // second-level items for SetObjectValue and ItemExpandable.
                    tax.SetValueForKey(new NSNumber(subrecords[(int)childIndex].parentID), new NSString("parentId"));
                    childItems.Add(tax);
                    return tax;
                }
            }
            public override void SetObjectValue(NSOutlineView outlineView, NSObject theObject, NSTableColumn tableColumn, NSObject item)
            {
                NSString itemLabel = (NSString)((NSDictionary)item).ValueForKey(new NSString("itemLabel"));
                NSNumber showOrNot = (NSNumber)((NSDictionary)item).ValueForKey(new NSString("showOrNot"));
                NSNumber parentId = (NSNumber)((NSDictionary)item).ValueForKey(new NSString("parentId"));
                string identifier = (NSString)tableColumn.Identifier;
                switch (identifier)
                {
                   

                    // Only the checkbox column writes to the database; other columns fall through
                    // to the rebuild and event below.
                    case "showOrNot":
                        // Top-level row: its new visibility is copied to every subcategory, so
                        // unchecking Auto hides Auto and all its children.
                        if (parentId == null)
                        {
                            var maintax = dataBase.DataBase.Categories(false).Where(x => x.Value == ((NSString)itemLabel).ToString()).FirstOrDefault();
                            if (maintax != null)
                            {
                                dataBase.DataBase.UpdateVisible(maintax, ((NSNumber)theObject).BoolValue);
                                // Subcategories are fetched here by the parent's id rather than by
                                // label, and without the null-value filter used for display.
                                var subtaxvalues = dataBase.DataBase.SubCategories(maintax.Id, false);
                                foreach (var subtax in subtaxvalues)
                                {
                                    dataBase.DataBase.UpdateVisible(subtax, ((NSNumber)theObject).BoolValue);
                                }
                            }
                        }
                        else
                        {
                            // Child row: it is looked up among its parent's subcategories by
                            // parent id and label.
                            var subtax = dataBase.DataBase.SubCategories(parentId.LongValue, false).Where(x => x.Value == ((NSString)itemLabel).ToString()).FirstOrDefault();
                            if (subtax != null)
                            {
                                dataBase.DataBase.UpdateVisible(subtax, ((NSNumber)theObject).BoolValue);
                                // Checking a child also makes its parent visible, so a visible
                                // subcategory does not sit under a hidden category; unchecking a
                                // child leaves the parent as it is.
                                if (((NSNumber)theObject).BoolValue)
                                {
                                    var maintax = dataBase.DataBase.Categories(false).Where(x => x.Id == parentId.Int64Value).FirstOrDefault();
                                    dataBase.DataBase.UpdateVisible(maintax, true);

                                }
                            }
                        }
                        break;
                }
                // The records are rebuilt before the event fires, so the reload it triggers reads
                // current data.
                UpdateClassification();
                onSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
            /// <summary>
            /// Answers from the values frozen into the item dictionary, not from the database; new
            /// values appear only after a reload makes GetChild build new dictionaries.
            /// </summary>
            public override NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
            {

                NSString itemLabel = (NSString)((NSDictionary)item).ValueForKey(new NSString("itemLabel"));
                NSNumber showOrNot = (NSNumber)((NSDictionary)item).ValueForKey(new NSString("showOrNot"));
                string identifier = (NSString)tableColumn.Identifier;
                switch (identifier)
                {
                    case "showOrNot":
                        {
                            return showOrNot;
                        }
                    case "itemLabel":
                        {
                            return itemLabel;
                        }
                    // Columns other than the checkbox and the label get no value.
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Only top-level items with at least one non-null subcategory can expand, which keeps
            /// the outline to two levels; child items carry parentId and always return false.
            /// </summary>
            public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
            {
                NSString itemLabel = (NSString)((NSDictionary)item).ValueForKey(new NSString("itemLabel"));
                NSNumber showOrNot = (NSNumber)((NSDictionary)item).ValueForKey(new NSString("showOrNot"));
                NSNumber parentId = (NSNumber)((NSDictionary)item).ValueForKey(new NSString("parentId"));
                if (parentId == null)
                {
                    if (dataBase.DataBase.SubCategories(itemLabel.ToString(), false).Where(x => x.Value != null).ToList().Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion

        #region class VendorViewDataSource
        /// <summary>
        /// Flat vendor list: rows are read from records by index, and a checkbox change updates
        /// both the in-memory record and the vendor's visibility in the database.
        /// </summary>
        public class VendorViewDataSource : NSTableViewDataSource
        {
            public IDataBaseController dataBase;
        	private List<TableRecord> records = new List<TableRecord>();
 
            public List<TableRecord> Records
            {
                get
                {
                    return records;
                }
            }
            /// <summary>
            /// Vendors with a null value are left out, so row indexes count only the vendors that
            /// are listed.
            /// </summary>
            public void UpdateVendor()
            {
                records.Clear();
                foreach (var vendor in dataBase.DataBase.Vendors(false).ToList())
                {
                    if (vendor.Value != null)
                    {
                        var record = new TableRecord(vendor.IsVisible, vendor.Value);
                        records.Add(record);
                    }
                }
            }

            public override nint GetRowCount(NSTableView tableView)
            {
                return records.Count();
            }
            public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                // ElementAt throws if row falls outside records, so the table must be reloaded
                // whenever the list is rebuilt.
                var record = records.ElementAt((int)row);
                string identifier = (NSString)tableColumn.Identifier;
                switch (identifier)
                {
                    case "showOrNot":
                        return new NSNumber(record.isSelected);
                    case "itemLabel":
                        return new NSString(record.label);
                }

                return null;
            }
            public override void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row)
            {
                var record = records.ElementAt((int)row);
                string identifier = (NSString)tableColumn.Identifier;
                switch (identifier)
                {
                    // The record changes even when no vendor with that label is found; if labels
                    // repeat, only the first database match is updated.
                    case "showOrNot":
                        record.isSelected = ((NSNumber)theObject).BoolValue;
                        var vendor = dataBase.DataBase.Vendors(false).Where(x => x.Value == record.label).FirstOrDefault();
                        if (vendor != null)
                        {
                            dataBase.DataBase.UpdateVisible(vendor, record.isSelected);
                        }
                        break;

                }
            }

        }
        #endregion

        #region class SalseTaxAccountsDataSource
        /// <summary>
        /// Follows the vendor list's pattern, except that rows show the rate next to the name.
        /// </summary>
        public class SalesTaxAccountsDataSource : NSTableViewDataSource
        {
            public IDataBaseController dataBase;
            private List<TableRecordForSalesTax> records = new List<TableRecordForSalesTax>();
			public List<TableRecordForSalesTax> Records
            {
                get
                {
                    return records;
                }
            }

            public void UpdateSalesTax()
            {
                records.Clear();
                foreach (var salestax in dataBase.DataBase.SaleTaxes(false).ToList())
                {
                    if (salestax.Name != null)
                    {
                        // A tax named State with Rate 8.25 is shown as "State (8.25%)", while
                        // internalLabel keeps "State".
                        var record = new TableRecordForSalesTax(salestax.IsVisible, (string)salestax.Name + " (" + (string)salestax.Rate.ToString() + "%)", (string)salestax.Name);
                        records.Add(record);
                    }
                }
            }

            public override nint GetRowCount(NSTableView tableView)
            {
                return records.Count();
            }
            public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                var record = records.ElementAt((int)row);
                string identifier = (NSString)tableColumn.Identifier;
                switch (identifier)
                {
                    case "showOrNot":
                        return new NSNumber(record.isSelected);
                    case "itemLabel":
                        return new NSString(record.label);
                }

                return null;
            }
            public override void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row)
            {
                var record = records.ElementAt((int)row);
                string identifier = (NSString)tableColumn.Identifier;
                switch (identifier)
                {
                    case "showOrNot":
                        record.isSelected = ((NSNumber)theObject).BoolValue;
                        // Looked up by the bare name, because the displayed label includes the
                        // rate.
                        var salestax = dataBase.DataBase.SaleTaxes(false).Where(x => x.Name == record.internalLabel).FirstOrDefault();
                        if (salestax != null)
                        {
                            dataBase.DataBase.UpdateVisible(salestax, record.isSelected);
                        }
                        break;

                }
            }

        }
        #endregion

        #region class PaymentAccountsDataSource
        /// <summary>
        /// Follows the vendor list's pattern: it loads non-null values, shows a checkbox and a
        /// label, and writes visibility back by label.
        /// </summary>
        public class PaymentAccountsDataSource : NSTableViewDataSource
        {
            public IDataBaseController dataBase;
            private List<TableRecord> records = new List<TableRecord>();
			public List<TableRecord> Records
            {
                get
                {
                    return records;
                }
            }

            public void UpdatepaymentAccounts()
            {
                records.Clear();
                foreach (var account in dataBase.DataBase.PaymentAccounts(false).ToList())
                {
                    if (account.Value != null)
                    {
                        var record = new TableRecord(account.IsVisible, (string)account.Value);
                        records.Add(record);
                    }
                }
            }

            public override nint GetRowCount(NSTableView tableView)
            {
                return records.Count();
            }
            public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                var record = records.ElementAt((int)row);
                string identifier = (NSString)tableColumn.Identifier;
                switch (identifier)
                {
                    case "showOrNot":
                        return new NSNumber(record.isSelected);
                    case "itemLabel":
                        return new NSString(record.label);
                }

                return null;
            }
            public override void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row)
            {
                var record = records.ElementAt((int)row);
                string identifier = (NSString)tableColumn.Identifier;
                switch (identifier)
                {
                    case "showOrNot":
                        record.isSelected = ((NSNumber)theObject).BoolValue;
                        // Takes the first account whose value equals the label; if none matches,
                        // only the in-memory record changes.
                        var account = dataBase.DataBase.PaymentAccounts(false).Where(x => x.Value == record.label).FirstOrDefault();
                        if (account != null)
                        {
                            dataBase.DataBase.UpdateVisible(account, record.isSelected);
                        }
                        break;

                }
            }

        }
        #endregion

        #region class PaymentMethodDataSource
        /// <summary>
        /// Payment methods add a preset flag: preset methods always display as visible, and their
        /// visibility is never written to the database.
        /// </summary>
        public class PaymentMethodDataSource : NSTableViewDataSource
        {
            public IDataBaseController dataBase;
            private List<TableRecord> records = new List<TableRecord>();
			public List<TableRecord> Records
            {
                get
                {
                    return records;
                }
            }

            public void UpdatepaymentMethod()
            {
                records.Clear();
                foreach (var method in dataBase.DataBase.PaymentMethods(false).ToList())
                {
                    if (method.Value != null)
                    {
                        TableRecord record = new TableRecord(method.IsVisible, (string)method.Value);
                        // Copied so that GetObjectValue can force preset rows to show as checked
                        // without querying the database.
                        record.isPreset = method.IsPreset;
                        records.Add(record);
                    }
                }
            }

            public override nint GetRowCount(NSTableView tableView)
            {
                return records.Count();
            }
            public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                var record = records.ElementAt((int)row);
                string identifier = (NSString)tableColumn.Identifier;
                switch (identifier)
                {
                    case "showOrNot":
                        {
                            // A preset row reads as checked whatever isSelected holds, so after it
                            // is unchecked it shows as checked again the next time the cell is
                            // drawn.
                            if (record.isPreset) { return new NSNumber(true); }
                            return new NSNumber(record.isSelected);
                        }
                    case "itemLabel":
                        return new NSString(record.label);
                }

                return null;
            }
            public override void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row)
            {
                var record = records.ElementAt((int)row);
                string identifier = (NSString)tableColumn.Identifier;
                switch (identifier)
                {
                    case "showOrNot":
                        // isSelected still changes for a preset row, but the display ignores it
                        // and the database write below is skipped.
                        record.isSelected = ((NSNumber)theObject).BoolValue;
                        var method = dataBase.DataBase.PaymentMethods(false).Where(x => x.Value == record.label).FirstOrDefault();
                        if (method != null && !method.IsPreset)
                        {
                            dataBase.DataBase.UpdateVisible(method, record.isSelected);
                        }
                        break;

                }
            }

        }
        #endregion
    }
}
