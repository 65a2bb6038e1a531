// Headless stand-in for Xamarin.Mac's NSIndexSet, NSCharacterSet and NSTask (NSTask starts the real process).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Foundation
{
    [Register("NSIndexSet", true)]
    public class NSIndexSet : NSObject, IEnumerable<nuint>
    {
        internal readonly SortedSet<nuint> indexes = new SortedSet<nuint>();

        public NSIndexSet()
        {
        }

        public NSIndexSet(nint value)
        {
            indexes.Add((nuint)(long)value);
        }

        public static NSIndexSet FromIndex(nint value) => new NSIndexSet(value);

        public static NSIndexSet FromArray(int[] items)
        {
            var s = new NSIndexSet();
            foreach (var i in items)
            {
                s.indexes.Add((nuint)i);
            }
            return s;
        }

        public IEnumerator<nuint> GetEnumerator() => indexes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override bool IsEqual(NSObject anObject) => anObject is NSIndexSet s && s.indexes.SetEquals(indexes);

        public override int GetHashCode() => indexes.Count;
    }

    [Register("NSMutableIndexSet", true)]
    public class NSMutableIndexSet : NSIndexSet
    {
        public NSMutableIndexSet()
        {
        }

        public void Add(nuint index) => indexes.Add(index);
    }

    [Register("NSCharacterSet", true)]
    public class NSCharacterSet : NSObject
    {
        readonly Func<int, bool> member;

        NSCharacterSet(Func<int, bool> member)
        {
            this.member = member;
        }

        public static NSCharacterSet FromString(string aString)
        {
            var set = new HashSet<int>();
            for (var i = 0; i < aString.Length; i += char.IsSurrogatePair(aString, i) ? 2 : 1)
            {
                set.Add(char.ConvertToUtf32(aString, i));
            }
            return new NSCharacterSet(set.Contains) { Members = set };
        }

        HashSet<int> Members { get; set; }

        /// <summary>True when every member of the other set is in this one (the other must be a set of listed characters).</summary>
        public bool IsSupersetOf(NSCharacterSet theOtherSet)
        {
            if (theOtherSet.Members == null)
            {
                throw new NotSupportedException("IsSupersetOf needs a set made from a string");
            }
            return theOtherSet.Members.All(member);
        }
    }

    [Register("NSTask", true)]
    public class NSTask : NSObject
    {
        Process process;

        public NSTask()
        {
        }

        public string LaunchPath { get; set; }

        public string[] Arguments { get; set; }

        public string CurrentDirectoryPath { get; set; }

        public NSDictionary Environment { get; set; }

        /// <summary>
        /// Gives 0 both before Launch and while the process is still running. Cocoa's NSTask raises
        /// an exception when terminationStatus is read before the task has exited.
        /// </summary>
        public int TerminationStatus => process != null && process.HasExited ? process.ExitCode : 0;

        /// <summary>Starts the program at LaunchPath with the arguments (stdin/stdout/stderr are the app's own).</summary>
        public void Launch()
        {
            if (process != null)
            {
                throw new InvalidOperationException("task already launched");
            }
            var psi = new ProcessStartInfo(LaunchPath ?? throw new InvalidOperationException("launch path not accessible")) { UseShellExecute = false };
            foreach (var a in Arguments ?? new string[0])
            {
                psi.ArgumentList.Add(a);
            }
            if (CurrentDirectoryPath != null)
            {
                psi.WorkingDirectory = CurrentDirectoryPath;
            }
            if (Environment != null)
            {
                psi.Environment.Clear();
                foreach (var kv in Environment)
                {
                    psi.Environment[kv.Key.ToString()] = kv.Value.ToString();
                }
            }
            try
            {
                process = Process.Start(psi);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new InvalidOperationException("launch path not accessible: " + LaunchPath, e);
            }
            // Writes one log line per launch to standard error. NSTask itself prints nothing.
            Console.Error.WriteLine($"[task] {LaunchPath} {string.Join(" ", Arguments ?? new string[0])}");
        }

        public void WaitUntilExit() => process?.WaitForExit();
    }
}
