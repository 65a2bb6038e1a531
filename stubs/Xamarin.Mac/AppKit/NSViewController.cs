// Headless stand-in for Xamarin.Mac's AppKit.NSViewController: a controller made with a nib name loads
// Resources/<name>.xib the first time View is read (outlets, actions, AwakeFromNib, then ViewDidLoad). Appear and
// disappear calls follow the window the view is shown in (content view controllers, their children and any
// controller whose view is in that window, as AppKit tells a view's controller when the view enters or leaves it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
    [Flags]
    public enum NSViewControllerTransitionOptions : ulong
    {
        Crossfade = 1,
    }

    [Register("NSViewController", true)]
    public partial class NSViewController : NSResponder
    {
        NSView view;
        bool loading;
        bool appeared;
        readonly List<NSViewController> children = new List<NSViewController>();
        NSObject representedObject;

        protected NSViewController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public NSViewController(NSCoder coder) : base(coder)
        {
        }

        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull)
        {
            NibName = nibNameOrNull;
            NibBundle = nibBundleOrNull;
        }

        public virtual string NibName { get; }

        public virtual NSBundle NibBundle { get; }

        public virtual string Title { get; set; }

        public virtual string Identifier { get; set; }

        public virtual NSStoryboard Storyboard { get; internal set; }

        public virtual NSObject RepresentedObject
        {
            get => representedObject;
            set => representedObject = value;
        }

        public virtual NSViewController ParentViewController { get; private set; }

        public virtual NSViewController[] ChildViewControllers => children.ToArray();

        /// <summary>The view; read first, it loads the nib and calls ViewDidLoad.</summary>
        public virtual NSView View
        {
            get
            {
                if (view == null && !loading)
                {
                    loading = true;
                    try
                    {
                        LoadView();
                        if (view == null)
                        {
                            SetView(new NSView());
                        }
                        ViewDidLoad();
                    }
                    finally
                    {
                        loading = false;
                    }
                }
                return view;
            }
            set => SetView(value);
        }

        internal void SetView(NSView value)
        {
            if (view != null && view.viewController == this)
            {
                view.viewController = null;
            }
            view = value;
            if (value != null)
            {
                value.viewController = this;
            }
        }

        /// <summary>The view as the storyboard loader sets it, without loading anything.</summary>
        internal NSView LoadedView => view;

        [Export("loadView")]
        public virtual void LoadView()
        {
            if (NibName != null)
            {
                var top = NibLoader.LoadNib(NibName, this);
                if (view == null)
                {
                    SetView(top?.OfType<NSView>().FirstOrDefault());
                }
            }
        }

        public override NSResponder NextResponder
        {
            get => base.NextResponder ?? (NSResponder)view?.Superview ?? view?.Window;
            set => base.NextResponder = value;
        }

        [Export("viewDidLoad")]
        public virtual void ViewDidLoad()
        {
        }

        [Export("viewWillAppear")]
        public virtual void ViewWillAppear()
        {
        }

        [Export("viewDidAppear")]
        public virtual void ViewDidAppear()
        {
        }

        [Export("viewWillDisappear")]
        public virtual void ViewWillDisappear()
        {
        }

        [Export("viewDidDisappear")]
        public virtual void ViewDidDisappear()
        {
        }

        [Export("viewWillLayout")]
        public virtual void ViewWillLayout()
        {
        }

        [Export("viewDidLayout")]
        public virtual void ViewDidLayout()
        {
        }

        /// <summary>The view went on screen (its window shown, or it was put into a shown window).</summary>
        internal void NotifyAppear()
        {
            if (appeared)
            {
                return;
            }
            appeared = true;
            ViewWillAppear();
            // This stub runs the layout calls once per appearance, between the appear calls.
            // AppKit calls ViewWillLayout and ViewDidLayout on every layout pass of the view, for
            // example after a resize, not only when the view appears.
            ViewWillLayout();
            ViewDidLayout();
            ViewDidAppear();
        }

        internal void NotifyDisappear()
        {
            if (!appeared)
            {
                return;
            }
            ViewWillDisappear();
            appeared = false;
            ViewDidDisappear();
        }

        public virtual void AddChildViewController(NSViewController childViewController)
        {
            InsertChildViewController(childViewController, children.Count);
        }

        public virtual void InsertChildViewController(NSViewController childViewController, nint index)
        {
            childViewController.RemoveFromParentViewController();
            children.Insert((int)Math.Min((long)index, children.Count), childViewController);
            childViewController.ParentViewController = this;
        }

        public virtual void RemoveFromParentViewController()
        {
            if (ParentViewController != null)
            {
                ParentViewController.children.Remove(this);
                ParentViewController = null;
            }
        }

        /// <summary>Puts toViewController's view where fromViewController's view is, then calls the completion.</summary>
        public virtual void TransitionFromViewController(NSViewController fromViewController, NSViewController toViewController, NSViewControllerTransitionOptions options, Action completion)
        {
            // This stub ignores the options and animates nothing. It swaps the views at once and
            // runs the completion before returning, while AppKit animates the change as the
            // options ask and calls the completion when the animation ends.
            var fromView = fromViewController.View;
            var toView = toViewController.View;
            var parent = fromView.Superview;
            if (parent != null)
            {
                toView.Frame = fromView.Frame;
                parent.ReplaceSubviewWith(fromView, toView);
            }
            completion?.Invoke();
        }

        internal override bool NibSetOutlet(string property, NSObject destination)
        {
            if (property == "view" && destination is NSView v)
            {
                SetView(v);
                return true;
            }
            return false;
        }

        internal override void NibAttach(string key, string container, NSObject child)
        {
            if (key == "view" && child is NSView v)
            {
                SetView(v);
            }
        }

        internal override void NibApply(XElement e)
        {
            Title = NibAttr(e, "title") ?? Title;
            Identifier = NibAttr(e, "identifier");
        }
    }
}
