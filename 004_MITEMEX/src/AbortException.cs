/*
 * Signals that the user cancelled an operation, with a localized default message;
 * CheckDialogResult lets callers turn a dialog's outcome into this exception with one call.
 */
using System;

using MITEMEX.Localization;

namespace MITEMEX
{
    [Serializable]
    public class AbortException : Exception
    {
        public AbortException() : base(BaseInstantUpdateAppResource.AbortedByUser)
        {
            // Default
        }
        public static void CheckDialogResult(bool? aDialogResult)
        {
            // A dialog closed without a choice gives null, so both null and false abort; only true
            // returns normally.
            if (aDialogResult == null || aDialogResult == false)
                throw new AbortException();
        }
        public AbortException(string message) : base(message)
        {
            // Default
        }
        public AbortException(string message, Exception innerException) : base(message, innerException)
        {
            // Default
        }
    }
}
