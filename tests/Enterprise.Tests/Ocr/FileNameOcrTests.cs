/*
 * Runs the file-name and directory OCR on generated document images and checks the date, file-name
 * suggestions and word boxes it returns. Ocr builds a parameter from the folder, user keywords and
 * a fixed page size, then opens an English Document-type context on the given engine folder. It
 * returns DoOcr's result and disposes the context afterwards. The last theory builds broken engine
 * folders to show that every engine failure ends in a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mivolix.OCR.FileName_Directory;
using Mivolix.OCR.Parameter;
using Xunit;

namespace Enterprise.Tests.Ocr
{
    public class FileNameOcrTests
    {
        private static FileNameDirectoryOcredData Ocr(string engineDir, string dir, string image, params string[] keywords)
        {
            // The image size tells the engine the page is 2550 by 3300 pixels at resolution 300.
            var param = new FileNameDirectoryOcrParameter()
            {
                CurrentDirectory = dir,
                UserFilenameKeyword = keywords,
                OCRImageSizeInfo = new OCRImageSizeInfo() { width = 2550, height = 3300, resolution = 300 },
            };
            using (var ctx = FileNameDirectoryOcrContextFactory.Create(engineDir, engineDir,
                new List<OCRLanguage> { OCRLanguage.English }, FileNameDirectoryOcrType.Document))
            {
                return ctx.DoOcr(image, param);
            }
        }

        [Fact]
        public void DocumentGivesDateKeywordsAndWordBoxes()
        {
            string dir = OcrImage.NewFolder();
            string image = OcrImage.Make(dir, "Invoice Date: 2019/03/15", "Total 12.50");

            // Total_2024 is passed as a user file-name keyword.
            var result = Ocr(OcrImage.EngineDir, dir, image, "Total_2024");

            Assert.Equal(new DateTime(2019, 3, 15), result.DateInfo.DateTime);
            Assert.True(result.DateInfo.Left > 0 && result.DateInfo.Width > 0);
            // Exactly one suggestion is the word Invoice, boxed near the left margin.
            var invoice = Assert.Single(result.FileNameSuggestList.OcredList, o => o.Value == "Invoice");
            Assert.InRange(invoice.Left, 30, 60);
            Assert.InRange(invoice.Width, 100, 200);
            Assert.Contains(result.FileNameSuggestList.OcredList, o => o.Value == "Total");
            var words = result.AllWords.OcredList.Select(w => w.Value).ToList();
            // Words split at punctuation: the colon drops out, the date gives 2019, 03 and 15, and
            // 12.50 gives 12 and 50.
            Assert.Equal(new[] { "Invoice", "Date", "2019", "03", "15", "Total", "12", "50" }, words);
            // Word 5 (Total) starts the second line, so its top lies below the bottom of word 0.
            Assert.True(result.AllWords.OcredList[5].Top > result.AllWords.OcredList[0].Bottom);
        }

        /// <summary>
        /// Ordinary papers take the earliest date; lodging and parking papers the latest; dates
        /// after today are never taken.
        /// </summary>
        [Theory]
        [InlineData("Paid", 2019)]
        [InlineData("Hotel", 2020)]
        public void EarliestOrLatestDateByKind(string word, int year)
        {
            string dir = OcrImage.NewFolder();
            // The page has dates in 2020, 2019 and 2099. 2099 is after today and never taken, so
            // Paid picks the earliest, 2019, and Hotel the latest remaining, 2020.
            string image = OcrImage.Make(dir, word + " 2020/04/20", "From 2019/04/20", "Next 2099/04/20");

            var result = Ocr(OcrImage.EngineDir, dir, image);

            Assert.Equal(new DateTime(year, 4, 20), result.DateInfo.DateTime);
        }

        /// <summary>
        /// A missing engine, a failing engine and one that writes no result file all give null.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("exit 1")]
        [InlineData("exit 0")]
        public void EngineFailureGivesNull(string engineScript)
        {
            string dir = OcrImage.NewFolder();
            string engineDir = Path.Combine(dir, "engine");
            // Every case gets the resources folder and an empty setting.ini, so only the runner
            // differs between cases.
            Directory.CreateDirectory(Path.Combine(engineDir, "NuanceSDKHelper.app/Contents/Resources"));
            File.WriteAllText(Path.Combine(engineDir, "setting.ini"), "");
            if (engineScript != null)
            {
                string runner = Path.Combine(engineDir, "chrinfo.app/Contents/MacOS/chrinfo");
                Directory.CreateDirectory(Path.GetDirectoryName(runner));
                File.WriteAllText(runner, "#!/bin/sh\n" + engineScript + "\n");
                // The execute bit lets the script start. With exit 0 it runs but writes no result
                // file.
                File.SetUnixFileMode(runner, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }
            string image = OcrImage.Make(dir, "Invoice 2019/03/15");

            Assert.Null(Ocr(engineDir, dir, image));
        }
    }
}
