/*
 * Drives the running receipt app on its main thread through the shared fixture. It covers a scan
 * request that reads images from a folder named in a preferences plist under the fixture's home,
 * the licence re-check and trial panel, the settings licence pane, and the help action. Actions
 * are sent as selectors through the shared application instead of through menus, so a disabled
 * menu item can't block them. Alert and opened-URL records in Headless build up across the
 * collection, so each test reads a count first and compares against it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using Foundation;
using ObjCRuntime;
using ScanManagerReceipt;
using ScanManagerReceipt.ApplicationSetting;
using ScanManagerReceipt.Traial;
using Xunit;

namespace Enterprise.Tests.App007
{
    /// <summary>Scanner hand-off, trial panel and licence requests, help.</summary>
    [Collection("App007")]
    public class ScanLicenceHelpTests
    {
        /// <summary>
        /// Shared by every class in the "App007" collection; the database, defaults and Headless
        /// records it holds carry over from one test to the next.
        /// </summary>
        private readonly AppFixture app;

        public ScanLicenceHelpTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Looked up again on every use, on the main thread, as the first receipt-list child of the
        /// main controller.
        /// </summary>
        private ReceiptListViewController List => app.OnMain(() => app.Main.ChildViewControllers.OfType<ReceiptListViewController>().First());

        /// <summary>
        /// Sends the action straight to the target with a null sender, on the main thread, so
        /// whether the matching menu item is enabled never matters.
        /// </summary>
        private void Send(NSObject target, string selector) => app.OnMain(() => NSApplication.SharedApplication.SendAction(new Selector(selector), target, null));

        /// <summary>
        /// Searches only the view's direct subviews and matches on the action selector's name;
        /// First throws when nothing matches, which fails the test.
        /// </summary>
        private static NSButton Button(NSView view, string selector) => view.Subviews.OfType<NSButton>().First(b => b.Action?.Name == selector);

        /// <summary>The companion stand-in's own setting: the folder it "scans" from.</summary>
        private string SetScanSource(string folder)
        {
            // The Preferences directory is created first because File.WriteAllText does not create
            // missing folders.
            var prefs = Path.Combine(app.Home, "Library", "Preferences");
            Directory.CreateDirectory(prefs);
            // The plist holds one key, ScanSourceFolder, set to the given folder string; returning
            // the folder lets a caller create and register it in one expression.
            File.WriteAllText(Path.Combine(prefs, "com.mivolix.scan.Mivolix-ScanSmart.plist"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict><key>ScanSourceFolder</key><string>" + folder + "</string></dict></plist>\n");
            return folder;
        }

        [Fact]
        public void FromScanner_CompanionScansAreAddedAsReceipts_BackSideAsSecondPage()
        {
            // A fresh folder made by the OCR image helper becomes the scan source.
            var source = SetScanSource(Ocr.OcrImage.NewFolder());
            // Three images: "a" is a receipt front, "a_b" its back side and "b" a second receipt,
            // so the scan should produce one receipt with two pages and one with a single page.
            foreach (var (name, lines) in new[] { ("a", new[] { "SCANFRONT MART", "TOTAL 4.20" }), ("a_b", new[] { "THANK YOU" }), ("b", new[] { "SCANSECOND CAFE", "TOTAL 3.10" }) })
            {
                // Each generated image is renamed, because the pairing of a front and its back
                // rests on these file names.
                File.Move(Ocr.OcrImage.Make(source, lines), Path.Combine(source, name + ".png"));
            }
            var list = List;
            // Any receipt with a larger id than this one was added by the scan; Max throws on an
            // empty table, so at least one receipt must already exist.
            long before = app.Main.DataBase.Receipts().Max(r => r.Id);
            int alerts = Headless.ShownAlerts.Count;

            // "From scanner", past the licence check that keeps the add menu disabled.
            Send(list, "fromScannerMenuItemClicked:");
            var added = Array.Empty<long>();
            // Polls for up to two minutes until exactly two new receipts exist and the list is no
            // longer busy; the lambda assigns added as a side effect, so the ids found are kept
            // for the checks below.
            Assert.True(SpinWait.SpinUntil(() => (added = app.Main.DataBase.Receipts().Where(r => r.Id > before).Select(r => r.Id).ToArray()).Length == 2 && !app.OnMain(() => list.IsBusy), TimeSpan.FromSeconds(120)));

            // A successful scan shows no alert at all.
            Assert.Equal(alerts, Headless.ShownAlerts.Count);
            // The page counts are sorted, so the order in which the two receipts were stored
            // doesn't matter: one must have one image and the other two.
            Assert.Equal(new[] { 1, 2 }, added.Select(id => app.Main.EnumReceiptImages(id).Count()).OrderBy(n => n));
            // The scans were moved: the companion's folder is left empty.
            Assert.Empty(Directory.GetFiles(Path.Combine(app.Home, "ScanSmart", "Scanned"), "*", SearchOption.AllDirectories));
            // Leaves the receipt editor found among the main controller's children, so the next
            // test starts from the list.
            Send(app.Main.ChildViewControllers.OfType<EditReceiptViewController>().First(), "returnButtonTapped:");
        }

        [Fact]
        public void FromScanner_CompanionHasNothingToScan_ShowsScanFailAlert()
        {
            // The source points at a folder that does not exist, so the scan finds nothing.
            SetScanSource(Path.Combine(app.Home, "no-such-folder"));
            int alerts = Headless.ShownAlerts.Count;

            Send(List, "fromScannerMenuItemClicked:");

            // Exactly one new alert, and it carries the localized scan-failure text.
            Assert.Equal(alerts + 1, Headless.ShownAlerts.Count);
            Assert.Equal(LocalizeManager.Instance.GetLocalizedString("MESSAGE_SCAN_FAIL"), Headless.ShownAlerts.Last().MessageText);
        }

        [Fact]
        public void TrialPanel_ShowsLicenceRefusalOnRecheck_PurchaseOpensPage_LicenceRequestsGoToCompanion()
        {
            // FindView searches the list's view tree depth first for the trial panel.
            var trial = app.OnMain(() => StartTests.FindView<TrialStatusView>(List.View));
            var purchase = Button(trial, "pushPurcheaseButton:");
            var enterKey = Button(trial, "pusuInputLicenseButton:");
            int alerts = Headless.ShownAlerts.Count;

            // As if a licence had been entered; the re-check asks the licence library, which refuses.
            ActivationStatus.IsShowTraial = false;
            ActivationStatus.CanActivate = true;
            ActivationStatus.traialDateRemains = 30;
            app.OnMain(() => NSApplication.SharedApplication.Delegate.DidFinishLaunching(null));
            Assert.False(trial.Hidden);
            Assert.False(enterKey.Enabled);
            // The second text field of the panel holds the remaining days, which the refused check
            // leaves at zero.
            Assert.Equal(0, trial.Subviews.OfType<NSTextField>().ElementAt(1).IntValue);

            // Headless records an opened URL instead of starting a browser, so the purchase page
            // can be checked in its list.
            app.OnMain(() => Headless.Click(purchase));
            Assert.Contains("https://www.example.com/scansmart-receipt-manager/purchase", Headless.OpenedUrls);

            // Key entry and licence settings (the settings' licence pane, its texts readable) are handed to the
            // companion app (which refuses them): no failure alert.
            Send(enterKey.Target, "pusuInputLicenseButton:");
            // Opens the settings sheet from the list and then its upgrade pane, all in one
            // main-thread block; the sheet is returned so its content can be searched afterwards.
            var settings = app.OnMain(() =>
            {
                Headless.Click(AppFixture.Button(List.View, "settingButtonTapped:"));
                var sheet = app.Main.View.Window.AttachedSheet;
                Headless.Click(AppFixture.Button(sheet.ContentView, "upgradeFunctionButtonTapped:"));
                return sheet;
            });
            // Single also checks that exactly one licence pane is present.
            var pane = app.OnMain(() => AppFixture.Views<ManageLicenseView>(settings.ContentView).Single());
            var open = AppFixture.Button(pane, "openLicenseSettingsButtonTapped:");
            Assert.Equal("Open", open.Title);
            // If the raw localization key showed up as text, the string lookup would have failed;
            // its absence shows that the pane's texts were resolved.
            Assert.DoesNotContain("LICENSE_MANAGEMENT_DESC", app.OnMain(() => AppFixture.Views<NSTextField>(pane).Select(t => t.StringValue).ToList()));
            app.OnMain(() => Headless.Click(open));
            app.OnMain(() => Headless.Click(AppFixture.Button(settings.ContentView, "closeButtonTapped:")));
            // Handing key entry and licence settings to the companion app must not add any alert,
            // and the licence stays unavailable.
            Assert.Equal(alerts, Headless.ShownAlerts.Count);
            Assert.False(ActivationStatus.IsAvailable);
        }

        [Fact]
        public void Help_OpensHelpPage()
        {
            // The help action opens its page through the same URL recorder, so no browser is
            // needed.
            Send(List, "helpButtonTapped:");

            Assert.Contains("https://www.example.com/scansmart-receipt-manager/help", Headless.OpenedUrls);
        }
    }
}
