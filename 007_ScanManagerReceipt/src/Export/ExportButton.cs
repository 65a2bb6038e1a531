/*
 * Layer-backed view that acts as a clickable button. After nib loading it adds a tracking area and
 * sets a blue border colour. It then draws a 3-point border while the pointer is inside and
 * removes it when the pointer leaves. Clicks and hover changes are reported through the OnClick,
 * OnMouseEnter and OnMouseLeave events. isEnabled gates the click event and the hover border, but
 * not the hover events.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;

namespace ScanManagerReceipt.Export
{
	[Register ("ExportButton")]
	public class ExportButton : NSView
	{
		/// <summary>
		/// When false, MouseDown raises no OnClick and MouseEntered draws no border, yet the enter
		/// and leave events are still raised.
		/// </summary>
		public bool isEnabled=true;
		public event EventHandler OnClick;
		 public event EventHandler OnMouseEnter;
		 public event EventHandler OnMouseLeave;

		// Constructors

		public ExportButton (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ExportButton (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// Create and add a tracking area to our View
			SetupTrackingArea ();

			// Setting BorderColor turns on WantsLayer, so the view has a layer; the border width
			// stays 0 until the pointer enters.
			this.BorderColor = NSColor.FromRgb (0.23607844f, 0.5952941f, 0.98745100f);
		}
		// Properties

		public NSColor BorderColor
		{
			get 
			{
				// Returns null when the view has no layer or the layer has no border colour.
				if (this.Layer == null)
					return null;

				var layerBorderColor = this.Layer.BorderColor;
				return layerBorderColor == null ? null : NSColor.FromCGColor(layerBorderColor);
			}
			set 
			{
				// WantsLayer is set before Layer is touched so the view becomes layer-backed; a
				// null colour is ignored rather than clearing the border.
				this.WantsLayer = true;

				var layerBorderColor = value == null ? null : value.CGColor;
				if (layerBorderColor != null)
					this.Layer.BorderColor = layerBorderColor;
			}
		}
		[Export ("backgroundColor")]
		public NSColor BackgroundColor
		{
			get 
			{
				var layerBackgroundColor = this.Layer == null ? null : this.Layer.BackgroundColor;
				return layerBackgroundColor == null ? null : NSColor.FromCGColor (layerBackgroundColor);
			}
			set
			{
				this.WantsLayer = true;

				var layerBackgroundColor = value == null ? null : value.CGColor;
				if (layerBackgroundColor != null && this.Layer != null)
					this.Layer.BackgroundColor = layerBackgroundColor;
			}
		}
	

		public override void MouseEntered (NSEvent theEvent)
		{
			base.MouseEntered (theEvent);

			var layer = this.Layer;
			if (layer != null && isEnabled == true) {
				layer.BorderWidth = 3;
			}
			OnMouseEnter?.Invoke (this, EventArgs.Empty);
		}
		public override void MouseDown (NSEvent theEvent)
		{
			base.MouseDown (theEvent);
			if (isEnabled == true) {
				OnClick?.Invoke (this, EventArgs.Empty);
			}
		}
		public override void MouseMoved (NSEvent theEvent)
		{
			base.MouseMoved (theEvent);
		}
		// Setups the tracking are we need to detect mouse enter and exit events
		void SetupTrackingArea ()
		{
			// The area covers the bounds as they are when this runs; ActiveAlways delivers enter
			// and exit events even when the window is not key.
			NSTrackingArea trackingArea = new NSTrackingArea (
				
				base.Bounds, 
				NSTrackingAreaOptions.MouseEnteredAndExited
				| NSTrackingAreaOptions.ActiveAlways, 
				this, 
				null
			);
			this.AddTrackingArea(trackingArea);

		}
		public override void MouseExited (NSEvent theEvent)
		{
			base.MouseExited (theEvent);

			var layer = this.Layer;
			// Leaving always clears the border, even when disabled, so a border drawn before
			// disabling is removed here.
			if (layer != null)
				layer.BorderWidth = 0;

			OnMouseLeave?.Invoke (this, EventArgs.Empty);
		}


	}
}
