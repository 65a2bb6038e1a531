using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using ScanManagerReceipt.ReceiptTable;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Display columns pane of the settings dialog (nib ManageColumnSettingView): one row per
    /// receipt table column with a visibility checkbox; Up and Down move the selected row.
    /// SaveSettings writes the order and visibility back to the tableColumns user default, keeping
    /// the saved widths; a checkbox left as it was keeps what another pane (the currency) saved
    /// meanwhile.
    /// </summary>
    [Register("ManageColumnSettingViewController")]
    public class ManageColumnSettingViewController : NSViewController
    {
        TableViewDataSource dataSource;
        Dictionary<string, bool> shownAtLoad;

        public ManageColumnSettingViewController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public ManageColumnSettingViewController(NSCoder coder) : base(coder)
        {
        }

        public ManageColumnSettingViewController() : base("ManageColumnSettingView", NSBundle.MainBundle)
        {
        }

        public new ManageColumnSettingView View
        {
            get { return (ManageColumnSettingView)base.View; }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            if (titleLabel != null)
            {
                titleLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MANAGE_DISPLAY_COLUMS", "");
            }
            dataSource = new TableViewDataSource();
            shownAtLoad = dataSource.Records.ToDictionary(r => r.identifier, r => r.isSelected);
            columnTableView.DataSource = dataSource;
            columnTableView.ReloadData();
        }

        /// <summary>
        /// Does nothing until the pane has been loaded.
        /// </summary>
        public void SaveSettings()
        {
            if (dataSource == null)
            {
                return;
            }
            var saved = ReceiptTableUtility.LoadColumnSettings().ToDictionary(c => c.Identifier);
            var settings = new List<ReceiptTableColumnItem>();
            int order = 0;
            foreach (var record in dataSource.Records)
            {
                var item = saved[record.identifier];
                var isVisible = record.isSelected != shownAtLoad[record.identifier] ? record.isSelected : item.IsVisible;
                settings.Add(new ReceiptTableColumnItem() { Identifier = record.identifier, IsVisible = isVisible, Order = order++, Width = item.Width });
            }
            ReceiptTableUtility.SaveSettings(settings);
        }

        [Outlet]
        NSTextField titleLabel { get; set; }

        [Outlet]
        NSTableView columnTableView { get; set; }

        [Action("upButtonTapped:")]
        void upButtonTapped(NSObject sender)
        {
            var row = (int)columnTableView.SelectedRow;
            if (dataSource != null && dataSource.ToUpper(row))
            {
                columnTableView.ReloadData();
                columnTableView.SelectRow(row - 1, false);
            }
        }

        [Action("downButtonTapped:")]
        void downButtonTapped(NSObject sender)
        {
            var row = (int)columnTableView.SelectedRow;
            if (row >= 0 && dataSource != null && dataSource.ToLower(row))
            {
                columnTableView.ReloadData();
                columnTableView.SelectRow(row + 1, false);
            }
        }
    }
}
