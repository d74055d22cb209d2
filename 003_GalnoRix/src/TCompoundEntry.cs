/*
 * Represents one entry of a compound store. The entry keeps its metadata (name, attribute word,
 * header, cache, qualifier, internal info, dates and block list) as an encoded record in a
 * TCCHVIOs buffer, and keeps its own flags in a small array of TCompoundEntryStates. Getters read
 * single fields from that record through CompoundEntryData helpers. Most setters decode the whole
 * record, change one field together with its ceaHave* flag, and write it back through
 * SetEntryData, which can swap in a new buffer. Attribute bits are instead patched in place at the
 * offset the helpers report. Changes are refused while ReadOnly or Frozen, are passed up to the
 * parent storage, and are cleared again by Save and SaveToParent.
 */
using MelrilixNative;
using System;
using System.Linq;

namespace GalnoRix
{
    public class TCompoundEntry : TCompoundEntryImplementation, ICompoundEntry
    {
        /// <summary>
        /// Flag set stored as an array without duplicates. It starts empty so lookups work before
        /// Init runs. Kill sets it to null.
        /// </summary>
        protected TCompoundEntryStates[] FStates = new TCompoundEntryStates[0];
        /// <summary>
        /// Storage that currently holds this entry, or null when the entry is detached. Many
        /// setters mark it Changed.
        /// </summary>
        protected TCompoundStorage FParentStorage = null;
        /// <summary>
        /// Encoded metadata record of the entry. When cesOwnsEntryData is set, the record was
        /// created or taken over by this entry rather than merely borrowed.
        /// </summary>
        public TCCHVIOs FEntryData = null;

        /// <summary>
        /// Linear search over FStates. It backs every state-flag property below.
        /// </summary>
        protected bool GetStates(TCompoundEntryStates state)
        {
            return FStates.Contains(state);
        }

        /// <summary>
        /// Turns a boolean property assignment into an add or a remove of one flag.
        /// </summary>
        protected void SetStates(TCompoundEntryStates state, bool includeState)
        {
            if (includeState)
            {
                AddState(state);
            }
            else
            {
                RemoveState(state);
            }
        }

        protected void AddState(TCompoundEntryStates state)
        {
            AddState(state, ref FStates);
        }

        /// <summary>
        /// The array is replaced by a new one that is written back through the ref parameter. The
        /// ContainsState check skips that allocation when the flag is already present, so a
        /// duplicate add leaves the reference unchanged.
        /// </summary>
        protected static void AddState(TCompoundEntryStates state, ref TCompoundEntryStates[] set)
        {
            if (!ContainsState(set, state))
            {             
                set = set.Union(new TCompoundEntryStates[] { state }).ToArray();
            }
        }

        protected static bool ContainsState(TCompoundEntryStates[] set, TCompoundEntryStates state)
        {
            return set.Contains(state);
        }

        protected void RemoveState(TCompoundEntryStates state)
        {
            RemoveState(state, ref FStates);
        }

        /// <summary>
        /// Wraps the single flag in an array so that single and bulk removal share the Except path.
        /// </summary>
        protected static void RemoveState(TCompoundEntryStates state, ref TCompoundEntryStates[] set)
        {
            RemoveStates(new TCompoundEntryStates[] { state }, ref set);
        }

        protected void RemoveStates(TCompoundEntryStates[] set)
        {
            RemoveStates(set, ref FStates);
        }

        /// <summary>
        /// Except drops every state listed in set1 and replaces set2 with a new array. Example:
        /// set2 {Loaded, Changed, Frozen} minus set1 {Changed} gives {Loaded, Frozen}. Removing a
        /// flag that is absent still allocates a new array.
        /// </summary>
        protected static void RemoveStates(TCompoundEntryStates[] set1, ref TCompoundEntryStates[] set2)
        {
            set2 = set2.Except(set1).ToArray();
        }

        /// <summary>
        /// Sets or clears one bit of the attribute word stored in the record. Both the word and its
        /// byte offset come from GetEntryDataAttributesPtr; a record without that field raises
        /// ECompoundError. Example: word 0x0005, attribute 0x0004, value false gives 0x0001.
        /// </summary>
        protected void SetAttributes(TEntryAttributes attribute, bool value)
        {
            TEntryAttributes tmpAttributes = 0;
            int tmpAttributesPos = 0;

            if (!CompoundEntryData.GetEntryDataAttributesPtr(FEntryData, ref tmpAttributes, ref tmpAttributesPos))
            {
                throw new ECompoundError("Error while setting a CompoundEntry's Attributes");
            }

            if (value != ((tmpAttributes & attribute) == attribute))
            {
                // Setting Changed before touching the word means a ReadOnly or Frozen entry throws
                // here, before any byte is written.
                Changed = true;

                if (!CompoundEntryData.GetEntryDataAttributesPtr(FEntryData, ref tmpAttributes, ref tmpAttributesPos))
                {
                    throw new ECompoundError("Error while setting a CompoundEntry's Attributes");
                }

                if (value)
                {
                    tmpAttributes |= attribute;
                }
                else
                {
                    tmpAttributes &= ~attribute;
                }
            }

            // The write lands at the offset reported by the helper, so only the two bytes of the
            // attribute word change in the record.
            FEntryData.Position = tmpAttributesPos;
            FEntryData.WriteWord((ushort)tmpAttributes);

        }

        /// <summary>
        /// Each of these boolean properties maps to exactly one flag in FStates through GetStates
        /// and SetStates.
        /// </summary>
        protected bool OwnsEntryData
        {
            get => GetStates(TCompoundEntryStates.cesOwnsEntryData); set => SetStates(TCompoundEntryStates.cesOwnsEntryData, value);
        }

