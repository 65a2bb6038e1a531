/*
 * Maintains the payment method names in the PaymentMethod table, which has a unique Value plus
 * IsPreset and IsVisible flags. Setup creates the table from a {0} template and seeds Id 0 with a
 * NULL name and Ids 1 to 4 with "Cash", "Card", "Debit" and "Check", all marked as presets.
 * UpdateTable creates and seeds the table only below version 3. ValuesInfo, UpdateVisible and
 * ValuesId provide name lookup, show and hide, and name-to-Id resolution with optional insertion.
 * A return of 0 means no Id.
 */
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using ReceiptDB.Helper;
using ReceiptDB.Model;

namespace ReceiptDB.Database.TableManager
{
    internal sealed class PaymentMethodTableManager : ITableInitializer
    {
        /// <summary>
        /// string.Format substitutes this name into CreateTableSQL and PresetDataSQL; the other
        /// queries interpolate it directly.
        /// </summary>
        public static string TableName => "PaymentMethod";

        // 各フィールド
        //  Id: ID（プライマリ）
        //  Value: 決済方法
        //  IsPreset: プリセットの決済方法か
        //  IsVisible: 決済方法は表示されるか
        public static string CreateTableSQL => "CREATE TABLE {0} (Id INTEGER PRIMARY KEY, Value TEXT UNIQUE, " +
                                               "IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1 )";

        /// <summary>
        /// Five rows are written in one multi-row INSERT with fixed Ids. Running it against a table
        /// that already holds Ids 0 to 4 fails on the primary key, and the whole statement inserts
        /// nothing.
        /// </summary>
        public static string PresetDataSQL => "INSERT INTO {0} ( Id, IsPreset, Value ) VALUES ( 0, 1, NULL ), " +
                                              "( 1, 1, @Cash ), " +
                                              "( 2, 1, @Card ), " +
                                              "( 3, 1, @Debit ), " +
                                              "( 4, 1, @Check )";

        public void CreateTable(SqliteConnection db, SqliteTransaction transaction)
        {
            // 新規テーブル作成
            string SQLText = string.Format(CreateTableSQL, TableName);
            DataBaseHelper.ExecuteNonQuery(db, SQLText, null, transaction);
        }

        public void InsertPresetData(SqliteConnection db, SqliteTransaction transaction)
        {
            // 元値のデーター挿入
            string SQLText = string.Format(PresetDataSQL, TableName);
            // The four names are bound as parameters. Parameters match by name, so the array order
            // does not have to follow the VALUES order.
            SqliteParameter[] asParameter = new SqliteParameter[]
            {
                new SqliteParameter("@Cash", "Cash"),
                new SqliteParameter("@Card", "Card"),
                new SqliteParameter("@Debit", "Debit"),
                new SqliteParameter("@Check", "Check")
            };
            DataBaseHelper.ExecuteNonQuery(db, SQLText, asParameter, transaction);
        }

        public bool UpdateTable(SqliteConnection db, int nowVersion, int updateVersion, SqliteTransaction transaction)
        {
            bool ret = true;

            // Tables older than version 3 get created and seeded in the caller's transaction;
            // updateVersion plays no part.
            if (ret && nowVersion < 3)
            {
                // それぞれ、バージョン３よりも前の場合
                // 新規テーブルを作成します。
                try
                {
                    CreateTable(db, transaction);
                    InsertPresetData(db, transaction);

                    ret = true;
                }
                catch (System.Exception)
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        ///      搜索済の支払情報
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="isVisbleOnly">可視フラグ</param>
        /// <returns>検索結果の <see cref="PaymentMethodInfo"/>列挙</returns>
        public static IEnumerable<PaymentMethodInfo> EnumInfos(SqliteConnection db, bool isVisbleOnly)
        {
            string SQLText = string.Empty;
            if (isVisbleOnly)
            {
                // Presets are inserted without IsVisible, so they take the default of 1 and appear
                // here until hidden. The NULL-valued Id 0 row sorts first.
                SQLText = $"SELECT * FROM {TableName} WHERE IsVisible = '1' ORDER BY LOWER(Value)";
            }
            else
            {
                // LOWER(Value) sorts names case-insensitively, so "cash" and "Cash" order
                // together.
                SQLText = $"SELECT * FROM {TableName} ORDER BY LOWER(Value)";
            }

            return DataBaseHelper.EnumInfos<PaymentMethodInfo>(db, SQLText);
        }

        /// <summary>
        ///      指定の支払い方法情報
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="value">情報</param>
        /// <returns>検索結果の <see cref="PaymentMethodInfo"/></returns>
        public static PaymentMethodInfo ValuesInfo(SqliteConnection db, string value)
        {
            // Null or empty input returns null with no query. Because of the UNIQUE constraint, at
            // most one row can match a non-empty name.
            if (string.IsNullOrEmpty(value))
            {
                    return null;
            }

            string SQLText = string.Format("SELECT * FROM {0} WHERE Value = @Value", TableName);
            var asParameter = new SqliteParameter[]
            {
                new SqliteParameter("@Value", value)
            };

            return DataBaseHelper.GetInfos<PaymentMethodInfo>(db, SQLText, asParameter);
        }

        /// <summary>
        ///      指定IDの情報を可視変更します
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="id">支払い方法ID</param>
        /// <param name="isVisible">可視フラグ</param>
        public static int UpdateVisible(SqliteConnection db, long id, bool isVisible)
        {
            // Only Id 0 is excluded. IsPreset is not checked, so Cash, Card, Debit and Check can
            // be hidden by Id.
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
        ///      指定の値の情報を可視変更します
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="value">対象 値</param>
        /// <param name="isVisible">可視フラグ</param>
        public static int UpdateVisible(SqliteConnection db, string value, bool isVisible)
        {
            // An empty value returns 0 without a query. The preset NULL row never matches `Value =
            // @Value`.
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
            // Example: after UpdateVisible(db, 2, false) hides "Card", ValuesId(db, "Card", true)
            // makes it visible again and returns 2, while ValuesId(db, "Card", false) returns 2
            // and leaves it hidden. An unknown name with the flag set is inserted through
            // InsertValue.
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            // 値情報を取得
            var info = ValuesInfo(db, value);

            if (isCreateIfNotExist)
            {
                if (info == null)
                {
                    // 値情報が取得できない場合は値を挿入し、IDを返します
                    var ret = DataBaseHelper.InsertValue<PaymentMethodInfo>(db, TableName, value);
                    // If InsertValue yields null, the result is 0, which callers cannot tell apart
                    // from an empty name.
                    return ret?.Id ?? 0;
                }
                else if (!info.IsVisible)
                {
                    // Making the existing row visible again avoids an insert that would break the
                    // UNIQUE constraint on Value.
                    UpdateVisible(db, info.Id, true);
                    return info.Id;
                }
            }

            // This covers a visible match in either mode and any lookup without the create flag; a
            // missing name gives 0.
            return info?.Id ?? 0;
        }
    }
}
