/*
 * Keeps the Xero connection settings in the app's standard user defaults and gives them out
 * through one shared instance. Access token, refresh token and tenant id are encrypted with
 * KeyUtility on write and decrypted on read, using SEQUENCE as the key. The last import time,
 * transition type and import flag are stored as plain values. The company list is stored as an
 * array of dictionaries with Name and TenantID entries. Every getter reads the defaults again, so
 * a value written by one caller is seen by the next read anywhere in the app.
 */
using System;
using AppKit;
using ReceiptDB;
using DralaNia.QuickBooks;
using DralaNia.Xero;
using System.Collections.Generic;
using Foundation;

namespace ScanManagerReceipt.Xero
{
    public class XeroConfig
    {
        static XeroConfig _instance;
        /// <summary>
        /// Shared key for EncryptString and DecryptString; stored token and tenant values are read
        /// back with whatever key is set here, so it has to match the key they were written with.
        /// </summary>
        public const string SEQUENCE = "REPLACE_WITH_KEY";

        /// <summary>
        /// Created on first read; the setter lets a caller replace the shared instance, and setting
        /// null makes the next read build a fresh one.
        /// </summary>
        public static XeroConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new XeroConfig();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// Returns null when the key is absent or holds empty text. Setting null stores the
        /// ToString of an empty Nullable, which is an empty string, so a null written here reads
        /// back as null.
        /// </summary>
        public DateTime? LastUpdateTime
        {
            get
            {
                var converter = NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("LastUpdateTime"));
                if (converter == null || string.IsNullOrEmpty(converter.ToString()))
                {
                    return null;
                }
                // Parsed under the current culture, matching the culture-dependent ToString the
                // setter uses to write it.
                return DateTime.Parse((string)(NSString)NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("LastUpdateTime")));
            }
            set
            {
                NSUserDefaults.StandardUserDefaults.SetString(value.ToString(), "LastUpdateTime");

            }
        }

		/// <summary>
		/// Thin wrappers over KeyUtility with the fixed SEQUENCE key; the token and tenant
		/// properties route every stored value through them.
		/// </summary>
		public static string EncryptString(string str)
		{
			return KeyUtility.EncryptString(str, SEQUENCE);
		}

		public static string DecryptString(string str)
		{
			return KeyUtility.DecryptString(str, SEQUENCE);
		}

		/// <summary>
		/// Empty string while nothing has been saved; otherwise the stored text is decrypted.
		/// Writing an empty string still stores an encrypted entry, so the key exists afterwards
		/// and reads go through DecryptString.
		/// </summary>
		public string AccessToken
        {
            get
            {
                var converter = NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("XERO_AccessToken"));
                if (converter == null)
                {
                    return "";
                }

                return DecryptString((string)(NSString)NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("XERO_AccessToken")));
            }

            set
            {
                NSUserDefaults.StandardUserDefaults.SetString(EncryptString(value), "XERO_AccessToken");
            }
        }

        /// <summary>
        /// Same pattern as AccessToken under its own key; IsLogin in the upload controller treats
        /// any non-empty value here as being logged in.
        /// </summary>
        public string RefreshToken
        {
            get
            {
                var converter = NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("XERO_RefreshToken"));
                if (converter == null)
                {
                    return "";
                }

                return DecryptString(NSUserDefaults.StandardUserDefaults.StringForKey("XERO_RefreshToken"));
            }

            set
            {
                NSUserDefaults.StandardUserDefaults.SetString(EncryptString(value), "XERO_RefreshToken");
            }
        }

        /// <summary>
        /// Tenant that uploads and imports are sent to; the login methods fill it with the first
        /// company's TenantID.
        /// </summary>
        public string TenantId
        {
            get
            {
                var converter = NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("XERO_TenantId"));
                if (converter == null)
                {
                    return "";
                }

                return DecryptString(NSUserDefaults.StandardUserDefaults.StringForKey("XERO_TenantId"));
            }

            set { NSUserDefaults.StandardUserDefaults.SetString(EncryptString(value), "XERO_TenantId"); }
        }

		/// <summary>
		/// IntForKey gives 0 when nothing is stored, so the default is whichever XeroTransitionType
		/// member has value 0; Enum.ToObject does not check that the stored number is a defined
		/// member.
		/// </summary>
		public XeroTransitionType TransitionType
		{
			get
			{
				int tmp = (int)NSUserDefaults.StandardUserDefaults.IntForKey("XERO_TransitionType");
				return (XeroTransitionType)Enum.ToObject(typeof(XeroTransitionType), tmp);
			}
			set
			{
				NSUserDefaults.StandardUserDefaults.SetInt((int)value, "XERO_TransitionType");
			}
		}

        /// <summary>
        /// Defaults to true until a value is written, because BoolForKey alone would report false
        /// for a missing key.
        /// </summary>
        public bool ImportAccount
        {
            get
            {
                var converter = NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("XERO_ImportAccount"));
                if (converter == null)
                {
                    return true;
                }
                return NSUserDefaults.StandardUserDefaults.BoolForKey("XERO_ImportAccount");
            }

            set { NSUserDefaults.StandardUserDefaults.SetBool(value, "XERO_ImportAccount"); }
        }

        /// <summary>
        /// A missing key gives an empty list. Entries lacking either Name or TenantID are skipped,
        /// so a partly written list yields only its complete companies.
        /// </summary>
        public List<XEROUploadHelper.CompanyInfo> Companies
        {
            get
            {
                var results = new List<XEROUploadHelper.CompanyInfo>();

                NSObject tmp = NSUserDefaults.StandardUserDefaults.ValueForKey(new NSString("XERO_Companies"));
                if (tmp != null)
                {
                    var array = (NSArray)tmp;

                    for (uint i = 0; i < array.Count; i++)
                    {
                        var dict = array.GetItem<NSDictionary>(i);
                        if (dict.ValueForKey(new NSString("Name")) != null && dict.ValueForKey(new NSString("TenantID")) != null)
                        {
                            var info = new XEROUploadHelper.CompanyInfo();
                            info.Name = (NSString)dict.ValueForKey(new NSString("Name"));
							info.TenantID = (string)(NSString)dict.ValueForKey(new NSString("TenantID"));
							results.Add(info);
                        }
                    }
                }
                return results;
            }
            set
            {
                // Each company becomes a dictionary with Name and TenantID, and the whole array
                // replaces the stored one rather than merging with it.
                var array = new NSMutableArray();
                foreach (var info in value)
                {
                    var dict = new NSMutableDictionary();
                    dict.SetValueForKey(new NSString(info.Name), new NSString("Name"));
                    dict.SetValueForKey(new NSString(info.TenantID), new NSString("TenantID"));
                    array.Add(dict);
                }
                NSUserDefaults.StandardUserDefaults.SetValueForKey(array, new NSString("XERO_Companies"));
            }
        }

        /// <summary>
        /// Clears only the login data; LastUpdateTime, TransitionType and ImportAccount stay, so a
        /// later login keeps the import filter and upload settings.
        /// </summary>
        public void RemoveAll()
        {
            NSUserDefaults.StandardUserDefaults.RemoveObject("XERO_AccessToken");
            NSUserDefaults.StandardUserDefaults.RemoveObject("XERO_RefreshToken");
            NSUserDefaults.StandardUserDefaults.RemoveObject("XERO_TenantId");
            NSUserDefaults.StandardUserDefaults.RemoveObject("XERO_Companies");
        }
    }
}
