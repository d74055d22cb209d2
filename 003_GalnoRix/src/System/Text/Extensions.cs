/*
 * Lets an Encoding convert one char or byte at a time. GetBytes and GetChars wrap the value in a
 * one-element array. GetByte and GetChar build on those helpers and take the first element of the
 * result.
 */
using System;
using System.Diagnostics;

namespace System.Text
{
    public static class Extensions
    {
        public static Byte[] GetBytes(this Encoding encoding, Char value)
        {
            return encoding.GetBytes(new char[] { value });
        }

        public static Char[] GetChars(this Encoding encoding, Byte value)
        {
            return encoding.GetChars(new byte[] { value });
        }

        public static Byte GetByte(this Encoding encoding, Char value)
        {
            // The assertion runs only in debug builds. With a multi-byte encoding, only the first
            // byte of the result is returned.
            Debug.Assert(encoding.IsSingleByte, "Encoding must be single byte");
            return encoding.GetBytes(value)[0];
        }

        public static Char GetChar(this Encoding encoding, Byte value)
        {
            Debug.Assert(encoding.IsSingleByte, "Encoding must be single byte");
            return encoding.GetChars(value)[0];
        }
    }
}
