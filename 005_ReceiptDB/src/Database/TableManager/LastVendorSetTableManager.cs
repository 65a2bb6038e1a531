/*
 * Records, for each vendor, the category ID and description most recently written, in the
 * LastVendorSet table keyed by VendorId. Table setup creates the table and a placeholder row for
 * VendorId 0. UpdateTable adds the table only when upgrading a database older than version 3.
 * UpdateData upserts by first counting rows for the vendor and then choosing UPDATE or INSERT.
 * EnumInfos and GetInfo read rows back joined with Vendor and a two-level Category lookup, so
 * callers get names rather than IDs.
 */
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using ReceiptDB.Helper;
using ReceiptDB.Model;

namespace ReceiptDB.Database.TableManager
{
    internal sealed class LastVendorSetTableManager : ITableInitializer
    {
        // 表名称
        public static string TableName => "LastVendorSet";

        // 各字段
        //  VendorId: 业务场所ID（主键）
        //  CategoryId:  种类ID
        //  Description： 备注
        public static string CreateTableSQL => "CREATE TABLE {0} (VendorId INT PRIMARY KEY, CategoryId INTEGER, " +
                                                                 "Description TEXT )";

        /// <summary>
        /// string.Format fills {0} with TableName. The placeholder row uses VendorId 0, which
        /// UpdateData never writes because it ignores IDs that are not above zero.
        /// </summary>
        public static string PresetDataSQL => "INSERT INTO {0} ( VendorId, CategoryId, Description ) " +
                                              "VALUES ( 0, 0, NULL )";

        /// <summary>
        /// CreateTableSQL is a template, so the name must be substituted before execution.
        /// </summary>
        public void CreateTable(SqliteConnection db, SqliteTransaction transaction)
        {
            // 新規テーブル作成
            string SQLText = string.Format(CreateTableSQL, TableName);
            DataBaseHelper.ExecuteNonQuery(db, SQLText, null, transaction);
        }

        public void InsertPresetData(SqliteConnection db, SqliteTransaction transaction)
        {
            // 元々値を存在しない
            string SQLText = string.Format(PresetDataSQL, TableName);
            DataBaseHelper.ExecuteNonQuery(db, SQLText, null, transaction);
        }

        /// <summary>
        /// updateVersion is unused; only the starting version decides whether the table is created.
        /// </summary>
        public bool UpdateTable(SqliteConnection db, int nowVersion, int updateVersion, SqliteTransaction transaction)
        {
            // ret starts true, so databases at version 3 or later pass through unchanged.
            bool ret = true;

            if (ret && nowVersion < 3)
            {
                // バージョン３より前の場合
                //    新規テーブルを作成します。
                try
                {
                    // Creation and preset insertion run in the caller's transaction. Any exception
                    // from either is swallowed and turned into false, so the caller learns of the
                    // failure only through the return value.
                    CreateTable(db, transaction);
                    InsertPresetData(db, transaction);

                    ret = true;
                }
                catch
                {
                    ret = false;
                }
            }

            return ret;
        }

