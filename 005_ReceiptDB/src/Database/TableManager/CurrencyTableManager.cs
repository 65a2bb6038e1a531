/*
 * Keeps the Currency lookup table. It creates the table, seeds a NULL preset row plus USD, CAD and
 * AUD, and brings older databases up to date so AUD exists. The static methods list, find, add and
 * show or hide currencies by Id or code, reading rows into CurrencyInfo through the DataBaseHelper
 * extensions. ValuesId turns a code into an Id, creating or re-showing the row when asked.
 */
using ReceiptDB.Helper;
using ReceiptDB.Model;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;

namespace ReceiptDB.Database.TableManager
{
    internal sealed class CurrencyTableManager : ITableInitializer
    {
        /// 新建表的SQL
        public static string TableName { get { return "Currency"; } }
        public static string CanadianCurrency { get { return "CAD"; } }

        /// <summary>
        /// Id aliases the rowid. The presets take Ids 0 to 3 explicitly, so codes added later start
        /// at 4. UNIQUE on Value stops a second row with the same exact code.
        /// </summary>
        public static string CreateTableSQL { get { return "CREATE TABLE Currency (Id INTEGER PRIMARY KEY, Value TEXT UNIQUE, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1 )"; } }
        /// 预设值
        public static string PresetDataSQL { get { return "INSERT INTO Currency ( Id, IsPreset, Value ) VALUES ( 0, 1, NULL ), ( 1, 1, 'USD' ), ( 2, 1, 'CAD' ), ( 3, 1, 'AUD' )"; } }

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
            // Steps are chosen by the stored version: a database below version 4 gets the AUD
            // step. That step's bool result is not passed on, so this returns true either way.
            if (nowVersion < 4) UpdateTabletoVer4(db, transaction);
            return true;
        }


        private bool UpdateTabletoVer4(SqliteConnection db, SqliteTransaction transaction)
        {
            try
            {
                string currency = "AUD";
                // If no AUD row exists, it is inserted as a preset and left visible by default. If
                // one exists, for example added by a user and later hidden, it is marked preset
                // and visible. Repeating the step still leaves a single AUD row.
                if (ValuesInfo(db, currency) == null)
                {
                    string sql = string.Format(@"INSERT INTO {0} ( IsPreset, Value ) VALUES ( 1, @Value )", TableName);
                    SqliteParameter[] parameters = new SqliteParameter[] { new SqliteParameter("@Value", currency) };
                    db.ExecuteNonQuery(sql, parameters, transaction);
                }
                else
                {
                    string sql = String.Format("UPDATE {0} SET IsPreset = 1, IsVisible = 1 WHERE Value = @Value", TableName);
                    SqliteParameter[] parameters = new SqliteParameter[] { new SqliteParameter("@Value", currency) };
                    db.ExecuteNonQuery(sql, parameters, transaction);
                }

                return true;
            }
            catch (Exception)
            {
                // Any exception ends the step with false instead of propagating to UpdateTable.
                return false;
            }
        }
        #endregion


        public static IEnumerable<CurrencyInfo> EnumInfos(SqliteConnection db, bool isVisbleOnly)
        {
            string sql = String.Empty;
            if (isVisbleOnly)
            {
                // The text '1' becomes the integer 1 under column affinity. The NULL preset row
                // sorts ahead of USD, CAD and AUD.
                sql = string.Format("SELECT * FROM {0} WHERE IsVisible = '1' ORDER BY LOWER(Value)", TableName);
            }
            else
            {
                sql = string.Format("SELECT * FROM {0} ORDER BY LOWER(Value)", TableName);
            }

            return db.EnumInfos<CurrencyInfo>(sql); //EnumInfos 扩展方法 在  DataBaseHelper 中
        }


        public static CurrencyInfo ValuesInfo(SqliteConnection db, string value)
        {
            // Empty or null codes return null, so the NULL preset row is not reachable by value.
            if (String.IsNullOrEmpty(value)) return null;

            string sql = string.Format(@"SELECT * FROM {0} WHERE Value = @Value", TableName);
            SqliteParameter[] parameters = new SqliteParameter[] { new SqliteParameter("@Value", value) };
            return db.GetInfos<CurrencyInfo>(sql, parameters); //GetInfos 扩展方法 在  DataBaseHelper 中
        }

        /// 通过 Id 来更新显示状态，成功返回更新行数（目前只可能是1）
        public static int UpdateVisible(SqliteConnection db, Int64 id, bool isVisible)
        {
            // Ids of 0 or below touch nothing and return 0, keeping preset row 0 visible.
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

            CurrencyInfo info = CurrencyTableManager.ValuesInfo(db, value);
            // Without creation, any stored Id is returned, hidden or not, and a missing code gives
            // 0. With creation, a missing code is inserted; for example, "EUR" would get the next
            // Id, 4 on a fresh table. A hidden code is shown and its Id returned. A visible one
            // reaches the final line.
            if (isCreateIfNotExist)
            {
                if (info == null)
                {
                    var newItem = db.InsertValue<CurrencyInfo>(CurrencyTableManager.TableName, value);
                    return newItem?.Id ?? 0 ;
                }
                else if (!info.IsVisible)
                {
                    CurrencyTableManager.UpdateVisible(db, info.Id, true);
                    return info.Id;
                }
            }

            return info?.Id ?? 0;
        }


    }
}
