// Stand-in for ShineOn (the Delphi RTL for .NET, not served here): Delphi's TStream over
// System.IO.Stream, with only the members GalnoRix calls.
using System;
using System.IO;
using System.Text;

namespace ShineOn.Rtl
{
    /// <summary>Error raised by stream operations.</summary>
    public class EStreamError : Exception
    {
        public EStreamError(string message) : base(message) { }
    }

    /// <summary>
    /// Joins Stream's void Write to Delphi's Write, which returns the count written; like
    /// Delphi's WriteBuffer, a short write raises EStreamError.
    /// </summary>
    public abstract class TStreamBase : Stream
    {
        public sealed override void Write(byte[] buffer, int offset, int count)
        {
            if (WriteBytes(buffer, offset, count) != count)
                throw new EStreamError("Stream write error");
        }

        protected abstract int WriteBytes(byte[] buffer, int offset, int count);
    }

    /// <summary>
    /// Delphi's stream: Read/Write return counts, Size is read through GetSize and set through
    /// SetSize, and strings are bytes of the ANSI code page (1252).
    /// </summary>
    public abstract class TStream : TStreamBase
    {
        private static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        public new abstract int Write(byte[] buffer, int offset, int count);

        protected sealed override int WriteBytes(byte[] buffer, int offset, int count)
        {
            return Write(buffer, offset, count);
        }

        public int Read(byte[] buffer)
        {
            return Read(buffer, 0, buffer.Length);
        }

        public int Read(byte[] buffer, int count)
        {
            return Read(buffer, 0, count);
        }

        public int Write(byte[] buffer)
        {
            return Write(buffer, 0, buffer.Length);
        }

        public int Write(byte[] buffer, int count)
        {
            return Write(buffer, 0, count);
        }

        /// <summary>The size found by seeking to the end and back.</summary>
        protected virtual long GetSize()
        {
            long pos = Seek(0, SeekOrigin.Current);
            long result = Seek(0, SeekOrigin.End);
            Seek(pos, SeekOrigin.Begin);
            return result;
        }

        /// <summary>Changes the size; a stream that cannot resize ignores it.</summary>
        protected virtual void SetSize(long newSize)
        {
        }

        public long Size
        {
            get { return GetSize(); }
            set { SetSize(value); }
        }

        /// <summary>
        /// Copies count bytes from the source's position; a count of 0 copies the whole source
        /// from its start. Returns the count copied.
        /// </summary>
        public long CopyFrom(Stream source, long count)
        {
            if (count == 0)
            {
                source.Position = 0;
                count = source.Length;
            }
            long result = count;
            byte[] buffer = new byte[(int)Math.Min(count, 0xF000)];
            while (count > 0)
            {
                int n = (int)Math.Min(count, buffer.Length);
                int read = source.Read(buffer, 0, n);
                if (read != n)
                    throw new EStreamError("Stream read error");
                if (Write(buffer, 0, n) != n)
                    throw new EStreamError("Stream write error");
                count -= n;
            }
            return result;
        }

        public byte[] GetBytes(string value)
        {
            return Ansi.GetBytes(value ?? "");
        }

        public string GetString(byte[] bytes)
        {
            return Ansi.GetString(bytes);
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => true;
        public override long Length => Size;

        public override long Position
        {
            get { return Seek(0, SeekOrigin.Current); }
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override void SetLength(long value)
        {
            SetSize(value);
        }

        public override void Flush()
        {
        }
    }
}
