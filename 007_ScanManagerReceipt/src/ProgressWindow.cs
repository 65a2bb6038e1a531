/*
 * Defines a progress window and its controller, which loads the window from the "ProgressWindow"
 * nib. When the window loads, the controller starts the processing indicator. When the nib
 * awakens, the controller copies ProgressTitle into the title label, so the title must be set
 * before that point to appear. CloseWindow ends the window's sheet only when the window is
 * attached to a parent.
 */
namespace ScanManagerReceipt
{
    using System;

    using Foundation;

    using AppKit; 
    [Register("ProgressWindow")]
    public class ProgressWindow : NSWindow
    { 
        public ProgressWindow(IntPtr handle) : base(handle)
        {
        } 
        [Export("initWithCoder:")]
        public ProgressWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

    }

    [Register("ProgressWindowController")]
    public class ProgressWindowController : NSWindowController
    {
        // Called when created from unmanaged code
        public ProgressWindowController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ProgressWindowController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public ProgressWindowController() : base("ProgressWindow")
        { 
        }
 

       public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // The outlet check covers a label that is not connected, and a null or empty title
            // keeps the nib's own text.
            if (progressTitle != null && !string.IsNullOrEmpty(ProgressTitle))
            {
                progressTitle.StringValue = ProgressTitle;
            }
        }



        /// <summary>
        /// Hides the base property so callers get a ProgressWindow, and the cast requires the nib's
        /// window to be of that class.
        /// </summary>
        public new ProgressWindow Window
        {
            get { return (ProgressWindow)base.Window; }
        }

        public string ProgressTitle { get; set; }

        #region Private Methods
        internal void CloseWindow()
        {
            if (Window == null)
                return;

            NSWindow sheetParent = Window.SheetParent;
            // A window that is not shown as a sheet has no parent, so it stays open.
            if (sheetParent == null)
                return;

            sheetParent.EndSheet(Window);
        }

        #endregion

        #region Xcode actual method implementation
        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            // Requires the processingIndicator outlet to be connected by the time the window
            // loads.
            processingIndicator.StartProcessing();
        }
        #endregion

        [Outlet]
        ProcessingView processingIndicator { get; set; }

        [Outlet]
        NSTextField progressTitle { get; set; }

        /// <summary>
        /// Each outlet is nulled after it is disposed, so a second call skips it.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (progressTitle != null)
            {
                progressTitle.Dispose();
                progressTitle = null;
            }

            if (processingIndicator != null)
            {
                processingIndicator.Dispose();
                processingIndicator = null;
            }
        }
    }
}
