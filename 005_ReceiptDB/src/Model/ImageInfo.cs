/*
 * Describes one image page of a receipt, tying the image file to the file used for OCR, a page
 * number and a rotation. Each property writes through SetProperty from NotificationModelBase, so
 * PropertyChanged fires only when a value actually changes. It is built either from explicit
 * values or from a database row dictionary whose numbers are converted with the invariant culture.
 */
using ReceiptDB.Helper;
using System.Collections.Generic;
using System.Globalization;

namespace ReceiptDB.Model
{
    /// <summary>
    /// Image file information
    /// 画像ファイル情報
    /// </summary>
    public class ImageInfo : NotificationModelBase
    {
        long _id;
        long _receiptId;
        /// <summary>
        /// Defaults to 1, so the four-argument constructor, which never sets it, yields page 1.
        /// </summary>
        long _pageNumber = 1;
        RotateType _rotateType;
        string _imageFile;
        string _ocrTargetFile;

        /// <summary>
        /// Id
        /// </summary>
        public long Id { get => _id; private set => SetProperty(ref _id, value); }
        /// <summary>
        /// Receipt Id
        /// </summary>
        public long ReceiptId { get => _receiptId; set => SetProperty(ref _receiptId, value); }
        /// <summary>
        /// 何ページ目か
        /// </summary>
        public long PageNumber { get => _pageNumber; private set => SetProperty(ref _pageNumber, value); }
        /// <summary>
        /// 回転情報
        /// </summary>
        public RotateType RotateType { get => _rotateType; set => SetProperty(ref _rotateType, value); }
        /// <summary>
        /// Image file
        /// </summary>
        public string ImageFile { get => _imageFile; private set => SetProperty(ref _imageFile, value); }
        /// <summary>
        /// Corresponding OCR file
        /// OCRに対応するファイル
        /// </summary>
        public string OCRTargetFile { get => _ocrTargetFile; private set => SetProperty(ref _ocrTargetFile, value); }

        /// <summary>
        /// Initialize
        /// 初期化
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="receiptId">Receipt Id</param>
        /// <param name="imageFile">Image file</param>
        /// <param name="ocrTargetFile">Corresponding OCR file</param>
        public ImageInfo(long id, long receiptId, string imageFile, string ocrTargetFile)
        {
            // RotateType is not set here, so it keeps the enum's default zero value.
            Id = id;
            ReceiptId = receiptId;
            ImageFile = imageFile;
            OCRTargetFile = ocrTargetFile;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="dic"></param>
        public ImageInfo(Dictionary<string, object> dic)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            // Field initializers run before this body, so each value read here replaces the
            // defaults, including page 1.
            Id = DataBaseHelper.KeyValue(dic, "Id", x => x.ToInt64(ci));
            ReceiptId = DataBaseHelper.KeyValue(dic, "ReceiptId", x => x.ToInt64(ci));
            PageNumber = DataBaseHelper.KeyValue(dic, "PageNumber", x => x.ToInt64(ci));
            // The stored integer is cast straight to RotateType; a C# enum cast does not check
            // that the number matches a defined member.
            RotateType = DataBaseHelper.KeyValue(dic, "RotateType", x => (RotateType)x.ToInt32(ci));
            ImageFile = DataBaseHelper.KeyValue(dic, "ImageFile", x => x.ToString());
            OCRTargetFile = DataBaseHelper.KeyValue(dic, "OCRTargetFile", x => x.ToString());
        }
    }
}
