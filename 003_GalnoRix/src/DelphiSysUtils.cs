/*
 * Emulates Delphi's integer file handles over .NET FileStreams. Opening or creating a file
 * registers its stream in a shared dictionary under a fresh handle. The read, write, seek,
 * truncate and flush calls look the stream up by handle, and FileClose removes the stream and
 * disposes it. The errors each method catches are returned as -1, false or the invalid handle
 * instead of being thrown. A second class mirrors Delphi's SetLength for arrays and strings.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GalnoRix
{
    /// <summary>
    /// Delphi's handle-based file routines. A handle stands for an open FileStream; -1 is the
    /// invalid handle.
    /// </summary>
    public static class DelphiSysUtils
    {
        private static readonly IntPtr Invalid = new IntPtr(-1);
        /// <summary>
        /// The dictionary is shared by all threads. Lookups, registration and removal take a lock
        /// on it, but the stream operations themselves run outside the lock.
        /// </summary>
        private static readonly Dictionary<IntPtr, FileStream> Files = new Dictionary<IntPtr, FileStream>();
        /// <summary>
        /// Handles count up from 1, so -1 is never a live handle and a closed handle's number is
        /// not handed out again.
        /// </summary>
        private static long LastHandle = 0;

        private static IntPtr Register(FileStream fs)
        {
            lock (Files)
            {
                var handle = new IntPtr(++LastHandle);
                Files[handle] = fs;
                return handle;
            }
        }

        private static FileStream Get(IntPtr handle)
        {
            lock (Files)
                return Files.TryGetValue(handle, out var fs) ? fs : null;
        }

        public static IntPtr FileCreate(string fileName)
        {
            try
            {
                // FileMode.Create truncates an existing file; FileShare.Read lets other openers
                // read the file while this handle is open.
                return Register(new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read));
            }
            catch (IOException) { return Invalid; }
            catch (UnauthorizedAccessException) { return Invalid; }
        }

        /// <summary>Opens with the access and sharing of a Delphi fmOpen/fmShare mode.</summary>
        public static IntPtr FileOpen(string fileName, TFileMode mode)
        {
            // The low two bits hold the access part of the mode. Any value other than the write or
            // read-write one opens the file for reading.
            int access = (int)mode & 3;
            var fileAccess = access == (int)TFileMode.fmOpenReadWrite ? FileAccess.ReadWrite
                : access == (int)TFileMode.fmOpenWrite ? FileAccess.Write : FileAccess.Read;
            // Bits 2 and 3 hold the sharing part. Exclusive maps to no sharing, deny-write to
            // shared reads, deny-read to shared writes, and any other value to full sharing.
            int share = (int)mode & 0x0C;
            var fileShare = share == (int)TFileMode.fmShareExclusive ? FileShare.None
                : share == (int)TFileMode.fmShareDenyWrite ? FileShare.Read
                : share == (int)TFileMode.fmShareDenyRead ? FileShare.Write : FileShare.ReadWrite;
            try
            {
                return Register(new FileStream(fileName, FileMode.Open, fileAccess, fileShare));
            }
            catch (IOException) { return Invalid; }
            catch (UnauthorizedAccessException) { return Invalid; }
        }

        /// <summary>Bytes read, or -1 on error.</summary>
        public static int FileRead(IntPtr handle, byte[] buffer, uint count)
        {
            var fs = Get(handle);
            if (fs == null) return -1;
            // The call may return fewer than count bytes; 0 means the end of the file was reached.
            try { return fs.Read(buffer, 0, (int)count); }
            catch (IOException) { return -1; }
        }

        /// <summary>Bytes written, or -1 on error.</summary>
        public static int FileWrite(IntPtr handle, byte[] buffer, uint count)
        {
            var fs = Get(handle);
            if (fs == null) return -1;
            // FileStream.Write either writes every byte or throws, so on success the method
            // reports count itself.
            try { fs.Write(buffer, 0, (int)count); return (int)count; }
            catch (IOException) { return -1; }
            catch (NotSupportedException) { return -1; }
        }

        /// <summary>The new position, or -1 on error.</summary>
        public static long FileSeek(IntPtr handle, long offset, SeekOrigin origin)
        {
            var fs = Get(handle);
            if (fs == null) return -1;
            try { return fs.Seek(offset, origin); }
            catch (IOException) { return -1; }
        }

        /// <summary>Cuts the file at the current position.</summary>
        public static bool SetEndOfFile(IntPtr handle)
        {
            var fs = Get(handle);
            if (fs == null) return false;
            // Sets the length to the current position and drops everything after it; a position
            // past the end extends the file instead.
            fs.SetLength(fs.Position);
            return true;
        }

        public static bool FileFlush(IntPtr handle)
        {
            var fs = Get(handle);
            if (fs == null) return false;
            // Flush(true) also flushes the operating system's file buffers to disk, not only the
            // stream's own buffer.
            fs.Flush(true);
            return true;
        }

        public static bool FileClose(IntPtr handle)
        {
            FileStream fs;
            // The entry is removed under the lock and the stream is disposed outside it, so a
            // second close of the same handle finds nothing and returns false.
            lock (Files)
            {
                if (!Files.TryGetValue(handle, out fs)) return false;
                Files.Remove(handle);
            }
            fs.Dispose();
            return true;
        }
    }

    /// <summary>Delphi's SetLength for dynamic arrays and strings.</summary>
    public static class Delphi
    {
        /// <summary>Resizes the array, keeping the items that fit.</summary>
        public static void SetLength<T>(ref T[] array, int length)
        {
            // A null array becomes a new array of the given length. Array.Resize copies the items
            // that fit and leaves any new slots at default(T).
            if (array == null) array = new T[length];
            else Array.Resize(ref array, length);
        }

        /// <summary>Cuts the string, or pads it with NUL characters.</summary>
        public static void SetLength(ref string value, int length)
        {
            // Example: "abc" with length 5 becomes "abc" followed by two NUL characters; with
            // length 2 it becomes "ab".
            value = value == null ? new string('\0', length)
                : value.Length >= length ? value.Substring(0, length) : value.PadRight(length, '\0');
        }
    }
}
