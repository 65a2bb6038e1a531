/*
 * Manages the lifecycle of the receipt database file and the connection this object owns.
 * InitializeDataBase uses file existence and the stored version to decide whether to create a
 * fresh database, accept the file, migrate it table by table, or delete and recreate it. It asks
 * the caller's delegate before changing an existing file. Create and migrate run every table
 * manager in one fixed order inside one transaction. Each step opens its own short-lived
 * ReceiptDataBase in a using block, which closes the connection when the step ends.
 */
using Microsoft.Data.Sqlite;
using ReceiptDB.Database.TableManager;
using ReceiptDB.Helper;
using ReceiptDB.Model;
using System;
using System.IO;

namespace ReceiptDB
{
    public partial class ReceiptDataBase : IDisposable
    {
        /// <summary>
        /// Called with the detected error. Returning true lets InitializeDataBase migrate or
        /// recreate the file; returning false leaves it untouched.
        /// </summary>
        public delegate bool AskIsContinueInitializeWithError(InitizaliseError err);
        public enum InitizaliseError
        {
            NoError = 0,
            Exist_NewVersion,
            Exist_OldVersion,
            UnknownError,
            // Names the receipt manager (007) uses for the same errors.
            UnmatchVersion = Exist_OldVersion,
            /// <summary>
            /// These share values with the members above, so NoExistVersion compares equal to
            /// Exist_NewVersion and ValidateBox to UnknownError.
            /// </summary>
            NoExistVersion = Exist_NewVersion,
            ValidateBox = UnknownError,
        }

        /// <summary>
        /// Written into new databases and compared against the stored version; raising it makes
        /// existing files report Exist_OldVersion and go through UpdateTable.
        /// </summary>
        public static int CurrentDBVersion { get { return 5; } }
        public static bool InitializeDataBase(string path, AskIsContinueInitializeWithError askIsContinueDelegate = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            // A missing file is created without asking the delegate.
            if (!System.IO.File.Exists(path))
            {
                return CreateNewDataBase(path);
            }
            var err = CheckDataBaseVersion(path);
            if (err == InitizaliseError.NoError)
            {
                return true;
            }
            // Without a delegate, or when the delegate returns false, a mismatched file is left as
            // it is and false is returned.
            if (askIsContinueDelegate != null && askIsContinueDelegate(err))
            {
                switch (err)
                {
                case ReceiptDataBase.InitizaliseError.Exist_OldVersion:
                    return UpdateDataBase(path);
                case ReceiptDataBase.InitizaliseError.Exist_NewVersion:
                    // A newer or unreadable database is not migrated: ReCreateDataBase deletes the
                    // whole containing directory and starts over.
                    return ReCreateDataBase(path);
                case ReceiptDataBase.InitizaliseError.UnknownError:
                default:
                    return ReCreateDataBase(path);
                }
            }
            return false;
        }

