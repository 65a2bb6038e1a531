/*
 * Keeps the SalesTax table of named rates in SQLite. It builds the schema and an Id 0 preset row,
 * adds the table to older databases, and reads, hides, re-shows and re-rates entries by Id or by
 * name. Callers turn a name into an Id through NamesId, which looks the row up with NamesInfo. On
 * request, NamesId inserts a missing name through InsertValue or makes a hidden row visible again.
 * Id 0 is both the preset row's key and the result for an empty name or a failed insert, so real
 * entries are the ones with an Id above 0.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using System.Collections;
using ReceiptDB.Model;
using ReceiptDB.Helper;

namespace ReceiptDB.Database.TableManager
{
    /// <summary>
    /// sqlite 売上税TABLE管理クラス
    /// </summary>
    public class SalesTaxTableManager : ITableInitializer
    {
        /// <summary>
        /// テーブル名称
        /// </summary>
        public static string TableName
        {
            get { return "SalesTax"; }
        }

        /// <summary>
        /// TABLE作成SQL
        /// </summary>
        public static string CreateTableSQL
        {
            get
            {
                // Id is INTEGER PRIMARY KEY, so SQLite treats it as the rowid and fills it in on
                // inserts that leave it out. Name is UNIQUE, so one name maps to at most one row.
                // Rate is stored as text. New rows start visible (IsVisible 1) and not preset
                // (IsPreset 0).
                return string.Format("CREATE TABLE {0} (Id INTEGER PRIMARY KEY, Name TEXT UNIQUE, Rate TEXT, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1 )", TableName);
            }
        }

        public static string PresetDataSQL
        {
            get
            {
                // Puts the preset row at Id 0 with NULL Name and Rate. SQLite gives a new row the
                // largest existing rowid plus one, so the first named rate inserted afterwards
                // gets Id 1. A NULL name does not clash with UNIQUE, and IsVisible takes its
                // default of 1.
                return string.Format("INSERT INTO {0} ( Id, IsPreset, Name, Rate ) VALUES ( 0, 1, NULL, NULL )", TableName);
            }
        }

        public void CreateTable(SqliteConnection db, SqliteTransaction transaction)
        {
            // The statement has no IF NOT EXISTS, so SQLite rejects it when the table already
            // exists; it runs inside the caller's transaction.
            DataBaseHelper.ExecuteNonQuery(db, SalesTaxTableManager.CreateTableSQL, null, transaction);
        }

        /// <summary>
        /// Needs the table from CreateTable, in the same transaction; a second run would collide
        /// with the existing Id 0 on the primary key.
        /// </summary>
        public void InsertPresetData(SqliteConnection db, SqliteTransaction transaction)
        {
            // プリセットデータを挿入
            DataBaseHelper.ExecuteNonQuery(db, SalesTaxTableManager.PresetDataSQL, null, transaction);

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
            // Databases below version 5 get the table created and the preset row inserted
            // together; version 5 and above are left alone and report true. An exception from
            // either step is caught and reported as false, and what happens to the transaction is
            // left to the caller.
            bool result = true;

            // テーブルを更新

            // Ver1.0 -> Ver1.1は更新なし

            if (result == true && nowVersion < 5)
            {
                // 売上税テーブルを作成
                try
                {
                    this.CreateTable(db, transaction);
                    this.InsertPresetData(db, transaction);
                    result = true;
                }
                catch (Exception)
                {
                    result = false;
                }
            }

            return result;
        }



        /// <summary>
        /// テーブル内の情報を全て取得するEnumerable
        /// </summary>
        /// <param name="db"></param>
        /// <param name="isVisbleOnly"></param>
        /// <returns></returns>
        public static IEnumerable<SalesTaxInfo> EnumInfos(SqliteConnection db, bool isVisbleOnly)
        {
            string sql = string.Empty;
            if(isVisbleOnly == true)
            {
                // The text '1' still matches rows stored as integer 1, because SQLite applies the
                // column's integer affinity to the text operand. LOWER gives an order that ignores
                // ASCII case. The preset row's NULL name sorts first, and that row is listed
                // because its IsVisible defaults to 1.
                sql = string.Format("SELECT * FROM {0} WHERE IsVisible = '1' ORDER BY LOWER(Name)", TableName);
            }
            else
            {
                sql = string.Format("SELECT * FROM {0} ORDER BY LOWER(Name)", TableName);
            }

            return DataBaseHelper.EnumInfos<SalesTaxInfo>(db, sql);
        }

        /// <summary>
        /// A null or empty name returns null without a query. The = test uses SQLite's default
        /// binary collation, so it is case-sensitive: "vat" does not find "VAT", even though
        /// EnumInfos lists the two side by side.
        /// </summary>
        public static SalesTaxInfo NamesInfo(SqliteConnection db, string name)
        {
            if(string.IsNullOrEmpty(name) == true)
            {
                // 与えられた値が不正
                return null;
            }

            string sql = string.Format("SELECT * FROM {0} WHERE Name = @Name", TableName);
            var parameters = new[]
            {
                new SqliteParameter( "@Name", name ),
            };

            return DataBaseHelper.GetInfos<SalesTaxInfo>(db, sql, parameters);
        }

        #region Update



        /// <summary>
        /// An Id of 0 or below returns 0 with no query, so the preset row at Id 0 cannot be hidden
        /// through this overload. The bool is bound as integer 1 or 0, and the result is the count
        /// ExecuteNonQuery reports.
        /// </summary>
        public static int UpdateVisible(SqliteConnection db, long id, bool isVisible)
        {
            int result = 0;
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
        /// Name is UNIQUE, so at most one row can match here. A null or empty name returns 0
        /// without a query.
        /// </summary>
        public static int UpdateVisible(SqliteConnection db, string name, bool isVisible)
        {
            int result = 0;
            if(string.IsNullOrEmpty(name) == false)
            {
                string sql = string.Format("UPDATE {0} SET IsVisible = @IsVisible WHERE Name = @Name", TableName);
                var parameters = new[]
                {
                    new SqliteParameter("@IsVisible", isVisible),
                    new SqliteParameter("@Name", name),
                };

                result = DataBaseHelper.ExecuteNonQuery(db, sql, parameters);
            }

            return result;
        }

        /// <summary>
        /// Microsoft.Data.Sqlite binds a decimal as text, which matches the TEXT Rate column, so
        /// the rate is kept exactly rather than as a floating-point value. A null or empty name
        /// returns 0 and nothing changes.
        /// </summary>
        public static int UpdateRate(SqliteConnection db, string name, decimal rate)
        {
            int result = 0;
            if(string.IsNullOrEmpty(name) == false)
            {
                string sql = string.Format("UPDATE {0} SET Rate = @Rate WHERE Name = @Name", TableName);
                var parameters = new[]
                {
                    new SqliteParameter("@Rate", rate),
                    new SqliteParameter("@Name", name),
                };

                result = DataBaseHelper.ExecuteNonQuery(db, sql, parameters);
            }

            return result;
        }




        #endregion



        /// <summary>
        /// 渡された名称からIDを取得する
        /// </summary>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <param name="isCreateIfNotExist"></param>
        /// <returns></returns>
        public static long NamesId(SqliteConnection db, string name, bool isCreateIfNotExist)
        {
            // With isCreateIfNotExist false, the method returns the existing row's Id whatever its
            // visibility, or 0 when no row matches.
            if (string.IsNullOrEmpty(name) == true)
            {
                // 与えられた値が不正
                return 0;
            }

            // 検索
            SalesTaxInfo info = NamesInfo(db, name);

            // With isCreateIfNotExist true there are three cases. A missing "GST" is inserted and
            // its new Id returned. An existing hidden row is set visible and its Id returned. An
            // existing visible row falls through to the final return. A failed insert gives 0.
            if (isCreateIfNotExist == true)
            {
                if (info == null)
                {
                    // 見つからないので作成
                    info = InsertValue(db, TableName, name);
                    if (info == null)
                    {
                        return 0;
                    }
                }
                else
                {
                    if(info.IsVisible == false)
                    {
                        UpdateVisible(db, info.Id, true);
                        return info.Id;
                    }
                }
            }

            return info?.Id ?? 0;
        }


        /// <summary>
        /// 新規値を挿入し、挿入したアイテムを返す
        /// </summary>
        /// <remarks>
        /// 挿入に失敗したらnullを返す。
        /// </remarks>
        /// <param name="db"></param>
        /// <param name="tablename"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        static SalesTaxInfo InsertValue(SqliteConnection db, string tablename, string name)
        {
            // Only Name is written, so Rate stays NULL until UpdateRate sets it and both flags
            // take their defaults. The SQL uses the tablename argument rather than TableName.
            string insertSql = string.Format("INSERT INTO {0} (Name) VALUES ( @Name )", tablename);
            var insertSqlParams = new[]
            {
                new SqliteParameter("@Name", name)
            };

            // Any count other than 1 counts as failure and returns null, which NamesId turns into
            // Id 0. Otherwise the new row is read back through DataBaseHelper.InsertedItem.
            int result = DataBaseHelper.ExecuteNonQuery(db, insertSql, insertSqlParams);

            // 正常に挿入できてなかったらnullを返す
            if (result != 1)
            {
                return null;
            }

            // 挿入したアイテムを返す
            return DataBaseHelper.InsertedItem<SalesTaxInfo>(db, tablename, "*");
        }
    }
}
