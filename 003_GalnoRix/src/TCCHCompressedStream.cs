/*
 * Callers read and write plain bytes while the wrapped VIOs holds the Deflate form. All reads,
 * writes, seeks and resizes go to the in-memory buffer. The VIOs is touched only in the
 * constructor, which inflates existing content, and in Dispose, which deflates and frees it. The
 * open mode decides both whether old content is loaded and whether writes are allowed. The change
 * flag raised by Write and SetSize decides whether Dispose rewrites the VIOs.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace GalnoRix
{
    /// <summary>
    /// Deflate-compressed view of a VIOs, which it owns. The content is inflated when opened for
    /// reading (not for fmCreate), worked on in memory, and deflated back into the VIOs from its
    /// start when a writable view is closed.
    /// </summary>
    public class TCCHCompressedStream : TCCHVIOs
    {
        private TCCHVIOs FVIOs;
        private readonly MemoryStream FData = new MemoryStream();
        private readonly bool FWritable;
        private bool FIsChanged;

        public TCCHCompressedStream(TCCHVIOs aVIOs, TFileMode aMode)
        {
            FVIOs = aVIOs ?? throw new ECCHVIOsError("No VIOs to compress");
            // Any mode with the fmOpenWrite bit set makes the view writable.
            FWritable = (aMode & TFileMode.fmOpenWrite) != 0;
            // Only a mode that keeps content, on a non-empty VIOs, is inflated. fmCreate and
            // fmOpenWrite start from an empty buffer, so a changed view then replaces the old
            // content on close.
            if (aMode != TFileMode.fmCreate && aMode != TFileMode.fmOpenWrite && FVIOs.Size > 0)
            {
                FVIOs.Position = 0;
                // leaveOpen is true so the VIOs stays usable after the inflater is disposed,
                // because this view still owns it and writes back into it.
                using (var inflater = new DeflateStream(FVIOs, CompressionMode.Decompress, true))
                    inflater.CopyTo(FData);
                // Rewinds so that the first Read starts at the beginning of the inflated content.
                FData.Position = 0;
            }
        }

        public override TCCHVIOsCapabilities Capability => FWritable
            ? TCCHVIOsCapabilities.vioAllCapabilities
            : TCCHVIOsCapabilities.vioCanRead | TCCHVIOsCapabilities.vioCanSeek;

        public override bool Changed => FIsChanged;

        public override int Read(byte[] Buffer, int Offset, int Count) => FData.Read(Buffer, Offset, Count);

        public override int Write(byte[] Buffer, int Offset, int Count)
        {
            if (!FWritable) throw new ECCHVIOsError("Compressed stream opened for reading");
            FData.Write(Buffer, Offset, Count);
            // A zero-length write leaves the flag as it was, so it alone does not cause a rewrite
            // on close.
            FIsChanged |= Count > 0;
            return Count;
        }

        public override long Seek(long Offset, SeekOrigin Origin) => FData.Seek(Offset, Origin);

        protected override long GetSize() => FData.Length;

        protected override void SetSize(long NewSize)
        {
            if (!FWritable) throw new ECCHVIOsError("Compressed stream opened for reading");
            // Setting the current length is not a change: length 10 set to 10 keeps the flag,
            // while set to 4 raises it.
            FIsChanged |= NewSize != FData.Length;
            FData.SetLength(NewSize);
        }

        /// <summary>Deflates a changed content into the VIOs, then frees it.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && FVIOs != null)
            {
                // The finally block frees the VIOs even when deflating fails.
                try
                {
                    if (FWritable && FIsChanged)
                    {
                        FVIOs.Position = 0;
                        using (var deflater = new DeflateStream(FVIOs, CompressionLevel.Optimal, true))
                            FData.WriteTo(deflater);
                        // Cuts the VIOs at the end of the new compressed data, so no bytes of a
                        // longer old content remain after it.
                        FVIOs.Size = FVIOs.Position;
                    }
                }
                finally
                {
                    ((IDisposable)FVIOs).Dispose();
                    // A null field marks the view as disposed, so a second Dispose skips this
                    // block.
                    FVIOs = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