        private static bool CreateNewDataBase(string path)
        {
            try
            {
                // A path with no directory part gives an empty string here, and CreateDirectory
                // then throws, which the catch turns into false.
                string dicPath = System.IO.Path.GetDirectoryName(path);
                if (!System.IO.Directory.Exists(dicPath))
                {
                    System.IO.Directory.CreateDirectory(dicPath);
                }
                using (var con = new ReceiptDataBase(path))
                {
                    var c = con.Connection;
                    if (c == null)
                    {
                        return false;
                    }
                    // Called before the transaction begins, so this write is not part of it.
                    con.SetVersion(CurrentDBVersion);
                    using (var transaction = c.BeginTransaction())
                    {
                        ITableInitializer[] tables = new ITableInitializer[] {
                            new VendorTableManager(),
                            new CurrencyTableManager(),
                            new CardTypeTableManager(),
                            new CardNumberTableManager(),
                            new CategoryTableManager(),
                            new SalesTaxTableManager(),
                            new ReceiptTableManager(),
                            new ImageTableManager(),
                            new TelTableManager(),
                            new URLTableManager(),
                            new PaymentAccountTableManager(),
                            new PaymentMethodTableManager(),
                            new LastVendorSetTableManager(),
                        };
                        // Each table is created and then filled with its presets before the next
                        // one starts. Any exception skips Commit, and the transaction is rolled
                        // back when it is disposed.
                        foreach (var table in tables)
                        {
                            table.CreateTable(c, transaction);
                            table.InsertPresetData(c, transaction);
                        }
                        transaction.Commit();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static InitizaliseError CheckDataBaseVersion(string path)
        {
            try
            {
                using (var db = new ReceiptDataBase(path))
                {
                    var v = db.Version;
                    if (!v.HasValue)
                    {
                        return InitizaliseError.UnknownError;
                    }
                    // Example: a stored 3 gives diff 2 and Exist_OldVersion, a stored 6 gives -1
                    // and Exist_NewVersion, and a stored 5 gives NoError.
                    int diff = CurrentDBVersion - v.Value;
                    if (diff < 0)
                    {
                        return InitizaliseError.Exist_NewVersion;
                    }
                    else if (diff > 0)
                    {
                        return InitizaliseError.Exist_OldVersion;
                    }
                    return InitizaliseError.NoError;
                }
            }
            catch
            {
                // Failures to open the file land here and, like a missing version, report
                // UnknownError.
                return InitizaliseError.UnknownError;
            }
        }
        private static bool UpdateDataBase(string path)
        {
            try
            {
                using (var db = new ReceiptDataBase(path))
                {
                    var v = db.Version;
                    if (!v.HasValue)
                    {
                        return false;
                    }
                    var c = db.Connection;
                    if (c == null)
                    {
                        return false;
                    }
                    bool isSuccessed = true;
                    using (var transaction = c.BeginTransaction())
                    {
                        ITableInitializer[] tables = new ITableInitializer[] {
                            new VendorTableManager(),
                            new CurrencyTableManager(),
                            new CardTypeTableManager(),
                            new CardNumberTableManager(),
                            new CategoryTableManager(),
                            new SalesTaxTableManager(),
                            new ReceiptTableManager(),
                            new ImageTableManager(),
                            new TelTableManager(),
                            new URLTableManager(),
                            new PaymentAccountTableManager(),
                            new PaymentMethodTableManager(),
                            new LastVendorSetTableManager(),
                        };
                        foreach (var table in tables)
                        {
                            // Each manager migrates its own table from the stored version to
                            // CurrentDBVersion. The first false stops the loop and rolls back
                            // every table's changes.
                            if (!table.UpdateTable(c, v.Value, CurrentDBVersion, transaction))
                            {
                                isSuccessed = false;
                                break;
                            }
                        }
                        if (isSuccessed)
                        {
                            transaction.Commit();
                            // The new version is stored only after a successful commit, so a
                            // failed migration keeps reporting Exist_OldVersion.
                            db.SetVersion(CurrentDBVersion);
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                    return isSuccessed;
                }
            }
            catch
            {
                return false;
            }
        }
        public static bool ReCreateDataBase(string path)
        {
            try
            {
                // Deletes the entire directory holding the file, recursively, not only the
                // database file. If that fails, nothing is created and false is returned.
                System.IO.Directory.Delete(System.IO.Path.GetDirectoryName(path), true);
            }
            catch (Exception)
            {
                return false;
            }
            return CreateNewDataBase(path);
        }

        #region "IDisposable Support"
        private bool disposedValue = false;
        /// <summary>
        /// Only the disposing path closes and releases the connection; disposedValue turns repeated
        /// calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Close();
                    Connection?.Dispose();
                    // With Connection set to null, IsOpen, Open and Version treat the object as
                    // having no connection from then on.
                    Connection = null;
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region "DB File Access"
        public SqliteConnection Connection
        {
            get
            {
                return _con;
            }
            private set
            {
                if (_con == value)
                {
                    return;
                }
                _con = value;
            }
        }
        private SqliteConnection _con;
        public int? Version
        {
            get
            {
                // Null when there is no connection; otherwise whatever the GetVersion extension
                // reads from the connection.
                return Connection?.GetVersion();
            }
        }
        private bool SetVersion(int version)
        {
            // Returns false when there is no connection.
            return Connection != null ? Connection.SetVersion(version) : false;
        }
        #endregion
    }
}
