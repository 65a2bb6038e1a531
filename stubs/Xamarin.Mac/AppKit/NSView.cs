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
        WidthSizable = 2,
        HeightSizable = 16,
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

        protected NSView(IntPtr handle) : base(handle)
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

        /// <summary>
        /// Bounds here is always the frame's size at origin zero, and setting it changes the
        /// frame's size and drops the given origin. AppKit keeps bounds apart from the frame: a
        /// bounds origin or size can differ from the frame, and setting one does not move or resize
        /// the view.
        /// </summary>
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
            // The new view gets no ViewDidMoveToSuperview call on this path, unlike AddSubview. In
            // AppKit, every change of a view's superview calls it.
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

        public virtual void AddTrackingArea(NSTrackingArea trackingArea)
        {
            trackingAreas.Add(trackingArea);
        }

        /// <summary>
        /// Only a direct NSClipView superview is scrolled, and the point is passed on unconverted.
        /// AppKit scrolls the nearest enclosing clip view at any depth, after converting the point
        /// from the view's coordinates to the clip view's.
        /// </summary>
        public virtual void ScrollPoint(CGPoint aPoint)
        {
            (Superview as NSClipView)?.ScrollToPoint(aPoint);
        }

        [Export("drawRect:")]
        public virtual void DrawRect(CGRect dirtyRect)
        {
        }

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
                case "menu":
                    Menu = destination as NSMenu;
                    return true;
            }
            return false;
        }

        internal override void NibApply(System.Xml.Linq.XElement e)
        {
            Identifier = NibAttr(e, "identifier");
        }
    }

    [Flags]
    public enum NSTrackingAreaOptions : ulong
    {
        MouseEnteredAndExited = 1,
        ActiveAlways = 128,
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
        protected NSLayoutConstraint(IntPtr handle) : base(handle)
        {
        }
    }
}
