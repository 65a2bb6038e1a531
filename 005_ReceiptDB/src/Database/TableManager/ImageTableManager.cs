/*
 * Stores and maintains the page images of receipts in the Image table, one row per page, keyed by
 * receipt ID and a 1-based page number. CreateTable, InsertPresetData and UpdateTable are the
 * ITableInitializer steps. This table gets no preset rows and no version migration, so UpdateTable
 * always reports success. The static helpers build parameterized SQL and pass it to
 * DataBaseHelper. AddReceiptImage numbers incoming images by array position, EnumReceiptImages
 * reads them back in page order, and CombineImages moves other receipts' pages onto a target
 * receipt after its last page. Multi-row writes share one transaction that is committed only after
 * every row has been written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using ReceiptDB.Helper;
using ReceiptDB.Model;

namespace ReceiptDB.Database.TableManager
{
    internal sealed class ImageTableManager : ITableInitializer
    {
        /// <summary>
        /// Every query below interpolates this name, but CreateTableSQL hardcodes "Image"
        /// separately, so both must change together.
        /// </summary>
        public static string TableName => "Image";

        // 各フィールド
        //  Id: ID（プライマリ）
        //  ReceiptId: レシートID
        //  PageNumber: ページNo（1start）
        //  RotateType: 回転区分
        //  ImageFile: レシート画像名
        //  OCRTargetFile: OCR解析対象画像名
        public static string CreateTableSQL =>
            "CREATE TABLE Image " +
            "(" +
            "Id INTEGER PRIMARY KEY, " +
            "ReceiptId INTEGER DEFAULT 0, " +
            "PageNumber INTEGER DEFAULT 1, " +
            "RotateType INT DEFAULT 0, " +
            "ImageFile TEXT NOT NULL, " +
            "OCRTargetFile TEXT " +
            ")";

        /// <summary>
        /// Runs the fixed CREATE TABLE inside the caller's transaction; with no IF NOT EXISTS
        /// clause it throws if the table is already present.
        /// </summary>
        public void CreateTable(SqliteConnection db, SqliteTransaction transaction)
        {
            DataBaseHelper.ExecuteNonQuery(db, CreateTableSQL, null, transaction);
        }

        /// <summary>
        /// The Image table starts empty, so nothing is inserted here.
        /// </summary>
        public void InsertPresetData(SqliteConnection db, SqliteTransaction transaction)
        {
            // なし
        }

        /// <summary>
        /// No schema change exists for any version, so it returns true without touching the
        /// database, whatever nowVersion and updateVersion are.
        /// </summary>
        public bool UpdateTable(SqliteConnection db, int nowVersion, int updateVersion, SqliteTransaction transaction)
        {
            // 更新なし
            return true;
        }

        /// <summary>
        ///     指定IDのレシートの画像を走査
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="receiptId">対象 レシートID</param>
        /// <returns>検索結果の <see cref="ImageInfo"/>列挙</returns>
        public static IEnumerable<ImageInfo> EnumReceiptImages(SqliteConnection db, long receiptId)
        {
            // Ordering by PageNumber returns rows stored with pages 3, 1, 2 as 1, 2, 3.
            // CombineImages relies on this order to keep each source receipt's pages in sequence.
            string SQLText = $"SELECT * FROM {TableName} WHERE ReceiptId = @ReceiptId ORDER BY PageNumber ASC";
            SqliteParameter[] parameter = new SqliteParameter[]
            {
                new SqliteParameter("@ReceiptId", receiptId),
            };

            // The result is an IEnumerable, so callers that need a count, such as CombineImages,
            // materialize it with ToList.
            return DataBaseHelper.EnumInfos<ImageInfo>(db, SQLText, parameter);
        }

        /// <summary>
        ///     指定IDのレシート画像の回転情報を更新
        /// </summary>
        /// <param name="db"></param>
        /// <param name="receiptId">レシートID</param>
        /// <param name="page">ページ</param>
        /// <param name="rotate">回転区分</param>
        public static void UpdateRotation(SqliteConnection db, long receiptId, long page, RotateType rotate)
        {
            // 回転情報を更新
            string SQLText = $"UPDATE {TableName} SET RotateType = @RotateType WHERE ReceiptId = @ReceiptId AND PageNumber = @PageNumber";
            // Only the row matching both receipt ID and page is changed; a page that does not
            // exist simply affects zero rows. The enum is stored as its integer value.
            SqliteParameter[] parameter = new SqliteParameter[]
            {
                new SqliteParameter("@RotateType", (int)rotate),
                new SqliteParameter("@ReceiptId", receiptId),
                new SqliteParameter("@PageNumber", page),
            };

            // Runs as a single statement without an explicit transaction, unlike the multi-row
            // methods below.
            DataBaseHelper.ExecuteNonQuery(db, SQLText, parameter);
        }

        /// <summary>
        ///     指定IDのレシートの画像を格納
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="receiptId">追加対象 レシートID</param>
        /// <param name="images">追加する <see cref="ImageInfo"/> リスト</param>
        public static void AddReceiptImage(SqliteConnection db, long receiptId, ImageInfo[] images)
        {
            // Insert
            using (var trans = db.BeginTransaction())
            {
                // The indexed Select pairs each image with its 0-based position, and that position
                // becomes the page number: images[0] gets page 1 and images[2] gets page 3. Any
                // PageNumber already set on the ImageInfo is ignored, and numbering restarts at 1
                // on every call regardless of pages already stored for the receipt.
                foreach (var pair in images.Select((Value, Index) => new { Index, Value }))
                {
                    // Insert対象を追記します
                    string SQLText = $"INSERT INTO {TableName} ( ReceiptId, PageNumber, RotateType, ImageFile, OCRTargetFile ) " +
                                      " VALUES ( @ReceiptId, @PageNumber, @RotateType, @ImageFile, @OCRTargetFile )";
                    // A null OCRTargetFile is stored as an empty string rather than NULL, while
                    // ImageFile must be non-null because of the NOT NULL column.
                    SqliteParameter[] parameter = new SqliteParameter[]
                    {
                        new SqliteParameter("@ReceiptId", receiptId),
                        new SqliteParameter("@PageNumber", pair.Index + 1),
                        new SqliteParameter("@RotateType", pair.Value.RotateType),
                        new SqliteParameter("@ImageFile", pair.Value.ImageFile),
                        new SqliteParameter("@OCRTargetFile", pair.Value.OCRTargetFile?.ToString() ?? ""),
                    };

                    // Each insert is enlisted in trans. If one throws, Commit is skipped and
                    // disposing the transaction discards every row inserted so far.
                    DataBaseHelper.ExecuteNonQuery(db, SQLText, parameter, trans);
                }

                // A single commit after the loop makes the batch all-or-nothing; an empty array
                // commits an empty transaction.
                trans.Commit();
            }
        }

        /// <summary>
        ///     指定IDのレシートの画像を削除
        /// </summary>
        /// <param name="db">対象 <see cref="SqliteConnection"/> オブジェクト</param>
        /// <param name="receiptId">対象 レシートID</param>
        public static void DeleteReceiptsImage(SqliteConnection db, long receiptId)
        {
            // 画像削除
            string SQLText = string.Format("DELETE FROM {0} WHERE ReceiptId = @ReceiptId", TableName);
            // Removes every page row of the receipt in one statement; only database rows are
            // affected, not the files named in ImageFile.
            SqliteParameter[] parameter = new SqliteParameter[]
            {
                new SqliteParameter("@ReceiptId", receiptId),
            };

            DataBaseHelper.ExecuteNonQuery(db, SQLText, parameter);
        }

        /// <summary>
        /// Deletes one page by primary key. The other pages of that receipt keep their numbers, so
        /// deleting page 2 of 1, 2, 3 leaves 1, 3 unless UpdatePageNumber is used to renumber them.
        /// </summary>
        public static void DeleteItem(SqliteConnection db, long imageId)
        {
            // 画像削除
            string SQLText = $"DELETE FROM {TableName} WHERE Id = @Id";
            SqliteParameter[] parameter = new SqliteParameter[]
            {
                new SqliteParameter("@Id", imageId),
            };

            DataBaseHelper.ExecuteNonQuery(db, SQLText, parameter);
        }

        /// <summary>
        /// Moves every image of the receipts in addReceiptIds onto receiptId and renumbers them
        /// consecutively after the target's highest page.
        /// </summary>
        public static void CombineImages(SqliteConnection db, long receiptId, List<long> addReceiptIds)
        {
            // 現在のレシートの最大ページ番号を検索
            long pageNum = 1;

            var addReceiptImages = EnumReceiptImages(db, receiptId).ToList();
            if (addReceiptImages != null)
            {
                // pageNum stays 1 when the target has no images. With one image it becomes that
                // page plus one; with several, it is the PageNumber of the image FindMax picks
                // plus one, so target pages 1, 2, 4 give 5.
                if (addReceiptImages.Count == 1)
                {
                    pageNum = addReceiptImages[0].PageNumber + 1;
                }
                else if (1 < addReceiptImages.Count)
                {
                    pageNum = DataBaseHelper.FindMax(addReceiptImages, x => x.PageNumber).PageNumber + 1;
                }
            }

            // 各レシートの画像
            using (var trans = db.BeginTransaction())
            {
                // Sources are taken in list order. Example: the target has pages 1 and 2, and
                // addReceiptIds is [7, 9], where 7 has two pages and 9 has one; 7's pages become 3
                // and 4, and 9's page becomes 5.
                foreach (var id in addReceiptIds)
                {
                    // レシートの画像
                    var images = EnumReceiptImages(db, id);
                    foreach (var item in images)
                    {
                        // Null entries are skipped without consuming a page number.
                        if (item != null)
                        {
                            // 対象を更新します。
                            string SQLText = $"UPDATE {TableName} SET ReceiptId=@ReceiptId, PageNumber=@PageNumber WHERE Id=@ImageId";
                            SqliteParameter[] parameter = new SqliteParameter[]
                            {
                                new SqliteParameter("@ReceiptId", receiptId),
                                new SqliteParameter("@PageNumber", pageNum),
                                new SqliteParameter("@ImageId", item.Id),
                            };

                            // The row keeps its Id and file names and changes only owner and page,
                            // so the source receipt no longer owns these rows afterwards.
                            DataBaseHelper.ExecuteNonQuery(db, SQLText, parameter, trans);
                            pageNum += 1;
                        }
                    }
                }

                // The moves of all source receipts become visible together, or none of them do if
                // an update throws before this point.
                trans.Commit();
            }
        }

        public static void UpdatePageNumber(SqliteConnection db, Dictionary<long, long> updateInfo)
        {
            // updateInfo maps image Id to its new page number. Null or empty input returns before
            // any transaction is opened.
            if (updateInfo == null || updateInfo.Count <= 0)
            {
                return;
            }

            using (var trans = db.BeginTransaction())
            {
                // 画像ページ番号更新
                foreach (var pair in updateInfo)
                {
                    long imageId = pair.Key;
                    long pageNumber = pair.Value;

                    string SQLText = $"UPDATE {TableName} SET PageNumber=@PageNumber WHERE Id=@ImageId";
                    SqliteParameter[] parameter = new SqliteParameter[]
                    {
                        new SqliteParameter("@PageNumber", pageNumber),
                        new SqliteParameter("@ImageId", imageId),
                    };

                    // An Id with no row updates nothing. Numbers are written exactly as given,
                    // with no check for duplicates or gaps within a receipt.
                    DataBaseHelper.ExecuteNonQuery(db, SQLText, parameter, trans);
                }

                // All renumbering is committed at once, so a failure midway leaves every page
                // number unchanged.
                trans.Commit();
            }
        }
    }
}
