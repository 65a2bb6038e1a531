/*
 * Keeps the Vendor table, where each row holds one unique vendor text. It builds the schema and an
 * Id 0 preset row, lists vendors in an order that ignores ASCII case, and finds, adds or re-shows
 * a vendor by its text. ValuesId is what TelTableManager and URLTableManager call with
 * isCreateIfNotExist true before inserting, so the Id it returns becomes their VendorId. Lookups
 * go through ValuesInfo, and a missing vendor is created through DataBaseHelper.InsertValue. An Id
 * of 0 stands for "none" and is also the preset row's key.
 */
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using System.Collections;
using ReceiptDB.Model;
using ReceiptDB.Helper;

namespace ReceiptDB.Database.TableManager
{
    /// <summary>
    /// sqlite ベンダーTABLE管理クラス
    /// </summary>
    internal sealed class VendorTableManager : ITableInitializer
    {
        /// <summary>
        /// テーブル名称
        /// </summary>
        public static string TableName
        {
            get { return "Vendor"; }
        }

        /// <summary>
        /// テーブル作成SQL
        /// </summary>
        public static string CreateTableSQL
        {
            get 
            {
                // Value is UNIQUE, so each exact text has one row, and Tel and URL rows point at
                // Id through their VendorId column.
                return string.Format("CREATE TABLE {0} (Id INTEGER PRIMARY KEY, Value TEXT UNIQUE, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1 )", TableName); 
            }
        }

        public static string PresetDataSQL
        {
            get
            {
                // The preset row at Id 0 has a NULL Value, which does not clash with UNIQUE. The
                // Tel and URL presets use VendorId 0 to point at it, and vendors added later get
                // Ids from 1 up.
                return string.Format("INSERT INTO {0} ( Id, IsPreset, Value ) VALUES ( 0, 1, NULL )", TableName);
            }
        }

        public void CreateTable(SqliteConnection db, SqliteTransaction transaction)
        {
            // There is no IF NOT EXISTS, so this fails where the table already exists.
            DataBaseHelper.ExecuteNonQuery(db, VendorTableManager.CreateTableSQL, null, transaction);
        }

        public void InsertPresetData(SqliteConnection db, SqliteTransaction transaction)
        {
            // プリセットデータを挿入
            DataBaseHelper.ExecuteNonQuery(db, VendorTableManager.PresetDataSQL, null, transaction);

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
            // Returns true for every version pair and changes nothing.
            bool result = true;

            // テーブルを更新

            // Ver1.0 -> Ver1.1は更新なし

            return result;
        }

        /// <summary>
        /// テーブル内を全件取得して返す
        /// </summary>
        /// <remarks>
        /// isVisbleOnlyがTrueなら、各テーブルのIsVisible=1以外の項目を除く
        /// </remarks>
        /// <param name="db"></param>
        /// <param name="isVisbleOnly"></param>
        /// <returns></returns>
        public static IEnumerable<VendorInfo> EnumInfos(SqliteConnection db, bool isVisbleOnly)
        {
            string sql = string.Empty;
            // The text '1' matches integer 1 through the column's integer affinity. LOWER sorts
            // "apple" and "Banana" alphabetically regardless of case. The preset's NULL Value
            // sorts first, and that row is included in the visible list since IsVisible defaults
            // to 1.
            if (isVisbleOnly == true)
            {
                // IsVisible = 1 を返す
                sql = string.Format("SELECT * FROM {0} WHERE IsVisible = '1' ORDER BY LOWER(Value)", TableName);
            }
            else
            {
                // 全件返す
                sql = string.Format("SELECT * FROM {0} ORDER BY LOWER(Value)", TableName);
            }

            return DataBaseHelper.EnumInfos<VendorInfo>(db, sql);
        }

        /// <summary>
        /// valueよりアイテムを取得する
        /// </summary>
        /// <param name="db"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static VendorInfo ValuesInfo(SqliteConnection db, string value)
        {
            // A null or empty value returns null without a query. The = match is case-sensitive,
            // so "shop" and "Shop" are separate vendors.
            if (string.IsNullOrEmpty(value) == true)
            {
                return null;
            }

            string sql = string.Format("SELECT * FROM {0} WHERE Value = @Value", TableName);
            var parameters = new[]
            {
                new SqliteParameter( "@Value", value ),
            };

            return DataBaseHelper.GetInfos<VendorInfo>(db, sql, parameters);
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
            // An Id of 0 or below returns 0 with no query, which keeps the preset row visible. The
            // bool is bound as integer 1 or 0.
            if(id > 0)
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
        /// 表示状態を更新する
        /// </summary>
        /// <param name="db"></param>
        /// <param name="value"></param>
        /// <param name="isVisible"></param>
        /// <returns></returns>
        public static int UpdateVisible(SqliteConnection db, string value, bool isVisible)
        {
            int result = 0;
            // Value is UNIQUE, so at most one row is affected. A null or empty value returns 0.
            if(string.IsNullOrEmpty(value) == false)
            {
                string sql = string.Format("UPDATE {0} SET IsVisible = @IsVisible WHERE Value = @Value", TableName);
                var parameters = new[]
                {
                    new SqliteParameter("@IsVisible", isVisible),
                    new SqliteParameter("@Value", value),
                };

                result = DataBaseHelper.ExecuteNonQuery(db, sql, parameters);
            }

            return result;
        }

        /// <summary>
        /// valueよりアイテムのIDを取得する
        /// </summary>
        /// <param name="db"></param>
        /// <param name="value"></param>
        /// <param name="isCreateIfNotExist"></param>
        /// <returns></returns>
        public static long ValuesId(SqliteConnection db, string value, bool isCreateIfNotExist)
        {
            // An empty value yields 0, and the Tel and URL InsertValue methods treat that as
            // failure.
            if (string.IsNullOrEmpty(value) == true)
            {
                return 0;
            }
            

            // 検索
            VendorInfo info = ValuesInfo(db, value);

            // With the flag true, a missing vendor is inserted and its new Id returned, or 0 if
            // the insert fails. A hidden vendor is set visible and its Id returned. A visible one
            // falls through to the final return. With the flag false, any match's Id is returned
            // and a miss gives 0.
            if (isCreateIfNotExist == true)
            {
                if (info == null)
                {
                    // 見つからないので作成
                    info = DataBaseHelper.InsertValue<VendorInfo>(db, TableName, value);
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
