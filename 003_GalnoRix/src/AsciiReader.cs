/*
 * Reads raw bytes, single bytes, ANSI-decoded characters and zero-terminated strings from a
 * wrapped Stream. The char overloads all funnel into Read(char[], int, int), which reads bytes and
 * decodes them with AnsiEncoding.Ansi.
 */
using System;
using System.Text;
using System.IO;

namespace GalnoRix 
{
    public class AsciiReader 
    {
		private Stream fStream;

		public AsciiReader(Stream stream) 
        {
			this.fStream = stream;
		}

		/**
		  * Copy bytes from InternalStream to Buffer.
		  **/
		public int Read(byte[] buffer, int offset, int count) 
        {
			return fStream.Read(buffer, offset, count);
		}

		public byte ReadByte() 
        {
        	int aByte = this.fStream.ReadByte();
	        // End of stream (-1) comes back as 0, which is the same value ReadString treats as its
	        // terminator.
	        return (aByte == -1) ? (byte)0 : (byte)aByte;
		}

		public int Read(char[] buffer, int offset, int count) 
        {
			var Buffer = new byte[count];
			int temp = this.Read(Buffer, 0, count);
			AnsiEncoding.Ansi.GetChars(Buffer, 0, count, buffer, offset);
			return temp;
		}

		public int Read(char[] buffer, int count) 
        {
			return this.Read(buffer, 0, count);
		}

		public int Read(char[] buffer) 
        {
			return this.Read(buffer, 0, buffer.Length);
		}

		public char ReadChar() 
        {
			var buffer = new char[1];
			this.Read(buffer, 0, 1);
			return buffer[0];
		}

		public string ReadString() 
        {
			int Position = 0;
			byte aByte;
			var result = new byte[1024];
			// Stops at the first 0 byte or at end of stream, and the terminator is not stored, so
			// the bytes 'A', 'B', 0 yield "AB".
			while ((aByte = this.ReadByte()) != 0) 
            {
				result[Position++] = aByte;
				if (Position == result.Length) 
                {
					Delphi.SetLength(ref result, Position + 1024);
				}
			}
			return AnsiEncoding.GetString(result, 0, Position);
		}


	} // class
} // namespace
