/*
 * Wraps a raw file handle obtained through DelphiSysUtils as a TCCHVIOs stream, doing reads,
 * writes, seeks and truncation directly on the handle with no buffering. A cached file pointer,
 * FPosition, is -1 while the OS pointer is unknown, as after handle adoption, GetFileHandle or
 * Close, and Seek then always asks the OS. Otherwise Read and Write advance the cache by the bytes
 * moved, and Seek skips the OS call when the target already equals it. Open, Init and the handle
 * constructor derive Capability from the mode, dropping write capability when the fmOpenWrite bit
 * is clear. FAutoClose decides whether Dispose or the finalizer closes the handle.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace GalnoRix
{
    public class TCCHBasicFileStream : TCCHVIOs, IDisposable
    {
        protected int FLastError;
        public int LastError
        {
            get
            {
                return FLastError;
            }
            protected set
            {
                FLastError = value;
            }
        }

        protected TCCHVIOsCapabilities FCapability;
        public override TCCHVIOsCapabilities Capability
        {
            get
            {
                return FCapability;
            }
        }

        private bool FIsChanged = false;
        public override bool Changed
        {
            get
            {
                return FIsChanged;
            }
        }

        private long FPosition = 0; // file pointer kept for avoid seek when it is not needed
        /// <summary>
        /// IntPtr.Zero means no file is open; IsOpen, Write, Seek, SetSize, Close and FlushBuffer
        /// all test this value.
        /// </summary>
        protected IntPtr FHandle = IntPtr.Zero;
        /// <summary>
        /// True only when this object owns the handle; DoBeforeDestroy closes the handle only in
        /// that case.
        /// </summary>
        protected Boolean FAutoClose = false;
        #region for transaction
        /// <summary>
        /// Set by Write and cleared by Open, Init and FlushBuffer, so it shows whether writes
        /// happened since the last flush.
        /// </summary>
        protected Boolean FDirty = false;
        #endregion

        public TCCHBasicFileStream()
            : base()
        {
            LastError = 0;
            FHandle = IntPtr.Zero;
            FCapability = 0;
            // Overrides the field initializer: no handle yet, so the pointer is unknown.
            FPosition = -1;
            FDirty = false;
        }

        /// <summary>
        /// Adopts a handle opened elsewhere; the asserts only run in debug builds, so release
        /// builds accept any value.
        /// </summary>
        public TCCHBasicFileStream(IntPtr ahandle, TFileMode aMode, Boolean CloseAtDestroy)
            : this()
        {
            Debug.Assert(ahandle != IntPtr.Zero);
            Debug.Assert(ahandle.ToInt64() > 0);

            FHandle = ahandle;
            // The external handle may sit anywhere, so the first Seek must reach the OS.
            FPosition = -1; // seek if it is necessary
            FCapability = TCCHVIOsCapabilities.vioAllCapabilities;
            FAutoClose = CloseAtDestroy;
            #region for transaction
            FDirty = false;
            #endregion
            if ((aMode & TFileMode.fmOpenWrite) == 0)
            {
                FCapability = FCapability & (~TCCHVIOsCapabilities.vioCanWrite);
            }
        }

        /// <summary>
        /// If Open throws, Dispose runs before the rethrow; Open has already set FAutoClose, so
        /// Close resets the state.
        /// </summary>
        public TCCHBasicFileStream(String FileName, TFileMode Mode)
            : this()
        {
            try
            {
                Open(FileName, Mode);
            }
            catch (System.Exception e)
            {
                Dispose();
                throw e;
            }
        }

        public TCCHBasicFileStream(String FileName, TFileMode Mode, Boolean CloseAtDestroy)
            : this()
        {
            Open(FileName, Mode, CloseAtDestroy);
        }

        ~TCCHBasicFileStream()
        {
            Dispose(false);
        }

        // subclass implementation
        public override int Read(Byte[] Buffer, int Offset, int Count)
        {
            // Reads through a temporary array of Count bytes, then copies it into Buffer at
            // Offset; a FileRead result of -1 becomes 0. For example, with FPosition 20, reading 8
            // bytes leaves it at 28.
            Debug.Assert(FHandle != IntPtr.Zero, "file handle should be allocated for Read");

            int Ret;
            if (!IsOpen())
            {
                Ret = 0;
            }
            else
            {
                Byte[] t = new Byte[Count];
                Ret = DelphiSysUtils.FileRead(FHandle, t, (UInt32)Count);
                System.Buffer.BlockCopy(t, 0, Buffer, Offset, Count);
                if (Ret == -1) Ret = 0;
            }
            if (FPosition >= 0) FPosition += Ret;
            return Ret;
        }

        public override int Write(Byte[] Buffer, int Offset, int Count)
        {
            // Without a handle, release builds skip the assert and return 0 with no change to any
            // state.
            int Ret = 0;

            Debug.Assert(FHandle != IntPtr.Zero, "file handle should be allocated for write");

            if (FHandle != IntPtr.Zero)
            {
                #region for transaction
                // Marked dirty before the write, so a failed write still counts as unflushed.
                FDirty = true;
                #endregion
                Byte[] t = new Byte[Count];
                System.Buffer.BlockCopy(Buffer, Offset, t, 0, Count);
                Ret = DelphiSysUtils.FileWrite(FHandle, t, (UInt32)Count);
                if (Ret == -1) Ret = 0;
                // Changed only turns true once at least one byte is written.
                FIsChanged |= Ret > 0;
            }
            if (FPosition >= 0) FPosition += Ret;

            return Ret;
        }

        // subclass implementation
        public override long Seek(long Offset, SeekOrigin Origin)
        {
            // Returns 0 without a handle; otherwise it returns the new position from the cache or
            // from FileSeek.
            long Ret = 0;

            if (FHandle != IntPtr.Zero)
            {
                // compute the new position
                if ((FPosition >= 0) && (Origin != SeekOrigin.End))
                {
                    long NewPos = 0;
                    switch (Origin)
                    {
                        case SeekOrigin.Begin:
                            NewPos = Offset;
                            break;
                        case SeekOrigin.Current:
                            NewPos = FPosition + Offset;
                            break;
                    }
                    // Negative targets clamp to 0; with FPosition 40, Seek(40, Begin) or Seek(0,
                    // Current) returns 40 without any OS call.
                    Ret = Math.Min(Int64.MaxValue, Math.Max(0, NewPos));
                    // don't need to change the file pointer if Next is equal to Old
                    if (Ret == FPosition)
                    {
                        return Ret;
                    }
                }

                Ret = DelphiSysUtils.FileSeek(FHandle, Offset, Origin);

                // Refresh the cache only while it is valid, so an unknown pointer stays unknown.
                if (FPosition >= 0) FPosition = Ret;
            }

            return Ret;
        }

        // subclass implementation
        protected override void SetSize(long NewSize)
        {
            if (FHandle != IntPtr.Zero)
            {
                // Compared before resizing, since Size changes afterwards.
                FIsChanged |= Size != NewSize;
                // SetEndOfFile cuts or extends the file at the current pointer, so the pointer
                // must first move to NewSize.
                Seek(NewSize, SeekOrigin.Begin);
                try
                {
                    if (!DelphiSysUtils.SetEndOfFile(FHandle))
                    {
                        throw new Win32Exception();
                    }
                }
                catch (System.Exception e)
                {
                    // IO Error
                    LastError = 112;
                    // Any failure, including the Win32Exception above, is rethrown as
                    // TCCHEFCreateError carrying LastError.
                    String ErrMessage = "Error Code : " + LastError.ToString() + " " + e.Message;
                    TCCHEFCreateError ferr = new TCCHEFCreateError(ErrMessage, LastError);
                    throw ferr;
                }
            }
        }

        public virtual Boolean Close()
        {

            // State is reset before the handle is closed, and clearing FAutoClose stops a later
            // Dispose from closing again; returns true when nothing was open.
            FPosition = -1;
            FCapability = 0;
            FAutoClose = false;
            Boolean bRes = true;
            if (FHandle != IntPtr.Zero)
            {
                bRes = DelphiSysUtils.FileClose(FHandle);
                FHandle = IntPtr.Zero;
            }
            return bRes;
        }

        public virtual IntPtr GetFileHandle()
        {
            // Flushes first so pending data reaches the file before the caller uses the raw
            // handle; the cache is dropped because the caller may move the OS pointer.
            if (IsOpen())
                FlushBuffer();
            IntPtr Temp = FHandle;
            FPosition = -1;
            return Temp;
        }

        public virtual Boolean IsOpen()
        {
            Boolean bRes = FHandle != IntPtr.Zero;
            return bRes;
        }

        /// <summary>
        /// A handle owned by this object is closed first; a borrowed one is simply replaced.
        /// Failure throws TCCHEFCreateError for fmCreate and TCCHEFOpenError otherwise, so a normal
        /// return is always true, with the pointer at 0.
        /// </summary>
        public virtual Boolean Open(String FileName, TFileMode Mode)
        {
            FIsChanged = false;

            if (FAutoClose)
                Close();
            // A file opened here is owned by default; the three-argument overload can override
            // this.
            FAutoClose = true;
            FDirty = false;
            Boolean Result;

            int HndError;
            FHandle = InternalOpen(ExpandShellPath(FileName), Mode, out HndError);
            if (FHandle == IntPtr.Zero)
            {
                // file open error
                if (Mode == TFileMode.fmCreate)
                    throw new TCCHEFCreateError(HndError);
                else
                    throw new TCCHEFOpenError(HndError);
            }

            FCapability = TCCHVIOsCapabilities.vioAllCapabilities;
            if ((Mode & TFileMode.fmOpenWrite) == 0)
            {
                FCapability = FCapability & (~TCCHVIOsCapabilities.vioCanWrite);
            }

            Result = FHandle != IntPtr.Zero;
            if (Result)
            {
                FPosition = 0;
            }
            return Result;
        }

        public virtual Boolean Open(String FileName, TFileMode Mode, Boolean CloseAtDestroy)
        {

            // Ownership is changed only after a successful open.
            Boolean Result = Open(ExpandShellPath(FileName), Mode);
            if (Result)
            {
                FAutoClose = CloseAtDestroy;
            }
            return Result;
        }

        /// <summary>
        /// Size is ignored and the result is always true.
        /// </summary>
        public virtual Boolean SetBufferSize(int Size)
        {
            Boolean Result = true;
            return Result;
        }

        public virtual Boolean FlushBuffer()
        {
            bool Result = true;
            if (FHandle != IntPtr.Zero)
                Result = DelphiSysUtils.FileFlush(FHandle);
            // Cleared even when there is no handle or the flush fails.
            FDirty = false;
            return Result;
        }

        /// <summary>
        /// Returns IntPtr.Zero on failure, with error holding the Win32 code; only an exact
        /// fmCreate mode creates the file, and any other mode opens an existing one.
        /// </summary>
        protected static IntPtr InternalOpen(String FileName, TFileMode Mode, out int error)
        {
            IntPtr INVALID = new IntPtr(-1);
            IntPtr INVALID_ERROR = new IntPtr(-1);
            error = 0;
            IntPtr hRes;
            if (Mode == TFileMode.fmCreate)
            {
                hRes = DelphiSysUtils.FileCreate(ExpandShellPath(FileName));
                if (hRes == INVALID)
                {
                    error = Marshal.GetLastWin32Error();
                    hRes = IntPtr.Zero;
                }
            }
            else
            {
                try
                {
                    hRes = DelphiSysUtils.FileOpen(ExpandShellPath(FileName), Mode);
                    if (hRes == INVALID_ERROR)
                    {
                        error = Marshal.GetLastWin32Error();
                        hRes = IntPtr.Zero;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are swallowed unless MELRILIXShouldReRaise returns true; a
                    // swallowed one leaves error at 0.
                    if (e.MELRILIXShouldReRaise())
                        throw e;
                    hRes = IntPtr.Zero;
                }
            }
            return hRes;
        }

        protected void SetFileHandle(IntPtr aHandle)
        {
            Debug.Assert(FHandle == IntPtr.Zero, "handle already allocated"); // duplicate file handle ?
            // A zero handle is ignored, which leaves the current handle in place.
            if (aHandle != IntPtr.Zero)
                FHandle = aHandle;
        }

        /// <summary>
        /// Unlike Open, fmCreate keeps write capability even without the fmOpenWrite bit; FPosition
        /// is not touched.
        /// </summary>
        protected void Init(TFileMode aMode, Boolean closeAtDestroy)
        {
            FCapability = TCCHVIOsCapabilities.vioAllCapabilities;
            FAutoClose = closeAtDestroy;
            if ((aMode != TFileMode.fmCreate) && (((aMode & TFileMode.fmOpenWrite) == 0)))
            {
                FCapability = FCapability & (~TCCHVIOsCapabilities.vioCanWrite);
            }
            #region for transaction
            FDirty = false;
            #endregion
        }

        public static Boolean IsLock(int errorCode)
        {
            // True only for error codes 0x20 and 0x21.
            Boolean bRes = (errorCode == 0x20) || (errorCode == 0x21);
            return bRes;
        }

        /// <summary>
        /// DoBeforeDestroy runs on both the Dispose and finalizer paths;
        /// DoBeforeDestroyWhenDisposing runs only from Dispose().
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            DoBeforeDestroy();
            if (disposing)
            {
                DoBeforeDestroyWhenDisposing();
            }
        }

        public virtual void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        protected virtual void DoBeforeDestroy()
        {
            if (FAutoClose)
                Close();
        }

        /// <summary>
        /// Empty hook for subclasses, called only when disposing explicitly.
        /// </summary>
        protected virtual void DoBeforeDestroyWhenDisposing()
        {

        }
    }

}
