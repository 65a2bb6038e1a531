/*
 * Keeps the CardNumber lookup table in SQLite. CreateTable and InsertPresetData run inside a
 * caller's transaction during setup. The static methods then list values, find them, add them, and
 * hide or show them by Id or by text. Every read goes through the DataBaseHelper extensions, which
 * build one CardNumberInfo per row. No rows are deleted here; IsVisible is toggled instead.
 * ValuesId shows a hidden value again when asked to create it.
 */
using ReceiptDB.Helper;
using ReceiptDB.Model;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;

namespace ReceiptDB.Database.TableManager
{
    internal sealed class CardNumberTableManager : ITableInitializer
    {
        /// 新建表的SQL
        public static string TableName { get { return "CardNumber"; } }
        /// <summary>
        /// Id is INTEGER PRIMARY KEY, so it aliases the rowid and new rows get the next number.
        /// UNIQUE on Value uses SQLite's binary collation, so "visa" and "Visa" can both exist.
        /// Several NULL values are also allowed.
        /// </summary>
        public static string CreateTableSQL { get { return "CREATE TABLE CardNumber (Id INTEGER PRIMARY KEY, Value TEXT UNIQUE, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1 )"; } }
        /// 预设值
        public static string PresetDataSQL { get { return "INSERT INTO CardNumber ( Id, IsPreset, Value ) VALUES ( 0, 1, NULL )"; } }

        #region ITableInitializer
        /// 建表，事务里执行
        /// SqliteException
        public void CreateTable(SqliteConnection db, SqliteTransaction transaction)
        {
            db.ExecuteNonQuery(CreateTableSQL, null, transaction);
        }

        /// 预设数据，事务里执行
        /// SqliteException
        public void InsertPresetData(SqliteConnection db, SqliteTransaction transaction)
        {
            db.ExecuteNonQuery(PresetDataSQL, null, transaction);
        }

        /// 版本号没有变化，也需要校准数据
        /// 版本号变化时，才调用。
        /// 更新以不弄丢用户数据为前提。
        /// 不允许删字段，不允许改字段类型，可以增加新数据字段
        public bool UpdateTable(SqliteConnection db, int nowVersion, int updateVersion, SqliteTransaction transaction)
        {
            // This table has no upgrade steps for any version, so this reports success and leaves
            // the data untouched.
            return true;
        }
        #endregion

        //主要接口
        public static IEnumerable<CardNumberInfo> EnumInfos(SqliteConnection db, bool isVisbleOnly)
        {
            string sql = String.Empty;
            if (isVisbleOnly)
            {
                // INTEGER affinity turns the text '1' into the number 1 before comparing. The
                // preset row with a NULL Value sorts first, because SQLite orders NULL before
                // text.
                sql = string.Format("SELECT * FROM {0} WHERE IsVisible = '1' ORDER BY LOWER(Value)", TableName);
            }
            else
            {
                sql = string.Format("SELECT * FROM {0} ORDER BY LOWER(Value)", TableName);
            }

            return db.EnumInfos<CardNumberInfo>(sql); //EnumInfos 扩展方法 在  DataBaseHelper 中
        }



        public static CardNumberInfo ValuesInfo(SqliteConnection db, string value)
        {
            // An empty or null value returns null at once, so the preset row whose Value is NULL
            // is never found by text.
            if (String.IsNullOrEmpty(value)) return null;

            string sql = string.Format(@"SELECT * FROM {0} WHERE Value = @Value", TableName);
            SqliteParameter[] parameters = new SqliteParameter[] { new SqliteParameter("@Value", value) };
            return db.GetInfos<CardNumberInfo>(sql, parameters); //GetInfos 扩展方法 在  DataBaseHelper 中
        }

        /// 通过 Id 来更新显示状态，成功返回更新行数（目前只可能是1）
        public static int UpdateVisible(SqliteConnection db, Int64 id, bool isVisible)
        {
            // Ids of 0 or below update nothing and return 0, so the preset row with Id 0 can't be
            // hidden this way.
            if (id > 0)
            {
                string sql = String.Format("UPDATE {0} SET IsVisible = @IsVisible WHERE Id = @Id", TableName);
                SqliteParameter[] parameters = new SqliteParameter[] {
                    new SqliteParameter("@IsVisible", isVisible),
                    new SqliteParameter("@Id", id) };
                return db.ExecuteNonQuery(sql, parameters);
            }
            return 0;
        }

        /// 通过 Value 来更新显示状态，成功返回更新行数（目前只可能是1）
        public static int UpdateVisible(SqliteConnection db, string value, bool isVisible)
        {
            if (!String.IsNullOrEmpty(value))
            {
                string sql = String.Format("UPDATE {0} SET IsVisible = @IsVisible WHERE Value = @Value", TableName);
                SqliteParameter[] parameters = new SqliteParameter[] {
                    new SqliteParameter("@IsVisible", isVisible),
                    new SqliteParameter("@Value", value) };
                return db.ExecuteNonQuery(sql, parameters);
            }
            return 0;
        }

        /// 通过 {类型名}, {是否找不到自动创建} 返回 {Id}（Id >0 为成功）
        public static Int64 ValuesId(SqliteConnection db, string value, bool isCreateIfNotExist)
        {
            if (String.IsNullOrEmpty(value)) return 0;
            CardNumberInfo info = CardNumberTableManager.ValuesInfo(db, value);
            // Without creation, an existing row's Id is returned even if hidden, and a missing
            // value gives 0. With creation, a missing value is inserted with column defaults. A
            // hidden one is shown first; for example, a hidden value at Id 5 is set visible and 5
            // is returned. A visible one falls through to the last line.
            if (isCreateIfNotExist)
            {
                if (info == null)
                {
                    var newItem = db.InsertValue<CardNumberInfo>(CardNumberTableManager.TableName, value);
                    return newItem?.Id ?? 0;
                }
                else if (!info.IsVisible)
                {
                    CardNumberTableManager.UpdateVisible(db, info.Id, true);
                    return info.Id;
                }
            }

            return info?.Id ?? 0;
        }

    }
}
