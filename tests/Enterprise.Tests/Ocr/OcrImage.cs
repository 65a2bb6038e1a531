/*
 * Renders test pages for the OCR tests. Each caller first takes a fresh folder from NewFolder,
 * then Make runs ImageMagick's convert to draw the given lines into page.png there. All folders
 * sit under one temporary root per process, which is deleted when the process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Enterprise.Tests.Ocr
{
    /// <summary>
    /// Draws lines of black text on white with ImageMagick's convert, large and clean enough for
    /// the engine stand-in to read, and gives the engine folder setup.sh installs.
    /// </summary>
    internal static class OcrImage
    {
        public const string EngineDir = "/Applications/Mivolix Software/Mivolix ScanSmart.app/Contents/Resources";

        /// <summary>
        /// The process ID keeps concurrent test processes from sharing, or deleting, each other's
        /// root.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "ocrtest_" + Environment.ProcessId);

        static OcrImage()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try
                {
                    // Deletes recursively; a root that was never created throws
                    // DirectoryNotFoundException, which is an IOException and so is ignored.
                    Directory.Delete(Root, true);
                }
                catch (IOException)
                {
                }
            };
        }

        public static string NewFolder()
        {
            // Make always writes page.png, so each page needs its own folder; the GUID in N format
            // gives 32 hex digits with no dashes.
            string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Make(string dir, params string[] lines)
        {
            string path = Path.Combine(dir, "page.png");
            int width = 80;
            foreach (var line in lines)
            {
                // The longest line sets the width, and 80 is the floor: an 11-character line such
                // as "Total 10.80" gives 11*26+80 = 366.
                width = Math.Max(width, line.Length * 26 + 80);
            }
            // Each line gets 70 pixels of height plus 60 overall, so eight lines make 620.
            var args = new List<string> { "-size", $"{width}x{lines.Length * 70 + 60}", "xc:white",
                "-font", "DejaVu-Sans", "-pointsize", "36", "-fill", "black" };
            for (int i = 0; i < lines.Length; i++)
            {
                args.AddRange(new[] { "-annotate", $"+40+{75 + i * 70}", lines[i] });
            }
            args.Add(path);
            var info = new ProcessStartInfo("/usr/bin/convert") { UseShellExecute = false };
            // ArgumentList passes each entry as a single argument, so a line with spaces needs no
            // quoting.
            args.ForEach(info.ArgumentList.Add);
            using (var p = Process.Start(info))
            {
                // Waiting ensures the PNG is written before its path is returned.
                p.WaitForExit();
            }
            return path;
        }
    }
}
