/*
 * Defines the storage layer's exception types: a stream error with a default message, an error
 * tagged with a message identifier, and a numbered error whose extra information is kept as one
 * string.
 */
using System;
using ShineOn.Rtl;

namespace GalnoRix
{
    /// <summary>Error of a VIOs (stream) operation.</summary>
    public class ECCHVIOsError : Exception
    {
        public ECCHVIOsError() : base("VIOs error") { }
        public ECCHVIOsError(string message) : base(message) { }
    }

    /// <summary>Error carrying a message identifier.</summary>
    public class TCCHException : Exception
    {
        public TCCHException(string msgId, string msg) : base(msg)
        {
            MsgId = msgId;
        }

        public string MsgId { get; }
    }

    /// <summary>Numbered error with extra information lines.</summary>
    public class EErrorClass : Exception
    {
        /// <summary>
        /// A null list becomes an empty info string. Otherwise the list's Text is passed to the
        /// string constructor.
        /// </summary>
        public EErrorClass(int errorNumber, string errorDescription, TStrings errorInfo)
            : this(errorNumber, errorDescription, errorInfo == null ? "" : errorInfo.Text)
        {
        }

        public EErrorClass(int errorNumber, string errorDescription, string errorInfo) : base(errorDescription)
        {
            ErrorNumber = errorNumber;
            ErrorInfo = errorInfo;
        }

        public int ErrorNumber { get; }
        public string ErrorInfo { get; }
    }
}
