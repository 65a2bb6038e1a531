// Headless stand-in for Xamarin.Mac's Foundation.NSNotification and NSNotificationCenter: observers are called
// synchronously on the posting thread, as Cocoa does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    [Register("NSNotification", true)]
    public class NSNotification : NSObject
    {
        public NSNotification(string name, NSObject obj, NSDictionary userInfo)
        {
            Name = name;
            Object = obj;
            UserInfo = userInfo;
        }

        public static NSNotification FromName(string name, NSObject obj) => new NSNotification(name, obj, null);

        public string Name { get; }

        public NSObject Object { get; }

        public NSDictionary UserInfo { get; }
    }

    [Register("NSNotificationCenter", true)]
    public class NSNotificationCenter : NSObject
    {
        sealed class Observer : NSObject
        {
            public string Name;
            public NSObject Sender;
            public Action<NSNotification> Handler;
        }

        static readonly NSNotificationCenter defaultCenter = new NSNotificationCenter();
        readonly List<Observer> observers = new List<Observer>();

        public static NSNotificationCenter DefaultCenter => defaultCenter;

        public virtual NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject)
        {
            var o = new Observer { Name = aName?.ToString(), Handler = notify, Sender = fromObject };
            lock (observers)
            {
                observers.Add(o);
            }
            return o;
        }

        public NSObject AddObserver(NSString aName, Action<NSNotification> notify) => AddObserver(aName, notify, null);

        public void PostNotification(NSNotification notification)
        {
            List<Observer> matching;
            lock (observers)
            {
                matching = observers.Where(o => (o.Name == null || o.Name == notification.Name) && (o.Sender == null || o.Sender == notification.Object)).ToList();
            }
            foreach (var o in matching)
            {
                if (o.Handler != null)
                {
                    o.Handler(notification);
                }
            }
        }

        public void PostNotificationName(string aName, NSObject anObject) => PostNotification(new NSNotification(aName, anObject, null));
    }
}
