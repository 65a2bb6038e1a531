/*
 * Drives adding receipts from image and PDF files, re-reading a receipt's page with OCR, and the
 * page preview of the running app, then checks what the database and the image folder hold
 * afterwards. Test images and PDFs are made by running ImageMagick's convert and Ghostscript's gs
 * as external processes, and actions whose menu items are disabled are sent straight to their
 * target by selector. Work the app does asynchronously is awaited by polling with WaitFor, and
 * each test deletes the receipts it created through app.Main.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using Enterprise.Tests.Ocr;
using Foundation;
using Mivolix.OCR.Accounting;
using ObjCRuntime;
using ReceiptDB.Model;
using ScanManagerReceipt;
using Xunit;

namespace Enterprise.Tests.App007
{
    /// <summary>
    /// Add from files, re-OCR with a language, the image preview, through the running app.
    /// </summary>
    [Collection("App007")]
    public class ImportPreviewTests
    {
        private readonly AppFixture app;

        public ImportPreviewTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Fetched on the main thread each time it is read; tests copy it to a local before waiting
        /// on it.
        /// </summary>
        private ReceiptListViewController List => app.OnMain(() => app.Main.ChildViewControllers.OfType<ReceiptListViewController>().First());

        /// <summary>
        /// Reads all receipts afresh and filters them by vendor, so a re-read receipt shows up as
        /// soon as OCR has stored its new vendor.
        /// </summary>
        private ReceiptInfo[] Receipts(string vendor) => app.OnMain(() => app.Main.DataBase.Receipts().Where(r => r.Vendor == vendor).ToArray());

        /// <summary>
        /// SendAction delivers the selector straight to the given target, so the menu item and its
        /// enabled state play no part.
        /// </summary>
        private void Send(string selector, NSObject target) => app.OnMain(() => NSApplication.SharedApplication.SendAction(new Selector(selector), target, null));

        /// <summary>
        /// Polls every 200 ms until the condition holds or the deadline passes, then asserts the
        /// condition once more, so a condition that turns true just after the last poll still
        /// passes and a timeout fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int seconds = 120)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < end)
            {
                Thread.Sleep(200);
            }
            Assert.True(condition());
        }

        private static string Convert(params string[] args)
        {
            using (var p = Process.Start("/usr/bin/convert", args))
            {
                p.WaitForExit();
            }
            // By convert's own convention the last argument is the output file, which is why it is
            // returned as the path.
            return args[args.Length - 1];
        }

        /// <summary>A PDF with one page of text lines per array, written by ghostscript.</summary>
        private static string Pdf(string dir, params string[][] pages)
        {
            // Each page is 600 by 400 points and uses 28-point Helvetica.
            var ps = new System.Text.StringBuilder("%!PS\n<< /PageSize [600 400] >> setpagedevice /Helvetica findfont 28 scalefont setfont\n");
            foreach (var lines in pages)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    // Lines start at y 350 and step down 45 points, so the fifth line sits at 170,
                    // still on the page.
                    ps.Append($"40 {350 - i * 45} moveto ({lines[i]}) show\n");
                }
                ps.Append("showpage\n");
            }
            // The file name is fixed, so a second call in the same folder overwrites the first
            // PDF.
            string path = Path.Combine(dir, "pages.pdf");
            File.WriteAllText(path + ".ps", ps.ToString());
            // Ghostscript turns the PostScript written beside the PDF into the PDF itself; -o sets
            // the output file and implies batch mode.
            using (var p = Process.Start("gs", new[] { "-q", "-sDEVICE=pdfwrite", "-o", path, path + ".ps" }))
            {
                p.WaitForExit();
            }
            return path;
        }

        [Fact]
        public void AddFromFiles_JpegAndTwoPagePdf_OneReceiptPerPage()
        {
            string dir = OcrImage.NewFolder();
            // The OCR image is made in its own folder and then converted to a JPEG in this one,
            // beside the PDF.
            string jpeg = Convert(OcrImage.Make(OcrImage.NewFolder(), "KIWIMART", "03/15/2019 10:42", "TOTAL 12.34"), Path.Combine(dir, "r.jpg"));
            // Two pages, a receipt and an invoice, so one PDF yields two receipts of different
            // document types.
            string pdf = Pdf(dir, new[] { "PEARMART", "03/16/2019 09:10", "TOTAL 5.60" },
                new[] { "Fig Supply Co.", "INVOICE", "Invoice #: INV-4711", "Terms: Net 30", "Total Due $108.00" });
            var list = List;
            int before = app.OnMain(() => app.Main.DataBase.Receipts().Count());

            Headless.OpenPanelAnswers.Enqueue(new[] { jpeg, pdf });
            // The add menu sits behind the licence check (the stand-in refuses): its item's action is sent directly.
            Send("fromFileMenuItemClicked:", list);
            // Three new receipts are expected, one for the JPEG and one per PDF page; the wait
            // also requires the list to stop being busy, so the checks do not run while the import
            // is still going.
            WaitFor(() => app.OnMain(() => !list.IsBusy && app.Main.DataBase.Receipts().Count() == before + 3));

            // The three highest ids are taken in ascending order, and the asserts below expect
            // that order to follow the file and page order.
            var added = app.OnMain(() => app.Main.DataBase.Receipts().OrderByDescending(r => r.Id).Take(3).Reverse().ToArray());
            Assert.Equal("KIWIMART", added[0].Vendor);
            Assert.Equal(12.34m, added[0].Total);
            Assert.Equal("PEARMART", added[1].Vendor);
            Assert.Equal(AccountingDocumentType.Receipt, added[1].DocumentType);
            Assert.Equal(AccountingDocumentType.Invoice, added[2].DocumentType);
            Assert.Equal(108.00m, added[2].Total);
            string imageFolder = ReceiptDataUtility.GetReceiptDbImageFolder();
            foreach (var r in added)
            {
                // Each new receipt has exactly one page, and that page's image file exists in the
                // image folder.
                var page = Assert.Single(app.Main.EnumReceiptImages(r.Id));
                Assert.True(File.Exists(Path.Combine(imageFolder, page.ImageFile)));
            }
            // The first new receipt opens in the editor; back to the list.
            var editor = app.OnMain(() => app.Main.ChildViewControllers.OfType<EditReceiptViewController>().FirstOrDefault());
            // The editor's selected index refers to a row of the list, and that row must be the
            // JPEG's receipt.
            Assert.Equal("KIWIMART", app.OnMain(() => list.ReceiptList[editor.SelectedIndex].Vendor));
            Send("returnButtonTapped:", editor);
            foreach (var r in added)
            {
                app.OnMain(() => app.Main.DeleteReceipt((int)r.Id));
            }
        }
    
        [Fact]
        public void AddFromFiles_UnreadablePdf_IsReportedAndAddsNothing()
        {
            string pdf = Path.Combine(OcrImage.NewFolder(), "broken.pdf");
            File.WriteAllText(pdf, "not a PDF");
            var list = List;
            int before = app.OnMain(() => app.Main.DataBase.Receipts().Count());
            // Alerts already recorded are counted so that only a new alert ends the wait.
            int alerts = Headless.ShownAlerts.Count;

            Headless.OpenPanelAnswers.Enqueue(new[] { pdf });
            Send("fromFileMenuItemClicked:", list);
            // Waits up to 30 seconds for a new alert and an idle list.
            WaitFor(() => Headless.ShownAlerts.Count > alerts && app.OnMain(() => !list.IsBusy), 30);

            // The count is unchanged, so the unreadable file added no receipt.
            Assert.Equal(before, app.OnMain(() => app.Main.DataBase.Receipts().Count()));
        }

        /// <summary>A receipt whose pages are the given images, copied into the image folder under new names.</summary>
        private ReceiptInfo AddReceipt(string vendor, params string[] images)
        {
            string folder = ReceiptDataUtility.GetReceiptDbImageFolder();
            var pages = images.Select(image =>
            {
                // Each page gets a new GUID name in the image folder, so several receipts can use
                // the same source image.
                string name = Guid.NewGuid().ToString();
                File.Copy(image, Path.Combine(folder, name));
                return new ImageInfo(0, 0, name, string.Empty);
            }).ToArray();
            return app.OnMain(() =>
            {
                // Stored as reviewed with the given vendor, so a test can see OCR change both.
                var receipt = app.Main.DataBase.AddReceipt(new ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = vendor, Status = DocumentStatus.Reviewed }, pages);
                List.UpdateTableView();
                return receipt;
            });
        }

        private void Select(ReceiptInfo receipt)
        {
            var list = List;
            // FindIndex gives -1 when the receipt is not in the list.
            app.OnMain(() => list.SelectedIndex = list.ReceiptList.FindIndex(r => r.Id == receipt.Id));
        }

        [Fact]
        public void ReOcr_WithAustralianEnglish_RereadsPageAndNeedsReview()
        {
            // A day-first date and a tax line; the asserts expect the date to be read day-first
            // and the tax to be taken from that line.
            string image = OcrImage.Make(OcrImage.NewFolder(), "WOOLWORTHS", "15/03/2019 10:42", "Total 22.00", "Total includes GST 2.00");
            var receipt = AddReceipt("REOCR-ME", image);
            Select(receipt);

            // Re-reads the selected receipt, so Select has to run first.
            Send("ocrAsAuTapped:", List);
            // The receipt keeps its id, and the wait ends once the new vendor is stored on it.
            WaitFor(() => Receipts("WOOLWORTHS").Any(r => r.Id == receipt.Id));

            var read = Receipts("WOOLWORTHS").Single(r => r.Id == receipt.Id);
            Assert.Equal(new DateTime(2019, 3, 15), read.DateIssued);
            Assert.Equal(22.00m, read.Total);
            Assert.Equal(2.00m, read.Tax);
            Assert.Equal("AUD", read.Currency);
            // A re-read receipt goes back to not reviewed, although it was stored as reviewed.
            Assert.Equal(DocumentStatus.NotReviewed, read.Status);
            app.OnMain(() => app.Main.DeleteReceipt((int)receipt.Id));
        }

        [Fact]
        public void Preview_PagesThroughZoomsRotatesAndDeletesPage()
        {
            string dir = OcrImage.NewFolder();
            // Two blank pages of different shapes, so the shown image size tells which page is on
            // screen and how it is turned.
            var receipt = AddReceipt("PREVIEW-TWO", Convert("-size", "200x100", "xc:white", Path.Combine(dir, "a.png")),
                Convert("-size", "120x300", "xc:white", Path.Combine(dir, "b.png")));
            var list = List;
            // preview is read from a private field of the list controller.
            var preview = (ImagePreviewController)typeof(ReceiptListViewController).GetField("preview", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
            var shown = app.OnMain(() => StartTests.FindView<PreviewScrollView>(list.View));
            // Gives the size as width x height, or an empty string while no image is shown.
            Func<string> size = () => app.OnMain(() => shown.Image == null ? "" : $"{shown.Image.Size.Width}x{shown.Image.Size.Height}");
            Select(receipt);
            WaitFor(() => size() == "200x100", 20);

            Send("OnNextButtonTapped:", preview);
            WaitFor(() => size() == "120x300", 20);
            int scale = app.OnMain(() => preview.Scale);
            Send("OnPushZoomIn:", preview);
            // One zoom-in step raises Scale by 10.
            Assert.Equal(scale + 10, app.OnMain(() => preview.Scale));

            Send("rotateRightMenuPressed:", preview);
            // A right turn of the 120x300 page shows it as 300x120 and stores RotateType.Right on
            // page 1.
            WaitFor(() => size() == "300x120", 20);
            Assert.Equal(RotateType.Right, app.Main.EnumReceiptImages(receipt.Id).ElementAt(1).RotateType);

            // The second page's file name is read before the deletion, so the test can check that
            // the file goes with the page.
            string second = app.Main.EnumReceiptImages(receipt.Id).ElementAt(1).ImageFile;
            Send("deletePageMenuPressed:", preview);
            Assert.Single(app.Main.EnumReceiptImages(receipt.Id));
            Assert.False(File.Exists(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), second)));
            Assert.Equal(1, app.OnMain(() => preview.TotalPageCount));
            // After the deletion the preview falls back to the first page, which is 200x100.
            WaitFor(() => size() == "200x100", 20);
            app.OnMain(() => app.Main.DeleteReceipt((int)receipt.Id));
        }

        /// <summary>
        /// Steps of the rotate buttons add up modulo 360, and the preview turns the page's pixels: the black corner
        /// drawn top left of a 120x300 page ends where the turn puts it.
        /// </summary>
        [Theory]
        [InlineData(1, 0, 285, 15)]
        [InlineData(0, 1, 15, 105)]
        [InlineData(2, 0, 105, 285)]
        [InlineData(1, 1, 15, 15)]
        public void Rotate_StepsAddUpAndPreviewTurnsPixels(int clockwise, int counterClockwise, int x, int y)
        {
            // A 30x30 black square fills the top-left corner of a 120x300 white page, centred at
            // 15,15. One clockwise turn makes the page 300x120 with the square top right at
            // 285,15; one counter-clockwise turn puts it bottom left at 15,105; two clockwise
            // turns give 120x300 with it at 105,285; one turn each way cancels out.
            string page = Convert("-size", "120x300", "xc:white", "-fill", "black", "-draw", "rectangle 0,0 29,29", Path.Combine(OcrImage.NewFolder(), "p.png"));
            var receipt = AddReceipt("ROTATE-ME", page);
            for (int i = 0; i < clockwise + counterClockwise; i++)
            {
                // The clockwise steps run first and then the counter-clockwise ones, all on page
                // 0.
                app.OnMain(() => app.Main.Rotate(receipt, 0, i < clockwise ? RotateType.Clockwise : RotateType.CounterClockwise));
            }

            // LoadImage is waited on by blocking on Result, and the image is disposed after the
            // checks.
            using (var image = ReceiptDataUtility.LoadImage(app.Main, receipt).Result)
            {
                // The first representation is taken as a bitmap and encoded to PNG, so ImageSharp
                // can read its pixels.
                var png = ((NSBitmapImageRep)image.Value.Representations()[0]).RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, null);
                using (var pixels = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(png.ToArray()))
                {
                    Assert.True(pixels[x, y].R < 64, "black at the turned corner");
                    // The point mirrored through the centre must be white, so a page that is black
                    // all over does not pass.
                    Assert.True(pixels[pixels.Width - 1 - x, pixels.Height - 1 - y].R > 192, "white opposite");
                }
            }
            app.OnMain(() => app.Main.DeleteReceipt((int)receipt.Id));
        }

        [Fact]
        public void DeletePage_OnlyPageIsKeptWithItsFile()
        {
            var receipt = AddReceipt("ONE-PAGE", Convert("-size", "50x50", "xc:white", Path.Combine(OcrImage.NewFolder(), "p.png")));
            var page = app.Main.EnumReceiptImages(receipt.Id).Single();

            // Deleting page 0 of a receipt that has only that page is expected to leave the page
            // in place.
            app.OnMain(() => app.Main.DeleteReceiptPage(receipt, 0));

            Assert.Single(app.Main.EnumReceiptImages(receipt.Id));
            // The page's file is kept as well.
            Assert.True(File.Exists(Path.Combine(ReceiptDataUtility.GetReceiptDbImageFolder(), page.ImageFile)));
            app.OnMain(() => app.Main.DeleteReceipt((int)receipt.Id));
        }

        /// <summary>
        /// A sideways page marked turned right is read turned (the engine gets the angle), and the vendor's box is
        /// kept on the stored sideways image: near its left edge, low down, taller than wide.
        /// </summary>
        [Fact]
        public void ReOcr_PageTurnedRight_ReadsTurnedPageAndBoxesStayOnStoredImage()
        {
            string upright = OcrImage.Make(OcrImage.NewFolder(), "SIDEWAYS MART", "03/15/2019 10:42", "TOTAL 9.99");
            // The upright receipt turned 90 degrees counter-clockwise is stored sideways, and the
            // clockwise rotation mark turns it upright again for reading.
            var receipt = AddReceipt("TURNED", Convert(upright, "-rotate", "-90", Path.Combine(OcrImage.NewFolder(), "s.png")));
            app.OnMain(() => app.Main.Rotate(receipt, 0, RotateType.Clockwise));

            // Called directly instead of through an action, and the result is read straight after
            // the call returns.
            app.Main.DoOcr((int)receipt.Id, 0, AccountingOcrLanguage.EN_US, AccountingOcrType.Receipt);

            var read = app.Main.GetReceipt((int)receipt.Id);
            Assert.Equal("SIDEWAYS MART", read.Vendor);
            Assert.Equal(9.99m, read.Total);
            // The vendor box is in the stored sideways image's coordinates: the top line of the
            // upright page now runs up the left edge, starting low down, so the box lies near x 0,
            // reaches below y 300 and is taller than wide.
            Assert.InRange(read.VendorRect.X, 0, 120);
            Assert.True(read.VendorRect.Y + read.VendorRect.Height > 300 && read.VendorRect.Height > read.VendorRect.Width, $"{read.VendorRect.X},{read.VendorRect.Y} {read.VendorRect.Width}x{read.VendorRect.Height}");
            app.OnMain(() => app.Main.DeleteReceipt((int)receipt.Id));
        }
}
}
