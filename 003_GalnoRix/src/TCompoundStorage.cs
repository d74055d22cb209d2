/*
 * Models a storage node in a compound tree that keeps two child lists, storages and streams, built
 * lazily from a serialized directory blob held in FChildData. Load reads that blob through the
 * entry's own VIOs, unwrapping compression and encryption. The blob holds a 32-bit length, then a
 * word count and records for storages, then a word count and records for streams, and each record
 * starts with a short-string name. List items first hold only a range view over their record and
 * become TCompoundStorage or TCompoundStream objects on first access through GetStorages or
 * GetStreams. With FindOnlyOne set, name lookups load just the matching record; Find and
 * FindEntryData use this to walk separator-delimited paths. SetChanged detaches the children from
 * the blob, and Save rebuilds it and writes it back in the same layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace GalnoRix
{
    #region TCompoundStorage
    /// <summary>
    /// This Class is a model class for Compound.
    /// </summary>
    public class TCompoundStorage : TCompoundEntry, ICompoundStorage
    {
        /// <summary>
        /// Child storage list; each item holds a range over its directory record (Data), the
        /// materialized child (Entry), or both. The parameterless constructor leaves both lists
        /// null.
        /// </summary>
        protected TCompoundEntryList FListOfStorage = null;
        protected TCompoundEntryList FListOfStream = null;

        /// <summary>
        /// In-memory copy of the directory blob; the range views created by Load point into it, so
        /// it is dropped only after SetChanged has made every child own its data.
        /// </summary>
        private TCCHMemoryStream FChildData = null;

        /// <summary>
        /// When true, name lookups load only the requested record instead of the whole directory;
        /// FindWithoutLoadingAll sets it for the span of one Find call.
        /// </summary>
        private bool FFindOnlyOne = false;

        /// <summary>
        /// Holds the storage-name segment that Find extracted most recently.
        /// </summary>
        private string FFindItem = string.Empty;
        public bool FindOnlyOne
        {
            get
            {
                return FFindOnlyOne;
            }
            set
            {
                FFindOnlyOne = value;
            }
        }

        //======================================================================
        // ChildAccessing
        //======================================================================

        
        public virtual void SetChildChanged(bool value)
        {
            // Only a switch to true outside loading is recorded, and it is passed up the parent
            // chain; passing false clears nothing here, and Load is where cesChildChanged is
            // removed.
            if (value && !this.Loading && !this.ChildChanged)
            {
                AddState(TCompoundEntryStates.cesChildChanged);
                if (FParentStorage != null)
                {
                    FParentStorage.ChildChanged = true;
                }
            }
        }

        public bool ChildChanged
        {
            get
            {
                return GetStates(TCompoundEntryStates.cesChildChanged);
            }
            set
            {
                SetChildChanged(value);
            }
        }

        public TCompoundEntryList ListOfStorage
        {
            get
            {
                return GetListOfStorage();
            }
        } 

        public virtual ushort GetStorageCount()
        {
            ushort Result = ListOfStorage.Count;
            return Result;
        }

        public ushort StorageCount
        {
            get
            {
                return GetStorageCount();
            }
        }

        public TCompoundStorage GetStorages(int Index)
        {
            TCompoundStorage Result = null;
            // Reading ListOfStorage may run a full Load, so the bounds check sees the loaded
            // count; an index of -1 or one past the end yields null, which Find, GetNext and
            // GetPrevious rely on.
            if ((Index >= 0) && (Index < ListOfStorage.Count))
            {
                // On first access the child is built from its range view and cached in Entry, so
                // later calls return the same object.
                if (FListOfStorage.Items[Index].Entry == null)
                {
                    FListOfStorage.Items[Index].Entry = new TCompoundStorage(FListOfStorage.Items[Index].Data, this);
                }
                Result = (TCompoundStorage)FListOfStorage.Items[Index].Entry;
            }
            return Result;
        }

        public TEntryExplodedData GetStorageDatas(int Index)
        {
            TEntryExplodedData Result = default(TEntryExplodedData);
            if ((Index >= 0) && (Index < ListOfStorage.Count))
            {

                TCompoundEntryListItem aListItem = FListOfStorage.Items[Index];
                // An item still holding only its range is decoded from that range; once
                // materialized, the child's own EntryDataPtr is decoded instead.
                if (aListItem.Entry == null)
                {
                    CompoundEntryData.ExplodeEntryData(aListItem.Data, ref Result);
                }
                else
                {
                    CompoundEntryData.ExplodeEntryData(aListItem.Entry.EntryDataPtr, ref Result);
                }
            }
            return Result;
        }

        public TCompoundEntryList GetListOfStorage()
        {
            // In find-only-one mode the list is returned as it stands, which may be only the
            // entries a partial Load added.
            if (FindOnlyOne )
            {
                
            }
            else
            {
                if (!Loaded)
                {
                    Load(false, false, "", false);
                }
            }
            
            return FListOfStorage;
        }

        // Load only the childs needed to add or remove.

        public int GetStorageIndexByName(string Index)
        {
            int Result;
            ushort i = 0;
            Result = -1;
            if (FindOnlyOne)
            {
                // Fast path: the name is already in the list, for example from an earlier partial
                // load.
                if (CompoundImplementation.FindEntry(ref FListOfStorage, Index, ref i, true))
                {
                    Result = i;
                    return Result;
                }
                // After a full load a miss is final, so -1 is returned without reading the blob
                // again.
                if (GetStates(TCompoundEntryStates.cesLoaded))
                {
                    Result = -1;
                    return Result;
                }

                // A partial Load searches the storage section for this name and returns the index
                // AddEntry gave the match, or -1 when nothing was added.
                Result = Load(false, true, Index, false);
            }
            else
            {
                // Reading the list triggers the full Load before FListOfStorage is searched.
                TCompoundEntryList aSL = GetListOfStorage();
                if (CompoundImplementation.FindEntry(ref FListOfStorage, Index, ref i))
                {
                    Result = i;
                }
            }
            return Result;
        }

        // List of Stream

        public TCompoundEntryList ListOfStream
        {
            get
            {
                // Same lazy-load rule as GetListOfStorage.
                if (FindOnlyOne )
                {
                    
                }
                else
                {
                    if (!Loaded)
                    {
                        Load(false, false, "", false);
                    }
                }

                TCompoundEntryList Result = FListOfStream;
                return Result;
            }
        } 

        public virtual ushort GetStreamCount()
        {
            ushort Result = ListOfStream.Count;
            return Result;
        }

        public ushort StreamCount
        {
            get
            {
                return GetStreamCount();
            }
        }

        public TCompoundStream GetStreams(int Index)
        {
            TCompoundStream Result = null;
            if ((Index >= 0) && (Index < ListOfStream.Count))
            {
                // Materializes the stream from its range view on first access and caches it, as
                // GetStorages does for storages.
                if (FListOfStream.Items[Index].Entry == null)
                {
                    FListOfStream.Items[Index].Entry =new TCompoundStream(FListOfStream.Items[Index].Data, this);                    
                }
                Result = (TCompoundStream)FListOfStream.Items[Index].Entry;
            }
            return Result;
        }

        public TEntryExplodedData GetStreamDatas(int Index)
        {
            TEntryExplodedData Result = default(TEntryExplodedData);
            if ((Index >= 0) && (Index < ListOfStream.Count))
            {
                TCompoundEntryListItem aListItem = FListOfStream.Items[Index];
                if (aListItem.Entry == null)
                {
                    CompoundEntryData.ExplodeEntryData(aListItem.Data, ref Result);
                }
                else
                {
                    CompoundEntryData.ExplodeEntryData(aListItem.Entry.EntryDataPtr, ref Result);
                }

            }
            return Result;
        }

        // Load only the childs needed to add or remove.

        public int GetStreamIndexByName(string Index)
        {
            int Result;
            ushort i = 0;
            Result = -1;
            if (FindOnlyOne)
            {
                if (CompoundImplementation.FindEntry(ref FListOfStream, Index, ref i, true))
                {
                    Result = i;
                    return Result;
                }
                if (GetStates(TCompoundEntryStates.cesLoaded))
                {
                    Result = -1;
                    return Result;
                }

                // With isStream true, the partial Load walks every storage record to reach the
                // stream section and then searches the streams for this name.
                Result = Load(false, true, Index,  true);
            }
            else
            {
                TCompoundEntryList aSL = ListOfStream;
                if (CompoundImplementation.FindEntry(ref FListOfStream, Index, ref i))
                {
                    Result = i;
                }
            }
            return Result;
        }

        #region State Handling procedures ---------------------------

        public override void SetChanged(bool value)
        {
            int i = 0;
            // Acts only on the first switch to Changed outside loading; repeats and false are
            // ignored.
            if ((value == true) && (Changed == false) && (Loading == false))
            {
                base.SetChanged(value);
                if (Clear())
                {
                    if (FParentStorage != null)
                    {
                        FParentStorage.ChildChanged = true;
                    }
                }
                // With no cached blob, no child range points into one, so there is nothing to
                // detach.
                if (FChildData == null)
                {
                    return;
                }
                // Every child is materialized and given ForceOwnsEntryData before FChildData is
                // dropped, because Load opened their ranges over that blob; a null FChildData
                // later makes Save rebuild it.
                try
                {
                    i = FListOfStorage.Count;
                    while (i > 0)
                    {
                        i--;
                        GetStorages(i).ForceOwnsEntryData();
                    }

                    i = FListOfStream.Count;
                    while (i > 0)
                    {
                        i--;
                        GetStreams(i).ForceOwnsEntryData();
                    }
                }
                finally
                {
                    FChildData = null;
                }
            }
        }

        #endregion ---------------------------------------------

        //######################################################################
        // Constructors and Destructor
        //######################################################################

        public TCompoundStorage(string aName, TCompoundStorage aParentStorage)
            : base(aName, aParentStorage)
        {
            // Both lists start empty here; Load fills them when the storage is first read.
            this.FListOfStorage = new TCompoundEntryList();
            this.FListOfStream = new TCompoundEntryList();
        }

        public TCompoundStorage()
        {
        }

        ~TCompoundStorage()
        {
            this.FListOfStorage = null;
            this.FListOfStream = null;
        }

        public TCompoundStorage(TCCHVIOs aParentdata, TCompoundStorage aParentStorage)
            : base(aParentdata, aParentStorage)
        {
            this.FListOfStorage = new TCompoundEntryList();
            this.FListOfStream = new TCompoundEntryList();
        }

        //######################################################################
        // Standard Procedures Overrides
        //######################################################################

        public override void Fold(int OverPos)
        {
            base.Fold(OverPos);

            TCompound aParent = ParentCompound;
            // Folding walks the children, so an unloaded storage reads its directory first.
            if (!this.Loaded)
            {
                Load(false, false, "", false);
            }

            // A loaded storage whose compound has a BlockManager is marked changed, and through
            // SetChanged this also detaches its children from FChildData.
            Changed = Changed || (Loaded && aParent != null && aParent.BlockManager != null);
            // An OverPos of int.MaxValue stops the recursion at this storage.
            if ((!this.Loaded && !this.Changed) || (OverPos == int.MaxValue))
            {
                return;
            }
            int i;
            TCompoundEntry E;
            //
            if (ListOfStorage.Count > 0)
            {
                if (FListOfStorage != null)
                {
                    // Each child is materialized by GetStorages or GetStreams and folded with the
                    // same OverPos.
                    for (i = 0; i < FListOfStorage.Count; i++)
                    {
                        E = GetStorages(i);
                        if (E != null)
                        {
                            E.Fold(OverPos);
                        }
                    }
                }
            }
            if (FListOfStream.Count > 0)
            {
                for (i = 0; i < FListOfStream.Count; i++)
                {
                    E = GetStreams(i);
                    if (E != null)
                    {
                        E.Fold(OverPos);
                    }
                }
            }
        }

        public override void Kill()
        {
            int i;
            TCompoundEntry E;
            base.Kill();
            try
            {
                if (this.FListOfStorage != null)
                {
                    if (this.FListOfStorage.Count > 0)
                    {
                        // Only materialized children are killed, last to first; items that hold
                        // just a range view are discarded with the lists in the finally block.
                        for (i = this.FListOfStorage.Count - 1; i >= 0; i--)
                        {
                            E = this.FListOfStorage.Items[i].Entry;
                            if (E != null)
                            {
                                E.Kill();
                            }
                        }
                    }
                }
                if (this.FListOfStream != null)
                {
                    if (this.FListOfStream.Count > 0)
                    {
                        for (i = this.FListOfStream.Count - 1; i >= 0; i--)
                        {
                            E = this.FListOfStream.Items[i].Entry;
                            if (E != null)
                            {
                                E.Kill();
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even if a child's Kill throws, leaving both lists empty and the blob
                // released.
                if (this.FListOfStorage != null)
                {
                    this.FListOfStorage.Items = new TCompoundEntryListItem[] { };
                    this.FListOfStorage.Count = 0;
                }
                if (this.FListOfStream != null)
                {
                    this.FListOfStream.Items = new TCompoundEntryListItem[] { };
                    this.FListOfStream.Count = 0;
                }
                this.FChildData = null;
            }
        }

        public void Load_ErrorIf(bool Cond)
        {
            if (Cond)
            {
                throw new ECompoundError("Error while Loading a CompoundStorage");
            }
        }

        /// <summary>
        /// Returns the index AddEntry gave the last record added, or -1 when nothing was added or
        /// the storage was already loaded or loading; WithChilds then extends the load to child
        /// storages.
        /// </summary>
        public override int Load(bool WithChilds, bool LoadOnlyTheOne, string aStreamName, bool isStream)
        {
            int Result;
            TCCHVIOs aStream;
            int aDataSize;
            ushort C;
            TCCHVIOs aRangeStream = null;
            string Id;
            int Pos;
            ushort NewIndex = 0;

            aStream = null;
            Result = -1;
            Loaded = false;
            LoadedOnlyOne = false;
            bool PerformRead = false;
            // The cesLoading test keeps a load already under way on this storage from being
            // re-entered.
            if (!GetStates(TCompoundEntryStates.cesLoaded) && !GetStates(TCompoundEntryStates.cesLoading))
            {
                try
                {
                    Loading = true;
                    try
                    {
                        // The blob is reread from the entry's VIOs when none is cached, and always
                        // for a read-only entry; otherwise the cached FChildData is parsed again.
                        if ((FChildData == null) || ReadOnly)
                        {
                            PerformRead = true;
                            aStream = GetVIOs(TCCHVIOsCapabilities.vioCanRead | TCCHVIOsCapabilities.vioCanSeek);
                            // Compression is wrapped first and encryption over it; Save wraps in
                            // the same order, so the two paths must stay matched.
                            if (IsCompressed)
                            {
                                aStream = new TCCHCompressedStream(aStream, TFileMode.fmOpenRead);
                            }
                            if (IsEncrypted)
                            {
                                aStream = new TCCHEncryptedVIOs(aStream, TFileMode.fmOpenRead, true, false);
                            }
                            aDataSize = aStream.ReadLongInt();
                            // The minimum of 4 is two zero word counts and the maximum is 16777216
                            // bytes (16 MiB); an empty storage saves 2 + 2 = 4 bytes and passes,
                            // while a length of 3 raises ECompoundError.
                            Load_ErrorIf((aDataSize < 4) || (aDataSize > 16777216));

                            // The old blob is disposed before it is replaced; the PerformRead
                            // branches below point existing items at ranges over the new blob.
                            FChildData?.Dispose();
                            FChildData = new TCCHMemoryStream(1);
                            FChildData.Capacity = aDataSize;

                            FChildData.CopyFrom(aStream, aDataSize);
                            aStream.Dispose();
                        }
                        FChildData.Position = 0;
                        C = FChildData.ReadWord();
                        bool flag = false;
                        long aChildDataPosition;
                        if (LoadOnlyTheOne)
                        {
                            if (PerformRead)
                            {

                            }
                            // Partial mode, storage section: records vary in length, so each one
                            // is skipped by the offset SizeOfEntryDataOffset gives from just after
                            // its name.
                            for (int i = 0; i < C; i++)
                            {
                                aChildDataPosition = FChildData.Position;
                              
                                Id = FChildData.ReadShortString();
                                // Names match without regard to case and must have equal length.
                                if ((Id.Length == aStreamName.Length) && (Id.ToLower().CompareTo(aStreamName.ToLower()) == 0))
                                {
                                    // The range runs from the record start to the end of the blob;
                                    // the record's own length comes from parsing it.
                                    aRangeStream = new TCCHRangeVIOs(FChildData, aChildDataPosition, FChildData.Size);
                                    Result = CompoundImplementation.AddEntry(ref FListOfStorage, aRangeStream);
                                    flag = true;
                                }
                                // A storage search stops at its match with the position left
                                // inside the record; flag then keeps the stream section from being
                                // read.
                                if ((!isStream && (flag != false)) == true)
                                {
                                    break;
                                }

                                // The seek is relative to the current position, just after the
                                // name.
                                FChildData.Seek(CompoundEntryData.SizeOfEntryDataOffset(FChildData, (int)aChildDataPosition), SeekOrigin.Current);
                            }
                        }
                        else
                        {
                            // Sizes the storage item array to the record count C.
                            Delphi.SetLength<TCompoundEntryListItem>(ref FListOfStorage.Items, C);
                            for (int i = 0; i < C; i++)
                            {
                                aChildDataPosition = FChildData.Position;

                                FChildData.Position = aChildDataPosition;
                                Id = FChildData.ReadShortString();
                                // Names already present, for example from a partial load or
                                // InsertEntry, are not added again; after a fresh read their Data
                                // is pointed at a range over the new FChildData.
                                if (!CompoundImplementation.FindEntry(ref FListOfStorage, Id, ref NewIndex, true))
                                {
                                    aRangeStream = new TCCHRangeVIOs(FChildData, aChildDataPosition, FChildData.Size);
                                    Result = CompoundImplementation.AddEntry(ref FListOfStorage, aRangeStream);
                                }
                                else
                                {
                                    if (PerformRead == true)
                                    {
                                        aRangeStream = new TCCHRangeVIOs(FChildData, aChildDataPosition, FChildData.Size);
                                        this.FListOfStorage.Items[NewIndex].Data = aRangeStream;
                                    }
                                }

                                FChildData.Seek(CompoundEntryData.SizeOfEntryDataOffset(FChildData, (int)aChildDataPosition), SeekOrigin.Current);
                            }
                        }

                        // Now it's the stream part ( same things ).
                        if (LoadOnlyTheOne)
                        {
                            // A stream search always scans the stream section; a storage search
                            // scans it only when no storage matched.
                            if (isStream)
                            {
                                flag = false;
                            }
                            if (!flag)
                            {
                                // A fresh read discards any stream items left from before.
                                if (PerformRead)
                                {
                                    this.FListOfStream.Items = new TCompoundEntryListItem[] { };
                                    this.FListOfStream.Count = 0;
                                }
                                // The position is at the stream count because the storage loop
                                // above walked every record.
                                C = FChildData.ReadWord();
                                for (int i = 0; i < C; i++)
                                {
                                    aChildDataPosition = FChildData.Position;

                                    Id = FChildData.ReadShortString();
                                    if ((aStreamName.Length == Id.Length) && (aStreamName.ToLower().CompareTo(Id.ToLower()) == 0))
                                    {
                                        aRangeStream = new TCCHRangeVIOs(FChildData, aChildDataPosition, FChildData.Size);
                                        Result = CompoundImplementation.AddEntry(ref FListOfStream, aRangeStream);
                                        break;
                                    }

                                    FChildData.Seek(CompoundEntryData.SizeOfEntryDataOffset(FChildData, (int)aChildDataPosition), SeekOrigin.Current);
                                }
                            }
                        }
                        else
                        {
                            // Full mode: the storage loop leaves the position after the last
                            // storage record, at the stream count.
                            C = FChildData.ReadWord();

                            Delphi.SetLength<TCompoundEntryListItem>(ref FListOfStream.Items, C);
                            for (int i = 0; i < C; i++)
                            {
                                aChildDataPosition = FChildData.Position;

                                FChildData.Position = aChildDataPosition;
                                Id = FChildData.ReadShortString();
                                if (!CompoundImplementation.FindEntry(ref FListOfStream, Id, ref NewIndex, true))
                                {
                                    aRangeStream = new TCCHRangeVIOs(FChildData, aChildDataPosition, FChildData.Size);
                                    Result = CompoundImplementation.AddEntry(ref FListOfStream, aRangeStream);
                                }
                                else
                                {
                                    if (PerformRead)
                                    {
                                        aRangeStream = new TCCHRangeVIOs(FChildData, aChildDataPosition, FChildData.Size);
                                        this.FListOfStream.Items[NewIndex].Data = aRangeStream;
                                    }
                                }
                                FChildData.Seek(CompoundEntryData.SizeOfEntryDataOffset(FChildData, (int)aChildDataPosition), SeekOrigin.Current);
                            }
                        }
                    }
                    finally
                    {
                        aStream = null;
                    }
                    // The lists now mirror the blob, so both changed states are cleared.
                    if (!LoadOnlyTheOne)
                    {
                        this.AddState(TCompoundEntryStates.cesLoaded);
                        this.RemoveStates(new TCompoundEntryStates[] { TCompoundEntryStates.cesChanged, TCompoundEntryStates.cesChildChanged });
                    }
                    else
                    {
                        this.AddState(TCompoundEntryStates.cesLoadedOnlyOne);
                        this.RemoveStates(new TCompoundEntryStates[] { TCompoundEntryStates.cesChanged, TCompoundEntryStates.cesChildChanged });
                    }
                }
                finally
                {
                    this.Loading = false;
                    // Runs even when parsing throws: a full load is still marked Loaded and a
                    // partial one cesLoadedOnlyOne.
                    if (!LoadOnlyTheOne)
                    {
                        Loaded = true;
                    }
                    else
                    {
                        this.AddState(TCompoundEntryStates.cesLoadedOnlyOne);
                    }
                }
            }

            // The first pass loads each child storage's own directory and the second recurses with
            // WithChilds; child streams are not loaded.
            if (WithChilds == true)
            {
                for (C = 0; C < this.FListOfStorage.Count; C++)
                {
                    GetStorages(C).Load(false, false, "", false);
                }
                for (C = 0; C < this.FListOfStorage.Count; C++)
                {
                    GetStorages(C).Load(true, false, "", false);
                }
            }
            return Result;
        }

        public void Save_ErrorIf(bool Cond)
        {
            if (Cond)
            {
                throw new ECompoundError("Error while Saving a CompoundStorage");
            }
        }

        public override void Save(bool OnlyChilds)
        {
            Saving = true;
            TCCHVIOs aStream;
            int aDataSize = 0;
            int i;
            bool MustFreeOriginalChildData;
            // Keeps whichever of Frozen, ReadOnly and Changed are set.
            TCompoundEntryStates[] TheStates = FStates.Intersect<TCompoundEntryStates>(new List<TCompoundEntryStates>() { TCompoundEntryStates.cesFrozen, TCompoundEntryStates.cesReadOnly, TCompoundEntryStates.cesChanged }).ToArray();
            // The blob is rebuilt when none is cached or when Changed is the only one of those
            // three states; Changed together with Frozen gives two states, so an existing
            // FChildData is written out unchanged.
            MustFreeOriginalChildData = ((FChildData == null) || ((TheStates.Length == 1) && (TheStates[0] == TCompoundEntryStates.cesChanged)));
            try
            {
                if (this.Changed || this.ChildChanged)
                {
               
                    // Child storages first save their own children (OnlyChilds true), then
                    // themselves in the next loop; Items[i].Entry is read directly, so every
                    // storage item must already be materialized.
                    for (i = 0; i < FListOfStorage.Count; i++)
                    {
                        if (this.ChildChanged)
                        {
                            FListOfStorage.Items[i].Entry.Save(true);
                        }
                    }

                    // Two bytes for the storage count word.
                    aDataSize += 2;

                    for (i = 0; i < FListOfStorage.Count; i++)
                    {
                        if (this.ChildChanged)
                        {
                            FListOfStorage.Items[i].Entry.Save(false);
                        }
                        // Every child's size is added whether or not ChildChanged is set, giving
                        // the size of the storage section.
                        aDataSize += FListOfStorage.Items[i].Entry.GetEntryDataSize();
                    }
                }

                if ((this.Changed == true) && (OnlyChilds == false))
                {
                    if (MustFreeOriginalChildData)
                    {
                        // Adds the stream count word and every stream record. For example, one
                        // 30-byte storage record and no streams give 2 + 30 + 2 = 34.
                        aDataSize += 2;
                        i = FListOfStream.Count;
                        while (i > 0)
                        {
                            i--;
                            aDataSize += FListOfStream.Items[i].Entry.GetEntryDataSize();
                        }

                        FChildData = null;
                        FChildData = new TCCHMemoryStream(1);
                        FChildData.Size = aDataSize;
                        FChildData.Position = 0;

                        // Written in the order Load parses: storage count, storage records, stream
                        // count, stream records.
                        FChildData.WriteWord(FListOfStorage.Count);
                        for (i = 0; i < FListOfStorage.Count; i++)
                        {
                            FListOfStorage.Items[i].Entry.SaveToParent(FChildData);
                        }

                        FChildData.WriteWord(FListOfStream.Count);
                        for (i = 0; i < FListOfStream.Count; i++)
                        {
                            FListOfStream.Items[i].Entry.SaveToParent(FChildData);
                        }
                    }

                    // The entry's own VIOs is opened with every capability so the blob can be
                    // rewritten.
                    aStream = GetVIOs(TCCHVIOsCapabilities.vioAllCapabilities);
                    Save_ErrorIf(aStream == null);
                    try
                    {
                        if (IsCompressed)
                        {
                            aStream = new TCCHCompressedStream(aStream, TFileMode.fmOpenWrite);
                            Save_ErrorIf(aStream == null);
                        }

                        if (IsEncrypted)
                        {
                            aStream = new TCCHEncryptedVIOs(aStream, TFileMode.fmOpenWrite, true, false);
                            Save_ErrorIf(aStream == null);
                        }

                        // Load reads this 32-bit prefix into aDataSize; in the 34-byte example, 34
                        // is written, followed by the 34 blob bytes.
                        aStream.WriteLongInt((int)FChildData.Size);
                        aStream.CopyFrom(FChildData, 0);

                    }
                    finally
                    {
                        if (aStream != null)
                        {
                            ((TCCHVIOs)aStream).Dispose();
                        }
                        aStream = null;
                    }
                }
            }
            finally
            {
                Saving = false;
            }

            // The base save runs only after Saving has been cleared.
            base.Save(OnlyChilds);
        }

        //----------------------------------------------------------------------
        // Copy Procedure of the COMPOUND component
        //----------------------------------------------------------------------

        public override ICompoundEntry Copy(ICompoundEntry aCompoundEntry)
        {
            // Each child storage and stream is copied into the entry that base.Copy returned,
            // recursing through the subtree; reading the lists loads this storage first.
            ICompoundEntry Result = base.Copy(aCompoundEntry);
            if (Result != null)
            {
                ushort i;
                for (i = 0; i < this.ListOfStorage.Count; i++)
                {
                    this.GetStorages(i).Copy(Result);
                }
                for (i = 0; i < this.ListOfStream.Count; i++)
                {
                    this.GetStreams(i).Copy(Result);
                }
            }
            return Result;
        }

        public override bool IsCompoundStorage()
        {
            bool Result = true;
            return Result;
        }

        public override bool IsCompoundStream()
        {
            bool Result = false;
            return Result;
        }

        public override bool Remove()
        {
            // Read-only or frozen storages are never removed.
            bool Result = ((this.ReadOnly == false) && (this.Frozen == false));
            if (Result == true)
            {
                if (HaveChild())
                {
                    // Index 0 is taken each time, so these loops end only when the removals empty
                    // the lists or one returns false; a false result also skips base.Remove.
                    while ((Result == true) && (FListOfStorage.Count > 0))
                    {
                        Result = GetStorages(0).Remove();
                    }
                    while ((Result == true) && (FListOfStream.Count > 0))
                    {
                        Result = GetStreams(0).Remove();
                    }

                }
            }

            Result = Result && base.Remove();
            return Result;
        }
        #region Entry insertion and removal
        public void InsertEntry(TCompoundEntry anEntry)
        {
            if (anEntry != null)
            {
                TCompoundEntryList aCEntryList = null;
                // Reading the list first loads the directory, so the entry joins the full list; an
                // entry of neither kind is ignored and leaves Changed untouched.
                if (anEntry.IsCompoundStorage())
                {
                    aCEntryList = ListOfStorage;
                    CompoundImplementation.AddEntry(ref FListOfStorage, anEntry);
                    Changed = true;
                }
                else if (anEntry.IsCompoundStream())
                {
                    aCEntryList = ListOfStream;
                    CompoundImplementation.AddEntry(ref FListOfStream, anEntry);
                    Changed = true;
                }
            }
        }

        public void RemoveEntry(TCompoundEntry anEntry)
        {
            if (anEntry != null)
            {
                TCompoundEntryList aCEntryList = null;
                // Mirrors InsertEntry: the list is loaded first, the entry is deleted from the
                // list that matches its kind, and Changed is set.
                if (anEntry.IsCompoundStorage())
                {
                    aCEntryList = ListOfStorage;
                    CompoundImplementation.DeleteEntry(ref FListOfStorage, anEntry);
                    Changed = true;
                }
                else if (anEntry.IsCompoundStream())
                {
                    aCEntryList = ListOfStream;
                    CompoundImplementation.DeleteEntry(ref FListOfStream, anEntry);
                    Changed = true;
                }
            }
        }
        #endregion Entry insertion and removal


        public virtual ICompoundEntry FindWithoutLoadingAll(string Id, bool CreateIt)
        {
            // Clears LoadedOnlyOne and turns find-only-one mode on for this call; Find passes the
            // same mode down by recursing through FindWithoutLoadingAll.
            LoadedOnlyOne = false;
            FindOnlyOne = true;
            ICompoundEntry Result = Find(Id, CreateIt);
            FindOnlyOne = false;
            return Result;
        }

        public virtual ICompoundEntry Find(string Id, bool CreateIt)
        {
            ICompoundEntry Result = null;
            if (Id == "")
            {
                return Result;
            }
            int Index = 0;
            int SNPos;
            ICompoundStorage SN;
            ArrayList CompStorageSep = new ArrayList(Compound.StorageSeparatorCharSet);

            // A leading separator is skipped; the remainder that Find hands to a child storage
            // begins with one.
            if (CompStorageSep.Contains(Id[0]))
            {
                Index = 1;
            }
            if (Id.Length < Index)
            {
                return Result;
            }
            SNPos = Index - 1;
            // SNPos moves to the next separator or to the end. Taking '/' as a separator for
            // example, "/a/b" gives Index 1 and SNPos 2, so the segment is "a" and the child
            // receives "/b", whose only segment "b" is then looked up as a stream.
            do
            {
                SNPos = SNPos + 1;
            } while ((SNPos < Id.Length) && !CompStorageSep.Contains(Id[SNPos]));
            if (SNPos < Id.Length)
            {
                FFindItem = Id.Substring(Index, SNPos - Index);
                // GetStorages(-1) returns null, so a missing name stops the walk here unless
                // CreateIt makes a new storage.
                SN = GetStorages(GetStorageIndexByName(FFindItem));
                if ((SN == null) & CreateIt)
                {
                    SN = NewStorage(Id.Substring(Index, SNPos - Index));
                }
                // When the separator is the last character, as in "a/", the storage itself is
                // returned instead of recursing.
                if ((SN != null) && (SNPos < (Id.Length - 1)))
                {
                    if (!FindOnlyOne)
                    {
                        Result = SN.Find(Id.Substring(SNPos), CreateIt);
                    }
                    else
                    {
                        Result = SN.FindWithoutLoadingAll(Id.Substring(SNPos), CreateIt);
                    }
                }
                else
                {
                    Result = SN;
                }
            }
            else
            {
                // With no separator left, the remainder names a stream.
                Result = GetStreams(GetStreamIndexByName(Id.Substring(Index)));
                if ((Result == null) & CreateIt)
                {
                    Result = NewStream(Id.Substring(Index));
                }
            }
            return Result;
        }

        public virtual TEntryExplodedData FindEntryData(string Id)
        {
            TEntryExplodedData Result = default(TEntryExplodedData);
            if (Id == "")
            {
                return Result;
            }
            int Index = 0;
            int SNPos;
            ICompoundStorage SN;
            int FindIndex;
            ArrayList CompStorageSep = new ArrayList(Compound.StorageSeparatorCharSet);

            if (CompStorageSep.Contains(Id[0]))
            {
                Index = 1;
            }
            // Unlike Find, an Id that is only a separator returns default here.
            if (Id.Length <= Index)
            {
                return Result;
            }
            // The scan starts one past Index, so every segment has at least one character.
            SNPos = Index;
            do
            {
                SNPos = SNPos + 1;
            } while ((SNPos < Id.Length) && !CompStorageSep.Contains(Id[SNPos]));
            if (SNPos < Id.Length)
            {
                FindIndex = GetStorageIndexByName(Id.Substring(Index, SNPos - Index));
                if (FindIndex < 0)
                {
                    return Result;
                }
                // Intermediate storages are materialized so the search can recurse, but the final
                // storage is decoded without creating an object.
                if (SNPos < Id.Length - 1)
                {
                    SN = GetStorages(FindIndex);
                    if (SN != null)
                    {
                        Result = SN.FindEntryData(Id.Substring(SNPos));
                    }
                }
                else
                {
                    Result = GetStorageDatas(FindIndex);
                }
            }
            else
            {
                // A missing stream yields index -1, and GetStreamDatas returns default for it.
                Result = GetStreamDatas(GetStreamIndexByName(Id.Substring(Index)));
            }
            return Result;
        }

        public virtual bool GetStorageData(ushort Index, ref TEntryExplodedData aData)
        {
            // A ushort index cannot be negative; out of range returns false and leaves aData
            // untouched, and reading the list may trigger a full Load.
            bool Result = Index < ListOfStorage.Count;
            if (Result)
            {
                TCompoundEntryListItem aListItem = FListOfStorage.Items[Index];
                if (aListItem.Entry == null)
                {
                    CompoundEntryData.ExplodeEntryData(aListItem.Data, ref aData);
                }
                else
                {
                    CompoundEntryData.ExplodeEntryData(aListItem.Entry.EntryDataPtr, ref aData);
                }
            }
            return Result;
        }

        public virtual bool GetStorage(ushort Index, ref ICompoundStorage aStorage)
        {
            bool Result = Index < ListOfStorage.Count;
            if (Result)
            {
                // Same bounds rule as GetStorageData, but the child is materialized.
                aStorage = GetStorages(Index);
            }
            return Result;
        }

        public virtual bool GetStreamData(ushort Index, ref TEntryExplodedData aData)
        {
            bool Result = Index < ListOfStream.Count;
            if (Result)
            {
                TCompoundEntryListItem aListItem = FListOfStream.Items[Index];
                if (aListItem.Entry == null)
                {
                    CompoundEntryData.ExplodeEntryData(aListItem.Data, ref aData);
                }
                else
                {
                    CompoundEntryData.ExplodeEntryData(aListItem.Entry.EntryDataPtr, ref aData);
                }
            }
            return Result;
        }

        public virtual bool GetStream(ushort Index, ref ICompoundStream aStream)
        {
            bool Result = Index < ListOfStream.Count;
            if (Result)
            {
                aStream = GetStreams(Index);
            }
            return Result;
        }

        public virtual ICompoundStorage GetFirstStorage()
        {
            // Returns null when there are no child storages.
            ICompoundStorage Result = GetStorages(0);
            return Result;
        }

        public virtual ICompoundStream GetFirstStream()
        {
            ICompoundStream Result = GetStreams(0);
            return Result;
        }

        public virtual ICompoundEntry GetNext(ICompoundEntry PreviousCompoundEntry)
        {
            ICompoundEntry Result;
            int Index = 0;
            Result = null;
            if (PreviousCompoundEntry != null)
            {
                if (PreviousCompoundEntry.IsCompoundStorage())
                {
                    // The neighbour is found by looking up the given entry's name in this storage;
                    // at either end GetStorages or GetStreams returns null. For example,
                    // GetPrevious on the first storage asks for index -1 and gets null.
                    Index = GetStorageIndexByName(PreviousCompoundEntry.GetName());
                    if (!(Index < 0))
                    {
                        Result = GetStorages(Index + 1);
                    }
                }
                else if ((PreviousCompoundEntry.IsCompoundStream()))
                {
                    Index = GetStreamIndexByName(PreviousCompoundEntry.GetName());
                    if (!(Index < 0))
                    {
                        Result = GetStreams(Index + 1);
                    }
                }
            }
            return Result;
        }

        public virtual ICompoundEntry GetPrevious(ICompoundEntry NextCompoundEntry)
        {
            ICompoundEntry Result;
            int Index = 0;
            Result = null;
            if (NextCompoundEntry != null)
            {
                if (NextCompoundEntry.IsCompoundStorage())
                {
                    // Mirror of GetNext, stepping to Index - 1.
                    Index = GetStorageIndexByName(NextCompoundEntry.GetName());
                    if (!(Index < 0))
                    {
                        Result = GetStorages(Index - 1);
                    }
                }
                else if ((NextCompoundEntry.IsCompoundStream()))
                {
                    Index = GetStreamIndexByName(NextCompoundEntry.GetName());
                    if (!(Index < 0))
                    {
                        Result = GetStreams(Index - 1);
                    }
                }
            }
            return Result;
        }

        public virtual bool HaveChild()
        {
            // Reading both lists may trigger a full Load.
            bool Result = (ListOfStorage.Count > 0) || (ListOfStream.Count > 0);
            return Result;
        }

        public virtual ICompoundStorage NewStorage(string aName)
        {
            // Find calls these when CreateIt is set and no child has the name.
            ICompoundStorage Result = new TCompoundStorage(aName, this);
            return Result;
        }

        public virtual ICompoundStream NewStream(string aName)
        {
            ICompoundStream Result = new TCompoundStream(aName, this);
            return Result;
        }
    }
    #endregion TCompoundStorage
}
