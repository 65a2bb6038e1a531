using System;
using System.IO;
using System.Text;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR.Intermediate
{
    /// <summary>
    /// What the engine recognised on one image: the result file, and once a loader has read it,
    /// the characters in reading order. Disposing deletes the result file.
    /// </summary>
    public class IntermediateOcredData : IDisposable
    {
        private ChrInfoList chrInfoList_;
        private string ocredString_;

        public ChrInfoList ChrInfoList
        {
            get
            {
                return chrInfoList_;
            }
            set
            {
                chrInfoList_ = value;
                // Rebuilt from the new characters on the next read.
                ocredString_ = null;
            }
        }

        /// <summary>
        /// The character codes in list order, err 255 written as a space, so an index into this
        /// string is an index into ChrInfoList.
        /// </summary>
        public string OcredString
        {
            get
            {
                if (ocredString_ == null && chrInfoList_ != null)
                {
                    StringBuilder word = new StringBuilder();
                    foreach (var ocr in chrInfoList_)
                    {
                        if (!string.IsNullOrEmpty(ocr.code))
                        {
                            word.Append(ocr.err == 255 ? " " : ocr.code);
                        }
                    }
                    ocredString_ = word.ToString();
                }
                return ocredString_;
            }
        }

        public string ResultFilePath { get; set; }

        /// <summary>
        /// The image the engine read.
        /// </summary>
        public string TargetFilePath { get; set; }

        public Type EngineType { get; set; }

        public OcrParameter OcrParameter { get; set; }

        /// <summary>
        /// Takes over source's data and its result file; source no longer deletes the file.
        /// </summary>
        protected void AttachData(ref IntermediateOcredData source)
        {
            if (source != null)
            {
                this.ChrInfoList = source.ChrInfoList;
                this.ResultFilePath = source.ResultFilePath;
                this.TargetFilePath = source.TargetFilePath;
                this.EngineType = source.EngineType;
                this.OcrParameter = source.OcrParameter;
                source.ResultFilePath = null;
            }
        }

        public void Dispose()
        {
            DeleteFile(ResultFilePath);
            ResultFilePath = null;
        }

        internal static void DeleteFile(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
