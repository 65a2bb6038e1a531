// Headless stand-in for Xamarin.Mac's AppKit.NSMenu and NSMenuItem: items with titles, tags, states, submenus and
// target/action; a popped-up menu is only recorded (nobody picks an item).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSMenu", true)]
    public partial class NSMenu : NSObject
    {
        readonly List<NSMenuItem> items = new List<NSMenuItem>();

        public NSMenu()
        {
        }

        protected NSMenu(IntPtr handle) : base(handle)
        {
        }

        public virtual string Title { get; set; } = string.Empty;

        public virtual NSMenu Supermenu { get; internal set; }

        /// <summary>
        /// The flag is only stored here; nothing in this stub enables or disables items from it. In
        /// AppKit, when it is on, each item is enabled or disabled through its target's
        /// validateMenuItem:.
        /// </summary>
        public virtual bool AutoEnablesItems { get; set; } = true;

        public virtual bool ShowsStateColumn { get; set; } = true;

        public virtual nint Count => items.Count;

        public virtual NSMenuItem[] ItemArray() => items.ToArray();

        public virtual void AddItem(NSMenuItem newItem) => InsertItem(newItem, items.Count);

        public virtual void InsertItem(NSMenuItem newItem, nint index)
        {
            if (newItem.Menu != null && newItem.Menu != this)
            {
                throw new InvalidOperationException($"Item to be inserted into menu already is in another menu ({newItem.Title})");
            }
            items.Remove(newItem);
            items.Insert((int)Math.Min((long)index, items.Count), newItem);
            newItem.Menu = this;
        }

        public virtual void RemoveItem(NSMenuItem item)
        {
            if (items.Remove(item))
            {
                item.Menu = null;
            }
        }

        public virtual void RemoveAllItems()
        {
            foreach (var i in items)
            {
                i.Menu = null;
            }
            items.Clear();
        }

        internal void RemoveItems(string title)
        {
            foreach (var i in items.Where(i => i.Title == title).ToList())
            {
                RemoveItem(i);
            }
        }

        public virtual NSMenuItem ItemAt(nint index) => index >= 0 && index < items.Count ? items[(int)index] : null;

        public virtual nint IndexOf(NSMenuItem index) => items.IndexOf(index);

        public virtual nint IndexOf(string aTitle) => items.FindIndex(i => i.Title == aTitle);

        /// <summary>Records the pop-up (one stderr line); nobody chooses an item, so it answers false.</summary>
        public virtual bool PopUpMenu(NSMenuItem item, CGPoint location, NSView view)
        {
            Console.Error.WriteLine($"[menu] pop-up with {items.Count} items: {string.Join(", ", items.Where(i => !i.IsSeparatorItem).Select(i => i.Title))}");
            return false;
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (container == "items" && child is NSMenuItem item)
            {
                AddItem(item);
            }
        }

        internal override void NibApply(XElement e)
        {
            Title = NibAttr(e, "title") ?? Title;
            AutoEnablesItems = !NibNo(e, "autoenablesItems");
        }
    }

    [Register("NSMenuItem", true)]
    public partial class NSMenuItem : NSObject
    {
        NSMenu submenu;

        public NSMenuItem()
        {
        }

        public NSMenuItem(string title)
        {
            Title = title ?? string.Empty;
        }

        protected NSMenuItem(IntPtr handle) : base(handle)
        {
        }

        public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

        public virtual bool IsSeparatorItem { get; private set; }

        public virtual string Title { get; set; } = string.Empty;

        public virtual nint Tag { get; set; }

        public virtual NSCellStateValue State { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public virtual bool Hidden { get; set; }

        public virtual NSImage Image { get; set; }

        public virtual string KeyEquivalent { get; set; } = string.Empty;

        public virtual string Identifier { get; set; }

        public virtual NSObject Target { get; set; }

        public virtual Selector Action { get; set; }

        public virtual NSMenu Menu { get; internal set; }

        public virtual NSMenu Submenu
        {
            get => submenu;
            set
            {
                if (submenu != null)
                {
                    submenu.Supermenu = null;
                    submenu.ParentItemRef = null;
                }
                submenu = value;
                if (value != null)
                {
                    // Supermenu is copied from the item's menu only at this moment, and InsertItem
                    // never updates it. So a submenu given to an item before that item is added to
                    // a menu keeps a null Supermenu, whereas AppKit sets the supermenu when the
                    // item is inserted.
                    value.Supermenu = Menu;
                    value.ParentItemRef = this;
                }
            }
        }

        /// <summary>The item whose submenu holds this item.</summary>
        public virtual NSMenuItem ParentItem => Menu?.ParentItemRef;

        /// <summary>Sends the action (target/action up the responder chain).</summary>
        public virtual void PerformAction()
        {
            if (!Enabled)
            {
                return;
            }
            if (Action != null)
            {
                NSApplication.SharedApplication.SendAction(Action, Target, this);
            }
        }

        internal override void NibConnectAction(NSObject target, Selector action)
        {
            Target = target;
            Action = action;
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "submenu" && child is NSMenu m)
            {
                Submenu = m;
            }
        }

        internal override void NibApply(XElement e)
        {
            Title = NibAttr(e, "title") ?? Title;
            Hidden = NibYes(e, "hidden");
            KeyEquivalent = NibAttr(e, "keyEquivalent") ?? KeyEquivalent;
            Identifier = NibAttr(e, "identifier");
        }

        public override string Description => $"<NSMenuItem: {Title}>";
    }

    public partial class NSMenu
    {
        internal NSMenuItem ParentItemRef { get; set; }
    }
}
