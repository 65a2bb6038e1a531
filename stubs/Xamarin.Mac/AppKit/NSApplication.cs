// Headless stand-in for Xamarin.Mac's AppKit.NSApplication: Main reads Resources/Info.plist, loads the main
// storyboard (app delegate, menu, initial window), calls DidFinishLaunching and runs the one main-thread loop until
// Terminate. Modal runs pump the same loop until StopModal[WithCode].
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSApplicationTerminateReply : ulong
    {
        Cancel = 0,
        Now = 1,
    }

    /// <summary>Codes a modal run or sheet ends with.</summary>
    public enum NSModalResponse : long
    {
        Stop = -1000,
        Abort = -1001,
    }

    [Register("NSApplicationDelegate", false)]
    public class NSApplicationDelegate : NSObject
    {
        public NSApplicationDelegate()
        {
        }

        [Export("applicationWillFinishLaunching:")]
        public virtual void WillFinishLaunching(NSNotification notification)
        {
        }

        [Export("applicationDidFinishLaunching:")]
        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        [Export("applicationWillTerminate:")]
        public virtual void WillTerminate(NSNotification notification)
        {
        }

        [Export("applicationShouldTerminate:")]
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;

        [Export("applicationShouldTerminateAfterLastWindowClosed:")]
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
    }

    [Register("NSApplication", true)]
    public partial class NSApplication : NSResponder
    {
        public const string WillTerminateNotification = "NSApplicationWillTerminateNotification";
        public const string DidFinishLaunchingNotification = "NSApplicationDidFinishLaunchingNotification";

        static NSApplication shared;
        static readonly object sync = new object();

        /// <summary>AppKit checks that UI calls come from the main thread; the stand-in does not check.</summary>
        public static bool CheckForIllegalCrossThreadCalls = true;

        readonly List<ModalSession> modalSessions = new List<ModalSession>();
        bool terminated;

        sealed class ModalSession
        {
            public NSWindow Window;
            public nint? Code;
        }

        NSApplication()
        {
        }

        public static NSApplication SharedApplication
        {
            get
            {
                lock (sync)
                {
                    return shared ?? (shared = new NSApplication());
                }
            }
        }

        public static void Init()
        {
            _ = SharedApplication;
        }

        public virtual NSApplicationDelegate Delegate { get; set; }

        public virtual NSMenu MainMenu { get; set; }

        public virtual bool Active { get; private set; }

        public virtual NSWindow KeyWindow => NSWindow.VisibleWindows.LastOrDefault(w => w.AttachedSheet == null && w.CanBecomeKeyWindow) ?? NSWindow.VisibleWindows.LastOrDefault();

        /// <summary>
        /// The main window: the last one shown that can be main (not a sheet, not a panel, not in a modal run); a
        /// sheet on it or a dialog over it is the key window instead.
        /// </summary>
        public virtual NSWindow MainWindow
        {
            get
            {
                lock (modalSessions)
                {
                    return NSWindow.VisibleWindows.LastOrDefault(w => w.SheetParent == null && w.CanBecomeMainWindow && !modalSessions.Any(s => s.Window == w))
                        ?? KeyWindow;
                }
            }
        }

        public virtual NSWindow ModalWindow
        {
            get
            {
                lock (modalSessions)
                {
                    return modalSessions.LastOrDefault()?.Window;
                }
            }
        }

        /// <summary>Reads Info.plist, loads the main storyboard, finishes launching and runs the loop until Terminate.</summary>
        /// <remarks>
        /// When the process is kept (Headless.ExitOnTerminate false), Main may run again: it starts with no window on
        /// screen and reads the user defaults again (HOME may have changed).
        /// </remarks>
        public static void Main(string[] args)
        {
            // A Mac process always has a region: where the locale names none (LANG=C), it is en_US.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.Length == 0)
            {
                System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            }
            MainLoop.Attach();
            var app = SharedApplication;
            app.terminated = false;
            NSWindow.VisibleWindows.Clear();
            NSUserDefaults.ResetStandardUserDefaults();
            var info = NSBundle.MainBundle.InfoDictionary;
            var storyboardName = info["NSMainStoryboardFile"]?.ToString();
            var nibName = info["NSMainNibFile"]?.ToString();
            NSStoryboard storyboard = null;
            if (!string.IsNullOrEmpty(storyboardName))
            {
                storyboard = NSStoryboard.FromName(storyboardName, NSBundle.MainBundle);
                storyboard?.LoadApplicationScene();
            }
            else if (!string.IsNullOrEmpty(nibName))
            {
                NibLoader.LoadNib(nibName, app);
            }
            MainLoop.Post(() =>
            {
                app.Delegate?.WillFinishLaunching(NSNotification.FromName("NSApplicationWillFinishLaunchingNotification", app));
                if (storyboard != null && !app.terminated)
                {
                    var initial = storyboard.InstantiateInitialController();
                    (initial as NSWindowController)?.ShowWindow(app);
                }
                app.Active = true;
                if (!app.terminated)
                {
                    app.Delegate?.DidFinishLaunching(NSNotification.FromName(DidFinishLaunchingNotification, app));
                    NSNotificationCenter.DefaultCenter.PostNotificationName(DidFinishLaunchingNotification, app);
                }
            });
            try
            {
                MainLoop.RunUntil(() => app.terminated);
            }
            finally
            {
                MainLoop.Detach();
            }
        }

        public virtual void Terminate(NSObject sender)
        {
            if (terminated)
            {
                return;
            }
            var reply = Delegate?.ApplicationShouldTerminate(this) ?? NSApplicationTerminateReply.Now;
            if (reply == NSApplicationTerminateReply.Cancel)
            {
                return;
            }
            var n = NSNotification.FromName(WillTerminateNotification, this);
            Delegate?.WillTerminate(n);
            NSNotificationCenter.DefaultCenter.PostNotification(n);
            terminated = true;
            lock (modalSessions)
            {
                foreach (var s in modalSessions)
                {
                    s.Code = s.Code ?? (nint)(long)NSModalResponse.Abort;
                }
            }
            if (Headless.ExitOnTerminate)
            {
                Console.Out.Flush();
                Console.Error.Flush();
                Environment.Exit(0);
            }
        }

        /// <summary>Called when a window closes: quits if the delegate asks for it and no window is left.</summary>
        internal void WindowClosed(NSWindow window)
        {
            if (!terminated && NSWindow.VisibleWindows.Count == 0 && Delegate != null && Delegate.ApplicationShouldTerminateAfterLastWindowClosed(this))
            {
                MainLoop.Post(() => Terminate(this));
            }
        }

        public virtual void ActivateIgnoringOtherApps(bool flag)
        {
            Active = true;
        }

        /// <summary>Shows the window and runs the loop until StopModal or StopModalWithCode.</summary>
        public virtual nint RunModalForWindow(NSWindow theWindow)
        {
            var session = new ModalSession { Window = theWindow };
            lock (modalSessions)
            {
                modalSessions.Add(session);
            }
            theWindow?.Show("modal");
            Headless.RaiseModalStarted(theWindow);
            try
            {
                MainLoop.RunUntil(() => session.Code.HasValue);
            }
            finally
            {
                lock (modalSessions)
                {
                    modalSessions.Remove(session);
                }
            }
            return session.Code.Value;
        }

        ModalSession Innermost()
        {
            lock (modalSessions)
            {
                return modalSessions.LastOrDefault(s => !s.Code.HasValue);
            }
        }

        public virtual void StopModal()
        {
            StopModalWithCode((nint)(long)NSModalResponse.Stop);
        }

        public virtual void StopModalWithCode(nint returnCode)
        {
            var s = Innermost();
            if (s != null)
            {
                s.Code = returnCode;
            }
        }

        /// <summary>
        /// Sends the action: to the target when given, else up the responder chain of the key window (its first
        /// responder and views, their view controllers, the window, its delegate and controller), then the application
        /// and its delegate. True when some object handled it.
        /// </summary>
        public virtual bool SendAction(Selector theAction, NSObject theTarget, NSObject sender)
        {
            if (theAction == null)
            {
                return false;
            }
            var target = TargetForAction(theAction, theTarget, sender);
            if (target == null)
            {
                return false;
            }
            Messaging.Send(target, theAction.Name, sender);
            return true;
        }

        public virtual NSObject TargetForAction(Selector theAction, NSObject theTarget, NSObject sender)
        {
            if (theTarget != null)
            {
                return Messaging.Responds(theTarget, theAction.Name) ? theTarget : null;
            }
            foreach (var candidate in ResponderChain(sender))
            {
                if (Messaging.Responds(candidate, theAction.Name))
                {
                    return candidate;
                }
            }
            return null;
        }

        IEnumerable<NSObject> ResponderChain(NSObject sender)
        {
            var windows = new List<NSWindow>();
            var senderWindow = (sender as NSView)?.Window;
            if (senderWindow != null)
            {
                windows.Add(senderWindow);
            }
            var key = KeyWindow;
            if (key != null && !windows.Contains(key))
            {
                windows.Add(key);
            }
            foreach (var w in windows)
            {
                for (NSResponder r = w.FirstResponder as NSView ?? (sender as NSView) ?? w.ContentView; r != null && r != w; r = r.NextResponder)
                {
                    yield return r;
                }
                yield return w;
                if (w.Delegate != null)
                {
                    yield return w.Delegate;
                }
                if (w.WindowController != null)
                {
                    yield return w.WindowController;
                }
            }
            yield return this;
            if (Delegate != null)
            {
                yield return Delegate;
            }
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "mainMenu" && child is NSMenu m)
            {
                MainMenu = m;
            }
        }
    }
}
