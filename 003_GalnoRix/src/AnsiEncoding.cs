/*
 * Supplies a code page 1252 encoding as one shared instance. The static constructor builds a
 * single AnsiEncoding and stores it in Ansi, and the static helpers forward their arguments to
 * that instance. Each overridden Encoding member then forwards to the encoding returned by
 * Encoding.GetEncoding(1252), which is held in fAnsiEncoding. Callers get the same conversions
 * whether they use the static helpers or Ansi itself.
 */
using System.Text;

namespace GalnoRix
{
    public class AnsiEncoding : System.Text.Encoding
    {
        /// <summary>
        /// Inner encoding that every override below delegates to; it is set once in the constructor
        /// and not reassigned in this class.
        /// </summary>
        protected System.Text.Encoding fAnsiEncoding;

        /// <summary>
        /// Runs before any static member is first touched, so Ansi is already set when a static
        /// helper is called.
        /// </summary>
        static AnsiEncoding()
        {
            Ansi = new AnsiEncoding();
        }

        public static System.Text.Encoding Ansi { get; private set; }

        public static byte GetByte(char value)
        {
            return Ansi.GetByte(value);
        }

        public static byte[] GetBytes(char[] chars)
        {
            return Ansi.GetBytes(chars);
        }
        
        public static byte[] GetBytes(char[] chars, int index, int count)
        {
            return Ansi.GetBytes(chars, index, count);
        }

        public static int GetBytes(string s, int charIndex, int charCount, 
            byte[] bytes, int byteIndex)
        {
            return Ansi.GetBytes(s, charIndex, charCount, bytes, byteIndex);
        }

        public static byte[] GetBytes(string s)
        {
            return Ansi.GetBytes(s);
        }

        public static char GetChar(byte value)
        {
            return Ansi.GetChar(value);
        }

        public static string GetString(byte[] bytes)
        {
            return Ansi.GetString(bytes);
        }

        public static string GetString(byte[] bytes, int index, int count)
        {
            return Ansi.GetString(bytes, index, count);
        }

        /// <summary>
        /// The constructor is protected, so outside code reaches the shared instance through Ansi.
        /// base(1252) makes the inherited CodePage report 1252, while the actual conversions go to
        /// fAnsiEncoding.
        /// </summary>
        protected AnsiEncoding() : base(1252) {
            fAnsiEncoding = Encoding.GetEncoding(1252);
        }

        public override int GetByteCount(char[] chars, int index, int count) {
            return fAnsiEncoding.GetByteCount(chars, index, count);
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) {
            return fAnsiEncoding.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        }

        public override int GetCharCount(byte[] bytes, int index, int count) {
            return fAnsiEncoding.GetCharCount(bytes, index, count);
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) {
            return fAnsiEncoding.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        }

        public override int GetMaxByteCount(int charCount) {
            return fAnsiEncoding.GetMaxByteCount(charCount);
        }

        public override int GetMaxCharCount(int byteCount) {
            return fAnsiEncoding.GetMaxCharCount(byteCount);
        }

        public override bool IsSingleByte { get { return fAnsiEncoding.IsSingleByte; } }
    }    
}
