/*
 * Defines and maintains the SQLite Receipt table. It holds the CREATE statements and column lists
 * for each schema version, migrates older tables forward, and reads, inserts, updates and deletes
 * receipt rows. Text values such as vendor, category, currency, card and payment details are not
 * stored in the row. On write, the matching table manager turns each one into an id in its own
 * lookup table, and on read ReceiptInfoSQL joins those tables back to produce the text. Inserts
 * and updates first pass the ReceiptInfo through NormalizeReceipt, which clears fields that
 * conflict with the document type, the currency or the chosen payment source. Plain columns are
 * filled by reflection from the ReceiptInfo property whose name equals the column name.
 */
using System;
using System.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ReceiptDB.Helper;
using ReceiptDB.Model;

using Microsoft.Data.Sqlite;

namespace ReceiptDB.Database.TableManager
{
    /// <summary>
    /// Implements ITableInitializer for the Receipt table: CreateTable builds the current schema in
    /// a new database and UpdateTable migrates an existing one, while the static members give the
    /// rest of the program access to receipt rows.
    /// </summary>
    internal sealed class ReceiptTableManager : ITableInitializer
    {
        /// <summary>
        /// Used in the INSERT, UPDATE and DELETE statements built below, whereas the CREATE,
        /// migration and select SQL spell Receipt literally, so renaming the table means changing
        /// both.
        /// </summary>
        public static string TableName { get { return "Receipt"; } }

        /// <summary>
        /// Column order of the version 1 schema, matching CreateTableSQL_Ver1; it still has
        /// UploadStatus, ReceiptDate, TaxType and PaymentMethod, which later versions rename or
        /// replace.
        /// </summary>
        public static string[] ColumnNames_Ver1 = new string[]{
            "Id", "Status", "UploadStatus", "ReceiptDate", "ReceiptDateRect", "VendorId", "VendorRect", "VendorTelId", "VendorTelRect",
            "VendorURLId", "VendorURLRect", "CurrencyId", "CategoryId", "Total", "TotalRect", "Tax", "TaxRect", "Tip", "TaxType", "ExpenseType",
            "PaymentMethod", "CardTypeId", "CardTypeRect", "CardNumberId", "CardNumberRect", "CreatedDate", "ModifiedDate", "Comments" };

        /// <summary>
        /// Version 1 schema. Id is INTEGER PRIMARY KEY, so SQLite assigns it when an insert leaves
        /// it out; CreatedDate and ModifiedDate are NOT NULL with no default, so every insert must
        /// supply them.
        /// </summary>
        public static string CreateTableSQL_Ver1
        {
            get
            {
                return "CREATE TABLE Receipt (" +
                   "Id INTEGER PRIMARY KEY, " +
                   "Status INT DEFAULT 0, " +
                   "UploadStatus INT DEFAULT 0, " +
                   "ReceiptDate DATETIME DEFAULT NULL, " +
                   "ReceiptDateRect TEXT, " +
                   "VendorId INTEGER DEFAULT 0, " +
                   "VendorRect TEXT, " +
                   "VendorTelId INTEGER DEFAULT 0, " +
                   "VendorTelRect TEXT, " +
                   "VendorURLId INTEGER DEFAULT 0, " +
                   "VendorURLRect TEXT, " +
                   "CurrencyId INTEGER DEFAULT 0, " +
                   "CategoryId INTEGER DEFAULT 0, " +
                   "Total TEXT, " +
                   "TotalRect TEXT, " +
                   "Tax TEXT, " +
                   "TaxRect TEXT, " +
                   "Tip TEXT, " +
                   "TaxType INT DEFAULT 0, " +
                   "ExpenseType INT DEFAULT 0, " +
                   "PaymentMethod INT DEFAULT 0, " +
                   "CardTypeId INTEGER DEFAULT 0, " +
                   "CardTypeRect TEXT, " +
                   "CardNumberId INTEGER DEFAULT 0, " +
                   "CardNumberRect TEXT, " +
                   "CreatedDate DATETIME NOT NULL, " +
                   "ModifiedDate DATETIME NOT NULL, " +
                   "Comments TEXT " +
               ")";
            }
        }

        /// <summary>
        /// Version 2 columns: the tax breakdown (HST, GST, PST, QST and other, each with a Rect) is
        /// inserted after TaxRect, and TaxType becomes TaxCategory.
        /// </summary>
        public static string[] ColumnNames_Ver2 = new string[]{
            "Id", "Status", "UploadStatus", "ReceiptDate", "ReceiptDateRect", "VendorId", "VendorRect", "VendorTelId", "VendorTelRect",
            "VendorURLId", "VendorURLRect", "CurrencyId", "CategoryId", "Total", "TotalRect", "Tax", "TaxRect",
            "Tax_HST", "Tax_HSTRect", "Tax_GST", "Tax_GSTRect", "Tax_PST", "Tax_PSTRect", "Tax_QST", "Tax_QSTRect", "Tax_Other", "Tax_OtherTRect",
            "Tip", "TaxCategory", "ExpenseType", "PaymentMethod", "CardTypeId", "CardTypeRect", "CardNumberId", "CardNumberRect", "CreatedDate", "ModifiedDate", "Comments" };

        /// <summary>
        /// Created by UpdateTableVer1toVer2 after the old table is renamed; the new tax breakdown
        /// columns have no default, so migrated rows hold NULL in them.
        /// </summary>
        public static string CreateTableSQL_Ver2
        {
            get
            {
                return "CREATE TABLE Receipt (" +
                    "Id INTEGER PRIMARY KEY, " +
                    "Status INT DEFAULT 0, " +
                    "UploadStatus INT DEFAULT 0, " +
                    "ReceiptDate DATETIME DEFAULT NULL, " +
                    "ReceiptDateRect TEXT, " +
                    "VendorId INTEGER DEFAULT 0, " +
                    "VendorRect TEXT, " +
                    "VendorTelId INTEGER DEFAULT 0, " +
                    "VendorTelRect TEXT, " +
                    "VendorURLId INTEGER DEFAULT 0, " +
                    "VendorURLRect TEXT, " +
                    "CurrencyId INTEGER DEFAULT 0, " +
                    "CategoryId INTEGER DEFAULT 0, " +
                    "Total TEXT, " +
                    "TotalRect TEXT, " +
                    "Tax TEXT, " +
                    "TaxRect TEXT, " +
                    "Tax_HST TEXT, " +
                    "Tax_HSTRect TEXT, " +
                    "Tax_GST TEXT, " +
                    "Tax_GSTRect TEXT, " +
                    "Tax_PST TEXT, " +
                    "Tax_PSTRect TEXT, " +
                    "Tax_QST TEXT, " +
                    "Tax_QSTRect TEXT, " +
                    "Tax_Other TEXT, " +
                    "Tax_OtherRect TEXT, " +
                    "Tip TEXT, " +
                    "TaxCategory INT DEFAULT 0, " +
                    "ExpenseType INT DEFAULT 0, " +
                    "PaymentMethod INT DEFAULT 0, " +
                    "CardTypeId INTEGER DEFAULT 0, " +
                    "CardTypeRect TEXT, " +
                    "CardNumberId INTEGER DEFAULT 0, " +
                    "CardNumberRect TEXT, " +
                    "CreatedDate DATETIME NOT NULL, " +
                    "ModifiedDate DATETIME NOT NULL, " +
                    "Comments TEXT " +
               ")";
            }
        }

