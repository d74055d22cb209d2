/*
 * Guard helpers that throw the MITEMEX InvalidOperationException when a condition, an assignment
 * or a parent relation does not hold. The static Check methods return silently when the check
 * passes. Their failing branches build the message with the culture from LocalizationHelper, which
 * is fr-CA or en-CA. GetInstanceName names the offending object by its runtime type.
 */
using System;
using System.Windows;

namespace MITEMEX
{
    /// <summary>
    /// Within the MITEMEX namespace this type hides System.InvalidOperationException; it derives
    /// from it, so handlers for the framework type still catch it.
    /// </summary>
    [Serializable]
    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string aMessage) : base(aMessage)
        {
        }

        public InvalidOperationException(string aMessage, Exception aInnerException) : base(aMessage, aInnerException)
        {
        }

        /// <summary>
        /// Returns the runtime type's short name, without its namespace. A null instance throws
        /// here, so any check that fails with a null aInstance reports "Object instance is not
        /// assigned." instead of its own message.
        /// </summary>
        private static string GetInstanceName(object aInstance)
        {
            if (aInstance == null) throw new InvalidOperationException("Object instance is not assigned.");
            return aInstance.GetType().Name;
        }

        public static void Check(bool aAssert, string aErrorMessage)
        {
            if (aAssert) return;

            throw new InvalidOperationException(aErrorMessage);
        }

        /// <summary>
        /// The format is applied only on failure, so a passing check builds the params array but
        /// does no formatting. Example: CheckFmt(false, "{0} of {1}", 2, 5) throws with the message
        /// "2 of 5".
        /// </summary>
        public static void CheckFmt(bool aAssert, string aFormat, params object[] aArgs)
        {
            if (aAssert) return;

            throw new InvalidOperationException(string.Format(LocalizationHelper.GetCurrentCulture(), aFormat, aArgs));
        }

        public static void CheckAssigned(object aObject, string aPropertyName, object aInstance)
        {
            if (aObject == null)
                throw new InvalidOperationException(string.Format(LocalizationHelper.GetCurrentCulture(), "{0} is not assigned for a {1} instance.", aPropertyName, GetInstanceName(aInstance)));
        }

        /// <summary>
        /// Null, empty and whitespace-only strings all fail, so "   " throws just as null does.
        /// </summary>
        public static void CheckNotWhiteSpace(string aValue, string aPropertyName, object aInstance)
        {
            if (string.IsNullOrWhiteSpace(aValue))
                throw new InvalidOperationException(string.Format(LocalizationHelper.GetCurrentCulture(), "{0} value is not specified for a {1} instance.", aPropertyName, GetInstanceName(aInstance)));
        }

        public static void CheckOwnerAssigned(object aOwner, object aInstance)
        {
            if (aOwner == null)
                throw new InvalidOperationException(string.Format(LocalizationHelper.GetCurrentCulture(), "Owner is not assigned for a {0} instance.", GetInstanceName(aInstance)));
        }

        /// <summary>
        /// Compares with the object != operator, so this tests reference identity, and two null
        /// parents pass.
        /// </summary>
        public static void CheckSameParent(object aActualParent, object aRequiredParent, object aInstance)
        {
            if (aActualParent != aRequiredParent)
                throw new InvalidOperationException(string.Format(LocalizationHelper.GetCurrentCulture(), "Incorrect parent for a {0} instance.", GetInstanceName(aInstance)));
        }

        public static void CheckParentAssigned(object aParent, object aInstance)
        {
            if (aParent == null)
                throw new InvalidOperationException(string.Format(LocalizationHelper.GetCurrentCulture(), "Parent is not assigned for a {0} instance.", GetInstanceName(aInstance)));
        }

        public InvalidOperationException()
        {
        }
    }
}