        protected bool Frozen
        {
            get => GetStates(TCompoundEntryStates.cesFrozen); set => SetStates(TCompoundEntryStates.cesFrozen, value);
        }

        protected bool ReadOnly
        {
            get => GetStates(TCompoundEntryStates.cesReadOnly); set => SetStates(TCompoundEntryStates.cesReadOnly, value);
        }

        protected bool Loading
        {
            get => GetStates(TCompoundEntryStates.cesLoading); set => SetStates(TCompoundEntryStates.cesLoading, value);
        }

        protected bool Loaded
        {
            get => GetStates(TCompoundEntryStates.cesLoaded); set => SetStates(TCompoundEntryStates.cesLoaded, value);
        }

        protected bool LoadedOnlyOne
        {
            get => GetStates(TCompoundEntryStates.cesLoadedOnlyOne); set => SetStates(TCompoundEntryStates.cesLoadedOnlyOne, value);
        }

        protected bool Saving
        {
            get => GetStates(TCompoundEntryStates.cesSaving); set => SetStates(TCompoundEntryStates.cesSaving, value);
        }

        /// <summary>
        /// Assigning a new buffer makes the entry treat it as owned, whether or not it owned the
        /// previous one.
        /// </summary>
        public TCCHVIOs EntryDataPtr
        {
            get => FEntryData; set
            {
                if (FEntryData != value)
                {
                    // Dropping the old owned reference has to happen before the new value is
                    // stored.
                    if (GetStates(TCompoundEntryStates.cesOwnsEntryData) && FEntryData != null) FEntryData = null;
                    FEntryData = value;
                    AddState(TCompoundEntryStates.cesOwnsEntryData);
                }

                // The parent storage is marked changed even when the same buffer is assigned
                // again.
                if (FParentStorage != null) FParentStorage.Changed = true;
            }
        }
        /// <summary>
        /// Decodes the whole record into a fresh TEntryExplodedData. Null is passed as the third
        /// argument.
        /// </summary>
        public virtual TEntryExplodedData GetEntryData()
        {

            TEntryExplodedData result = new TEntryExplodedData();

            CompoundEntryData.ExplodeEntryData(FEntryData, ref result, null);

            return result;
        }

        /// <summary>
        /// Re-encodes the record from the given fields. It keeps the current block list and hands
        /// it to ChangeEntryData so that list stays in the new encoding.
        /// </summary>
        public virtual void SetEntryData(TEntryExplodedData value)
        {
            TCCHVIOs tmpEntryData = FEntryData;
            TCCHSegmentStack tmpSegments = CompoundEntryData.GetEntryDataListOfBlock(FEntryData);
            try
            {                
                FEntryData = CompoundEntryData.ChangeEntryData(FEntryData, ref value, tmpSegments);

                // ChangeEntryData may return a different buffer. In that case the entry takes
                // ownership of the returned one and drops the old one if it owned it.
                if (FEntryData != tmpEntryData)
                {
                    if (GetStates(TCompoundEntryStates.cesOwnsEntryData)) tmpEntryData = null;
                    AddState(TCompoundEntryStates.cesOwnsEntryData);
                }
            }
            finally
            {

            }


            // The parent storage is flagged after every call, even when the fields did not differ.
            if (FParentStorage != null) FParentStorage.Changed = true;
        }

        public TEntryExplodedData EntryData
        {
            get => GetEntryData(); set => SetEntryData(value);
        }

        /// <summary>
        /// Returns an empty string when the record has no name field.
        /// </summary>
        public virtual string GetName()
        {
            string result;
            string tmpName = "";

            result = "";

            if (CompoundEntryData.GetEntryDataNamePtr(FEntryData, ref tmpName))
                result = tmpName;

            return result;
        }

        /// <summary>
        /// Returns early for an unchanged name. Otherwise it validates the name through
        /// Compound.CompoundEntryNameMustBeValid before anything is modified.
        /// </summary>
        public virtual void SetName(string value)
        {
            TEntryExplodedData tmpEntryData = new TEntryExplodedData();

            if (value == Name)
                return;

            Compound.CompoundEntryNameMustBeValid(value);

            CompoundEntryData.ExplodeEntryData(FEntryData, ref tmpEntryData);

            // The entry leaves its parent while it still carries the old name and is inserted
            // again once the record holds the new one. Keep that order if this method changes.
            if (FParentStorage != null)
            {
                FParentStorage.RemoveEntry(this);
            }

            tmpEntryData.Name = value;

            // Goes through the EntryData property, so the re-encoding and ownership rules of
            // SetEntryData apply.
            EntryData = tmpEntryData;

            if (FParentStorage != null)
            {
                FParentStorage.InsertEntry(this);
            }
        }

        public string Name
        {
            get => GetName(); set => SetName(value);
        }

        /// <summary>
        /// Masks the eight ceaUserAttrib flags and shifts the result right by 8 to get a byte.
        /// Example: if those flags are 0x0100 through 0x8000, an attribute word of 0x0305 yields
        /// 0x03.
        /// </summary>
        public virtual byte GetUserAttributes()
        {
            return (byte)((int)(Attributes & (TEntryAttributes.ceaUserAttrib1 | TEntryAttributes.ceaUserAttrib2 | TEntryAttributes.ceaUserAttrib3
                                              | TEntryAttributes.ceaUserAttrib4 | TEntryAttributes.ceaUserAttrib5 | TEntryAttributes.ceaUserAttrib6
                                              | TEntryAttributes.ceaUserAttrib7 | TEntryAttributes.ceaUserAttrib8)) >> 8);
        }

