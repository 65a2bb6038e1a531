/*
 * Holds one receipt or accounting document as a change-notifying model. It combines bookkeeping
 * values (Id, status, export state, timestamps, document type) with fields read from the document,
 * such as dates, invoice number, vendor, totals, taxes and card details. Many of those fields have
 * a companion DBRect property. Every property setter goes through SetProperty inherited from
 * NotificationModelBase. Instances come from one of three constructors: a fresh one given its two
 * timestamps, a reflective copy of another ReceiptInfo, or one filled from a dictionary of stored
 * column values through DataBaseHelper.KeyValue.
 */
using ReceiptDB.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Linq;

namespace ReceiptDB.Model
{
    public class ReceiptInfo : NotificationModelBase
    {
        /// <summary>
        /// Stamps ModifiedDate with the local clock (DateTime.Now, not UTC). No property setter in
        /// this class calls it, so code that edits a receipt must call it explicitly to record the
        /// change.
        /// </summary>
        public void UpdateModify()
        {
            ModifiedDate = DateTime.Now;
        }

        long _id;
        /// <summary>
        /// The setter is private, so only the copy and dictionary constructors can assign Id. A
        /// receipt made with the timestamp constructor keeps the default 0.
        /// </summary>
        public long Id
        {
            get { return _id; }
            private set { SetProperty(ref _id, value); }
        }

        DocumentStatus _status;
        /// <summary>
        /// Stored as an enum but read from an integer column in the dictionary constructor.
        /// </summary>
        public DocumentStatus Status { get => _status; set => SetProperty(ref _status, value); }

        int _exportedState;
        public int ExportedState { get => _exportedState; set => SetProperty(ref _exportedState, value); }

        DateTime _createdDate;
        public DateTime CreatedDate { get => _createdDate; set => SetProperty(ref _createdDate, value); }

        DateTime _modifiedDate;
        public DateTime ModifiedDate { get => _modifiedDate; set => SetProperty(ref _modifiedDate, value); }

        AccountingDocumentType _docType;
        public AccountingDocumentType DocumentType { get => _docType; set => SetProperty(ref _docType, value); }

        DateTime? _dateIssued;
        public DateTime? DateIssued { get => _dateIssued; set => SetProperty(ref _dateIssued, value); }
        /// <summary>
        /// Each ...Rect property pairs a DBRect with the value declared just above it. The
        /// dictionary constructor builds each one by passing the stored value's string form to
        /// DBRect.Create.
        /// </summary>
        DBRect _dateIssuedRect;
        public DBRect DateIssuedRect { get => _dateIssuedRect; set => SetProperty(ref _dateIssuedRect, value); }

        string _invoiceNo;
        public string InvoiceNo { get => _invoiceNo; set => SetProperty(ref _invoiceNo, value); }
        DBRect _InvoiceNoRect;
        public DBRect InvoiceNoRect { get => _InvoiceNoRect; set => SetProperty(ref _InvoiceNoRect, value); }

        int _terms;
        public int Terms { get => _terms; set => SetProperty(ref _terms, value); }
        DBRect _termsRect;
        public DBRect TermsRect { get => _termsRect; set => SetProperty(ref _termsRect, value); }

        DateTime? _dueDate;
        public DateTime? DueDate { get => _dueDate; set => SetProperty(ref _dueDate, value); }
        DBRect _dueDateRect;
        public DBRect DueDateRect { get => _dueDateRect; set => SetProperty(ref _dueDateRect, value); }

        string _vendor;
        public string Vendor { get => _vendor; set => SetProperty(ref _vendor, value); }
        DBRect _vendorRect;
        public DBRect VendorRect { get => _vendorRect; set => SetProperty(ref _vendorRect, value); }

        string _vendorTel;
        public string VendorTel { get => _vendorTel; set => SetProperty(ref _vendorTel, value); }
        DBRect _vendorTelRect;
        public DBRect VendorTelRect { get => _vendorTelRect; set => SetProperty(ref _vendorTelRect, value); }

        string _vendorUrl;
        public string VendorURL { get => _vendorUrl; set => SetProperty(ref _vendorUrl, value); }
        DBRect _vendorUrlRect;
        public DBRect VendorURLRect { get => _vendorUrlRect; set => SetProperty(ref _vendorUrlRect, value); }

        string _description;
        public string Description { get => _description; set => SetProperty(ref _description, value); }

        string _category;
        public string Category { get => _category; set => SetProperty(ref _category, value); }

        string _subCategory;
        public string SubCategory { get => _subCategory; set => SetProperty(ref _subCategory, value); }

