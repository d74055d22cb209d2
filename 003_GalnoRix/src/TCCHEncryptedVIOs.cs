using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GalnoRix
{
    /// <summary>
    /// Encrypted view of a VIOs. Each byte is XORed with an AES-CTR key stream taken at its
    /// position, so reads and writes at any position go straight through to the VIOs and nothing
    /// waits for a close. The VIOs starts with a header: for a whole file the signature "CCHE",
    /// then the 8-byte random nonce of the key stream.
    /// </summary>
    public class TCCHEncryptedVIOs : TCCHVIOs
    {
        private static readonly byte[] Signature = Encoding.ASCII.GetBytes("CCHE");
        private static readonly byte[] Key = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes("GalnoRix.TCCHEncryptedVIOs"));

        private TCCHVIOs FVIOs;
        private readonly bool FOwnsVIOs;
        private readonly int FHeaderSize;
        private readonly byte[] FNonce = new byte[8];
        private readonly ICryptoTransform FCipher;
        private bool FIsChanged;

        /// <param name="aVIOs">the encrypted data</param>
        /// <param name="aMode">fmCreate and fmOpenWrite start a new content; reads need the header</param>
        /// <param name="aOwnsVIOs">closing this view frees aVIOs</param>
        /// <param name="aIsFile">aVIOs is a whole file, whose header starts with the signature</param>
        public TCCHEncryptedVIOs(TCCHVIOs aVIOs, TFileMode aMode, bool aOwnsVIOs, bool aIsFile)
        {
            FVIOs = aVIOs ?? throw new ECCHVIOsError("No VIOs to encrypt");
            FOwnsVIOs = aOwnsVIOs;
            FHeaderSize = (aIsFile ? Signature.Length : 0) + FNonce.Length;
            using (var aes = new AesManaged { Key = Key, Mode = CipherMode.ECB, Padding = PaddingMode.None })
                FCipher = aes.CreateEncryptor();

            if (aMode == TFileMode.fmCreate || aMode == TFileMode.fmOpenWrite)
            {
                using (var rng = new RNGCryptoServiceProvider()) rng.GetBytes(FNonce);
                FVIOs.Position = 0;
                if (aIsFile) FVIOs.Write(Signature, 0, Signature.Length);
                FVIOs.Write(FNonce, 0, FNonce.Length);
                FVIOs.Size = FHeaderSize;
            }
            else
            {
                FVIOs.Position = 0;
                var header = new byte[FHeaderSize];
                if (FVIOs.Read(header, 0, FHeaderSize) != FHeaderSize)
                    throw new EEncryptedDataException("eeFailed", "The encrypted data has no header");
                for (int i = 0; aIsFile && i < Signature.Length; i++)
                {
                    if (header[i] != Signature[i])
                        throw new EEncryptedDataException("eeFailed", "The data is not encrypted");
                }
                Buffer.BlockCopy(header, FHeaderSize - FNonce.Length, FNonce, 0, FNonce.Length);
            }
            FVIOs.Position = FHeaderSize;
        }

        public override TCCHVIOsCapabilities Capability => FVIOs.Capability;

        public override bool Changed => FIsChanged;

        /// <summary>XORs the bytes with the key stream from the plain position aPos.</summary>
        private void Transform(byte[] aBuffer, int aOffset, int aCount, long aPos)
        {
            var counter = new byte[16];
            var keyStream = new byte[16];
            Buffer.BlockCopy(FNonce, 0, counter, 0, FNonce.Length);
            long block = -1;
            for (int i = 0; i < aCount; i++, aPos++)
            {
                if (aPos / 16 != block)
                {
                    block = aPos / 16;
                    BitConverter.GetBytes(block).CopyTo(counter, 8);
                    FCipher.TransformBlock(counter, 0, 16, keyStream, 0);
                }
                aBuffer[aOffset + i] ^= keyStream[aPos % 16];
            }
        }

        public override int Read(byte[] Buffer, int Offset, int Count)
        {
            long pos = Position;
            int read = FVIOs.Read(Buffer, Offset, Count);
            Transform(Buffer, Offset, read, pos);
            return read;
        }

        public override int Write(byte[] Buffer, int Offset, int Count)
        {
            var data = new byte[Count];
            System.Buffer.BlockCopy(Buffer, Offset, data, 0, Count);
            Transform(data, 0, Count, Position);
            int written = FVIOs.Write(data, 0, Count);
            FIsChanged |= written > 0;
            return written;
        }

        public override long Seek(long Offset, SeekOrigin Origin)
        {
            long pos = Origin == SeekOrigin.Begin ? FHeaderSize + Offset
                : Origin == SeekOrigin.End ? FVIOs.Size + Offset
                : FVIOs.Position + Offset;
            return FVIOs.Seek(Math.Max(pos, FHeaderSize), SeekOrigin.Begin) - FHeaderSize;
        }

        protected override long GetSize() => Math.Max(0, FVIOs.Size - FHeaderSize);

        protected override void SetSize(long NewSize)
        {
            FIsChanged |= NewSize != GetSize();
            FVIOs.Size = NewSize + FHeaderSize;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && FVIOs != null)
            {
                if (FOwnsVIOs) ((IDisposable)FVIOs).Dispose();
                FVIOs = null;
            }
            base.Dispose(disposing);
        }
    }
}
