/*
 * Keeps the URL table of values tied to a vendor through VendorId. It builds the schema and an Id
 * 0 preset row, lists one vendor's entries, and finds, adds or re-shows an entry given the vendor
 * text and the value text. ValuesId looks the entry up with ValuesInfo, which joins URL to the
 * Vendor table on both texts. A miss goes to InsertValue, which first gets or creates the vendor
 * through VendorTableManager.ValuesId and then inserts the row. An Id of 0 signals "no entry" and
 * is also the preset row's key. UpdateTable leaves every version unchanged.
 */
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using System.Collections;
using ReceiptDB.Model;
using ReceiptDB.Helper;

namespace ReceiptDB.Database.TableManager
{
    /// <summary>
    /// sqlite URL TABLE管理クラス
    /// </summary>
    internal sealed class URLTableManager : ITableInitializer
    {
        /// <summary>
        /// テーブル名称
        /// </summary>
        public static string TableName
        {
            get { return "URL"; }
        }

        /// <summary>
        /// TABLE作成SQL
        /// </summary>
        public static string CreateTableSQL
        {
            get 
            { 
                // Value has no UNIQUE constraint, so one address can be stored under several
                // vendors. VendorId defaults to 0, the Vendor preset's Id, and no foreign key is
                // declared.
                return string.Format("CREATE TABLE {0} (Id INTEGER PRIMARY KEY, VendorId INTEGER DEFAULT 0, Value TEXT, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1 )", TableName); 
            }
        }

        public static string PresetDataSQL
        {
            get
            {
                // Id 0 and VendorId 0 tie this preset row to the Vendor table's Id 0 preset. Later
                // inserts get Ids from 1 up, because SQLite uses the largest rowid plus one.
                return string.Format("INSERT INTO {0} ( Id, VendorId, IsPreset, Value ) VALUES ( 0, 0, 1, NULL )", TableName);
            }
        }

        public void CreateTable(SqliteConnection db, SqliteTransaction transaction)
        {
            // There is no IF NOT EXISTS, so running this where the table already exists fails.
            DataBaseHelper.ExecuteNonQuery(db, URLTableManager.CreateTableSQL, null, transaction);
        }

        public void InsertPresetData(SqliteConnection db, SqliteTransaction transaction)
        {
            // プリセットデータを挿入
            DataBaseHelper.ExecuteNonQuery(db, URLTableManager.PresetDataSQL, null, transaction);

            return;
        }

        /// <summary>
        /// TABLEを更新する
        /// </summary>
        /// <param name="db">データベース</param>
        /// <param name="nowVersion">現在のバージョン番号</param>
        /// <param name="updateVersion">更新後のバージョン番号</param>
        /// <param name="transaction">トランザクション</param>
        /// <returns></returns>
        public bool UpdateTable(SqliteConnection db, int nowVersion, int updateVersion, SqliteTransaction transaction)
        {
            // Reports success for every version pair and runs no SQL.
            bool result = true;

            // テーブルを更新

            // Ver1.0 -> Ver1.1は更新なし

            return result;
        }

        /// <summary>
        /// テーブル内を全件取得して返す
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vendorId"></param>
        /// <param name="isVisbleOnly"></param>
        /// <returns></returns>
        public static IEnumerable<VendorExtensionInfo> EnumInfos(SqliteConnection db, long vendorId, bool isVisbleOnly)
        {
            string sql = string.Empty;
            // There is no ORDER BY, so the order is whatever SQLite yields. vendorId 0 selects the
            // preset row, which is visible by default. The text '1' compares equal to integer 1
            // because of the column's integer affinity.
            if (isVisbleOnly == true)
            {
                // IsVisible = 1 を返す
                sql = string.Format("SELECT * FROM {0} WHERE VendorId = @VendorId AND IsVisible = '1'", TableName);
            }
            else
            {
                // 全件返す
                sql = string.Format("SELECT * FROM {0} WHERE VendorId = @VendorId", TableName);
            }
            var parameters = new[]
            {
                new SqliteParameter( "@VendorId", vendorId ),
            };

            return DataBaseHelper.EnumInfos<VendorExtensionInfo>(db, sql, parameters);
        }