        /// <summary>
        /// Replaces only the user-attribute bits of the attribute word and keeps every other bit.
        /// </summary>
        public virtual void SetUserAttributes(byte value)
        {
            TEntryAttributes tmpUserAttributes = 0;
            TEntryAttributes tmpAttributes = 0;
            TEntryAttributes tmpAttributesOnly = 0;
            int tmpAttributesPos = 0;

            if (!CompoundEntryData.GetEntryDataAttributesPtr(FEntryData, ref tmpAttributes, ref tmpAttributesPos))
            {
                throw new ECompoundError("Error while setting a CompoundEntry's Attributes");
            }
            // Moves the byte into the same bit range the getter reads. Example: value 0x02 becomes
            // 0x0200.
            tmpUserAttributes = (TEntryAttributes)(value << 8);

            tmpAttributesOnly = tmpAttributes & (TEntryAttributes.ceaUserAttrib1 | TEntryAttributes.ceaUserAttrib2 | TEntryAttributes.ceaUserAttrib3
                                                 | TEntryAttributes.ceaUserAttrib4 | TEntryAttributes.ceaUserAttrib5 | TEntryAttributes.ceaUserAttrib6
                                                 | TEntryAttributes.ceaUserAttrib7 | TEntryAttributes.ceaUserAttrib8);

            // Clears the old user bits and ORs in the new ones. Example: 0x0105 with new user bits
            // 0x0200 gives 0x0205.
            tmpAttributes = (tmpAttributes & ~(TEntryAttributes.ceaUserAttrib1 | TEntryAttributes.ceaUserAttrib2 | TEntryAttributes.ceaUserAttrib3
                                            | TEntryAttributes.ceaUserAttrib4 | TEntryAttributes.ceaUserAttrib5 | TEntryAttributes.ceaUserAttrib6
                                            | TEntryAttributes.ceaUserAttrib7 | TEntryAttributes.ceaUserAttrib8))
                             | (tmpUserAttributes & (TEntryAttributes.ceaUserAttrib1 | TEntryAttributes.ceaUserAttrib2 | TEntryAttributes.ceaUserAttrib3
                                            | TEntryAttributes.ceaUserAttrib4 | TEntryAttributes.ceaUserAttrib5 | TEntryAttributes.ceaUserAttrib6
                                            | TEntryAttributes.ceaUserAttrib7 | TEntryAttributes.ceaUserAttrib8));

            // SetChanged only reacts to true. Assigning false here therefore never clears an
            // earlier change, and assigning true throws for a ReadOnly or Frozen entry before the
            // write.
            Changed = tmpUserAttributes != tmpAttributesOnly;

            if (Changed)
            {
                FEntryData.Position = tmpAttributesPos;
                FEntryData.WriteUInt16((ushort)tmpAttributes);
            }


        }

        public byte UserAttributes
        {
            get => GetUserAttributes(); set => SetUserAttributes(value);
        }

        /// <summary>
        /// The getter returns 0 when the record has no attribute field.
        /// </summary>
        public TEntryAttributes Attributes
        {
            get
            {
                TEntryAttributes result = 0;
                TEntryAttributes tmpAttributes = 0;
                int tmpAttributesPos = 0;

                if (CompoundEntryData.GetEntryDataAttributesPtr(FEntryData, ref tmpAttributes, ref tmpAttributesPos))
                {
                    result = tmpAttributes;
                }

                return result;
            }
            // The setter writes the raw word in place without going through Changed. No ReadOnly
            // check is made and the parent is not notified.
            set
            {

                TEntryAttributes tmpAttributes = 0;
                int tmpAttributesPos = 0;

                if (!CompoundEntryData.GetEntryDataAttributesPtr(FEntryData, ref tmpAttributes, ref tmpAttributesPos))
                {
                    throw new ECompoundError("Error while setting a CompoundEntry's Attributes");
                }

                FEntryData.Position = tmpAttributesPos;
                FEntryData.WriteUInt16((ushort)value);
                
            }
        }

        /// <summary>
        /// Builds a backslash-terminated path from the parent chain, leaving out the top storage,
        /// which has no parent. Example: an entry inside storage "A" that sits directly under the
        /// top gets "" + "A" + "\\" = "A\\".
        /// </summary>
        public virtual string GetPath()
        {

            string result = "";

            if ((Parent != null) && (Parent.Parent != null))
            {
                result = Parent.Path + Parent.Name + "\\";
                // When both the parent's path and name are empty, the result would be a lone
                // backslash. It is reduced to an empty string instead.
                if (result == '\\'.ToString()) result = "";
            }

            return result;
        }

        public string Path => GetPath();

        /// <summary>
        /// Returns an empty string when the record carries no header.
        /// </summary>
        public virtual string GetHeader()
        {
            string result;
            string tmpHeader = null;

            result = "";

            if (CompoundEntryData.GetEntryDataHeaderPtr(FEntryData, ref tmpHeader))
                result = tmpHeader;

            return result;
        }

        /// <summary>
        /// Keeps ceaHaveHeader in step with the value: a non-empty header sets the flag and an
        /// empty one clears it. The record is written back through EntryData.
        /// </summary>
        public virtual void SetHeader(string value)
        {
            TEntryExplodedData tmpData = new TEntryExplodedData();

            if (value == Header)
                return;

            CompoundEntryData.ExplodeEntryData(FEntryData, ref tmpData);

            tmpData.Header = value;

            if (value != "")
            {
                tmpData.Attributes |= TEntryAttributes.ceaHaveHeader;
            }
            else
            {
                tmpData.Attributes &= ~TEntryAttributes.ceaHaveHeader;
            }

            EntryData = tmpData;
        }

