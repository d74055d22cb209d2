/*
 * Declares a tree of compound entries. ICompoundStorage nodes hold child storages and streams, and
 * each ICompoundStream is opened with a TFileMode into a TCCHVIOs and later closed. Every entry
 * can be renamed, moved, copied or removed, and knows its parent and owning TCompound. Each also
 * carries dates, attribute flags, a header, a cache, qualifier bytes and internal info. Children
 * are walked from GetFirstStorage or GetFirstStream, stepping with GetNext and GetPrevious. They
 * can also be reached by index below StorageCount or StreamCount, where the data variants fill a
 * TEntryExplodedData.
 */
using System;
using ShineOn.Rtl;

namespace GalnoRix
{
    public interface ICompoundEntry
    {
        String GetName();
        Boolean Rename(String NewName);
        ICompoundEntry Move(ICompoundEntry aCompoundEntry);
        ICompoundEntry Copy(ICompoundEntry aCompoundEntry);
        Boolean Remove();

        ICompoundEntry GetParent();
        DateTime GetCreationDateTime();
        DateTime GetModificationDateTime();
        Boolean SetModificationDateTime(DateTime aDateTime);
        Boolean IsCompoundStream();
        Boolean IsCompoundStorage();
        Boolean IsChanged();

        TCompound GetParentCompound();

        String GetPath();
        TCompoundEntryImplementation GetImplementation();
        void SetCreationDateTime(DateTime aDateTime);

        // TCCHCompoundEntry entended methods
        TEntryAttributes Attributes { get; }
        /// <summary>
        /// A byte holds eight bits, as many as the ceaUserAttrib1 to ceaUserAttrib8 flags in
        /// TEntryAttributes.
        /// </summary>
        byte GetUserAttributes();
        void SetUserAttributes(byte aValue);
        Boolean GetIsCompressed();
        void SetIsCompressed(Boolean aState);
        Boolean GetIsEncrypted();
        void SetIsEncrypted(Boolean aState);
        String GetHeader();
        void SetHeader(String aHeader);
        String GetCache();
        void SetCache(String aCache);
        byte[] GetQualifier();
        void SetQualifier(byte[] aQualifier);
        String GetInternalInfo();
        void SetInternalInfo(String aInternalInfo);
    }

    public interface ICompoundStorage : ICompoundEntry
    {
        ICompoundStorage NewStorage(String aName);
        ICompoundStream NewStream(String aName);
        Boolean HaveChild();
        ICompoundEntry Find(String Id, Boolean CreateIt); //< Must have been already Saved/Load
        ICompoundEntry FindWithoutLoadingAll(String Id, Boolean CreateIt); //< Seems to be no more used, replaced by FindEntryData. Kept for compatibility.
        ICompoundStorage GetFirstStorage();
        ICompoundEntry GetNext(ICompoundEntry PreviousCompoundEntry);
        ICompoundEntry GetPrevious(ICompoundEntry NextCompoundEntry);
        ICompoundStream GetFirstStream();
        TEntryExplodedData FindEntryData(String Id);

        // TCCHCompoundStorage extended methods
        UInt16 StorageCount { get; }
        /// <summary>
        /// Reports success as a bool and writes the result into the ref argument. StorageCount and
        /// StreamCount bound the index.
        /// </summary>
        Boolean GetStorageData(UInt16 Index, ref TEntryExplodedData aData);
        Boolean GetStorage(UInt16 Index, ref ICompoundStorage aStorage);
        UInt16 StreamCount { get; }
        Boolean GetStreamData(UInt16 Index, ref TEntryExplodedData aData);
        Boolean GetStream(UInt16 Index, ref ICompoundStream aStream);
    }

    public interface ICompoundStream : ICompoundEntry
    {
        TCCHVIOs Open(TFileMode Mode);
        Boolean Close();
        Boolean IsOpen();
        Int64 GetLength();
        Boolean IsFragmented();
    }
}
