/*
 * Wraps a compound file in read-only lookups of strings, numbers, flags, streams and text lines
 * addressed by path. The constructors either open the file by name or take an existing compound,
 * and both build a TActionOnCompound over it that performs the actual reads. Every public read
 * takes the instance mutex, delegates to that helper and releases the mutex in a finally block, so
 * calls from several threads run one at a time. Dispose drops the helper and disposes the compound
 * only when this instance owns it.
 */
using System;
using System.Diagnostics;
using System.IO;
using ShineOn.Rtl;

namespace GalnoRix
{
    // Provides read only file access. Access is serialized by a mutex.
    public class TCCHResManLite : ICCHResMan, ICCHResManInfo, IDisposable
    {
        /// <summary>
        /// The compound being read; FFreeCompound records whether Dispose should dispose it or
        /// leave that to whoever created it.
        /// </summary>
        protected TCompound FCompound              = null;
        protected bool      FFreeCompound          = false;
        protected TActionOnCompound FActionOnCompound = null;

        protected ICCHResManInfo FResManInfo = null;
        /// <summary>
        /// Set only by the file-name constructor; the other constructors leave it as string.Empty,
        /// which is what GetFileName then returns.
        /// </summary>
        private   string         FFileName   = string.Empty;

        /// <summary>
        /// Private to this instance; a System.Threading.Mutex is re-entrant for its owning thread,
        /// which GetLines relies on when it calls GetStream while already holding it.
        /// </summary>
        private System.Threading.Mutex FMutex = new System.Threading.Mutex();

        /// <summary>
        /// Leaves FCompound and FActionOnCompound null, so the read methods need an instance built
        /// by one of the other constructors.
        /// </summary>
        public TCCHResManLite()
            : base()
        {
            CreateDiagnosticsStackTrace();
            FFreeCompound = false;
        }

        public TCCHResManLite(String inCompoundFileName)
            : base()
        {
            CreateDiagnosticsStackTrace();

            FCompound = null;

            // A missing file raises error 1027 before any open is attempted, so no compound is
            // created.
            if (!File.Exists(inCompoundFileName))
            {
                String MsgStr = ShineOn.Rtl.SysUtils.
                    Format("Compound file %s does not exist",
                    new Object[] { inCompoundFileName });
                throw new EResourcesManagerErrorClass(1027, MsgStr, "");
            }

            // Open the Compound File 
            FCompound = new TCompound(inCompoundFileName, TFileMode.fmOpenRead);
            // The compound was opened here, so this instance owns it and disposes it.
            FFreeCompound = true;
            FActionOnCompound = new TActionOnCompound(FCompound);

            FFileName = inCompoundFileName;
        }

        /// <summary>
        /// Wraps a compound opened elsewhere; FreeCompound tells Dispose whether to dispose it too.
        /// A null compound raises error 1028.
        /// </summary>
        public TCCHResManLite(TCompound inCompound, bool FreeCompound)
            : base()
        {
            CreateDiagnosticsStackTrace();

            FCompound = null;

            if (inCompound == null)
                throw new EResourcesManagerErrorClass(1028, "Compound Object should not be NULL", "");

            FFreeCompound = FreeCompound;
            FCompound = inCompound;
            FActionOnCompound = new TActionOnCompound(FCompound);
        }

        ~TCCHResManLite()
        {
        }

        private void CreateDiagnosticsStackTrace()
        {
        }

        #region ICCHResMan Members
        public ICCHResManInfo ResManInfo
        {
            get { return this.FResManInfo; }
        }

        public Boolean PathExists(String inPath)
        {
            Boolean Result = false;

            FMutex.WaitOne();
            try
            {
                Result = FActionOnCompound.PathInCompoundValid(inPath);
            }
            finally
            {
                FMutex.ReleaseMutex();
            }
            
            return Result;
        }

        /// <summary>
        /// Returns the string value at the given resource locaton
        /// </summary>
        /// <param name="inPath">The resource locator</param>
        /// <returns>String</returns>
        public String GetString(String inPath)
        {
            String Result = "";

            FMutex.WaitOne();
            try
            {
                Result = FActionOnCompound.ReadString(inPath);
            }
            finally
            {
                FMutex.ReleaseMutex();
            }

            return Result;
        }

        public Int32 GetInt(String inPath)
        {
            Int32 Result = 0;

            FMutex.WaitOne();
            try
            {
                Result = FActionOnCompound.ReadInt(inPath);
            }
            finally
            {
                FMutex.ReleaseMutex();
            }

            return Result;
        }

        public Double GetDec(String inPath)
        {
            Double Result = 0;

            FMutex.WaitOne();
            try
            {
                Result = FActionOnCompound.ReadDec(inPath);
            }
            finally
            {
                FMutex.ReleaseMutex();
            }

            return Result;
        }

        public Boolean GetBool(String inPath)
        {
            Boolean Result = false;

            FMutex.WaitOne();
            try
            {
                Result = FActionOnCompound.ReadBool(inPath);
            }
            finally
            {
                FMutex.ReleaseMutex();
            }

            return Result;
        }

        public TCCHVIOs GetStream(String inPath)
        {
            TCCHVIOs Result = null;

            FMutex.WaitOne();
            try
            {
                Result = FActionOnCompound.ReadStream(inPath);
            }
            finally
            {
                FMutex.ReleaseMutex();
            }

            // Checked only in debug builds: the helper is expected to return either null or an
            // in-memory stream.
            Debug.Assert(Result == null || Result is TCCHMemoryStream);

            return Result;
        }

        /// <summary>
        /// Appends each CRLF-separated line of the stream at inPath to aLines and returns
        /// aLines.Count rather than the number added: with 2 lines already present and 3 read, the
        /// result is 5. When no stream is found, it returns 0 and leaves aLines untouched.
        /// </summary>
        public Int32 GetLines(String inPath, TStrings aLines)
        {
            FMutex.WaitOne();

            Int32 Result;
            try
            {
                Result = 0;
                Debug.Assert(aLines != null, "ALines must be assigned");

                TCCHVIOs ResEntry = GetStream(inPath);
                if (ResEntry != null)
                {
                    try
                    {
                        // Reading starts from the beginning wherever the returned stream's
                        // position was left.
                        ResEntry.Position = 0;
                        while (!ResEntry.EOF)
                        {
                            String ReadLine = ResEntry.ReadLine("\r\n");
                            // Null results from ReadLine are skipped rather than added.
                            if (ReadLine != null)
                            {
                                aLines.Add(ReadLine);
                            }
                        }
                        Result = aLines.Count;
                    }
                    finally
                    {}
                }
            }
            finally
            {
                FMutex.ReleaseMutex();
            }

            return Result;
        }
        #endregion

        #region ICCHResManInfo Members
        /// <summary>
        /// Explicit implementation, so it is reachable only through an ICCHResManInfo reference.
        /// </summary>
        string ICCHResManInfo.GetFileName()
        {
            String Result = FFileName;
            return Result;
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Only the disposing path does work. The compound is disposed only when owned, and both
        /// references are cleared so this instance does not dispose the same compound twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                FActionOnCompound = null;
                
                if (FCompound != null)
                {
                    if (FFreeCompound)
                        FCompound.Dispose();
                    FCompound = null;
                }
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Finalization is not needed after explicit disposal.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
