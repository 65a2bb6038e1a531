using Microsoft.Data.Sqlite;

namespace ReceiptDB
{
    /// <summary>
    /// テーブル初期化用インターフェイス
    /// </summary>
    interface ITableInitializer
    {
        /// <summary>
        /// テーブルの作成のみを行う。
        /// </summary>
        /// <param name="db"></param>
        /// <param name="transaction"></param>
        void CreateTable(SqliteConnection db, SqliteTransaction transaction);

        /// <summary>
        /// テーブル作成後の基本データ作成を行う
        /// </summary>
        /// <param name="db"></param>
        /// <param name="transaction"></param>
        void InsertPresetData(SqliteConnection db, SqliteTransaction transaction);


        /// <summary>
        /// テーブルを更新する
        /// </summary>
        /// <param name="db"></param>
        /// <param name="nowVersion"></param>
        /// <param name="updateVersion"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        bool UpdateTable(SqliteConnection db, int nowVersion, int updateVersion, SqliteTransaction transaction);
    }
}
