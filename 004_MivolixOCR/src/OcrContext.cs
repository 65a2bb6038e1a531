/*
 * Runs OCR by pairing an engine with an analyzer. DoOcr sends the target and parameters to the
 * engine, passes the intermediate data by reference to DoAnalyze, and then disposes whatever that
 * reference holds. DoAnalyze lets the analyzer load the data, raises OcredEvent with the
 * ANALYZED_OR_SCANNED step, and returns the analyzer's typed result. Static helpers append lines
 * to a shared log file and ignore any failure. Disposal only drops the two references.
 */
using System;
using Mivolix.OCR.Analyzer;
using Mivolix.OCR.Engine;
using Mivolix.OCR.Intermediate;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR
{
    /// <summary>
    /// OCR Context
    /// </summary>
    /// <typeparam name="T">Mivolix.OCR.Analyzer.IOcrAnalyzerの派生クラス(派生クラスがOCRResultを継承)</typeparam>
    public class OcrContext<T> : IDisposable
    {
        /// <summary>
        /// OCRエンジン
        /// </summary>
        protected IOcrEngine Engine { get; private set; }

        /// <summary>
        /// Analyzer
        /// </summary>
        public IOcrAnalyzer<T> Analyzer { get; private set; }

        private bool disposedValue = false;
        /// <summary>
        /// The folder is never created here, so if it is missing, both WriteLogToFile overloads
        /// write nothing.
        /// </summary>
        private static string logDir = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"mivolix\ScanSmart\");
        private static string logPath = System.IO.Path.Combine(logDir, @"OCRMgr.log");

        public static void WriteLogToFile(string message)
        {
            try
            {
                if (System.IO.Directory.Exists(logDir))
                {
                    System.IO.File.AppendAllText(logPath, message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        public static void WriteLogToFile(string format, params object[] args)
        {
            try
            {
                if (System.IO.Directory.Exists(logDir))
                {
                    // Placeholders are replaced by plain text substitution rather than
                    // string.Format, so stray braces cannot throw. For "{0} of {1}" with ("3", 5)
                    // the line becomes "3 of 5". A null argument removes its placeholder, and
                    // "{0:N2}" is left as it is.
                    for (int i = 0; i < args.Length; i++)
                    {
                        format = format.Replace("{" + i.ToString() + "}", args[i]?.ToString());
                    }
                    System.IO.File.AppendAllText(logPath, format + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Invoked from DoAnalyze after the analyzer accepts the data and before analysis, with the
        /// step passed as an int.
        /// </summary>
        public ValueCheckDelegate OcredEvent { get; set; }

        /// <summary>
        /// 指定したデータに対してOCRを実施し、OCR結果を返します。
        /// </summary>
        /// <param name="target">解析するデータ</param>
        /// <param name="parameter">使用するOCRの動作パラメータ</param>
        /// <returns>OCR結果</returns>
        public virtual T DoOcr(string target, OcrParameter parameter)
        {
            T result = default(T);
            // A null Analyzer is rejected before the engine runs. Dispose sets it to null, so
            // calling this afterwards throws, while DoAnalyze alone returns default(T).
            if (Analyzer != null)
            {
                IntermediateOcredData interData = Engine.DoOcr(target, parameter);
                // Passed by ref because the loader may replace the object, so the disposal below
                // applies to whichever instance is held afterwards.
                result = DoAnalyze(ref interData);
                if (interData != null)
                {
                    interData.Dispose();
                    interData = null;
                }
            }
            else
            {
                throw new ArgumentNullException("Ocr Analizer is null.");
            }
            return result;
        }

        /// <summary>
        /// 指定したデータに対して解析を実施し、OCR結果を返します。
        /// </summary>
        /// <param name="interData">解析データ</param>
        /// <returns>OCR結果</returns>
        public virtual T DoAnalyze(ref IntermediateOcredData interData)
        {
            T result = default(T);
            // Analysis and the event run only when the loader reports true; otherwise the result
            // stays default(T).
            if (Analyzer?.LoadIntermediateData(ref interData) == true)
            {
                this.OcredEvent?.Invoke(interData, (int)ValueCheckStep.ANALYZED_OR_SCANNED);
                result = Analyzer.DoAnalyze(interData);
            }
            return result;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="engine">OCRエンジンインスタンス</param>
        /// <param name="analyzer">Analyzerインスタンス</param>
        public OcrContext(IOcrEngine engine, IOcrAnalyzer<T> analyzer)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("Ocr Engine is null.");
            }
            else
            {
                Engine = engine;
            }
            Analyzer = analyzer;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~OcrContext()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Analyzer = null;
                    Engine = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }


}
