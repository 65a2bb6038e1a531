// Headless stand-in for Xamarin.Mac's ObjCRuntime (no Objective-C runtime): selectors, the handle table, the
// main-thread loop that NSApplication and InvokeOnMainThread use.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Foundation;

namespace ObjCRuntime
{
    /// <summary>Anything with a native handle.</summary>
    public interface INativeObject
    {
        IntPtr Handle { get; }
    }

    /// <summary>An Objective-C selector, kept by name ("onSave:").</summary>
    public class Selector : IEquatable<Selector>
    {
        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Equals(Selector other) => other != null && other.Name == Name;

        public override bool Equals(object obj) => Equals(obj as Selector);

        public override int GetHashCode() => Name?.GetHashCode() ?? 0;

        public override string ToString() => Name;
    }

    /// <summary>Handle table: every NSObject gets a unique handle that maps back to the object.</summary>
    public static class Runtime
    {
        static long next = 0x1000;
        static readonly ConcurrentDictionary<IntPtr, WeakReference<NSObject>> objects = new ConcurrentDictionary<IntPtr, WeakReference<NSObject>>();

        internal static IntPtr Register(NSObject obj, IntPtr handle)
        {
            if (handle == IntPtr.Zero || objects.TryGetValue(handle, out var old) && old.TryGetTarget(out var o) && o != obj)
            {
                handle = new IntPtr(Interlocked.Add(ref next, 16));
            }
            objects[handle] = new WeakReference<NSObject>(obj);
            return handle;
        }

        public static NSObject GetNSObject(IntPtr handle)
        {
            return handle != IntPtr.Zero && objects.TryGetValue(handle, out var w) && w.TryGetTarget(out var o) ? o : null;
        }
    }

    /// <summary>
    /// The one main-thread loop of the stand-in. NSApplication.Main and every modal run pump it;
    /// InvokeOnMainThread, BeginInvokeOnMainThread and the main thread's SynchronizationContext post to it.
    /// Before a loop has run, the thread that first pumps or asks becomes the main thread.
    /// </summary>
    public static class MainLoop
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread mainThread;

        public static Thread MainThread => mainThread;

        public static bool IsMainThread => mainThread == null || Thread.CurrentThread == mainThread;

        /// <summary>Makes the current thread the main thread and installs the loop's SynchronizationContext.</summary>
        public static void Attach()
        {
            mainThread = Thread.CurrentThread;
            if (!(SynchronizationContext.Current is MainLoopSynchronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext());
            }
        }

        /// <summary>The loop has ended (NSApplication.Main returned): no thread is the main thread any more.</summary>
        public static void Detach()
        {
            if (Thread.CurrentThread == mainThread)
            {
                mainThread = null;
                if (SynchronizationContext.Current is MainLoopSynchronizationContext)
                {
                    SynchronizationContext.SetSynchronizationContext(null);
                }
            }
        }

        public static void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>Runs the action on the main thread and waits for it (inline when already there).</summary>
        public static void Send(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new AggregateException(error);
            }
        }

        /// <summary>Runs posted work on this thread until <paramref name="done"/> says stop.</summary>
        /// <remarks>
        /// Outside NSApplication.Main (a test running a modal window), the thread is the main thread only while it
        /// pumps, so that afterwards InvokeOnMainThread from a worker runs at once instead of waiting for a loop.
        /// </remarks>
        public static void RunUntil(Func<bool> done)
        {
            var previousThread = mainThread;
            var previousContext = SynchronizationContext.Current;
            if (previousThread != null && Thread.CurrentThread != previousThread)
            {
                // The loop runs on its own main thread: wait for it there.
                while (!done())
                {
                    Thread.Sleep(20);
                }
                return;
            }
            if (mainThread == null)
            {
                Attach();
            }
            try
            {
                while (!done())
                {
                    if (queue.TryTake(out var action, 20))
                    {
                        action();
                    }
                }
            }
            finally
            {
                if (previousThread == null)
                {
                    mainThread = null;
                    SynchronizationContext.SetSynchronizationContext(previousContext);
                }
            }
        }
    }

    /// <summary>Posts continuations to the main loop.</summary>
    public sealed class MainLoopSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => MainLoop.Send(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }
}
