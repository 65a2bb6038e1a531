// Headless stand-in for Xamarin.Mac's AppKit.NSView: nothing is drawn; a view keeps its frame, flags and its place
// in the hierarchy (Superview, Subviews, Window). Partial: the imaging part of the stand-in may add members.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    [Flags]
    public enum NSViewResizingMask : ulong
    {
        NotSizable = 0,
        MinXMargin = 1,
        WidthSizable = 2,
        MaxXMargin = 4,
        MinYMargin = 8,
        HeightSizable = 16,
        MaxYMargin = 32,
    }

    [Register("NSView", true)]
    public partial class NSView : NSResponder
    {
        readonly List<NSView> subviews = new List<NSView>();
        readonly List<NSTrackingArea> trackingAreas = new List<NSTrackingArea>();
        CGRect frame;
        CALayer layer;
        bool wantsLayer;
        internal NSWindow window;
        internal NSViewController viewController;

        public NSView()
        {
        }

        public NSView(CGRect frameRect)
        {
            frame = frameRect;
        }

        protected NSView(IntPtr handle) : base(handle)
        {
        }

        protected NSView(NSObjectFlag t) : base(t)
        {
        }

        [Export("initWithCoder:")]
        public NSView(NSCoder coder) : base(coder)
        {
        }

        public virtual CGRect Frame
        {
            get => frame;
            set => frame = value;
        }

        public virtual CGRect Bounds
        {
            get => new CGRect(CGPoint.Empty, frame.Size);
            set => frame.Size = value.Size;
        }

        public virtual NSView Superview { get; private set; }

        public virtual NSView[] Subviews
        {
            get => subviews.ToArray();
            set
            {
                foreach (var v in subviews.ToArray())
                {
                    v.RemoveFromSuperview();
                }
                foreach (var v in value ?? new NSView[0])
                {
                    AddSubview(v);
                }
            }
        }

        /// <summary>The window whose content this view is part of.</summary>
        public virtual NSWindow Window => window ?? Superview?.Window;

        public override NSResponder NextResponder
        {
            get => base.NextResponder ?? (NSResponder)viewController ?? (NSResponder)Superview ?? window;
            set => base.NextResponder = value;
        }

        public virtual bool Hidden { get; set; }

        /// <summary>True when the view or one of its ancestors is hidden.</summary>
        public virtual bool IsHiddenOrHasHiddenAncestor => Hidden || (Superview?.IsHiddenOrHasHiddenAncestor ?? false);

        public virtual nfloat AlphaValue { get; set; } = 1;

        public virtual string ToolTip { get; set; }

        public virtual string Identifier { get; set; }

        public virtual nint Tag { get; set; }

        public virtual bool NeedsDisplay { get; set; }

        public virtual bool NeedsLayout { get; set; }

        public virtual bool AutoresizesSubviews { get; set; } = true;

        public virtual NSViewResizingMask AutoresizingMask { get; set; }

        public virtual bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;

        public virtual NSView NextKeyView { get; set; }

        public virtual bool WantsLayer
        {
            get => wantsLayer;
            set
            {
                wantsLayer = value;
                if (value && layer == null)
                {
                    layer = new CALayer();
                }
            }
        }

        public virtual CALayer Layer
        {
            get => layer;
            set => layer = value;
        }

        public virtual NSTrackingArea[] TrackingAreas => trackingAreas.ToArray();

        public virtual void AddSubview(NSView aView)
        {
            if (aView == null || aView == this)
            {
                return;
            }
            aView.RemoveFromSuperview();
            subviews.Add(aView);
            aView.Superview = this;
            aView.ViewDidMoveToSuperview();
            NotifyAppear(aView, null);
        }

        public virtual void AddSubview(NSView aView, NSWindowOrderingMode place, NSView otherView)
        {
            if (aView == null)
            {
                return;
            }
            aView.RemoveFromSuperview();
            var i = otherView == null ? -1 : subviews.IndexOf(otherView);
            if (i < 0)
            {
                subviews.Insert(place == NSWindowOrderingMode.Below ? 0 : subviews.Count, aView);
            }
            else
            {
                subviews.Insert(place == NSWindowOrderingMode.Below ? i : i + 1, aView);
            }
            aView.Superview = this;
            aView.ViewDidMoveToSuperview();
            NotifyAppear(aView, null);
        }

        public virtual void RemoveFromSuperview()
        {
            if (Superview != null)
            {
                if (Window != null && Window.IsVisible)
                {
                    NotifyDisappear(this, null);
                }
                Superview.subviews.Remove(this);
                Superview = null;
                ViewDidMoveToSuperview();
            }
        }

        public virtual void ReplaceSubviewWith(NSView oldView, NSView newView)
        {
            var i = subviews.IndexOf(oldView);
            if (i < 0)
            {
                AddSubview(newView);
                return;
            }
            oldView.RemoveFromSuperview();
            newView.RemoveFromSuperview();
            subviews.Insert(i, newView);
            newView.Superview = this;
            NotifyAppear(newView, null);
        }

        /// <summary>
        /// In a window on screen, the controllers of the view and of the views under it appear, parents first (AppKit
        /// tells a view's controller when the view enters or leaves a window, whether or not it is a child controller).
        /// </summary>
        internal static void NotifyAppear(NSView view, NSViewController except)
        {
            if (view == null || view.Window == null || !view.Window.IsVisible)
            {
                return;
            }
            if (view.viewController != null && view.viewController != except)
            {
                view.viewController.NotifyAppear();
            }
            foreach (var v in view.subviews.ToArray())
            {
                NotifyAppear(v, except);
            }
        }

        /// <summary>The controllers of the view and of the views under it disappear, innermost first.</summary>
        internal static void NotifyDisappear(NSView view, NSViewController except)
        {
            if (view == null)
            {
                return;
            }
            foreach (var v in view.subviews.ToArray())
            {
                NotifyDisappear(v, except);
            }
            if (view.viewController != null && view.viewController != except)
            {
                view.viewController.NotifyDisappear();
            }
        }

        [Export("viewDidMoveToSuperview")]
        public virtual void ViewDidMoveToSuperview()
        {
        }

        public virtual bool IsDescendantOf(NSView aView)
        {
            for (var v = this; v != null; v = v.Superview)
            {
                if (v == aView)
                {
                    return true;
                }
            }
            return false;
        }

        public virtual NSView ViewWithTag(nint aTag)
        {
            if (Tag == aTag)
            {
                return this;
            }
            return subviews.Select(v => v.ViewWithTag(aTag)).FirstOrDefault(v => v != null);
        }

        public virtual void SetFrameOrigin(CGPoint newOrigin)
        {
            var f = Frame;
            f.Location = newOrigin;
            Frame = f;
        }

        public virtual void SetFrameSize(CGSize newSize)
        {
            var f = Frame;
            f.Size = newSize;
            Frame = f;
        }

        /// <summary>Origin of this view in window coordinates (flipped views are not modelled).</summary>
        CGPoint OriginInWindow()
        {
            nfloat x = 0, y = 0;
            for (var v = this; v != null; v = v.Superview)
            {
                x += v.Frame.X;
                y += v.Frame.Y;
            }
            return new CGPoint(x, y);
        }

        public virtual CGPoint ConvertPointToView(CGPoint aPoint, NSView aView)
        {
            var mine = OriginInWindow();
            var other = aView?.OriginInWindow() ?? CGPoint.Empty;
            return new CGPoint(aPoint.X + mine.X - other.X, aPoint.Y + mine.Y - other.Y);
        }

        public virtual CGPoint ConvertPointFromView(CGPoint aPoint, NSView aView)
        {
            var mine = OriginInWindow();
            var other = aView?.OriginInWindow() ?? CGPoint.Empty;
            return new CGPoint(aPoint.X + other.X - mine.X, aPoint.Y + other.Y - mine.Y);
        }

        public virtual CGRect ConvertRectToView(CGRect aRect, NSView aView) => new CGRect(ConvertPointToView(aRect.Location, aView), aRect.Size);

        public virtual CGRect ConvertRectFromView(CGRect aRect, NSView aView) => new CGRect(ConvertPointFromView(aRect.Location, aView), aRect.Size);

        public virtual void AddTrackingArea(NSTrackingArea trackingArea)
        {
            trackingAreas.Add(trackingArea);
        }

        public virtual void RemoveTrackingArea(NSTrackingArea trackingArea)
        {
            trackingAreas.Remove(trackingArea);
        }

        [Export("updateTrackingAreas")]
        public virtual void UpdateTrackingAreas()
        {
        }

        public virtual void ScrollPoint(CGPoint aPoint)
        {
            (Superview as NSClipView)?.ScrollToPoint(aPoint);
        }

        [Export("drawRect:")]
        public virtual void DrawRect(CGRect dirtyRect)
        {
        }

        public virtual void Display()
        {
            DrawRect(Bounds);
        }

        public virtual void SetNeedsDisplayInRect(CGRect invalidRect)
        {
            NeedsDisplay = true;
        }

        [Export("layout")]
        public virtual void Layout()
        {
        }

        public virtual void LayoutSubtreeIfNeeded()
        {
            NeedsLayout = false;
        }

        public virtual bool IsFlipped => false;

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (container == "subviews" && child is NSView v)
            {
                AddSubview(v);
            }
            else if (key == "menu" && child is NSMenu m)
            {
                Menu = m;
            }
        }

        internal override bool NibSetOutlet(string property, NSObject destination)
        {
            switch (property)
            {
                case "nextKeyView":
                    NextKeyView = destination as NSView;
                    return true;
                case "menu":
                    Menu = destination as NSMenu;
                    return true;
            }
            return false;
        }

        internal override void NibApply(System.Xml.Linq.XElement e)
        {
            Hidden = NibYes(e, "hidden");
            Identifier = NibAttr(e, "identifier");
            ToolTip = NibAttr(e, "toolTip") ?? ToolTip;
            if (long.TryParse(NibAttr(e, "tag"), out var tag))
            {
                Tag = (nint)tag;
            }
            var rect = e.Elements("rect").FirstOrDefault(r => (string)r.Attribute("key") == "frame");
            if (rect != null)
            {
                Frame = new CGRect((double?)rect.Attribute("x") ?? 0, (double?)rect.Attribute("y") ?? 0, (double?)rect.Attribute("width") ?? 0, (double?)rect.Attribute("height") ?? 0);
            }
        }

        public virtual void AddConstraint(NSLayoutConstraint constraint)
        {
        }

        public virtual void RemoveConstraint(NSLayoutConstraint constraint)
        {
        }
    }

    public enum NSWindowOrderingMode : long
    {
        Below = -1,
        Out = 0,
        Above = 1,
    }

    [Flags]
    public enum NSTrackingAreaOptions : ulong
    {
        MouseEnteredAndExited = 1,
        MouseMoved = 2,
        CursorUpdate = 4,
        ActiveWhenFirstResponder = 16,
        ActiveInKeyWindow = 32,
        ActiveInActiveApp = 64,
        ActiveAlways = 128,
        AssumeInside = 256,
        InVisibleRect = 512,
        EnabledDuringMouseDrag = 1024,
    }

    [Register("NSTrackingArea", true)]
    public class NSTrackingArea : NSObject
    {
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
        {
            Rect = rect;
            Options = options;
            Owner = owner;
            UserInfo = userInfo;
        }

        public CGRect Rect { get; }

        public NSTrackingAreaOptions Options { get; }

        public NSObject Owner { get; }

        public NSDictionary UserInfo { get; }
    }

    [Register("NSLayoutConstraint", true)]
    public class NSLayoutConstraint : NSObject
    {
        public NSLayoutConstraint()
        {
        }

        protected NSLayoutConstraint(IntPtr handle) : base(handle)
        {
        }

        public virtual nfloat Constant { get; set; }

        public virtual bool Active { get; set; } = true;

        public virtual float Priority { get; set; } = 1000;
    }
}
