/*
 * Wraps a FileStream behind the Stream API and maps the program's open and share modes onto .NET
 * FileMode, FileAccess and FileShare. The two static helpers turn TFileMode flags into those
 * modes, and Open, also run by the second constructor, closes any current file before opening the
 * new one. Every Stream member then forwards to the held FileStream. Length, Position, Read, Seek,
 * SetLength and Write dereference it and need an open file, while the Can* properties, Flush,
 * FlushBuffer, Close and Capability also work when none is open.
 */
using System;
using System.IO;

namespace GalnoRix
{
    /// <summary>
    /// A file opened with the sharing a VIOs asks for: exclusive, or readable by others.
    /// </summary>
    public class TCCHSyncFile : Stream
    {
        private FileStream FFile;
        private TCCHSyncFileOpenMode FOpenMode;

        public TCCHSyncFile()
        {
        }

        public TCCHSyncFile(string aFileName, TCCHSyncFileOpenMode aOpenMode, TCCHSyncFileShareMode aShareMode)
        {
            Open(aFileName, aOpenMode, aShareMode);
        }

        public TCCHSaveEvent SaveEvent { get; set; }
        public int TimeOut { get; set; }
        public bool Backup { get; set; }
        public TCCHWantToRestoreEvent RestoreEvent { get; set; }
        public bool WantToRestore { get; set; }

        public static TCCHSyncFileOpenMode getSyncOpenMode(TFileMode aMode)
        {
            // fmCreate is compared as a whole value before the access bits are masked.
            if (aMode == TFileMode.fmCreate) return TCCHSyncFileOpenMode.sfomCreate;
            switch (aMode & TFileMode.fmOpenReadWrite)
            {
                case TFileMode.fmOpenReadWrite: return TCCHSyncFileOpenMode.sfomReadWrite;
                case TFileMode.fmOpenWrite: return TCCHSyncFileOpenMode.sfomWrite;
                default: return TCCHSyncFileOpenMode.sfomRead;
            }
        }

        /// <summary>Creating, or denying others read or write, opens the file exclusively.</summary>
        public static TCCHSyncFileShareMode getSyncShareMode(TFileMode aMode)
        {
            // fmCreate, or either deny flag, gives sfsmExclusive; every other mode lets others
            // read.
            return aMode == TFileMode.fmCreate || (aMode & (TFileMode.fmShareDenyWrite | TFileMode.fmShareDenyRead)) != 0
                ? TCCHSyncFileShareMode.sfsmExclusive : TCCHSyncFileShareMode.sfsmConcurrentRead;
        }

        public TCCHVIOsCapabilities Capability
        {
            get
            {
                // With no file open, no capability flag is set.
                if (FFile == null) return 0;
                var caps = TCCHVIOsCapabilities.vioCanSeek;
                if (FFile.CanRead) caps |= TCCHVIOsCapabilities.vioCanRead;
                // An open file can always seek, and a writable one may also be resized.
                if (FFile.CanWrite) caps |= TCCHVIOsCapabilities.vioCanWrite | TCCHVIOsCapabilities.vioCanResize;
                return caps;
            }
        }

        public bool Open(string aFileName, TCCHSyncFileOpenMode aOpenMode, TCCHSyncFileShareMode aShareMode)
        {
            // Closing first releases any earlier handle. If the FileStream constructor then
            // throws, FFile stays null, and the exception reaches the caller, so Open returns true
            // or throws.
            Close();
            FOpenMode = aOpenMode;
            string fileName = TCCHVIOs.ExpandShellPath(aFileName);
            // Every mode other than sfomCreate opens an existing file, so a missing file throws
            // instead of being created.
            FileMode mode = aOpenMode == TCCHSyncFileOpenMode.sfomCreate ? FileMode.Create : FileMode.Open;
            FileAccess access = aOpenMode == TCCHSyncFileOpenMode.sfomRead ? FileAccess.Read
                : aOpenMode == TCCHSyncFileOpenMode.sfomWrite ? FileAccess.Write : FileAccess.ReadWrite;
            // For example, sfomRead with sfsmConcurrentRead opens with Read access and lets others
            // read and write; sfomReadWrite with sfsmConcurrentRead lets others only read;
            // sfsmExclusive shares nothing.
            FileShare share = aShareMode == TCCHSyncFileShareMode.sfsmExclusive ? FileShare.None
                : access == FileAccess.Read ? FileShare.ReadWrite : FileShare.Read;
            FFile = new FileStream(fileName, mode, access, share);
            return true;
        }

        public bool IsOpen()
        {
            return FFile != null;
        }

        public IntPtr GetFileHandle()
        {
            // The handle stays owned by FFile and is no longer valid after Close.
            return FFile == null ? IntPtr.Zero : FFile.SafeFileHandle.DangerousGetHandle();
        }

        public IntPtr getOriginalFileHandle()
        {
            return GetFileHandle();
        }

        public bool FlushBuffer()
        {
            // Flush(true) also asks the operating system to write its buffers to disk; the result
            // is false when no file is open.
            FFile?.Flush(true);
            return FFile != null;
        }

        /// <summary>
        /// This hides Stream.Close, so a call through a Stream reference runs Stream.Close, which
        /// disposes and reaches this method through Dispose(true).
        /// </summary>
        public new bool Close()
        {
            if (FFile == null) return true;
            FFile.Dispose();
            FFile = null;
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the disposing path closes FFile; during finalization the FileStream is left to
            // its own cleanup.
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override bool CanRead => FFile != null && FFile.CanRead;
        public override bool CanSeek => FFile != null;
        public override bool CanWrite => FFile != null && FFile.CanWrite;
        public override long Length => FFile.Length;

        public override long Position
        {
            get { return FFile.Position; }
            set { FFile.Position = value; }
        }

        public override void Flush() => FFile?.Flush();
        public override int Read(byte[] buffer, int offset, int count) => FFile.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => FFile.Seek(offset, origin);
        public override void SetLength(long value) => FFile.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => FFile.Write(buffer, offset, count);
    }
}
