/*
 * Maintains the payment account names in the PaymentAccount table. Each name is unique and carries
 * an IsVisible flag that filters listings. Setup inserts a preset row with Id 0 and a NULL name,
 * and UpdateTable adds the table only for databases older than version 3. ValuesInfo looks an
 * account up by name. ValuesId builds on it to turn a name into an Id, optionally inserting a new
 * name or showing a hidden one again, and returns 0 when no Id results.
 */
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using ReceiptDB.Helper;
using ReceiptDB.Model;

namespace ReceiptDB.Database.TableManager
{
    internal sealed class PaymentAccountTableManager : ITableInitializer
    {
        /// <summary>
        /// Queries use this name, but CreateTableSQL and PresetDataSQL hardcode "PaymentAccount",
        /// so a rename must touch all three.
        /// </summary>
        public static string TableName => "PaymentAccount";

        // 各フィールド
        //  Id: ID（プライマリ）
        //  Value: 決済口座名
        //  IsPreset: プリセット決済口座か
        //  IsVisible: 可視か
        public static string CreateTableSQL => "CREATE TABLE PaymentAccount " +
                                               "(Id INTEGER PRIMARY KEY, Value TEXT UNIQUE, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1 )";

        /// <summary>
        /// The preset row has Id 0, a NULL Value and IsPreset 1. UNIQUE allows it, because NULLs
        /// never conflict. IsVisible takes its default of 1.
        /// </summary>
        public static string PresetDataSQL => "INSERT INTO PaymentAccount ( Id, IsPreset, Value ) " +
                                              "VALUES ( 0, 1, NULL )";

        public void CreateTable(SqliteConnection db, SqliteTransaction transaction)
        {
            DataBaseHelper.ExecuteNonQuery(db, CreateTableSQL, null, transaction);
        }

        public void InsertPresetData(SqliteConnection db, SqliteTransaction transaction)
        {
            DataBaseHelper.ExecuteNonQuery(db, PresetDataSQL, null, transaction);
        }

        public bool UpdateTable(SqliteConnection db, int nowVersion, int updateVersion, SqliteTransaction transaction)
        {
            bool ret = true;

            // Below version 3 the table and preset row are created in the caller's transaction;
            // any exception becomes a false return, and updateVersion is unused.
            if (ret && nowVersion < 3)
            {
                try
                {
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

        /// <summary>
        ///      搜索済支払い口座情報
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="isVisbleOnly">可見フラグ</param>
        /// <returns>検索結果の <see cref="PaymentAccountInfo"/>列挙</returns>
        public static IEnumerable<PaymentAccountInfo> EnumInfos(SqliteConnection db, bool isVisbleOnly)
        {
            string SQLText = string.Empty;
            // Bool parameters are stored as 1 or 0, and '1' is compared against the INTEGER
            // column. LOWER(Value) makes the order case-insensitive, so "bank" sorts before
            // "Cash". The visible preset row with NULL Value sorts first in both listings.
            if (isVisbleOnly)
            {
                SQLText = $"SELECT * FROM {TableName} WHERE IsVisible = '1' ORDER BY LOWER(Value)";
            }
            else
            {
                SQLText = $"SELECT * FROM {TableName} ORDER BY LOWER(Value)";
            }

            return DataBaseHelper.EnumInfos<PaymentAccountInfo>(db, SQLText);
        }

        /// <summary>
        /// 指定の支払い口座情報
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="value">情報</param>
        /// <returns>検索結果の <see cref="PaymentAccountInfo"/></returns>
        public static PaymentAccountInfo ValuesInfo(SqliteConnection db, string value)
        {
            // Null or empty names return null without a query. Since `Value = @Value` never
            // matches NULL, the preset row cannot be found by name.
            if (string.IsNullOrEmpty(value))
            {
                    return null;
            }

            string SQLText = $"SELECT * FROM {TableName} WHERE Value = @Value";
            var asParameter = new SqliteParameter[]
            {
                new SqliteParameter("@Value", value)
            };

            // The UNIQUE constraint on Value means at most one row can match.
            return DataBaseHelper.GetInfos<PaymentAccountInfo>(db, SQLText, asParameter);
        }

        /// <summary>
        ///     指定のIDの支払い口座情報を可視変更します
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="id">支払い口座ID</param>
        /// <param name="isVisible">可視フラグ</param>
        public static int UpdateVisible(SqliteConnection db, long id, bool isVisible)
        {
            // Ids of 0 or less return 0 without a query, so the Id 0 preset row cannot be hidden
            // by Id.
            if (0 < id)
            {
                string SQLText = $"UPDATE {TableName} SET IsVisible = @IsVisible WHERE Id = @Id";
                var asParameter = new SqliteParameter[]
                {
                    new SqliteParameter("@IsVisible", isVisible),
                    new SqliteParameter("@Id", id)
                };

                return DataBaseHelper.ExecuteNonQuery(db, SQLText, asParameter);
            }

            return 0;
        }

        /// <summary>
        ///     指定の値の支払い口座情報を可視変更します
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="value">対象 値</param>
        /// <param name="isVisible">可視フラグ</param>
        public static int UpdateVisible(SqliteConnection db, string value, bool isVisible)
        {
            // Empty names return 0 without a query. A NULL Value never matches, so this also
            // leaves the preset row alone.
            if (!string.IsNullOrEmpty(value))
            {
                string SQLText = $"UPDATE {TableName} SET IsVisible = @IsVisible WHERE Value = @Value";
                var asParameter = new SqliteParameter[]
                {
                    new SqliteParameter("@IsVisible", isVisible),
                    new SqliteParameter("@Value", value)
                };

                return DataBaseHelper.ExecuteNonQuery(db, SQLText, asParameter);
            }

            return 0;
        }

        /// <summary>
        ///      値からIDを取得します
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="value">対象 値</param>
        /// <param name="isCreateIfNotExist">存在しない場合に生成するフラグ</param>
        /// <returns>値のID</returns>
        public static long ValuesId(SqliteConnection db, string value, bool isCreateIfNotExist)
        {
            // Outcomes: an empty name gives 0; a name that is found gives its Id; with
            // isCreateIfNotExist, a hidden name is made visible first, and a missing name is
            // inserted and its new Id returned. Without the flag, a missing name gives 0 and a
            // hidden one stays hidden.
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            // 値情報を取得
            PaymentAccountInfo info = ValuesInfo(db, value);

            if (isCreateIfNotExist)
            {
                if (info == null)
                {
                    // 値情報が取得できない場合は値を挿入し、IDを返します
                    var ret = DataBaseHelper.InsertValue<PaymentAccountInfo>(db, TableName, value);
                    // If InsertValue yields null, the result is 0, the same value used for "no
                    // Id".
                    return ret?.Id ?? 0;
                }
                else if (!info.IsVisible)
                {
                    // Showing the existing row again, instead of inserting, keeps the name from
                    // colliding with the UNIQUE constraint on Value.
                    UpdateVisible(db, info.Id, true);
                    return info.Id;
                }
            }

            return info?.Id ?? 0;
        }
    }
}
