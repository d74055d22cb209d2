using System;

namespace System
{
    public static class Extensions
    {
        /// <summary>
        /// Gets the substring from the index to the end, safely.
        /// The substring result will not exceed beyond the end of the string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="index">The beginning index (inclusive).</param>
        /// <returns>The rest of the string from the index.</returns>
        public static string SafeSubstring(this string value, int index)
        {
            if (index < 0)
            {
                throw new ArgumentException("index");
            }
            // An index at or past the end yields an empty string instead of throwing; a null value
            // fails here on Length.
            if (index > value.Length)
            {
                return String.Empty;
            }
            else
            {
                return value.Substring(index);
            }
        }

        /// <summary>
        /// Gets the substring from start to length, safely.
        /// The substring result will not exceed beyond the end of the string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="index">The beginning index (inclusive).</param>
        /// <param name="length">The length.</param>
        /// <returns>The substring.</returns>
        public static string SafeSubstring(this string value, Int32 index, Int32 length)
        {
            if (index < 0)
            {
                throw new ArgumentException("index");
            }
            if (length < 0)
            {
                throw new ArgumentException("length");
            }
            // When the range overruns the text, the result is cut at the end, e.g. "abc" from 1
            // for 10 gives "bc".
            if (index + length > value.Length)
            {
                return SafeSubstring(value, index);
            }
            else
            {
                return value.Substring(index, length);
            }
        }

        /// <summary>
        /// indexEnd is exclusive, e.g. "abcdef" from 2 to 4 gives "cd"; an end before the start
        /// gives a negative length and throws ArgumentException.
        /// </summary>
        public static string Copy(this string value, int indexStart, int indexEnd)
        {
            return value.SafeSubstring(indexStart, indexEnd - indexStart);
        }

        // Disposes of an instance, if it implements IDisposable.
        public static void Free(this object instance)
        {
            // A null instance or one that does not implement IDisposable is ignored without error.
            IDisposable disposable = instance as IDisposable;
            if (disposable != null) 
                disposable.Dispose();
        }
    }
}
