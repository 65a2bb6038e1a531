// Headless stand-in for Xamarin.Mac's Foundation.NSData and NSError: NSData holds its bytes in unmanaged memory, so
// Bytes is a real pointer that Marshal.Copy can read.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Foundation
{
    [Register("NSData", true)]
    public class NSData : NSObject
    {
        IntPtr bytes;
        int length;

        internal NSData(byte[] data)
        {
            SetBytes(data);
        }

        void SetBytes(byte[] data)
        {
            length = data?.Length ?? 0;
            bytes = Marshal.AllocHGlobal(Math.Max(length, 1));
            if (length > 0)
            {
                Marshal.Copy(data, 0, bytes, length);
            }
        }

        public IntPtr Bytes => bytes;

        public nuint Length => (nuint)length;

        public static NSData FromArray(byte[] buffer) => new NSData(buffer);

        /// <summary>
        /// A missing file gives null, as in Cocoa. A file that exists but cannot be read throws
        /// here, where Cocoa gives null.
        /// </summary>
        public static NSData FromFile(string path) => File.Exists(path) ? new NSData(File.ReadAllBytes(path)) : null;

        public byte[] ToArray()
        {
            var data = new byte[length];
            if (length > 0)
            {
                Marshal.Copy(bytes, data, 0, length);
            }
            return data;
        }

        public override string ToString() => Encoding.UTF8.GetString(ToArray());

        public bool Save(string file, bool auxiliaryFile) => Save(file, auxiliaryFile, out _);

        public bool Save(string file, bool auxiliaryFile, out NSError error)
        {
            error = null;
            try
            {
                if (auxiliaryFile)
                {
                    var tmp = file + ".tmp" + Guid.NewGuid().ToString("N");
                    File.WriteAllBytes(tmp, ToArray());
                    File.Move(tmp, file, true);
                }
                else
                {
                    File.WriteAllBytes(file, ToArray());
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                error = new NSError(new NSString("NSCocoaErrorDomain"), 512, e.Message);
                return false;
            }
        }

        public override bool IsEqual(NSObject anObject) => anObject is NSData d && d.length == length && ((ReadOnlySpan<byte>)d.ToArray()).SequenceEqual(ToArray());

        public override int GetHashCode() => length;
    }

    [Register("NSError", true)]
    public class NSError : NSObject
    {
        public NSError(NSString domain, nint code, NSDictionary userInfo)
        {
            Domain = domain;
            Code = code;
            UserInfo = userInfo ?? new NSDictionary();
        }

        internal NSError(NSString domain, nint code, string description)
            : this(domain, code, new NSDictionary(new NSString("NSLocalizedDescription"), new NSString(description ?? string.Empty)))
        {
        }

        public string Domain { get; }

        public nint Code { get; }

        public NSDictionary UserInfo { get; }

        public string LocalizedDescription => UserInfo?[new NSString("NSLocalizedDescription")]?.ToString()
            ?? $"The operation couldn't be completed. ({Domain} error {Code}.)";

        /// <summary>
        /// Leaves out the user-info dictionary. Cocoa's description appends it as UserInfo={...}
        /// when it holds entries.
        /// </summary>
        public override string Description => $"Error Domain={Domain} Code={Code} \"{LocalizedDescription}\"";
    }
}
