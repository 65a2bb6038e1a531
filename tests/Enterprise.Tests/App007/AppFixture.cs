using System;
using System.IO;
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
