/*
 * Runs the file-name helper as a separate process and checks the plist it prints. HelperDll finds
 * the helper assembly from the test output folder and builds it first if it is absent. Run writes
 * a preferences plist under a temporary home, starts the helper with HOME set there and returns
 * the root dict parsed from stdout. Value then reads entries from that dict, and each test builds
 * its folder and image through OcrImage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Enterprise.Tests.Ocr;
using Xunit;

namespace Enterprise.Tests.Helper001
{
    /// <summary>
    /// Runs the file-name helper (001) as the scanning app does: its own process, options on the command line, the
    /// scanning app's preferences in $HOME/Library/Preferences, the property list read from stdout.
    /// </summary>
    public class FileNameHelperTests
    {
        private static string HelperDll()
        {
            string testDir = AppContext.BaseDirectory;
            // Climbing five levels from the test output folder, which sits under bin, the
            // configuration and the framework folder in tests/Enterprise.Tests, reaches the folder
            // that holds 001_FileNameOCRHelper.
            string root = Path.GetFullPath(Path.Combine(testDir, "../../../../.."));
            // The output folder's parent is named after the build configuration (for example
            // Debug), so the helper path and any build use that same configuration.
            string config = new DirectoryInfo(testDir).Parent.Name;
            string project = Path.Combine(root, "001_FileNameOCRHelper");
            string dll = Path.Combine(project, "bin", config, "net10.0", "FileNameOCRHelper.dll");
            // A build runs only when the assembly is missing, so an existing assembly is used as
            // it is.
            if (!File.Exists(dll))
            {
                using (var build = Process.Start("dotnet", $"build \"{project}\" -c {config} -v q"))
                {
                    build.WaitForExit();
                }
            }
            return dll;
        }

        /// <summary>Writes the scanning app's preferences and runs the helper; returns stdout's plist root dict.</summary>
        private static XElement Run(string home, string[] keywords, params string[] options)
        {
            string prefs = Path.Combine(home, "Library", "Preferences");
            Directory.CreateDirectory(prefs);
            // Wraps each keyword in its own string element; an empty array gives an empty plist
            // array.
            string Strings(string[] values) => string.Concat(values.Select(v => $"<string>{v}</string>"));
            File.WriteAllText(Path.Combine(prefs, "com.mivolix.scan.Mivolix-ScanSmart.plist"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>"
                + $"<key>saveFileNames</key><array>{Strings(keywords)}</array>"
                + "<key>SelectedOCRLanguage_FileNameSetting</key><array><string>en</string></array></dict></plist>\n");
            // Both streams are redirected so that stdout can be parsed and stderr stays off the
            // test output.
            var info = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(HelperDll());
            foreach (var o in options)
            {
                info.ArgumentList.Add(o);
            }
            info.Environment["HOME"] = home;
            using (var p = Process.Start(info))
            {
                // Stderr is drained in the background, and stdout is read to the end before
                // waiting for exit, so the helper cannot stall on a full pipe.
                p.ErrorDataReceived += (s, e) => { };
                p.BeginErrorReadLine();
                string stdout = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // A nonzero exit fails the test before stdout is parsed.
                Assert.Equal(0, p.ExitCode);
                return XDocument.Parse(stdout).Root.Element("dict");
            }
        }

        /// <summary>The value after a key in a plist dict.</summary>
        private static XElement Value(XElement dict, string key)
        {
            // Plist dicts alternate key and value elements, so the first element after the
            // matching key is its value; an absent key gives null.
            return dict.Elements("key").FirstOrDefault(k => k.Value == key)?.ElementsAfterSelf().First();
        }

        [Fact]
        public void HelperPrintsDateKeywordSuggestionAndWordBoxes()
        {
            string dir = OcrImage.NewFolder();
            string image = OcrImage.Make(dir, "Invoice Date: 2019/03/15", "Total 12.50");

            var plist = Run(dir, new[] { "Total_2024" }, $"/f:{image}", $"/dir:{dir}", "/width:2550", "/height:3300", "/resolution:300");

            var date = Value(plist, "dates").Element("dict");
            Assert.Equal("20190315", Value(date, "value").Value);
            Assert.True(int.Parse(Value(date, "width").Value) > 0);
            var suggestions = Value(plist, "fileNameSuggestList").Elements("dict").Select(d => Value(d, "value").Value).ToList();
            Assert.Contains("Total", suggestions);
            var words = Value(plist, "allwords").Elements("dict").ToList();
            Assert.Equal("Invoice", Value(words[0], "value").Value);
            // The first recognised word's left edge must fall between 30 and 60 pixels.
            Assert.InRange(int.Parse(Value(words[0], "x").Value), 30, 60);
            Assert.Equal("integer", Value(words[0], "height").Name.LocalName);
            Assert.NotNull(Value(plist, "directorySuggestList"));
        }

        [Fact]
        public void MissingImageGivesEmptyPlist()
        {
            string dir = OcrImage.NewFolder();

            // The helper must still exit with 0 when the image does not exist.
            var plist = Run(dir, new string[0], $"/f:{Path.Combine(dir, "none.png")}", $"/dir:{dir}");

            Assert.Empty(plist.Elements());
        }

        /// <summary>Prefixes match whatever their case, and the last of a repeated option wins.</summary>
        [Fact]
        public void OptionsIgnoreCaseAndLastOneWins()
        {
            string dir = OcrImage.NewFolder();
            string image = OcrImage.Make(dir, "Receipt 2020/04/20");

            // The first /f names a missing file, so finding a date shows that the later /F and the
            // upper-case /DIR were the values used.
            var plist = Run(dir, new string[0], $"/f:{Path.Combine(dir, "none.png")}", $"/F:{image}", $"/DIR:{dir}");

            Assert.Equal("20200420", Value(Value(plist, "dates").Element("dict"), "value").Value);
        }
    }
}
