/*
 * Exports the receipt data folder to a zip archive, checks whether a zip holds Receipt.db at its
 * root, and unpacks a zip into a folder. ExportDatabase adds the folder's top-level files and then
 * walks each subdirectory depth-first through WriteChildDirectory. Every file becomes an entry
 * named by its path relative to the data folder, built in WriteArchiveFile. ImportDatabase
 * resolves each entry against the output directory and skips any entry that would land outside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace ScanManagerReceipt
{
    public class DatabaseUtility
    {
        public DatabaseUtility()
        {
        }

        static void WriteArchiveFile(ZipArchive ar, string file)
        {
            var dataFolder = ReceiptDataUtility.GetReceiptDataFolder();

            // Assumes the file path begins with the data folder path; for folder "/data" and file
            // "/data/img/a.jpg" this yields "/img/a.jpg", and the Trim makes it "img/a.jpg".
            var relativePath = file.Substring(dataFolder.Length);
            relativePath = relativePath.Trim(Path.DirectorySeparatorChar);
            var e = ar.CreateEntry(relativePath);

            // In Create mode a ZipArchive allows only one open entry stream, so the entry stream
            // must be closed before the next CreateEntry call.
            using (var stream = e.Open())
            using (var fs = System.IO.File.Open(file, FileMode.Open, FileAccess.Read))
            {
                fs.CopyTo(stream);
            }
        }

        static void WriteChildDirectory(string parent, ZipArchive ar)
        {
            var dataFolder = ReceiptDataUtility.GetReceiptDataFolder();
            // Files are added before recursing, so a folder's own files come before its subfolders
            // in the archive.
            var files = Directory.GetFiles(parent, "*.*");
            foreach (string file in files)
            {
                WriteArchiveFile(ar, file);
            }
            var dirs = Directory.GetDirectories(parent);
            foreach (string child in dirs)
            {
                WriteChildDirectory(child, ar);
            }
        }

        public static void ExportDatabase(string zipFileName)
        {
            var databaseDir = ReceiptDataUtility.GetReceiptDataFolder();
            // FileMode.Create overwrites any existing archive at this path.
            using (var fs = new FileStream(zipFileName, FileMode.Create))
            using (var ar = new ZipArchive(fs, ZipArchiveMode.Create))
            {
                var files = Directory.GetFiles(databaseDir, "*.*");
                foreach (var file in files)
                {
                    WriteArchiveFile(ar, file);
                }
                var dirs = Directory.GetDirectories(databaseDir);
                foreach (string dir in dirs)
                {
                    WriteChildDirectory(dir, ar);
                }
            }
        }

        /// <summary>
        /// An archive is accepted only if it holds "Receipt.db" at its root, matched
        /// case-insensitively; a file that is no zip archive is refused.
        /// </summary>
        public static bool VerifyDatabase(string zipFileName)
        {
            try
            {
                using (var fs = System.IO.File.Open(zipFileName, FileMode.Open, FileAccess.Read))
                using (var ar = new ZipArchive(fs, ZipArchiveMode.Read))
                {
                    foreach (var entry in ar.Entries)
                    {
                        if (String.Compare(entry.FullName, "Receipt.db", StringComparison.OrdinalIgnoreCase) == 0) return true;
                    }
                }
            }
            catch (InvalidDataException)
            {
            }
            // Only InvalidDataException is caught, so a missing file or an I/O error still throws
            // to the caller.
            return false;
        }

        public static void ImportDatabase(string zipFileName, string outputDir)
        {
            // A null or empty outputDir means the current directory. The trailing separator keeps
            // the prefix check strict, so "/out" does not accept "/output2/x".
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(outputDir) ? "." : outputDir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                baseDir += Path.DirectorySeparatorChar;

            using (var fs = System.IO.File.Open(zipFileName, FileMode.Open, FileAccess.Read))
            using (var ar = new ZipArchive(fs, ZipArchiveMode.Read))
            {
                foreach (var entry in ar.Entries)
                {
                    if (string.IsNullOrEmpty(entry.Name)) continue;
                    string fullPath = Path.GetFullPath(Path.Combine(outputDir, entry.FullName));
                    // An entry such as "../x.db" resolves outside baseDir and is silently skipped.
                    if (!fullPath.StartsWith(baseDir, StringComparison.Ordinal)) continue;
                    using (var stream = entry.Open())
                    {
                        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                        // FileMode.Create replaces existing files of the same name.
                        using (FileStream fs2 = System.IO.File.Open(fullPath, FileMode.Create, FileAccess.Write))
                            stream.CopyTo(fs2);
                    }
                }
            }
        }
    }
}
