using System.Runtime.InteropServices;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Calls into the native licence library (libLicenseManager). The C functions return int;
    /// bool is marshalled as a 4-byte value.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        const string LicenseLibrary = "LicenseManager";

        [DllImport(LicenseLibrary)]
        internal static extern void LMVerify();

        [DllImport(LicenseLibrary)]
        internal static extern bool LMIsAvailableNotReadOnlyMode();

        [DllImport(LicenseLibrary)]
        internal static extern bool LMIsShowTrialInfoOnReceiptManager();

        [DllImport(LicenseLibrary)]
        internal static extern bool LMCanActivate();

        [DllImport(LicenseLibrary)]
        internal static extern int LMTraialDateRemains();
    }
}
