/*
 * A sheet that shows a running progress indicator, a title and an optional cancel button, plus the
 * controller that ends the sheet. The caller sets ProgressTitle before it first reads Window,
 * because reading Window loads the nib and AwakeFromNib copies the title into the label at that
 * moment. The caller then passes Window to a parent window's BeginSheet. Cancelling signals
 * CancelToken, ends the sheet and raises OnCancelled, while CloseWindow only ends the sheet.
 */
using System;
using System.Threading;
using AppKit;
using Foundation;
using ScanManagerReceipt;

namespace ScanManagerReceipt
{
	#region Window

	[Register("ProgressWindow2")]
	public class ProgressWindow2 : NSWindow
	{
		public ProgressWindow2(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public ProgressWindow2(NSCoder coder) : base(coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}

	}

	#endregion

	#region Controller

	[Register("ProgressWindow2Controller")]
	public class ProgressWindow2Controller : NSWindowController
	{
		
		[Outlet]
		ImageButton cancelButton { get; set; }
		[Outlet]
		ProcessingView processingIndicator2 { get; set; }
        [Outlet]
        NSTextField progressTitle2 { get; set; }

		public CancellationTokenSource CancelToken;

        public ProgressWindow2Controller(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public ProgressWindow2Controller(NSCoder coder) : base(coder)
		{
		}

		public ProgressWindow2Controller()
            : base("ProgressWindow2")
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
            // A title set after the nib has loaded never reaches the label, and an empty title
            // leaves the label's existing text in place.
            if (progressTitle2 != null && !string.IsNullOrEmpty(ProgressTitle))
			{
				progressTitle2.StringValue = ProgressTitle;
			}
		}

		public new ProgressWindow2 Window
		{
			get { return (ProgressWindow2)base.Window; }
		}

		/// <summary>
		/// Unhides the cancel button, so only sheets that call this after BeginSheet offer
		/// cancelling.
		/// </summary>
		public void ButtonState()
		{
			cancelButton.Hidden = false;
		}

		
        public String ProgressTitle { get; set; }
		public event EventHandler OnCancelled;

		[Action("cancelButtonTapped:")]
		void cancelButtonTapped(NSObject sender)
		{
			// Each step is skipped when its target is null, so cancelling still works with no
			// token, no sheet parent or no subscribers.
			if (CancelToken != null) CancelToken.Cancel();
			if (Window != null && Window.SheetParent != null)
			{
				Window.SheetParent.EndSheet(Window);
			}
			if (OnCancelled != null) OnCancelled(this, EventArgs.Empty);
		}

		internal void CloseWindow()
		{
			if (Window != null && Window.SheetParent != null)
			{
				Window.SheetParent.EndSheet(Window);
			}
		}

        #region NSWindowDelegate
        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            processingIndicator2.StartProcessing();
        }
        #endregion

		void ReleaseDesignerOutlets()
		{
			if (processingIndicator2 != null)
			{
				processingIndicator2.Dispose();
				processingIndicator2 = null;
			}

			if (progressTitle2 != null)
			{
				progressTitle2.Dispose();
				progressTitle2 = null;
			}

			if (cancelButton != null)
			{
				cancelButton.Dispose();
				cancelButton = null;
			}
		}

	}
	#endregion

}