        public string Header
        {
            get => GetHeader(); set => SetHeader(value);
        }

        /// <summary>
        /// Returns an empty string when the record carries no cache field.
        /// </summary>
        public virtual string GetCache()
        {
            string result;
            string tmpCache = null;

            result = "";

            if (CompoundEntryData.GetEntryDataCachePtr(FEntryData, ref tmpCache))
                result = tmpCache;

            return result;
        }

        /// <summary>
        /// Same pattern as SetHeader, using ceaHaveCache.
        /// </summary>
        public virtual void SetCache(string value)
        {
            TEntryExplodedData tmpData = new TEntryExplodedData();

            if (value == Cache)
                return;

            CompoundEntryData.ExplodeEntryData(FEntryData, ref tmpData);

            tmpData.Cache = value;

            if (value != "")
            {
                tmpData.Attributes |= TEntryAttributes.ceaHaveCache;
            }
            else
            {
                tmpData.Attributes &= ~TEntryAttributes.ceaHaveCache;
            }

            EntryData = tmpData;
        }

        public string Cache
        {
            get => GetCache(); set => SetCache(value);
        }

        /// <summary>
        /// Returns null when the record has no qualifier. The helper's boolean result is not
        /// checked.
        /// </summary>
        public virtual byte[] GetQualifier()
        {
            byte[] result = null;

            CompoundEntryData.GetEntryDataQualifierPtr(FEntryData, ref result);

            return result;
        }

        /// <summary>
        /// The early exit compares array references, so an equal array held in a different object
        /// still rewrites the record.
        /// </summary>
        public virtual void SetQualifier(byte[] value)
        {
            TEntryExplodedData tmpData = new TEntryExplodedData();

            if (value == Qualifier)
                return;

            CompoundEntryData.ExplodeEntryData(FEntryData, ref tmpData);

            tmpData.Qualifier = value;

            // The flag is set only for a non-null, non-empty array. Null and a zero-length array
            // both clear it.
            if ((value != null) && (value.Count() > 0))
            {
                tmpData.Attributes |= TEntryAttributes.ceaHaveQualifier;
            }
            else
            {
                tmpData.Attributes &= ~TEntryAttributes.ceaHaveQualifier;
            }

            EntryData = tmpData;
        }

        public byte[] Qualifier
        {
            get => GetQualifier(); set => SetQualifier(value);
        }

        /// <summary>
        /// Returns an empty string when the record has no internal info.
        /// </summary>
        public virtual string GetInternalInfo()
        {
            string result;
            string tmpInfo = null;

            result = "";

            if (CompoundEntryData.GetEntryDataInternalInfoPtr(FEntryData, ref tmpInfo))
                result = tmpInfo;

            return result;
        }

        /// <summary>
        /// Same pattern as SetHeader, using ceaHaveInternalInfo.
        /// </summary>
        public virtual void SetInternalInfo(string value)
        {
            TEntryExplodedData tmpData = new TEntryExplodedData();

            if (value == InternalInfo)
                return;

            CompoundEntryData.ExplodeEntryData(FEntryData, ref tmpData);

            tmpData.InternalInfo = value;

            if (value != "")
            {
                tmpData.Attributes |= TEntryAttributes.ceaHaveInternalInfo;
            }
            else
            {
                tmpData.Attributes &= ~TEntryAttributes.ceaHaveInternalInfo;
            }

            EntryData = tmpData;
        }

        public string InternalInfo
        {
            get => GetInternalInfo(); set => SetInternalInfo(value);
        }

        /// <summary>
        /// Falls back to the OLE Automation zero date. SetCreationDateTime treats that same value
        /// as "no date".
        /// </summary>
        public virtual DateTime GetCreationDateTime()
        {
            DateTime result = DateTime.FromOADate(0);
            DateTime tmpCreationDate = DateTime.FromOADate(0);

            if (CompoundEntryData.GetEntryDataCreationDatePtr(FEntryData, ref tmpCreationDate))
                result = tmpCreationDate;

            return result;
        }

        public DateTime CreationDateTime => GetCreationDateTime();

        /// <summary>
        /// Same fallback to the OLE Automation zero date as the creation date.
        /// </summary>
        public virtual DateTime GetModificationDateTime()
        {
            DateTime result = DateTime.FromOADate(0);
            DateTime tmpModificationDate = DateTime.FromOADate(0);

            if (CompoundEntryData.GetEntryDataModificationDatePtr(FEntryData, ref tmpModificationDate))
                result = tmpModificationDate;

            return result;
        }

        public DateTime ModificationDateTime => GetModificationDateTime();

        /// <summary>
        /// Moves the entry between storages, or detaches it when the value is null. Assigning the
        /// current parent again does nothing.
        /// </summary>
        public TCompoundStorage Parent
        {
            get => FParentStorage; set
            {
                if (FParentStorage == value)
                    return;

                TCompound tmpCompound;

                if (value != null)
                {
                    tmpCompound = value.ParentCompound;

                    // Moving an entry that already has a parent is allowed only within the same
                    // compound.
                    if (FParentStorage != null)
                    {
                        if (ParentCompound != tmpCompound)
                        {
                            throw (new ECompoundError("Trying to Change the Parent of a CopoundEntry that reside in an other Compound"));
                        }
                    }

                    // The entry is inserted into the new storage before it is removed from the old
                    // one.
                    value.InsertEntry(this);
                }
                else
                {
                    tmpCompound = null;
                }


                if (FParentStorage != null)
                {
                    try
                    {
                        FParentStorage.RemoveEntry(this);
                    }
                    catch
                    {
                        // If removal from the old storage fails, the insertion into the new one is
                        // undone before an exception is thrown.
                        if (value != null) value.RemoveEntry(this);

                        throw new Exception();
                    }

                }

                FParentStorage = value;
                // Frozen and ReadOnly are taken from the new compound. A detached entry becomes
                // both, so any later SetChanged(true) on it throws.
                Frozen = tmpCompound == null || tmpCompound.Frozen;
                ReadOnly = tmpCompound == null || tmpCompound.__ReadOnly;
            }
        }

