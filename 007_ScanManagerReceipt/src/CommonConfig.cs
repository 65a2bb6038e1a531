/*
 * Holds one lazily created shared settings object whose suppress-confirmation flag is stored in
 * the standard user defaults, so it persists between launches; a key that was never set reads as
 * false.
 */
using Foundation;

namespace ScanManagerReceipt
{
	public class CommonConfig
	{
		private static CommonConfig _instance;
        public CommonConfig()
        {
        }

		public static CommonConfig Instance{
			get {
				if (_instance == null)
				{
					_instance = new CommonConfig();
				}
				return _instance;
			}
			set {
				_instance = value;
			}

		}

		public bool SuppressConfirmationBeforeSends {
			get {
				return NSUserDefaults.StandardUserDefaults.BoolForKey("ShowMessageQBonline");
			}
			set {
				NSUserDefaults.StandardUserDefaults.SetBool(value, "ShowMessageQBonline");
			}
		}
    }
}
