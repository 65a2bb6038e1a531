// Headless stand-in only (no AppKit counterpart): what a person would do at the screen. Tests and tries fill the
// answer queues before the code asks; a modal run raises an event so a test can act on it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace AppKit
{
    /// <summary>One answer for NSAlert.RunModal: the button (1000 first, 1001 second...) and the suppression box.</summary>
    public sealed class AlertAnswer
    {
        public AlertAnswer(nint button, bool suppress = false)
        {
            Button = button;
            Suppress = suppress;
        }

        public nint Button { get; }

        public bool Suppress { get; }
    }

    public static class Headless
    {
        /// <summary>Terminate ends the process with exit code 0 (true) or only stops NSApplication.Main (false, in tests).</summary>
        public static bool ExitOnTerminate { get; set; } = true;

        /// <summary>Answers for NSAlert.RunModal, taken in order; an alert with none left returns its first button (1000).</summary>
        public static readonly ConcurrentQueue<AlertAnswer> AlertAnswers = new ConcurrentQueue<AlertAnswer>();

        /// <summary>Alerts run so far (their MessageText, InformativeText and buttons can be read).</summary>
        public static readonly List<NSAlert> ShownAlerts = new List<NSAlert>();

        /// <summary>Answers for NSOpenPanel.RunModal: the chosen paths; null or empty cancels. None left: cancel.</summary>
        public static readonly ConcurrentQueue<string[]> OpenPanelAnswers = new ConcurrentQueue<string[]>();

        /// <summary>Answers for NSSavePanel.RunModal: the chosen path; null cancels. None left: cancel.</summary>
        public static readonly ConcurrentQueue<string> SavePanelAnswers = new ConcurrentQueue<string>();

        /// <summary>URLs handed to NSWorkspace.OpenUrl (nothing is fetched).</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>A modal run started for the window; the handler may end it (StopModalWithCode) or post work.</summary>
        public static event Action<NSWindow> ModalStarted;

        internal static void RaiseModalStarted(NSWindow w) => ModalStarted?.Invoke(w);

        /// <summary>
        /// A person clicks: a control (disabled or hidden ones ignore it; checkboxes and radios change state), a menu
        /// item (its action), a cell of a matrix, or a table row (with the column, optionally a double click).
        /// </summary>
        public static void Click(Foundation.NSObject target)
        {
            switch (target)
            {
                case NSMenuItem item:
                    item.PerformAction();
                    break;
                case NSControl control:
                    control.PerformClick(null);
                    break;
            }
        }

        public static void Click(NSMatrix matrix, NSCell cell) => matrix.UserClick(cell);

        /// <summary>A person right-clicks the view: its context menu (the view's menu) pops up and is returned, for Click on an item.</summary>
        public static NSMenu RightClick(NSView view)
        {
            view.Menu?.PopUpMenu(null, CoreGraphics.CGPoint.Empty, view);
            return view.Menu;
        }

        public static void Click(NSTableView table, nint row, nint column = -1, bool doubleClick = false) => table.UserClick(row, column, doubleClick);

        public static void ClickHeader(NSTableView table, NSTableColumn column) => table.UserClickHeader(column);

        /// <summary>
        /// A person types into a text field or text view: begin editing, the new text with its change notice
        /// (controlTextDidChange:/textDidChange:, Changed), and when <paramref name="endEditing"/> the end notice and
        /// the field's action.
        /// </summary>
        public static void TypeText(NSView field, string text, bool endEditing = true)
        {
            switch (field)
            {
                case NSTextField tf:
                    tf.UserBeginEditing();
                    tf.UserChangeText(text);
                    if (endEditing)
                    {
                        tf.UserEndEditing();
                    }
                    break;
                case NSTextView tv:
                    tv.UserBeginEditing();
                    tv.UserChangeText(text);
                    if (endEditing)
                    {
                        tv.UserEndEditing();
                    }
                    break;
                default:
                    throw new ArgumentException("not a text field or text view: " + field?.GetType().Name);
            }
        }

        /// <summary>
        /// A person picks an item: of a pop-up button (then its action), of a combo box (it opens, the item is
        /// selected and its selection notice sent).
        /// </summary>
        public static void Select(NSControl control, nint index)
        {
            switch (control)
            {
                case NSPopUpButton popup:
                    popup.UserSelect(index);
                    break;
                case NSComboBox combo:
                    combo.UserPopUp();
                    combo.SelectItem(index);
                    combo.UserDismiss();
                    break;
                default:
                    throw new ArgumentException("not a pop-up button or combo box: " + control?.GetType().Name);
            }
        }

        /// <summary>A person edits a table cell: the data source gets the value.</summary>
        public static void EditCell(NSTableView table, nint row, NSTableColumn column, Foundation.NSObject value) => table.UserEdit(row, column, value);

        /// <summary>The table's rows as drawing would show them (the data source and WillDisplayCell asked now).</summary>
        public static List<string[]> ReadTable(NSTableView table) => table.DisplayRows();

        /// <summary>Runs the main loop on this thread until the condition holds or the time is up; false on time-out.</summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            ObjCRuntime.MainLoop.RunUntil(() => condition() || DateTime.UtcNow > end);
            return condition();
        }

        /// <summary>Forgets queued answers, recorded alerts and URLs, and the event handlers.</summary>
        public static void Reset()
        {
            while (AlertAnswers.TryDequeue(out _))
            {
            }
            while (OpenPanelAnswers.TryDequeue(out _))
            {
            }
            while (SavePanelAnswers.TryDequeue(out _))
            {
            }
            lock (ShownAlerts)
            {
                ShownAlerts.Clear();
            }
            lock (OpenedUrls)
            {
                OpenedUrls.Clear();
            }
            ModalStarted = null;
        }
    }
}
