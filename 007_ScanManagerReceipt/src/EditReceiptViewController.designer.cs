using AppKit;
using Foundation;

namespace ScanManagerReceipt
{
	[Register ("EditReceiptViewController")]
	partial class EditReceiptViewController
	{
		[Outlet]
		ImageButton addButton { get; set; }

		[Outlet]
		NSMenuItem addFromFileMenuItem { get; set; }

		[Outlet]
		NSMenuItem addFromScannerMenuItem { get; set; }

		[Outlet]
		NSMenu addMenu { get; set; }

		[Outlet]
		ImageButton cancelButton { get; set; }

		[Outlet]
		ImageButton closeButton { get; set; }

		[Outlet]
		ImageButton combineButton { get; set; }

		[Outlet]
		NSMenuItem combineMenuItem { get; set; }

		[Outlet]
		ImageButton deleteButton { get; set; }

		[Outlet]
		NSMenuItem deleteMenuItem { get; set; }

		[Outlet]
		ImageButton duplicateButton { get; set; }

		[Outlet]
		NSMenuItem duplicateMenuItem { get; set; }

		[Outlet]
		ImageButton exportButton { get; set; }

		[Outlet]
		ImageButton finishButton { get; set; }

		[Outlet]
		ImageButton helpButton { get; set; }

		[Outlet]
		ImagePreview mImagePreview { get; set; }

		[Outlet]
		ImageButton nextButton { get; set; }

		[Outlet]
		ImageButton ocrButton { get; set; }

		[Outlet]
		NSMenuItem ocrENAUMenuItem { get; set; }

		[Outlet]
		NSMenuItem ocrENCAMenuItem { get; set; }

		[Outlet]
		NSMenuItem ocrENUSMenuItem { get; set; }

		[Outlet]
		NSMenuItem ocrFRCAMenuItem { get; set; }

		[Outlet]
		NSMenu ocrMenu { get; set; }

		[Outlet]
		NSView pane1 { get; set; }

		[Outlet]
		NSView pane2 { get; set; }

		[Outlet]
		NSView pane3 { get; set; }

		[Outlet]
		ImageButton prevButton { get; set; }

		[Outlet]
		ImageButton previousButton { get; set; }

		[Outlet]
		ProcessingView processingIndicator { get; set; }

		[Outlet]
		ScanManagerReceipt.ReceiptEditor.ReceiptEditorView receiptEditorView { get; set; }

		[Outlet]
		ScanManagerReceipt.ReceiptTable.ReceiptTableView receiptTableView { get; set; }

		[Outlet]
		ImageButton returnToListButton { get; set; }

		[Outlet]
		ImageButton rotateClockwiseButton { get; set; }

		[Outlet]
		ImageButton rotateCounterClockwiseButton { get; set; }

		[Outlet]
		NSMenuItem saveAsCSVMenuItem { get; set; }

		[Outlet]
		NSMenuItem saveAsImageMenuItem { get; set; }

		[Outlet]
		NSMenuItem saveAsQIFMenuItem { get; set; }

		[Outlet]
		NSMenuItem saveAsTAXMenuItem { get; set; }

		[Outlet]
		NSMenuItem sendToQBMenuItem { get; set; }

		[Outlet]
		ImageButton settingsButton { get; set; }

		[Outlet]
		NSSplitView splitView { get; set; }

		[Outlet]
		NSMenuItem tbAddFromFileMenuItem { get; set; }

		[Outlet]
		NSMenuItem tbAddFromScannerMenuItem { get; set; }

		[Outlet]
		NSBox trialView { get; set; }

		[Outlet]
		ImageButton undoButton { get; set; }

		[Outlet]
		NSTextField viewDescription { get; set; }

		[Outlet]
		NSTextField viewTitle { get; set; }

		[Action ("addButtonTapped:")]
		partial void addButtonTapped (NSObject sender);

		[Action ("combineButtonClicked:")]
		partial void combineButtonClicked (NSObject sender);

		[Action ("deleteButtonClicked:")]
		partial void deleteButtonClicked (NSObject sender);

		[Action ("doOCRAsEnAuTapped:")]
		partial void doOCRAsEnAuTapped (NSObject sender);

		[Action ("doOcrAsEnCaMenuItemClicked:")]
		partial void doOcrAsEnCaMenuItemClicked (NSObject sender);

		[Action ("doOCRAsEnUsMenuItemClicked:")]
		partial void doOCRAsEnUsMenuItemClicked (NSObject sender);

		[Action ("doOcrAsFrCaMenuItemClicked:")]
		partial void doOcrAsFrCaMenuItemClicked (NSObject sender);

		[Action ("duplicateButtonClicked:")]
		partial void duplicateButtonClicked (NSObject sender);

		[Action ("exportButtonTapped:")]
		partial void exportButtonTapped (NSObject sender);

		[Action ("fromFileMenuItemClicked:")]
		partial void fromFileMenuItemClicked (NSObject sender);

		[Action ("fromScannerMenuItemClicked:")]
		partial void fromScannerMenuItemClicked (NSObject sender);

		[Action ("helpButtonTapped:")]
		partial void helpButtonTapped (NSObject sender);

		[Action ("hideButtonTapped:")]
		partial void hideButtonTapped (NSObject sender);

		[Action ("ocrButtonTapped:")]
		partial void ocrButtonTapped (NSObject sender);

		[Action ("returnButtonTapped:")]
		partial void returnButtonTapped (NSObject sender);

		[Action ("rotateClockwiseButtonTapped:")]
		partial void rotateClockwiseButtonTapped (NSObject sender);

		[Action ("rotateCounterClockwizeButtonTapped:")]
		partial void rotateCounterClockwizeButtonTapped (NSObject sender);

		[Action ("settingsButtonTapped:")]
		partial void settingsButtonTapped (NSObject sender);

		[Action ("undoButtonTapped:")]
		partial void undoButtonTapped (NSObject sender);
	}
}
