/*
 * Supports a receipt manager by resolving the per-user data and image folders and loading a stored
 * receipt page image. The image is turned upright by its saved rotation and can have a focus
 * rectangle shaded on it. Receipts can also be exported to CSV, given column headings and sorted
 * by column identifier. LoadImage reads the file on a background task, asks the main thread
 * through InvokeOnMainThread for a BitmapInfo snapshot, and then lets RotateImage (with
 * CreateBitmap) and AppendFocusRect each replace the previous image. Column identifiers such as
 * "vendorCol" are shared by GetReceiptData, GetHeaderName and SortByColumn, so a new column needs
 * a case in each.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CoreGraphics;
using System.Collections.Generic;
using ReceiptDB.Model;
using System.Linq;
using System.Text;
using Foundation;
using AppKit;

namespace ScanManagerReceipt
{
    public static class ReceiptDataUtility
    {

        /// <summary>
        /// Cache for the bundle path; null until the property is first read.
        /// </summary>
        static string appBundlePath;
        public static string ScanSmartAppBundlePath
        {
            get 
            {
                // The path is a fixed location under /Applications, built once on first access;
                // nothing here checks that the bundle exists there.
                if (appBundlePath == null)
                {
                    appBundlePath = System.IO.Path.Combine("/Applications", "Mivolix Software/Mivolix ScanSmart.app");
                }
                return appBundlePath;
            }
        }

        /// <summary>
        /// Returns a three-level folder under the user's application-data folder and creates any
        /// missing levels. CreateDirectory does nothing when the folder already exists, so repeated
        /// calls just return the path.
        /// </summary>
        public static string GetReceiptDataFolder()
        {
            // DoNotVerify: .NET returns an empty path (the current folder) while ~/.config does not exist yet.
            var appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            var dir = Path.Combine(appdata, "Mivolix");
            dir = Path.Combine(dir, "ScanSmart");
            dir = Path.Combine(dir, "ReceiptManager");
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Image files named by database entries live in an "image" subfolder; both folders are
        /// created on demand.
        /// </summary>
        public static string GetReceiptDbImageFolder()
        {
            var receiptFolder = GetReceiptDataFolder();
            var dir = System.IO.Path.Combine(receiptFolder, "image");
            System.IO.Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Maps a stored rotation to degrees; any value outside the four cases falls back to 0.
        /// </summary>
        public static int GetAngle(RotateType type) 
        {
            switch (type) 
            {
                case RotateType.Degree_0:
                    return 0;
                case RotateType.Degree_180:
                    return 180;
                case RotateType.Degree_270:
                    return 270;
                case RotateType.Degree_90:
                    return 90;
            }

            return 0;
        }

        /// <summary>
        /// Loads page pageIndex of a receipt's images. A null controller, a null info (id 0 is
        /// used) or a page index past the end leaves imgInfo null, so path becomes the image folder
        /// itself. File.Exists is false for a directory, so the result then has a null Value and
        /// zero sizes. PixelWidth and PixelHeight describe the stored, unrotated bitmap even when
        /// the returned image was turned by 90 or 270 degrees.
        /// </summary>
        public static async Task<ESMImage> LoadImage(IDataBaseController _databaseController, ReceiptInfo info, DBRect focusRect = null, int pageIndex = 0)
        {
            var imgInfo = _databaseController?.EnumReceiptImages(info?.Id ?? 0L)
                                            ?.ElementAtOrDefault(pageIndex);
            var path = Path.Combine(GetReceiptDbImageFolder(), imgInfo?.ImageFile ?? string.Empty);

            NSImage img = null;
            BitmapInfo bmInfo = null;

            var pixelWidth = 0;
            var pixelHeight = 0;
            if (File.Exists(path))
            {
                // Decoding and drawing run on a pool thread, and only reads of the bitmap
                // representation go to the main thread. InvokeOnMainThread waits for its block, so
                // pixelWidth, pixelHeight and bmInfo are set before later steps use them. The main
                // thread must be free to run that block while this task waits.
                await Task.Run(() =>
                {
                    using (var memoryStream = new MemoryStream(File.ReadAllBytes(path)))
                    {
                        img = NSImage.FromStream(memoryStream);
                        // The first representation is taken as the bitmap; if it is another kind,
                        // the as-cast yields null.
                        var bmp = img.Representations()[0] as NSBitmapImageRep;
                        img.InvokeOnMainThread(() =>
                        {
                            pixelWidth = (int)(bmp?.PixelsWide).Value;
                            pixelHeight = (int)(bmp?.PixelsHigh).Value;

                            bmInfo = CreateBitmapInfo(bmp);
                        });
                    }

                    // Rotation runs before the focus rectangle is drawn so the rectangle lands on
                    // the upright image. The old image is disposed once the new one exists.
                    if (imgInfo.RotateType != RotateType.Degree_0)
                    {
                        var newImg = RotateImage(img, GetAngle(imgInfo.RotateType), bmInfo);

                        img.Dispose();
                        img = newImg;
                    }

                    if (focusRect != null)
                    {
                        // The stored rectangle is in unrotated pixel coordinates, so it is mapped
                        // with the pre-rotation width and height captured above.
                        focusRect = RotateRect(focusRect, imgInfo, pixelWidth, pixelHeight);
                        NSImage newImg = AppendFocusRect(img, focusRect);
                        img.Dispose();
                        img = newImg;
                    } 
                });
            }

            return new ESMImage {Value = img, PixelWidth = pixelWidth, PixelHeight = pixelHeight};
        }

        /// <summary>
        /// Snapshot of a bitmap representation's layout, read once on the main thread so
        /// CreateBitmap can build a matching blank bitmap. Width and Height are in pixels; Size is
        /// the point size. CreateBitmap rewrites Width, Height and Size in place for 90 and 270
        /// degree turns.
        /// </summary>
        class BitmapInfo
        {
            public int Width { get; set; }
            public int Height { get; set; }
            // NSInteger
            public nint BitsPerSample { get; internal set; }
            public nint SamplesPerPixel { get; internal set; }
            public bool HasAlpha { get; internal set; }
            public bool IsPlanar { get; internal set; }
            public string ColorSpaceName { get; internal set; }
            public nint BytesPerRow { get; internal set; }
            public nint BitsPerPixel { get; internal set; }
            public CGSize Size { get; internal set; }
        }

        /// <summary>
        /// Copies each property with a fallback for a missing representation: zero, false or an
        /// empty color-space name.
        /// </summary>
        private static BitmapInfo CreateBitmapInfo(NSBitmapImageRep bmp)
        {
            return new BitmapInfo
            {
                Width = (int)(bmp?.PixelsWide ?? 0),
                Height = (int)(bmp?.PixelsHigh ?? 0),
                BitsPerSample = bmp?.BitsPerSample ?? 0,
                SamplesPerPixel = bmp?.SamplesPerPixel ?? 0,
                HasAlpha = bmp?.HasAlpha ?? false,
                IsPlanar = bmp?.IsPlanar ?? false,
                ColorSpaceName = bmp?.ColorSpaceName ?? string.Empty,
                BytesPerRow = bmp?.BytesPerRow ?? 0,
                BitsPerPixel = bmp?.BitsPerPixel ?? 0,
                Size = bmp.Size
            };
        }

        /// <summary>
        /// Maps a rectangle given in the stored image's top-down pixel coordinates onto the image
        /// after rotation; pixelWidth and pixelHeight are the unrotated size. Take a 1000x800 image
        /// with X=100, Y=50, W=200, H=100. A 180 turn gives X=700, Y=650 at the same size. A 90
        /// turn gives X=800-50-100=650, Y=100, W=100, H=200. A 270 turn gives X=50,
        /// Y=1000-100-200=700, W=100, H=200.
        /// </summary>
        public static DBRect RotateRect(DBRect focusRect, ImageInfo imgInfo, int pixelWidth, int pixelHeight)
        {
            // Unrotated images return the same rectangle object; the other cases build a new
            // DBRect and leave the input untouched.
            if (imgInfo.RotateType == RotateType.Degree_0)
                return focusRect;

            switch (imgInfo.RotateType)
            {
                case RotateType.Degree_180:
                    focusRect = new DBRect(1, pixelWidth - focusRect.X - focusRect.Width, pixelHeight - focusRect.Y - focusRect.Height, focusRect.Width, focusRect.Height);
                    break;
                case RotateType.Degree_270:
                    focusRect = new DBRect(1, focusRect.Y, pixelWidth - focusRect.X - focusRect.Width, focusRect.Height, focusRect.Width);
                    break;
                case RotateType.Degree_90:
                    focusRect = new DBRect(1, pixelHeight - focusRect.Y - focusRect.Height, focusRect.X, focusRect.Height, focusRect.Width);
                    break;
            }

            return focusRect;
        }

        /// <summary>
        /// Draws the image onto a new canvas of its pixel size, then overlays the rectangle as a
        /// translucent fill and a stronger outline in the same blue. The input image is disposed
        /// and the new one returned.
        /// </summary>
        private static NSImage AppendFocusRect(NSImage img, DBRect focusRect)
        {
            var imgRep = (NSBitmapImageRep)img.Representations()[0];
            var imageScale = 1;
            // The point size is only a starting value; the block below replaces it with the pixel
            // dimensions, so one canvas unit equals one pixel. After RotateImage, the first
            // representation is the rotated bitmap.
            nfloat pixelsWidth = img.Size.Width;
            nfloat pixelsHeight = img.Size.Height;
            img.InvokeOnMainThread(() =>
            {
                pixelsWidth = imgRep.PixelsWide;
                pixelsHeight = imgRep.PixelsHigh;
            });
            var newImg = new NSImage(new CGSize(pixelsWidth, pixelsHeight));
            // LockFocus makes the new image the current drawing context, so
            // NSGraphicsContext.CurrentContext below refers to it until UnlockFocus.
            newImg.LockFocus();
            // draw image
            img.Draw(new CGRect(0, 0, pixelsWidth, pixelsHeight));
            // draw rectangle
            var currCtx = NSGraphicsContext.CurrentContext.CGContext;
            // Cocoa's origin is bottom-left while the rectangle's Y counts from the top, so Y is
            // flipped. With height 800, Y=50 and H=100, the rectangle starts at 650. imageScale is
            // fixed at 1.
            currCtx.AddRect(new CGRect(focusRect.X * imageScale, pixelsHeight - focusRect.Y * imageScale - focusRect.Height * imageScale, focusRect.Width * imageScale, focusRect.Height * imageScale));
            currCtx.SetFillColor(new CGColor(50 / 255.0f, 130 / 255.0f, 250 / 255.0f, 0.2f));
            currCtx.FillPath();

            // Filling consumes the current path, so the same rectangle is added again before
            // stroking.
            currCtx.AddRect(new CGRect(focusRect.X * imageScale, pixelsHeight - focusRect.Y * imageScale - focusRect.Height * imageScale, focusRect.Width * imageScale, focusRect.Height * imageScale));
            currCtx.SetStrokeColor(new CGColor(50 / 255.0f, 130 / 255.0f, 250 / 255.0f, 0.8f));
            currCtx.StrokePath();
            currCtx.Flush();
            newImg.UnlockFocus();

            img.Dispose();
            img = newImg;
            return img;
        }

        /// <summary>
        /// Rotates by drawing the image, centered, into a blank bitmap from CreateBitmap. For 90
        /// and 270 the transform angle is degrees minus 180, so 90 becomes -90 and 270 becomes 90;
        /// 180 is used as is.
        /// </summary>
        static NSImage RotateImage(NSImage img, int degrees, BitmapInfo bitmapInfo)
        {
            int rotationAngle = degrees;

            if (degrees != 180)
            {
                rotationAngle = degrees - 180;
            }
            // CGSize is a struct, so this keeps the original point size even though CreateBitmap
            // swaps bitmapInfo.Size for quarter turns.
            var size = bitmapInfo.Size;

            var rot = new NSAffineTransform();
            rot.RotateByDegrees(rotationAngle);

            var translate = new NSAffineTransform();

            // Must run before the translation below, which reads bitmapInfo.Size after
            // CreateBitmap has set it to the output canvas size.
            NSBitmapImageRep ri = CreateBitmap(img, degrees, bitmapInfo);
            translate.Translate(bitmapInfo.Size.Width / 2, bitmapInfo.Size.Height / 2);
            // The combined transform rotates about the origin and then moves to the canvas center,
            // so an image drawn around the origin ends up centered on the new canvas.
            rot.AppendTransform(translate);
            NSImage outputImage = new NSImage();
            NSGraphicsContext context = NSGraphicsContext.FromBitmap(ri);

            context.SaveGraphicsState();
            // The bitmap context becomes current so Concat and Draw target ri;
            // RestoreGraphicsState afterwards undoes the transform.
            NSGraphicsContext.CurrentContext = context;

            rot.Concat();

            var fromRect = new CGRect(0, 0, img.Size.Width, img.Size.Height);
            // The image is drawn centered on the origin at its original size; Copy replaces
            // destination pixels instead of blending.
            img.Draw(new CGRect(-size.Width / 2, -size.Height / 2, size.Width, size.Height), fromRect, NSCompositingOperation.Copy, 1);

            context.FlushGraphics();

            context.RestoreGraphicsState();

            // The returned image holds only the rotated bitmap representation and takes its size
            // from it.
            outputImage.AddRepresentation(ri);

            return outputImage;
        }

        /// <summary>
        /// Builds an empty bitmap for the rotated output on the main thread. An exception thrown
        /// there is captured and rethrown on the caller's thread after the synchronous block
        /// returns.
        /// </summary>
        static NSBitmapImageRep CreateBitmap(NSImage img, int degrees, BitmapInfo bitmapInfo)
        {
            NSBitmapImageRep ri = null;
            Exception error = null;
            img.InvokeOnMainThread(() =>
            {
                try
                {
                    // Quarter turns swap the pixel dimensions; this changes the caller's
                    // BitmapInfo, which later steps read.
                    if (degrees != 180)
                    {
                        var tmp = bitmapInfo.Width;
                        bitmapInfo.Width = bitmapInfo.Height;
                        bitmapInfo.Height = tmp;
                    }

                    // Three- and four-sample sources get a four-sample, alpha, non-planar,
                    // 32-bits-per-pixel layout; other sample counts copy the source layout. A null
                    // plane pointer lets AppKit allocate the pixels, and a row size of 0 lets it
                    // compute the stride.
                    if (bitmapInfo.SamplesPerPixel == (nint)3 || bitmapInfo.SamplesPerPixel == (nint)4)
                    {
                        // for PNG.
                        ri = new NSBitmapImageRep
                            (IntPtr.Zero,
                            (nint)bitmapInfo.Width,
                            (nint)bitmapInfo.Height,
                            bitmapInfo.BitsPerSample,
                            (nint)4,
                            true,
                            false,
                            bitmapInfo.ColorSpaceName,
                            (nint)0,
                            (nint)32);
                    }
                    else
                    {
                        ri = new NSBitmapImageRep
                            (IntPtr.Zero,
                            (nint)bitmapInfo.Width,
                            (nint)bitmapInfo.Height,
                            bitmapInfo.BitsPerSample,
                            bitmapInfo.SamplesPerPixel,
                            bitmapInfo.HasAlpha,
                            bitmapInfo.IsPlanar,
                            bitmapInfo.ColorSpaceName,
                            (nint)0,
                            bitmapInfo.BitsPerPixel);
                    }

                    // The point size follows the same swap as the pixel size.
                    if (degrees != 180)
                    {
                        ri.Size = new CGSize(bitmapInfo.Size.Height, bitmapInfo.Size.Width);
                    }
                    else
                    {
                        ri.Size = bitmapInfo.Size;
                    }

                    // Written back so RotateImage centers its translation on the new canvas.
                    bitmapInfo.Size = ri.Size;
                }
                catch (Exception e)
                {
                    error = e;
                }
            });

            // If any step above throws, the exception is rethrown here as the inner exception.
            // This includes an unsupported format or color space.
            if (error != null)
                throw new InvalidOperationException("Could not create the rotated bitmap.", error);
            return ri;
        }

        /// <summary>
        /// Overwrites any existing file because append is false. Encoding.UTF8 makes StreamWriter
        /// write a byte-order mark first. The header and the body take the same column order from
        /// cols.
        /// </summary>
        public static void WriteCSV(string path, IEnumerable<ReceiptInfo> items, string[] cols)
        {
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
            {
                WriteCSVHeader(sw, cols);
                WriteCSVBody(sw, items, cols);
            }
        }

        /// <summary>
        /// Each receipt becomes one line. Every field is wrapped in double quotes with inner quotes
        /// doubled, so 5" tape becomes "5"" tape". Fields are joined by commas, with none after the
        /// last, and an empty cols array gives empty lines.
        /// </summary>
        private static void WriteCSVBody(StreamWriter sw, IEnumerable<ReceiptInfo> items, string[] cols)
        {
            int colCount = cols.Length;
            StringBuilder sb = new StringBuilder();
            foreach (var line in items)
            {
                sb.Clear();
                for (int i = 0; i < colCount; ++i)
                {
                    sb.Append("\"");
                    sb.Append(GetReceiptData(line, cols[i]).Replace("\"", "\"\""));
                    sb.Append("\"");
                    if (i < colCount - 1)
                        sb.Append(",");
                }
                sw.WriteLine(sb);
            }
        }

        /// <summary>
        /// Returns the display text of one field; unknown identifiers give an empty string. Amounts
        /// use "0.00" in the current culture, so 12.5 prints as 12.50, and dates use the culture's
        /// short date pattern.
        /// </summary>
        private static string GetReceiptData(ReceiptInfo receipt, string colIdentifier)
        {
            switch (colIdentifier)
            {
				case "statusCol":           //! 리뷰 상태
					// Every status other than Reviewed is shown as not reviewed.
					if (receipt.Status != DocumentStatus.Reviewed)
						return ("RECEIPT_STATUS_NOT_REVIEWED").ToLocalize();
					else
						return ("RECEIPT_STATUS_REVIEWED").ToLocalize();
				case "sendCol":  //! 송신 기록
                    {
                        // Each export flag set in the bit field appends a service name and a
                        // slash, in fixed order, and the trailing slash is trimmed. Two set flags
                        // give "A/B" and none gives an empty string; the last service is appended
                        // without a slash.
                        string result = "";
                        if ((receipt.ExportedState & (int)ExportedService.QuickBooks) != 0)
                            result += "QuickBooks/";
                        if ((receipt.ExportedState & (int)ExportedService.Quicken) != 0)
                            result += "Quicken/";
                        if ((receipt.ExportedState & (int)ExportedService.TurboTax) != 0)
                            result += "TurboTax/";
                        if ((receipt.ExportedState & (int)ExportedService.Xero) != 0)
                            result += "Xero/";
                        if ((receipt.ExportedState & (int)ExportedService.Myob) != 0)
                            result += "MYOB Essentials";
						if (result != "" && result.Last() == '/')
						    result = result.TrimEnd('/');
						return result;
                    }
				case "documentTypeCol":			//! 문서 형태 
					// Any document type other than Receipt is shown as an invoice.
					if (receipt.DocumentType == AccountingDocumentType.Receipt)
						return ("RECEIPT_TYPE_RECEIPT").ToLocalize();
					else
						return ("RECEIPT_TYPE_INVOICE").ToLocalize();
				case "vendorCol":	//! 밴더
					return receipt.Vendor ?? string.Empty;
				case "salesTaxCol":	//! Sales tax
					return receipt.SalesTax ?? string.Empty;
				case "dateCol":		//! issueDate
					return receipt.DateIssued?.ToString ("d") ?? string.Empty;
				case "classificationCol":	//! 분류
					return receipt.Category ?? string.Empty;
				case "subClassificationCol":	//! sub 분류
					return receipt.SubCategory ?? string.Empty;
				case "currencyCol":		//! 통화
					return receipt.Currency ?? string.Empty;
				case "totalCol":	//! Total
					return string.Format("{0:0.00}", receipt.Total);
				case "taxCol":		//! Tax
					return string.Format("{0:0.00}", receipt.Tax);
				case "invoiceNoCol":
					return receipt.InvoiceNo ?? string.Empty;
				case "termsCol":
					// Receipts get an empty NSString, converted implicitly to string; other types
					// get their terms.
					if (receipt.DocumentType == AccountingDocumentType.Receipt)
						return new NSString("");
					else
						return string.Format("{0}", receipt.Terms);
				case "dueDateCol":
					return receipt.DueDate?.ToString("d") ?? string.Empty;
				case "pstCol":			//! PST
					return string.Format("{0:0.00}", receipt.Tax_PST);
				case "gstCol":			//! GST
					return string.Format("{0:0.00}", receipt.Tax_GST);
				case "qstCol":			//! QST
					return string.Format("{0:0.00}", receipt.Tax_QST);
				case "hstCol":			//! HST
					return string.Format("{0:0.00}", receipt.Tax_HST);
				case "otherCol":		//! 기타
					return string.Format("{0:0.00}", receipt.Tax_Other);
				case "taxTypeCol":		//! 세금구분
					return LocalizeManager.Instance.GetTaxTypeString(receipt.TaxCategory);
				case "tipCol":		//! chip
					// Tip is left empty for invoices and formatted for every other type.
					if(receipt.DocumentType == AccountingDocumentType.Invoice)
					{
						return new NSString("");
					}
					else
					{
						return string.Format("{0:0.00}", receipt.Tip);
					}
				case "cardTypeCol":	//!카드 타입
					return receipt.CardType ?? string.Empty;
				case "cardNumberCol":	//! 카드 번호
					return receipt.CardNumber ?? string.Empty;
				case "paymentMethodCol":	//! 지불수단
					return receipt.PaymentMethod ?? string.Empty;
				case "typeCol":	//! 타입
					return LocalizeManager.Instance.GetExpenseTypeString(receipt.ExpenseType);
				case "dateAddedCol":	//! 리뷰 추가일
					// Creation and modification stamps join the current culture's short date and
					// short time.
					return  $"{receipt.CreatedDate.ToShortDateString()} {receipt.CreatedDate.ToShortTimeString()}";
				case "dateModifiedCol":	//! 리뷰 마지막 수정일
					return $"{receipt.ModifiedDate.ToShortDateString()} {receipt.ModifiedDate.ToShortTimeString()}";
				case "commentCol":		//! 비고
					return receipt.Comments ?? string.Empty;
				case "payAccountCol":
					return receipt.PaymentAccount ?? string.Empty;
				case "descriptionCol":
					return receipt.Description ?? string.Empty;
				default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gives the column heading text, mostly from localized strings and partly fixed English.
        /// longName only matters for the document-type column, whose short heading is a single
        /// space; WriteCSVHeader asks for the long form.
        /// </summary>
        public static string GetHeaderName(string colIdentifier, bool longName = false)
        {
            switch (colIdentifier)
            {
                case "statusCol":           //! 리뷰 상태
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_REVIEW_STATUS");
                case "sendCol":          //! 송수신 기록
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_UPLOADSTATUS");
                case "documentTypeCol":
                    return (longName == true) ? "Document type" : " ";
                case "vendorCol":           //! 밴더
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_VENDOR");
                case "dateCol":             //! 날짜
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_ISSUE_DATE");
                case "classificationCol":   //! 분류
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_CLASS");
                case "subClassificationCol": //! Sub-분류
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_SUBCLASS");
                case "currencyCol":         //! 통화
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_CURRENCY");
                case "totalCol":            //! Total
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_TOTAL");
                case "taxCol":              //! Tax
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_TAX");
                case "salesTaxCol":			//! Sales tax
                    return LocalizeManager.Instance.GetLocalizedString("SALESTAX");
                case "invoiceNoCol":		//! invoice no
                    return "Invoice No.";
                case "dueDateCol":			//! due date
                    return "Due date";
                case "termsCol":			//! terms
                    return "Terms";
                case "pstCol":              //! PST
                    return "PST";
                case "gstCol":              //! GST
                    return "GST";
                case "qstCol":              //! QST
                    return "QST";
                case "hstCol":              //! HST
                    return "HST";
                case "otherCol":            //! 기타
                    return "Other";
                case "taxTypeCol":          //! 세금 구분
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_TAX_CATEGORY");
                case "tipCol":              //! chip
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_CHIP");
                case "cardTypeCol":         //! 카드 종류
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_CARD_TYPE");
                case "cardNumberCol":       //! 카드 번호
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_CARD_NUMBER");
                case "paymentMethodCol":    //! 지불수단
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_METHOD");
                case "typeCol":              //! 종류
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_TYPE");
                case "dateAddedCol":        //! 리뷰 추가일
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_ADDED_DAY");
                case "dateModifiedCol":     //! 리뷰 마지막 수정일
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_MODIFIED_DAY");
                case "commentCol":          //! 비고
                    return LocalizeManager.Instance.GetLocalizedString("RECEIPT_CARD_COMMENT");
				case "payAccountCol":		//! 지불 계좌
					return "Pay account";
				case "descriptionCol":
					return "Description";
				default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Writes one line of quoted headings in cols order, separated by commas.
        /// </summary>
        private static void WriteCSVHeader(StreamWriter sw, string[] cols)
        {
            StringBuilder sb = new StringBuilder();
            int colCount = cols.Length;
            for (int i = 0; i < colCount; ++i)
            {
                sb.Append("\"" + GetHeaderName(cols[i], true) + "\"");
                if (i < colCount - 1)
                    sb.Append(",");
            }
            sw.WriteLine(sb);
        }

		/// <summary>
		/// Extension helper that picks OrderBy or OrderByDescending on the selector's key. Both
		/// sorts are stable, so equal keys keep their input order, and the result is deferred until
		/// enumerated. With the default comparer, null keys sort first when ascending.
		/// </summary>
		static IEnumerable<T> SortByColumnWithSelector<T,TResult>(this IEnumerable<T>itemList, bool isAscending, Func<T, TResult> func)
		{
			if (isAscending)
				return itemList.OrderBy(func);
			else
				return itemList.OrderByDescending(func);
		}

		/// <summary>
		/// Sorts by the field matching the identifier. Identifiers with no case here, such as
		/// pstCol through otherCol or unknown names, fall through and return the input unchanged.
		/// Tax type and expense type sort by their localized text, so the order follows the current
		/// language.
		/// </summary>
		public static IEnumerable<ReceiptInfo> SortByColumn(string colIdentifier, IEnumerable<ReceiptInfo> itemList, bool isAscending)
        {
			try
			{		
				switch(colIdentifier)
				{
					case "statusCol":           //! 리뷰 상태
						return itemList.SortByColumnWithSelector (isAscending, (r) => r.Status);
					case "sendCol":          //! 송수신 기록
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.ExportedState);
					case "documentTypeCol":
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.DocumentType);
					case "vendorCol":           //! 밴더
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.Vendor);
					case "salesTaxCol":			//! Sales tax
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.SalesTax);
					case "invoiceNoCol":		//! invoice no
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.InvoiceNo);
					case "termsCol":			//! terms
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.Terms);
					case "dueDateCol":			//! due date
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.DueDate);
					case "dateCol":             //! 날짜
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.DateIssued);
					case "classificationCol":   //! 분류
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.Category);
					case "subClassificationCol": //! Sub-분류
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.SubCategory);
					case "currencyCol":         //! 통화
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.Currency);
					case "totalCol":            //! Total
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.Total);
					case "taxCol":              //! Tax
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.Tax);
					case "tipCol":              //! chip
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.Tip);
					case "cardTypeCol":         //! 카드 종류
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.CardType);
					case "cardNumberCol":       //! 카드 번호
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.CardNumber);
					case "paymentMethodCol":    //! 지불수단
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.PaymentMethod);
					case "taxTypeCol":          //! 세금 구분
						return itemList.SortByColumnWithSelector(isAscending, (r) => (string)LocalizeManager.Instance.GetTaxTypeString(r.TaxCategory));
					case "dateAddedCol":        //! 리뷰 추가일
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.CreatedDate);
					case "dateModifiedCol":     //! 리뷰 마지막 수정일
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.ModifiedDate);
					case "commentCol":          //! 비고
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.Comments);
					case "typeCol":              //! 종류
						return itemList.SortByColumnWithSelector(isAscending, (r) => (string)LocalizeManager.Instance.GetExpenseTypeString(r.ExpenseType));
					case "payAccountCol":
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.PaymentAccount);
					case "descriptionCol":
						return itemList.SortByColumnWithSelector(isAscending, (r) => r.Description);
				}
			}
			catch (Exception)
			{}

			return itemList;
		}
	}
}
