/*
 * Stores a two-level category tree in one table. Top-level rows have ParentId 0, and subcategories
 * carry their parent's Id. Lookups pair a text value with a ParentId, so one name can sit under
 * several parents. A NULL Value stands for "no subcategory" and is matched with IS NULL. ValuesId
 * resolves a category and subcategory pair to the subcategory's Id. It shows hidden rows again and
 * creates missing ones through the private AddItem, which reads the new row back with
 * InsertedItem.
 */
using ReceiptDB.Helper;
using ReceiptDB.Model;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;

namespace ReceiptDB.Database.TableManager
{
    internal sealed class CategoryTableManager : ITableInitializer
    {
        /// 新建表的SQL
        public static string TableName { get { return "Category"; } }

        /// <summary>
        /// Value has no UNIQUE constraint, so names stay distinct per parent only through the
        /// ValuesInfo lookups done before AddItem. The preset row has Id 0, ParentId 0 and a NULL
        /// Value, so it counts as a top-level entry.
        /// </summary>
        public static string CreateTableSQL { get { return "CREATE TABLE Category (Id INTEGER PRIMARY KEY, ParentId INTEGER DEFAULT 0, Value TEXT, IsPreset INTEGER DEFAULT 0, IsVisible INTEGER DEFAULT 1 )"; } }
        /// 预设表的SQL
        public static string PresetDataSQL { get { return "INSERT INTO Category( Id, ParentId, IsPreset, Value) VALUES( 0, 0, 1, NULL)"; } }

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
            return true;
        }
        #endregion


        public static IEnumerable<CategoryInfo> EnumCategories(SqliteConnection db, bool isVisbleOnly)
        {
            string sql = String.Empty;
            if (isVisbleOnly)
            {
                // Only top-level rows are listed. The NULL preset row is among them and sorts
                // first.
                sql = string.Format("SELECT * FROM {0} WHERE ParentId = '0' AND IsVisible = '1' ORDER BY LOWER(Value)", TableName);
            }
            else
            {
                sql = string.Format("SELECT * FROM {0} WHERE ParentId = '0' ORDER BY LOWER(Value)", TableName);
            }
            return db.EnumInfos<CategoryInfo>(sql);
        }

        /// 返回 ParentId 下的所有值
        public static IEnumerable<CategoryInfo> EnumSubCategories(SqliteConnection db, Int64 parentId, bool isVisbleOnly)
        {
            // As this is an iterator, the check runs on first enumeration. A parentId of 0 yields
            // nothing rather than returning the top-level categories.
            if (parentId != 0)
            {
                string sql = string.Empty;
                if (isVisbleOnly)
                {
                    sql = string.Format(@"SELECT * FROM {0} WHERE ParentId = @ParentId AND IsVisible = '1' ORDER BY LOWER(Value)", TableName);
                }
                else
                {
                    sql = string.Format(@"SELECT * FROM {0} WHERE ParentId = @ParentId ORDER BY LOWER(Value)", TableName);
                }
                SqliteParameter[] parameters = new SqliteParameter[] { new SqliteParameter("@ParentId", parentId) };
                foreach (var item in db.EnumInfos<CategoryInfo>(sql, parameters))
                {
                    yield return item;
                }
            }
        }


        /// 返回 ParentId 下的所有值
        public static IEnumerable<CategoryInfo> EnumSubCategories(SqliteConnection db, string categoryName, bool isVisbleOnly)
        {
            if (!String.IsNullOrEmpty(categoryName))
            {
                // The name is searched among top-level rows only, so a subcategory with the same
                // text is never taken as the parent. An absent parent yields an empty sequence.
                CategoryInfo categoryInfo = CategoryTableManager.ValuesInfo(db, categoryName, 0);
                if (categoryInfo != null)
                {
                    foreach (var item in CategoryTableManager.EnumSubCategories(db, categoryInfo.Id, isVisbleOnly))
                    {
                        yield return item;
                    }
                }
            }
        }


