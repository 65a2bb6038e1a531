using System;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Talks to the companion scanner app (Mivolix ScanSmart): asks it to scan more or to show its
    /// licence screens, and raises ReceiptImported when it hands over a folder of scans.
    /// Placeholder until the scanner hand-off issue: the requests are not written yet.
    /// </summary>
    public class InterProcessCommnication
    {
        /// <summary>
        /// Raised with the folder holding N_f.tif / N_f_g.tif / N_b.tif scans; returns whether
        /// they were imported.
        /// </summary>
        public event Func<string, ImportActionType, bool> ReceiptImported;

        public bool RequestAdditionalScan()
        {
            throw new NotImplementedException();
        }

        public bool RequestLinceseActivate()
        {
            throw new NotImplementedException();
        }

        public bool RequestLinceseSetting()
        {
            throw new NotImplementedException();
        }
    }
}