        public static void UpdateData(SqliteConnection db, long vendorId, long categoryId, string description)
        {
            // Vendor IDs of zero or less do nothing, so the placeholder row for ID 0 is never
            // overwritten here.
            if (0 < vendorId)
            {
                long result = 0;

                // 既存値存在確認
                string SQLText = string.Format("SELECT COUNT(*) FROM {0} WHERE VendorId = @VendorId", TableName);
                using (var command = db.CreateCommand())
                {
                    command.CommandText = SQLText;
                    command.Parameters.Add(new SqliteParameter("@VendorId", vendorId));

                    // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long. Because
                    // VendorId is the primary key, the count is 0 or 1.
                    result = (long)command.ExecuteScalar();
                }

                if (result != -1)
                {
                    // When a row exists, its category and description are overwritten in place.
                    // For example, vendor 5 stored with category 2 and then updated with category
                    // 7 still has a single row, now holding 7.
                    if (1 <= result)
                    {
                        // 既存値ありの場合 -> 更新
                        SQLText = string.Format("UPDATE {0} SET CategoryId = @CategoryId, Description = @Description " +
                                                 "WHERE VendorId = @VendorId", TableName);
                        // A null description is stored as an empty string here and in the insert
                        // branch.
                        SqliteParameter[] asParameter = new SqliteParameter[]
                        {
                            new SqliteParameter("@CategoryId", categoryId),
                            new SqliteParameter("@Description", description != null ? description : string.Empty),
                            new SqliteParameter("@VendorId", vendorId),
                        };

                        DataBaseHelper.ExecuteNonQuery(db, SQLText, asParameter);
                    }
                    else
                    {
                        // 既存値なしの場合 -> 新規作成
                        SQLText = string.Format("INSERT INTO {0} ( VendorId, CategoryId, Description ) " +
                                                 "VALUES ( @VendorId, @CategoryId, @Description )", TableName);
                        // With no row yet, a new one is inserted. Both branches run as standalone
                        // statements outside any transaction.
                        SqliteParameter[] parwameter = new SqliteParameter[]
                        {
                            new SqliteParameter("@VendorId", vendorId),
                            new SqliteParameter("@CategoryId", categoryId),
                            new SqliteParameter("@Description", description != null ? description : string.Empty),
                        };

                        DataBaseHelper.ExecuteNonQuery(db, SQLText, parwameter);
                    }
                }
            }
        }

        public static IEnumerable<LastVendorSet> EnumInfos(SqliteConnection db)
        {
            // The subquery pairs each top-level category (ParentId 0, Id not 0) with its child
            // categories, giving one row per child. lv.CategoryId is matched to the child's Id.
            // For example, with Category rows {1, "Food", parent 0} and {5, "Snacks", parent 1}, a
            // stored CategoryId of 5 yields Category "Food" and SubCategory "Snacks". The LEFT
            // JOIN keeps a vendor whose CategoryId matches no child, with null names. The INNER
            // JOIN drops rows whose VendorId has no Vendor entry.
            string SQLText = $"SELECT v.Value AS Vendor, cg.Category AS Category, cg.SubCategory AS SubCategory, lv.Description " +
                             $"FROM {TableName} AS lv " +
                             $"INNER JOIN Vendor AS v ON lv.VendorId = v.Id " +
                             $"LEFT JOIN (SELECT c1.Value AS Category, c1.Id AS CategoryId, c2.Value AS SubCategory, c2.Id AS SubCategoryId " +
                                        "FROM Category AS c1 LEFT JOIN Category AS c2 ON c1.Id = c2.ParentId AND c1.Id != 0 WHERE c1.ParentId == 0) AS cg " +
                             "ON cg.SubCategoryId == lv.CategoryId " +
                             "ORDER BY LOWER(VendorId) ";

            return DataBaseHelper.EnumInfos<LastVendorSet>(db, SQLText);
        }

        public static LastVendorSet GetInfo(SqliteConnection db, string vendor)
        {
            // The name is resolved through VendorTableManager.ValuesInfo. An unknown vendor
            // returns null without querying this table.
            var vi = VendorTableManager.ValuesInfo(db, vendor);
            if (vi != null)
            {
                // This is the same join as EnumInfos, restricted to the resolved vendor's Id.
                // Since VendorId is the primary key, at most one stored row qualifies.
                string SQLText = $"SELECT v.Value AS Vendor, cg.Category AS Category, cg.SubCategory AS SubCategory, lv.Description " +
                                 $"FROM {TableName} AS lv " +
                                 $"INNER JOIN Vendor AS v ON lv.VendorId = v.Id " +
                                 $"LEFT JOIN (SELECT c1.Value AS Category, c1.Id AS CategoryId, c2.Value AS SubCategory, c2.Id AS SubCategoryId " +
                                            "FROM Category AS c1 LEFT JOIN Category AS c2 ON c1.Id = c2.ParentId AND c1.Id != 0 WHERE c1.ParentId == 0) AS cg " +
                                 "ON cg.SubCategoryId == lv.CategoryId WHERE VendorId = @VendorId";
                SqliteParameter[] asParameter = new SqliteParameter[]
                    {
                    new SqliteParameter("@VendorId", vi.Id),
                    };


                return DataBaseHelper.GetInfos<LastVendorSet>(db, SQLText, asParameter);
            }
            return null;
        }
    }
}
