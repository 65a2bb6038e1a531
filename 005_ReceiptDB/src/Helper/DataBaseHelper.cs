using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace ReceiptDB.Helper
{
    internal static class DataBaseHelper
    {
        /// 把IDataReader转换为 IEnumerable{Dictionary{string, object}}
        public static IEnumerable<Dictionary<string, object>> ToEnumerable(this IDataReader reader)
        {
            // Rows are read lazily, one per step of enumeration, and each row gets a fresh
            // dictionary keyed by column name. A query returning two columns with the same name
            // makes Add throw ArgumentException.
            while (reader.Read())
            {
                var dict = new Dictionary<string, object>();
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    dict.Add(reader.GetName(i), reader.GetValue(i));
                }
                yield return dict;
            }
        }

        /// Dictionary{string, object} 根据key获取值，并通过converter这个Func来返回类型转换后数据
        public static TResult KeyValue<TResult>(this Dictionary<string, object> dict, string key, Func<IConvertible, TResult> converter)
        {
            // A missing key, a null, a non-IConvertible value, or one whose text is empty all give
            // default(TResult). DBNull from a NULL column has an empty ToString, so it becomes
            // null or 0 without reaching the converter.
            if (dict.ContainsKey(key) && dict[key] != null && dict[key] is IConvertible && !string.IsNullOrEmpty(dict[key].ToString()))
            {
                return converter((IConvertible)dict[key]);
            }
            return default(TResult);
        }

        /// 取得集合中满足指定条件 最小项。 
        public static TSource FindMin<TSource, TResult>(this IEnumerable<TSource> self, Func<TSource, TResult> selector)
        {
            // Each item's selected value is compared with self.Min(selector) using Equals, and the
            // first match is returned. On ties the earliest item wins, so values 3, 1, 1 return
            // the second item. An empty sequence makes First throw.
            return self.First(c => selector(c).Equals(self.Min(selector)));
        }

        /// 取得集合中满足指定条件的最大项。    
        public static TSource FindMax<TSource, TResult>(this IEnumerable<TSource> self, Func<TSource, TResult> selector)
        {
            // Same approach with Max. For values 2, 5, 5, the first item holding 5 is returned.
            return self.First(c => selector(c).Equals(self.Max(selector)));
        }


        /// 得到数据版本号。如果不存在，或者格式不正确，返回null。
        public static Int32? GetVersion(this SqliteConnection db)
        {
            try
            {
                using (SqliteCommand cmd = db?.CreateCommand())
                {
                    if (cmd != null)
                    {
                        cmd.CommandText = "PRAGMA user_version";
                        // ExecuteScalar gives user_version as a boxed long, which is parsed
                        // through its invariant string form. A null db or any error falls to the
                        // null return below.
                        return Int32.Parse(cmd.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }


        /// 设置数据版本号。
        public static bool SetVersion(this SqliteConnection db, Int32 version)
        {

            try
            {
                using (SqliteCommand cmd = db?.CreateCommand())
                {
                    if (cmd != null)
                    {
                        cmd.CommandText = String.Format("PRAGMA user_version = {0}", version);
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }


        /// 执行 sql ， Insert ， Update ， Delte 等一切，没有返回值的sql语句
        /// 小于0 则 失败。
        /// 等于0 没有SQL没执行
        /// 大于0 成功
        public static int ExecuteNonQuery(this SqliteConnection db, string sql, SqliteParameter[] parameters = null, SqliteTransaction transaction = null)
        {
            // This returns -1 only when db is null. Otherwise it returns the count from
            // SqliteCommand.ExecuteNonQuery, and SQLite errors such as a UNIQUE violation surface
            // as SqliteException.
            using (SqliteCommand cmd = db?.CreateCommand())
            {
                if (cmd != null)
                {
                    if (transaction != null) { cmd.Transaction = transaction; }
                    if (parameters != null)
                    {
                        foreach (var para in parameters)
                        {
                            cmd.Parameters.Add(para);
                        }
                    }
                    cmd.CommandText = sql;
                    return cmd.ExecuteNonQuery();
                }
            }

            return -1;
        }

        public static IEnumerable<TResult> EnumInfos<TResult>(this SqliteConnection db, string sql, SqliteParameter[] parameters = null)
        {
            // Nothing runs until the caller enumerates. The command and reader stay open until
            // enumeration ends or the enumerator is disposed.
            using (SqliteCommand cmd = db?.CreateCommand())
            {
                if (cmd != null)
                {
                    if (parameters != null)
                    {
                        foreach (var para in parameters)
                        {
                            cmd.Parameters.Add(para);
                        }
                    }
                    cmd.CommandText = sql;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        var reads = reader.ToEnumerable();
                        foreach (var read in reads)
                        {
                            // Each TResult is built by reflection through a public constructor
                            // taking the row's dictionary. A type lacking one makes CreateInstance
                            // throw MissingMethodException.
                            TResult val = (TResult)Activator.CreateInstance(typeof(TResult), read);
                            yield return val;
                        }
                    }
                }
            }
        }


        public static TResult GetInfos<TResult>(this SqliteConnection db, string sql, SqliteParameter[] parameters = null)
        {
            // FirstOrDefault stops after the first row, which disposes the reader. It returns null
            // for class types when no row matches.
            return db.EnumInfos<TResult>(sql, parameters).FirstOrDefault();
        }


        public static TResult InsertedItem<TResult>(this SqliteConnection db, string tablename, string columns)
        {
            // last_insert_rowid() is per connection, so this reads back the row most recently
            // inserted through this connection. columns and tablename go into the SQL text as
            // written.
            string sql = string.Format("SELECT {0} FROM {1} WHERE ROWID = last_insert_rowid()", columns, tablename);
            return db.EnumInfos<TResult>(sql).FirstOrDefault();
        }

        public static TResult InsertValue<TResult>(this SqliteConnection db, string tablename, string value)
        {
            string sql = string.Format("INSERT INTO {0} (Value) VALUES ( @Value )", tablename);
            SqliteParameter[] parameters = new SqliteParameter[] { new SqliteParameter("@Value", value) };
            // Only Value is supplied, so the other columns take their defaults. Unless exactly one
            // row is reported, default(TResult) is returned without reading back.
            return db.ExecuteNonQuery(sql, parameters) == 1 ? db.InsertedItem<TResult>(tablename, "*") : default(TResult);
        }
    }
}
