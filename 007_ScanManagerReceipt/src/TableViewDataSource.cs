/*
 * Table data source for the column-settings list. It builds one TableRecord per saved column
 * setting in stored Order and serves a checkbox column "showOrNot" and a label column "itemLabel".
 * Checkbox edits are written back into the record, and callers can move a row up or down by one.
 * All changes stay in Records, and this class never saves them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using ReceiptDB;

using static ScanManagerReceipt.ReceiptTable.ReceiptTableUtility;
using TableRecord = ScanManagerReceipt.ApplicationSetting.QuickenViewController.TableRecord;

namespace ScanManagerReceipt
{
    public class TableViewDataSource : NSTableViewDataSource
    {
        public List<TableRecord> Records => records;
        List<TableRecord> records = new List<TableRecord>();

        public TableViewDataSource()
        {
            var orderedDataSource = LoadColumnSettings().OrderBy(item => item.Order);
            foreach (var item in orderedDataSource)
            {
                // Visibility comes from the saved setting, and the label comes from the header
                // name looked up for the column identifier.
                var record = new TableRecord(item.IsVisible, ReceiptDataUtility.GetHeaderName(item.Identifier, true));
                record.identifier = item.Identifier;
                records.Add(record);
            }
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return records.Count();
        }

        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            TableRecord record = records.ElementAt((int)row);
            string tableIdentifier = tableColumn.Identifier;

            switch (tableIdentifier)
            {
                case "showOrNot":
                    return new NSNumber(record.isSelected == true);
                case "itemLabel":
                    return new NSString(record.label);
                default:
                    break;
            }

            // Any other column identifier gets null, which shows an empty cell.
            return null;
        }

        public override void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row)
        {
            TableRecord record = records.ElementAt((int)row);
            string tableIdentifier = tableColumn.Identifier;

            switch (tableIdentifier)
            {
                case "showOrNot":
                    // Only the checkbox column is editable, and edits to any other column are
                    // ignored.
                    record.isSelected = ((NSNumber)theObject).BoolValue;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Moves a row up one place; for example, row 2 in [A,B,C] gives [A,C,B]. Row 0 or below
        /// returns false, and a row past the end makes ElementAt throw, which is caught and returns
        /// false. The table is not reloaded here.
        /// </summary>
        public bool ToUpper(int row)
        {
            if (row <= 0) return false;

            try
            {
                var record = records.ElementAt(row);
                if (records != null)
                {
                    records.RemoveAt(row);
                    records.Insert(row - 1, record);
                }
                return true;
            }
            catch(Exception e)
            {
            }
            return false;
        }

        public bool ToLower(int row)
        {
            // The last row or beyond returns false. A negative row makes ElementAt throw and
            // returns false. For example, row 0 in [A,B,C] gives [B,A,C].
            if (row >= records.Count() - 1) return false;

            try
            {
                var record = records.ElementAt(row);
                if (record != null)
                {
                    records.RemoveAt(row);
                    records.Insert(row + 1, record);
                }
                return true;
            }
            catch(Exception e)
            {
                
            }
            return false;
        }
    }
}
