// Headless stand-in for Xamarin.Mac's AppKit.NSTableView, NSOutlineView, NSTableColumn and their data sources and
// delegates: the table asks its data source for rows and values and tells its delegate (and the C# events) about
// display, selection and clicks, as AppKit does; nothing is drawn. A table in a visible window "displays" its rows
// on the main loop after ReloadData (values asked, WillDisplayCell raised); Headless.ReadTable does it at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

// Events of the API that nothing raises headless.
#pragma warning disable CS0067

namespace AppKit
{
    public interface INSTableViewDataSource : INativeObject
    {
    }

    public interface INSTableViewDelegate : INativeObject
    {
    }

    public interface INSOutlineViewDataSource : INativeObject
    {
    }

    [Register("NSTableViewDataSource", false)]
    public class NSTableViewDataSource : NSObject, INSTableViewDataSource
    {
        public NSTableViewDataSource()
        {
        }

        [Export("numberOfRowsInTableView:")]
        public virtual nint GetRowCount(NSTableView tableView) => 0;

        [Export("tableView:objectValueForTableColumn:row:")]
        public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;

        [Export("tableView:setObjectValue:forTableColumn:row:")]
        public virtual void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row)
        {
        }
    }

    [Register("NSTableViewDelegate", false)]
    public class NSTableViewDelegate : NSObject, INSTableViewDelegate
    {
        [Export("tableView:willDisplayCell:forTableColumn:row:")]
        public virtual void WillDisplayCell(NSTableView tableView, NSObject cell, NSTableColumn tableColumn, nint row)
        {
        }

        [Export("tableViewSelectionDidChange:")]
        public virtual void SelectionDidChange(NSNotification notification)
        {
        }

        [Export("tableView:shouldSelectRow:")]
        public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;

        [Export("tableView:didClickTableColumn:")]
        public virtual void DidClickTableColumn(NSTableView tableView, NSTableColumn tableColumn)
        {
        }
    }

    [Register("NSOutlineViewDataSource", false)]
    public class NSOutlineViewDataSource : NSObject, INSOutlineViewDataSource
    {
        public NSOutlineViewDataSource()
        {
        }

        [Export("outlineView:numberOfChildrenOfItem:")]
        public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;

        [Export("outlineView:child:ofItem:")]
        public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;

        [Export("outlineView:isItemExpandable:")]
        public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;

        [Export("outlineView:objectValueForTableColumn:byItem:")]
        public virtual NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;

        [Export("outlineView:setObjectValue:forTableColumn:byItem:")]
        public virtual void SetObjectValue(NSOutlineView outlineView, NSObject theObject, NSTableColumn tableColumn, NSObject item)
        {
        }
    }

    public class NSTableViewCellEventArgs : EventArgs
    {
        public NSTableViewCellEventArgs(NSObject cell, NSTableColumn tableColumn, nint row)
        {
            Cell = cell;
            TableColumn = tableColumn;
            Row = row;
        }

        public NSObject Cell { get; }

        public NSTableColumn TableColumn { get; }

        public nint Row { get; }
    }

    public class NSTableViewTableEventArgs : EventArgs
    {
        public NSTableViewTableEventArgs(NSTableColumn tableColumn)
        {
            TableColumn = tableColumn;
        }

        public NSTableColumn TableColumn { get; }
    }

    [Register("NSTableColumn", true)]
    public partial class NSTableColumn : NSObject
    {
        NSTableHeaderCell headerCell = new NSTableHeaderCell();
        NSCell dataCell = new NSTextFieldCell();

        public NSTableColumn(string identifier)
        {
            Identifier = identifier;
        }

        protected NSTableColumn(IntPtr handle) : base(handle)
        {
        }

        public virtual string Identifier { get; set; }

        public virtual NSTableView TableView { get; internal set; }

        public virtual string Title
        {
            get => headerCell.StringValue;
            set => headerCell.StringValue = value;
        }

        public virtual NSTableHeaderCell HeaderCell
        {
            get => headerCell;
            set => headerCell = value ?? new NSTableHeaderCell();
        }

        public virtual NSCell DataCell
        {
            get => dataCell;
            set => dataCell = value ?? new NSTextFieldCell();
        }

        public virtual nfloat Width { get; set; } = 100;

        public virtual bool Hidden { get; set; }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "headerCell" && child is NSTableHeaderCell h)
            {
                headerCell = h;
            }
        }

        internal override void NibApply(XElement e)
        {
            Identifier = NibAttr(e, "identifier") ?? Identifier;
            var title = NibAttr(e, "title");
            if (title != null)
            {
                Title = title;
            }
        }

        public override string Description => $"<NSTableColumn: {Identifier}>";
    }

    [Register("NSTableView", true)]
    public partial class NSTableView : NSControl
    {
        readonly List<NSTableColumn> columns = new List<NSTableColumn>();
        readonly SortedSet<nint> selection = new SortedSet<nint>();
        NSObject dataSource;
        NSObject tableDelegate;
        nint rowCount = -1;
        bool displayPosted;

        protected NSTableView(IntPtr handle) : base(handle)
        {
        }

        public event EventHandler SelectionDidChange;

        public event EventHandler DoubleClick;

        public event EventHandler<NSTableViewCellEventArgs> WillDisplayCell;

        public event EventHandler<NSTableViewTableEventArgs> DidClickTableColumn;

        public virtual INSTableViewDataSource DataSource
        {
            get => dataSource as INSTableViewDataSource;
            set => WeakDataSource = value as NSObject;
        }

        public virtual NSObject WeakDataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                rowCount = -1;
            }
        }

        public virtual NSObject WeakDelegate
        {
            get => tableDelegate;
            set => tableDelegate = value;
        }

        public virtual bool AllowsMultipleSelection { get; set; }

        public virtual bool AllowsColumnSelection { get; set; }

        public virtual Selector DoubleAction { get; set; }

        public virtual nint ClickedRow { get; private set; } = -1;

        public virtual nint ClickedColumn { get; private set; } = -1;

        public virtual nint EditedRow { get; private set; } = -1;

        public virtual nint EditedColumn { get; private set; } = -1;

        public virtual NSTableColumn[] TableColumns() => columns.ToArray();

        public virtual nint ColumnCount => columns.Count;

        /// <summary>Rows as the data source gives them (asked again after ReloadData).</summary>
        public virtual nint RowCount
        {
            get
            {
                if (rowCount < 0)
                {
                    rowCount = AskRowCount();
                }
                return rowCount;
            }
        }

        internal virtual nint AskRowCount()
        {
            if (dataSource == null)
            {
                return 0;
            }
            var r = Messaging.Send(dataSource, "numberOfRowsInTableView:", this);
            return r is nint n ? n : r is int i ? i : 0;
        }

        public virtual nint SelectedRow => selection.Count == 0 ? -1 : selection.Min;

        public virtual nint SelectedRowCount => selection.Count;

        public virtual NSIndexSet SelectedRows
        {
            get
            {
                var s = new NSMutableIndexSet();
                foreach (var r in selection)
                {
                    s.Add((nuint)(long)r);
                }
                return s;
            }
        }

        public virtual nint SelectedColumn { get; private set; } = -1;

        public virtual void AddColumn(NSTableColumn tableColumn)
        {
            columns.Add(tableColumn);
            tableColumn.TableView = this;
        }

        public virtual void RemoveColumn(NSTableColumn tableColumn)
        {
            if (columns.Remove(tableColumn))
            {
                tableColumn.TableView = null;
                if (SelectedColumn >= columns.Count)
                {
                    SelectedColumn = -1;
                }
            }
        }

        public virtual NSTableColumn FindTableColumn(NSString identifier) => columns.FirstOrDefault(c => c.Identifier == identifier?.ToString());

        /// <summary>Asks the data source again; rows past the end leave the selection.</summary>
        public virtual void ReloadData()
        {
            rowCount = AskRowCount();
            var gone = selection.Where(r => r >= rowCount).ToList();
            foreach (var r in gone)
            {
                selection.Remove(r);
            }
            if (gone.Count > 0)
            {
                NotifySelectionChanged();
            }
            PostDisplay();
        }

        void PostDisplay()
        {
            if (displayPosted || Window == null || !Window.IsVisible)
            {
                return;
            }
            displayPosted = true;
            MainLoop.Post(() =>
            {
                displayPosted = false;
                if (Window != null && Window.IsVisible && !IsHiddenOrHasHiddenAncestor)
                {
                    DisplayRows();
                }
            });
        }

        /// <summary>What drawing the rows asks: each visible column's value per row, then WillDisplayCell.</summary>
        internal List<string[]> DisplayRows()
        {
            var rows = new List<string[]>();
            var shown = columns.Where(c => !c.Hidden).ToList();
            for (nint row = 0; row < RowCount; row++)
            {
                rows.Add(shown.Select(c => DisplayCell(c, row)).ToArray());
            }
            return rows;
        }

        string DisplayCell(NSTableColumn column, nint row)
        {
            var value = GetValue(column, row);
            // Each row gets a new cell that copies only the Font and Formatter of the column's
            // data cell. Whatever WillDisplayCell or the delegate sets on that cell is therefore
            // lost after the row. A cell-based AppKit table passes the column's own data cell for
            // every row, so such settings carry over to later rows until they are set again.
            var cell = column.DataCell is NSTextFieldCell ? new NSTextFieldCell() : (NSCell)new NSCell();
            cell.Font = column.DataCell.Font;
            cell.Formatter = column.DataCell.Formatter;
            cell.ObjectValue = value;
            cell.ControlView = this;
            WillDisplayCell?.Invoke(this, new NSTableViewCellEventArgs(cell, column, row));
            Messaging.Send(tableDelegate, "tableView:willDisplayCell:forTableColumn:row:", this, cell, column, row);
            return cell.StringValue;
        }

        internal virtual NSObject GetValue(NSTableColumn column, nint row)
        {
            return Messaging.Send(dataSource, "tableView:objectValueForTableColumn:row:", this, column, row) as NSObject;
        }

        internal virtual void SetValue(NSObject value, NSTableColumn column, nint row)
        {
            Messaging.Send(dataSource, "tableView:setObjectValue:forTableColumn:row:", this, value, column, row);
        }

        bool MaySelect(nint row)
        {
            if (tableDelegate == null || !Messaging.Responds(tableDelegate, "tableView:shouldSelectRow:"))
            {
                return true;
            }
            return (bool)Messaging.Send(tableDelegate, "tableView:shouldSelectRow:", this, row);
        }

        void NotifySelectionChanged()
        {
            SelectionDidChange?.Invoke(this, EventArgs.Empty);
            Messaging.Send(tableDelegate, "tableViewSelectionDidChange:", NSNotification.FromName("NSTableViewSelectionDidChangeNotification", this));
        }

        public virtual void SelectRow(nint row, bool byExtendingSelection) => SelectRows(NSIndexSet.FromIndex(row), byExtendingSelection);

        /// <summary>Selects the rows (as AppKit, a change in code also tells the delegate and SelectionDidChange).</summary>
        public virtual void SelectRows(NSIndexSet indexes, bool byExtendingSelection)
        {
            var before = selection.ToList();
            if (!byExtendingSelection)
            {
                selection.Clear();
            }
            foreach (var i in indexes)
            {
                var r = (nint)(long)i;
                if (r >= 0 && r < RowCount)
                {
                    if (!AllowsMultipleSelection)
                    {
                        selection.Clear();
                    }
                    selection.Add(r);
                }
            }
            if (!before.SequenceEqual(selection))
            {
                NotifySelectionChanged();
            }
        }

        /// <summary>A person clicks a row (and column): the row is selected, then the action; a double click also
        /// raises DoubleClick and sends the double action.</summary>
        internal void UserClick(nint row, nint column, bool doubleClick)
        {
            ClickedRow = row;
            ClickedColumn = column;
            if (row >= 0 && row < RowCount && MaySelect(row) && !(selection.Count == 1 && selection.Contains(row)))
            {
                selection.Clear();
                selection.Add(row);
                NotifySelectionChanged();
            }
            SendAction(Action, Target);
            if (doubleClick)
            {
                DoubleClick?.Invoke(this, EventArgs.Empty);
                if (DoubleAction != null)
                {
                    NSApplication.SharedApplication.SendAction(DoubleAction, Target, this);
                }
            }
            ClickedRow = -1;
            ClickedColumn = -1;
        }

        /// <summary>A person clicks a column's header.</summary>
        internal void UserClickHeader(NSTableColumn column)
        {
            if (AllowsColumnSelection)
            {
                // As in AppKit, a click on the header of a table that allows column selection selects that column.
                SelectedColumn = columns.IndexOf(column);
            }
            DidClickTableColumn?.Invoke(this, new NSTableViewTableEventArgs(column));
            Messaging.Send(tableDelegate, "tableView:didClickTableColumn:", this, column);
        }

        /// <summary>A person edits a cell: the data source gets the new value.</summary>
        internal void UserEdit(nint row, NSTableColumn column, NSObject value)
        {
            EditedRow = row;
            EditedColumn = columns.IndexOf(column);
            SetValue(value, column, row);
            EditedRow = -1;
            EditedColumn = -1;
            PostDisplay();
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (container == "tableColumns" && child is NSTableColumn c)
            {
                AddColumn(c);
            }
            else
            {
                base.NibAttach(key, container, child);
            }
        }

        internal override bool NibSetOutlet(string property, NSObject destination)
        {
            switch (property)
            {
                case "delegate":
                    WeakDelegate = destination;
                    return true;
            }
            return base.NibSetOutlet(property, destination);
        }

        internal override void NibApply(XElement e)
        {
            base.NibApply(e);
            AllowsMultipleSelection = NibYes(e, "allowsMultipleSelection");
            AllowsColumnSelection = NibYes(e, "allowsColumnSelection");
        }

        internal override void NibConnectAction(NSObject target, Selector action)
        {
            Target = target;
            Action = action;
        }
    }

    [Register("NSOutlineView", true)]
    public partial class NSOutlineView : NSTableView
    {
        readonly HashSet<NSObject> expanded = new HashSet<NSObject>();
        List<(NSObject item, int level)> rows;

        protected NSOutlineView(IntPtr handle) : base(handle)
        {
        }

        public new virtual INSOutlineViewDataSource DataSource
        {
            get => WeakDataSource as INSOutlineViewDataSource;
            set => WeakDataSource = value as NSObject;
        }

        public override NSObject WeakDataSource
        {
            get => base.WeakDataSource;
            set
            {
                base.WeakDataSource = value;
                rows = null;
            }
        }

        List<(NSObject item, int level)> Rows
        {
            get
            {
                if (rows == null)
                {
                    rows = new List<(NSObject, int)>();
                    AddChildren(null, 0);
                }
                return rows;
            }
        }

        void AddChildren(NSObject parent, int level)
        {
            var ds = WeakDataSource;
            if (ds == null)
            {
                return;
            }
            var countObj = Messaging.Send(ds, "outlineView:numberOfChildrenOfItem:", this, parent);
            var count = countObj is nint n ? (long)n : 0;
            for (nint i = 0; i < count; i++)
            {
                var child = Messaging.Send(ds, "outlineView:child:ofItem:", this, i, parent) as NSObject;
                rows.Add((child, level));
                if (child != null && expanded.Contains(child) && IsExpandable(child))
                {
                    AddChildren(child, level + 1);
                }
            }
        }

        bool IsExpandable(NSObject item)
        {
            var r = Messaging.Send(WeakDataSource, "outlineView:isItemExpandable:", this, item);
            return r is bool b && b;
        }

        internal override nint AskRowCount()
        {
            rows = null;
            return Rows.Count;
        }

        public virtual NSObject ItemAtRow(nint row) => row >= 0 && row < Rows.Count ? Rows[(int)row].item : null;

        internal override NSObject GetValue(NSTableColumn column, nint row)
        {
            return Messaging.Send(WeakDataSource, "outlineView:objectValueForTableColumn:byItem:", this, column, ItemAtRow(row)) as NSObject;
        }

        internal override void SetValue(NSObject value, NSTableColumn column, nint row)
        {
            Messaging.Send(WeakDataSource, "outlineView:setObjectValue:forTableColumn:byItem:", this, value, column, ItemAtRow(row));
        }
    }
}
