using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using Foundation;
using Microsoft.Data.Sqlite;
using ReceiptDB;
using ReceiptDB.Model;
using ScanManagerReceipt;
using Xunit;

namespace Enterprise.Tests.App007
{
    /// <summary>
    /// The receipt manager started once, as its MainClass does, on a temporary HOME whose database already holds
    /// one receipt (ACME). NSApplication.Main runs once per process, so every test that drives the app joins
    /// this collection and runs alone, on the app's main thread through OnMain.
    /// </summary>
    [CollectionDefinition("App007", DisableParallelization = true)]
    public class App007Collection : ICollectionFixture<AppFixture>
    {
    }

    public class AppFixture : IDisposable
    {
        public readonly string Home = Path.Combine(Path.GetTempPath(), "app007-" + Guid.NewGuid().ToString("N"));
        public readonly string DataBasePath;
        private readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
        private readonly string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly Thread main;

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            DataBasePath = Path.Combine(Home, ".config", "Mivolix", "ScanSmart", "ReceiptManager", "receipt.db");
            Directory.CreateDirectory(Path.GetDirectoryName(DataBasePath));
            ReceiptDataBase.InitializeDataBase(DataBasePath);
            using (var db = new ReceiptDataBase(DataBasePath))
            {
                var date = new DateTime(2020, 3, 7, 10, 0, 0);
                db.AddReceipt(new ReceiptInfo(date, date) { Vendor = "ACME", Total = 12.5m, Currency = "USD" }, new ImageInfo[0]);
            }
            SqliteConnection.ClearAllPools();

            Headless.ExitOnTerminate = false;
            var launched = new ManualResetEventSlim();
            NSNotificationCenter.DefaultCenter.AddObserver(new NSString(NSApplication.DidFinishLaunchingNotification), n => launched.Set());
            main = new Thread(() => typeof(ViewController).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));
            // As on a Mac in the US (the invariant culture has no region, which the column defaults ask for).
            main.CurrentCulture = main.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            main.Start();
            if (!launched.Wait(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("the app did not finish launching");
            }
            Main = OnMain(() => NSApplication.SharedApplication.MainWindow?.ContentViewController as ViewController);
        }

        /// <summary>The main window's controller, taken at the start (a sheet left open would hide the main window).</summary>
        public ViewController Main { get; private set; }

        /// <summary>Runs the action on the app's main thread and waits for it.</summary>
        public void OnMain(Action action)
        {
            NSApplication.SharedApplication.InvokeOnMainThread(action);
        }

        public T OnMain<T>(Func<T> func)
        {
            T result = default(T);
            NSApplication.SharedApplication.InvokeOnMainThread(() => result = func());
            return result;
        }

        /// <summary>Asks the probe on the main thread until it gives something (40 s at most).</summary>
        public T Wait<T>(Func<T> probe) where T : class
        {
            var end = DateTime.UtcNow.AddSeconds(40);
            while (DateTime.UtcNow < end)
            {
                var found = OnMain(probe);
                if (found != null)
                {
                    return found;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("the app did not get there in time");
        }

        public void Until(Func<bool> condition) => Wait(() => condition() ? "" : null);

        /// <summary>The button under the view whose action is the selector.</summary>
        public static NSButton Button(NSView view, string action) => Views<NSButton>(view).First(b => b.Action?.Name == action);

        /// <summary>The item of the menu, or of a submenu under it, with the title a person reads.</summary>
        public static NSMenuItem MenuItem(NSMenu menu, string title) =>
            menu.ItemArray().FirstOrDefault(i => i.Title == title && !i.Hidden) ?? menu.ItemArray().Where(i => i.Submenu != null).Select(i => MenuItem(i.Submenu, title)).FirstOrDefault(i => i != null);

        /// <summary>The view and every view under it that is a T.</summary>
        public static IEnumerable<T> Views<T>(NSView view) where T : NSView
        {
            if (view is T found)
            {
                yield return found;
            }
            foreach (var child in view?.Subviews ?? new NSView[0])
            {
                foreach (var match in Views<T>(child))
                {
                    yield return match;
                }
            }
        }

        public void Dispose()
        {
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() => NSApplication.SharedApplication.Terminate(null));
            main.Join(TimeSpan.FromSeconds(30));
            Environment.SetEnvironmentVariable("HOME", oldHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            SqliteConnection.ClearAllPools();
            try
            {
                Directory.Delete(Home, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
