/*
 * Defines the exceptions used by the upload and sign-in code. Most are empty markers whose type
 * alone tells a caller what went wrong. The upload window's per-receipt loop catches three of them
 * to sort failed receipts into its category and payment-account lists. MyObUploadException keeps
 * an error response body parsed as JSON and derives Message and Code from it.
 * MyObRefreshTokenException signals that a refresh token was refused, so callers can start a new
 * sign-in.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace ScanManagerReceipt.MYOB
{
    [System.Serializable]
    public class AccountEmptyException : Exception
    {
        public AccountEmptyException() { }
    }

    public class BankAndAccountNotFoundException : Exception
    {
        public BankAndAccountNotFoundException() { }
    }

    public class AccountNotFoundException : Exception
    {
        public AccountNotFoundException() { }
    }

    public class BankAccountNotFoundException : Exception
    {
        public BankAccountNotFoundException() { }
    }
    public class SupplierEmptyException : Exception
    {
        public SupplierEmptyException() { }
    }

    public class MyObUploadException:Exception
    {
        public MyObUploadException()
        {
            obj_ = null;
        }
        /// <summary>
        /// Text that is not valid JSON is still kept as the base message, but obj_ stays null, so
        /// Message and Code fall back to their defaults.
        /// </summary>
        public MyObUploadException(string json) : base(json)
        {
            try
            {
                obj_ = JObject.Parse(json);
            }
            catch
            {
                obj_ = null;
            }
        }
        public MyObUploadException(string json,Exception inner) : base(json, inner)
        {
            try
            {
                obj_ = JObject.Parse(json);
            }
            catch
            {
                obj_ = null;
            }
        }

        /// <summary>
        /// The serialization constructor does not restore obj_, so a deserialized instance falls
        /// back to the base Message.
        /// </summary>
        protected MyObUploadException(
        System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        { }

        /// <summary>
        /// For a body like {"Errors":[{"Name":"N","Message":"M","Severity":"Error"}]} this yields
        /// "N M". With no Errors key it uses a top-level Message, then the base text. If no entry
        /// has severity Error it returns the whole Errors JSON.
        /// </summary>
        public override string Message
        {
            get
            {
                JToken errors = obj_?["Errors"];
                if (errors == null)
                    return obj_?["Message"]?.ToString() ?? base.Message;

                foreach (var item in errors)
                {
                    if ((item["Severity"] ?? "").ToString() == "Error")
                        return item["Name"] + " " + item["Message"];
                }

                return errors.ToString();
            }
        }

        /// <summary>
        /// Gives the ErrorCode of the first entry with severity Error. It returns "unknown error"
        /// when there is no parsed body, no Errors key or no such entry. The upload window compares
        /// this value with "4224".
        /// </summary>
        public string Code
        {
            get
            {
                JToken errors = obj_?["Errors"];
                if (errors == null)
                    return "unknown error";

                foreach (var item in errors)
                {
                    if ((item["Severity"] ?? "").ToString() == "Error")
                        return (item["ErrorCode"]).ToString();
                }

                return "unknown error";
            }
        }

        private JObject obj_;
    }

    /// <summary>
    /// Keeps the inner exception's message as its own, so alerts show the original HTTP failure
    /// text.
    /// </summary>
    public class MyObRefreshTokenException : Exception
    {
        public MyObRefreshTokenException(Exception e) : base(e.Message, e)
        { }
    }
}
