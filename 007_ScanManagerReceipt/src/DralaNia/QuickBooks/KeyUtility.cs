/*
 * Encrypts UTF-8 text with DES into Base64 and decrypts it back, using one key string as the
 * source of both the DES key and the IV. EncryptString and DecryptString each turn the key into
 * bytes and fit them to the provider's sizes with ResizeBytesArray. They then pass the work to
 * EncryptBytes or DecryptFromStream, which do the stream handling. An ArgumentException raised
 * along the way is rethrown as a bare CryptographicException, and the original exception is not
 * kept.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DralaNia.QuickBooks
{
	static class KeyUtility
	{
		public static string EncryptString(string text, string key)
		{
			var bytesForText = Encoding.UTF8.GetBytes(text);
			using (var des = new DESCryptoServiceProvider())
			{
				var keyInBytes = Encoding.UTF8.GetBytes(key);
				des.Key = ResizeBytesArray(keyInBytes, des.Key.Length);
				// DES keys and IVs are both 8 bytes, so the IV comes out byte-for-byte equal to
				// the key.
				des.IV = ResizeBytesArray(keyInBytes, des.IV.Length);

				try
				{
					return EncryptBytes(bytesForText, des);
				}
				catch (ArgumentException)
				{
					throw new CryptographicException();
				}
			}
		}

		static string EncryptBytes(byte[] bytesIn, DESCryptoServiceProvider des)
		{
			using (var msOut = new MemoryStream())
			{
				using (var encryptor = des.CreateEncryptor())
				{
					using (var encryptStream = new CryptoStream(msOut, encryptor, CryptoStreamMode.Write))
					{
						encryptStream.Write(bytesIn, 0, bytesIn.Length);
						// Writes the padded last block; without it the output would be missing its
						// final block.
						encryptStream.FlushFinalBlock();
					}
					// MemoryStream.ToArray still works after the CryptoStream has closed msOut.
					return Convert.ToBase64String(msOut.ToArray());
				}
			}
		}

		public static string DecryptString(string text, string key)
		{
			using (var des = new DESCryptoServiceProvider())
			{
				try
				{
					var keyInBytes = Encoding.UTF8.GetBytes(key);
					des.Key = ResizeBytesArray(keyInBytes, des.Key.Length);
					des.IV = ResizeBytesArray(keyInBytes, des.IV.Length);

					// A malformed Base64 string throws FormatException, which is not an
					// ArgumentException and so is not rewrapped.
					using (var msIn = new MemoryStream(Convert.FromBase64String(text)))
					{
						return DecryptFromStream(des, msIn);
					}
				}
				catch (ArgumentException)
				{
					throw new CryptographicException();
				}
			}
		}

		static string DecryptFromStream(DESCryptoServiceProvider des, MemoryStream msIn)
		{
			using (var decryptor = des.CreateDecryptor())
			{
				using (var decryptStream = new CryptoStream(msIn, decryptor, CryptoStreamMode.Read))
				{
					using (var srDecrypt = new StreamReader(decryptStream, Encoding.UTF8))
					{
						return srDecrypt.ReadToEnd();
					}
				}
			}
		}

		/// <summary>
		/// A short input is zero-padded; for example, key "abc" gives 61 62 63 followed by five
		/// zero bytes.
		/// </summary>
		static byte[] ResizeBytesArray(byte[] bytes, int newSize)
		{
			var newBytes = new byte[newSize];
			if (bytes.Length <= newSize)
			{
				for (int i = 0; i < bytes.Length; i++)
				{
					newBytes[i] = bytes[i];
				}
			}
			else
			{
				// A long input is XOR-folded round the array; for example, 10 bytes into 8 XORs
				// bytes 8 and 9 into slots 0 and 1.
				int pos = 0;
				for (int i = 0; i < bytes.Length; i++)
				{
					newBytes[pos++] ^= bytes[i];
					if (pos >= newBytes.Length)
						pos = 0;
				}
			}

			return newBytes;
		}
	}
}
