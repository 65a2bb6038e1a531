/*
 * Drives an image preview pane with a scrollable, zoomable image view, a zoom slider, fit and zoom
 * buttons, a page navigator overlay shown on hover, and a pop-up menu for rotating or deleting
 * pages. The page count and selected index are stored in an embedded HUDPageViewController. This
 * class forwards them and re-raises that controller's page changes. Zoom state is spread across
 * zoomMode, the scroll view's Scale and the slider position. Outlets exist only after the NIB
 * loads, so AwakeFromNib wires the events and disables the controls until an image is set. Rotate
 * and delete requests are only raised as events for the owner to act on.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using ScanManagerReceipt.HUDPageControl;

namespace ScanManagerReceipt
{
  [Register ("ImagePreviewController")]
  public partial class ImagePreviewController : NSViewController
  {
    /// <summary>
    /// Defaults to Width, so the first image set through Image is fitted to the pane width; in
    /// None, a later image load stays at scale 100 without refitting.
    /// </summary>
    PreviewZoomMode zoomMode = PreviewZoomMode.Width;

    /// <summary>
    /// Owns the page count and selected index that TotalPageCount and SelectedPageIndex forward to;
    /// its view is embedded into hudPageView in AwakeFromNib.
    /// </summary>
    HUDPageViewController hudPageViewController = new HUDPageViewController();

    void HudPageViewController_NextButtonPressed(object sender, EventArgs e)
    {
      // Uses the same index arithmetic as the toolbar buttons; no bounds check happens in this
      // class.
      this.SelectedPageIndex += 1;
    }

    void HudPageViewController_PrevButtonPressed(object sender, EventArgs e)
    {
      this.SelectedPageIndex -= 1;
    }

    #region Constructors

    // Called when created from unmanaged code
    public ImagePreviewController (IntPtr handle) : base (handle)
    {
      Initialize ();
    }

    // Called when created directly from a XIB file
    [Export ("initWithCoder:")]
    public ImagePreviewController (NSCoder coder) : base (coder)
    {
      Initialize ();
    }

    // Call to load from the XIB/NIB file
    public ImagePreviewController () : base ("ImagePreview", NSBundle.MainBundle)
    {
      Initialize ();
    }

    // Shared initialization code
    void Initialize ()
    {
    }

    #endregion

    public override void
      MouseEntered(NSEvent theEvent)
    {
      // HUD shown while the pointer is over the preview, hidden again on a real exit.
      hudPageViewController.IsHudActive = true;
      base.MouseEntered(theEvent);
    }

    public override void
      MouseExited(NSEvent theEvent)
    {
      // Mouse position is rechecked because exit can fire while the pointer is still over a child
      // view; the HUD is only hidden once it has truly left the bounds.
      CGPoint mouseLocationInWindow = View.Window.ConvertRectFromScreen(new CGRect(NSEvent.CurrentMouseLocation,new CGSize())).Location;
      // A null source view converts from window coordinates, giving the pointer position in this
      // view's own coordinate space.
      CGPoint locationInview = View.ConvertPointFromView(mouseLocationInWindow, null);
      if (!View.Bounds.Contains(locationInview))
      {
        hudPageViewController.IsHudActive = false;
      }
      base.MouseExited(theEvent);
    }

    public override void
      AwakeFromNib()
    {
      base.AwakeFromNib();
      // Controls start disabled and are enabled only once a non-null Image is set.
      UpdateAvailability(false);
      Localize();
      // Any zoom change moves the slider; a magnify gesture also drops Width or Page mode, so a
      // later image load is not refitted to width.
      previewScrollView.OnZoom += (sender,e) =>
      {
        UpdateZoomSlider();
        if(e is MagnifyEvent)
        {
          ZoomMode = PreviewZoomMode.None;
        }
      };

      hudPageView.AddSubview(hudPageViewController.View);
      // Re-raised with this controller as sender, so owners subscribe here rather than to the HUD
      // controller.
      hudPageViewController.PageChanged += (sender, e) => PageChanged?.Invoke(this,e);
      hudPageViewController.PrevButtonPressed += HudPageViewController_PrevButtonPressed;
      hudPageViewController.NextButtonPressed += HudPageViewController_NextButtonPressed;

      previewPane.BackgroundColor = NSColor.FromRgb(222,222,222);
    }

    void UpdateZoomSlider ()
    {
      // Maps scale 100 to slider 0 and MaxScale to 30; e.g. MaxScale 400 and Scale 250 give 150 *
      // 30 / 300 = 15.
      this.zoomSlider.IntValue = (int)(Math.Round(((this.previewScrollView.Scale - 100) * 30 / (double)(this.previewScrollView.MaxScale - 100))));
    }

    public void FitToWidth ()
    {
      this.previewScrollView.FitToWidth();
    }

    /// <summary>
    /// The page label is built from TotalPageCount at call time, e.g. 3 pages give "/ 3 " plus the
    /// localized word, and setting TotalPageCount later does not refresh it. Outlets are
    /// null-checked, so calling before the NIB loads only skips them.
    /// </summary>
    public void Localize()
    {
      if (this.pageLabel != null)
      {
        string pageStr = LocalizeManager.Instance.GetLocalizedString("SAVE_PC_PAGE","");
        this.pageLabel.StringValue = "/ " + this.TotalPageCount + " " + pageStr;
      }
      if (this.fitPageButton != null)
      {
        this.fitPageButton.ToolTip = LocalizeManager.Instance.GetLocalizedString("RECEIPT_FIT_TO_PAGE","");
      }
      if (this.widthFitButton != null)
      {
        this.widthFitButton.ToolTip = LocalizeManager.Instance.GetLocalizedString("RECEIPT_FIT_TO_WIDTH","");
      }
      if (this.zoomInButton != null)
      {
        this.zoomInButton.ToolTip = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ZOOM_IN","");
      }
      if (this.zoomOutButton != null)
      {
        this.zoomOutButton.ToolTip = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ZOOM_OUT","");
      }
      if (this.showMenuButton != null)
      {
        this.showMenuButton.ToolTip = LocalizeManager.Instance.GetLocalizedString("RECEIPT_SHOW_MENU","");
      }
      if (this.rotateRightMenuItem != null)
      {
        this.rotateRightMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_ROTATE_RIGHT","");
      }
      if (this.rotateLeftMenuItem != null)
      {
        this.rotateLeftMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_ROTATE_LEFT","");
      }
      if (this.deleteCurrentPageMenuItem != null)
      {
        this.deleteCurrentPageMenuItem.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_MENU_DELETE_CURRENT","");
      }
    }

    /// <summary>
    /// Toggles the zoom, fit, page field, page label and menu button controls together; the
    /// previous/next buttons and menu items are left as they are. Missing outlets are skipped.
    /// </summary>
    void UpdateAvailability (bool availability)
    {
      if (this.zoomSlider != null)
      {
        this.zoomSlider.Enabled = availability;
      }
      if (this.zoomOutButton != null)
      {
        this.zoomOutButton.Enabled = availability;
      }
      if (this.zoomInButton != null)
      {
        this.zoomInButton.Enabled = availability;
      }
      if (this.fitPageButton != null)
      {
        this.fitPageButton.Enabled = availability;
      }
      if (this.pageTextField != null)
      {
        this.pageTextField.Enabled = availability;
      }
      if (this.pageLabel != null)
      {
        this.pageLabel.Enabled = availability;
      }
      if (this.showMenuButton != null)
      {
        this.showMenuButton.Enabled = availability;
      }
      if (this.widthFitButton != null)
      {
        this.widthFitButton.Enabled = availability;
      }
    }

    /// <summary>
    /// Size of one slider step in scale units, splitting the 100..MaxScale range into 30 steps;
    /// MaxScale 400 gives 300 / 30 = 10.
    /// </summary>
    float GetStepScale ()
    {
      return (previewScrollView.MaxScale - 100) / 30f;
    }

    private void UpdateSlider ()
    {
      // Divides the offset from 100 by MaxScale - MinScale; with MinScale 25, MaxScale 400 and
      // Scale 150 the slider becomes 50 * 30 / 375 = 4.
      int scaleDiff = (this.previewScrollView.Scale - 100) * 30;
      this.zoomSlider.IntValue = (int)(Math.Round (scaleDiff / (double)(this.previewScrollView.MaxScale - this.previewScrollView.MinScale)));
    }

    //strongly typed view accessor
    public new ImagePreview View {
      get {
        // The cast throws if the NIB's root view is not an ImagePreview.
        return (ImagePreview)base.View;
      }
    }

    public PreviewZoomMode ZoomMode
    {
      get
      {
        return zoomMode;
      }
      // Page resets the scale to 100 and the slider to 0; Width resets to 100 and then fits to
      // width; None changes nothing now but stops Image from refitting.
      set
      {
        zoomMode = value;
        if (zoomMode == PreviewZoomMode.Page)
        {
          previewScrollView.Scale = 100;
          zoomSlider.IntValue = 0;
        }
        else if (zoomMode == PreviewZoomMode.Width)
        {
          previewScrollView.Scale = 100;
          previewScrollView.FitToWidth();
        }
      }
    }

    public int TotalPageCount
    {
      get
      {
        return hudPageViewController.TotalPageCount;
      }
      set
      {
        // Deleting is enabled only with two or more pages, so the last page cannot be removed from
        // the menu. The outlet is used without a null check, so set this only after the NIB has
        // loaded.
        this.deleteCurrentPageMenuItem.Enabled = value > 1;
        hudPageViewController.TotalPageCount = value;
      }
    }

    public int SelectedPageIndex
    {
      get
      {
        return hudPageViewController.SelectedPageIndex;
      }
      set
      {
        hudPageViewController.SelectedPageIndex = value;
      }
    }

    /// <summary>
    /// Write-only. Null disables the controls and clears the preview; a non-null image enables
    /// them, resets the scale to 100 and refits when the mode is Width. Availability is updated
    /// before the image is assigned.
    /// </summary>
    public NSImage Image
    {
      set
      {
        if (value != null)
        {
          this.UpdateAvailability(true);
        }
        else
        {
          this.UpdateAvailability(false);
        }
        this.previewScrollView.Image = value;
        if (value != null)
        {
          this.previewScrollView.Scale = 100;
          if (zoomMode == PreviewZoomMode.Width)
          {
            this.previewScrollView.FitToWidth();
          }
        }
      }
    }

    public int MinScale
    {
      get
      {
        return this.previewScrollView.MinScale;
      }
    }

    public int MaxScale
    {
      get
      {
        return this.previewScrollView.MaxScale;
      }
    }

    public int Scale
    {
      get
      {
        return this.previewScrollView.Scale;
      }
      // Keeps the slider in step with a scale set from outside; ZoomMode is left unchanged.
      set
      {
        this.previewScrollView.Scale = value;
        this.UpdateZoomSlider();
      }
    }

    public CGPoint ScrollPercentage
    {
      get
      {
        return this.previewScrollView.ScrollPercentage;
      }
      set
      {
        this.previewScrollView.ScrollPercentage = value;
      }
    }

    public event EventHandler PageChanged;

    public event EventHandler RotateLeftClicked;

    public event EventHandler RotateRightClicked;

    public event EventHandler DeletePageClicked;
    /// <summary>
    /// Only raises the event; removing the page is left to the subscriber.
    /// </summary>
    partial void deletePageMenuPressed (Foundation.NSObject sender)
    {
      if (DeletePageClicked != null)
      {
        DeletePageClicked (this, EventArgs.Empty);
      }
    }

    partial void OnNextButtonTapped (Foundation.NSObject sender)
    {
      this.SelectedPageIndex += 1;
    }

    partial void OnPrevButtonTapped (Foundation.NSObject sender)
    {
      this.SelectedPageIndex -= 1;
    }

    partial void onPushFitPageButton (Foundation.NSObject sender)
    {
      this.ZoomMode = PreviewZoomMode.Page;
    }

    partial void onPushSlider (Foundation.NSObject sender)
    {
      // Inverse of UpdateZoomSlider: with MaxScale 400 the step is 10, so slider 12 gives 12 * 10
      // + 100 = 220. The mode then switches to None, so a later image load is not refitted to
      // width.
      float stepScale = this.GetStepScale();
      previewScrollView.Scale = (int)(this.zoomSlider.IntValue * stepScale) + 100;
      this.ZoomMode = PreviewZoomMode.None;
    }

    partial void onPushWidthFitButton (Foundation.NSObject sender)
    {
      this.ZoomMode = PreviewZoomMode.Width;
    }

    partial void OnPushZoomIn (Foundation.NSObject sender)
    {
      // The float step is truncated, e.g. MaxScale 350 gives 8.33 and each press adds 8.
      float stepScale = this.GetStepScale();
      this.previewScrollView.Scale += (int)stepScale;
      this.UpdateSlider();
      this.ZoomMode = PreviewZoomMode.None;
    }

    partial void OnPushZoomOut (Foundation.NSObject sender)
    {
      float stepScale = this.GetStepScale();
      // Mirrors zoom-in; no lower limit on Scale is checked here.
      this.previewScrollView.Scale -= (int)stepScale;
      this.UpdateSlider();
      this.ZoomMode = PreviewZoomMode.None;
    }

    partial void rotateLeftMenuPressed (Foundation.NSObject sender)
    {
      if (this.RotateLeftClicked != null)
      {
        this.RotateLeftClicked (this, EventArgs.Empty);
      }
    }

    partial void rotateRightMenuPressed (Foundation.NSObject sender)
    {
      if (this.RotateRightClicked != null)
      {
        this.RotateRightClicked (this, EventArgs.Empty);
      }
    }

    partial void showMenuButtonPressed (Foundation.NSObject sender)
    {
      // The button's origin is in its superview's coordinates, so it is converted into this
      // controller's view before the menu is placed there.
      CGPoint menuPointInParent = this.showMenuButton.Superview.ConvertPointToView(this.showMenuButton.Frame.Location,this.View);
      // Positions the menu so its first item sits at that point.
      this.imageMenu.PopUpMenu(this.imageMenu.ItemAt(0), menuPointInParent, this.View);
    }

    /// <summary>
    /// Disposes each outlet and nulls its field; afterwards, members that dereference outlets
    /// without checks, such as ZoomMode, TotalPageCount and Scale, would throw.
    /// </summary>
    void ReleaseDesignerOutlets ()
    {
      if (this.rotateRightMenuItem != null) {
        this.rotateRightMenuItem.Dispose ();
        this.rotateRightMenuItem = null;
      }
      if (this.rotateLeftMenuItem != null) {
        this.rotateLeftMenuItem.Dispose ();
        this.rotateLeftMenuItem = null;
      }
      if (this.deleteCurrentPageMenuItem != null) {
        this.deleteCurrentPageMenuItem.Dispose ();
        this.deleteCurrentPageMenuItem = null;
      }
      if (this.fitPageButton != null) {
        this.fitPageButton.Dispose ();
        this.fitPageButton = null;
      }
      if (this.hudPageView != null) {
        this.hudPageView.Dispose ();
        this.hudPageView = null;
      }
      if (this.image != null) {
        this.image.Dispose ();
        this.image = null;
      }
      if (this.imageMenu != null) {
        this.imageMenu.Dispose ();
        this.imageMenu = null;
      }
      if (this.menuButton != null) {
        this.menuButton.Dispose ();
        this.menuButton = null;
      }
      if (this.nextPageButton != null) {
        this.nextPageButton.Dispose ();
        this.nextPageButton = null;
      }
      if (this.pageLabel != null) {
        this.pageLabel.Dispose ();
        this.pageLabel = null;
      }
      if (this.pageTextField != null) {
        this.pageTextField.Dispose ();
        this.pageTextField = null;
      }
      if (this.previewPane != null) {
        this.previewPane.Dispose ();
        this.previewPane = null;
      }
      if (this.previewScrollView != null) {
        this.previewScrollView.Dispose ();
        this.previewScrollView = null;
      }
      if (this.prevPageButton != null) {
        this.prevPageButton.Dispose ();
        this.prevPageButton = null;
      }
      if (this.showMenuButton != null) {
        this.showMenuButton.Dispose ();
        this.showMenuButton = null;
      }
      if (this.widthFitButton != null) {
        this.widthFitButton.Dispose ();
        this.widthFitButton = null;
      }
      if (this.zoomInButton != null) {
        this.zoomInButton.Dispose ();
        this.zoomInButton = null;
      }
      if (this.zoomOutButton != null) {
        this.zoomOutButton.Dispose ();
        this.zoomOutButton = null;
      }
      if (this.zoomSlider != null) {
        this.zoomSlider.Dispose ();
        this.zoomSlider = null;
      }
    }
  }
}