        /// <summary>
        /// Version 3 order: Id and the two timestamps first, then the document fields (type, issue
        /// date, invoice number, terms, due date), the vendor group with Description, the amounts,
        /// and finally PaymentMethodId and PaymentAccountId in place of PaymentMethod.
        /// </summary>
        public static string[] ColumnNames_Ver3 = new string[]{
            "Id", "CreatedDate", "ModifiedDate", "Status", "ExportedState", "DocumentType",
            "DateIssued", "DateIssuedRect", "InvoiceNo", "InvoiceNoRect", "Terms", "TermsRect", "DueDate", "DueDateRect",
            "VendorId", "VendorRect", "VendorTelId", "VendorTelRect", "VendorURLId", "VendorURLRect", "Description", "CurrencyId", "CategoryId", "Total", "TotalRect",
            "Tax", "TaxRect", "Tax_HST", "Tax_HSTRect", "Tax_GST", "Tax_GSTRect", "Tax_PST", "Tax_PSTRect", "Tax_QST", "Tax_QSTRect", "Tax_Other", "Tax_OtherTRect",
            "Tip", "TaxCategory", "ExpenseType", "PaymentMethodId", "PaymentAccountId", "CardTypeId", "CardTypeRect", "CardNumberId", "CardNumberRect", "Comments" };

        /// <summary>
        /// Target of UpdateTableVer2toVer3. Columns the copy leaves out, such as InvoiceNo, Terms,
        /// DueDate, Description and PaymentAccountId, take their DEFAULT of 0 or NULL in migrated
        /// rows.
        /// </summary>
        public static string CreateTableSQL_Ver3
        {
            get
            {
                return "CREATE TABLE Receipt (" +
                    "Id INTEGER PRIMARY KEY, " +
                    "CreatedDate DATETIME NOT NULL, " +
                    "ModifiedDate DATETIME NOT NULL, " +
                    "Status INTEGER DEFAULT 0, " +
                    "ExportedState INTEGER DEFAULT 0, " +
                    "DocumentType INTEGER DEFAULT 0, " +
                    "DateIssued DATETIME DEFAULT NULL, " +
                    "DateIssuedRect TEXT, " +
                    "ReceiptDateRect TEXT, " +
                    "InvoiceNo TEXT, " +
                    "InvoiceNoRect TEXT, " +
                    "Terms INTEGER DEFAULT 0, " +
                    "TermsRect TEXT, " +
                    "DueDate DATETIME DEFAULT NULL, " +
                    "DueDateRect TEXT, " +
                    "VendorId INTEGER DEFAULT 0, " +
                    "VendorRect TEXT, " +
                    "VendorTelId INTEGER DEFAULT 0, " +
                    "VendorTelRect TEXT, " +
                    "VendorURLId INTEGER DEFAULT 0, " +
                    "VendorURLRect TEXT, " +
                    "Description TEXT, " +
                    "CurrencyId INTEGER DEFAULT 0, " +
                    "CategoryId INTEGER DEFAULT 0, " +
                    "Total TEXT, " +
                    "TotalRect TEXT, " +
                    "Tax TEXT, " +
                    "TaxRect TEXT, " +
                    "Tax_HST TEXT, " +
                    "Tax_HSTRect TEXT, " +
                    "Tax_GST TEXT, " +
                    "Tax_GSTRect TEXT, " +
                    "Tax_PST TEXT, " +
                    "Tax_PSTRect TEXT, " +
                    "Tax_QST TEXT, " +
                    "Tax_QSTRect TEXT, " +
                    "Tax_Other TEXT, " +
                    "Tax_OtherRect TEXT, " +
                    "Tip TEXT, " +
                    "TaxCategory INTEGER DEFAULT 0, " +
                    "ExpenseType INTEGER DEFAULT 0, " +
                    "PaymentMethodId INTEGER DEFAULT 0, " +
                    "PaymentAccountId INTEGER DEFAULT 0, " +
                    "CardTypeId INTEGER DEFAULT 0, " +
                    "CardTypeRect TEXT, " +
                    "CardNumberId INTEGER DEFAULT 0, " +
                    "CardNumberRect TEXT, " +
                    "Comments TEXT " +
               ")";
            }
        }

        /// <summary>
        /// Current column order. AddReceipt walks this array to build its INSERT, and
        /// UpdateReceiptInfo checks it to decide whether a null property names a real column that
        /// may be set to NULL. SalesTaxId is new compared with version 3.
        /// </summary>
        public static string[] ColumnNames_Current = new string[]{
            "Id", "CreatedDate", "ModifiedDate", "Status", "ExportedState", "DocumentType",
            "DateIssued", "DateIssuedRect", "InvoiceNo", "InvoiceNoRect", "Terms", "TermsRect", "DueDate", "DueDateRect",
            "VendorId", "VendorRect", "VendorTelId", "VendorTelRect", "VendorURLId", "VendorURLRect", "Description", "CurrencyId", "CategoryId", "Total", "TotalRect",
            "Tax", "TaxRect", "Tax_HST", "Tax_HSTRect", "Tax_GST", "Tax_GSTRect", "Tax_PST", "Tax_PSTRect", "Tax_QST", "Tax_QSTRect", "Tax_Other", "Tax_OtherRect",
            "SalesTaxId", "Tip", "TaxCategory", "ExpenseType", "PaymentMethodId", "PaymentAccountId", "CardTypeId", "CardTypeRect", "CardNumberId", "CardNumberRect", "Comments" };

