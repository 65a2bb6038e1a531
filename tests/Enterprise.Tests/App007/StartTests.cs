using System;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using Foundation;
using Microsoft.Data.Sqlite;
using ReceiptDB;
using ReceiptDB.Model;
using ScanManagerReceipt;
using ScanManagerReceipt.Traial;
using Xunit;

namespace Enterprise.Tests.App007
{
    /// <summary>
    /// The receipt manager started as its MainClass does. NSApplication.Main runs once per process and HOME
    /// is changed for the run, so these tests run alone.
    /// </summary>
    [CollectionDefinition("App007", DisableParallelization = true)]
    public class App007Collection
    {
    }

    [Collection("App007")]
    public class StartTests : IDisposable
    {
        private readonly string home = Path.Combine(Path.GetTempPath(), "app007-" + Guid.NewGuid().ToString("N"));
        private readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
        private readonly string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", oldHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            SqliteConnection.ClearAllPools();
            if (Directory.Exists(home)) Directory.Delete(home, true);
        }

        [Fact]
        public void Start_ShowsMainWindowWithReceiptsOfExistingDatabaseAndRefusedLicence()
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            var dbPath = Path.Combine(home, ".config", "Mivolix", "ScanSmart", "ReceiptManager", "receipt.db");
            Directory.CreateDirectory(Path.GetDirectoryName(dbPath));
            Assert.True(ReceiptDataBase.InitializeDataBase(dbPath));
            using (var db = new ReceiptDataBase(dbPath))
            {
                var now = new DateTime(2020, 3, 7, 10, 0, 0);
                db.AddReceipt(new ReceiptInfo(now, now) { Vendor = "ACME", Total = 12.5m, Currency = "USD" }, new ImageInfo[0]);
            }
            SqliteConnection.ClearAllPools();

            Headless.ExitOnTerminate = false;
            var launched = new ManualResetEventSlim();
            NSNotificationCenter.DefaultCenter.AddObserver(new NSString(NSApplication.DidFinishLaunchingNotification), n => launched.Set());
            var main = new Thread(() => typeof(ViewController).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));
            // As on a Mac in the US (the invariant culture has no region, which the column defaults ask for).
            main.CurrentCulture = main.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            main.Start();
            Assert.True(launched.Wait(TimeSpan.FromSeconds(60)), "the app did not finish launching");

            ViewController vc = null;
            ReceiptListViewController list = null;
            TrialStatusView trial = null;
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                vc = NSApplication.SharedApplication.MainWindow?.ContentViewController as ViewController;
                list = vc?.ChildViewControllers.OfType<ReceiptListViewController>().FirstOrDefault();
                trial = FindView<TrialStatusView>(list?.View);
            });
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() => NSApplication.SharedApplication.Terminate(null));
            Assert.True(main.Join(TimeSpan.FromSeconds(30)));

            Assert.NotNull(vc);
            Assert.NotNull(vc.DataBase);
            Assert.Equal(new[] { "ACME" }, list.ReceiptList.Select(r => r.Vendor));
            // The licence library stand-in refuses: read-only, trial panel shown with no days left.
            Assert.False(ActivationStatus.IsAvailable);
            Assert.True(ActivationStatus.IsShowTraial);
            Assert.Equal(0, ActivationStatus.traialDateRemains);
            Assert.False(trial.Hidden);
        }

        private static T FindView<T>(NSView view) where T : NSView
        {
            if (view == null) return null;
            if (view is T found) return found;
            return view.Subviews.Select(FindView<T>).FirstOrDefault(v => v != null);
        }
    }
}