        /// <summary>
        /// vendor, valueよりアイテムを取得する
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vendor"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static VendorExtensionInfo ValuesInfo(SqliteConnection db, string vendor, string value)
        {
            // A null or empty vendor or value gives null without a query.
            if (string.IsNullOrEmpty(vendor) == true || string.IsNullOrEmpty(value) == true)
            {
                return null;
            }

            // The vendor is matched by its Value text, and v.Id is aliased as VendorId so the row
            // maps onto VendorExtensionInfo like a plain select from URL would. A row whose vendor
            // row is missing cannot be found. Matching is case-sensitive, so "Example.com" and
            // "example.com" are different entries, and visibility of either row is not checked.
            string sql = string.Format("SELECT m.Id,v.Id AS VendorId, m.Value,m.IsPreset,m.IsVisible FROM {0} AS m INNER JOIN {1} AS v ON v.Id = m.VendorId WHERE v.Value = @Vendor AND m.Value = @Value"
                , TableName
                , VendorTableManager.TableName);
            var parameters = new[]
            {
                new SqliteParameter( "@Value", value ),
                new SqliteParameter( "@Vendor", vendor ),
            };

            return DataBaseHelper.GetInfos<VendorExtensionInfo>(db, sql, parameters);
        }

        /// <summary>
        /// 新規値を挿入し、挿入したアイテムを返す
        /// </summary>
        /// <remarks>
        /// 挿入に失敗したらnullを返す。
        /// </remarks>
        /// <param name="db"></param>
        /// <param name="tablename"></param>
        /// <param name="vendor"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static VendorExtensionInfo InsertValue(SqliteConnection db, string tablename, string vendor, string value)
        {
            // tablename goes straight into the SQL text, so an empty one is refused together with
            // an empty vendor or value.
            if (string.IsNullOrEmpty(tablename) == true || string.IsNullOrEmpty(vendor) == true || string.IsNullOrEmpty(value) == true)
            {
                // 不正な引数
                return null;
            }

            // With true, VendorTableManager.ValuesId creates the vendor if absent or re-shows it
            // if hidden. That change stays even if the insert that follows fails. A result of 0
            // means the vendor could not be resolved.
            long vendorId = VendorTableManager.ValuesId(db, vendor, true);
            if (vendorId == 0)
            {
                // 業者の作成に失敗した
                return null;
            }

            string insertSql = string.Format("INSERT INTO {0} (VendorId, Value) VALUES ( @VendorId, @Value )", tablename);
            var insertSqlParams = new[]
            {
                new SqliteParameter("@VendorId", vendorId),
                new SqliteParameter("@Value", value)
            };

            // A count other than 1 returns null, and ValuesId reports that as 0.
            int result = DataBaseHelper.ExecuteNonQuery(db, insertSql, insertSqlParams);

            // 正常に挿入できてなかったらnullを返す
            if (result != 1)
            {
                return null;
            }

            // 挿入したアイテムを返す
            return DataBaseHelper.InsertedItem<VendorExtensionInfo>(db, tablename, "*");
        }

        /// <summary>
        /// 表示状態を更新する
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="isVisible"></param>
        /// <returns></returns>
        public static int UpdateVisible(SqliteConnection db, long id, bool isVisible)
        {
            int result = 0;
            // An Id of 0 or less returns 0 without a query, which protects the preset row.
            // isVisible is bound as integer 1 or 0.
            if (id > 0)
            {
                string sql = string.Format("UPDATE {0} SET IsVisible = @IsVisible WHERE Id = @Id", TableName);
                var parameters = new[]
                {
                    new SqliteParameter("@IsVisible", isVisible),
                    new SqliteParameter("@Id", id),
                };

                result = DataBaseHelper.ExecuteNonQuery(db, sql, parameters);
            }

            return result;
        }

        /// <summary>
        /// vendorとvalueからIDを取得する
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vendor"></param>
        /// <param name="value"></param>
        /// <param name="isCreateIfNotExist"></param>
        /// <returns></returns>
        public static long ValuesId(SqliteConnection db, string vendor, string value, bool isCreateIfNotExist)
        {
            // An empty vendor or value returns 0 before any lookup.
            if (string.IsNullOrEmpty(vendor) == true || string.IsNullOrEmpty(value) == true)
            {
                // 与えられた値が不正
                return 0;
            }

            // 検索
            VendorExtensionInfo info = ValuesInfo(db, vendor, value);


            // With the flag true, a miss is inserted and the new Id returned, or 0 if the insert
            // fails. A hidden match is set visible and its Id returned; its vendor's visibility is
            // left as it is. A visible match reaches the final return. With the flag false, a
            // match's Id is returned whether hidden or not, and a miss gives 0.
            if (isCreateIfNotExist == true)
            {
                if (info == null)
                {
                    // 見つからないので作成
                    info = InsertValue(db, TableName, vendor, value);
                    if (info == null)
                    {
                        return 0;
                    }
                }
                else
                {
                    if (info.IsVisible == false)
                    {
                        UpdateVisible(db, info.Id, true);
                        return info.Id;
                    }
                }
            }


            return info?.Id ?? 0;
        }
    }

}
