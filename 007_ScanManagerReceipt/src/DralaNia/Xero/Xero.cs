/*
 * Defines three exception types for Xero operations. The upload exception takes a JSON error body,
 * parses it once when it is built, and reads its Type, Message, Detail and Code from that parse.
 * The refresh-token exception wraps another exception and reuses its message.
 */
using System;

namespace DralaNia.Xero
{
    [Serializable()]
    public class XeroUploadException : Exception
    {
        /// <summary>
        /// Holds the parsed error body. It is null when no text was given or the parse threw; the
        /// parse error is swallowed, and each accessor then returns an empty string.
        /// </summary>
        Newtonsoft.Json.Linq.JObject obj_;

        public XeroUploadException() : base()
        {
            obj_ = null;
        }

        public XeroUploadException(string json) : base(json)
        {
            try
            {
                obj_ = Newtonsoft.Json.Linq.JObject.Parse(json);
            }
            catch
            {
                obj_ = null;
            }
        }

        public XeroUploadException(string json, Exception inner) : base(json, inner)
        {
            try
            {
                obj_ = Newtonsoft.Json.Linq.JObject.Parse(json);
            }
            catch
            {
                obj_ = null;
            }
        }

        protected XeroUploadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
        }

        public string Type
        {
            get
            {
                if (obj_ == null)
                    return string.Empty;
                return (string)obj_["Type"];
            }
        }

        /// <summary>
        /// The message is read from the JSON field, not from the text passed to the base
        /// constructor. So plain non-JSON text gives an empty Message.
        /// </summary>
        public override string Message
        {
            get
            {
                if (obj_ == null)
                    return string.Empty;
                return (string)obj_["Message"];
            }
        }

        public string Detail
        {
            get
            {
                if (obj_ == null)
                    return string.Empty;
                // Takes only the first validation error of the first element; returns null if either
                // array is absent or empty.
                return (string)obj_.SelectToken("Elements[0].ValidationErrors[0].Message");
            }
        }

        public string Code
        {
            get
            {
                if (obj_ == null)
                    return string.Empty;
                // The value is cast to string, so a numeric ErrorNumber such as 10 is returned as
                // "10".
                return (string)obj_["ErrorNumber"];
            }
        }
    }

    public class XeroRefreshTokenException : Exception
    {
        /// <summary>
        /// Copies the wrapped exception's message and keeps that exception as InnerException. The
        /// argument e must not be null, because e.Message is read.
        /// </summary>
        public XeroRefreshTokenException(Exception e) : base(e.Message, e)
        {
        }
    }

    public class XeroInvalidClassificationException : Exception
    {
        public XeroInvalidClassificationException()
        {
        }
    }
}
