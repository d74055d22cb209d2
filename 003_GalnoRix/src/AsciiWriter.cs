/*
 * Writes bytes and ANSI-encoded characters to a wrapped Stream. String values end with a 0 byte,
 * the terminator that AsciiReader.ReadString stops at.
 */
using System;
using System.Text;
using System.IO;

namespace GalnoRix 
{
    public class AsciiWriter 
    {
		private Stream fStream;

		public AsciiWriter(Stream stream)
        {
			this.fStream = stream;
		}

		/**
		  * Copy bytes from Buffer to InternalStream.
		  **/
		public void Write(byte[] buffer, int offset, int count) 
        {
			fStream.Write(buffer, offset, count);
		}

		public void WriteByte(byte value) 
        {
			fStream.WriteByte(value);
		}

		public void Write(char[] buffer, int offset, int count) 
        {
			var Buffer = AnsiEncoding.GetBytes(buffer, offset, count);
			this.Write(Buffer, 0, count);
		}

		public void Write(char[] buffer, int count) 
        {
			this.Write(buffer, 0, count);
		}

		public void Write(char[] buffer) 
        {
			this.Write(buffer, 0, buffer.Length);
		}

		public void Write(char value) 
        {
			var buffer = new char[] { value };
			this.Write(buffer, 0, 1);
		}

		public void Write(string value) 
        {
			this.Write(value.ToCharArray());
			// The trailing 0 marks the end, so "AB" becomes the bytes 'A', 'B', 0, and a string
			// containing a 0 character reads back cut short.
			this.WriteByte(0);
		} // Write


	} // class
} // namespace
