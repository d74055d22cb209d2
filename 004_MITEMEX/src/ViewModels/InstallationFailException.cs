/*
 * An Exception subclass adding no state; each constructor just forwards its arguments to the
 * matching base constructor.
 */
using System;

namespace MITEMEX.ViewModels
{
    [Serializable]
    public class InstallationFailException : Exception
    {
        public InstallationFailException(string message) : base(message)
        {
        }

        public InstallationFailException() : base()
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so the underlying failure stays available
        /// to whoever catches this one.
        /// </summary>
        public InstallationFailException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
