using AppKit;
using Foundation;

namespace ScanManagerReceipt.ReceiptEditor
{
    partial class ReceiptEditorViewController
    {
        [Outlet]
        FocusComboBox cardNumberCombo { get; set; }

        [Outlet]
        NSTextField cardNumberLabel { get; set; }

        [Outlet]
        NSButton cardNumberOCRIcon { get; set; }

        [Outlet]
        FocusComboBox cardTypeCombo { get; set; }

        [Outlet]
        NSTextField cardTypeLabel { get; set; }

        [Outlet]
        NSButton cardTypeOCRIcon { get; set; }

        [Outlet]
        FocusComboBox classificationCombo { get; set; }

        [Outlet]
        NSTextField classificationLabel { get; set; }

        [Outlet]
        NSClipView clipView { get; set; }

        [Outlet]
        ImageButton closeButton { get; set; }

        [Outlet]
        NSTextField commentLabel { get; set; }

        [Outlet]
        NSScrollView commentScrollView { get; set; }

        [Outlet]
        FocusTextView commentText { get; set; }

        [Outlet]
        FocusComboBox currencyCombo { get; set; }

        [Outlet]
        NSTextField currencyLabel { get; set; }

        [Outlet]
        NSButton currencyOCRIcon { get; set; }

        [Outlet]
        ImageButton deleteCardNumberButton { get; set; }

        [Outlet]
        ImageButton deleteCardTypeButton { get; set; }

        [Outlet]
        ImageButton deleteClassificationButton { get; set; }

        [Outlet]
        ImageButton deleteCurrencyButton { get; set; }

        [Outlet]
        ImageButton deletePayAccountButton { get; set; }

        [Outlet]
        ImageButton deletePaymentMethodButton { get; set; }

        [Outlet]
        ImageButton deleteSubClassificationButton { get; set; }

        [Outlet]
        ImageButton deleteVendorButton { get; set; }

        [Outlet]
        NSTextField descriptionLabel { get; set; }

        [Outlet]
        NSScrollView descriptionScrollView { get; set; }

        [Outlet]
        FocusTextView descriptionTextField { get; set; }

        [Outlet]
        FocusDatePicker dueDateCombo { get; set; }

        [Outlet]
        NSButton dueDateEnableCheckbox { get; set; }

        [Outlet]
        NSTextField dueDateLabel { get; set; }

        [Outlet]
        NSButton dueDateOCRIcon { get; set; }

        [Outlet]
        ImageButton goBackButton { get; set; }

        [Outlet]
        ImageButton goNextButton { get; set; }

        [Outlet]
        NSTextField gstLabel { get; set; }

        [Outlet]
        FocusTextField gstText { get; set; }

        [Outlet]
        NSTextField hstLabel { get; set; }

        [Outlet]
        FocusTextField hstText { get; set; }

        [Outlet]
        NSButton invoiceButton { get; set; }

        [Outlet]
        ImageButton invoiceButtonImage { get; set; }

        [Outlet]
        NSTextField invoiceLavelButton { get; set; }

        [Outlet]
        NSTextField invoiceNoLabel { get; set; }

        [Outlet]
        FocusTextField invoiceNoTextField { get; set; }

        [Outlet]
        NSButton invoiceOCRIcon { get; set; }

        [Outlet]
        FocusDatePicker issueDateCombo { get; set; }

        [Outlet]
        NSTextField issueDateLabel { get; set; }

        [Outlet]
        NSBox lineUnderSumofTax { get; set; }

        [Outlet]
        NSTextField otherLabel { get; set; }

        [Outlet]
        FocusTextField otherText { get; set; }

        [Outlet]
        FocusComboBox payAccountCombo { get; set; }

        [Outlet]
        NSTextField payAccountLabel { get; set; }

        [Outlet]
        NSButton payDateCheckBox { get; set; }

        [Outlet]
        FocusDatePicker paydateCombo { get; set; }

        [Outlet]
        NSTextField payDateLabel { get; set; }

        [Outlet]
        FocusComboBox paymentMethodCombo { get; set; }

