/*
 * Presents a TCCHSyncFile as a TCCHVIOs by wrapping it in a System.IO.BufferedStream, so Read,
 * Write, Seek, SetSize and GetSize go through the buffer. The save, timeout, backup and restore
 * properties, along with Capability and IsOpen, pass straight through to the TCCHSyncFile.
 * CommonCreate builds the buffer only when the sync file yields a nonzero handle; until then,
 * buffered operations throw. Changed is tracked here, from writes and size changes.
 */
using System;
using System.IO;

namespace GalnoRix
{
    public class TCCHFileStream : TCCHVIOs, IDisposable
    {
        /// <summary>
        /// Null until CommonCreate finds an open handle, and after Close.
        /// </summary>
        private System.IO.BufferedStream FBufferedStream;

        private TCCHSyncFile FFileStream;
        /// <summary>
        /// Set only by the three-argument constructor; otherwise false, so Dispose disposes the
        /// streams without calling Close.
        /// </summary>
        private Boolean FAutoClose;

        private Boolean FIsChanged; // to avoid to touch file when nothing was changed

        public TCCHSaveEvent SaveEvent
        {
            get
            {
                return FFileStream.SaveEvent;
            }
            set
            {
                FFileStream.SaveEvent = value;
            }
        }

        public int TimeOut
        {
            get
            {
                return FFileStream.TimeOut;
            }
            set
            {
                FFileStream.TimeOut = value;
            }
        }

        public Boolean Backup
        {
            get
            {
                return FFileStream.Backup;
            }
            set
            {
                FFileStream.Backup = value;
            }
        }

        public TCCHWantToRestoreEvent RestoreEvent
        {
            get
            {
                return FFileStream.RestoreEvent;
            }
            set
            {
                FFileStream.RestoreEvent = value;
            }
        }

        public Boolean WantToRestore
        {
            get
            {
                return FFileStream.WantToRestore;
            }
            set
            {
                FFileStream.WantToRestore = value;
            }
        }

        public IntPtr GetOriginalFileHandle
        {
            get
            {
                return FFileStream.getOriginalFileHandle();
            }
        }

        public override TCCHVIOsCapabilities Capability
        {
            get
            {
                return FFileStream.Capability;
            }
        }
        public override Boolean Changed
        {
            get
            {
                return FIsChanged;
            }
        }

        public Boolean IsOpen
        {
            get
            {
                return FFileStream.IsOpen();
            }
        }

        /// <summary>
        /// Dispose(false) does nothing, because all cleanup sits inside the disposing branch.
        /// </summary>
        ~TCCHFileStream()
        {
            Dispose(false);
        }

        public TCCHFileStream()
        {
            FFileStream = new TCCHSyncFile();
            CommonCreate();
        }
        /// <summary>
        /// The single mode value is split into the sync file's open and share modes before opening.
        /// </summary>
        public TCCHFileStream(String FileName, TFileMode Mode)
        {
            TCCHSyncFileOpenMode OpenMode = TCCHSyncFile.getSyncOpenMode(Mode);
            TCCHSyncFileShareMode ShareMode = TCCHSyncFile.getSyncShareMode(Mode);
            FFileStream = new TCCHSyncFile(FileName, OpenMode, ShareMode);
            CommonCreate();
        }
        public TCCHFileStream(String FileName, TFileMode Mode, Boolean CloseAtDestroy)
        {
            TCCHSyncFileOpenMode OpenMode = TCCHSyncFile.getSyncOpenMode(Mode);
            TCCHSyncFileShareMode ShareMode = TCCHSyncFile.getSyncShareMode(Mode);
            FFileStream = new TCCHSyncFile(FileName, OpenMode, ShareMode);
            FAutoClose = CloseAtDestroy;
            CommonCreate();
        }
        /// <summary>
        /// A zero handle leaves FBufferedStream as it was, null for a fresh object, so later reads
        /// and writes throw.
        /// </summary>
        public void CommonCreate()
        {
            if (FFileStream != null)
            {
                IntPtr Handle = FFileStream.GetFileHandle();
                if (Handle != IntPtr.Zero)
                {
                    // Reopening replaces the buffer. The old one was flushed before the reopen and is
                    // dropped without disposing, since disposing it would close FFileStream.
                    FBufferedStream = new BufferedStream(FFileStream);
                    // Start at the beginning of the file whatever the sync file's pointer was.
                    FBufferedStream.Position = 0;
                }
            }
        }
        public bool Open(String FileName, TFileMode Mode, Boolean CloseAtDestroy)
        {
            // CloseAtDestroy is not used: only the constructor sets ownership.
            return Open(FileName, Mode);
        }
        public Boolean Open(String FileName, TFileMode Mode)
        {
            Boolean bRes;
            TCCHSyncFileOpenMode OpenMode = TCCHSyncFile.getSyncOpenMode(Mode);
            TCCHSyncFileShareMode ShareMode = TCCHSyncFile.getSyncShareMode(Mode);
            if (FFileStream == null)
                FFileStream = new TCCHSyncFile();
            if (FBufferedStream != null)
                FBufferedStream.Flush();
            // The result reflects only the sync file's open; CommonCreate runs either way.
            bRes = FFileStream.Open(FileName, OpenMode, ShareMode);
            CommonCreate();
            return bRes;
        }

