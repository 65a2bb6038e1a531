// Headless stand-in only (no AppKit counterpart): what a person would do at the screen. Tests and tries fill the
// answer queues before the code asks; windows, modal runs and sheets raise events so a test can act on them.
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

        /// <summary>A window was put on screen (any kind).</summary>
        public static event Action<NSWindow> WindowShown;

        /// <summary>A modal run started for the window; the handler may end it (StopModalWithCode) or post work.</summary>
        public static event Action<NSWindow> ModalStarted;

        /// <summary>A sheet was attached to a window.</summary>
        public static event Action<NSWindow> SheetBegun;

        /// <summary>A menu was popped up (NSMenu.PopUpMenu); the handler may perform one of its items.</summary>
        public static event Action<NSMenu> MenuPoppedUp;

        internal static void RaiseMenuPoppedUp(NSMenu m) => MenuPoppedUp?.Invoke(m);

        internal static void RaiseWindowShown(NSWindow w) => WindowShown?.Invoke(w);

        internal static void RaiseModalStarted(NSWindow w) => ModalStarted?.Invoke(w);

        internal static void RaiseSheetBegun(NSWindow w) => SheetBegun?.Invoke(w);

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
            WindowShown = null;
            ModalStarted = null;
            SheetBegun = null;
            MenuPoppedUp = null;
        }
    }
}
