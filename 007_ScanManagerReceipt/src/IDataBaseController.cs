using System.Collections.Generic;
using Mivolix.OCR.Accounting;
using ReceiptDB;
using ReceiptDB.Model;

namespace ScanManagerReceipt
{
    /// <summary>
    /// What the screens and windows ask of the main view controller: the open receipt database
    /// and the page operations that go through it.
    /// </summary>
    public interface IDataBaseController
    {
        ReceiptDataBase DataBase { get; }

        IEnumerable<ImageInfo> EnumReceiptImages(long receiptId);

        void InitDatabase();

        void DoOcr(int id, int pageIndex = 0, AccountingOcrLanguage? receiptOcrType = null, AccountingOcrType ocrType = AccountingOcrType.Commercial);

        void Rotate(ReceiptInfo receipt, int index, RotateType rotation);

        void DeleteReceiptPage(ReceiptInfo receipt, int index);
    }
}