        [Outlet]
        NSTextField paymentMethodLabel { get; set; }

        [Outlet]
        NSButton paymethodOCRIcon { get; set; }

        [Outlet]
        NSTextField pstLabel { get; set; }

        [Outlet]
        FocusTextField pstText { get; set; }

        [Outlet]
        NSTextField qstLabel { get; set; }

        [Outlet]
        FocusTextField qstText { get; set; }

        [Outlet]
        ImageButton receipButtonImage { get; set; }

        [Outlet]
        NSButton receiptButton { get; set; }

        [Outlet]
        NSTextField receiptLabelButton { get; set; }

        [Outlet]
        ImageButton reviewButton { get; set; }

        [Outlet]
        NSTextField reviewStatusLabel { get; set; }

        [Outlet]
        NSTextField reviewStatusText { get; set; }

        [Outlet]
        FocusComboBox salesTaxCombo { get; set; }

        [Outlet]
        NSTextField salesTaxLabel { get; set; }

        [Outlet]
        NSTextField salesTaxText { get; set; }

        [Outlet]
        NSScrollView scrollView { get; set; }

        [Outlet]
        NSTextField sentStatusLabel { get; set; }

        [Outlet]
        NSTextField sentStatusText { get; set; }

        [Outlet]
        NSLayoutConstraint statusHeightConstraint { get; set; }

        [Outlet]
        FocusComboBox subClassificationCombo { get; set; }

        [Outlet]
        NSTextField subClassificationLabel { get; set; }

        [Outlet]
        NSTextField sumOfTaxLabel { get; set; }

        [Outlet]
        NSLayoutConstraint taxAndTipVerticalSpace { get; set; }

        [Outlet]
        NSTextField taxLabel { get; set; }

        [Outlet]
        NSButton taxOCRIcon { get; set; }

        [Outlet]
        FocusTextField taxText { get; set; }

        [Outlet]
        NSTextField taxTypeLabel { get; set; }

        [Outlet]
        TaxTypePopUpButton taxTypePopup { get; set; }

        [Outlet]
        NSTextField termsLabel { get; set; }

        [Outlet]
        NSButton termsOCRIcon { get; set; }

        [Outlet]
        FocusTextField termsTextField { get; set; }

        [Outlet]
        NSTextField tipLabel { get; set; }

        [Outlet]
        FocusTextField tipText { get; set; }

        [Outlet]
        NSTextField totalLabel { get; set; }

        [Outlet]
        NSButton totalOCRIcon { get; set; }

        [Outlet]
        FocusTextField totalText { get; set; }

        [Outlet]
        FocusComboBox typeCombo { get; set; }

        [Outlet]
        NSTextField typeLabel { get; set; }

        [Outlet]
        ImageButton undoButton { get; set; }

        [Outlet]
        FocusComboBox vendorCombo { get; set; }

        [Outlet]
        NSTextField vendorLabel { get; set; }

        [Outlet]
        NSTextField viewTitleLabel { get; set; }

        [Outlet]
        NSView viewUnderTax { get; set; }

        [Action ("closeEditorButtonTapped:")]
        partial void closeEditorButtonTapped (NSObject sender);

        [Action ("deleteCardNumberButtonTapped:")]
        partial void deleteCardNumberButtonTapped (NSObject sender);

        [Action ("deleteCardTypeButtonTapped:")]
        partial void deleteCardTypeButtonTapped (NSObject sender);

        [Action ("deleteClassificationButtonTapped:")]
        partial void deleteClassificationButtonTapped (NSObject sender);

        [Action ("deleteCurrencyButtonTapped:")]
        partial void deleteCurrencyButtonTapped (NSObject sender);

        [Action ("deletePayAccountButtonTapped:")]
        partial void deletePayAccountButtonTapped (NSObject sender);

        [Action ("deletePaymentMethodTapped:")]
        partial void deletePaymentMethodTapped (NSObject sender);

        [Action ("deleteSubClassificationButtonTapped:")]
        partial void deleteSubClassificationButtonTapped (NSObject sender);

        [Action ("deleteVendorButtonTapped:")]
        partial void deleteVendorButtonTapped (NSObject sender);

