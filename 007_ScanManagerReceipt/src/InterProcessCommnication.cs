using System;
using System.Threading.Tasks;
using Foundation;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Talks to the companion scanner app (Mivolix ScanSmart). A request runs the app with the request as its
    /// argument, as the image export does with -s, and counts as taken when the app exits with status 0. Scans
    /// come back later as a distributed notification whose userInfo names the folder of N_f.tif / N_f_g.tif /
    /// N_b.tif pages and the ImportActionType; ReceiptImported is raised with them off the main thread.
    /// </summary>
    public class InterProcessCommnication
    {
        /// <summary>Posted by the scanner app when it hands over a folder of scans.</summary>
        public const string ReceiptImportedNotification = "com.mivolix.scan.ReceiptManager.ReceiptImported";

        /// <summary>userInfo key of the folder holding the scans.</summary>
        public const string FolderKey = "folder";

        /// <summary>userInfo key of the ImportActionType member name (kActionTypeCopy, kActionTypeMove).</summary>
        public const string ActionTypeKey = "actionType";

        Func<string, ImportActionType, bool> receiptImported;
        NSObject observer;

        /// <summary>
        /// Raised with the folder holding N_f.tif / N_f_g.tif / N_b.tif scans; returns whether
        /// they were imported.
        /// </summary>
        public event Func<string, ImportActionType, bool> ReceiptImported
        {
            add
            {
                // Only an instance someone listens to observes the scanner app's hand-over.
                if (observer == null)
                {
                    observer = NSDistributedNotificationCenter.DefaultCenter.AddObserver(new NSString(ReceiptImportedNotification), OnReceiptImported);
                }
                receiptImported += value;
            }
            remove
            {
                receiptImported -= value;
            }
        }

        public bool RequestAdditionalScan()
        {
            return Request("-scan");
        }

        public bool RequestLinceseActivate()
        {
            return Request("-activate");
        }

        public bool RequestLinceseSetting()
        {
            return Request("-licensesetting");
        }

        /// <summary>
        /// Runs the scanner app with the request and waits for it to exit; false when it is not installed, cannot
        /// start or does not take the request.
        /// </summary>
        static bool Request(string request)
        {
            try
            {
                using (var task = new NSTask())
                {
                    task.LaunchPath = ReceiptDataUtility.ScanSmartAppBundlePath + "/Contents/MacOS/Mivolix ScanSmart";
                    task.Arguments = new[] { request };
                    task.Launch();
                    task.WaitUntilExit();
                    return task.TerminationStatus == 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        void OnReceiptImported(NSNotification notification)
        {
            string folder = notification.UserInfo?.ObjectForKey(new NSString(FolderKey))?.ToString();
            ImportActionType actionType;
            if (folder == null || !Enum.TryParse(notification.UserInfo.ObjectForKey(new NSString(ActionTypeKey))?.ToString(), out actionType))
            {
                return;
            }

            // The import runs OCR page by page, so it is kept off the main thread.
            Task.Run(() => receiptImported?.Invoke(folder, actionType));
        }
    }
}