        /// <summary>
        /// Returns null for a detached entry.
        /// </summary>
        public virtual TCompound GetParentCompound()
        {
            TCompound result = null;

            if (Parent != null)
            {
                result = Parent.ParentCompound;
            }

            return result;
        }

        public TCompound ParentCompound => GetParentCompound();

        public virtual bool IsChanged()
        {
            return GetStates(TCompoundEntryStates.cesChanged);
        }

        /// <summary>
        /// Only a transition to true is handled, and it is skipped while the entry is Loading or
        /// already changed. Clearing the flag is left to Save and SaveToParent.
        /// </summary>
        public override void SetChanged(bool value)
        {
            TCompoundEntryStates[] tmpIntersection;

            if (value && !Changed && !Loading)
            {
                // A non-empty intersection means that cesReadOnly, cesFrozen or both are set.
                tmpIntersection = FStates.Intersect(new TCompoundEntryStates[] { TCompoundEntryStates.cesReadOnly, TCompoundEntryStates.cesFrozen }).ToArray();

                if (tmpIntersection.Count() > 0)
                {
                    throw new ECompoundError("Trying to change a Read Only Compound");
                }

                AddState(TCompoundEntryStates.cesChanged);

                // Passes the change up to the parent storage.
                if (FParentStorage != null) FParentStorage.Changed = true;
            }

            
        }

        public bool Changed
        {
            get => IsChanged(); set => SetChanged(value);
        }

        /// <summary>
        /// Exposes the internal array itself. The setter replaces it without removing duplicates.
        /// </summary>
        public TCompoundEntryStates[] States
        {
            get => FStates; set => FStates = value;
        }

        /// <summary>
        /// The getter decodes the block list from the record. The setter re-encodes it and assigns
        /// through EntryDataPtr, so ownership and parent notification follow that property's rules.
        /// </summary>
        public TCCHSegmentStack ListOfBlock
        {
            get
            {
                TCCHSegmentStack result;

                result = CompoundEntryData.GetEntryDataListOfBlock(FEntryData);

                return result;
            }

            set
            {
                EntryDataPtr = CompoundEntryData.ChangeEntryDataListOfBlock(FEntryData, value);
            }
        }

        /// <summary>
        /// Reads one bit through Attributes. A record without an attribute field reports false.
        /// </summary>
        public virtual bool GetIsCompressed()
        {
            bool result = (Attributes & TEntryAttributes.ceaIsCompressed) == TEntryAttributes.ceaIsCompressed;

            return result;
        }

        /// <summary>
        /// Uses SetAttributes, so the change is refused on a ReadOnly or Frozen entry.
        /// </summary>
        public virtual void SetIsCompressed(bool value)
        {
            SetAttributes(TEntryAttributes.ceaIsCompressed, value);
        }

        public bool IsCompressed
        {
            get => GetIsCompressed(); set => SetIsCompressed(value);
        }

        /// <summary>
        /// Reads the ceaIsEncrypted bit; false when the record has no attribute field.
        /// </summary>
        public virtual bool GetIsEncrypted()
        {
            bool result = (Attributes & TEntryAttributes.ceaIsEncrypted) == TEntryAttributes.ceaIsEncrypted;

            return result;
        }

        /// <summary>
        /// Flips only the bit through SetAttributes. No stored data is touched here.
        /// </summary>
        public virtual void SetIsEncrypted(bool value)
        {
            SetAttributes(TEntryAttributes.ceaIsEncrypted, value);
        }

        public bool IsEncrypted
        {
            get => GetIsEncrypted(); set => SetIsEncrypted(value);
        }


        /// <summary>
        /// The Have* setters change only the flag bit through SetAttributes. The corresponding
        /// field in the record is not added or removed.
        /// </summary>
        public bool HaveCreationDate
        {
            get
            {
                bool result = (Attributes & TEntryAttributes.ceaHaveCreationDate) == TEntryAttributes.ceaHaveCreationDate;
                return result;
            }
            set => SetAttributes(TEntryAttributes.ceaHaveCreationDate, value);
        }



        public bool HaveModificationDate
        {
            get
            {
                bool result = (Attributes & TEntryAttributes.ceaHaveModificationDate) == TEntryAttributes.ceaHaveModificationDate;
                return result;
            }
            set => SetAttributes(TEntryAttributes.ceaHaveModificationDate, value);
        }