        [Action ("dueDateCheckBoxTapped:")]
        partial void dueDateCheckBoxTapped (NSObject sender);

        [Action ("dueDateValueChanged:")]
        partial void dueDateValueChanged (NSObject sender);

        [Action ("goBackButtonTapped:")]
        partial void goBackButtonTapped (NSObject sender);

        [Action ("goNextButtonTapped:")]
        partial void goNextButtonTapped (NSObject sender);

        [Action ("invoiceButtonTapped:")]
        partial void invoiceButtonTapped (NSObject sender);

        [Action ("issueDateValueChanged:")]
        partial void issueDateValueChanged (NSObject sender);

        [Action ("markAsReviedButtonTapped:")]
        partial void markAsReviedButtonTapped (NSObject sender);

        [Action ("receiptButtonTapped:")]
        partial void receiptButtonTapped (NSObject sender);

        [Action ("undoButtonTapped:")]
        partial void undoButtonTapped (NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (cardNumberCombo != null) {
                cardNumberCombo.Dispose ();
                cardNumberCombo = null;
            }

            if (cardNumberLabel != null) {
                cardNumberLabel.Dispose ();
                cardNumberLabel = null;
            }

            if (cardNumberOCRIcon != null) {
                cardNumberOCRIcon.Dispose ();
                cardNumberOCRIcon = null;
            }

            if (cardTypeCombo != null) {
                cardTypeCombo.Dispose ();
                cardTypeCombo = null;
            }

            if (cardTypeLabel != null) {
                cardTypeLabel.Dispose ();
                cardTypeLabel = null;
            }

            if (cardTypeOCRIcon != null) {
                cardTypeOCRIcon.Dispose ();
                cardTypeOCRIcon = null;
            }

            if (classificationCombo != null) {
                classificationCombo.Dispose ();
                classificationCombo = null;
            }

            if (classificationLabel != null) {
                classificationLabel.Dispose ();
                classificationLabel = null;
            }

            if (clipView != null) {
                clipView.Dispose ();
                clipView = null;
            }

            if (closeButton != null) {
                closeButton.Dispose ();
                closeButton = null;
            }

            if (commentLabel != null) {
                commentLabel.Dispose ();
                commentLabel = null;
            }

            if (commentScrollView != null) {
                commentScrollView.Dispose ();
                commentScrollView = null;
            }

            if (commentText != null) {
                commentText.Dispose ();
                commentText = null;
            }

            if (currencyCombo != null) {
                currencyCombo.Dispose ();
                currencyCombo = null;
            }

            if (currencyLabel != null) {
                currencyLabel.Dispose ();
                currencyLabel = null;
            }

            if (currencyOCRIcon != null) {
                currencyOCRIcon.Dispose ();
                currencyOCRIcon = null;
            }

            if (deleteCardNumberButton != null) {
                deleteCardNumberButton.Dispose ();
                deleteCardNumberButton = null;
            }

            if (deleteCardTypeButton != null) {
                deleteCardTypeButton.Dispose ();
                deleteCardTypeButton = null;
            }

            if (deleteClassificationButton != null) {
                deleteClassificationButton.Dispose ();
                deleteClassificationButton = null;
            }

            if (deleteCurrencyButton != null) {
                deleteCurrencyButton.Dispose ();
                deleteCurrencyButton = null;
            }

            if (deletePayAccountButton != null) {
                deletePayAccountButton.Dispose ();
                deletePayAccountButton = null;
            }

            if (deletePaymentMethodButton != null) {
                deletePaymentMethodButton.Dispose ();
                deletePaymentMethodButton = null;
            }

            if (deleteSubClassificationButton != null) {
                deleteSubClassificationButton.Dispose ();
                deleteSubClassificationButton = null;
            }

            if (deleteVendorButton != null) {
                deleteVendorButton.Dispose ();
                deleteVendorButton = null;
            }

            if (descriptionLabel != null) {
                descriptionLabel.Dispose ();
                descriptionLabel = null;
            }

            if (descriptionScrollView != null) {
                descriptionScrollView.Dispose ();
                descriptionScrollView = null;
            }

            if (descriptionTextField != null) {
                descriptionTextField.Dispose ();
                descriptionTextField = null;
            }

            if (dueDateCombo != null) {
                dueDateCombo.Dispose ();
                dueDateCombo = null;
            }

            if (dueDateEnableCheckbox != null) {
                dueDateEnableCheckbox.Dispose ();
                dueDateEnableCheckbox = null;
            }

            if (dueDateLabel != null) {
                dueDateLabel.Dispose ();
                dueDateLabel = null;
            }

            if (dueDateOCRIcon != null) {
                dueDateOCRIcon.Dispose ();
                dueDateOCRIcon = null;
            }

            if (goBackButton != null) {
                goBackButton.Dispose ();
                goBackButton = null;
            }

            if (goNextButton != null) {
                goNextButton.Dispose ();
                goNextButton = null;
            }

            if (gstLabel != null) {
                gstLabel.Dispose ();
                gstLabel = null;
            }

            if (gstText != null) {
                gstText.Dispose ();
                gstText = null;
            }

            if (hstLabel != null) {
                hstLabel.Dispose ();
                hstLabel = null;
            }

            if (hstText != null) {
                hstText.Dispose ();
                hstText = null;
            }

            if (invoiceButton != null) {
                invoiceButton.Dispose ();
                invoiceButton = null;
            }

            if (invoiceButtonImage != null) {
                invoiceButtonImage.Dispose ();
                invoiceButtonImage = null;
            }

            if (invoiceLavelButton != null) {
                invoiceLavelButton.Dispose ();
                invoiceLavelButton = null;
            }

            if (invoiceNoLabel != null) {
                invoiceNoLabel.Dispose ();
                invoiceNoLabel = null;
            }

            if (invoiceNoTextField != null) {
                invoiceNoTextField.Dispose ();
                invoiceNoTextField = null;
            }

            if (invoiceOCRIcon != null) {
                invoiceOCRIcon.Dispose ();
                invoiceOCRIcon = null;
            }

            if (issueDateCombo != null) {
                issueDateCombo.Dispose ();
                issueDateCombo = null;
            }

            if (issueDateLabel != null) {
                issueDateLabel.Dispose ();
                issueDateLabel = null;
            }

            if (lineUnderSumofTax != null) {
                lineUnderSumofTax.Dispose ();
                lineUnderSumofTax = null;
            }

            if (otherLabel != null) {
                otherLabel.Dispose ();
                otherLabel = null;
            }

            if (otherText != null) {
                otherText.Dispose ();
                otherText = null;
            }

            if (payAccountCombo != null) {
                payAccountCombo.Dispose ();
                payAccountCombo = null;
            }

            if (payAccountLabel != null) {
                payAccountLabel.Dispose ();
                payAccountLabel = null;
            }

            if (payDateCheckBox != null) {
                payDateCheckBox.Dispose ();
                payDateCheckBox = null;
            }

            if (paydateCombo != null) {
                paydateCombo.Dispose ();
                paydateCombo = null;
            }

            if (payDateLabel != null) {
                payDateLabel.Dispose ();
                payDateLabel = null;
            }

            if (paymentMethodCombo != null) {
                paymentMethodCombo.Dispose ();
                paymentMethodCombo = null;
            }

            if (paymentMethodLabel != null) {
                paymentMethodLabel.Dispose ();
                paymentMethodLabel = null;
            }

            if (paymethodOCRIcon != null) {
                paymethodOCRIcon.Dispose ();
                paymethodOCRIcon = null;
            }

            if (pstLabel != null) {
                pstLabel.Dispose ();
                pstLabel = null;
            }

            if (pstText != null) {
                pstText.Dispose ();
                pstText = null;
            }

            if (qstLabel != null) {
                qstLabel.Dispose ();
                qstLabel = null;
            }

            if (qstText != null) {
                qstText.Dispose ();
                qstText = null;
            }

            if (receipButtonImage != null) {
                receipButtonImage.Dispose ();
                receipButtonImage = null;
            }

            if (receiptButton != null) {
                receiptButton.Dispose ();
                receiptButton = null;
            }

            if (receiptLabelButton != null) {
                receiptLabelButton.Dispose ();
                receiptLabelButton = null;
            }

            if (reviewButton != null) {
                reviewButton.Dispose ();
                reviewButton = null;
            }

            if (reviewStatusLabel != null) {
                reviewStatusLabel.Dispose ();
                reviewStatusLabel = null;
            }

            if (reviewStatusText != null) {
                reviewStatusText.Dispose ();
                reviewStatusText = null;
            }

            if (salesTaxLabel != null) {
                salesTaxLabel.Dispose ();
                salesTaxLabel = null;
            }

            if (salesTaxCombo != null) {
                salesTaxCombo.Dispose ();
                salesTaxCombo = null;
            }

            if (salesTaxText != null) {
                salesTaxText.Dispose ();
                salesTaxText = null;
            }

            if (scrollView != null) {
                scrollView.Dispose ();
                scrollView = null;
            }

            if (sentStatusLabel != null) {
                sentStatusLabel.Dispose ();
                sentStatusLabel = null;
            }

            if (sentStatusText != null) {
                sentStatusText.Dispose ();
                sentStatusText = null;
            }

            if (statusHeightConstraint != null) {
                statusHeightConstraint.Dispose ();
                statusHeightConstraint = null;
            }

            if (subClassificationCombo != null) {
                subClassificationCombo.Dispose ();
                subClassificationCombo = null;
            }

            if (subClassificationLabel != null) {
                subClassificationLabel.Dispose ();
                subClassificationLabel = null;
            }

            if (sumOfTaxLabel != null) {
                sumOfTaxLabel.Dispose ();
                sumOfTaxLabel = null;
            }

            if (taxAndTipVerticalSpace != null) {
                taxAndTipVerticalSpace.Dispose ();
                taxAndTipVerticalSpace = null;
            }

            if (taxLabel != null) {
                taxLabel.Dispose ();
                taxLabel = null;
            }

            if (taxOCRIcon != null) {
                taxOCRIcon.Dispose ();
                taxOCRIcon = null;
            }

            if (taxText != null) {
                taxText.Dispose ();
                taxText = null;
            }

            if (taxTypeLabel != null) {
                taxTypeLabel.Dispose ();
                taxTypeLabel = null;
            }

            if (taxTypePopup != null) {
                taxTypePopup.Dispose ();
                taxTypePopup = null;
            }

            if (termsLabel != null) {
                termsLabel.Dispose ();
                termsLabel = null;
            }

            if (termsOCRIcon != null) {
                termsOCRIcon.Dispose ();
                termsOCRIcon = null;
            }

            if (termsTextField != null) {
                termsTextField.Dispose ();
                termsTextField = null;
            }

            if (tipLabel != null) {
                tipLabel.Dispose ();
                tipLabel = null;
            }

            if (tipText != null) {
                tipText.Dispose ();
                tipText = null;
            }

            if (totalLabel != null) {
                totalLabel.Dispose ();
                totalLabel = null;
            }

            if (totalOCRIcon != null) {
                totalOCRIcon.Dispose ();
                totalOCRIcon = null;
            }

            if (totalText != null) {
                totalText.Dispose ();
                totalText = null;
            }

            if (typeCombo != null) {
                typeCombo.Dispose ();
                typeCombo = null;
            }

            if (typeLabel != null) {
                typeLabel.Dispose ();
                typeLabel = null;
            }

            if (undoButton != null) {
                undoButton.Dispose ();
                undoButton = null;
            }

            if (vendorCombo != null) {
                vendorCombo.Dispose ();
                vendorCombo = null;
            }

            if (vendorLabel != null) {
                vendorLabel.Dispose ();
                vendorLabel = null;
            }

            if (viewTitleLabel != null) {
                viewTitleLabel.Dispose ();
                viewTitleLabel = null;
            }

            if (viewUnderTax != null) {
                viewUnderTax.Dispose ();
                viewUnderTax = null;
            }
        }
    }
}