        string _currency;
        public string Currency { get => _currency; set => SetProperty(ref _currency, value); }

        decimal _total;
        /// <summary>
        /// Total, Tax and the per-kind tax amounts below are independent decimals. Nothing in this
        /// class sums the parts or checks them against Tax or Total.
        /// </summary>
        public decimal Total { get => _total; set => SetProperty(ref _total, value); }
        DBRect _totalRect;
        public DBRect TotalRect { get => _totalRect; set => SetProperty(ref _totalRect, value); }

        decimal _tax;
        public decimal Tax { get => _tax; set => SetProperty(ref _tax, value); }
        DBRect _taxRect;
        public DBRect TaxRect { get => _taxRect; set => SetProperty(ref _taxRect, value); }

        /// <summary>
        /// GST, HST, PST, QST and Other are kept as separate amounts, each with its own rect,
        /// alongside the single Tax value above.
        /// </summary>
        decimal _tax_gst;
        public decimal Tax_GST { get => _tax_gst; set => SetProperty(ref _tax_gst, value); }
        DBRect _tax_gstRect;
        public DBRect Tax_GSTRect { get => _tax_gstRect; set => SetProperty(ref _tax_gstRect, value); }

        decimal _tax_hst;
        public decimal Tax_HST { get => _tax_hst; set => SetProperty(ref _tax_hst, value); }
        DBRect _tax_hstRect;
        public DBRect Tax_HSTRect { get => _tax_hstRect; set => SetProperty(ref _tax_hstRect, value); }

        decimal _tax_pst;
        public decimal Tax_PST { get => _tax_pst; set => SetProperty(ref _tax_pst, value); }
        DBRect _tax_pstRect;
        public DBRect Tax_PSTRect { get => _tax_pstRect; set => SetProperty(ref _tax_pstRect, value); }

        decimal _tax_qst;
        public decimal Tax_QST { get => _tax_qst; set => SetProperty(ref _tax_qst, value); }
        DBRect _tax_qstRect;
        public DBRect Tax_QSTRect { get => _tax_qstRect; set => SetProperty(ref _tax_qstRect, value); }

        decimal _tax_other;
        public decimal Tax_Other { get => _tax_other; set => SetProperty(ref _tax_other, value); }
        DBRect _tax_otherRect;
        public DBRect Tax_OtherRect { get => _tax_otherRect; set => SetProperty(ref _tax_otherRect, value); }

        /// <summary>
        /// Unlike the decimal tax amounts, SalesTax is a string and has no rect.
        /// </summary>
        string _sales_tax;
        public string SalesTax { get => _sales_tax; set => SetProperty(ref _sales_tax, value); }

        decimal _tip;
        public decimal Tip { get => _tip; set => SetProperty(ref _tip, value); }

        string _cardType;
        public string CardType { get => _cardType; set => SetProperty(ref _cardType, value); }
        DBRect _cardTypeRect;
        public DBRect CardTypeRect { get => _cardTypeRect; set => SetProperty(ref _cardTypeRect, value); }

        string _cardNumber;
        public string CardNumber { get => _cardNumber; set => SetProperty(ref _cardNumber, value); }
        DBRect _cardNumberRect;
        public DBRect CardNumberRect { get => _cardNumberRect; set => SetProperty(ref _cardNumberRect, value); }

        string _paymentMethod;
        public string PaymentMethod { get => _paymentMethod; set => SetProperty(ref _paymentMethod, value); }

        ExpenseType _expenseType;
        public ExpenseType ExpenseType { get => _expenseType; set => SetProperty(ref _expenseType, value); }

        int _taxCategory;
        public int TaxCategory { get => _taxCategory; set => SetProperty(ref _taxCategory, value); }

        string _paymentAccount;
        public string PaymentAccount { get => _paymentAccount; set => SetProperty(ref _paymentAccount, value); }

        string _comments;
        public string Comments { get => _comments; set => SetProperty(ref _comments, value); }


        #region コンストラクタ
        /// <summary>
        /// Sets only the two timestamps. Strings stay null, numbers 0, enums their default value,
        /// and Id 0.
        /// </summary>
        public ReceiptInfo(DateTime createdDate, DateTime modifiedDate)
        {
            this.CreatedDate = createdDate;
            this.ModifiedDate = modifiedDate;
        }

