/*
 * Reads only the Id column of a database row into a long, converted with the invariant culture so
 * locale settings cannot change the result.
 */
using ReceiptDB.Helper;
using System.Collections.Generic;
using System.Globalization;

namespace ReceiptDB.Model
{
    /// <summary>
    /// Idを持つためのクラス
    /// </summary>
    sealed class IdInfo
    {
        public long Id { get; set; }

        public IdInfo(Dictionary<string, object> dic)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            Id = DataBaseHelper.KeyValue(dic, "Id", x => x.ToInt64(ci));
        }
    }
}
