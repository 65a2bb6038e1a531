/*
 * Lazily created shared settings object for the MYOB link, storing every value in the standard
 * user defaults. Tokens and the company URL are encrypted with KeyUtility and SEQUENCE on write
 * and decrypted on read; a missing key reads back as an empty string. The company list is stored
 * as an array of dictionaries with Name, CompanyURL and IsOldEssentials entries. RemoveAll clears
 * the tokens, URL and company list but keeps IsOldEssentials, TransitionType and ImportAccount.
 */
using System;
using System.Collections.Generic;
using Foundation;
using  ScanManagerReceipt.MYOB;
using DralaNia.MYOB;

namespace ScanManagerReceipt.MYOB
{
	public class MYOBConfig
	{
		private static MYOBConfig _instance;

		public const string SEQUENCE = "YOUR_ENCRYPTION_KEY";
		/// <summary>
		/// Creates the instance on first read; the setter can replace it, and no lock guards
		/// concurrent first access.
		/// </summary>
		public static MYOBConfig Instance {
			get {
				if (_instance == null) {
					_instance = new MYOBConfig ();
				}
				return _instance;
			}
			set{
				_instance = value;
			}
		}

		public MYOBConfig ()
		{
		}

		/// <summary>
		/// The token and company URL setters use this, so their stored values read back correctly
		/// only through DecryptString with the same SEQUENCE.
		/// </summary>
		public static string EncryptString(string str) {

			return DralaNia.QuickBooks.KeyUtility.EncryptString (str, SEQUENCE);
		}

		public static string DecryptString(string str) {
			return DralaNia.QuickBooks.KeyUtility.DecryptString (str, SEQUENCE);
		}

		public bool IsOldEssentials{
			get{ return NSUserDefaults.StandardUserDefaults.BoolForKey ("IsOldEssentials"); }
			set{NSUserDefaults.StandardUserDefaults.SetBool (value, "IsOldEssentials");}
		}
		public string AccessToken
		{
			get {
				// A missing key yields an empty string instead of passing null to DecryptString.
				if (NSUserDefaults.StandardUserDefaults.ValueForKey (new NSString ("MYOB_AccessToken")) == null) {
					return "";
				}
				return DecryptString((NSString)NSUserDefaults.StandardUserDefaults.ValueForKey (new NSString ("MYOB_AccessToken"))); 
			}
			set { NSUserDefaults.StandardUserDefaults.SetString (EncryptString(value), "MYOB_AccessToken"); }
		}
		public string RefreshToken {
			get 
			{ 
				if (NSUserDefaults.StandardUserDefaults.ValueForKey (new NSString ("MYOB_RefreshToken")) == null) {
					return "";
				}
				return DecryptString((NSString)NSUserDefaults.StandardUserDefaults.StringForKey ("MYOB_RefreshToken"));

			}
			set { NSUserDefaults.StandardUserDefaults.SetString (EncryptString(value), "MYOB_RefreshToken"); }
		}
		public string CompanyURL {
			get { 
				if (NSUserDefaults.StandardUserDefaults.ValueForKey (new NSString ("MYOB_CompanyURL")) == null) {
					return "";
				}
				return DecryptString((NSString)NSUserDefaults.StandardUserDefaults.StringForKey ("MYOB_CompanyURL"));
				
			}

			set { NSUserDefaults.StandardUserDefaults.SetString (EncryptString(value), "MYOB_CompanyURL"); }
		}
		public MYOBTransitionType TransitionType {
			get {
				// IntForKey returns 0 for a missing key, so an unset value maps to the enum member
				// with value 0; Enum.ToObject also accepts numbers that have no defined member.
				int retInt = (int)NSUserDefaults.StandardUserDefaults.IntForKey ("MYOB_TransitionType");
				return (MYOBTransitionType)Enum.ToObject (typeof(MYOBTransitionType), retInt);
			}
			set {NSUserDefaults.StandardUserDefaults.SetInt ((int)value, "MYOB_TransitionType");}
		}

		public bool ImportAccount {
			// Reports true when the value was never stored, whereas BoolForKey alone would report
			// false for a missing key.
			get{if (NSUserDefaults.StandardUserDefaults.ValueForKey (new NSString ("MYOB_ImportAccount")) == null) {
					return true;
				}
				return NSUserDefaults.StandardUserDefaults.BoolForKey ("MYOB_ImportAccount"); }
			set{NSUserDefaults.StandardUserDefaults.SetBool (value, "MYOB_ImportAccount"); }
		}
		/// <summary>
		/// Each read builds a new list, so changes to the returned list are saved only when the
		/// list is assigned back.
		/// </summary>
		public List<MyObUploadHelper.CompanyInfo> Companies {
			get
			{
				List<MyObUploadHelper.CompanyInfo> retVal = new List<MyObUploadHelper.CompanyInfo>();
				NSObject obj = NSUserDefaults.StandardUserDefaults.ValueForKey (new NSString ("MYOB_Companies"));
				if (obj!=null)
				{
					NSArray objAry = (NSArray)obj;
					for (uint i = 0; i < objAry.Count; i++) {
						NSDictionary dic = objAry.GetItem<NSDictionary>(i);
						// Entries without a name or URL are skipped; for example, three stored
						// dictionaries with one lacking CompanyURL give a list of two.
						if (dic.ValueForKey(new NSString("Name"))!=null &&  dic.ValueForKey(new NSString("CompanyURL"))!=null) {
							MyObUploadHelper.CompanyInfo info = new MyObUploadHelper.CompanyInfo ();
							info.CompanyName = (NSString)dic.ValueForKey(new NSString("Name"));
							info.CompanyURL = (NSString)dic.ValueForKey(new NSString("CompanyURL"));
							// Marks the company as old only when the stored value equals a boxed
							// true; any other value gives false.
							if (dic.ValueForKey (new NSString ("IsOldEssentials")).Equals (NSObject.FromObject (true))) {
								info.IsOldEssentials = true;
							} else {
								info.IsOldEssentials = false;
							}
							retVal.Add (info);
						}
					}
				}
				return retVal;
				}
			set
				{
				// Replaces the whole stored array; assigning an empty list stores an empty array
				// and does not remove the key.
				NSMutableArray array = new NSMutableArray ();

				foreach (var info in value) {
					NSMutableDictionary dict = new NSMutableDictionary ();
					dict.SetValueForKey (new NSString (info.CompanyName), new NSString ("Name"));
					dict.SetValueForKey (new NSString (info.CompanyURL), new NSString ("CompanyURL"));
					NSObject boolobj = NSObject.FromObject (info.IsOldEssentials);
					dict.SetValueForKey (boolobj, new NSString ("IsOldEssentials"));
					array.Add (dict);
				}
				NSUserDefaults.StandardUserDefaults.SetValueForKey (array, new NSString ("MYOB_Companies"));
				}
		}
		public void RemoveAll()
		{
			NSUserDefaults.StandardUserDefaults.RemoveObject ("MYOB_AccessToken");
			NSUserDefaults.StandardUserDefaults.RemoveObject ("MYOB_RefreshToken");
			NSUserDefaults.StandardUserDefaults.RemoveObject ("MYOB_CompanyURL");
			NSUserDefaults.StandardUserDefaults.RemoveObject ("MYOB_Companies");
		}
	}
}
