/*
 * Checks the state the app reaches at launch under the shared fixture: the main controller and its
 * database exist, and the list shows the receipts already stored. The licence check has refused,
 * so the trial panel shows with no days left. The class also holds FindView, the depth-first view
 * search that the other test classes use.
 */
using System.Linq;
using AppKit;
using ScanManagerReceipt;
using ScanManagerReceipt.Traial;
using Xunit;

namespace Enterprise.Tests.App007
{
    [Collection("App007")]
    public class StartTests
    {
        private readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void Start_ShowsMainWindowWithReceiptsOfExistingDatabaseAndRefusedLicence()
        {
            ViewController vc = app.Main;
            // The null-conditional lookups let a missing controller or list show up as a failed
            // assertion below, instead of an exception inside OnMain.
            ReceiptListViewController list = app.OnMain(() => vc?.ChildViewControllers.OfType<ReceiptListViewController>().FirstOrDefault());
            TrialStatusView trial = app.OnMain(() => FindView<TrialStatusView>(list?.View));

            Assert.NotNull(vc);
            Assert.NotNull(vc.DataBase);
            Assert.Contains("ACME", list.ReceiptList.Select(r => r.Vendor));
            // The licence library stand-in refuses: read-only, trial panel shown with no days left.
            Assert.False(ActivationStatus.IsAvailable);
            Assert.True(ActivationStatus.IsShowTraial);
            Assert.Equal(0, ActivationStatus.traialDateRemains);
            Assert.False(trial.Hidden);
        }

        /// <summary>
        /// Returns the first match depth first, checking the view before its subviews; a null view
        /// or no match gives null.
        /// </summary>
        internal static T FindView<T>(NSView view) where T : NSView
        {
            if (view == null) return null;
            if (view is T found) return found;
            return view.Subviews.Select(FindView<T>).FirstOrDefault(v => v != null);
        }
    }
}
