namespace ScanManagerReceipt
{
    /// <summary>
    /// Licence state as the edit screen reads it; it mirrors ActivationStatus, which
    /// AppDelegate.ValidateLicense fills from the licence library.
    /// </summary>
    public class Context
    {
        static readonly Context instance = new Context();

        public static Context Instance
        {
            get { return instance; }
        }

        public bool IsAvailable
        {
            get { return ActivationStatus.IsAvailable; }
        }
    }
}
