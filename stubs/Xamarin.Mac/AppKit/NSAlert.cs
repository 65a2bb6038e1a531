// Headless stand-in for Xamarin.Mac's AppKit.NSAlert, NSSavePanel, NSOpenPanel and NSWorkspace: nobody sits at the
// screen, so alerts and panels take their answers from the queues in Headless (an unanswered alert returns its first
// button, an unanswered panel cancels); each one prints a line to stderr. NSWorkspace.OpenUrl records the URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit
{
    public enum NSAlertStyle : ulong
    {
        Warning = 0,
    }

    public enum NSAlertButtonReturn : long
    {
        First = 1000,
        Second = 1001,
    }

    [Register("NSAlert", true)]
    public class NSAlert : NSObject
    {
        readonly List<NSButton> buttons = new List<NSButton>();
        NSButton suppressionButton;

        public NSAlert()
        {
        }

        public string MessageText { get; set; } = string.Empty;

        public string InformativeText { get; set; } = string.Empty;

        public NSAlertStyle AlertStyle { get; set; }

        public bool ShowsSuppressionButton { get; set; }

        public NSButton SuppressionButton
        {
            get
            {
                if (suppressionButton == null)
                {
                    suppressionButton = new NSButton { Title = "Do not show this message again" };
                    suppressionButton.SetButtonType(NSButtonType.Switch);
                }
                return suppressionButton;
            }
        }

        /// <summary>The code the button gives: 1000 for the first, 1001 for the second...</summary>
        public NSButton AddButton(string title)
        {
            var b = new NSButton { Title = title, Tag = 1000 + buttons.Count };
            buttons.Add(b);
            return b;
        }

        /// <summary>Answers from Headless.AlertAnswers (none left: the first button, 1000).</summary>
        public nint RunModal()
        {
            // AppKit shows the alert and waits for a click; here nothing is shown, the answer
            // comes from the queue, and the suppression checkbox changes only when an answer was
            // dequeued.
            nint code = (nint)(long)NSAlertButtonReturn.First;
            if (Headless.AlertAnswers.TryDequeue(out var answer))
            {
                code = answer.Button;
                if (ShowsSuppressionButton)
                {
                    SuppressionButton.State = answer.Suppress ? NSCellStateValue.On : NSCellStateValue.Off;
                }
            }
            lock (Headless.ShownAlerts)
            {
                Headless.ShownAlerts.Add(this);
            }
            var titles = buttons.Count == 0 ? "OK" : string.Join(" | ", buttons.Select(b => b.Title));
            var info = string.IsNullOrEmpty(InformativeText) ? string.Empty : $" ({InformativeText.Replace('\n', ' ')})";
            Console.Error.WriteLine($"[alert] \"{MessageText.Replace('\n', ' ')}\"{info} [{titles}] -> {(long)code}");
            return code;
        }
    }

    [Register("NSSavePanel", true)]
    public class NSSavePanel : NSPanel
    {
        protected NSSavePanel()
        {
        }

        public static NSSavePanel SavePanel => new NSSavePanel();

        public string NameFieldStringValue { get; set; } = string.Empty;

        public string[] AllowedFileTypes { get; set; }

        public NSUrl Url { get; protected set; }

        /// <summary>Answers from Headless.SavePanelAnswers (a path; null or none left: cancel). 1 = OK, 0 = cancel.</summary>
        public virtual nint RunModal()
        {
            // No panel appears: where AppKit lets the user pick the path, a queued path is taken
            // here as chosen without checking that its folder exists.
            Headless.SavePanelAnswers.TryDequeue(out var path);
            var types = AllowedFileTypes == null ? string.Empty : " (" + string.Join(", ", AllowedFileTypes) + ")";
            if (path == null)
            {
                Console.Error.WriteLine($"[panel] save \"{NameFieldStringValue}\"{types} -> cancel");
                return 0;
            }
            if (AllowedFileTypes != null && AllowedFileTypes.Length > 0 && !AllowedFileTypes.Any(t => path.EndsWith("." + t, StringComparison.OrdinalIgnoreCase)))
            {
                path += "." + AllowedFileTypes[0];
            }
            Url = new NSUrl(path, false);
            Console.Error.WriteLine($"[panel] save \"{NameFieldStringValue}\"{types} -> {Url.Path}");
            return 1;
        }
    }

    [Register("NSOpenPanel", true)]
    public class NSOpenPanel : NSSavePanel
    {
        protected NSOpenPanel()
        {
        }

        public static NSOpenPanel OpenPanel => new NSOpenPanel();

        public bool CanChooseFiles { get; set; } = true;

        public bool CanChooseDirectories { get; set; }

        public bool AllowsMultipleSelection { get; set; }

        public NSUrl[] Urls { get; private set; } = new NSUrl[0];

        /// <summary>Answers from Headless.OpenPanelAnswers (paths; null, empty or none left: cancel). 1 = OK, 0 = cancel.</summary>
        public override nint RunModal()
        {
            Headless.OpenPanelAnswers.TryDequeue(out var paths);
            var kinds = (CanChooseFiles ? "files" : string.Empty) + (CanChooseDirectories ? (CanChooseFiles ? "/" : string.Empty) + "folders" : string.Empty);
            if (paths == null || paths.Length == 0)
            {
                Console.Error.WriteLine($"[panel] open {kinds} -> cancel");
                return 0;
            }
            if (!AllowsMultipleSelection)
            {
                paths = paths.Take(1).ToArray();
            }
            Urls = paths.Select(p => new NSUrl(p, Directory.Exists(p))).ToArray();
            Url = Urls[0];
            Console.Error.WriteLine($"[panel] open {kinds} -> {string.Join(", ", Urls.Select(u => u.Path))}");
            return 1;
        }
    }

    [Register("NSWorkspace", true)]
    public class NSWorkspace : NSObject
    {
        static readonly NSWorkspace shared = new NSWorkspace();

        NSWorkspace()
        {
        }

        public static NSWorkspace SharedWorkspace => shared;

        /// <summary>Records the URL in Headless.OpenedUrls and prints it; nothing is fetched or opened.</summary>
        public virtual bool OpenUrl(NSUrl url)
        {
            if (url == null)
            {
                return false;
            }
            lock (Headless.OpenedUrls)
            {
                Headless.OpenedUrls.Add(url.AbsoluteString);
            }
            Console.Error.WriteLine($"[workspace] open {url.AbsoluteString}");
            return true;
        }
    }
}