        private static CategoryInfo AddItem(SqliteConnection db, string value, Int64 parentId)
        {
            string sql = String.Empty;
            SqliteParameter[] parameters = null;
            // An empty or null value inserts a NULL placeholder child marked IsPreset 1, the row
            // that ValuesInfo later finds with IS NULL.
            if (String.IsNullOrEmpty(value))
            {
                sql = string.Format(@"INSERT INTO {0} (Value, IsPreset, ParentId) VALUES ( NULL, 1,  @ParentId )", TableName);
                parameters = new SqliteParameter[] { new SqliteParameter("@ParentId", parentId) };
            }
            else
            {
                sql = string.Format(@"INSERT INTO {0} (Value, ParentId) VALUES ( @Value, @ParentId )", TableName);
                parameters = new SqliteParameter[] {
                    new SqliteParameter("@Value", value),
                    new SqliteParameter("@ParentId", parentId)};
            }
            // Returns null unless exactly one row was inserted. Otherwise the new row is read back
            // through last_insert_rowid on this connection.
            return db.ExecuteNonQuery(sql, parameters) != 1 ? null : db.InsertedItem<CategoryInfo>(TableName, "*");
        }


        private static CategoryInfo ValuesInfo(SqliteConnection db, string value, Int64 parentId)
        {
            string sql = String.Empty;
            SqliteParameter[] parameters = null;
            // SQL's = never matches NULL, so the placeholder row must be searched with IS NULL.
            if (String.IsNullOrEmpty(value))
            {
                sql = string.Format(@"SELECT * FROM {0} WHERE Value IS NULL AND ParentId = @ParentId", TableName);
                parameters = new SqliteParameter[] { new SqliteParameter("@ParentId", parentId) };
            }
            else
            {
                sql = string.Format(@"SELECT * FROM {0} WHERE Value = @Value AND ParentId = @ParentId", TableName);
                parameters = new SqliteParameter[] {
                    new SqliteParameter("@Value", value),
                    new SqliteParameter("@ParentId", parentId)
                };
            }
            return db.GetInfos<CategoryInfo>(sql, parameters);
        }


        /// 通过 Id 来更新Ctegory的显示状态，成功返回更新行数（目前只可能是1）
        public static int UpdateVisible(SqliteConnection db, Int64 id, bool isVisible)
        {
            // Only Ids above 0 are updated, so preset row 0 stays visible. Any other input returns
            // 0 rows.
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




        /// 通过 {类型名}, {子分类}, {如果找不到父类或子类则自动创建} 返回 {Id}（Id >0 为成功），如果value为Null则创建父类目
        /// 只会返回 category 下面得子类目
        public static Int64 ValuesId(SqliteConnection db, string categoryName, string subCategoryName, bool isCreateIfnotExist)
        {
            // An empty category name returns 0 before any query runs.
            if (String.IsNullOrEmpty(categoryName)) return 0;

            CategoryInfo categoryInfo = CategoryTableManager.ValuesInfo(db, categoryName, 0);
            if (categoryInfo != null)
            {
                // With creation allowed, a hidden parent is shown again before its child is looked
                // up.
                if (isCreateIfnotExist && !categoryInfo.IsVisible)
                {
                    CategoryTableManager.UpdateVisible(db, categoryInfo.Id, true);
                }

                // A null or empty subCategoryName matches the parent's NULL placeholder child.
                // Without creation, a missing child drops through to the final return 0.
                CategoryInfo subCateInfo = CategoryTableManager.ValuesInfo(db, subCategoryName, categoryInfo.Id);
                if (subCateInfo != null)
                {
                    if (isCreateIfnotExist && !subCateInfo.IsVisible)
                    {
                        CategoryTableManager.UpdateVisible(db, subCateInfo.Id, true);
                    }
                    return subCateInfo.Id;
                }
                else if (isCreateIfnotExist)
                {
                    // A missing subcategory is added under the existing parent.
                    return CategoryTableManager.AddItem(db, subCategoryName, categoryInfo.Id)?.Id ?? 0;
                }
            }
            else if (isCreateIfnotExist)
            {
                // A missing parent is created as a top-level row. If a subcategory name is given,
                // a NULL placeholder child is added first, then the named child. For example,
                // ("Food", "Lunch") on an empty tree adds Food, its placeholder and Lunch, and
                // returns Lunch's Id. With no subcategory name, only the placeholder is added and
                // its Id returned.
                categoryInfo = CategoryTableManager.AddItem(db, categoryName, 0);
                if (categoryInfo != null)
                {
                    if (!String.IsNullOrEmpty(subCategoryName))
                    {
                        CategoryTableManager.AddItem(db, "", categoryInfo.Id);
                    }
                    return CategoryTableManager.AddItem(db, subCategoryName, categoryInfo.Id)?.Id ?? 0;
                }
            }

            return 0;
        }


    }
}
