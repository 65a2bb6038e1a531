/*
 * Holds two base directories and the language list for one chrinfo run, and derives three paths
 * from them: the runner and the engine resource directory under EngineBaseDir, and the setting
 * file under BaseDir. Each path getter combines its parts on first read and caches the result.
 * Base directories must therefore be set before any path is read, and later changes to them are
 * not seen. Validate then checks those paths on disk.
 */
using System.Collections.Generic;
using System.IO;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Engine.Chrinfo.Internal
{
    internal class EngineInfo
    {
        private const string OcrProcessName = "chrinfo.app/Contents/MacOS/chrinfo";
        private const string EngineDirName = @"NuanceSDKHelper.app/Contents/Resources";
        private const string OcrSettingName = @"setting.ini";

        private string runnerPath_ = string.Empty;
        private string engineDir_ = string.Empty;
        private string settingFilePath_ = string.Empty;

        public string BaseDir { get; set; } = string.Empty;
        public string EngineBaseDir { get; set; } = string.Empty;
        public List<OCRLanguage> Languages { get; set; }

        /// <summary>
        /// The path is recomputed only while the cache is empty; with an empty EngineBaseDir,
        /// Path.Combine gives the bare relative name.
        /// </summary>
        public string RunnerPath
        {
            get
            {
                if (string.IsNullOrEmpty(runnerPath_))
                {
                    string path = System.IO.Path.Combine(EngineBaseDir, OcrProcessName);
                    runnerPath_ = path;
                }
                return runnerPath_;
            }
        }

        public string EngineDir
        {
            get
            {
                if (string.IsNullOrEmpty(engineDir_))
                {
                    string path = System.IO.Path.Combine(EngineBaseDir, EngineDirName);
                    engineDir_ = path;
                }
                return engineDir_;
            }
        }

        public string SettingFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(settingFilePath_))
                {
                    string path = System.IO.Path.Combine(BaseDir, OcrSettingName);
                    settingFilePath_ = path;
                }
                return settingFilePath_;
            }
        }

        /// <summary>
        /// Returns true only when EngineBaseDir is non-empty, the engine directory exists and both
        /// files exist. An empty BaseDir is not rejected, so the setting file is then looked for
        /// under its bare relative name. Calling this reads, and so caches, all three paths.
        /// </summary>
        public bool Validate()
        {
            if (!string.IsNullOrEmpty(EngineBaseDir) &&
                !string.IsNullOrEmpty(SettingFilePath) &&
                Directory.Exists(EngineDir) &&
                File.Exists(RunnerPath) &&
                File.Exists(SettingFilePath))
            {
                return true;
            }
            return false;
        }
    }
}
