/*
 * Binds one ReceiptInfo to an AppKit form, keeps a short undo history of edited copies and saves
 * changes to the database. Assigning Receipt fills every control through UpdateView. Edits flow
 * back through focus-loss, end-of-editing and selection callbacks, which call AddUndoInfo to copy
 * control values onto a clone that becomes the current receipt. SaveChanges copies the same values
 * onto the stored row and writes only the changed columns. The editingIsProcessing and
 * undoisProcessing flags mute those callbacks while lists reload or an undo is restored.
 * UpdateViewLayout places rows by hand for receipt or invoice mode and for the chosen currency.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using ReceiptDB.Model;
using ScanManagerReceipt.ReceiptTable;

namespace ScanManagerReceipt.ReceiptEditor
{
    [Register("ReceiptEditorViewController")]
    public partial class ReceiptEditorViewController : NSViewController, INSComboBoxDelegate, INSTextFieldDelegate, INSTextViewDelegate
    {
        #region fields

        /// <summary>
        /// Pairs a sales tax name with the label shown beside the sales tax combo.
        /// InitializeSalesTax builds the label by putting the rate in brackets, so rate 13 becomes
        /// "( 13% )". SelectionChanged and UpdateView look entries up by exact, case-sensitive
        /// comparison of SalesTax with the combo text.
        /// </summary>
        public class SalesTaxInfo
        {
            public string SalesTax { get; set;}
            public string SalesTaxRate { get; set;}
        }
        /// <summary>
        /// Filled by InitializeSalesTax from the database and scanned linearly. When several
        /// entries share a name, the last match supplies the label.
        /// </summary>
        private List<SalesTaxInfo> salesTaxList = new List<SalesTaxInfo>();
        /// <summary>
        /// Receives the classification combo's selected index at the end of every SelectionChanged
        /// call that is not muted. AppKit reports -1 when no item is selected.
        /// </summary>
        private int prevIndex;

        /// <summary>
        /// Upper bound on undoInfoList. When the list already holds this many entries, AddUndoInfo
        /// drops the oldest before pushing, so at most five undo steps exist.
        /// </summary>
        const int MaxUndoCount = 5;
        /// <summary>
        /// Set by the GotFocus handlers in InitializeForImageFocusRect and reset to None whenever a
        /// receipt is assigned. GetSelectedRect reads it to choose which recognized region to
        /// return.
        /// </summary>
        private SelectionFieldType selectedField;
        /// <summary>
        /// The receipt currently shown. AddUndoInfo replaces it with an edited clone by writing
        /// this field directly, which skips the Receipt setter's refresh and status save.
        /// </summary>
        private ReceiptInfo _receipt;
        /// <summary>
        /// Earlier receipt objects with the newest last. Undo pops from the end and AddUndoInfo
        /// evicts from the front.
        /// </summary>
        private List<ReceiptInfo> undoInfoList = new List<ReceiptInfo>();
        /// <summary>
        /// True between controlTextDidBeginEditing and controlTextDidEndEditing, and while combo
        /// lists are rebuilt. While it is set, SelectionChanged returns at once, so list reloads
        /// and typing are not handled as user picks.
        /// </summary>
        private bool editingIsProcessing;
        /// <summary>
        /// Loaded by UpdateView each time a receipt is shown. UpdateVendorReleventInfo uses it to
        /// prefill the description and categories when a vendor is chosen.
        /// </summary>
        private List<LastVendorSet> _lastVendorSets;
        /// <summary>
        /// Set only while Undo restores an older receipt. Any AddUndoInfo call made during the
        /// restore returns without recording, so the restored state is not pushed back onto the
        /// stack.
        /// </summary>
        private bool undoisProcessing;

        #endregion

        /// <summary>
        /// Must be set before a non-null receipt is assigned. UpdateView, the list initializers,
        /// the typing handlers and the delete buttons dereference DataBaseController.DataBase
        /// without a null check. SetStatus, SetConfirmationStatus and the final write in
        /// SaveChanges use null-conditional access instead.
        /// </summary>
        public IDataBaseController DataBaseController
        {
            get;set;
        }

        /// <summary>
        /// Assigning a receipt resets the focused-field marker and refills all controls. If the
        /// receipt is still New, it then moves to Exporting and that status is saved. Assigning
        /// null clears the reference but leaves the controls showing the previous values, because
        /// UpdateView returns early on null.
        /// </summary>
        public ReceiptInfo Receipt
        {
            get { return _receipt; }
            set
            {
                selectedField = SelectionFieldType.None;
                _receipt = value;
                UpdateView(_receipt);
                if (value != null)
                {
                    // Only New receipts are promoted. Reviewed and every other status stay as they
                    // are, so opening an already reviewed receipt does not reset it.
                    if (value.Status == DocumentStatus.New)
                    {
                        SetStatus(value, DocumentStatus.Exporting);
                    }
                }
            }
        }


        /// <summary>
        /// ReceiptValueChanged is raised only from SetStatus, and SelectedFieldChanged only from
        /// the focus handlers. The navigation, close, review and document-type events come from
        /// their button handlers.
        /// </summary>
        public event EventHandler ReceiptValueChanged;
        public event EventHandler CloseEditorClicked;
        public event EventHandler SelectedFieldChanged;
        public event EventHandler Reviewed;
        public event EventHandler GoNext;
        public event EventHandler GoBack;
        public event EventHandler DocumentTypeUpdated;


        #region Set Edior data

        /// <summary>
        /// Changes the status in memory, stamps the modification time through UpdateModify, writes
        /// the Status and ModifiedDate columns and then notifies listeners. Any exception, from the
        /// database or from a listener, is caught and discarded. A failure therefore leaves the
        /// in-memory status changed with no notice to the caller.
        /// </summary>
        private void SetStatus(ReceiptInfo value,DocumentStatus status)
        {
            try { 
                value.Status = status;
                value.UpdateModify();
                // Only these two columns are written, so edits still pending in the controls are
                // not persisted by this call. When the controller or its database is null, the
                // write is skipped but the event is still raised.
                DataBaseController?.DataBase?.UpdateReceiptInfo(value, new string[] { nameof(ReceiptInfo.Status), nameof(ReceiptInfo.ModifiedDate) }, false);
                ReceiptValueChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region Selection changes
        /// <summary>
        /// Records the typed state before the dropdown opens. Text entered before picking an item
        /// therefore becomes its own undo step.
        /// </summary>
        [Export("comboBoxWillPopUp:")]
        public void ComboBoxWillPopUp(NSNotification notification)
        {
            AddUndoInfo();
        }
        /// <summary>
        /// Handles a pick from any combo whose delegate is this controller. Each branch copies
        /// SelectedValue into StringValue itself, because during this notification the text can
        /// still hold the old value, and AddUndoInfo reads StringValue. Each branch is matched by
        /// IsEqual on the notification's object. Each wraps its work in a try whose catch discards
        /// errors, so a failure abandons only the rest of that branch.
        /// </summary>
        [Export("comboBoxSelectionDidChange:")]
        public void SelectionChanged(NSNotification notification)
        {
            // Returns while a text edit is active or a list is being rebuilt. Otherwise, adding
            // items or typing could be processed as if the user had picked an item.
            if (editingIsProcessing)
                return;
            // Vendor pick: fills the text, shows the delete button for a non-empty name, applies
            // remembered vendor defaults and then records the step.
            if (notification.Object.IsEqual(vendorCombo))
            {
                try
                {
                    // A null selection becomes empty text, and the empty name hides the delete
                    // button.
                    var vendorName = vendorCombo.SelectedValue?.ToString();
                    vendorCombo.StringValue = vendorName ?? string.Empty;
                    deleteVendorButton.Hidden = string.IsNullOrEmpty(vendorName);
                    // Vendor defaults are applied before the snapshot, so the undo step includes
                    // the prefilled description and categories.
                    UpdateVendorReleventInfo();
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }

            }
            // Sales tax pick: shows the rate label of the matching entry beside the combo.
            if (notification.Object.IsEqual(salesTaxCombo))
            {
                try
                {
                    var salesTaxName = salesTaxCombo.SelectedValue?.ToString();
                    salesTaxCombo.StringValue = salesTaxName ?? string.Empty;

                    // Placeholder shown when no loaded sales tax name matches the text exactly.
                    var salesTaxRate = "(   -  % )";
                    // The loop has no break, so with duplicate names the last matching entry wins.
                    foreach(var salestax in salesTaxList)
                    {
                        if (salestax.SalesTax == salesTaxCombo.StringValue)
                        {
                            salesTaxRate = salestax.SalesTaxRate;
                        }
                    }
                    salesTaxText.StringValue = salesTaxRate;
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }
            // Pay account pick: enables or disables the card fields through UpdateCardInfo before
            // the snapshot is taken.
            if (notification.Object.IsEqual(payAccountCombo))
            {
                try
                {
                    var paymentName = payAccountCombo.SelectedValue?.ToString();
                    payAccountCombo.StringValue = paymentName ?? string.Empty;
                    deletePayAccountButton.Hidden = string.IsNullOrEmpty(paymentName);
                    UpdateCardInfo();
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }
            if (notification.Object.IsEqual(currencyCombo))
            {
                try
                {
                    var currency = currencyCombo.SelectedValue?.ToString();
                    currencyCombo.StringValue = currency ?? string.Empty;
                    // The delete button stays hidden for the built-in currencies. The layout is
                    // rerun because CAD reveals the Canadian tax rows and hides the single tax
                    // field.
                    UpdateDeleteCurrencyButton(currency);
                    AddUndoInfo();
                    UpdateViewLayout();
                }
                catch (Exception ex)
                {
                }
            }
            // Category pick: the snapshot is taken before the subcategory list is rebuilt, so it
            // holds the subcategory text as it was.
            if (notification.Object.IsEqual(classificationCombo))
            {
                try
                {
                    var classification = classificationCombo.SelectedValue?.ToString();
                    classificationCombo.StringValue = classification ?? string.Empty;
                    deleteClassificationButton.Hidden = string.IsNullOrEmpty(classification);
                    AddUndoInfo();
                    // The subcategory can only be edited once a category is chosen. Its list is
                    // reloaded for the new category and filtered by the current subcategory text
                    // through UpdateComboItems, so an empty subcategory shows every entry.
                    subClassificationCombo.Enabled = !string.IsNullOrEmpty(classification);
                    UpdateComboItems(subClassificationCombo, DataBaseController.DataBase.SubCategories(classification, true).Select(s => s.Value), false);
                    
                }
                catch (Exception ex)
                {
                }
            }
            if (notification.Object.IsEqual(subClassificationCombo))
            {
                try
                {

                    var subClassification = subClassificationCombo.SelectedValue?.ToString();
                    subClassificationCombo.StringValue = subClassification ?? string.Empty;
                    deleteSubClassificationButton.Hidden = string.IsNullOrEmpty(subClassification);
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }
            if (notification.Object.IsEqual(cardTypeCombo))
            {
                try
                {
                    var cardType = cardTypeCombo.SelectedValue?.ToString();
                    cardTypeCombo.StringValue = cardType ?? string.Empty;
                    deleteCardTypeButton.Hidden = string.IsNullOrEmpty(cardType);
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }
            if (notification.Object.IsEqual(cardNumberCombo))
            {
                try
                {

                    var cardNumber = cardNumberCombo.SelectedValue?.ToString();
                    cardNumberCombo.StringValue = cardNumber ?? string.Empty;
                    deleteCardNumberButton.Hidden = string.IsNullOrEmpty(cardNumber);
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }
            // Expense type pick. The stored type comes from the selected index through
            // GetExpenseType, not from this text.
            if (notification.Object.IsEqual(typeCombo))
            {
                try
                {
                    var expenseType = typeCombo.SelectedValue?.ToString();
                    typeCombo.StringValue = expenseType ?? string.Empty;
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }
            if (notification.Object.IsEqual(paymentMethodCombo))
            {
                try
                {
                    var paymethod = paymentMethodCombo.SelectedValue?.ToString();
                    paymentMethodCombo.StringValue = paymethod ?? string.Empty;
                    // Unlike the other combos, the payment method delete button also stays hidden
                    // for the fixed names that isDeletePaymentMethodHidden checks.
                    deletePaymentMethodButton.Hidden = isDeletePaymentMethodHidden(paymethod);
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }
            // Runs after every handled notification, including one from a combo that has no branch
            // above.
            prevIndex = (int)classificationCombo.SelectedIndex;
        }

        /// <summary>
        /// Hides the delete button for empty text and for USD, CAD and AUD, which
        /// InitializeCurrency always adds back. The comparison is culture-aware but case-sensitive,
        /// so typed "usd" still shows the button.
        /// </summary>
        private void UpdateDeleteCurrencyButton(string value)
        {
            bool isCurrency = (string.Compare("USD", value, StringComparison.InvariantCulture) == 0 ||
            string.Compare("CAD", value, StringComparison.InvariantCulture) == 0 ||
            string.Compare("AUD", value, StringComparison.InvariantCulture) == 0);

            deleteCurrencyButton.Hidden = (string.IsNullOrEmpty(value) || isCurrency);
        }

        /// <summary>
        /// In the form, a payment account and card details exclude each other. Any text in the pay
        /// account combo disables the card type and number combos and their delete buttons, and
        /// clearing it enables them again. Existing card values are kept; only editing is blocked.
        /// </summary>
        private void UpdateCardInfo()
        {
            if(!string.IsNullOrEmpty(payAccountCombo.StringValue))
            {
                cardTypeCombo.Enabled = false;
                cardNumberCombo.Enabled = false;
                deleteCardTypeButton.Enabled = false;
                deleteCardNumberButton.Enabled = false;
                return;
            }
            cardTypeCombo.Enabled = true;
            cardNumberCombo.Enabled = true;
            deleteCardTypeButton.Enabled = true;
            deleteCardNumberButton.Enabled = true;
        }

        /// <summary>
        /// Runs on every keystroke in a delegated control. For the list-backed combos it rebuilds
        /// the dropdown so that it offers only entries containing the typed text, and it keeps the
        /// delete buttons in step with whether the field is empty. The database is queried again on
        /// each keystroke.
        /// </summary>
        [Export("controlTextDidChange:")]
        public void Changed(NSNotification notification)
        {
            if (notification.Object.IsEqual(vendorCombo))
            {
                deleteVendorButton.Hidden = string.IsNullOrEmpty(vendorCombo.StringValue);
                
                // Example: typing "mart" leaves only vendors whose names contain "mart" in any
                // letter case.
                UpdateComboItems(vendorCombo, DataBaseController.DataBase.Vendors(true).Select(s => s.Value));
            }
            // The card fields are re-evaluated on every keystroke in the pay account combo.
            if (notification.Object.IsEqual(payAccountCombo))
            {
                deletePayAccountButton.Hidden = string.IsNullOrEmpty(payAccountCombo.StringValue);

                UpdateComboItems(payAccountCombo, DataBaseController.DataBase.PaymentAccounts(true).Select(s => s.Value));
                UpdateCardInfo();
            }
            if (notification.Object.IsEqual(classificationCombo))
            {
                deleteClassificationButton.Hidden = string.IsNullOrEmpty(classificationCombo.StringValue);
                UpdateComboItems(classificationCombo, DataBaseController.DataBase.Categories(true).Select(s => s.Value),true);
                
                // Emptying the category disables the subcategory and clears its text, so a
                // subcategory never remains without a category.
                subClassificationCombo.Enabled = !string.IsNullOrEmpty(classificationCombo.StringValue);
                if (!subClassificationCombo.Enabled)
                {
                    subClassificationCombo.StringValue = "";
                    deleteSubClassificationButton.Hidden = string.IsNullOrWhiteSpace(subClassificationCombo.StringValue);
                }
            }
            if (notification.Object.IsEqual(subClassificationCombo))
            {
                deleteSubClassificationButton.Hidden = string.IsNullOrWhiteSpace(subClassificationCombo.StringValue);
                // Subcategory suggestions come from the category text currently typed, not from
                // the saved receipt.
                UpdateComboItems(subClassificationCombo, DataBaseController.DataBase.SubCategories(classificationCombo.StringValue, true).Select(s => s.Value));
            }
            if (notification.Object.IsEqual(currencyCombo))
            {
                UpdateDeleteCurrencyButton(currencyCombo.StringValue);
                UpdateViewLayout();
            }
            if (notification.Object.IsEqual(paymentMethodCombo))
            {
                deletePaymentMethodButton.Hidden = isDeletePaymentMethodHidden(paymentMethodCombo.StringValue);
                UpdateComboItems(paymentMethodCombo, DataBaseController.DataBase.PaymentMethods(true).Select(s => s.Value));
                
            }
            if (notification.Object.IsEqual(cardTypeCombo))
            {
                deleteCardTypeButton.Hidden = string.IsNullOrEmpty(cardTypeCombo.StringValue); 

            }
            if (notification.Object.IsEqual(cardNumberCombo))
            {
                deleteCardNumberButton.Hidden = string.IsNullOrEmpty(cardNumberCombo.StringValue);
            }
            // These three controls record an undo step on every keystroke. AddUndoInfo pushes only
            // when some value actually differs from the current receipt.
            if (notification.Object.IsEqual(typeCombo) ||
                notification.Object.IsEqual(issueDateCombo) ||
                notification.Object.IsEqual(salesTaxCombo))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Marks a text edit as active so that SelectionChanged ignores notifications until editing
        /// ends.
        /// </summary>
        [Export("controlTextDidBeginEditing:")]
        public void controlTextDidBeginEditing(NSNotification notification)
        {
            editingIsProcessing = true;
            
        }

        /// <summary>
        /// Clears the editing flag first so later selection notifications are handled, then records
        /// an undo step for the control whose edit ended. Each control is tested separately, and
        /// each AddUndoInfo call is wrapped so that a failure is discarded. When this handler and
        /// the LostFocus handler both fire for one edit, usually only one snapshot is pushed,
        /// because the second call finds the controls already equal to the current receipt.
        /// </summary>
        [Export("controlTextDidEndEditing:")]
        public void controlTextDidEndEditing(NSNotification notification)
        {
            editingIsProcessing = false;
            // The amount fields: ending an edit records the typed value as a step.
            if(notification.Object.IsEqual(taxText))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }

            if (notification.Object.IsEqual(hstText))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }

            if (notification.Object.IsEqual(pstText))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }

            if (notification.Object.IsEqual(gstText))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }

            if (notification.Object.IsEqual(qstText))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }

            if (notification.Object.IsEqual(otherText))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }

            if (notification.Object.IsEqual(totalText))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }

            if (notification.Object.IsEqual(tipText))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {
                }
            }

            if(notification.Object.IsEqual(vendorCombo))
            {
                try
                {
                    // The vendor defaults are filled before the snapshot, so the prefilled fields
                    // belong to the same undo step as the vendor.
                    UpdateVendorReleventInfo();
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            
            if(notification.Object.IsEqual(salesTaxCombo))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            
            if(notification.Object.IsEqual(descriptionTextField))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            
            if(notification.Object.IsEqual(payAccountCombo))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            
            if(notification.Object.IsEqual(paymentMethodCombo))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            if(notification.Object.IsEqual(currencyCombo))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            if(notification.Object.IsEqual(classificationCombo))
            {
                try
                {
                    AddUndoInfo();
                    // The subcategory list is reloaded for the final category text and filtered by
                    // the current subcategory text. An empty category leaves the subcategory
                    // disabled.
                    var category = classificationCombo.StringValue;
                    if (category != null)
                    {
                        subClassificationCombo.Enabled = !string.IsNullOrEmpty(category);
                        if (string.IsNullOrEmpty(subClassificationCombo.StringValue))
                        {
                            subClassificationCombo.StringValue = "";
                        }
                        UpdateComboItems(subClassificationCombo, DataBaseController.DataBase.SubCategories(category, true).Select(s => s.Value));
                    }
                }
                catch (Exception ex)
                {

                }
            }
            if(notification.Object.IsEqual(subClassificationCombo))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            
            if(notification.Object.IsEqual(cardTypeCombo))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            
            if(notification.Object.IsEqual(cardNumberCombo))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            
            if(notification.Object.IsEqual(typeCombo))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            
            // The tax category popup is also observed through the named notification registered in
            // InitializeUndo, so either path can record its change.
            if(notification.Object.IsEqual(taxTypePopup))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            if(notification.Object.IsEqual(invoiceNoTextField))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            if(notification.Object.IsEqual(termsTextField))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
            if(notification.Object.IsEqual(dueDateCombo))
            {
                try
                {
                    AddUndoInfo();
                }
                catch (Exception ex)
                {

                }
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// There are three construction paths: from a native handle, from a nib through
        /// initWithCoder, and in code with the ReceiptEditorView nib from the main bundle. All
        /// three end in Initialize.
        /// </summary>
        public ReceiptEditorViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public ReceiptEditorViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        public ReceiptEditorViewController() : base("ReceiptEditorView", NSBundle.MainBundle)
        {
            Initialize();
        }


        void Initialize()
        {
        }

        #endregion

        /// <summary>
        /// Casts the base view. An InvalidCastException results if the loaded view is not a
        /// ReceiptEditorView.
        /// </summary>
        public new ReceiptEditorView View
        {
            get { return (ReceiptEditorView)base.View; }
        }

        /// <summary>
        /// Subscribes AddUndoInfo to the LostFocus event of every editable control, including the
        /// comment and description text views and the date pickers. ViewDidLoad calls it once. Each
        /// further call would attach another set of handlers.
        /// </summary>
        private void InitializeUndo()
        {
            cardNumberCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };
            cardTypeCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            classificationCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            commentText.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            issueDateCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            subClassificationCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            taxText.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            typeCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            taxTypePopup.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };
            totalText.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            tipText.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            paymentMethodCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            vendorCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            salesTaxCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            currencyCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };
            pstText.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };
            qstText.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            hstText.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            gstText.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            otherText.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            invoiceNoTextField.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            termsTextField.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };
            dueDateCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            payAccountCombo.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };

            descriptionTextField.LostFocus += (sender, e) =>
            {
                AddUndoInfo();
            };
            // The tax category popup reports its changes through a named notification on the
            // default center. The sender check ignores the same notification when another object
            // posts it.
            NSNotificationCenter.DefaultCenter.AddObserver(new NSString("taxTypePopupButtonDidChange"), (notification) =>
            {
                if (notification.Object.IsEqual(taxTypePopup))
                {
                    try
                    {
                        AddUndoInfo();
                    }
                    catch (Exception ex)
                    {

                    }
                }
            });
        }

        public override bool BecomeFirstResponder()
        {
            return base.BecomeFirstResponder();
        }
        #region Private Methods

        /// <summary>
        /// Replaces null with an empty string on nine text properties of the given receipt,
        /// changing it in place, so the controls and later comparisons see "" rather than null.
        /// Other strings, such as SalesTax, Currency and InvoiceNo, are left alone and are
        /// null-coalesced where they are used.
        /// </summary>
        private void FillStringValue(ReceiptInfo info)
        {
            // Example: a receipt whose Vendor is null ends with Vendor "", so its delete button
            // stays hidden.
            Func<string, string> f = a => a ?? string.Empty;
            info.Vendor = f(info.Vendor);
            info.Category = f(info.Category);
            info.SubCategory = f(info.SubCategory);
            info.CardType = f(info.CardType);
            info.Comments = f(info.Comments);
            info.CardNumber = f(info.CardNumber);
            info.PaymentMethod = f(info.PaymentMethod);
            info.PaymentAccount = f(info.PaymentAccount);
            info.Description = f(info.Description);
        }

        /// <summary>
        /// Hides the delete button for blank text and for four built-in method names, matched
        /// case-sensitively. Lower-case "cash" therefore still shows the button.
        /// </summary>
        private bool isDeletePaymentMethodHidden(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return true;
            if(value == "Card" || value == "Cash" || value == "Check" || value == "Debit") return true;
            return false;
        }

        /// <summary>
        /// Looks up the first remembered vendor set whose Vendor equals the combo text exactly. If
        /// one is found, it copies the remembered description and category, and the subcategory
        /// through UpdateSubCategory when the category is non-empty. An empty remembered category
        /// hides the delete button and leaves the subcategory combo untouched. If no set matches,
        /// the description, category and subcategory are cleared.
        /// </summary>
        private void UpdateVendorReleventInfo()
        {
            // A null or empty list short-circuits to null. Otherwise FirstOrDefault gives null
            // when no vendor name matches.
            var info = _lastVendorSets?.Count > 0 ?
                _lastVendorSets.Cast<LastVendorSet>().Where(vendorSet => vendorSet.Vendor == vendorCombo.StringValue)?.FirstOrDefault() : null;
            if (info != null)
            {
                // The remembered description and category replace whatever was typed, even when
                // the remembered values are empty.
                descriptionTextField.Value = info.Description ?? string.Empty;
                classificationCombo.StringValue = info.Category ?? string.Empty;
                if (string.IsNullOrEmpty(classificationCombo.StringValue))
                {
                    deleteClassificationButton.Hidden = true;
                    return;
                }
                UpdateSubCategory(info.SubCategory);

            }
            else
            {
                // With no remembered set, the three fields are cleared rather than left as the
                // user typed them.
                descriptionTextField.Value = string.Empty;
                classificationCombo.StringValue = string.Empty;
                deleteClassificationButton.Hidden = true;
                UpdateSubCategory(string.Empty);
            }
        }

        /// <summary>
        /// Rebuilds the category and subcategory lists around the category text just set, then
        /// applies the given subcategory. The subcategory text is cleared before its list is
        /// rebuilt, and the requested value is written only afterwards. An empty argument leaves
        /// the subcategory empty and its delete button hidden.
        /// </summary>
        private void UpdateSubCategory(string subcategory)
        {
            deleteClassificationButton.Hidden = string.IsNullOrEmpty(classificationCombo.StringValue);
            // The category list is filtered by the category text itself, so after a vendor pick
            // the dropdown offers only names that contain that category.
            UpdateComboItems(classificationCombo,DataBaseController.DataBase.Categories(true).Select(s => s.Value),true);
            subClassificationCombo.Enabled = !string.IsNullOrEmpty(classificationCombo.StringValue);
            // Clearing first matters because UpdateComboItems filters by the combo's current text.
            // A leftover subcategory would limit the new list to names that contain it.
            subClassificationCombo.StringValue = "";
            deleteSubClassificationButton.Hidden = true;
            UpdateComboItems(subClassificationCombo, DataBaseController.DataBase.SubCategories(classificationCombo.StringValue, true).Select(s => s.Value),false);
            if (!string.IsNullOrEmpty(subcategory))
            {
                subClassificationCombo.StringValue = subcategory;
                deleteSubClassificationButton.Hidden = false;
            }
        }

        /// <summary>
        /// Pushes every field of the receipt into the controls. Layout runs first, from the current
        /// state of the document-type buttons and the currency combo. FillStringValue then turns
        /// null strings into empty ones before texts are set. The item lists are rebuilt before the
        /// category text is assigned. For CAD, this method also rewrites Tax in memory. When no due
        /// date is stored, it resets and greys the due date picker.
        /// </summary>
        private void UpdateView(ReceiptInfo receipt)
        {
            if (receipt == null) return;
            // Reloaded every time a receipt is shown, so vendor defaults stored since the previous
            // receipt are picked up.
            _lastVendorSets = DataBaseController.DataBase.LastVendorSets(true).ToList();

            UpdateViewLayout();
            // Must run before the texts below so that null properties display as empty.
            FillStringValue(receipt);
            vendorCombo.StringValue = receipt.Vendor ?? string.Empty;
            salesTaxCombo.StringValue = receipt.SalesTax ?? string.Empty;

            // The lists are rebuilt with selection handling muted. The subcategory list is rebuilt
            // again for the category right after the category text is set.
            InitializeItemList();
            classificationCombo.StringValue = receipt.Category ?? string.Empty;
            paymentMethodCombo.StringValue = receipt.PaymentMethod ?? string.Empty;
            InitizeSubCategories(classificationCombo.StringValue);
            subClassificationCombo.StringValue = receipt.SubCategory ?? string.Empty;
            // The subcategory stays disabled when the receipt has no category.
            subClassificationCombo.Enabled = !string.IsNullOrWhiteSpace(classificationCombo.StringValue);
            deleteVendorButton.Hidden = string.IsNullOrWhiteSpace(receipt.Vendor);
            // Delete buttons show only for non-blank values. For payment method and currency they
            // also stay hidden for the built-in names.
            deletePaymentMethodButton.Hidden = isDeletePaymentMethodHidden(receipt.PaymentMethod);
            UpdateDeleteCurrencyButton(receipt.Currency);
            deleteClassificationButton.Hidden = string.IsNullOrWhiteSpace(receipt.Category);
            deleteSubClassificationButton.Hidden = string.IsNullOrWhiteSpace(receipt.SubCategory);
            deleteCardTypeButton.Hidden = string.IsNullOrWhiteSpace(receipt.CardType);
            deleteCardNumberButton.Hidden = string.IsNullOrWhiteSpace(receipt.CardNumber);
            // A null DateIssued formats as an empty string. In that case GetDate is not called,
            // because it reads Value and would throw, and the picker keeps its previous date.
            if(!string.IsNullOrEmpty(receipt.DateIssued.ToString()))
            {
                issueDateCombo.DateValue = GetDate(receipt);
            }
            
            taxTypePopup.SelectNumber(receipt.TaxCategory);
            totalText.StringValue = receipt.Total.ToString();
            taxText.StringValue = receipt.Tax.ToString();
            SetExpenseType(receipt);
            cardTypeCombo.StringValue = receipt.CardType ?? string.Empty;
            cardNumberCombo.StringValue = receipt.CardNumber ?? string.Empty;
            tipText.StringValue = receipt.Tip.ToString();
            commentText.Value = receipt.Comments ?? string.Empty;
            currencyCombo.StringValue = receipt.Currency ?? string.Empty;
            
            // Every status other than Reviewed, including New and Exporting, shows as not
            // reviewed.
            reviewStatusText.StringValue = receipt.Status == DocumentStatus.Reviewed ? "RECEIPT_STATUS_REVIEWED".ToLocalize() : "RECEIPT_STATUS_NOT_REVIEWED".ToLocalize();
            sentStatusText.AttributedStringValue = GetExportedState(receipt);
            hstText.StringValue = receipt.Tax_HST.ToString();
            gstText.StringValue = receipt.Tax_GST.ToString();
            pstText.StringValue = receipt.Tax_PST.ToString();
            qstText.StringValue = receipt.Tax_QST.ToString();
            otherText.StringValue = receipt.Tax_Other.ToString();
            // Example: HST 13.00 and the other four at 0 give the label "Total 13.00".
            decimal total = receipt.Tax_HST + receipt.Tax_GST + receipt.Tax_PST + receipt.Tax_QST + receipt.Tax_Other;
            sumOfTaxLabel.StringValue = "Total " + total.ToString();
            // For CAD, the single tax mirrors the sum of the Canadian taxes and its recognized
            // region is dropped. Only the in-memory receipt changes; nothing is written to the
            // database here.
            if(receipt.Currency == "CAD")
            {
                taxText.StringValue = total.ToString();
                receipt.Tax = total;
                receipt.TaxRect = null;
            }
            // DueDate formats as empty text when it has no value, so both checks guard
            // GetDueDate's use of Value. Without a due date, the picker shows the current date,
            // disabled and greyed. The integer FromRgb calls take 0 to 255 components, while the
            // float calls take 0 to 1.
            if(receipt.DueDate != null && !string.IsNullOrEmpty(receipt.DueDate.ToString()))
            {
                dueDateCombo.Enabled = true;
                dueDateCombo.DateValue = GetDueDate(receipt);
                dueDateEnableCheckbox.State = NSCellStateValue.On;
                dueDateCombo.TextColor = NSColor.FromRgb(0, 0, 0);
            }
            else
            {
                dueDateCombo.Enabled = false;
                dueDateEnableCheckbox.State = NSCellStateValue.Off;
                dueDateCombo.DateValue = new NSDate();
                dueDateCombo.TextColor = NSColor.FromRgb(0.7f, 0.7f, 0.7f);
            }
            invoiceNoTextField.StringValue = receipt.InvoiceNo ?? string.Empty;
            termsTextField.StringValue = receipt.Terms.ToString();
            payAccountCombo.StringValue = receipt.PaymentAccount ?? string.Empty;
            deletePayAccountButton.Hidden = string.IsNullOrEmpty(receipt.PaymentAccount);
            descriptionTextField.Value = receipt.Description ?? string.Empty;
            // Only the Receipt type turns the receipt button on; every other document type shows
            // as an invoice.
            if(receipt.DocumentType == AccountingDocumentType.Receipt)
            {
                receiptButton.State = NSCellStateValue.On;
                invoiceButton.State = NSCellStateValue.Off;
            }
            else
            {
                receiptButton.State = NSCellStateValue.Off;
                invoiceButton.State = NSCellStateValue.On;
            }
            // Runs after payAccountCombo is filled, because it reads that combo's text.
            UpdateCardInfo();

            // Same lookup as in SelectionChanged. InitializeItemList has just run
            // InitializeSalesTax.
            var salesTaxRate = "(   -  % )";
            foreach (var salestax in salesTaxList)
            {
                if (salestax.SalesTax == salesTaxCombo.StringValue)
                {
                    salesTaxRate = salestax.SalesTaxRate;
                }
            }
            salesTaxText.StringValue = salesTaxRate;
        }

        /// <summary>
        /// Builds the sent-status text from the ExportedState bit flags. Zero gives a single
        /// localized not-sent line padded with newlines. Each set flag appends that service's icon
        /// and name on its own line, in a fixed order. Example: a state with only the QuickBooks
        /// and Xero bits gives two lines, QuickBooks then Xero. A nonzero state with none of these
        /// five bits gives an empty string.
        /// </summary>
        private NSAttributedString GetExportedState(ReceiptInfo receipt)
        {
            var output = new NSMutableAttributedString();
            // Zero means no export bits at all. This line is wrapped in newlines, unlike the
            // service lines, which only end with one.
            if(receipt.ExportedState == 0)
            {
                output.Append(new NSAttributedString("\n"));
                output.Append(new NSAttributedString(LocalizeManager.Instance.GetLocalizedString("RECEIPT_UPLOADSTATUS_NOT_SENT", "")));
                output.Append(new NSAttributedString("\n"));
            }
            if((receipt.ExportedState & (int)ExportedService.Myob) != 0 )
            {
                output.Append(ReceiptTableUtility.GetAttributedStringFromImage("sent_myob_e"));
                output.Append(new NSAttributedString("MYOB Essentials\n"));
            }
            if((receipt.ExportedState & (int)ExportedService.QuickBooks) != 0)
            {
                output.Append(ReceiptTableUtility.GetAttributedStringFromImage("icn_quiqbooks"));
                output.Append(new NSAttributedString("QuickBooks\n"));
            }
            if((receipt.ExportedState & (int)ExportedService.Quicken) != 0 )
            {
                output.Append(ReceiptTableUtility.GetAttributedStringFromImage("icn_export_qif_mini"));
                output.Append(new NSAttributedString("Quicken\n"));
            }
            if((receipt.ExportedState & (int)ExportedService.TurboTax) != 0 )
            {
                output.Append(ReceiptTableUtility.GetAttributedStringFromImage("icn_export_tfx_mini"));
                output.Append(new NSAttributedString("Turbotax\n"));
            }
            if((receipt.ExportedState & (int)ExportedService.Xero) != 0)
            {
                output.Append(ReceiptTableUtility.GetAttributedStringFromImage("sent_xero"));
                output.Append(new NSAttributedString("Xero\n"));
            }
            return output;
        }

        /// <summary>
        /// Converts DateIssued to an NSDate by formatting it as year, month and day and parsing
        /// that back. The time of day is dropped, and the date is read as midnight in the
        /// formatter's default time zone. The caller must make sure DateIssued has a value, since
        /// Value throws otherwise.
        /// </summary>
        private static NSDate GetDate(ReceiptInfo receipt)
        {
            var formatter = new NSDateFormatter();
            formatter.DateFormat = "yyyyMMdd";
            var dateString = receipt.DateIssued.Value.ToString("yyyyMMdd");
            var output = formatter.Parse(dateString);
            return output;
        }

        /// <summary>
        /// Same conversion for DueDate. UpdateView calls it only after checking that a due date is
        /// present.
        /// </summary>
        private static NSDate GetDueDate(ReceiptInfo receipt)
        {
            var formatter = new NSDateFormatter();
            formatter.DateFormat = "yyyyMMdd";
            var dateString = receipt.DueDate.Value.ToString("yyyyMMdd");
            var output = formatter.Parse(dateString);
            return output;
        }
        #endregion

        /// <summary>
        /// Labels are localized each time the view appears, not once. The background uses the
        /// integer FromRgb overload, whose components run from 0 to 255, so 244 on each channel
        /// gives a light grey.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            Localize();
            scrollView.ContentView.WantsLayer = true;
            scrollView.ContentView.BackgroundColor = NSColor.FromRgb(244, 244, 244);
        }
        /// <summary>
        /// Marks the current receipt Reviewed and saves just Status and ModifiedDate. Unlike
        /// SetStatus, it raises no ReceiptValueChanged and catches no exceptions. It does nothing
        /// when no receipt is assigned, and it does not refresh the review status text.
        /// </summary>
        public void SetConfirmationStatus()
        {
            if (Receipt != null)
            {
                Receipt.Status = DocumentStatus.Reviewed;
                Receipt.UpdateModify();
                DataBaseController?.DataBase?.UpdateReceiptInfo(Receipt, new string[] { nameof(ReceiptInfo.Status), nameof(ReceiptInfo.ModifiedDate) }, false);
            }
        }

        /// <summary>
        /// When an editable field gains focus, it records itself in selectedField and raises
        /// SelectedFieldChanged, so a listener can call GetSelectedRect to highlight the matching
        /// region. Tip, sales tax, pay account and description are recorded, but GetSelectedRect
        /// returns no region for them.
        /// </summary>
        private void InitializeForImageFocusRect()
        {
            totalText.GotFocus += (sender, e) => { selectedField = SelectionFieldType.Total; SelectedFieldChanged?.Invoke(this, e); };
            tipText.GotFocus += (sender, e) => { selectedField = SelectionFieldType.Tip; SelectedFieldChanged?.Invoke(this, e); };
            taxText.GotFocus += (sender, e) => { selectedField = SelectionFieldType.Tax; SelectedFieldChanged?.Invoke(this, e); };
            hstText.GotFocus += (sender, e) => { selectedField = SelectionFieldType.Hst; SelectedFieldChanged?.Invoke(this, e); };
            pstText.GotFocus += (sender, e) => { selectedField = SelectionFieldType.Pst; SelectedFieldChanged?.Invoke(this, e); };
            gstText.GotFocus += (sender, e) => { selectedField = SelectionFieldType.Gst; SelectedFieldChanged?.Invoke(this, e); };
            qstText.GotFocus += (sender, e) => { selectedField = SelectionFieldType.Qst; SelectedFieldChanged?.Invoke(this, e); };
            otherText.GotFocus += (sender, e) => { selectedField = SelectionFieldType.OtherTax; SelectedFieldChanged?.Invoke(this, e); };
            vendorCombo.GotFocus += (sender, e) => { selectedField = SelectionFieldType.Vendor; SelectedFieldChanged?.Invoke(this, e); };
            salesTaxCombo.GotFocus += (sender, e) => { selectedField = SelectionFieldType.SalesTax; SelectedFieldChanged?.Invoke(this, e); };
            cardTypeCombo.GotFocus += (sender, e) => { selectedField = SelectionFieldType.CardType; SelectedFieldChanged?.Invoke(this, e); };
            cardNumberCombo.GotFocus += (sender, e) => { selectedField = SelectionFieldType.CardNumber; SelectedFieldChanged?.Invoke(this, e); };
            issueDateCombo.GotFocus += (sender, e) => { selectedField = SelectionFieldType.IssueDate; SelectedFieldChanged?.Invoke(this, e); };
            dueDateCombo.GotFocus += (sender, e) => { selectedField = SelectionFieldType.DueDate; SelectedFieldChanged?.Invoke(this, e); };
            invoiceNoTextField.GotFocus += (sender, e) => { selectedField = SelectionFieldType.InvoiceNo; SelectedFieldChanged?.Invoke(this, e); };
            termsTextField.GotFocus += (sender, e) => { selectedField = SelectionFieldType.Terms; SelectedFieldChanged?.Invoke(this, e); };
            payAccountCombo.GotFocus += (sender, e) => { selectedField = SelectionFieldType.PayAccount; SelectedFieldChanged?.Invoke(this, e); };
            descriptionTextField.GotFocus += (sender, e) => { selectedField = SelectionFieldType.Description; SelectedFieldChanged?.Invoke(this, e); };
        }


        /// <summary>
        /// From here on the outlets exist, so the wiring is done now. The delegated combos and text
        /// fields route begin, change and end editing, and combo notifications, to this
        /// controller's exported methods. Controls not delegated here, such as the comment and
        /// description text views and the date pickers, are covered by LostFocus handlers and
        /// action methods. List contents are filled later, when a receipt is assigned.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // A control missing from these delegate assignments does not reach the exported
            // handlers through a delegate.
            vendorCombo.Delegate = this;
            salesTaxCombo.Delegate = this;
            classificationCombo.Delegate = this;
            subClassificationCombo.Delegate = this;
            typeCombo.Delegate = this;
            currencyCombo.Delegate = this;
            cardTypeCombo.Delegate = this;
            cardNumberCombo.Delegate = this;
            paymentMethodCombo.Delegate = this;
            totalText.Delegate = this;
            tipText.Delegate = this;
            taxText.Delegate = this;
            hstText.Delegate = this;
            pstText.Delegate = this;
            qstText.Delegate = this;
            gstText.Delegate = this;
            otherText.Delegate = this;
            invoiceNoTextField.Delegate = this;
            termsTextField.Delegate = this;
            payAccountCombo.Delegate = this;

            taxText.DefaultValue = "0";
            tipText.DefaultValue = "0";
            totalText.DefaultValue = "0";
            hstText.DefaultValue = "0";
            pstText.DefaultValue = "0";
            qstText.DefaultValue = "0";
            gstText.DefaultValue = "0";
            otherText.DefaultValue = "0";
            termsTextField.DefaultValue = "0";
            // InitializeExpenseTypeCombo must run before any receipt is shown, since
            // SetExpenseType selects items by index 0 to 3.
            InitializeForImageFocusRect();
            InitializeUndo();
            InitializeExpenseTypeCombo();
            InitializeTypeCombo();
            ScrollToTop();
        }

        /// <summary>
        /// Scrolls so the first rows show. Example: a 1200-point-tall document in a 600-point
        /// viewport scrolls to (0, 600), which is the top edge when the document view uses AppKit's
        /// default bottom-left origin.
        /// </summary>
        private void ScrollToTop()
        {
            clipView.ScrollPoint(new CGPoint(0, scrollView.DocumentView.Frame.Size.Height - scrollView.ContentSize.Height));
        }

        /// <summary>
        /// Captures the controls' current values as a new version of the receipt. It copies Receipt
        /// with the ReceiptInfo copy constructor, writes the control values onto the copy and
        /// adjusts the tax fields for the currency. Only when at least one property differed does
        /// it push the previous receipt onto the history and make the copy current. Changes made
        /// only by the tax adjustment do not count, because the change list is built before it.
        /// Nothing is saved to the database here.
        /// </summary>
        private void AddUndoInfo()
        {
            // Returns during Undo, so that restoring an older version does not record itself, and
            // when no receipt is assigned.
            if (undoisProcessing) return;
            if (Receipt == null) return;
            // Edits are applied to the copy, so the current receipt object keeps its values for
            // the history.
            var clonedInfo = new ReceiptInfo(Receipt);
            if (clonedInfo != null)
            {
                // Returns the names of the properties where the controls differ from the copy.
                var result = UpdateReceiptInfo(clonedInfo);
                // Runs even when nothing differed. It updates the tax controls in place, but the
                // copy is then discarded.
                updateTaxStatus(clonedInfo);
                if (result.Count > 0)
                {
                    // Example: with five entries held, the oldest entry at index 0 is removed
                    // before the push, so the count stays at five.
                    if (undoInfoList.Count >= MaxUndoCount)
                    {
                        undoInfoList.RemoveAt(0);
                    }
                    // The previous receipt object itself is stored, not a copy. Later edits go to
                    // fresh clones made by this method.
                    undoInfoList.Add(Receipt);
                    // Writes the field, not the property, so the Receipt setter's refresh and
                    // New-status save are skipped.
                    _receipt = clonedInfo;
                    undoButton.Enabled = CanUndo;

                    // Any recorded edit moves the in-memory copy to Exporting and enables the
                    // review button. SaveChanges sets the stored status on its own.
                    clonedInfo.Status = DocumentStatus.Exporting;
                    reviewButton.Enabled = true;
                    // Re-derives the subcategory's enabled state from the category text after each
                    // recorded edit.
                    subClassificationCombo.Enabled = !string.IsNullOrEmpty(classificationCombo.StringValue);
                }
            }
        }

        /// <summary>
        /// Rebuilds a combo's dropdown from names while keeping the typed text. Blank text lists
        /// every non-blank name. Otherwise only names containing the text are listed, compared
        /// ignoring case under the current culture. Names are matched untrimmed but added trimmed.
        /// Example: text "co" with "Costco", "Acme" and " Cobalt " lists "Costco" and "Cobalt".
        /// </summary>
        static void UpdateComboItems(NSComboBox comboBox, IEnumerable<string> names,bool addOpenSettingMenu = false)
        {
        
            // Only the items are removed. The text in the combo's field stays and is read next as
            // the filter.
            comboBox.RemoveAll();
            var input = comboBox.StringValue;
            foreach (var name in names)
            {
                
                if(string.IsNullOrWhiteSpace(input))
                {
                    if(!string.IsNullOrWhiteSpace(name)) comboBox.Add(new NSString(name.Trim()));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(name) && name.IndexOf(input,StringComparison.CurrentCultureIgnoreCase) >= 0)
                        comboBox.Add(new NSString(name.Trim()));
                }
                
            }
            
        }


        /// <summary>
        /// These three read and write the buttons' Enabled state directly, so they have no backing
        /// field and need the outlets loaded.
        /// </summary>
        public bool CanGoNext
        {
            get { return goNextButton.Enabled; }
            set { goNextButton.Enabled = value; }
        }
        public bool CanGoBack
        {
            get { return goBackButton.Enabled; }
            set { goBackButton.Enabled = value; }
        }
        public bool CanClose
        {
            get { return closeButton.Enabled; }
            set { closeButton.Enabled = value; }
        }

        /// <summary>
        /// First records any pending control edits as their own step, so an edit not yet captured
        /// is what gets undone. It then pops the newest earlier receipt and assigns it through the
        /// Receipt setter, which resets the focused field, refills the controls and promotes a New
        /// status. UpdateView then runs once more on the same object. With nothing pending and an
        /// empty history, nothing changes.
        /// </summary>
        public void Undo()
        {
            AddUndoInfo();
            // Set after the capture above, so that capture is still recorded.
            undoisProcessing = true;
            if (undoInfoList.Count > 0)
            {
                // The newest entry is at the end of the list.
                var info = undoInfoList[undoInfoList.Count - 1];
                undoInfoList.RemoveAt(undoInfoList.Count - 1);
                // Goes through the property, not the field, so the restored receipt is shown and a
                // New status is promoted and saved.
                Receipt = info;
                UpdateView(info);
                undoButton.Enabled = CanUndo;
            }

            undoisProcessing = false;
        }

        /// <summary>
        /// Loads the stored receipt with the current receipt's Id, applies the control values to it
        /// and saves only the columns that changed. When anything changed, the status returns to
        /// Exporting unless keepConfirmStatus is set, and ModifiedDate is always stamped. Nothing
        /// is written when no stored row matches or no control differs from the stored row.
        /// </summary>
        public void SaveChanges(bool keepConfirmStatus =false)
        {
            // Searches all receipts linearly and takes the first with a matching Id.
            var receipt = DataBaseController.DataBase.Receipts().FirstOrDefault(r => r.Id == Receipt?.Id);
            if (receipt != null)
            {
                // Control values are applied to the freshly loaded row rather than to the
                // in-memory current receipt, so the change list reflects what differs from
                // storage.
                var updateObjectList = UpdateReceiptInfo(receipt);
                if (updateObjectList.Count > 0)
                {
                    // keepConfirmStatus lets a caller save edits without resetting the status; by
                    // default the status becomes Exporting.
                    if (!keepConfirmStatus)
                    {
                        receipt.Status = DocumentStatus.Exporting;
                        updateObjectList.Add("Status");
                    }
                    receipt.UpdateModify();
                    updateObjectList.Add("ModifiedDate");

                    // Update Tax Canada and sales tax and desc
                    if(receipt.Currency != "CAD")
                    {
                        // For every currency except CAD, the four named Canadian taxes, the other
                        // tax, their regions and the sales tax name are cleared. Their columns are
                        // added to the update even if the controls already showed zeros.
                        receipt.Tax_GST = 0;
                        receipt.Tax_HST = 0;
                        receipt.Tax_PST = 0;
                        receipt.Tax_QST = 0;
                        receipt.Tax_Other = 0;
                        receipt.SalesTax = "";

                        receipt.Tax_GSTRect = null;
                        receipt.Tax_HSTRect = null;
                        receipt.Tax_PSTRect = null;
                        receipt.Tax_QSTRect = null;
                        receipt.Tax_OtherRect = null;
                        if (updateObjectList.IndexOf(nameof(ReceiptInfo.Tax_GST)) == -1) updateObjectList.Add(nameof(ReceiptInfo.Tax_GST));
                        if (updateObjectList.IndexOf(nameof(ReceiptInfo.Tax_HST)) == -1) updateObjectList.Add(nameof(ReceiptInfo.Tax_HST));
                        if (updateObjectList.IndexOf(nameof(ReceiptInfo.Tax_PST)) == -1) updateObjectList.Add(nameof(ReceiptInfo.Tax_PST));
                        if (updateObjectList.IndexOf(nameof(ReceiptInfo.Tax_QST)) == -1) updateObjectList.Add(nameof(ReceiptInfo.Tax_QST));
                        if (updateObjectList.IndexOf(nameof(ReceiptInfo.Tax_Other)) == -1) updateObjectList.Add(nameof(ReceiptInfo.Tax_Other));
                        if (updateObjectList.IndexOf(nameof(ReceiptInfo.SalesTax)) == -1) updateObjectList.Add(nameof(ReceiptInfo.SalesTax));
                        if (updateObjectList.IndexOf(nameof(ReceiptInfo.Tax_GSTRect)) == -1) updateObjectList.Add(nameof(ReceiptInfo.Tax_GSTRect));
                        if (updateObjectList.IndexOf(nameof(ReceiptInfo.Tax_HSTRect)) == -1) updateObjectList.Add(nameof(ReceiptInfo.Tax_HSTRect));
                        if (updateObjectList.IndexOf(nameof(ReceiptInfo.Tax_PSTRect)) == -1) updateObjectList.Add(nameof(ReceiptInfo.Tax_PSTRect));
                        if (updateObjectList.IndexOf(nameof(ReceiptInfo.Tax_QSTRect)) == -1) updateObjectList.Add(nameof(ReceiptInfo.Tax_QSTRect));
                        if (updateObjectList.IndexOf(nameof(ReceiptInfo.Tax_OtherRect)) == -1) updateObjectList.Add(nameof(ReceiptInfo.Tax_OtherRect));

                        // When any one of vendor, category, subcategory or description changed,
                        // all four columns are written together.
                        if (updateObjectList.Contains(nameof(ReceiptInfo.Vendor))
                            || updateObjectList.Contains(nameof(ReceiptInfo.Category))
                            || updateObjectList.Contains(nameof(ReceiptInfo.SubCategory))
                            || updateObjectList.Contains(nameof(ReceiptInfo.Description)))
                        {

                            
                            if (!updateObjectList.Contains(nameof(ReceiptInfo.Vendor))) updateObjectList.Add(nameof(ReceiptInfo.Vendor));
                            if (!updateObjectList.Contains(nameof(ReceiptInfo.Category))) updateObjectList.Add(nameof(ReceiptInfo.Category));
                            if (!updateObjectList.Contains(nameof(ReceiptInfo.SubCategory))) updateObjectList.Add(nameof(ReceiptInfo.SubCategory));
                            if (!updateObjectList.Contains(nameof(ReceiptInfo.Description))) updateObjectList.Add(nameof(ReceiptInfo.Description));
                        }

                    }
                    DataBaseController?.DataBase?.UpdateReceiptInfo(receipt, updateObjectList.ToArray(), true);
                }
            }
        }

        /// <summary>
        /// Rebuilds every list-backed combo from the database with editingIsProcessing set, so
        /// SelectionChanged ignores any notifications raised by the reloads. The subcategory list
        /// starts with an empty category, and UpdateView reloads it once the category text is set.
        /// The flag is cleared at the end whatever its earlier value.
        /// </summary>
        private void InitializeItemList()
        {
            editingIsProcessing = true;
            InitializeVendors();
            InitializeCategories();
            InitizeSubCategories(string.Empty);
            InitializeCardNumbers();
            InitializeCardTypes();
            InitializeCurrency();
            InitializePaymentMethodCombo();
            InitializePayAccountCombo();
            InitializeSalesTax();
            editingIsProcessing = false;
        }

        /// <summary>
        /// Card types and card numbers are added as stored, untrimmed, skipping null or empty
        /// values. The category, vendor and payment lists instead trim their entries and also skip
        /// whitespace-only ones.
        /// </summary>
        private void InitializeCardTypes()
        {
            cardTypeCombo.RemoveAll();
            foreach (var value in DataBaseController.DataBase.CardTypes(true))
            {
                if (!string.IsNullOrEmpty(value.Value))
                    cardTypeCombo.Add(new NSString(value.Value));
            }
        }

        private void InitializeCardNumbers()
        {
            cardNumberCombo.RemoveAll();
            foreach (var value in DataBaseController.DataBase.CardNumbers(true))
            {
                if (!string.IsNullOrEmpty(value.Value))
                    cardNumberCombo.Add(new NSString(value.Value));
            }
        }

        private void InitializeCategories()
        {
            classificationCombo.RemoveAll();
            foreach (CategoryInfo value in DataBaseController.DataBase.Categories(true))
            {
                var categoryValue = value.Value;
                if (!string.IsNullOrWhiteSpace(categoryValue)) 
                    classificationCombo.Add(new NSString(categoryValue.Trim()));
            }
        }

        /// <summary>
        /// Each database entry becomes a combo item by name, with a null name shown as empty, and a
        /// SalesTaxInfo whose label wraps the rate. For example, rate 5 gives "( 5% )". The rate is
        /// formatted with the current culture.
        /// </summary>
        private void InitializeSalesTax()
        {
            salesTaxCombo.RemoveAll();
            foreach (var item in DataBaseController.DataBase.SaleTaxes(true))
            {
                SalesTaxInfo salesTax = new SalesTaxInfo { SalesTax = item.Name,SalesTaxRate = "( "+item.Rate.ToString()+"% )" };
                salesTaxList.Add(salesTax);
                salesTaxCombo.Add(new NSString(item.Name ?? ""));
            }
        }

        /// <summary>
        /// Lists the subcategories that SubCategories returns for the given category, trimmed and
        /// without blank entries. InitializeItemList and the category delete handler pass an empty
        /// string.
        /// </summary>
        private void InitizeSubCategories(string category)
        {
            subClassificationCombo.RemoveAll();
            foreach (CategoryInfo value in DataBaseController.DataBase.SubCategories(category, true))
            {
                var svalue = value.Value;
                if (!string.IsNullOrWhiteSpace(svalue))
                    subClassificationCombo.Add(new NSString(svalue.Trim()));
            }
        }

        /// <summary>
        /// Always starts with USD, CAD and AUD, then appends stored currencies that are non-empty
        /// and are not one of those three in any letter case. Example: stored "usd", "EUR" and ""
        /// give USD, CAD, AUD and EUR.
        /// </summary>
        private void InitializeCurrency()
        {
            currencyCombo.RemoveAll();
            currencyCombo.Add(new NSString("USD"));
            currencyCombo.Add(new NSString("CAD"));
            currencyCombo.Add(new NSString("AUD"));
            // The three fixed codes are added whatever is stored.
            foreach (CurrencyInfo value in DataBaseController.DataBase.Currencies(true))
            {
                if (!string.IsNullOrEmpty(value.Value) && 
                    string.Compare(value.Value, "USD", StringComparison.OrdinalIgnoreCase) != 0 && 
                    string.Compare(value.Value, "CAD", StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare(value.Value, "AUD", StringComparison.OrdinalIgnoreCase) != 0)
                    currencyCombo.Add(new NSString(value.Value));
            }
        }

        private void InitializeVendors()
        {
            vendorCombo.RemoveAll();
            foreach (VendorInfo value in DataBaseController.DataBase.Vendors(true))
            {
                var vendorValue = value.Value;
                if (!string.IsNullOrWhiteSpace(vendorValue))
                    vendorCombo.Add(new NSString(vendorValue.Trim()));
            }
        }

        /// <summary>
        /// Item positions matter. Index 0 is blank, and 1 to 3 are the localized personal label and
        /// two business labels. GetExpenseType and SetExpenseType translate by these indexes, so
        /// reordering the items changes the saved type.
        /// </summary>
        private void InitializeExpenseTypeCombo()
        {
            typeCombo.RemoveAll();
            typeCombo.Add(new NSString(""));
            typeCombo.Add(new NSString(LocalizeManager.Instance.GetLocalizedString("RECEIPT_PERSONAL", "")));
            typeCombo.Add(new NSString(LocalizeManager.Instance.GetLocalizedString("RECEIPT_BUSSINESS", "")));
            typeCombo.Add(new NSString(LocalizeManager.Instance.GetLocalizedString("RECEIPT_BUSSINESS2", "")));
        }

        /// <summary>
        /// Maps the selected index to an expense type. No selection (-1), the blank item 0 and any
        /// other index give None.
        /// </summary>
        private ExpenseType GetExpenseType()
        {
            switch ((long)typeCombo.SelectedIndex)
            {
                case 1:
                    return ExpenseType.Personal;
                case 2:
                    return ExpenseType.Business;
                case 3:
                    return ExpenseType.Business2;
                default:
                    return ExpenseType.None;
            }
        }

        /// <summary>
        /// Inverse of GetExpenseType. An enum value without a case leaves the selection unchanged.
        /// </summary>
        private void SetExpenseType(ReceiptInfo receipt)
        {
            switch (receipt.ExpenseType)
            {
                case ExpenseType.None:
                    typeCombo.SelectItem(0);
                    break;
                case ExpenseType.Personal:
                    typeCombo.SelectItem(1);
                    break;
                case ExpenseType.Business:
                    typeCombo.SelectItem(2);
                    break;
                case ExpenseType.Business2:
                    typeCombo.SelectItem(3);
                    break;
                default:
                    break;
            }
        }
        
        private void InitializePaymentMethodCombo()
        {
            paymentMethodCombo.RemoveAll();
            foreach (PaymentMethodInfo value in DataBaseController.DataBase.PaymentMethods(true))
            {
                var paydMethodValue = value.Value;
                if (!string.IsNullOrWhiteSpace(paydMethodValue))
                    paymentMethodCombo.Add(new NSString(paydMethodValue.Trim()));
            }
        }

        private void InitializePayAccountCombo()
        {
            payAccountCombo.RemoveAll();
            foreach (PaymentAccountInfo value in DataBaseController.DataBase.PaymentAccounts(true))
            {
                var payAccountValue = value.Value;
                if (!string.IsNullOrWhiteSpace(payAccountValue))
                    payAccountCombo.Add(new NSString(payAccountValue.Trim()));
            }
        }

        /// <summary>
        /// Builds the tax category popup's menu once at load. UpdateView then selects an entry by
        /// number.
        /// </summary>
        private void InitializeTypeCombo()
        {
            taxTypePopup.LoadMenu();
        }
        
        /// <summary>
        /// Copies every editor value onto the given receipt and returns the names of the properties
        /// that actually changed. AddUndoInfo and SaveChanges both rely on the list being empty
        /// when nothing differs. Each field goes through SetModifiedValue, which finds the property
        /// by name with reflection, so every name must match a ReceiptInfo property of the matching
        /// type. It also sets the due date picker's text colour as a side effect.
        /// </summary>
        List<string> UpdateReceiptInfo(ReceiptInfo receipt)
        {
            List<string> modifiedValues = new List<string>();
            // The order of these calls sets the order of names in the returned list, which
            // SaveChanges passes on as its column list.
            receipt = SetModifiedValue(receipt, cardNumberCombo.StringValue, nameof(ReceiptInfo.CardNumber), modifiedValues);
            receipt = SetModifiedValue(receipt, cardTypeCombo.StringValue, nameof(ReceiptInfo.CardType), modifiedValues);
            receipt = SetModifiedValue(receipt, classificationCombo.StringValue, nameof(ReceiptInfo.Category), modifiedValues);
            receipt = SetModifiedValue(receipt, commentText.Value, nameof(ReceiptInfo.Comments), modifiedValues);
            receipt = SetModifiedValue(receipt, GetExpenseType(), nameof(ReceiptInfo.ExpenseType), modifiedValues);
            receipt = SetModifiedValue(receipt, GetIssueDate(), nameof(ReceiptInfo.DateIssued), modifiedValues);
            receipt = SetModifiedValue(receipt, subClassificationCombo.StringValue, nameof(ReceiptInfo.SubCategory), modifiedValues);
            // Decimal equality ignores trailing zeros, so 5.0 against a stored 5.00 counts as
            // unchanged.
            receipt = SetModifiedValue(receipt, taxText.DecimalValue, nameof(ReceiptInfo.Tax), modifiedValues);
            receipt = SetModifiedValue(receipt, qstText.DecimalValue, nameof(ReceiptInfo.Tax_QST), modifiedValues);
            receipt = SetModifiedValue(receipt, gstText.DecimalValue, nameof(ReceiptInfo.Tax_GST), modifiedValues);
            receipt = SetModifiedValue(receipt, pstText.DecimalValue, nameof(ReceiptInfo.Tax_PST), modifiedValues);
            receipt = SetModifiedValue(receipt, hstText.DecimalValue, nameof(ReceiptInfo.Tax_HST), modifiedValues);
            receipt = SetModifiedValue(receipt, otherText.DecimalValue, nameof(ReceiptInfo.Tax_Other), modifiedValues);
            receipt = SetModifiedValue(receipt, tipText.DecimalValue, nameof(ReceiptInfo.Tip), modifiedValues);
            receipt = SetModifiedValue(receipt, totalText.DecimalValue, nameof(ReceiptInfo.Total), modifiedValues);
            // The popup's selected number is compared with TaxCategory through the generic
            // overload.
            receipt = SetModifiedValue(receipt, taxTypePopup.SelectedNumber(), nameof(ReceiptInfo.TaxCategory), modifiedValues);
            receipt = SetModifiedValue(receipt, vendorCombo.StringValue, nameof(ReceiptInfo.Vendor), modifiedValues);
            receipt = SetModifiedValue(receipt, salesTaxCombo.StringValue, nameof(ReceiptInfo.SalesTax), modifiedValues);
            receipt = SetModifiedValue(receipt, paymentMethodCombo.StringValue, nameof(ReceiptInfo.PaymentMethod), modifiedValues);
            receipt = SetModifiedValue(receipt, currencyCombo.StringValue, nameof(ReceiptInfo.Currency), modifiedValues);
            receipt = SetModifiedValue(receipt, invoiceNoTextField.StringValue, nameof(ReceiptInfo.InvoiceNo), modifiedValues);
            // An empty or non-numeric terms field reads as 0 through IntValue.
            receipt = SetModifiedValue(receipt, termsTextField.IntValue, nameof(ReceiptInfo.Terms), modifiedValues);
            
            // With the checkbox off, the stored due date is cleared to null. With it on, the
            // picker's date, cut to the day, is stored.
            if(dueDateEnableCheckbox.State == NSCellStateValue.On)
            {
                receipt = SetModifiedValue(receipt, GetDueDateAsDateTime(), nameof(ReceiptInfo.DueDate), modifiedValues);
                dueDateCombo.TextColor = NSColor.FromRgb(0, 0, 0);
            }
            else
            {
                receipt = SetNullModifiedValue(receipt, nameof(ReceiptInfo.DueDate), modifiedValues);
                dueDateCombo.TextColor = NSColor.FromRgb(0.7f, 0.7f, 0.7f);
            }
            
            receipt = SetModifiedValue(receipt, payAccountCombo.StringValue, nameof(ReceiptInfo.PaymentAccount), modifiedValues);
            receipt = SetModifiedValue(receipt, descriptionTextField.Value, nameof(ReceiptInfo.Description), modifiedValues);
            // Any receipt button state other than On records Invoice.
            if(receiptButton.State == NSCellStateValue.On)
            {
                receipt = SetModifiedValue(receipt, AccountingDocumentType.Receipt, nameof(ReceiptInfo.DocumentType), modifiedValues);
            }
            else
            {
                receipt = SetModifiedValue(receipt, AccountingDocumentType.Invoice, nameof(ReceiptInfo.DocumentType), modifiedValues);
            }
            return modifiedValues;
        }

        /// <summary>
        /// Keeps the single tax and the Canadian breakdown consistent, on the given receipt and in
        /// the controls. For CAD, the tax becomes the sum of the five Canadian amounts and its
        /// region is dropped. Otherwise the four named Canadian taxes are zeroed, and the whole tax
        /// and its region move into the other-tax slot. Example: a non-CAD tax of 5.25 gives other
        /// tax 5.25 and the rest 0.
        /// </summary>
        private void updateTaxStatus(ReceiptInfo receipt)
        {
            decimal total = receipt.Tax_HST + receipt.Tax_GST + receipt.Tax_PST + receipt.Tax_QST + receipt.Tax_Other;
            sumOfTaxLabel.StringValue = "Total " + total.ToString();
            // The currency is read from the receipt just updated, so the branch follows the combo
            // text at the time of capture.
            if(receipt.Currency == "CAD")
            {
                taxText.StringValue = total.ToString();
                receipt.Tax = total;
                receipt.TaxRect = null;
            }
            else
            {
                gstText.StringValue = 0.ToString();
                hstText.StringValue = 0.ToString();
                pstText.StringValue = 0.ToString();
                qstText.StringValue = 0.ToString();
                // The other-tax field receives the single tax field's text as typed.
                otherText.StringValue = taxText.StringValue;

                receipt.Tax_GST = 0;
                receipt.Tax_HST = 0;
                receipt.Tax_PST = 0;
                receipt.Tax_QST = 0;
                receipt.Tax_Other = receipt.Tax;
                receipt.Tax_GSTRect = null;
                receipt.Tax_HSTRect = null;
                receipt.Tax_PSTRect = null;
                receipt.Tax_QSTRect = null;
                receipt.Tax_OtherRect = receipt.TaxRect;
            }
        }


        /// <summary>
        /// Reads the picker as a year-month-day string in the formatter's default time zone and
        /// parses it invariantly. The result is a DateTime at midnight with unspecified kind, so
        /// comparisons in SetModifiedValue work at day precision.
        /// </summary>
        private DateTime GetIssueDate()
        {
            var timeFormat = new NSDateFormatter() { DateFormat = "yyyyMMdd" };
            var output = timeFormat.ToString(issueDateCombo.DateValue);
            return DateTime.ParseExact(output, "yyyyMMdd", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Same conversion for the due date picker.
        /// </summary>
        private DateTime GetDueDateAsDateTime()
        {
            var timeFormat = new NSDateFormatter() { DateFormat = "yyyyMMdd" };
            var output = timeFormat.ToString(dueDateCombo.DateValue);
            return DateTime.ParseExact(output, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// String overload, which C# prefers over the generic one for string arguments. Null and
        /// empty count as equal, so moving between them is not a change. Otherwise the property is
        /// set, and its name recorded, when the stored value is null or differs by ordinal
        /// comparison. Stored null with new "Acme" is a change, and so is stored "Acme" with new
        /// "acme". Stored "" with new null is not.
        /// </summary>
        private static ReceiptInfo SetModifiedValue(ReceiptInfo receipt, string newValue, string name, List<string> modifiedValues)
        {
            try
            {

                // An unknown name makes GetProperty return null. The following GetValue then
                // throws, the catch discards the exception and the field is skipped without a
                // record. A property that is not a string fails the cast the same way.
                var propertyInfo = receipt.GetType().GetProperty(name);
                var value = (string)propertyInfo.GetValue(receipt);
                if (string.IsNullOrEmpty(value) && string.IsNullOrEmpty(newValue)) return receipt;
                // A null stored value makes this condition true, so a non-empty new value is
                // always recorded.
                if (!(value?.Equals(newValue) ?? false))
                {
                    propertyInfo.SetValue(receipt, newValue);
                    modifiedValues.Add(name);
                }
            }
            catch (Exception ex)
            {

            }

            return receipt;
        }

        /// <summary>
        /// Generic overload for value types and enums. A null stored value, such as a missing
        /// nullable date, is replaced whenever the new value is non-null. Otherwise the stored
        /// value is unboxed to T and compared with Equals; on a difference the property is set and
        /// its name recorded. Unboxing works when the property type, or its underlying nullable
        /// type, is exactly T. Any other mismatch throws, the exception is discarded and nothing is
        /// set or recorded.
        /// </summary>
        private static ReceiptInfo SetModifiedValue<T>(ReceiptInfo receipt, T newValue, string name, List<string> modifiedValues)
        {
            try
            {
                var propertyInfo = receipt.GetType().GetProperty(name);
                // The boxed current value is read first to test for null before unboxing.
                var comparasionIndicater = propertyInfo.GetValue(receipt);
                if(comparasionIndicater == null)
                {
                    if(newValue != null)
                    {
                        propertyInfo.SetValue(receipt, newValue);
                        modifiedValues.Add(name);
                    }
                }
                else 
                {
                    var value = (T)propertyInfo.GetValue(receipt);
                if (!(value?.Equals(newValue) ?? false))
                {
                    propertyInfo.SetValue(receipt, newValue);
                    modifiedValues.Add(name);
                }
                }
                
            }
            catch (Exception ex)
            {

            }

            return receipt;
        }

        /// <summary>
        /// Clears a nullable property and records it only when it currently holds a value. A
        /// property that is already null counts as unchanged.
        /// </summary>
        private static ReceiptInfo SetNullModifiedValue(ReceiptInfo receipt, string name, List<string> modifiedValues)
        {
            try
            {
                var propertyInfo = receipt.GetType().GetProperty(name);
                var comparasionIndicater = propertyInfo.GetValue(receipt);
                if (comparasionIndicater != null)
                {
                    propertyInfo.SetValue(receipt,null);
                    modifiedValues.Add(name);
                }
            }
            catch (Exception ex)
            {

            }

            return receipt;
        }


        public SelectionFieldType SelectedField
        {
            get { return selectedField; }
        }

        /// <summary>
        /// The internal setter lets other classes in the assembly enable or disable review.
        /// AddUndoInfo also enables it after every recorded edit.
        /// </summary>
        public bool CanReview
        {
            get { return reviewButton.Enabled; }
            internal set { reviewButton.Enabled = value; }
        }

        public bool CanUndo { get { return undoInfoList.Count > 0; } }

        /// <summary>
        /// Returns the recognized region stored on the given receipt for the focused field. It
        /// returns null for None and for fields without a case, such as tip, sales tax, pay account
        /// and description.
        /// </summary>
        public DBRect GetSelectedRect(ReceiptInfo info)
        {
            switch (selectedField)
            {
                case SelectionFieldType.Tax: return info.TaxRect;
                case SelectionFieldType.Total: return info.TotalRect;
                case SelectionFieldType.CardNumber: return info.CardNumberRect;
                case SelectionFieldType.CardType: return info.CardTypeRect;
                case SelectionFieldType.Vendor: return info.VendorRect;
                case SelectionFieldType.IssueDate: return info.DateIssuedRect;
                case SelectionFieldType.Hst: return info.Tax_HSTRect;
                case SelectionFieldType.Pst: return info.Tax_PSTRect;
                case SelectionFieldType.Qst: return info.Tax_QSTRect;
                case SelectionFieldType.Gst: return info.Tax_GSTRect;
                case SelectionFieldType.OtherTax: return info.Tax_OtherRect;
                case SelectionFieldType.InvoiceNo: return info.InvoiceNoRect;
                case SelectionFieldType.DueDate: return info.DueDateRect;
                case SelectionFieldType.Terms: return info.TermsRect;

                default:
                    return null;
            }

        }


        /// <summary>
        /// Makes the two document-type buttons behave as a pair, then captures the change.
        /// AddUndoInfo reads receiptButton's state into DocumentType on a new current receipt.
        /// UpdateView then lays out the receipt or invoice rows again before listeners are told.
        /// </summary>
        partial void receiptButtonTapped(NSObject sender)
        {
            invoiceButton.State = NSCellStateValue.Off;
            AddUndoInfo();
            // If the switch was recorded, Receipt is already the clone made by AddUndoInfo, so the
            // layout follows the new document type.
            UpdateView(Receipt);
            DocumentTypeUpdated?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Mirror of receiptButtonTapped for the invoice button.
        /// </summary>
        partial void invoiceButtonTapped(NSObject sender)
        {
            receiptButton.State = NSCellStateValue.Off;
            AddUndoInfo();
            UpdateView(Receipt);
            DocumentTypeUpdated?.Invoke(this, EventArgs.Empty);
        }
        #region Button processing

        /// <summary>
        /// Saves before raising the close event, so listeners see the stored row already updated,
        /// with the status reset to Exporting if anything changed.
        /// </summary>
        partial void closeEditorButtonTapped(NSObject sender)
        {
            SaveChanges();
            CloseEditorClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both navigation events pass the tapped button as sender, not the controller.
        /// </summary>
        partial void goBackButtonTapped(NSObject sender)
        {
            GoBack?.Invoke(sender, EventArgs.Empty);
        }

        partial void goNextButtonTapped(NSObject sender)
        {
            GoNext?.Invoke(sender, EventArgs.Empty);
        }

        partial void undoButtonTapped(NSObject sender)
        {
            Undo();
        }

        /// <summary>
        /// Only raises Reviewed. This handler neither changes the status nor saves.
        /// </summary>
        partial void markAsReviedButtonTapped(NSObject sender)
        {
            Reviewed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The delete buttons share one pattern. They find the stored entry whose value equals the
        /// combo text exactly and pass it to UpdateVisible with false. Then they clear the text,
        /// reload the list, hide the button and record an undo step. When no entry matches, the
        /// field is still cleared.
        /// </summary>
        partial void deleteCardNumberButtonTapped(NSObject sender)
        {
            var cardNumber = cardNumberCombo.StringValue;
            var info = DataBaseController.DataBase.CardNumbers(true)?.FirstOrDefault(v => v.Value == cardNumber);
            if (info != null)
            {
                DataBaseController.DataBase.UpdateVisible(info, false);
            }
            cardNumberCombo.StringValue = string.Empty;
            InitializeCardNumbers();
            deleteCardNumberButton.Hidden = true;
            AddUndoInfo();
        }

        partial void deleteCardTypeButtonTapped(NSObject sender)
        {
            var cardType = cardTypeCombo.StringValue;
            var info = DataBaseController.DataBase.CardTypes(true)?.FirstOrDefault(v => v.Value == cardType);
            if (info != null)
            {
                DataBaseController.DataBase.UpdateVisible(info, false);
            }
            cardTypeCombo.StringValue = string.Empty;
            InitializeCardTypes();
            deleteCardTypeButton.Hidden = true;
            AddUndoInfo();
        }

        /// <summary>
        /// Clears both category and subcategory, since a subcategory cannot stand without its
        /// category.
        /// </summary>
        partial void deleteClassificationButtonTapped(NSObject sender)
        {
            var classification = classificationCombo.StringValue;
            var info = DataBaseController.DataBase.Categories(true)?.FirstOrDefault(c => c.Value == classification);
            if (info != null)
            {
                DataBaseController.DataBase.UpdateVisible(info, false);
            }
            classificationCombo.StringValue = string.Empty;
            subClassificationCombo.StringValue = string.Empty;
            InitializeCategories();
            // editingIsProcessing brackets only the subcategory reload, so only its notifications
            // are ignored.
            editingIsProcessing = true;
            InitizeSubCategories(string.Empty);
            editingIsProcessing = false;
            AddUndoInfo();
            deleteSubClassificationButton.Hidden = true;
            deleteClassificationButton.Hidden = true;
        }

        /// <summary>
        /// The button can be reached only for currencies other than USD, CAD and AUD, because
        /// UpdateDeleteCurrencyButton hides it for those three.
        /// </summary>
        partial void deleteCurrencyButtonTapped(NSObject sender)
        {
            deleteCurrencyButton.Hidden = true;
            var currency = currencyCombo.StringValue;
            var info = DataBaseController.DataBase.Currencies(true)?.FirstOrDefault(c => c.Value == currency);
            if (info != null)
            {
                DataBaseController.DataBase.UpdateVisible(info, false);
            }
            currencyCombo.StringValue = string.Empty;
            InitializeCurrency();
            AddUndoInfo();
        }

        /// <summary>
        /// Clearing the pay account enables the card fields again through UpdateCardInfo before the
        /// undo snapshot.
        /// </summary>
        partial void deletePayAccountButtonTapped(NSObject sender)
        {
            var paymentName = payAccountCombo.StringValue;
            var info = DataBaseController.DataBase.PaymentAccounts(true)?.FirstOrDefault(v => v.Value == paymentName);
            if (info != null)
            {
                DataBaseController.DataBase.UpdateVisible(info, false);
            }
            payAccountCombo.StringValue = string.Empty;
            InitializePayAccountCombo();
            deletePayAccountButton.Hidden = true;
            UpdateCardInfo();
            AddUndoInfo();
        }

        partial void deletePaymentMethodTapped(NSObject sender)
        {
            var paymentName = paymentMethodCombo.StringValue;
            var info = DataBaseController.DataBase.PaymentMethods(true)?.FirstOrDefault(v => v.Value == paymentName);
            if (info != null)
            {
                DataBaseController.DataBase.UpdateVisible(info, false);
            }
            paymentMethodCombo.StringValue = string.Empty;
            InitializePaymentMethodCombo();
            deletePaymentMethodButton.Hidden = true;
            AddUndoInfo();
        }

        /// <summary>
        /// Hides the subcategory entry within the current category, then reloads both lists. The
        /// category text is looked up again among the categories and written back after the reload.
        /// If that category is not found, the category field ends up empty.
        /// </summary>
        partial void deleteSubClassificationButtonTapped(NSObject sender)
        {
            var subClassification = subClassificationCombo.StringValue;
            var classification = classificationCombo.StringValue;
            var info = DataBaseController.DataBase.SubCategories(classification, true)?.FirstOrDefault(c => c.Value == subClassification);
            if (info != null)
            {
                DataBaseController.DataBase.UpdateVisible(info, false);
            }
            subClassificationCombo.StringValue = string.Empty;
            info = DataBaseController.DataBase.Categories(true)?.FirstOrDefault(c => c.Value == classification);
            var category = info?.Value ?? string.Empty;
            editingIsProcessing = true;
            InitializeCategories();
            editingIsProcessing = false;
            InitizeSubCategories(category);
            // Written after the reloads so the category field still shows the parent of the
            // reloaded subcategory list.
            classificationCombo.StringValue = category;
            deleteSubClassificationButton.Hidden = true;
            AddUndoInfo();
        }

        partial void deleteVendorButtonTapped(NSObject sender)
        {
            var vendorName = vendorCombo.StringValue;
            var info = DataBaseController.DataBase.Vendors(true)?.FirstOrDefault(v => v.Value == vendorName);
            if (info != null)
            {
                DataBaseController.DataBase.UpdateVisible(info, false);
            }
            vendorCombo.StringValue = string.Empty;
            InitializeVendors();
            deleteVendorButton.Hidden = true;
            AddUndoInfo();
        }

        /// <summary>
        /// When the checkbox is turned on and the current receipt has no due date, the picker's
        /// date is written straight onto Receipt before the snapshot, so the snapshot sees no
        /// DueDate difference. Turning it off disables the picker, and UpdateReceiptInfo then
        /// clears the due date. A receipt must be assigned, since Receipt is dereferenced.
        /// </summary>
        partial void dueDateCheckBoxTapped(NSObject sender)
        {
            if (dueDateEnableCheckbox.State == NSCellStateValue.On)
            {
                // DueDate formats as empty text when there is no date.
                if (string.IsNullOrEmpty(Receipt.DueDate.ToString()))
                {
                    Receipt.DueDate = GetDueDateAsDateTime();
                }
                dueDateCombo.Enabled = true;
                dueDateCombo.TextColor = NSColor.FromRgb(0.7f, 0.7f, 0.7f);
            }
            else
            {
                dueDateCombo.Enabled = false;
                dueDateCombo.TextColor = NSColor.FromRgb(0, 0, 0);
            }
            AddUndoInfo();
        }

        /// <summary>
        /// Both date pickers record an undo step on each value change.
        /// </summary>
        partial void dueDateValueChanged(NSObject sender)
        {
            AddUndoInfo();
        }

        partial void issueDateValueChanged(NSObject sender)
        {
            AddUndoInfo();
        }

        #endregion
        /// <summary>
        /// Drops every stored step and disables the undo button. It is internal, so only this
        /// assembly can call it.
        /// </summary>
        internal void ClearUndo()
        {
            undoInfoList.Clear();
            undoButton.Enabled = CanUndo;
        }

        /// <summary>
        /// Each outlet is checked for null so the method does not throw before the view is loaded;
        /// absent outlets are skipped. Keys are resolved either through ToLocalize or through
        /// LocalizeManager with an empty second argument.
        /// </summary>
        public void Localize()
        {
            if (viewTitleLabel != null)
                viewTitleLabel.StringValue = "RECEIPT_STRING_EDIT".ToLocalize();
            if (reviewStatusLabel != null)
                reviewStatusLabel.StringValue = "RECEIPT_CHECKED".ToLocalize();
            if (sentStatusLabel != null)
                sentStatusLabel.StringValue = "RECEIPT_UPLOADSTATUS".ToLocalize();
            if (vendorLabel != null)
                vendorLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_VENDOR", "");
            if (typeLabel != null)
                typeLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_TYPE", "");
            if (taxTypeLabel != null)
                taxTypeLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_TAX_CATEGORY", "");
            if (classificationLabel != null)
                classificationLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CLASS", "");
            if (subClassificationLabel != null)
                subClassificationLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_SUBCLASS", "");
            if (issueDateLabel != null)
                issueDateLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_ISSUE_DATE", "");
            if (totalLabel != null)
                totalLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_TOTAL", "");
            if (taxLabel != null)
                taxLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_TAX", "");
            if (paymentMethodLabel != null)
                paymentMethodLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_METHOD", "");
            if (cardTypeLabel != null)
                cardTypeLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CARD_TYPE", "");
            if (cardNumberLabel != null)
                cardNumberLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CARD_NUMBER", "");
            if (tipLabel != null)
                tipLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CHIP", "");
            if (commentLabel != null)
                commentLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CARD_COMMENT", "");
            if (currencyLabel != null)
                currencyLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CURRENCY", "");
            if (reviewButton != null)
            {
                reviewButton.Title = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CONFIRM_AND_GO_NEXT", "");
                reviewButton.ToolTip = LocalizeManager.Instance.GetLocalizedString("RECEIPT_REVIEW_EDIT_DESC", "");
            }
            if (undoButton != null)
                undoButton.ToolTip = LocalizeManager.Instance.GetLocalizedString("RECEIPT_UNDO", "");
            if (goBackButton != null)
                goBackButton.ToolTip = LocalizeManager.Instance.GetLocalizedString("RECEIPT_PREVIOUS", "");
            if (goNextButton != null)
                goNextButton.ToolTip = LocalizeManager.Instance.GetLocalizedString("RECEIPT_NEXT", "");
            if (closeButton != null)
                closeButton.ToolTip = LocalizeManager.Instance.GetLocalizedString("RECEIPT_CLOSE", "");
            if (receiptLabelButton != null)
                receiptLabelButton.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_RECEIPT_LABEL", "");
            if (invoiceLavelButton != null)
                invoiceLavelButton.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_INVOICE_LABEL", "");
            if (invoiceNoLabel != null)
                invoiceNoLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("RECEIPT_INVOICE_NUMBER", "");
            if (termsLabel != null)
                termsLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("INVOICE_TERMS", "");
            if (dueDateLabel != null)
                dueDateLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("INVOICE_DUE_DATE", "");
            if (descriptionLabel != null)
                descriptionLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("INVOICE_DESCRIPTION", "");
            if (payAccountLabel != null)
                payAccountLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("INVOICE_PAY_ACCOUNT", "");
            if (salesTaxLabel != null)
                salesTaxLabel.StringValue = LocalizeManager.Instance.GetLocalizedString("SALESTAX", "");
        }

        /// <summary>
        /// Places rows by setting each control's frame origin y while keeping its x and size,
        /// walking downward from fixed starting values in 30-point steps. In a non-flipped
        /// superview a smaller y is lower on screen. The upper block starts at 857: invoice rows,
        /// then currency, total and tax, then the Canadian rows for CAD. The lower block restarts
        /// at 560.
        /// </summary>
        private void UpdateViewLayout()
        {
            // Example for receipt mode with a currency other than CAD: currency at 827, total at
            // 797, tax at 767, then 762 before the box under the tax is placed.
            nfloat groupIndicatorYOffset = 857;

            // The three invoice-only rows each push everything below down by 30. In invoice mode,
            // currency lands at 737, total at 707 and tax at 677.
            if (receiptButton.State != NSCellStateValue.On)
            {
                groupIndicatorYOffset -= 30;
                invoiceNoLabel.Hidden = false;
                invoiceNoTextField.Hidden = false;
                invoiceOCRIcon.Hidden = false;
                invoiceOCRIcon.Frame = new CGRect(new CGPoint(invoiceOCRIcon.Frame.Left, groupIndicatorYOffset), invoiceOCRIcon.Frame.Size);
                invoiceNoLabel.Frame = new CGRect(new CGPoint(invoiceNoLabel.Frame.Left, groupIndicatorYOffset), invoiceNoLabel.Frame.Size);
                invoiceNoTextField.Frame = new CGRect(new CGPoint(invoiceNoTextField.Frame.Left, groupIndicatorYOffset), invoiceNoTextField.Frame.Size);
            }
            else
            {
                invoiceNoLabel.Hidden = true;
                invoiceNoTextField.Hidden = true;
                invoiceOCRIcon.Hidden = true;
            }
            if (receiptButton.State != NSCellStateValue.On)
            {
                groupIndicatorYOffset -= 30;
                termsLabel.Hidden = false;
                termsTextField.Hidden = false;
                termsOCRIcon.Hidden = false;
                termsOCRIcon.Frame = new CGRect(new CGPoint(termsOCRIcon.Frame.Left, groupIndicatorYOffset), termsOCRIcon.Frame.Size);
                termsLabel.Frame = new CGRect(new CGPoint(termsLabel.Frame.Left, groupIndicatorYOffset), termsLabel.Frame.Size);
                termsTextField.Frame = new CGRect(new CGPoint(termsTextField.Frame.Left, groupIndicatorYOffset), termsTextField.Frame.Size);
            }
            else
            {
                termsLabel.Hidden = true;
                termsTextField.Hidden = true;
                termsOCRIcon.Hidden = true;
            }
            if (receiptButton.State != NSCellStateValue.On)
            {
                groupIndicatorYOffset -= 30;
                dueDateCombo.Hidden = false;
                dueDateLabel.Hidden = false;
                dueDateOCRIcon.Hidden = false;
                dueDateEnableCheckbox.Hidden = false;
                dueDateCombo.Frame = new CGRect(new CGPoint(dueDateCombo.Frame.Left, groupIndicatorYOffset), dueDateCombo.Frame.Size);
                dueDateLabel.Frame = new CGRect(new CGPoint(dueDateLabel.Frame.Left, groupIndicatorYOffset), dueDateLabel.Frame.Size);
                dueDateOCRIcon.Frame = new CGRect(new CGPoint(dueDateOCRIcon.Frame.Left, groupIndicatorYOffset), dueDateOCRIcon.Frame.Size);
                dueDateEnableCheckbox.Frame = new CGRect(new CGPoint(dueDateEnableCheckbox.Frame.Left, groupIndicatorYOffset), dueDateEnableCheckbox.Frame.Size);
                // Tab from the terms field goes to the due date picker only when that row is
                // visible.
                termsTextField.NextKeyView = dueDateCombo;
            }
            else
            {
                dueDateLabel.Hidden = true;
                dueDateOCRIcon.Hidden = true;
                dueDateCombo.Hidden = true;
                dueDateEnableCheckbox.Hidden = true;
            }
            groupIndicatorYOffset -= 30;
            currencyCombo.Frame = new CGRect(new CGPoint(currencyCombo.Frame.Left, groupIndicatorYOffset), currencyCombo.Frame.Size);
            currencyLabel.Frame = new CGRect(new CGPoint(currencyLabel.Frame.Left, groupIndicatorYOffset), currencyLabel.Frame.Size);
            currencyOCRIcon.Frame = new CGRect(new CGPoint(currencyOCRIcon.Frame.Left, groupIndicatorYOffset), currencyOCRIcon.Frame.Size);
            deleteCurrencyButton.Frame = new CGRect(new CGPoint(deleteCurrencyButton.Frame.Left, groupIndicatorYOffset), deleteCurrencyButton.Frame.Size);
            groupIndicatorYOffset -= 30;
            totalText.Frame = new CGRect(new CGPoint(totalText.Frame.Left, groupIndicatorYOffset), totalText.Frame.Size);
            totalLabel.Frame = new CGRect(new CGPoint(totalLabel.Frame.Left, groupIndicatorYOffset), totalLabel.Frame.Size);
            totalOCRIcon.Frame = new CGRect(new CGPoint(totalOCRIcon.Frame.Left, groupIndicatorYOffset), totalOCRIcon.Frame.Size);
            groupIndicatorYOffset -= 30;
            taxLabel.Frame = new CGRect(new CGPoint(taxLabel.Frame.Left, groupIndicatorYOffset), taxLabel.Frame.Size);
            sumOfTaxLabel.Frame = new CGRect(new CGPoint(sumOfTaxLabel.Frame.Left, groupIndicatorYOffset), sumOfTaxLabel.Frame.Size);
            taxText.Frame = new CGRect(new CGPoint(taxText.Frame.Left, groupIndicatorYOffset), taxText.Frame.Size);
            taxOCRIcon.Frame = new CGRect(new CGPoint(taxOCRIcon.Frame.Left, groupIndicatorYOffset), taxOCRIcon.Frame.Size);
            // Leaves a 5-point gap below the tax row.
            groupIndicatorYOffset -= 5;
            // CAD replaces the single tax field with the HST, PST, GST, QST, other and sales tax
            // rows plus the sum label. In receipt mode these rows land at 732, 702, 672 and 642.
            if (currencyCombo.StringValue == "CAD")
            {
                salesTaxCombo.Hidden = false;
                salesTaxText.Hidden = false;
                hstText.Hidden = false;
                gstText.Hidden = false;
                pstText.Hidden = false;
                qstText.Hidden = false;
                otherText.Hidden = false;
                salesTaxLabel.Hidden = false;
                hstLabel.Hidden = false;
                gstLabel.Hidden = false;
                pstLabel.Hidden = false;
                qstLabel.Hidden = false;
                otherLabel.Hidden = false;
                sumOfTaxLabel.Hidden = false;
                lineUnderSumofTax.Hidden = false;
                taxText.Hidden = true;



                lineUnderSumofTax.Frame = new CGRect(new CGPoint(lineUnderSumofTax.Frame.Left, groupIndicatorYOffset), lineUnderSumofTax.Frame.Size);
                groupIndicatorYOffset -= 30;
                hstLabel.Frame = new CGRect(new CGPoint(hstLabel.Frame.Left, groupIndicatorYOffset), hstLabel.Frame.Size);
                hstText.Frame = new CGRect(new CGPoint(hstText.Frame.Left, groupIndicatorYOffset), hstText.Frame.Size);
                pstLabel.Frame = new CGRect(new CGPoint(pstLabel.Frame.Left, groupIndicatorYOffset), pstLabel.Frame.Size);
                pstText.Frame = new CGRect(new CGPoint(pstText.Frame.Left, groupIndicatorYOffset), pstText.Frame.Size);
                groupIndicatorYOffset -= 30;
                gstText.Frame = new CGRect(new CGPoint(gstText.Frame.Left, groupIndicatorYOffset), gstText.Frame.Size);
                gstLabel.Frame = new CGRect(new CGPoint(gstLabel.Frame.Left, groupIndicatorYOffset), gstLabel.Frame.Size);
                qstText.Frame = new CGRect(new CGPoint(qstText.Frame.Left, groupIndicatorYOffset), qstText.Frame.Size);
                qstLabel.Frame = new CGRect(new CGPoint(qstLabel.Frame.Left, groupIndicatorYOffset), qstLabel.Frame.Size);
                groupIndicatorYOffset -= 30;
                otherText.Frame = new CGRect(new CGPoint(otherText.Frame.Left, groupIndicatorYOffset), otherText.Frame.Size);
                otherLabel.Frame = new CGRect(new CGPoint(otherLabel.Frame.Left, groupIndicatorYOffset), otherLabel.Frame.Size);
                groupIndicatorYOffset -= 30;
                salesTaxLabel.Frame = new CGRect(new CGPoint(salesTaxLabel.Frame.Left, groupIndicatorYOffset), salesTaxLabel.Frame.Size);
                salesTaxCombo.Frame = new CGRect(new CGPoint(salesTaxCombo.Frame.Left, groupIndicatorYOffset), salesTaxCombo.Frame.Size);
                salesTaxText.Frame = new CGRect(new CGPoint(salesTaxText.Frame.Left, groupIndicatorYOffset), salesTaxText.Frame.Size);
                taxTypePopup.SetTaxDetailMenuVisible(false);
            }
            else if (currencyCombo.StringValue == "AUD")
            {
                // AUD and every other currency hide the Canadian rows and show the single tax
                // field. The two cases differ only in whether the tax popup's detail menu is
                // visible, which is hidden for AUD.
                salesTaxCombo.Hidden = true;
                salesTaxText.Hidden = true;
                hstText.Hidden = true;
                gstText.Hidden = true;
                pstText.Hidden = true;
                qstText.Hidden = true;
                otherText.Hidden = true;
                salesTaxLabel.Hidden = true;
                hstLabel.Hidden = true;
                gstLabel.Hidden = true;
                pstLabel.Hidden = true;
                qstLabel.Hidden = true;
                otherLabel.Hidden = true;
                sumOfTaxLabel.Hidden = true;
                lineUnderSumofTax.Hidden = true;
                taxText.Hidden = false;
                taxTypePopup.SetTaxDetailMenuVisible(false);
            }
            else
            {
                salesTaxCombo.Hidden = true;
                salesTaxText.Hidden = true;
                hstText.Hidden = true;
                gstText.Hidden = true;
                pstText.Hidden = true;
                qstText.Hidden = true;
                otherText.Hidden = true;
                salesTaxLabel.Hidden = true;
                hstLabel.Hidden = true;
                gstLabel.Hidden = true;
                pstLabel.Hidden = true;
                qstLabel.Hidden = true;
                otherLabel.Hidden = true;
                sumOfTaxLabel.Hidden = true;
                lineUnderSumofTax.Hidden = true;
                taxText.Hidden = false;
                taxTypePopup.SetTaxDetailMenuVisible(true);
            }
            // The box under the tax section is placed with its top at the current offset, directly
            // under the last row.
            groupIndicatorYOffset -= (nfloat)viewUnderTax.Frame.Height;

            viewUnderTax.Frame = new CGRect(new CGPoint(viewUnderTax.Frame.Left, groupIndicatorYOffset), viewUnderTax.Frame.Size);

            // Lower block in receipt mode: tip 530, expense type 500, tax category 470, category
            // 440, subcategory 410, payment method 380, pay account 350, card type 320, card
            // number 290, comment label 260 and comment box 211. Invoice mode skips the first
            // three rows and inserts the description, with its label at 470 and box at 420, so the
            // category is at 530 and the comment box at 221.
            groupIndicatorYOffset = 560;
            if (receiptButton.State == NSCellStateValue.On)
            {
                groupIndicatorYOffset -= 30;
                tipText.Hidden = false;
                tipLabel.Hidden = false;
                tipText.Frame = new CGRect(new CGPoint(tipText.Frame.Left, groupIndicatorYOffset), tipText.Frame.Size);
                tipLabel.Frame = new CGRect(new CGPoint(tipLabel.Frame.Left, groupIndicatorYOffset), tipLabel.Frame.Size);
            }
            else
            {
                tipText.Hidden = true;
                tipLabel.Hidden = true;
            }
            if (receiptButton.State == NSCellStateValue.On)
            {
                groupIndicatorYOffset -= 30;
                typeCombo.Hidden = false;
                typeLabel.Hidden = false;
                typeCombo.Frame = new CGRect(new CGPoint(typeCombo.Frame.Left, groupIndicatorYOffset), typeCombo.Frame.Size);
                typeLabel.Frame = new CGRect(new CGPoint(typeLabel.Frame.Left, groupIndicatorYOffset), typeLabel.Frame.Size);
            }
            else
            {
                typeCombo.Hidden = true;
                typeLabel.Hidden = true;
            }
            if (receiptButton.State == NSCellStateValue.On)
            {
                groupIndicatorYOffset -= 30;
                taxTypeLabel.Hidden = false;
                taxTypePopup.Hidden = false;
                taxTypeLabel.Frame = new CGRect(new CGPoint(taxTypeLabel.Frame.Left, groupIndicatorYOffset), taxTypeLabel.Frame.Size);
                taxTypePopup.Frame = new CGRect(new CGPoint(taxTypePopup.Frame.Left, groupIndicatorYOffset), taxTypePopup.Frame.Size);
            }
            else
            {
                taxTypeLabel.Hidden = true;
                taxTypePopup.Hidden = true;
            }
            groupIndicatorYOffset -= 30;
            classificationLabel.Frame = new CGRect(new CGPoint(classificationLabel.Frame.Left, groupIndicatorYOffset), classificationLabel.Frame.Size);
            classificationCombo.Frame = new CGRect(new CGPoint(classificationCombo.Frame.Left, groupIndicatorYOffset), classificationCombo.Frame.Size);
            deleteClassificationButton.Frame = new CGRect(new CGPoint(deleteClassificationButton.Frame.Left, groupIndicatorYOffset), deleteClassificationButton.Frame.Size);
            groupIndicatorYOffset -= 30;
            subClassificationLabel.Frame = new CGRect(new CGPoint(subClassificationLabel.Frame.Left, groupIndicatorYOffset), subClassificationLabel.Frame.Size);
            subClassificationCombo.Frame = new CGRect(new CGPoint(subClassificationCombo.Frame.Left, groupIndicatorYOffset), subClassificationCombo.Frame.Size);
            deleteSubClassificationButton.Frame = new CGRect(new CGPoint(deleteSubClassificationButton.Frame.Left, groupIndicatorYOffset), deleteSubClassificationButton.Frame.Size);

            if (receiptButton.State != NSCellStateValue.On)
            {
                groupIndicatorYOffset -= 30;
                descriptionLabel.Frame = new CGRect(new CGPoint(descriptionLabel.Frame.Left, groupIndicatorYOffset), descriptionLabel.Frame.Size);
                // The description box sits 50 points below its label, not 30.
                groupIndicatorYOffset -= 50;
                descriptionScrollView.Hidden = false;
                descriptionLabel.Hidden = false;
                descriptionScrollView.Frame = new CGRect(new CGPoint(descriptionScrollView.Frame.Left, groupIndicatorYOffset), descriptionScrollView.Frame.Size);
            }
            else
            {
                descriptionScrollView.Hidden = true;
                descriptionLabel.Hidden = true;
            }
            // Both branches place the payment method row the same way; only the OCR icon differs,
            // and it is hidden for invoices. The card type and card number rows below follow the
            // same rule.
            if (receiptButton.State != NSCellStateValue.On)
            {
                groupIndicatorYOffset -= 30;
                paymethodOCRIcon.Hidden = true;

                paymentMethodCombo.Frame = new CGRect(new CGPoint(paymentMethodCombo.Frame.Left, groupIndicatorYOffset), paymentMethodCombo.Frame.Size);
                paymentMethodLabel.Frame = new CGRect(new CGPoint(paymentMethodLabel.Frame.Left, groupIndicatorYOffset), paymentMethodLabel.Frame.Size);
                deletePaymentMethodButton.Frame = new CGRect(new CGPoint(deletePaymentMethodButton.Frame.Left, groupIndicatorYOffset), deletePaymentMethodButton.Frame.Size);
                paymethodOCRIcon.Frame = new CGRect(new CGPoint(paymethodOCRIcon.Frame.Left, groupIndicatorYOffset), paymethodOCRIcon.Frame.Size);
            }
            else
            {
                groupIndicatorYOffset -= 30;
                paymethodOCRIcon.Hidden = false;
                paymentMethodCombo.Frame = new CGRect(new CGPoint(paymentMethodCombo.Frame.Left, groupIndicatorYOffset), paymentMethodCombo.Frame.Size);
                paymentMethodLabel.Frame = new CGRect(new CGPoint(paymentMethodLabel.Frame.Left, groupIndicatorYOffset), paymentMethodLabel.Frame.Size);
                deletePaymentMethodButton.Frame = new CGRect(new CGPoint(deletePaymentMethodButton.Frame.Left, groupIndicatorYOffset), deletePaymentMethodButton.Frame.Size);
                paymethodOCRIcon.Frame = new CGRect(new CGPoint(paymethodOCRIcon.Frame.Left, groupIndicatorYOffset), paymethodOCRIcon.Frame.Size);
            }
            groupIndicatorYOffset -= 30;
            payAccountCombo.Frame = new CGRect(new CGPoint(payAccountCombo.Frame.Left, groupIndicatorYOffset), payAccountCombo.Frame.Size);
            payAccountLabel.Frame = new CGRect(new CGPoint(payAccountLabel.Frame.Left, groupIndicatorYOffset), payAccountLabel.Frame.Size);
            deletePayAccountButton.Frame = new CGRect(new CGPoint(deletePayAccountButton.Frame.Left, groupIndicatorYOffset), deletePayAccountButton.Frame.Size);
            if (receiptButton.State != NSCellStateValue.On)
            {
                groupIndicatorYOffset -= 30;
                cardTypeOCRIcon.Hidden = true;
                cardTypeCombo.Frame = new CGRect(new CGPoint(cardTypeCombo.Frame.Left, groupIndicatorYOffset), cardTypeCombo.Frame.Size);
                cardTypeLabel.Frame = new CGRect(new CGPoint(cardTypeLabel.Frame.Left, groupIndicatorYOffset), cardTypeLabel.Frame.Size);
                cardTypeOCRIcon.Frame = new CGRect(new CGPoint(cardTypeOCRIcon.Frame.Left, groupIndicatorYOffset), cardTypeOCRIcon.Frame.Size);
                deleteCardTypeButton.Frame = new CGRect(new CGPoint(deleteCardTypeButton.Frame.Left, groupIndicatorYOffset), deleteCardTypeButton.Frame.Size);
            }
            else
            {
                groupIndicatorYOffset -= 30;
                cardTypeOCRIcon.Hidden = false;
                cardTypeCombo.Frame = new CGRect(new CGPoint(cardTypeCombo.Frame.Left, groupIndicatorYOffset), cardTypeCombo.Frame.Size);
                cardTypeLabel.Frame = new CGRect(new CGPoint(cardTypeLabel.Frame.Left, groupIndicatorYOffset), cardTypeLabel.Frame.Size);
                cardTypeOCRIcon.Frame = new CGRect(new CGPoint(cardTypeOCRIcon.Frame.Left, groupIndicatorYOffset), cardTypeOCRIcon.Frame.Size);
                deleteCardTypeButton.Frame = new CGRect(new CGPoint(deleteCardTypeButton.Frame.Left, groupIndicatorYOffset), deleteCardTypeButton.Frame.Size);
            }
            if (receiptButton.State != NSCellStateValue.On)
            {
                cardNumberOCRIcon.Hidden = true;
                groupIndicatorYOffset -= 30;
                cardNumberCombo.Frame = new CGRect(new CGPoint(cardNumberCombo.Frame.Left, groupIndicatorYOffset), cardNumberCombo.Frame.Size);
                cardNumberLabel.Frame = new CGRect(new CGPoint(cardNumberLabel.Frame.Left, groupIndicatorYOffset), cardNumberLabel.Frame.Size);
                cardNumberOCRIcon.Frame = new CGRect(new CGPoint(cardNumberOCRIcon.Frame.Left, groupIndicatorYOffset), cardNumberOCRIcon.Frame.Size);
                deleteCardNumberButton.Frame = new CGRect(new CGPoint(deleteCardNumberButton.Frame.Left, groupIndicatorYOffset), deleteCardNumberButton.Frame.Size);
            }
            else
            {
                groupIndicatorYOffset -= 30;
                cardNumberOCRIcon.Hidden = false;
                cardNumberCombo.Frame = new CGRect(new CGPoint(cardNumberCombo.Frame.Left, groupIndicatorYOffset), cardNumberCombo.Frame.Size);
                cardNumberLabel.Frame = new CGRect(new CGPoint(cardNumberLabel.Frame.Left, groupIndicatorYOffset), cardNumberLabel.Frame.Size);
                cardNumberOCRIcon.Frame = new CGRect(new CGPoint(cardNumberOCRIcon.Frame.Left, groupIndicatorYOffset), cardNumberOCRIcon.Frame.Size);
                deleteCardNumberButton.Frame = new CGRect(new CGPoint(deleteCardNumberButton.Frame.Left, groupIndicatorYOffset), deleteCardNumberButton.Frame.Size);
            }
            groupIndicatorYOffset -= 30;
            commentLabel.Frame = new CGRect(new CGPoint(commentLabel.Frame.Left, groupIndicatorYOffset), commentLabel.Frame.Size);
            // The comment box sits 49 points below its label.
            groupIndicatorYOffset -= 49;
            commentScrollView.Frame = new CGRect(new CGPoint(commentScrollView.Frame.Left, groupIndicatorYOffset), commentScrollView.Frame.Size);
            // Tab order skips rows that are hidden in the current mode. In receipt mode, tab goes
            // from vendor to currency and from subcategory to pay account. In invoice mode it goes
            // to the invoice number and to the description box.
            if (receiptButton.State == NSCellStateValue.On)
            {
                vendorCombo.NextKeyView = currencyCombo;
                subClassificationCombo.NextKeyView = payAccountCombo;
            }
            else
            {
                vendorCombo.NextKeyView = invoiceNoTextField;
                subClassificationCombo.NextKeyView = descriptionScrollView;
            }
            // With CAD, tab from total enters the HST field, since the single tax field is hidden.
            if (currencyCombo.StringValue == "CAD")
            {
                totalText.NextKeyView = hstText;
            }
            else
            {
                totalText.NextKeyView = taxText;
            }
        }
    }
}