        /// <summary>
        /// The columns declared NOT NULL in the schema. When the ReceiptInfo holds null for one of
        /// them, UpdateReceiptInfo leaves it out of the SET list instead of writing NULL, which
        /// SQLite would reject.
        /// </summary>
        public static string[] NullRefuseColumnNames = new string[] { "CreatedDate", "ModifiedDate" };

        /// <summary>
        /// Schema of a freshly created database and also the target of UpdateTableVer3toVer5, so an
        /// edit here changes both paths; the column list of that migration's INSERT must still name
        /// only columns that exist here.
        /// </summary>
        public static string CreateTableSQL_Current
        {
            get
            {
                return "CREATE TABLE Receipt (" +
                    "Id INTEGER PRIMARY KEY, " +
                    "CreatedDate DATETIME NOT NULL, " +
                    "ModifiedDate DATETIME NOT NULL, " +
                    "Status INTEGER DEFAULT 0, " +
                    "ExportedState INTEGER DEFAULT 0, " +
                    "DocumentType INTEGER DEFAULT 0, " +
                    "DateIssued DATETIME DEFAULT NULL, " +
                    "DateIssuedRect TEXT, " +
                    "ReceiptDateRect TEXT, " +
                    "InvoiceNo TEXT, " +
                    "InvoiceNoRect TEXT, " +
                    "Terms INTEGER DEFAULT 0, " +
                    "TermsRect TEXT, " +
                    "DueDate DATETIME DEFAULT NULL, " +
                    "DueDateRect TEXT, " +
                    "VendorId INTEGER DEFAULT 0, " +
                    "VendorRect TEXT, " +
                    "VendorTelId INTEGER DEFAULT 0, " +
                    "VendorTelRect TEXT, " +
                    "VendorURLId INTEGER DEFAULT 0, " +
                    "VendorURLRect TEXT, " +
                    "Description TEXT, " +
                    "CurrencyId INTEGER DEFAULT 0, " +
                    "CategoryId INTEGER DEFAULT 0, " +
                    "Total TEXT, " +
                    "TotalRect TEXT, " +
                    "Tax TEXT, " +
                    "TaxRect TEXT, " +
                    "Tax_HST TEXT, " +
                    "Tax_HSTRect TEXT, " +
                    "Tax_GST TEXT, " +
                    "Tax_GSTRect TEXT, " +
                    "Tax_PST TEXT, " +
                    "Tax_PSTRect TEXT, " +
                    "Tax_QST TEXT, " +
                    "Tax_QSTRect TEXT, " +
                    "Tax_Other TEXT, " +
                    "Tax_OtherRect TEXT, " +
                    "SalesTaxId INTEGER DEFAULT 0, " +
                    "Tip TEXT, " +
                    "TaxCategory INTEGER DEFAULT 0, " +
                    "ExpenseType INTEGER DEFAULT 0, " +
                    "PaymentMethodId INTEGER DEFAULT 0, " +
                    "PaymentAccountId INTEGER DEFAULT 0, " +
                    "CardTypeId INTEGER DEFAULT 0, " +
                    "CardTypeRect TEXT, " +
                    "CardNumberId INTEGER DEFAULT 0, " +
                    "CardNumberRect TEXT, " +
                    "Comments TEXT " +
               ")";
            }
        }

        /// <summary>
        /// Creates the table directly at the current layout inside the caller's transaction, so no
        /// migration step is needed for a new database.
        /// </summary>
        public void CreateTable(SqliteConnection db, SqliteTransaction transaction)
        {
            DataBaseHelper.ExecuteNonQuery(db, CreateTableSQL_Current, null, transaction);
        }

        public void InsertPresetData(SqliteConnection db, SqliteTransaction transaction)
        {
            // 初期データは特になし
        }