        public bool HaveHeader
        {
            get
            {
                bool result = (Attributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader;
                return result;
            }
            set => SetAttributes(TEntryAttributes.ceaHaveHeader, value);
        }



        public bool HaveCache
        {
            get
            {
                bool result = (Attributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache;
                return result;
            }
            set => SetAttributes(TEntryAttributes.ceaHaveCache, value);
        }



        public bool HaveQualifier
        {
            get
            {
                bool result = (Attributes & TEntryAttributes.ceaHaveQualifier) == TEntryAttributes.ceaHaveQualifier;
                return result;
            }
            set => SetAttributes(TEntryAttributes.ceaHaveQualifier, value);
        }



        public bool HaveInternalInfo
        {
            get
            {
                bool result = (Attributes & TEntryAttributes.ceaHaveInternalInfo) == TEntryAttributes.ceaHaveInternalInfo;
                return result;
            }
            set => SetAttributes(TEntryAttributes.ceaHaveInternalInfo, value);
        }


        /// <summary>
        /// Leaves FEntryData null and FStates empty. One of the Init overloads has to run before
        /// the record-based members can be used.
        /// </summary>
        public TCompoundEntry()
        {
            
        }

        /// <summary>
        /// Creates a new entry with a fresh record.
        /// </summary>
        protected void Init(string aName, TCompoundStorage aParentStorage)
        {

            TEntryAttributes tmpAttributes = 0;

            if (aParentStorage != null)
            {
                // The states of the new entry are replaced by the parent's states that are listed
                // in CompoundImplementation.FlowThruStates.
                FStates = aParentStorage.States.Intersect(CompoundImplementation.FlowThruStates).ToArray();
            }

            AddState(TCompoundEntryStates.cesLoaded);

            // Initial attributes depend on the entry kind. Storages can get creation date,
            // modification date and compression. Streams can also get encryption.
            if (IsCompoundStorage())
            {
                if (GetStates(TCompoundEntryStates.cesStoreStoragesCreateDate))
                {
                    tmpAttributes |= TEntryAttributes.ceaHaveCreationDate;
                }

                if (GetStates(TCompoundEntryStates.cesStoreStoragesModDate))
                {
                    tmpAttributes |= TEntryAttributes.ceaHaveModificationDate;
                }

                if (GetStates(TCompoundEntryStates.cesCompressStorages))
                {
                    tmpAttributes |= TEntryAttributes.ceaIsCompressed;
                }
            }
            else if (IsCompoundStream())
            {
                if (GetStates(TCompoundEntryStates.cesStoreStreamsCreateDate))
                {
                    tmpAttributes |= TEntryAttributes.ceaHaveCreationDate;
                }

                if (GetStates(TCompoundEntryStates.cesStoreStreamsModDate))
                {
                    tmpAttributes |= TEntryAttributes.ceaHaveModificationDate;
                }

                if (GetStates(TCompoundEntryStates.cesCompressStreams))
                {
                    tmpAttributes |= TEntryAttributes.ceaIsCompressed;
                }

                if (GetStates(TCompoundEntryStates.cesEncryptedStreams))
                {
                    tmpAttributes |= TEntryAttributes.ceaIsEncrypted;
                }
            }

            // The new record is built from the name and the chosen attributes and is owned by this
            // entry.
            FEntryData = CompoundEntryData.NewEntryData(aName, tmpAttributes);
            AddState(TCompoundEntryStates.cesOwnsEntryData);
            // With a null parent, the Parent setter returns early because the field is already
            // null. Frozen and ReadOnly then stay as inherited.
            Parent = aParentStorage;
            // Marked changed last, after the parent link exists, so the change reaches the parent.
            // This throws when the inherited states include ReadOnly or Frozen.
            Changed = true;
        }

        public TCompoundEntry(string aName, TCompoundStorage aParentStorage)
        {
            Init(aName, aParentStorage);
        }

        /// <summary>
        /// Wraps an existing record without taking ownership. It sets FParentStorage directly, so
        /// there is no insertion into the storage, no Frozen or ReadOnly update and no Changed
        /// flag.
        /// </summary>
        protected void Init(TCCHVIOs aParentdata, TCompoundStorage aParentStorage)
        {
            if (aParentStorage != null)
            {
                FStates = aParentStorage.States.Intersect(CompoundImplementation.FlowThruStates).ToArray();
            }

            FEntryData = aParentdata;
            FParentStorage = aParentStorage;

        }

        public TCompoundEntry(TCCHVIOs aParentdata, TCompoundStorage aParentStorage)
        {
            Init(aParentdata, aParentStorage);
        }

        /// <summary>
        /// The finalizer releases references through Kill.
        /// </summary>
        ~TCompoundEntry()
        {
            Kill();
        }

        /// <summary>
        /// Drops the record, flags and parent link. The finally block clears all three references
        /// even if the ownership check throws.
        /// </summary>
        public override void Kill()
        {
            try
            {
                // FStates is checked first because GetStates needs a non-null array, and Kill
                // leaves it null.
                if (FStates != null && GetStates(TCompoundEntryStates.cesOwnsEntryData) && FEntryData != null) FEntryData = null;
            }
            finally
            {
                FStates = null;
                FEntryData = null;
                FParentStorage = null;
            }
        }

        /// <summary>
        /// Does nothing at this level.
        /// </summary>
        public override void Fold(int OverPos)
        {

        }

        /// <summary>
        /// Returns -1 at this level without loading anything.
        /// </summary>
        public override int Load(bool WithChilds, bool LoadOnlyTheOne, string aStreamName, bool isStream)
        {
            int result = -1;
            return result;
        }

        /// <summary>
        /// Always clears cesChildChanged. cesChanged is cleared only when the entry itself was
        /// saved and not just its children.
        /// </summary>
        public override void Save(bool OnlyChilds)
        {
            RemoveState(TCompoundEntryStates.cesChildChanged);
            if (!OnlyChilds)
            {
                RemoveState(TCompoundEntryStates.cesChanged);
            }
        }

        /// <summary>
        /// Does nothing if the record is already owned. Otherwise it marks ownership and replaces
        /// the borrowed record with a new one built from it by NewEntryData.
        /// </summary>
        public void ForceOwnsEntryData()
        {
            if (OwnsEntryData)
                return;

            OwnsEntryData = true;

            FEntryData = CompoundEntryData.NewEntryData(FEntryData);
        }

        /// <summary>
        /// Returns 0 when the entry has no record.
        /// </summary>
        public int GetEntryDataSize()
        {
            int result = 0;

            if (FEntryData != null)
            {
                result = CompoundEntryData.SizeOfEntryData(FEntryData);
            }

            return result;
        }

        /// <summary>
        /// Appends the record to aVIOs at its current position. The entry then reads its metadata
        /// from that copy. Example: position 120 and size 40 give a view over bytes 120 to 159 of
        /// aVIOs.
        /// </summary>
        public virtual void SaveToParent(TCCHMemoryStream aVIOs)
        {
            if ((aVIOs == null) || (FEntryData == null))
            {
                throw new ECompoundError("Error while saving a CompoundEntry's EntryData");
            }

            // The start position is captured before copying because CopyFrom moves the position of
            // aVIOs.
            long tmpCopyTo = aVIOs.Position;

            Saving = true;

            try
            {
                long tmpSize = CompoundEntryData.SizeOfEntryData(FEntryData);

                FEntryData.Position = 0;
                aVIOs.CopyFrom(FEntryData, tmpSize);

                if (GetStates(TCompoundEntryStates.cesOwnsEntryData))
                    FEntryData = null;

                // After this line the entry borrows from aVIOs, which is why the finally block
                // clears cesOwnsEntryData.
                FEntryData = new TCCHRangeVIOs(aVIOs, tmpCopyTo, tmpSize);
                
            }
            finally
            {
                // Ownership, saving and changed flags are cleared whether or not the copy
                // succeeded.
                RemoveStates(new TCompoundEntryStates[] { TCompoundEntryStates.cesOwnsEntryData, TCompoundEntryStates.cesSaving, TCompoundEntryStates.cesChanged });
            }
        }

        /// <summary>
        /// A non-null VIOs that reports changes sets cesChanged directly. That bypasses SetChanged,
        /// so there is no ReadOnly check and no parent notification. If the VIOs could resize, its
        /// used segments become the new block list.
        /// </summary>
        public virtual void VIOsFreeNotification(TCompoundEntryVIOs aVIOs)
        {
            if (aVIOs != null)
            {
                if (aVIOs.Changed)
                    AddState(TCompoundEntryStates.cesChanged);

                if ((aVIOs.Capability & TCCHVIOsCapabilities.vioCanResize) == TCCHVIOsCapabilities.vioCanResize)
                {
                    ListOfBlock = aVIOs.UsedSegments;
                }
            }
        }

        /// <summary>
        /// Hands the entry's block segments to the compound's BlockManager and empties the block
        /// list. Returns true when no block list remains or it is empty afterwards.
        /// </summary>
        protected bool Clear()
        {
            bool result;
            TCompound tmpCompound;

            // Snapshot of the current block list. It is disposed in the finally block on every
            // path.
            TCCHSegmentStack tmpListOfBlock = ListOfBlock;

            try
            {
                if (tmpListOfBlock != null && tmpListOfBlock.Count > 0)
                {
                    tmpCompound = ParentCompound;

                    // Blocks are released only when the entry belongs to a compound that has a
                    // BlockManager. Otherwise the list stays and the result can be false.
                    if (tmpCompound != null)
                    {
                        if (tmpCompound.BlockManager != null)
                        {
                            tmpCompound.BlockManager.PushUpToSize(tmpListOfBlock, 4294967295L);
                            ListOfBlock = null;

                            if (FParentStorage != null)
                                FParentStorage.Changed = true;
                        }
                    }
                }

                result = tmpListOfBlock == null;

                if (!result)
                {
                    // Rereads the list to check whether it is now empty, then disposes that second
                    // copy.
                    var tmpSegments = ListOfBlock;
                    result = tmpSegments.Count == 0;
                    tmpSegments.Dispose();
                }
            }
            finally
            {
                if (tmpListOfBlock != null) tmpListOfBlock.Dispose();
                tmpListOfBlock = null;
            }

            return result;
        }

        /// <summary>
        /// Refuses resize rights on a ReadOnly or Frozen entry. Any other capability is granted
        /// without checks.
        /// </summary>
        protected TCompoundEntryVIOs GetVIOs(TCCHVIOsCapabilities aCapability)
        {
            TCompoundEntryVIOs result;
            bool tmpWantResize;
            int tmpSize = 0;

            tmpWantResize = (aCapability & TCCHVIOsCapabilities.vioCanResize) == TCCHVIOsCapabilities.vioCanResize;

            if (tmpWantResize && (ReadOnly || Frozen))
            {
                throw new ECompoundError("Request a CompoundEntry's VIOs with greather access than Compound Allow");
            }

            result = new TCompoundEntryVIOs(this, aCapability);

            return result;

            
        }

        /// <summary>
        /// Returns false on a ReadOnly or Frozen entry, or when setting the name throws
        /// ECompoundError. Any other exception propagates.
        /// </summary>
        public virtual bool Rename(string NewName)
        {
            bool result = !ReadOnly && !Frozen;

            if (result)
            {
                try
                {
                    Name = NewName;
                }
                catch (ECompoundError)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Succeeds only when the target is a storage. Otherwise it returns null and nothing
        /// changes. The Parent setter enforces the same-compound rule.
        /// </summary>
        public virtual ICompoundEntry Move(ICompoundEntry aCompoundEntry)
        {
            ICompoundEntry result = null;

            if (aCompoundEntry.IsCompoundStorage())
            {
                Parent = (TCompoundStorage)aCompoundEntry.GetImplementation();
                result = this;
            }

            return result;
        }

        public void Copy_ErrorIf(bool Cond)
        {
            if (Cond)
            {
                throw (new ECompoundError("Error while copying a CompoundEntry"));
            }
        }

        /// <summary>
        /// Creates a child with the same name and the same kind in the target storage. The child's
        /// implementation must be exactly this entry's runtime type.
        /// </summary>
        public virtual ICompoundEntry Copy(ICompoundEntry aCompoundEntry)
        {
            ICompoundEntry result;
            TCompoundEntry tmpImplementation = null;

            int tmpTagPtr = 0;
            ushort tmpTag;

            result = null;

            Copy_ErrorIf((aCompoundEntry == null) || !aCompoundEntry.IsCompoundStorage() || ((!IsCompoundStorage()) && (!IsCompoundStream())));

            if (IsCompoundStorage())
            {
                result = ((ICompoundStorage)aCompoundEntry).NewStorage(Name);
            }
            else
            {
                result = ((ICompoundStorage)aCompoundEntry).NewStream(Name);
            }

            Copy_ErrorIf((result == null) || (result.GetImplementation() == null) || (result.GetImplementation().GetType() != this.GetType()));

            tmpImplementation = (TCompoundEntry)result.GetImplementation();

            // Finds the offset of the block-list word in this record. A record without one fails
            // the copy.
            Copy_ErrorIf(!CompoundEntryData.GetEntryDataListOfBlockPtr(FEntryData, ref tmpTagPtr));

            FEntryData.Position = tmpTagPtr;
            tmpTag = FEntryData.ReadWord();

            try
            {
                // The word is set to 0 while the copy's record is built, so the copy does not take
                // over this entry's block list.
                FEntryData.Position = tmpTagPtr;
                FEntryData.WriteUInt16(0);
                tmpImplementation.EntryDataPtr = CompoundEntryData.NewEntryData(FEntryData);
            }
            finally
            {
                // The original word is restored in finally, so this record is intact even if
                // building the copy throws.
                FEntryData.Position = tmpTagPtr;
                FEntryData.WriteUInt16(tmpTag);
            }

            return result;
        }

        /// <summary>
        /// Detaches the entry only when it is writable and Clear succeeded in releasing its blocks.
        /// </summary>
        public virtual bool Remove()
        {
            bool result = !ReadOnly && !Frozen && Clear();

            if (result)
            {
                Parent = null;
            }

            return result;
        }

        public virtual ICompoundEntry GetParent()
        {
            ICompoundEntry result = FParentStorage;
            return result;
        }

        /// <summary>
        /// Silently does nothing on a ReadOnly entry or when the date is unchanged. The zero OLE
        /// Automation date clears ceaHaveCreationDate, and any other date sets it.
        /// </summary>
        public virtual void SetCreationDateTime(DateTime aDateTime)
        {
            TEntryExplodedData tmpData = new TEntryExplodedData();

            if ((ReadOnly) || (aDateTime == CreationDateTime))
                return;

            CompoundEntryData.ExplodeEntryData(FEntryData, ref tmpData);

            tmpData.CreationDate = aDateTime;

            if (aDateTime != DateTime.FromOADate(0))
            {
                tmpData.Attributes |= TEntryAttributes.ceaHaveCreationDate;
            }
            else
            {
                tmpData.Attributes &= ~TEntryAttributes.ceaHaveCreationDate;
            }

            EntryData = tmpData;
        }

        /// <summary>
        /// Returns false only for a ReadOnly entry. An unchanged date returns true without writing
        /// anything.
        /// </summary>
        public virtual bool SetModificationDateTime(DateTime aDateTime)
        {
            bool result = !ReadOnly;
            TEntryExplodedData tmpData = new TEntryExplodedData();

            if ((!result) || (aDateTime == ModificationDateTime))
                return result;

            CompoundEntryData.ExplodeEntryData(FEntryData, ref tmpData);

            tmpData.ModificationDate = aDateTime;

            if (aDateTime != DateTime.FromOADate(0))
            {
                tmpData.Attributes |= TEntryAttributes.ceaHaveModificationDate;
            }
            else
            {
                tmpData.Attributes &= ~TEntryAttributes.ceaHaveModificationDate;
            }

            EntryData = tmpData;

            return result;
        }

        /// <summary>
        /// Uses an `is` test, so instances of any subclass of TCompoundStorage count as storages.
        /// </summary>
        public virtual bool IsCompoundStorage()
        {
            bool result = (this is TCompoundStorage);
            return result;
        }

        /// <summary>
        /// Uses an `is` test, so subclasses of TCompoundStream count as streams.
        /// </summary>
        public virtual bool IsCompoundStream()
        {
            bool result = (this is TCompoundStream);
            return result;
        }

        /// <summary>
        /// Treats the integer as a TCompoundEntryStates value. The flag is only ever added, never
        /// removed, and nothing happens while the entry is Loading.
        /// </summary>
        protected void SetStates(int Index, bool Value)
        {
            if (Value && !Loading) AddState((TCompoundEntryStates)Index);
        }

        /// <summary>
        /// The entry is its own implementation object. Move and Copy cast this result back to
        /// concrete types.
        /// </summary>
        public virtual TCompoundEntryImplementation GetImplementation()
        {
            TCompoundEntryImplementation result = this;
            return result;
        }
    }

}
