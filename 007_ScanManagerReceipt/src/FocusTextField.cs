/*
 * Text field that reports focus changes through GotFocus and LostFocus and can fall back to a
 * DefaultValue. When focus leaves an empty field, the default is written in before LostFocus
 * fires, so handlers see the filled value.
 */
using System;
using AppKit;
using Foundation;

namespace ScanManagerReceipt{
	[Register ("FocusTextField")]
	public class FocusTextField : NSTextField
	{
		public event EventHandler GotFocus;
		public event EventHandler LostFocus;
		public FocusTextField (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public FocusTextField (NSCoder coder) : base (coder)
		{
		}

		public override bool BecomeFirstResponder ()
		{
			GotFocus?.Invoke (this, EventArgs.Empty);
			return base.BecomeFirstResponder ();
		}

		public string DefaultValue {
			get;
			set;
		}

		public override bool ResignFirstResponder ()
		{
			if (!string.IsNullOrEmpty (DefaultValue) && string.IsNullOrEmpty (this.StringValue)) {
				this.StringValue = DefaultValue;
			}
			LostFocus?.Invoke (this, EventArgs.Empty);
			return base.ResignFirstResponder ();
		}

		public override void EndEditing (NSText textObj)
		{
			base.EndEditing (textObj);
		}
		/// <summary>
		/// Parses the text as a decimal under the current culture; if the text is empty or
		/// unparsable, it tries DefaultValue, and if that also fails or is null, it returns 0.
		/// </summary>
		public decimal DecimalValue {
			get {
				try{
					if(!String.IsNullOrEmpty(this.StringValue)){
						return decimal.Parse(this.StringValue);
					}
				}catch(Exception){
				}
				try{
					return decimal.Parse(DefaultValue);
				}catch(Exception){
				}
				return 0;
			}
		}
	}
}
