// Headless stand-in for Xamarin.Mac's Foundation.NSDistributedNotificationCenter: notifications between processes of
// the same user. A post is one XML property-list file (Name, Object, UserInfo) written into a shared folder,
// $HOME/Library/DistributedNotifications; each process that observes watches that folder and delivers the files that
// appear after it started watching to its observers, on the main loop when there is one (as Cocoa delivers them on
// the main run loop). Any program can post by writing such a file (write it under another name, then rename it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
    [Register("NSDistributedNotificationCenter", true)]
    public class NSDistributedNotificationCenter : NSNotificationCenter
    {
        static readonly NSDistributedNotificationCenter defaultCenter = new NSDistributedNotificationCenter();
        readonly HashSet<string> seen = new HashSet<string>();
        Thread watcher;

        public static new NSDistributedNotificationCenter DefaultCenter => defaultCenter;

        /// <summary>The folder the posts are written to.</summary>
        public static string NotificationsDirectory
        {
            get
            {
                var home = Environment.GetEnvironmentVariable("HOME");
                if (string.IsNullOrEmpty(home))
                {
                    home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                }
                return Path.Combine(home, "Library", "DistributedNotifications");
            }
        }

        public override NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject)
        {
            StartWatching();
            return base.AddObserver(aName, notify, fromObject);
        }

        void StartWatching()
        {
            lock (seen)
            {
                if (watcher != null)
                {
                    return;
                }
                Directory.CreateDirectory(NotificationsDirectory);
                seen.UnionWith(Directory.GetFiles(NotificationsDirectory, "*.plist"));
                watcher = new Thread(Watch) { IsBackground = true, Name = "NSDistributedNotificationCenter" };
                watcher.Start();
            }
        }

        void Watch()
        {
            var dir = NotificationsDirectory;
            while (true)
            {
                Thread.Sleep(100);
                string[] files;
                try
                {
                    files = Directory.GetFiles(dir, "*.plist");
                }
                catch (IOException)
                {
                    continue;
                }
                foreach (var file in files.OrderBy(Path.GetFileName, StringComparer.Ordinal))
                {
                    if (!seen.Add(file))
                    {
                        continue;
                    }
                    var data = NSData.FromFile(file);
                    var post = data == null ? null : NSPropertyListSerialization.PropertyListWithData(data, NSPropertyListReadOptions.Immutable, out _, out _) as NSDictionary;
                    var name = post?.ObjectForKey(new NSString("Name"))?.ToString();
                    if (name == null)
                    {
                        continue;
                    }
                    var sender = post.ObjectForKey(new NSString("Object"));
                    var notification = new NSNotification(name, sender, post.ObjectForKey(new NSString("UserInfo")) as NSDictionary);
                    Console.Error.WriteLine($"[distributed] deliver {name}");
                    if (MainLoop.MainThread != null)
                    {
                        MainLoop.Post(() => PostNotification(notification));
                    }
                    else
                    {
                        PostNotification(notification);
                    }
                }
            }
        }
    }
}
