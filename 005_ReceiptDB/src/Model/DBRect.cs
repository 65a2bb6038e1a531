using System;

namespace ReceiptDB.Model
{
    /// <summary>
    /// Rectangle information
    /// Rectangle情報
    /// </summary>
    public class DBRect
    {
        /// <summary>
        /// Target image page
        /// 対象になるimage page
        /// </summary>
        public int Page { get; set; } = 1;

        /// <summary>
        /// X position
        /// X座標
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Y position
        /// Y座標
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// Width
        /// 横幅
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height
        /// 高さ
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Initialize
        /// 初期化
        /// </summary>
        public DBRect()
        {
        }

        /// <summary>
        /// Initialize
        /// 初期化
        /// </summary>
        /// <param name="page">Target image page</param>
        /// <param name="x">X position</param>
        /// <param name="y">Y position</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        public DBRect(int page, int x, int y, int width, int height)
        {
            Page = page;
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// DBに保存する文字列の生成
        /// </summary>
        /// <returns></returns>
        public string DataBaseString()
        {
            // An all-zero rectangle is stored as an empty string whatever its Page, so it reads
            // back through Create as null instead of a rectangle.
            if (X == 0 && Y == 0 && Width == 0 && Height == 0)
            {
                return string.Empty;
            }
            // Field order is Page, X, Y, Width, Height, and Create relies on it; for example page
            // 2 at (10, 20) sized 30 by 40 gives "2,10,20,30,40".
            return $"{Page},{X},{Y},{Width},{Height}";
        }

        /// <summary>
        /// DBから取り出した文字列をDBRectに戻す
        /// </summary>
        /// <param name="databaseString"></param>
        /// <returns></returns>
        public static DBRect Create(string databaseString)
        {
            // Null, empty, or any count other than five fields gives null; a field that is not an
            // integer makes int.Parse throw.
            if (!string.IsNullOrEmpty(databaseString))
            {
                string[] Values = databaseString.Split(',');
                if (Values.Length == 5)
                {
                    return new DBRect()
                    {
                        Page = int.Parse(Values[0]),
                        X = int.Parse(Values[1]),
                        Y = int.Parse(Values[2]),
                        Width = int.Parse(Values[3]),
                        Height = int.Parse(Values[4]),
                    };
                }
            }
            return null;
        }
    }
}
