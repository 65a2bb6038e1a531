using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Mivolix.OCR.Engine.Chrinfo.Internal;
using Mivolix.OCR.Intermediate;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Engine.Chrinfo
{
    /// <summary>
    /// Runs the chrinfo engine program on an image; the result file it writes is handed on in an
    /// IntermediateOcredData, which deletes it when disposed.
    /// </summary>
    public class OcrEngine : IOcrEngine
    {
        private EngineInfo engineInfo_;

        public OcrEngine(string baseDir, string engineBaseDir, List<OCRLanguage> languages)
        {
            engineInfo_ = new EngineInfo()
            {
                BaseDir = baseDir ?? string.Empty,
                EngineBaseDir = engineBaseDir ?? string.Empty,
                Languages = languages,
            };
        }

        /// <summary>
        /// Returns null when the engine files or the image are missing, or when the program fails
        /// or writes no result file.
        /// </summary>
        public IntermediateOcredData DoOcr(string target, OcrParameter parameter)
        {
            if (string.IsNullOrEmpty(target) || !File.Exists(target) || !engineInfo_.Validate())
            {
                return null;
            }

            string resultFilePath = Path.Combine(Path.GetTempPath(), "chrinfo_" + Guid.NewGuid().ToString("N") + ".csv");
            string command = new CommandCreater().MakeCommand(engineInfo_, target, resultFilePath, parameter ?? new OcrParameter());

            ProcessStartInfo processInfo = new ProcessStartInfo(engineInfo_.RunnerPath, command);
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;

            try
            {
                using (Process process = Process.Start(processInfo))
                {
                    process.WaitForExit();

                    if (process.ExitCode == 0 && File.Exists(resultFilePath))
                    {
                        return new IntermediateOcredData()
                        {
                            ResultFilePath = resultFilePath,
                            TargetFilePath = target,
                            EngineType = typeof(OcrEngine),
                            OcrParameter = parameter,
                        };
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }

            IntermediateOcredData.DeleteFile(resultFilePath);
            return null;
        }
    }
}
