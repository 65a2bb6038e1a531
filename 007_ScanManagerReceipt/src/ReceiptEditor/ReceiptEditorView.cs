using System;

using Foundation;
using AppKit;
using TfxUtility;

namespace ScanManagerReceipt.ReceiptEditor
{
	/// <summary>
	/// Receipt editor view loadable from a XIB or from native code; both constructors go through
	/// Initialize.
	/// </summary>
	[Register ("ReceiptEditorView")]
	public class ReceiptEditorView : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public ReceiptEditorView (IntPtr handle) : base (handle)
		{
			// Shared setup belongs in Initialize so both ways of creating the view get it.
			Initialize ();


		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ReceiptEditorView (NSCoder coder) : base (coder)
		{
			Initialize ();


        }

		// Shared initialization code
		void Initialize ()
		{

		}

		#endregion
	}
}
