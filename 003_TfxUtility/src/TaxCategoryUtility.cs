/*
 * Loads a caret-delimited category table from a text file and answers lookups over it. The
 * constructor reads each line once and splits it into four parallel lists (schedule, category,
 * number, ID) that share one row index, so entry i of every list comes from line i of the file.
 * Each lookup method scans those lists in order and returns the first matching row; nothing is
 * cached or indexed. IDs stay stored as strings and are parsed again on every comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TfxUtility
{
    public class TaxCategoryUtility
    {
        private string path;
        /// <summary>
        /// ^で区切られたテキストファイル/CSVファイルをリストに格納する
        /// リストに格納したデータを以下のメンバに分割して格納する
        /// （リストにはトコロン(^)で区切られたデータリストとして入ってくる）
        /// </summary>
        private List<string> TaxList = new List<string>();
        /// <summary>
        /// TaxListから「schedule」（カテゴリ名「医療費控除」など）だけを格納する
        /// </summary>
        private List<string> Schedule = new List<string>();
        /// <summary>
        /// TaxListから「category」（カテゴリ名の下にあるサブカテゴリ名「治療費」「医薬品購入」など）だけを格納する
        /// </summary>
        private List<string> Category = new List<string>();
        /// <summary>
        /// TaxListから「number」（07-事業所得、メニュー 05、ライン 5)など）だけを格納する
        /// </summary>
        private List<string> Number = new List<string>();
        /// <summary>
        /// TaxListから「id」（ID番号（08-個人の医療費控除も含む））だけを格納する
        /// </summary>
        private List<string> ID = new List<string>();

        /// <summary>
        /// CSV/TXTファイルからカテゴリリストを作る
        /// </summary>
        /// <param name="path">CSVファイルのパス名</param>
        public TaxCategoryUtility(string path)
        {
            this.path = path;

            int rowCount = 0;
            // The whole file is read inside the constructor, so a missing or unreadable path
            // throws here and no half-built instance is returned.
            using (var sr = new StreamReader(File.OpenRead(path)))
            {
                // ファイルの終端まで
                while (!sr.EndOfStream)
                {
                    // 1行読み込む
                    TaxList.Insert(rowCount, sr.ReadLine());
                    // ^で分割されたデータを格納する
                    string[] items = TaxList[rowCount].Split('^');
                    // Each line must hold at least four '^'-separated fields, or the indexing
                    // throws; for "A^B^ 5 ^ 12 " the rows get "A", "B", "5" and "12", since only
                    // number and ID are trimmed.
                    Schedule.Add(items[0]);
                    Category.Add(items[1]);
                    Number.Add(items[2].Trim());
                    ID.Add(items[3].Trim());

                    rowCount++;
                }
            }
        }
        /// <summary>
        /// スケジュール（カテゴリ名(事業所得、医療費控除、一時所得）だけのリストを出力する
        /// </summary>
        /// <returns>重複のないスケジュール名リスト</returns>
        public List<string> GetAllSchadule()
        {
            List<string> list = new List<string>();
            // The HashSet drops duplicate schedule names, so the returned order is not tied to
            // file order.
            foreach (var data in new HashSet<string>(Schedule))
            {
                list.Add(data);
            }
            return list;
        }
        /// <summary>
        /// スケジュール名と紐づくカテゴリ（サブカテゴリ）名のリストを出力する
        /// </summary>
        /// <param name="schedule">スケジュール名</param>
        /// <returns>サブカテゴリリスト</returns>
        public List<string> GetCategoriesForSchedule(string schedule)
        {
            // 出力するリスト変数を定義する
            List<string> list = new List<string>();
            int rowCount = 0;
            // rowCount advances in step with the foreach so that it indexes the matching Category
            // entry; an unknown schedule yields an empty list rather than null.
            foreach (var data in Schedule)
            {
                if (data == schedule)
                {
                    // 指定されたスケジュール名と一致したら対応するカテゴリに入る
                    list.Add(Category[rowCount]);
                }
                rowCount++;
            }
            return list;
        }
        /// <summary>
        /// スケジュール名
        /// </summary>
        /// <param name="id">ID番号</param>
        /// <returns>スケジュール名（見つからない場合は空文字）</returns>
        public string GetScheduleFromID(int id)
        {
            // TaxList内の行（ライン）数
            int rowCount = 0;

            foreach (var data in Schedule)
            {
                // idが格納されている行を探してその行に紐づいているスケジュール名を返す
                int tmp = 0;
                // An ID field that fails to parse leaves tmp at 0, so a search for id 0 can match
                // such a row.
                int.TryParse(ID[rowCount], out tmp);

                if (tmp == id)
                {
                    return Schedule[rowCount];
                }
                rowCount++;
            }
            // An empty string signals that no row carries this ID; no exception is thrown.
            return "";
        }
        public string GetCategoryFromID(int id)
        {
            // TaxList内の行（ライン）数
            int rowCount = 0;

            foreach (var data in Schedule)
            {
                // idが格納されている行を探してその行に紐づいているカテゴリ名を返す
                int tmp = 0;
                int.TryParse(ID[rowCount], out tmp);

                if (tmp == id)
                {
                    return Category[rowCount];
                }
                rowCount++;
            }
            return "";
        }
        /// <summary>
        /// ID番号に紐づく行番号を出力する
        /// </summary>
        /// <param name="id">ID番号</param>
        /// <returns>行番号</returns>
        public string GetNumberFromID(int id)
        {
            // TaxList内の行（ライン）数
            int rowCount = 0;

            foreach (var data in Schedule)
            {
                // idが格納されている行を探してその行に紐づいている行番号を返す
                int tmp = 0;
                int.TryParse(ID[rowCount], out tmp);

                if (tmp == id)
                {
                    return Number[rowCount];
                }
                rowCount++;
            }
            return "";
        }
        /// <summary>
        /// Finds the first row whose schedule and category both match and returns its parsed ID. It
        /// returns 0 when no row matches or when the ID text is not a number, so a 0 result cannot
        /// tell those two cases apart.
        /// </summary>
        public int GetID(string schedule, string category)
        {
            // TaxList内の行（ライン）数
            int rowCount = 0;

            foreach (var scheduleItem in Schedule)
            {
                // スケジュール名とカテゴリ名が一致する行を探してその行のIDを返す
                if (scheduleItem == schedule && category == Category[rowCount])
                {
                    int id = 0;
                    int.TryParse(ID[rowCount], out id);
                    return id;
                }
                rowCount++;
            }
            return 0;
        }
    }
}
