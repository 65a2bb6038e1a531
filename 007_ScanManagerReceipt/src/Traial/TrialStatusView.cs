/*
 * View for the trial status banner; after nib loading it turns on layer backing and fills the
 * layer with opaque 80% gray.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace ScanManagerReceipt.Traial
{
	[Register ("TrialStatusView")]
	public class TrialStatusView : NSView
	{
		public TrialStatusView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public TrialStatusView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}


		void Initialize ()
		{

		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			WantsLayer = true;
			Layer.BackgroundColor = new CGColor (0.8f, 0.8f, 0.8f, 1f); 



		}


	}
}
