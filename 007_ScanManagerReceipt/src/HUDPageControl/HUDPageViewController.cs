using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt.HUDPageControl
{
    /// <summary>
    /// Floating page counter with previous/next buttons over the image preview (nib
    /// HUDPageView). Setting TotalPageCount goes back to the first page; every change of the
    /// selected page raises PageChanged. The buttons only raise PrevButtonPressed and
    /// NextButtonPressed: the owner decides the new page.
    /// </summary>
    [Register("HUDPageViewController")]
    public class HUDPageViewController : NSViewController
    {
        int totalPageCount;
        int selectedPageIndex;
        bool isHudActive;

        public event EventHandler PageChanged;
        public event EventHandler PrevButtonPressed;
        public event EventHandler NextButtonPressed;

        public HUDPageViewController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public HUDPageViewController(NSCoder coder) : base(coder)
        {
        }

        public HUDPageViewController() : base("HUDPageView", NSBundle.MainBundle)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            UpdateView();
        }

        /// <summary>
        /// Shows the HUD while true, hides it while false.
        /// </summary>
        public bool IsHudActive
        {
            get { return isHudActive; }
            set
            {
                isHudActive = value;
                View.Hidden = !value;
            }
        }

        public int TotalPageCount
        {
            get { return totalPageCount; }
            set
            {
                totalPageCount = Math.Max(0, value);
                selectedPageIndex = 0;
                UpdateView();
                PageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Kept inside 0 .. TotalPageCount - 1 (0 when there are no pages).
        /// </summary>
        public int SelectedPageIndex
        {
            get { return selectedPageIndex; }
            set
            {
                var index = Math.Max(0, Math.Min(totalPageCount - 1, value));
                if (index == selectedPageIndex)
                {
                    return;
                }
                selectedPageIndex = index;
                UpdateView();
                PageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        void UpdateView()
        {
            if (pageLabel != null)
            {
                pageLabel.StringValue = totalPageCount > 0 ? (selectedPageIndex + 1) + " / " + totalPageCount : string.Empty;
            }
            if (prevButton != null)
            {
                prevButton.Enabled = selectedPageIndex > 0;
            }
            if (nextButton != null)
            {
                nextButton.Enabled = selectedPageIndex < totalPageCount - 1;
            }
        }

        [Outlet]
        NSTextField pageLabel { get; set; }

        [Outlet]
        NSButton prevButton { get; set; }

        [Outlet]
        NSButton nextButton { get; set; }

        [Action("prevButtonTapped:")]
        void prevButtonTapped(NSObject sender)
        {
            PrevButtonPressed?.Invoke(this, EventArgs.Empty);
        }

        [Action("nextButtonTapped:")]
        void nextButtonTapped(NSObject sender)
        {
            NextButtonPressed?.Invoke(this, EventArgs.Empty);
        }
    }
}