        /// <summary>
        /// Copies another receipt member by member through reflection, matching on name. Every
        /// assignment runs the normal setters, so SetProperty is called for each copied property.
        /// </summary>
        public ReceiptInfo(ReceiptInfo source)
        {
            var target = this;
            // Both types are taken at run time, so a derived target or source contributes its own
            // public members to the name matching.
            var targetType = target.GetType();
            var sourceType = source.GetType();

            var destProperties = targetType.GetProperties();
            foreach (var destProperty in destProperties)
            {
                // For each destination property, any source property with the same name is read
                // and written. A same-named public source field, checked next, would overwrite it
                // because it comes later.
                foreach (var sourceProperty in sourceType.GetProperties().Where(v => v.Name == destProperty.Name))
                {
                    destProperty.SetValue(target, sourceProperty.GetValue(source));
                }
                foreach (var sourceField in sourceType.GetFields().Where(v => v.Name == destProperty.Name))
                {
                    destProperty.SetValue(target, sourceField.GetValue(source));
                }
            }

            // GetFields with no binding flags returns public fields only. The backing fields
            // declared above are private, so they are reached through the property setters in the
            // loop above.
            var destFields = targetType.GetFields();
            foreach (var destField in destFields)
            {
                foreach (var sourceProperty in sourceType.GetProperties().Where(v => v.Name == destField.Name))
                {
                    destField.SetValue(target, sourceProperty.GetValue(source));
                }
                foreach (var sourceField in sourceType.GetFields().Where(v => v.Name == destField.Name))
                {
                    destField.SetValue(target, sourceField.GetValue(source));
                }
            }
        }