        /// <summary>
        /// The buffer is disposed first so pending bytes are written while the sync file is still
        /// open; both fields are then nulled, so a later Dispose skips them.
        /// </summary>
        public Boolean Close()
        {
            Boolean bRes = true;

            if (FBufferedStream != null)
            {
                FBufferedStream.Dispose();
                FBufferedStream = null;
            }

            if (FFileStream != null)
            {
                bRes = FFileStream.Close();
                FFileStream.Dispose();
                FFileStream = null;
            }

            return bRes;
        }

        /// <summary>
        /// Hides the inherited member instead of overriding it, so a call through a TCCHVIOs
        /// reference does not reach this method.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (FAutoClose) Close();
                if (FBufferedStream != null) FBufferedStream.Dispose();
                if (FFileStream != null) FFileStream.Dispose();
            }
        }

        /// <summary>
        /// The buffer is flushed first so its bytes reach the sync file before that file flushes.
        /// </summary>
        public Boolean FlushBuffer()
        {
            FBufferedStream.Flush();
            return FFileStream.FlushBuffer();
        }

        // subclass implementation
        public override int Read(Byte[] Buffer, int Offset, int Count)
        {
            int Ret = 0;

            // May return fewer than Count bytes, or 0 at end of file.
            if (FBufferedStream != null)
                Ret = FBufferedStream.Read(Buffer, Offset, Count);
            else
                throw new Exception();

            return Ret;
        }

        // subclass implementation
        public override long Seek(long Offset, SeekOrigin Origin)
        {
            long Ret = 0;

            if (FBufferedStream != null)            
                Ret = FBufferedStream.Seek(Offset, Origin); 
            else
                throw new Exception();

            return Ret;
        }

        // subclass implementation
        public override Int32 Write(Byte[] Buffer, int Offset, int Count)
        {
            Int32 Ret = 0;

            if (FBufferedStream != null)            
            {
                FBufferedStream.Write(Buffer, Offset, Count);
                // BufferedStream.Write returns nothing, so Count is reported as written even while
                // the bytes are still only in the buffer.
                Ret = Count;
                FIsChanged = FIsChanged || (Ret > 0);
            }
            else
                throw new Exception();

            return Ret;
        }

        // subclass implementation

        protected override void SetSize(long NewSize)
        {
            if (FBufferedStream != null)
            {
                // Compared before SetLength; afterwards the position moves to the new end, so
                // SetSize(10) on a 100-byte file leaves Position at 10.
                FIsChanged = FIsChanged || (Size != NewSize);
                FBufferedStream.SetLength(NewSize);
                FBufferedStream.Position = NewSize;
            }
            else
                throw new Exception();
        }

        // implementation

        protected override long GetSize()
        {
            long Ret = 0;

            if (FBufferedStream != null)            
                Ret = FBufferedStream.Length;            
            else
                throw new Exception();

            return Ret;
        }
    }
}
