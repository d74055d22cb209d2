using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace GalnoRix
{
    /// <summary>
    /// The 64-byte header at the start of a compound file (TPersistentData).
    /// </summary>
    public class TCompoundHeader
    {
        public TPersistentData Data;

        public TCompoundFlags Flags
        {
            get { return Data.Flags; }
            set { Data.Flags = value; }
        }

        /// <summary>Where the root entry starts; below Size when nothing was saved yet.</summary>
        public int RootStartPos
        {
            get { return Data.RootStartPos; }
            set { Data.RootStartPos = value; }
        }

        /// <summary>The size of the header in the file.</summary>
        public int Size => Marshal.SizeOf(typeof(TPersistentData));
    }

    /// <summary>
    /// A compound file: storages and streams kept in one host file. The file holds the 64-byte
    /// header, the entries' blocks, then the root entry and a 4-byte position of the root.
    /// Storages and streams are found by paths such as "a\b\c" (storages a and b, stream c).
    /// </summary>
    public class TCompound : IDisposable
    {
        private readonly string FFileName;
        private readonly HashSet<TCCHVIOs> FReSizingVIOs = new HashSet<TCCHVIOs>();
        private TRootStorage FRoot;

        /// <summary>Creates (fmCreate) or opens the compound file at aFileName.</summary>
        public TCompound(string aFileName, TFileMode aMode)
        {
            FFileName = aFileName;
            __ReadOnly = aMode != TFileMode.fmCreate && ((int)aMode & (int)TFileMode.fmOpenWrite) == 0;
            Open(aMode);
        }

        public TCCHVIOs HostVIOs { get; private set; }
        public TBlockManager BlockManager { get; private set; }
        public TCompoundHeader Header { get; private set; }
        public TRootStorage Root => FRoot;
        public bool Changed { get; set; }
        public bool Frozen { get; set; }
        public bool __ReadOnly { get; }

        /// <summary>The host's size without the trailing root position.</summary>
        public int Size => (int)HostVIOs.Size - sizeof(uint);

        /// <summary>
        /// The end of the data in use: free blocks at the end of the host are dropped from the
        /// block manager, so the root is written right after the last used block.
        /// </summary>
        public long UsedSize
        {
            get
            {
                long size = HostVIOs.Size;
                var free = new TCCHSegmentStack();
                free.PushUpToSize(BlockManager, long.MaxValue);
                bool trimmed;
                do
                {
                    trimmed = false;
                    for (int i = 0; i < free.Count; i++)
                    {
                        var seg = free[i];
                        if (!TCCHSegmentStack.IsNullSegment(seg) && seg.Stop >= size && seg.Start < size)
                        {
                            size = Math.Max(seg.Start, Header.Size);
                            trimmed = true;
                        }
                    }
                } while (trimmed);
                for (int i = 0; i < free.Count; i++)
                {
                    var seg = free[i];
                    if (!TCCHSegmentStack.IsNullSegment(seg) && seg.Start < size)
                        BlockManager.ReleaseBlock(TCCHSegmentStack.MakeSegment(seg.Start, (uint)Math.Min(seg.Stop, size)));
                }
                free.Dispose();
                return size;
            }
        }

        /// <summary>True when another process holds the file open for writing.</summary>
        public bool LockedInWrite
        {
            get
            {
                if (!__ReadOnly) return false;
                try
                {
                    using (new FileStream(FFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite)) { }
                    return false;
                }
                catch (IOException)
                {
                    return true;
                }
            }
        }

        private void Open(TFileMode aMode)
        {
            try
            {
                OpenHost(aMode);
            }
            catch
            {
                ((IDisposable)HostVIOs)?.Dispose();
                HostVIOs = null;
                throw;
            }
        }

        private void OpenHost(TFileMode aMode)
        {
            Header = new TCompoundHeader();
            if (aMode == TFileMode.fmCreate)
            {
                HostVIOs = new TCCHFileStream(FFileName, TFileMode.fmCreate);
                Header.Data = NewPersistentData();
                WriteHeader();
            }
            else
            {
                if (!File.Exists(TCCHVIOs.ExpandShellPath(FFileName)))
                    throw new ECompoundError("Compound file not found: " + FFileName);
                HostVIOs = new TCCHFileStream(FFileName, __ReadOnly ? TFileMode.fmOpenRead : TFileMode.fmOpenReadWrite | TFileMode.fmShareDenyWrite);
                if (HostVIOs.Size < Header.Size)
                    throw new ECompoundError("Not a compound file: " + FFileName);
                HostVIOs.Position = 0;
                Header.Data = MarshalHelper.Read<TPersistentData>(HostVIOs);
                var expected = NewPersistentData();
                for (int i = 0; i < expected.Signature.Length; i++)
                {
                    if (Header.Data.Signature[i] != expected.Signature[i])
                        throw new ECompoundError("Not a compound file: " + FFileName);
                }
            }
            BlockManager = new TBlockManager(this);
            FRoot = new TRootStorage(this, RootSaved);
            if (Header.RootStartPos >= Header.Size)
            {
                // The root keeps the free blocks while the file is closed; they go back to the
                // block manager, with the area of the old root, which the next save rewrites.
                TCCHSegmentStack free = FRoot.ListOfBlock;
                if (free != null)
                {
                    BlockManager.ReleaseBlock(free);
                    free.Dispose();
                }
                if (!__ReadOnly)
                    BlockManager.ReleaseBlock(Header.RootStartPos, (int)HostVIOs.Size - Header.RootStartPos);
            }
            Changed = false;
        }

        private static TPersistentData NewPersistentData()
        {
            var data = new TPersistentData
            {
                Signature = new byte[16],
                Version = new byte[8],
                Reserved = new byte[20]
            };
            Array.Copy(Compound.DefaultCompoundSignature, data.Signature, Math.Min(16, Compound.DefaultCompoundSignature.Length));
            Array.Copy(Compound.DefaultCompoundVersion, data.Version, Math.Min(8, Compound.DefaultCompoundVersion.Length));
            return data;
        }

        private void WriteHeader()
        {
            Header.Data.Length = Header.Size;
            HostVIOs.Position = 0;
            MarshalHelper.Write(HostVIOs, Header.Data);
        }

        private void RootSaved(uint aPosition)
        {
            Header.RootStartPos = (int)aPosition;
            WriteHeader();
            (HostVIOs as TCCHFileStream)?.FlushBuffer();
        }

        public void SetReSizingVIOs(TCCHVIOs aVIOs, bool aReSizing)
        {
            if (aReSizing) FReSizingVIOs.Add(aVIOs);
            else FReSizingVIOs.Remove(aVIOs);
        }

        /// <summary>The entry at aPath, or null.</summary>
        public ICompoundEntry this[string aPath] => FRoot.Find(aPath, false);

        /// <summary>The entry at aPath, or null; setting null removes it.</summary>
        public TCompoundIndexer<ICompoundEntry> Entries => new TCompoundIndexer<ICompoundEntry>(
            p => FRoot.Find(p, false),
            (p, v) =>
            {
                FRoot.Find(p, false)?.Remove();
                string name = p.TrimEnd(Compound.DefaultStorageSeparator);
                if (v != null) v.Copy(ParentStorage(p))?.Rename(name.Substring(name.LastIndexOf(Compound.DefaultStorageSeparator) + 1));
            });

        /// <summary>The entry at aPath, created with its storages when missing.</summary>
        public TCompoundIndexer<ICompoundEntry> AutoEntries => new TCompoundIndexer<ICompoundEntry>(p => FRoot.Find(p, true), null);

        /// <summary>The entry at aPath, loading only the storages on the way.</summary>
        public TCompoundIndexer<ICompoundEntry> EntriesOneShot => new TCompoundIndexer<ICompoundEntry>(p => FRoot.FindWithoutLoadingAll(p, false), null);

        /// <summary>The stream at aPath opened, or null; setting writes the VIOs into it.</summary>
        public TCompoundIndexer<TCCHVIOs> Vios => new TCompoundIndexer<TCCHVIOs>(p => OpenStream(FRoot.Find(p, false)), SetVIOs);

        /// <summary>The stream at aPath opened for reading, loading only the storages on the way.</summary>
        public TCompoundIndexer<TCCHVIOs> VIOsOneShot => new TCompoundIndexer<TCCHVIOs>(p => OpenStream(FRoot.FindWithoutLoadingAll(p, false)), null);

        private TCCHVIOs OpenStream(ICompoundEntry aEntry)
        {
            return (aEntry as ICompoundStream)?.Open(__ReadOnly ? TFileMode.fmOpenRead : TFileMode.fmOpenReadWrite);
        }

        private ICompoundEntry ParentStorage(string aPath)
        {
            int sep = aPath.TrimEnd(Compound.DefaultStorageSeparator).LastIndexOf(Compound.DefaultStorageSeparator);
            return sep <= 0 ? FRoot : FRoot.Find(aPath.Substring(0, sep + 1), true);
        }

        /// <summary>Writes the whole content of aVIOs into the stream at aPath, created if missing.</summary>
        public void SetVIOs(string aPath, TCCHVIOs aVIOs)
        {
            var stream = FRoot.Find(aPath, true) as ICompoundStream;
            if (stream == null)
                throw new ECompoundError("No stream at " + aPath);
            TCCHVIOs target = stream.Open(TFileMode.fmCreate);
            try
            {
                if (aVIOs != null && aVIOs.Size > 0)
                    target.CopyFrom(aVIOs, 0);
            }
            finally
            {
                ((IDisposable)target).Dispose();
            }
        }

        /// <summary>Marks the stream at aPath compressed, then writes aVIOs into it.</summary>
        public void setCompressedVIOs(string aPath, TCCHVIOs aVIOs)
        {
            FRoot.Find(aPath, true).SetIsCompressed(true);
            SetVIOs(aPath, aVIOs);
        }

        /// <summary>Marks the stream at aPath encrypted, then writes aVIOs into it.</summary>
        public void SetEncryptedVIOs(string aPath, TCCHVIOs aVIOs)
        {
            FRoot.Find(aPath, true).SetIsEncrypted(true);
            SetVIOs(aPath, aVIOs);
        }

        /// <summary>Writes the changed entries and the root into the host.</summary>
        public void Save()
        {
            if (__ReadOnly || FRoot == null) return;
            if (Changed || FRoot.Changed)
            {
                FRoot.Changed = true;
                FRoot.Save(false);
                Changed = false;
            }
        }

        /// <summary>
        /// Moves the blocks found after the first free block into free space, then saves, so
        /// the host ends after the last used block.
        /// </summary>
        public void Pack()
        {
            if (__ReadOnly) throw new ECompoundError("Can't Pack a ReadOnly Compound");
            if (BlockManager.Count > 0)
            {
                uint firstFree = BlockManager[BlockManager.Count - 1].Start;
                FRoot.Fold((int)firstFree);
            }
            Changed = true;
            Save();
        }

        public void Dispose()
        {
            if (HostVIOs == null) return;
            try
            {
                Save();
            }
            finally
            {
                FRoot?.Kill();
                FRoot = null;
                ((IDisposable)HostVIOs).Dispose();
                HostVIOs = null;
            }
        }
    }

    /// <summary>A path-indexed property of a compound.</summary>
    public class TCompoundIndexer<T>
    {
        private readonly Func<string, T> FGet;
        private readonly Action<string, T> FSet;

        public TCompoundIndexer(Func<string, T> aGet, Action<string, T> aSet)
        {
            FGet = aGet;
            FSet = aSet;
        }

        public T this[string aPath]
        {
            get { return FGet(aPath); }
            set
            {
                if (FSet == null) throw new NotSupportedException();
                FSet(aPath, value);
            }
        }
    }
}