        /// <summary>
        /// Builds a receipt from one record shaped as column name to value. Each member is read
        /// through DataBaseHelper.KeyValue with a converter lambda suited to its type.
        /// </summary>
        public ReceiptInfo(Dictionary<string, object> dic)
        {
            // The invariant culture makes number and date conversion independent of the machine's
            // locale. For example, a stored "12.50" converts to 12.5 even where the comma is the
            // decimal separator.
            var ci = CultureInfo.InvariantCulture;
            //ファイルデータ
            this.Id = DataBaseHelper.KeyValue<long>(dic, "Id", x => x.ToInt64(ci));
            // The integer is cast straight to the enum. C# performs such casts without checking,
            // so a number that matches no member still produces a DocumentStatus value.
            this.Status = DataBaseHelper.KeyValue<DocumentStatus>(dic, "Status", x => (DocumentStatus)x.ToInt32(ci));
            this.ExportedState = DataBaseHelper.KeyValue<int>(dic, "ExportedState", x => x.ToInt32(ci));
            this.CreatedDate = DataBaseHelper.KeyValue<DateTime>(dic, "CreatedDate", x => x.ToDateTime(ci));
            this.ModifiedDate = DataBaseHelper.KeyValue<DateTime>(dic, "ModifiedDate", x => x.ToDateTime(ci));
            this.DocumentType = DataBaseHelper.KeyValue<AccountingDocumentType>(dic, "DocumentType", x => (AccountingDocumentType)x.ToInt32(ci));

            //METADATA
            this.DateIssued = DataBaseHelper.KeyValue<DateTime?>(dic, "DateIssued", x => x.ToDateTime(ci));
            // Rect values are parsed from their string form, so the stored value must be text that
            // DBRect.Create accepts.
            this.DateIssuedRect = DataBaseHelper.KeyValue<DBRect>(dic, "DateIssuedRect", x => DBRect.Create(x.ToString()));
            // Text columns use plain ToString, with no culture involved.
            this.InvoiceNo = DataBaseHelper.KeyValue<string>(dic, "InvoiceNo", x => x.ToString());
            this.InvoiceNoRect = DataBaseHelper.KeyValue<DBRect>(dic, "InvoiceNoRect", x => DBRect.Create(x.ToString()));
            this.Terms = DataBaseHelper.KeyValue<int>(dic, "Terms", x => x.ToInt32(ci));
            this.TermsRect = DataBaseHelper.KeyValue<DBRect>(dic, "TermsRect", x => DBRect.Create(x.ToString()));
            // The converter yields a DateTime, which is widened to the nullable DueDate.
            this.DueDate = DataBaseHelper.KeyValue<DateTime?>(dic, "DueDate", x => x.ToDateTime(ci));
            this.DueDateRect = DataBaseHelper.KeyValue<DBRect>(dic, "DueDateRect", x => DBRect.Create(x.ToString()));
            this.Vendor = DataBaseHelper.KeyValue<string>(dic, "Vendor", x => x.ToString());
            this.VendorRect = DataBaseHelper.KeyValue<DBRect>(dic, "VendorRect", x => DBRect.Create(x.ToString()));
            this.VendorTel = DataBaseHelper.KeyValue<string>(dic, "VendorTel", x => x.ToString());
            this.VendorTelRect = DataBaseHelper.KeyValue<DBRect>(dic, "VendorTelRect", x => DBRect.Create(x.ToString()));
            this.VendorURL = DataBaseHelper.KeyValue<string>(dic, "VendorURL", x => x.ToString());
            this.VendorURLRect = DataBaseHelper.KeyValue<DBRect>(dic, "VendorURLRect", x => DBRect.Create(x.ToString()));
            this.Description = DataBaseHelper.KeyValue<string>(dic, "Description", x => x.ToString());
            this.CardType = DataBaseHelper.KeyValue<string>(dic, "CardType", x => x.ToString());
            this.CardTypeRect = DataBaseHelper.KeyValue<DBRect>(dic, "CardTypeRect", x => DBRect.Create(x.ToString()));
            this.CardNumber = DataBaseHelper.KeyValue<string>(dic, "CardNumber", x => x.ToString());
            this.CardNumberRect = DataBaseHelper.KeyValue<DBRect>(dic, "CardNumberRect", x => DBRect.Create(x.ToString()));
            this.Currency = DataBaseHelper.KeyValue<string>(dic, "Currency", x => x.ToString());
            this.Category = DataBaseHelper.KeyValue<string>(dic, "Category", x => x.ToString());
            this.SubCategory = DataBaseHelper.KeyValue<string>(dic, "SubCategory", x => x.ToString());
            // Money amounts use ToDecimal with the invariant culture, giving exact decimal values
            // without binary floating-point rounding.
            this.Total = DataBaseHelper.KeyValue<decimal>(dic, "Total", x => x.ToDecimal(ci));
            this.TotalRect = DataBaseHelper.KeyValue<DBRect>(dic, "TotalRect", x => DBRect.Create(x.ToString()));
            this.Tax = DataBaseHelper.KeyValue<decimal>(dic, "Tax", x => x.ToDecimal(ci));
            this.TaxRect = DataBaseHelper.KeyValue<DBRect>(dic, "TaxRect", x => DBRect.Create(x.ToString()));
            this.Tax_GST = DataBaseHelper.KeyValue<decimal>(dic, "Tax_GST", x => x.ToDecimal(ci));
            this.Tax_GSTRect = DataBaseHelper.KeyValue<DBRect>(dic, "Tax_GSTRect", x => DBRect.Create(x.ToString()));
            this.Tax_HST = DataBaseHelper.KeyValue<decimal>(dic, "Tax_HST", x => x.ToDecimal(ci));
            this.Tax_HSTRect = DataBaseHelper.KeyValue<DBRect>(dic, "Tax_HSTRect", x => DBRect.Create(x.ToString()));
            this.Tax_PST = DataBaseHelper.KeyValue<decimal>(dic, "Tax_PST", x => x.ToDecimal(ci));
            this.Tax_PSTRect = DataBaseHelper.KeyValue<DBRect>(dic, "Tax_PSTRect", x => DBRect.Create(x.ToString()));
            this.Tax_QST = DataBaseHelper.KeyValue<decimal>(dic, "Tax_QST", x => x.ToDecimal(ci));
            this.Tax_QSTRect = DataBaseHelper.KeyValue<DBRect>(dic, "Tax_QSTRect", x => DBRect.Create(x.ToString()));
            this.Tax_Other = DataBaseHelper.KeyValue<decimal>(dic, "Tax_Other", x => x.ToDecimal(ci));
            this.Tax_OtherRect = DataBaseHelper.KeyValue<DBRect>(dic, "Tax_OtherRect", x => DBRect.Create(x.ToString()));
            this.SalesTax = DataBaseHelper.KeyValue<string>(dic, "SalesTax", x => x.ToString());
            this.Tip = DataBaseHelper.KeyValue<decimal>(dic, "Tip", x => x.ToDecimal(ci));
            this.PaymentMethod = DataBaseHelper.KeyValue<string>(dic, "PaymentMethod", x => x.ToString());
            // Like Status and DocumentType, ExpenseType is cast from an integer without range
            // checking.
            this.ExpenseType = DataBaseHelper.KeyValue<ExpenseType>(dic, "ExpenseType", x => (ExpenseType)x.ToInt32(ci));
            this.TaxCategory = DataBaseHelper.KeyValue<int>(dic, "TaxCategory", x => x.ToInt32(ci));
            this.PaymentAccount = DataBaseHelper.KeyValue<string>(dic, "PaymentAccount", x => x.ToString());
            this.Comments = DataBaseHelper.KeyValue<string>(dic, "Comments", x => x.ToString());
        }
        #endregion
    }
}