        /// <summary>
        /// Runs, oldest first, each migration step whose starting version is at or above
        /// nowVersion, so each step sees the table shape the previous one produced. For example
        /// nowVersion 1 runs all three steps, nowVersion 2 runs the last two, and nowVersion 3 or 4
        /// runs only the step to version 5. Once a step returns false the later ones are skipped
        /// and false is returned.
        /// </summary>
        public bool UpdateTable(SqliteConnection db, int nowVersion, int updateVersion, SqliteTransaction transaction)
        {
            // Starts true so the first applicable step runs; each later check reads the result of
            // the step before it.
            bool result = true;

            if ((result == true) && (nowVersion < 2))
            {
                result = UpdateTableVer1toVer2(db, transaction);
            }
            if ((result == true) && (nowVersion < 3))
            {
                result = UpdateTableVer2toVer3(db, transaction);
            }
            // There is no separate step for version 4: a table at version 3 or 4 goes straight to
            // the current layout.
            if ((result == true) && (nowVersion < 5))
            {
                result = UpdateTableVer3toVer5(db, transaction);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the table instead of altering it in place. The old table is renamed, the
        /// version 2 table is created under the original name, rows are copied across, and the old
        /// copy is dropped. The order matters: the CREATE would fail while the old table still
        /// holds the name, and the copy needs both tables to exist.
        /// </summary>
        private bool UpdateTableVer1toVer2(SqliteConnection db, SqliteTransaction transaction)
        {
            string sqlConv1 = "ALTER TABLE Receipt RENAME TO tmp_Receipt;";
            // Copies by position, not by name: TaxType in the old table lands in TaxCategory,
            // every other column keeps its name, and the new tax breakdown columns stay NULL.
            string sqlConv2 = "INSERT INTO Receipt ( " +
                                    "Id, Status, UploadStatus, ReceiptDate, ReceiptDateRect, VendorId, VendorRect, VendorTelId, VendorTelRect, VendorURLId, VendorURLRect, " +
                                    "CurrencyId, CategoryId, Total, TotalRect, Tax, TaxRect, Tip, TaxCategory, ExpenseType, PaymentMethod, CardTypeId, CardTypeRect, " +
                                    "CardNumberId, CardNumberRect, CreatedDate, ModifiedDate, Comments " +
                                ") SELECT " +
                                    "Id, Status, UploadStatus, ReceiptDate, ReceiptDateRect, VendorId, VendorRect, VendorTelId, VendorTelRect, VendorURLId, VendorURLRect, " +
                                    "CurrencyId, CategoryId, Total, TotalRect, Tax, TaxRect, Tip, TaxType, ExpenseType, PaymentMethod, CardTypeId, CardTypeRect, " +
                                    "CardNumberId, CardNumberRect, CreatedDate, ModifiedDate, Comments " +
                                "FROM tmp_Receipt;";
            string sqlConv3 = "DROP TABLE tmp_Receipt;";

            // Any failing statement ends the step with false. Statements already run are not
            // undone here, so the caller's transaction decides what is kept.
            try
            {
                DataBaseHelper.ExecuteNonQuery(db, sqlConv1, null, transaction);
                // The frozen version 2 SQL is used rather than the current schema because the
                // following step expects exactly the version 2 layout.
                DataBaseHelper.ExecuteNonQuery(db, CreateTableSQL_Ver2, null, transaction);
                DataBaseHelper.ExecuteNonQuery(db, sqlConv2, null, transaction);
                // The drop comes last so the old rows stay available until the copy has gone
                // through.
                DataBaseHelper.ExecuteNonQuery(db, sqlConv3, null, transaction);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rename, create, copy and drop sequence as the step from version 1 to 2, targeting
        /// the version 3 schema.
        /// </summary>
        private bool UpdateTableVer2toVer3(SqliteConnection db, SqliteTransaction transaction)
        {
            string sqlConv1 = "ALTER TABLE Receipt RENAME TO tmp_Receipt;";
            // The SELECT list maps by position: UploadStatus goes to ExportedState, ReceiptDate
            // and ReceiptDateRect go to DateIssued and DateIssuedRect, and DocumentType gets the
            // literal '0' for every row. PaymentMethod is shifted by one into PaymentMethodId, so
            // an old value of 0 becomes id 1 and 2 becomes 3.
            string sqlConv2 = "INSERT INTO Receipt ( " +
                                    "Id, CreatedDate, ModifiedDate, Status, ExportedState, DocumentType, " +
                                    "DateIssued, DateIssuedRect, " +
                                    "VendorId, VendorRect, VendorTelId, VendorTelRect, VendorURLId, VendorURLRect, " +
                                    "CurrencyId, CategoryId, Total, TotalRect, Tax, TaxRect, Tax_HST, Tax_HSTRect, " +
                                    "Tax_GST, Tax_GSTRect, Tax_PST, Tax_PSTRect, Tax_QST, Tax_QSTRect, Tax_Other, Tax_OtherRect, " +
                                    "Tip, TaxCategory, ExpenseType, PaymentMethodId,  " +
                                    "CardTypeId, CardTypeRect, CardNumberId, CardNumberRect, Comments " +
                                ") SELECT " +
                                    "Id, CreatedDate, ModifiedDate, Status, UploadStatus, '0', ReceiptDate, ReceiptDateRect, " +
                                    "VendorId, VendorRect, VendorTelId, VendorTelRect, VendorURLId, VendorURLRect, " +
                                    "CurrencyId, CategoryId, Total, TotalRect, Tax, TaxRect, Tax_HST, Tax_HSTRect, " +
                                    "Tax_GST, Tax_GSTRect, Tax_PST, Tax_PSTRect, Tax_QST, Tax_QSTRect, Tax_Other, Tax_OtherRect, " +
                                    "Tip, TaxCategory, ExpenseType, PaymentMethod + 1,  " +
                                    "CardTypeId, CardTypeRect, CardNumberId, CardNumberRect, Comments " +
                                "FROM tmp_Receipt;";
            string sqlConv3 = "DROP TABLE tmp_Receipt;";

            try
            {
                DataBaseHelper.ExecuteNonQuery(db, sqlConv1, null, transaction);
                DataBaseHelper.ExecuteNonQuery(db, CreateTableSQL_Ver3, null, transaction);
                DataBaseHelper.ExecuteNonQuery(db, sqlConv2, null, transaction);
                DataBaseHelper.ExecuteNonQuery(db, sqlConv3, null, transaction);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves a version 3 or 4 table to the current layout. It uses its own temporary name,
        /// tmp3_Receipt, and builds the new table from CreateTableSQL_Current rather than from a
        /// frozen version string.
        /// </summary>
        private bool UpdateTableVer3toVer5(SqliteConnection db, SqliteTransaction transaction)
        {
            string sqlConv1 = "ALTER TABLE Receipt RENAME TO tmp3_Receipt;";
            // Every version 3 column is copied under the same name, including ReceiptDateRect, and
            // SalesTaxId is filled with '0' for each row.
            string sqlConv2 = "INSERT INTO Receipt ( " +
                                    "Id, CreatedDate, ModifiedDate, Status, ExportedState, DocumentType, " +
                                    "DateIssued, DateIssuedRect, ReceiptDateRect, InvoiceNo, InvoiceNoRect, Terms, TermsRect, DueDate, DueDateRect, " +
                                    "VendorId, VendorRect, VendorTelId, VendorTelRect, VendorURLId, VendorURLRect, Description, " +
                                    "CurrencyId, CategoryId, Total, TotalRect, Tax, TaxRect, Tax_HST, Tax_HSTRect, " +
                                    "Tax_GST, Tax_GSTRect, Tax_PST, Tax_PSTRect, Tax_QST, Tax_QSTRect, " +
                                    "Tax_Other, Tax_OtherRect, SalesTaxId, Tip, TaxCategory, ExpenseType, PaymentMethodId,  " +
                                    "PaymentAccountId, CardTypeId, CardTypeRect, CardNumberId, CardNumberRect, Comments " +
                                ") SELECT " +
                                    "Id, CreatedDate, ModifiedDate, Status, ExportedState, DocumentType, " +
                                    "DateIssued, DateIssuedRect, ReceiptDateRect, InvoiceNo, InvoiceNoRect, Terms, TermsRect, DueDate, DueDateRect, " +
                                    "VendorId, VendorRect, VendorTelId, VendorTelRect, VendorURLId, VendorURLRect, Description, " +
                                    "CurrencyId, CategoryId, Total, TotalRect, Tax, TaxRect, Tax_HST, Tax_HSTRect, " +
                                    "Tax_GST, Tax_GSTRect, Tax_PST, Tax_PSTRect, Tax_QST, Tax_QSTRect, " +
                                    "Tax_Other, Tax_OtherRect, '0', Tip, TaxCategory, ExpenseType, PaymentMethodId,  " +
                                    "PaymentAccountId, CardTypeId, CardTypeRect, CardNumberId, CardNumberRect, Comments " +
                                "FROM tmp3_Receipt;";
            string sqlConv3 = "DROP TABLE tmp3_Receipt;";

            try
            {
                DataBaseHelper.ExecuteNonQuery(db, sqlConv1, null, transaction);
                DataBaseHelper.ExecuteNonQuery(db, CreateTableSQL_Current, null, transaction);
                DataBaseHelper.ExecuteNonQuery(db, sqlConv2, null, transaction);
                DataBaseHelper.ExecuteNonQuery(db, sqlConv3, null, transaction);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared select body used by ReceiptInfoAtId and EnumInfos; callers prepend SELECT and
        /// append a WHERE or ORDER BY. Each id column is joined to its lookup table and its text is
        /// aliased to the ReceiptInfo property name, such as v.Value AS Vendor or st.Name AS
        /// SalesTax. Because these joins are INNER, a receipt whose id in any of them has no
        /// matching lookup row is not returned. The derived table at the end pairs each top-level
        /// category (ParentId 0) with its children.
        /// </summary>
        static private string ReceiptInfoSQL
        {
            get
            {
                return "r.Id, r.CreatedDate, r.ModifiedDate, r.Status, r.ExportedState, r.DocumentType, " +
                    "r.DateIssued, r.DateIssuedRect, r.InvoiceNo, r.InvoiceNoRect, r.Terms, r.TermsRect, r.DueDate, r.DueDateRect, " +
                    "v.Value AS Vendor, r.VendorRect, vt.Value AS VendorTel, r.VendorTelRect, vu.Value AS VendorURL, r.VendorURLRect, r.Description, " +
                    "cu.Value AS Currency, cg.Category AS Category, cg.SubCategory AS SubCategory, r.Total, r.TotalRect, r.Tax, r.TaxRect, r.Tax_HST, r.Tax_HSTRect, " +
                    "r.Tax_GST, r.Tax_GSTRect, r.Tax_PST, r.Tax_PSTRect, r.Tax_QST, r.Tax_QSTRect, r.Tax_Other, r.Tax_OtherRect, st.Name AS SalesTax, " +
                    "r.Tip, r.TaxCategory, r.ExpenseType, pm.Value AS PaymentMethod, pa.Value AS PaymentAccount, " +
                    "ct.Value AS CardType, r.CardTypeRect, cn.Value AS CardNumber, r.CardNumberRect, r.Comments " +
                    "FROM Receipt AS r " +
                    "INNER JOIN Vendor AS v ON r.VendorId = v.Id " +
                    "INNER JOIN Tel AS vt ON r.VendorTelId = vt.Id " +
                    "INNER JOIN URL AS vu ON r.VendorURLId = vu.Id " +
                    "INNER JOIN Category AS cg ON r.CategoryId = cg.Id " +
                    "INNER JOIN Currency AS cu ON r.CurrencyId = cu.Id " +
                    "INNER JOIN CardType AS ct ON r.CardTypeId = ct.Id " +
                    "INNER JOIN CardNumber AS cn ON r.CardNumberId = cn.Id " +
                    "INNER JOIN PaymentAccount AS pa ON r.PaymentAccountId = pa.Id " +
                    "INNER JOIN PaymentMethod AS pm ON r.PaymentMethodId = pm.Id " +
                    "INNER JOIN SalesTax AS st ON r.SalesTaxId = st.Id " +
                    "LEFT JOIN (SELECT c1.Value as Category, c1.Id as CategoryId, c2.Value as SubCategory, c2.Id as SubCategoryId " +
                                "FROM Category AS c1 " +
                                "LEFT JOIN Category AS c2 " +
                                "ON c1.Id = c2.ParentId and c1.Id != 0 " +
                                "WHERE c1.ParentId == 0) as cg ON cg.SubCategoryId == r.CategoryId";
            }
        }

        /// <summary>
        /// Returns the joined row for the id through DataBaseHelper.GetInfos. The id is bound as a
        /// parameter rather than formatted into the SQL.
        /// </summary>
        static public ReceiptInfo ReceiptInfoAtId(SqliteConnection db, long id)
        {
            string checkSQL = "SELECT " + ReceiptInfoSQL + " WHERE r.Id = @Id";
            SqliteParameter[] parameters = new SqliteParameter[1] { new SqliteParameter("@Id", id) };
            return DataBaseHelper.GetInfos<ReceiptInfo>(db, checkSQL, parameters);
        }

        /// <summary>
        /// Reads the receipt, then, when the last-vendor table has an entry for its vendor,
        /// overlays Category, SubCategory and Description with the remembered values. Only the
        /// returned object changes; the stored row keeps its own values. A missing receipt yields
        /// null and no lookup is made.
        /// </summary>
        static public ReceiptInfo ReceiptInfoAtIdWithLastVendorSet(SqliteConnection db, long id)
        {
            var info = ReceiptInfoAtId(db, id);
            if (info != null)
            {
                var lastVendor = LastVendorSetTableManager.GetInfo(db, info.Vendor);
                if (lastVendor != null)
                {
                    info.Category = lastVendor.Category;
                    info.SubCategory = lastVendor.SubCategory;
                    info.Description = lastVendor.Description;
                }
            }
            return info;
        }

        /// <summary>
        /// Lists every receipt that satisfies all the joins, ordered by Id, through
        /// DataBaseHelper.EnumInfos.
        /// </summary>
        static public IEnumerable<ReceiptInfo> EnumInfos(SqliteConnection db)
        {
            string checkSQL = "SELECT " + ReceiptInfoSQL + " ORDER BY r.Id";
            return DataBaseHelper.EnumInfos<ReceiptInfo>(db, checkSQL, null);
        }

        #region Manage data
        /// <summary>
        /// Resets fields that belong only to receipts. It is used when the document is an invoice.
        /// A null property list clears every field handled here. Otherwise a field is cleared only
        /// when its name is in the list.
        /// </summary>
        static ReceiptInfo ClearReceiptOnlyData(ReceiptInfo receiptInfo, string[] properties)
        {
            // Each check turns the array into a list to search it; when properties is given, only
            // fields named in it are reset.
            if ((properties == null) || (properties.ToList().IndexOf("Tip") >= 0))
            {
                receiptInfo.Tip = 0;
            }

            if ((properties == null) || (properties.ToList().IndexOf("TaxCategory") >= 0))
            {
                receiptInfo.TaxCategory = 0;
            }

            if ((properties == null) || (properties.ToList().IndexOf("ExpenseType") >= 0))
            {
                receiptInfo.ExpenseType = ExpenseType.None;
            }

            return receiptInfo;
        }

        /// <summary>
        /// Clears invoice-only fields on a document that is not an invoice: the invoice number and
        /// terms with their Rects, the due date with its Rect, and Description. Null properties
        /// clear all four groups; otherwise only the listed names are cleared.
        /// </summary>
        static ReceiptInfo ClearInvoiceOnlyData(ReceiptInfo receiptInfo, string[] properties)
        {
            if ((properties == null) || (properties.ToList().IndexOf("InvoiceNo") >= 0))
            {
                receiptInfo.InvoiceNo = string.Empty;
                receiptInfo.InvoiceNoRect = null;
            }

            if ((properties == null) || (properties.ToList().IndexOf("Terms") >= 0))
            {
                receiptInfo.Terms = 0;
                receiptInfo.TermsRect = null;
            }

            if ((properties == null) || (properties.ToList().IndexOf("DueDate") >= 0))
            {
                receiptInfo.DueDate = null;
                receiptInfo.DueDateRect = null;
            }

            if ((properties == null) || (properties.ToList().IndexOf("Description") >= 0))
            {
                receiptInfo.Description = string.Empty;
            }
            return receiptInfo;
        }


        /// <summary>
        /// Changes the passed ReceiptInfo in place and returns it, so that what gets stored is
        /// consistent. A document of type None loses its invoice-only fields and an invoice loses
        /// its receipt-only ones; any other document type keeps both. The results of the clear
        /// helpers are not reassigned because those helpers modify the same object. properties
        /// limits each rule to the fields being written, and null applies every rule.
        /// </summary>
        static public ReceiptInfo NormalizeReceipt(ReceiptInfo receiptInfo, string[] properties)
        {
            if (receiptInfo.DocumentType == AccountingDocumentType.None)
            {
                ClearInvoiceOnlyData(receiptInfo, properties);
            }
            else if (receiptInfo.DocumentType == AccountingDocumentType.Invoice)
            {
                ClearReceiptOnlyData(receiptInfo, properties);
            }

            // The tax rule runs when the currency or any tax field is being written. For example,
            // updating only Tax_GST on a receipt whose currency is not Canadian still zeroes all
            // five breakdown amounts, clears their Rects and empties SalesTax.
            if ((properties == null) || (properties.ToList().IndexOf("Currency") >= 0) || (properties.ToList().IndexOf("Tax") >= 0) ||
                (properties.ToList().IndexOf("Tax_Other") >= 0) || (properties.ToList().IndexOf("Tax_HST") >= 0) ||
                (properties.ToList().IndexOf("Tax_GST") >= 0) || (properties.ToList().IndexOf("Tax_PST") >= 0) ||
                (properties.ToList().IndexOf("Tax_QST") >= 0) || (properties.ToList().IndexOf("SalesTax") >= 0))
            {
                // A receipt in Canadian currency keeps its whole breakdown untouched.
                if (receiptInfo.Currency != CurrencyTableManager.CanadianCurrency)
                {
                    receiptInfo.Tax_HST = 0;
                    receiptInfo.Tax_HSTRect = null;
                    receiptInfo.Tax_GST = 0;
                    receiptInfo.Tax_GSTRect = null;
                    receiptInfo.Tax_PST = 0;
                    receiptInfo.Tax_PSTRect = null;
                    receiptInfo.Tax_QST = 0;
                    receiptInfo.Tax_QSTRect = null;
                    receiptInfo.Tax_Other = 0;
                    receiptInfo.Tax_OtherRect = null;
                    receiptInfo.SalesTax = string.Empty;
                }
            }

            // A payment account and card details exclude each other. When PaymentAccount is being
            // written, or properties is null, a non-empty account wins and the card fields are
            // cleared. The card rule below is reached only when PaymentAccount is not in the list.
            // So with null properties and both filled in, the card data is the part that is
            // dropped.
            if ((properties == null) || (properties.ToList().IndexOf("PaymentAccount") >= 0))
            {
                // PaymentGroupに情報が保存されていたらCardTypeとCardNumberのデータはクリアする
                if (!string.IsNullOrEmpty(receiptInfo.PaymentAccount))
                {
                    receiptInfo.CardType = null;
                    receiptInfo.CardTypeRect = null;
                    receiptInfo.CardNumber = null;
                    receiptInfo.CardNumberRect = null;
                }
            }
            else if (((properties != null) && (properties.ToList().IndexOf("CardType") >= 0)) || ((properties != null) && (properties.ToList().IndexOf("CardNumber") >= 0)))
            {
                // CardTypeかCardNumberに情報が保存されていたらPaymentGroupのデータはクリアする
                if ((!string.IsNullOrEmpty(receiptInfo.CardType)) || (!string.IsNullOrEmpty(receiptInfo.CardNumber)))
                {
                    receiptInfo.PaymentAccount = null;
                }
            }

            return receiptInfo;
        }
        #endregion

        /// <summary>
        /// Inserts a new row and returns it as read back through the joins. It returns null when
        /// receiptInfo is null, when no column has a value, or when no inserted id is found. The
        /// object is normalised with null properties first, so every clearing rule applies.
        /// isLoadLastVendor decides whether the returned object gets the vendor's remembered
        /// category and description.
        /// </summary>
        static public ReceiptInfo AddReceipt(SqliteConnection db, ReceiptInfo receiptInfo, bool isLoadLastVendor)
        {
            if (receiptInfo == null)
            {
                return null;
            }

            receiptInfo = NormalizeReceipt(receiptInfo, null);

            string propertiesText = "";
            string valuesText = "";
            List<SqliteParameter> parameterArray = new List<SqliteParameter>();

            // Builds the column list and the matching parameter list together in
            // ColumnNames_Current order, so the two stay aligned position by position.
            foreach (string columnName in ColumnNames_Current)
            {
                // Id is never supplied; SQLite assigns the INTEGER PRIMARY KEY.
                if (columnName == "Id")
                    continue;

                object itemData = null;
                // Lookup-backed columns take the id that each table manager returns for the text
                // value; every other column reads the ReceiptInfo property of the same name.
                switch (columnName)
                {
                    case "VendorId":
                        // Telephone and URL ids are resolved together with the vendor text, not
                        // from their own value alone.
                        itemData = VendorTableManager.ValuesId(db, receiptInfo.Vendor, true);
                        break;
                    case "VendorTelId":
                        itemData = TelTableManager.ValuesId(db, receiptInfo.Vendor, receiptInfo.VendorTel, true);
                        break;
                    case "VendorURLId":
                        itemData = URLTableManager.ValuesId(db, receiptInfo.Vendor, receiptInfo.VendorURL, true);
                        break;
                    case "CategoryId":
                        itemData = CategoryTableManager.ValuesId(db, receiptInfo.Category, receiptInfo.SubCategory, true);
                        break;
                    case "CurrencyId":
                        itemData = CurrencyTableManager.ValuesId(db, receiptInfo.Currency, true);
                        break;
                    case "CardTypeId":
                        itemData = CardTypeTableManager.ValuesId(db, receiptInfo.CardType, true);
                        break;
                    case "CardNumberId":
                        itemData = CardNumberTableManager.ValuesId(db, receiptInfo.CardNumber, true);
                        break;
                    case "PaymentAccountId":
                        itemData = PaymentAccountTableManager.ValuesId(db, receiptInfo.PaymentAccount, true);
                        break;
                    case "PaymentMethodId":
                        itemData = PaymentMethodTableManager.ValuesId(db, receiptInfo.PaymentMethod, true);
                        break;
                    case "SalesTaxId":
                        itemData = SalesTaxTableManager.NamesId(db, receiptInfo.SalesTax, false);
                        break;
                    default:
                        try
                        {
                            // A column with no same-named ReceiptInfo property gives null through
                            // the ?. operator, just as a property holding null does; either way
                            // the column is left out below.
                            itemData = typeof(ReceiptInfo).GetProperty(columnName)?.GetValue(receiptInfo);
                        }
                        catch (Exception)
                        {
                            // A getter that throws is treated like a missing value, so that column
                            // is left out of the insert.
                            itemData = null;
                        }
                        break;
                }

                // Null values are skipped rather than bound, so SQLite applies the column's
                // DEFAULT. CreatedDate and ModifiedDate have no default and are NOT NULL, so if
                // either is null here the insert fails.
                if (itemData != null)
                {
                    if (!string.IsNullOrEmpty(propertiesText))
                    {
                        propertiesText += ", ";
                        valuesText += ", ";
                    }

                    propertiesText += columnName;
                    string paramName = "@" + columnName;
                    valuesText += paramName;
                    // DBRect values are bound as the text from DataBaseString, to match the TEXT
                    // Rect columns; all other values are bound directly.
                    if (itemData.GetType() == typeof(DBRect))
                    {
                        parameterArray.Add(new SqliteParameter(paramName, ((DBRect)itemData).DataBaseString()));
                    }
                    else
                    {
                        parameterArray.Add(new SqliteParameter(paramName, itemData));
                    }
                }
            }

            // No column collected a value, so no statement is run.
            if (string.IsNullOrEmpty(propertiesText))
            {
                return null;
            }

            // Only the table name and names taken from ColumnNames_Current are formatted into the
            // SQL; every value travels as a parameter.
            var checkSQL = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", TableName, propertiesText, valuesText);
            DataBaseHelper.ExecuteNonQuery(db, checkSQL, parameterArray.ToArray(), null);

            // Reads back the id of the row just inserted. An Id of 0 counts as failure and yields
            // null.
            var itemInfo = DataBaseHelper.InsertedItem<IdInfo>(db, TableName, "Id");
            if ((itemInfo != null) && (itemInfo.Id != 0))
            {
                if (isLoadLastVendor == true)
                {
                    return ReceiptInfoAtIdWithLastVendorSet(db, itemInfo.Id);
                }
                else
                {
                    return ReceiptInfoAtId(db, itemInfo.Id);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the listed properties of an existing row, or every ReceiptInfo property when
        /// properties is null, and returns whether an UPDATE was issued. A null object or an Id of
        /// 0 returns false before anything is touched. The keys are property names, not column
        /// names: Vendor maps to VendorId, Category and SubCategory share CategoryId, and plain
        /// properties map to the column of the same name.
        /// </summary>
        static public bool UpdateReceiptInfo(SqliteConnection db, ReceiptInfo receiptInfo, string[] properties, bool isUpdateLastVendor)
        {
            if ((receiptInfo == null) || (receiptInfo.Id == 0))
            {
                return false;
            }
            // Normalised with the same property list, so the clearing rules only touch fields that
            // are about to be written.
            receiptInfo = NormalizeReceipt(receiptInfo, properties);
            string propertyText = "";
            List<SqliteParameter> paramList = new List<SqliteParameter>();

            // Category and SubCategory resolve together to one CategoryId; this flag makes sure
            // that column is added only once, even when both are listed.
            bool isCategoryUpdate = false;
            // vendorId and categoryId keep the resolved ids for the last-vendor update after the
            // loop; each stays 0 when its property is not listed.
            long vendorId = 0;
            long categoryId = 0;

            if (properties == null)
            {
                // Takes the name of each public property of the object's runtime type, so a null
                // list means every property is considered.
                properties = receiptInfo.GetType().GetProperties().Select(x => x.Name).ToArray();
            }

            foreach (string key in properties)
            {
                if (key == "Id")
                    continue;

                object valueObj = null;
                string columnName = null;

                switch (key)
                {
                    case "Vendor":
                        columnName = "VendorId";
                        vendorId = VendorTableManager.ValuesId(db, receiptInfo.Vendor, true);
                        valueObj = vendorId;
                        break;
                    case "VendorTel":
                        columnName = "VendorTelId";
                        valueObj = TelTableManager.ValuesId(db, receiptInfo.Vendor, receiptInfo.VendorTel, true);
                        break;
                    case "VendorURL":
                        columnName = "VendorURLId";
                        valueObj = URLTableManager.ValuesId(db, receiptInfo.Vendor, receiptInfo.VendorURL, true);
                        break;
                    case "Category":
                    case "SubCategory":
                        // The second of Category and SubCategory is skipped. Here continue moves
                        // on to the next key, not just out of the switch.
                        if (isCategoryUpdate == true)
                            continue;
                        columnName = "CategoryId";
                        categoryId = CategoryTableManager.ValuesId(db, receiptInfo.Category, receiptInfo.SubCategory, true);
                        isCategoryUpdate = true;
                        valueObj = categoryId;
                        break;
                    case "Currency":
                        columnName = "CurrencyId";
                        valueObj = CurrencyTableManager.ValuesId(db, receiptInfo.Currency, true);
                        break;
                    case "CardType":
                        columnName = "CardTypeId";
                        valueObj = CardTypeTableManager.ValuesId(db, receiptInfo.CardType, true);
                        break;
                    case "CardNumber":
                        columnName = "CardNumberId";
                        valueObj = CardNumberTableManager.ValuesId(db, receiptInfo.CardNumber, true);
                        break;
                    case "PaymentAccount":
                        columnName = "PaymentAccountId";
                        valueObj = PaymentAccountTableManager.ValuesId(db, receiptInfo.PaymentAccount, true);
                        break;
                    case "PaymentMethod":
                        columnName = "PaymentMethodId";
                        valueObj = PaymentMethodTableManager.ValuesId(db, receiptInfo.PaymentMethod, true);
                        break;
                    case "SalesTax":
                        columnName = "SalesTaxId";
                        valueObj = SalesTaxTableManager.NamesId(db, receiptInfo.SalesTax, false);
                        break;
                    default:
                        try
                        {
                            columnName = key;
                            // The same-named property is read by reflection; a missing property
                            // gives null, which is then handled like a null value.
                            valueObj = typeof(ReceiptInfo).GetProperty(key)?.GetValue(receiptInfo);
                        }
                        catch (Exception)
                        {
                            // A getter that throws makes the loop skip this key entirely.
                            continue;
                        }
                        break;
                }

                // Each non-null value adds a "Column=@Column" pair to the SET list and binds its
                // parameter, with DBRect values bound as their DataBaseString text.
                if (valueObj != null)
                {
                    if (!string.IsNullOrEmpty(propertyText))
                    {
                        propertyText += ", ";
                    }
                    string paramName = "@" + columnName;
                    propertyText += (columnName + "=" + paramName);
                    if (valueObj.GetType() == typeof(DBRect))
                    {
                        paramList.Add(new SqliteParameter(paramName, ((DBRect)valueObj).DataBaseString()));
                    }
                    else
                    {
                        paramList.Add(new SqliteParameter(paramName, valueObj));
                    }
                }
                else if (ColumnNames_Current.Where(a => a == key).Select(a => a).Any())
                {
                    // Nullを許さない項目
                    if (!NullRefuseColumnNames.Where(a => a == key).Select(a => a).Any())
                    {
                        if (!string.IsNullOrEmpty(propertyText))
                        {
                            propertyText += ", ";
                        }
                        // A null value for a real column is written as a literal NULL, which
                        // clears it; for example, a null DueDate adds "DueDate= NULL". A null for
                        // a name that is not a column, or for CreatedDate or ModifiedDate, adds
                        // nothing.
                        propertyText += (columnName + "= NULL");
                    }
                }
            }

            // No column to set, so the method returns false without touching either the database
            // or the last-vendor table.
            if (string.IsNullOrEmpty(propertyText))
            {
                return false;
            }

            var checkSQL = string.Format("UPDATE {0} SET {1} WHERE Id = @Id", TableName, propertyText);
            // @Id is added last and matched by name, so its place among the parameters does not
            // matter.
            paramList.Add(new SqliteParameter("@Id", receiptInfo.Id));
            DataBaseHelper.ExecuteNonQuery(db, checkSQL, paramList.ToArray(), null);

            // 最終登録情報テーブル更新
            if ((isUpdateLastVendor == true) && (vendorId != 0))
            {
                // Reached only when Vendor was among the written properties. categoryId is still 0
                // here if neither Category nor SubCategory was listed, and Description is whatever
                // the object holds after normalisation.
                LastVendorSetTableManager.UpdateData(db, vendorId, categoryId, receiptInfo.Description);
            }

            return true;
        }

        /// <summary>
        /// Deletes one row by id outside any transaction; an unknown id deletes nothing.
        /// </summary>
        static public void DeleteAtId(SqliteConnection db, long id)
        {
            var checkSQL = string.Format("DELETE FROM {0} WHERE Id = @Id", TableName);
            SqliteParameter[] parameters = new SqliteParameter[1] { new SqliteParameter("@Id", id) };
            DataBaseHelper.ExecuteNonQuery(db, checkSQL, parameters, null);
        }

        /// <summary>
        /// Deletes every id inside one transaction so the batch is kept or dropped as a whole: if a
        /// delete throws, Commit is never reached and disposing the transaction rolls back the
        /// earlier deletes. An empty list just commits an empty transaction.
        /// </summary>
        static public void DeleteAtIds(SqliteConnection db, List<long> ids)
        {
            using (SqliteTransaction transaction = db.BeginTransaction())
            {
                foreach (long id in ids)
                {
                    var checkSQL = string.Format("DELETE FROM {0} WHERE Id = @Id", TableName);
                    SqliteParameter[] parameters = new SqliteParameter[1] { new SqliteParameter("@Id", id) };
                    DataBaseHelper.ExecuteNonQuery(db, checkSQL, parameters, transaction);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Counts the receipts that point to the vendor's id. A null vendor, or an Id of 0 or less,
        /// returns 0 without querying.
        /// </summary>
        static public int ReferenceCount(SqliteConnection db, VendorInfo vendorInfo)
        {
            if (vendorInfo != null && vendorInfo.Id > 0)
            {
                const string columnName = "COUNT(VendorId)";
                var checkSQL = string.Format("SELECT {0} FROM {1} WHERE VendorId = @VendorId", columnName, TableName);
                SqliteParameter[] parameters = new SqliteParameter[1] { new SqliteParameter("@VendorId", vendorInfo.Id) };
                // COUNT yields one row, so the loop returns on its first pass. The value is read
                // from the dictionary under the expression's own text as the key and converted
                // with the invariant culture. The 0 after the loop is reached only if no row comes
                // back.
                foreach (var dic in DataBaseHelper.EnumInfos<Dictionary<string, object>>(db, checkSQL, parameters))
                {
                    return DataBaseHelper.KeyValue(dic, columnName, x => x.ToInt32(CultureInfo.InvariantCulture));
                }
            }
            return 0;
        }
    }
}
