/*
 * Wraps an upload's error response and exposes its fault fields. The JSON passed to a constructor
 * is parsed once into obj_. If that text is not valid JSON, obj_ stays null and Type, Message,
 * Detail and Code all return empty strings.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace DralaNia.QuickBooks
{
    /// <summary>
    /// Exception when upload error
    /// </summary>
    [Serializable]
    public class QBOUploadException : Exception
    {
        private JObject obj_;
        public QBOUploadException() { obj_ = null; }

        public QBOUploadException(string json) : base(json)
        {
            try { obj_ = JObject.Parse(json); } catch { obj_ = null; }
        }
        public QBOUploadException(string json, Exception inner) : base(json, inner)
        {
            try { obj_ = JObject.Parse(json); } catch { obj_ = null; }
        }
        protected QBOUploadException(
          SerializationInfo info,
          StreamingContext context) { }

        /// <summary>
        /// Type, Detail and Code index the path directly, so unlike Message they need a Fault
        /// object in the parsed JSON. Detail and Code also need a non-empty Error array.
        /// </summary>
        public string Type {
            get{
                if (obj_ == null)
                {
                    return string.Empty;
                }

                return (string)obj_["Fault"]["type"];
            }
        }

        /// <summary>
        /// Overrides the base message, so Message shows the first error's text rather than the raw
        /// JSON. A missing path gives an empty string.
        /// </summary>
        public override string Message
        {
            get
            {
                if (obj_ == null)
                {
                    return string.Empty;
                }

                return (string)obj_.SelectToken("Fault.Error[0].Message") ?? string.Empty;
            }
        }

        public string Detail
        {
            get
            {
                if (obj_ == null)
                {
                    return string.Empty;
                }

                return (string)obj_["Fault"]["Error"][0]["Detail"];
            }
        }

        public string Code
        {
            get
            {
                if (obj_ == null)
                {
                    return string.Empty;
                }

                return (string)obj_["Fault"]["Error"][0]["code"];
            }
        }
    }

    public class QBORefreshTokenException : Exception
    {
        /// <summary>
        /// Keeps the wrapped exception's message and sets that exception as the inner one.
        /// </summary>
        public QBORefreshTokenException(Exception e) : base(e.Message, e)
        {
        }
    }
}
