// Headless stand-in for Xamarin.Mac's AppKit container views (NSScrollView, NSClipView, NSBox, NSTabView and
// NSTabViewItem, NSSplitView and its delegate): they keep their content views; scrolling moves the clip view's origin.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSClipView", true)]
    public partial class NSClipView : NSView
    {
        NSView documentView;
        CGPoint origin;

        public NSClipView()
        {
        }

        protected NSClipView(IntPtr handle) : base(handle)
        {
        }

        public virtual NSView DocumentView
        {
            get => documentView;
            set
            {
                documentView?.RemoveFromSuperview();
                documentView = value;
                if (value != null)
                {
                    AddSubview(value);
                }
            }
        }

        public virtual NSColor BackgroundColor { get; set; }

        public override CGRect Bounds
        {
            get => new CGRect(origin, Frame.Size);
            set
            {
                origin = value.Location;
                base.Bounds = value;
            }
        }

        public virtual void ScrollToPoint(CGPoint newOrigin)
        {
            origin = newOrigin;
        }

        public override void AddSubview(NSView aView)
        {
            base.AddSubview(aView);
            documentView = documentView ?? aView;
        }
    }

    [Register("NSScrollView", true)]
    public partial class NSScrollView : NSView
    {
        NSClipView contentView;

        protected NSScrollView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSScrollView(NSCoder coder) : base(coder)
        {
        }

        public virtual NSClipView ContentView
        {
            get
            {
                if (contentView == null)
                {
                    ContentView = new NSClipView();
                }
                return contentView;
            }
            set
            {
                contentView?.RemoveFromSuperview();
                contentView = value;
                if (value != null)
                {
                    AddSubview(value);
                }
            }
        }

        public virtual NSView DocumentView
        {
            get => ContentView.DocumentView;
            set => ContentView.DocumentView = value;
        }

        /// <summary>
        /// This is the whole frame size, unlike AppKit, which leaves out the space taken by
        /// scrollers and borders.
        /// </summary>
        public virtual CGSize ContentSize => Frame.Size;

        public virtual bool HasVerticalScroller { get; set; }

        public virtual bool HasHorizontalScroller { get; set; }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "contentView" && child is NSClipView clip)
            {
                ContentView = clip;
            }
            else
            {
                base.NibAttach(key, container, child);
            }
        }

        internal override void NibApply(XElement e)
        {
            base.NibApply(e);
            HasVerticalScroller = !NibNo(e, "hasVerticalScroller");
            HasHorizontalScroller = !NibNo(e, "hasHorizontalScroller");
        }
    }

    [Register("NSBox", true)]
    public partial class NSBox : NSView
    {
        NSView contentView;

        protected NSBox(IntPtr handle) : base(handle)
        {
        }

        public virtual NSView ContentView
        {
            get
            {
                if (contentView == null)
                {
                    ContentView = new NSView();
                }
                return contentView;
            }
            set
            {
                contentView?.RemoveFromSuperview();
                contentView = value;
                if (value != null)
                {
                    AddSubview(value);
                }
            }
        }

        public virtual string Title { get; set; } = string.Empty;

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "contentView" && child is NSView v)
            {
                ContentView = v;
            }
            else
            {
                base.NibAttach(key, container, child);
            }
        }

        internal override void NibApply(XElement e)
        {
            base.NibApply(e);
            Title = NibAttr(e, "title") ?? Title;
        }
    }

    [Register("NSTabViewItem", true)]
    public partial class NSTabViewItem : NSObject
    {
        NSView view;

        protected NSTabViewItem(IntPtr handle) : base(handle)
        {
        }

        public virtual string Label { get; set; } = string.Empty;

        public virtual NSObject Identifier { get; set; }

        public virtual NSTabView TabView { get; internal set; }

        public virtual NSViewController ViewController { get; set; }

        public virtual NSView View
        {
            get => view ?? ViewController?.View;
            set => view = value;
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "view" && child is NSView v)
            {
                View = v;
            }
        }

        internal override void NibApply(XElement e)
        {
            Label = NibAttr(e, "label") ?? Label;
            var id = NibAttr(e, "identifier");
            if (id != null)
            {
                Identifier = new NSString(id);
            }
        }
    }

    [Register("NSTabView", true)]
    public partial class NSTabView : NSView
    {
        readonly List<NSTabViewItem> items = new List<NSTabViewItem>();
        NSTabViewItem selected;

        protected NSTabView(IntPtr handle) : base(handle)
        {
        }

        public virtual NSTabViewItem[] Items => items.ToArray();

        public virtual NSObject Delegate { get; set; }

        public virtual void Add(NSTabViewItem tabViewItem)
        {
            Insert(tabViewItem, items.Count);
        }

        public virtual void Insert(NSTabViewItem tabViewItem, nint index)
        {
            items.Insert((int)index, tabViewItem);
            tabViewItem.TabView = this;
            if (selected == null)
            {
                Select(tabViewItem);
            }
        }

        public virtual void Select(NSTabViewItem tabViewItem)
        {
            var old = selected?.View;
            old?.RemoveFromSuperview();
            selected = tabViewItem;
            var v = tabViewItem?.View;
            if (v != null)
            {
                AddSubview(v);
            }
            // Only the did-select message reaches the delegate. AppKit first asks
            // tabView:shouldSelectTabViewItem: and sends tabView:willSelectTabViewItem:, so here a
            // delegate cannot veto or prepare for a selection.
            Messaging.Send(Delegate, "tabView:didSelectTabViewItem:", this, tabViewItem);
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (container == "tabViewItems" && child is NSTabViewItem item)
            {
                Add(item);
            }
            else
            {
                base.NibAttach(key, container, child);
            }
        }

        internal override bool NibSetOutlet(string property, NSObject destination)
        {
            if (property == "delegate")
            {
                Delegate = destination;
                return true;
            }
            return base.NibSetOutlet(property, destination);
        }
    }

    public interface INSSplitViewDelegate : INativeObject
    {
    }

    [Register("NSSplitViewDelegate", false)]
    public class NSSplitViewDelegate : NSObject, INSSplitViewDelegate
    {
        public NSSplitViewDelegate()
        {
        }

        [Export("splitView:constrainMaxCoordinate:ofSubviewAt:")]
        public virtual nfloat SetMaxCoordinateOfSubview(NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex) => proposedMaximumPosition;

        [Export("splitView:constrainMinCoordinate:ofSubviewAt:")]
        public virtual nfloat SetMinCoordinateOfSubview(NSSplitView splitView, nfloat proposedMinimumPosition, nint subviewDividerIndex) => proposedMinimumPosition;

        [Export("splitView:shouldAdjustSizeOfSubview:")]
        public virtual bool ShouldAdjustSize(NSSplitView splitView, NSView view) => true;
    }

    public enum NSSplitViewDividerStyle : long
    {
        Thick = 1,
        Thin = 2,
        PaneSplitter = 3,
    }

    [Register("NSSplitView", true)]
    public partial class NSSplitView : NSView
    {
        NSObject delegateObject;

        protected NSSplitView(IntPtr handle) : base(handle)
        {
        }

        public virtual INSSplitViewDelegate Delegate
        {
            get => delegateObject as INSSplitViewDelegate;
            set => delegateObject = value as NSObject;
        }

        public virtual bool IsVertical { get; set; }

        public virtual NSSplitViewDividerStyle DividerStyle { get; set; } = NSSplitViewDividerStyle.Thick;

        public virtual nfloat DividerThickness => DividerStyle == NSSplitViewDividerStyle.Thin ? 1 : DividerStyle == NSSplitViewDividerStyle.PaneSplitter ? 10 : 9;

        public virtual NSView[] ArrangedSubviews => Subviews;

        nfloat Extent(NSView v) => IsVertical ? v.Frame.Width : v.Frame.Height;

        nfloat Length => IsVertical ? Frame.Width : Frame.Height;

        public virtual nfloat MaxPositionOfDivider(nint dividerIndex)
        {
            var views = Subviews;
            nfloat pos = Length;
            for (var i = views.Length - 1; i > dividerIndex + 1 && i >= 0; i--)
            {
                pos -= Extent(views[i]) + DividerThickness;
            }
            return pos - DividerThickness;
        }

        /// <summary>Lays the subviews side by side over the split view's length (views the delegate fixes keep their size).</summary>
        public virtual void AdjustSubviews()
        {
            var views = Subviews.Where(v => !v.Hidden).ToArray();
            if (views.Length == 0)
            {
                return;
            }
            var flexible = views.Where(v => delegateObject == null || !Messaging.Responds(delegateObject, "splitView:shouldAdjustSizeOfSubview:")
                || (bool)Messaging.Send(delegateObject, "splitView:shouldAdjustSizeOfSubview:", this, v)).ToList();
            nfloat used = 0;
            foreach (var v in views)
            {
                used += Extent(v);
            }
            used += DividerThickness * (views.Length - 1);
            var extra = Length - used;
            if (flexible.Count > 0 && extra != 0)
            {
                // The extra or missing length is split equally among the flexible views, unlike
                // AppKit, which resizes subviews in proportion to their sizes. For example, a
                // vertical split 409 wide with views 100 and 200 and one Thick divider gives used
                // 309 and extra 100. Each view gets a share of 50, so the views become 150 and
                // 250, placed at x 0 and 159.
                var share = extra / flexible.Count;
                foreach (var v in flexible)
                {
                    var size = Extent(v) + share;
                    v.SetFrameSize(IsVertical ? new CGSize(size < 0 ? 0 : size, Frame.Height) : new CGSize(Frame.Width, size < 0 ? 0 : size));
                }
            }
            nfloat pos = 0;
            foreach (var v in views)
            {
                v.SetFrameOrigin(IsVertical ? new CGPoint(pos, 0) : new CGPoint(0, pos));
                pos += Extent(v) + DividerThickness;
            }
        }

        internal override bool NibSetOutlet(string property, NSObject destination)
        {
            if (property == "delegate")
            {
                delegateObject = destination;
                return true;
            }
            return base.NibSetOutlet(property, destination);
        }
    }
}
