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

        public NSData()
        {
        }

        protected NSData(IntPtr handle) : base(handle)
        {
        }

        internal NSData(byte[] data)
        {
            SetBytes(data);
        }

        ~NSData()
        {
            if (bytes != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(bytes);
                bytes = IntPtr.Zero;
            }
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

        public byte this[nint idx] => Marshal.ReadByte(bytes, (int)idx);

        public static NSData FromArray(byte[] buffer) => new NSData(buffer);

        public static NSData FromString(string s) => new NSData(Encoding.UTF8.GetBytes(s));

        public static NSData FromString(string s, NSStringEncoding encoding) => new NSData(GetEncoding(encoding).GetBytes(s));

        public static NSData FromFile(string path) => File.Exists(path) ? new NSData(File.ReadAllBytes(path)) : null;

        public static NSData FromUrl(NSUrl url) => url != null && url.IsFileUrl ? FromFile(url.Path) : null;

        public static NSData FromStream(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return new NSData(ms.ToArray());
            }
        }

        public static NSData FromBytes(IntPtr bytes, nuint size)
        {
            var data = new byte[(int)size];
            Marshal.Copy(bytes, data, 0, data.Length);
            return new NSData(data);
        }

        internal static Encoding GetEncoding(NSStringEncoding encoding)
        {
            switch (encoding)
            {
                case NSStringEncoding.ASCIIStringEncoding: return Encoding.ASCII;
                case NSStringEncoding.Unicode: return Encoding.Unicode;
                default: return new UTF8Encoding(false);
            }
        }

        public byte[] ToArray()
        {
            var data = new byte[length];
            if (length > 0)
            {
                Marshal.Copy(bytes, data, 0, length);
            }
            return data;
        }

        public Stream AsStream() => new MemoryStream(ToArray(), false);

        public override string ToString() => Encoding.UTF8.GetString(ToArray());

        public NSString ToString(NSStringEncoding encoding) => new NSString(GetEncoding(encoding).GetString(ToArray()));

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

        public bool Save(NSUrl url, bool auxiliaryFile) => Save(url.Path, auxiliaryFile);

        public override bool IsEqual(NSObject anObject) => anObject is NSData d && d.length == length && ((ReadOnlySpan<byte>)d.ToArray()).SequenceEqual(ToArray());

        public override int GetHashCode() => length;
    }

    [Register("NSMutableData", true)]
    public class NSMutableData : NSData
    {
        public NSMutableData()
        {
        }
    }

    [Register("NSError", true)]
    public class NSError : NSObject
    {
        public NSError()
        {
        }

        public NSError(NSString domain, nint code) : this(domain, code, (NSDictionary)null)
        {
        }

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

        public static NSError FromDomain(NSString domain, nint code) => new NSError(domain, code);

        public static NSError FromDomain(NSString domain, nint code, NSDictionary userInfo) => new NSError(domain, code, userInfo);

        public string Domain { get; }

        public nint Code { get; }

        public NSDictionary UserInfo { get; }

        public string LocalizedDescription => UserInfo?[new NSString("NSLocalizedDescription")]?.ToString()
            ?? $"The operation couldn't be completed. ({Domain} error {Code}.)";

        public string LocalizedFailureReason => UserInfo?[new NSString("NSLocalizedFailureReason")]?.ToString();

        public override string Description => $"Error Domain={Domain} Code={Code} \"{LocalizedDescription}\"";
    }
}
