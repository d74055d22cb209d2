/*
 * Implements the stream entry and the root storage of a compound file held inside a host VIOs,
 * plus helpers that marshal structures to and from bytes. A TCompoundStream hands out at most one
 * open VIOs at a time; it keeps the raw one in FVIOs and layers compression and encryption
 * wrappers over it on Open. Changing the compressed or encrypted state rewrites the attribute word
 * in the entry data, then re-encodes the content through a temporary VIOs. TRootStorage takes its
 * entry states from the compound header and loads its entry data from the tail of the host. On
 * Save it appends that data to the host, followed by the data's start position.
 */
#define MELRILIX_CROSS_PLATFORM_CS_UNITS

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using MELRILIXType;
using MELRILIXFunc;
using MELRILIXClass;
using MELRILIXTypeHelper;
using MELRILIXDefinitions;
using MELRILIXMemoryStreamTypes;
using MELRILIXCryptography;
using CCHRTTI;
using MELRILIXStrUtils;
using MELRILIXMemoryStream;
using MELRILIXUnitsUtil;
using MELRILIXUnits;
using MELRILIXDialogUtils;
using ShineOn.Rtl.Compatibility;

namespace GalnoRix
{
/// <summary> TCompoundStream[Modele] </summary>
	public class TCompoundStream : TCompoundEntry, ICompoundStream
	{
	/// <summary>
	/// Raw VIOs returned by the current Open; non-null means the stream is open. It is cleared by
	/// Close and by VIOsFreeNotification.
	/// </summary>
	TCompoundEntryVIOs FVIOs = null;

/// <summary> TCompoundStream.Create </summary>
public TCompoundStream(string aName, TCompoundStorage aParentStorage) : base(aName, aParentStorage)
{
}


public TCompoundStream(TCCHVIOs aParentdata, TCompoundStorage aParentStorage) : base(aParentdata, aParentStorage)
{
}


/// <summary> TCompoundStream.IsChanged </summary>
public override bool IsChanged()
{
	// A stream also counts as changed while its open VIOs reports changes, even if the entry
	// itself was not marked.
	bool result = base.IsChanged() || ((FVIOs != null) && FVIOs.Changed);
	return result;
}


/// <summary> TCompoundStream.SetChanged </summary>
public override void SetChanged(bool value)
{
	base.SetChanged(value);
	// The modification time is stamped only when marking the entry as changed and the entry keeps
	// a modification date; clearing the flag leaves the date alone.
	if (value && HaveModificationDate)
	{
		SetModificationDateTime(DateTime.Now);
	}
	
}


/// <summary> TCompoundStream.SetIsCompressed_ErrorIf </summary>
public void SetIsCompressed_ErrorIf(bool Cond)
{
	if (Cond)
	{
		throw new ECompoundError("Error while Changing the Compressed State of a CompoundStream");
	}
	
}


/// <summary> TCompoundStream.SetIsCompressed </summary>
public override void SetIsCompressed(bool value)
{
	TEntryAttributes Attrib = (TEntryAttributes)(0);
	TCCHVIOs inVIOs;
	TCCHVIOs outVIOs;
	int ptr = 0;
	
	// Fails if the entry is frozen or read-only, or if the attribute word can't be found. On
	// success the lookup fills Attrib and sets ptr to the word's offset in FEntryData, which is
	// used below to rewrite the word in place.
	SetIsCompressed_ErrorIf(!(!Frozen && !ReadOnly) || (!CompoundEntryData.GetEntryDataAttributesPtr(FEntryData, ref Attrib, ref ptr)));
	bool oldValue = ((Attrib & TEntryAttributes.ceaIsCompressed) == TEntryAttributes.ceaIsCompressed);
	// Nothing is rewritten when the requested state already matches the stored bit.
	if (value != oldValue)
	{
		if (value)
		{
			Attrib = (TEntryAttributes)((int)(Attrib) | (int)(TEntryAttributes.ceaIsCompressed));
		}
		else
		{
			Attrib = (TEntryAttributes)((int)(Attrib) & ~(int)(TEntryAttributes.ceaIsCompressed));
		}
		
		// Write the New Attributes
		FEntryData.Position = ptr;
		// Stored as a 16-bit word at ptr, overwriting the old attributes. Flagging the parent
		// storage marks the updated entry data as changed.
		FEntryData.WriteWord((ushort)Attrib);
		if (FParentStorage != null)
		{
			FParentStorage.Changed = true;
		}
		
		// Modify the Data
		inVIOs = GetVIOs(TCCHVIOsCapabilities.vioAllCapabilities);
		SetIsCompressed_ErrorIf(inVIOs == null);
		try
		{
			// The current bytes are copied into a temporary VIOs of the same size, the entry is
			// truncated to zero, and the bytes are copied back through a wrapper. Compressing
			// wraps the emptied destination for writing. Decompressing wraps the temporary copy
			// for reading, so the bytes come back expanded.
			outVIOs = Compound.GetTemporaryVIOs(inVIOs.Size);
			SetIsCompressed_ErrorIf(outVIOs == null);
			try
			{
				outVIOs.CopyFrom(inVIOs, 0);
				outVIOs.Position = 0;
				// Truncating first makes the re-encoded content replace the old bytes instead of
				// being written over a longer old tail.
				inVIOs.Size = 0;
				if (value)
				{
					inVIOs = new TCCHCompressedStream(inVIOs, TFileMode.fmCreate);
				}
				else
				{
					outVIOs = new TCCHCompressedStream(outVIOs, TFileMode.fmOpenRead);
				}
				
				SetIsCompressed_ErrorIf((inVIOs == null) || (outVIOs == null));
				inVIOs.CopyFrom(outVIOs, 0);
			}
			finally
			{
				outVIOs.Dispose();
			}
		}
		finally
		{
			inVIOs.Dispose();
		}
	}
}


/// <summary> TCompoundStream.SetIsEncrypted_ErrorIf </summary>
public void SetIsEncrypted_ErrorIf(bool Cond)
{
	if (Cond)
	{
		throw new ECompoundError("Error while Changing the Compressed State of a CompoundStream");
	}
	
}


/// <summary> TCompoundStream.SetIsEncrypted </summary>
public override void SetIsEncrypted(bool value)
{
	TEntryAttributes Attrib = (TEntryAttributes)(0);
	TCCHVIOs inVIOs;
	TCCHVIOs outVIOs;
	int ptr = 0;
	
	SetIsEncrypted_ErrorIf(!(!Frozen && !ReadOnly) || (!CompoundEntryData.GetEntryDataAttributesPtr(FEntryData, ref Attrib, ref ptr)));
	bool oldValue = ((Attrib & TEntryAttributes.ceaIsEncrypted) == TEntryAttributes.ceaIsEncrypted);
	if (value != oldValue)
	{
		if (value)
		{
			Attrib = (TEntryAttributes)((int)(Attrib) | (int)(TEntryAttributes.ceaIsEncrypted));
		}
		else
		{
			Attrib = (TEntryAttributes)((int)(Attrib) & ~(int)(TEntryAttributes.ceaIsEncrypted));
		}
		
		// Write the New Attributes
		FEntryData.Position = ptr;
		FEntryData.WriteWord((ushort)Attrib);
		if (FParentStorage != null)
		{
			FParentStorage.Changed = true;
		}
		
		// Modify the Data
		inVIOs = GetVIOs(TCCHVIOsCapabilities.vioAllCapabilities);
		SetIsEncrypted_ErrorIf(inVIOs == null);
		try
		{
			// The content is copied out to a temporary VIOs and written back in the new form. If
			// the entry is compressed, both ends get a compression layer first, so only the
			// encryption layer differs between reading and writing. Encrypting wraps the
			// destination for writing; decrypting wraps the temporary copy for reading.
			outVIOs = Compound.GetTemporaryVIOs(inVIOs.Size);
			SetIsEncrypted_ErrorIf(outVIOs == null);
			try
			{
				outVIOs.CopyFrom(inVIOs, 0);
				if (value)
				{
					inVIOs.Size = inVIOs.Size + 8;
				}
				
				outVIOs.Position = 0;
				inVIOs.Size = 0;
				if (IsCompressed)
				{
					// Encryption lies inside the compression, as Open layers them.
					inVIOs = new TCCHCompressedStream(inVIOs, TFileMode.fmCreate);
					outVIOs = new TCCHCompressedStream(outVIOs, TFileMode.fmOpenRead);
				}
				if (value)
				{
					inVIOs = new TCCHEncryptedVIOs(inVIOs, TFileMode.fmCreate, true, false);
				}
				else
				{
					outVIOs = new TCCHEncryptedVIOs(outVIOs, TFileMode.fmOpenRead, true, false);
				}
				
				SetIsEncrypted_ErrorIf((inVIOs == null) || (outVIOs == null));
				inVIOs.CopyFrom(outVIOs, 0);
			}
			finally
			{
				outVIOs.Dispose();
			}
		}
		finally
		{
			inVIOs.Dispose();
		}
	}
}


/// <summary> TCompoundStream.Fold_ErrorIf </summary>
public void Fold_ErrorIf(bool Cond)
{
	if (Cond)
	{
		throw new ECompoundError("Error while Folding a CompoundStream");
	}
	
}


/// <summary> TCompoundStream.Fold </summary>
public override void Fold(int OverPos)
{
	// An empty stream has no blocks to move.
	if (GetLength() == 0)
	{
		return;
	}
	
	var thisCompound = ParentCompound;
	// Folding needs the compound's host VIOs and block manager, and an entry that is neither
	// read-only nor frozen.
	Fold_ErrorIf((thisCompound == null) || (thisCompound.HostVIOs == null) || (thisCompound.BlockManager == null) || ReadOnly || Frozen);
	base.Fold(OverPos);
	TCCHSegmentStack CurrSegmList = ListOfBlock;
	Fold_ErrorIf(CurrSegmList == null);
	try
	{
		var NewSegmList = new TCCHSegmentStack();
		Fold_ErrorIf(NewSegmList == null);
		try
		{
			int i = 0;
			// Walks the block list in order. A segment whose Stop lies beyond OverPos is pushed
			// back to the BlockManager, and its bytes are copied into a new segmented VIOs that
			// takes its space from that manager. Segments ending at or before OverPos are kept as
			// they are. For example, with OverPos 4096, a segment stopping at 2048 is kept, while
			// one stopping at 5000 is copied.
			while (i < CurrSegmList.Count)
			{
				if (CurrSegmList[i].Stop > OverPos)
				{
					TCCHSegmentStack tempSegmList = null;
					TCCHSegmentedVIOs tempVIOs = null;
					TCCHSegmentStack tempSegmList2 = null;
					TCCHSegmentedVIOs tempVIOs2 = null;
					try
					{
						tempSegmList = new TCCHSegmentStack();
						Fold_ErrorIf(tempSegmList == null);
						tempSegmList.Push(CurrSegmList[i]);
						tempVIOs = new TCCHSegmentedVIOs(thisCompound.HostVIOs, tempSegmList, null, TCCHVIOsCapabilities.vioCanRead | TCCHVIOsCapabilities.vioCanSeek);
						Fold_ErrorIf(tempVIOs == null);
						// The old segment goes back to the manager before the new VIOs asks it for
						// space; tempVIOs reads through tempSegmList, which holds that segment.
						thisCompound.BlockManager.Push(CurrSegmList[i]);
						tempSegmList2 = new TCCHSegmentStack();
						Fold_ErrorIf(tempSegmList2 == null);
						tempVIOs2 = new TCCHSegmentedVIOs(thisCompound.HostVIOs, tempSegmList2, thisCompound.BlockManager, TCCHVIOsCapabilities.vioAllCapabilities);
						Fold_ErrorIf(tempVIOs2 == null);
						tempVIOs2.Size = tempVIOs.Size;
						tempVIOs2.Position = 0;
						tempVIOs.Position = 0;
						tempVIOs2.CopyFrom(tempVIOs, 0);
						tempVIOs2.Dispose();
						{
							int i_ = 0;
							while (i_ < tempSegmList2.Count)
							{
								// The segments that received the copy are appended in order, so
								// the new list keeps the stream's byte order.
								NewSegmList.Push(tempSegmList2[i_]);
								i_++;
							}
						}
					}
					finally
					{
						tempVIOs.Dispose();
						tempSegmList.Dispose();
						tempVIOs2.Dispose();
						tempSegmList2.Dispose();
					}
				}
				else
				{
					NewSegmList.Push(CurrSegmList[i]);
				}
				
				i++;
			}
			
			// The rebuilt list replaces the stream's block list; the local list and the old one
			// are then disposed by the finally blocks.
			ListOfBlock = NewSegmList;
		}
		finally
		{
			NewSegmList.Dispose();
		}
	}
	finally
	{
		CurrSegmList.Dispose();
	}
}


/// <summary> TCompoundStream.Kill </summary>
public override void Kill()
{
	// Kills the open VIOs as well as the entry itself.
	base.Kill();
	if (FVIOs != null)
	{
		FVIOs.Kill();
	}
	
}


/// <summary> TCompoundStream.VIOsFreeNotification </summary>
public override void VIOsFreeNotification(TCompoundEntryVIOs aVIOs)
{
	base.VIOsFreeNotification(aVIOs);
	// Only the VIOs this stream handed out is forgotten; notifications for other VIOs just pass to
	// the base.
	if (FVIOs == aVIOs)
	{
		FVIOs = null;
	}
	
}


/// <summary> TCompoundStream.Copy </summary>
public override ICompoundEntry Copy(ICompoundEntry aCompoundEntry)
{
	// The base creates the destination entry. The content is then copied from this stream's
	// readable VIOs into the destination's writable, seekable, resizable one.
	ICompoundEntry result = base.Copy(aCompoundEntry);
	if (result != null)
	{
		// Assumes the entry created by the base is implemented by a TCompoundStream.
		TCompoundStream tmpResult = (TCompoundStream)result.GetImplementation();
		TCCHVIOs srcVIOs = GetVIOs(TCCHVIOsCapabilities.vioCanRead);
		try
		{
			TCCHVIOs dstVIOs = tmpResult.GetVIOs(TCCHVIOsCapabilities.vioCanWrite | TCCHVIOsCapabilities.vioCanSeek | TCCHVIOsCapabilities.vioCanResize);
			try
			{
				dstVIOs.CopyFrom(srcVIOs, 0);
			}
			finally
			{
				dstVIOs.Dispose();
			}
		}
		finally
		{
			srcVIOs.Dispose();
		}
	}
	
	return result;
}


/// <summary> TCompoundStream.IsCompoundStorage </summary>
public override bool IsCompoundStorage()
{
	bool result = false;
	return result;
}


/// <summary> TCompoundStream.IsCompoundStream </summary>
public override bool IsCompoundStream()
{
	bool result = true;
	return result;
}


/// <summary> TCompoundStream.Close </summary>
public virtual bool Close()
{
	bool result = true;
	if (FVIOs != null)
	{
		TCompoundEntryVIOs tempVIOs = FVIOs;
		try
		{
			tempVIOs.Close();
		}
		finally
		{
			// FVIOs is cleared before Kill, and also when Close throws. IsOpen therefore turns
			// false and a later Open is allowed.
			FVIOs = null;
			tempVIOs.Kill();
		}
	}
	
	return result;
}


/// <summary> TCompoundStream.GetLength </summary>
public virtual long GetLength()
{
	long result;
	if (FVIOs == null)
	{
		// While the stream is closed, the length comes from the block list's total size, capped at
		// int.MaxValue: a 3221225472-byte total is reported as 2147483647. While it is open, the
		// VIOs size is returned uncapped.
		TCCHSegmentStack tempList = ListOfBlock;
		try
		{
			result = Math.Min(2147483647L, tempList.TotalSize);
		}
		finally
		{
			tempList = null;
		}
	}
	else
	{
		result = FVIOs.Size;
	}
	
	return result;
}


/// <summary> TCompoundStream.IsFragmented </summary>
public virtual bool IsFragmented()
{
	bool result;
	int ptr = 0;
	result = false;
	// The word read next, at FEntryData's position after the lookup, is the number of block
	// segments; more than one means the stream is fragmented.
	if (CompoundEntryData.GetEntryDataListOfBlockPtr(FEntryData, ref ptr))
	{
		int ListOfBlock = FEntryData.ReadWord();
		result = ListOfBlock > 1;
	}
	
	return result;
}


/// <summary> TCompoundStream.IsOpen </summary>
public virtual bool IsOpen()
{
	bool result = FVIOs != null;
	return result;
}


/// <summary> TCompoundStream.Open </summary>
public virtual TCCHVIOs Open(TFileMode mode)
{
	// Only one Open at a time is allowed; Close ends it.
	if (IsOpen())
	{
		throw new ECompoundError("Can't Open a CompoundStream more than one Time");
	}
	
	TCCHVIOs result;
	// Read and seek are always granted. Any write bit adds write access and needs a compound that
	// is not read-only. The full read/write bits add resizing and need a BlockManager. Clear runs
	// only inside that branch, so fmCreate empties the stream only when its value contains the
	// fmOpenReadWrite bits.
	TCCHVIOsCapabilities Capabilities = TCCHVIOsCapabilities.vioCanRead | TCCHVIOsCapabilities.vioCanSeek;
	TCompound thisCompound = ParentCompound;
	if (thisCompound == null)
	{
		throw new ECompoundError("Can't Open a CompoundStream without a ParentCompound");
	}
	
	if ((mode & TFileMode.fmOpenWrite) != 0)
	{
		if (thisCompound.__ReadOnly)
		{
			throw new ECompoundError("Can't Open a CompoundStream for Write access with a ReadOnly ParentCompound");
		}
		
		Capabilities |= TCCHVIOsCapabilities.vioCanWrite;
		if ((mode & TFileMode.fmOpenReadWrite) == TFileMode.fmOpenReadWrite)
		{
			Capabilities |= TCCHVIOsCapabilities.vioCanResize;
			if (thisCompound.BlockManager == null)
			{
				throw new ECompoundError("Can't Open a CompoundStream for Read/Write access without a BlockManager");
			}
			
			if (mode == TFileMode.fmCreate)
			{
				Clear();
			}
			
		}
		
	}
	
	FVIOs = GetVIOs(Capabilities);
	result = FVIOs;
	// Compression is wrapped first and encryption outermost, so writes are encrypted and then
	// compressed. The returned object may be a wrapper, while FVIOs stays the raw VIOs.
	if (IsCompressed)
	{
		result = new TCCHCompressedStream(result, mode);
	}
	
	if (IsEncrypted)
	{
		result = new TCCHEncryptedVIOs(result, mode, true, false);
	}
	
	return result;
}

	}
	
/// <summary> TRootStorage[Modele] </summary>
	public class TRootStorage : TCompoundStorage
	{
	/// <summary>
	/// The compound this root belongs to. Kill sets it to null, after which change notifications no
	/// longer reach the compound.
	/// </summary>
	TCompound FParentCompound = null;
	/// <summary>
	/// Called with the root's start position after each SaveToParent.
	/// </summary>
	TCompoundSavedNotification FSavedNotifier = null;

/// <summary> TRootStorage.Create </summary>
public TRootStorage(TCompound aParentCompound, TCompoundSavedNotification aSavedNotifier)
{
	FListOfStorage = new TCompoundEntryList();
	FListOfStream = new TCompoundEntryList();
	// Creation is rejected when there is no compound, or when its host, block manager and header
	// are all missing.
	if ((aParentCompound == null) || ((aParentCompound.HostVIOs == null) && (aParentCompound.BlockManager == null) && (aParentCompound.Header == null)))
	{
		throw new ECompoundError("Error Creating the Compound's Root: the current Compound state doesn't allow it");
	}
	
	FParentCompound = aParentCompound;
	FSavedNotifier = aSavedNotifier;
	TCompoundFlags Flags = aParentCompound.Header.Flags;
	// Each header flag sets the matching entry state on the root.
	if ((Flags & TCompoundFlags.cfStoreStoragesCreationDate) == TCompoundFlags.cfStoreStoragesCreationDate)
	{
		AddState(TCompoundEntryStates.cesStoreStoragesCreateDate);
	}
	
	if ((Flags & TCompoundFlags.cfStoreStoragesModificationDate) == TCompoundFlags.cfStoreStoragesModificationDate)
	{
		AddState(TCompoundEntryStates.cesStoreStoragesModDate);
	}
	
	if ((Flags & TCompoundFlags.cfCompressStorages) == TCompoundFlags.cfCompressStorages)
	{
		AddState(TCompoundEntryStates.cesCompressStorages);
	}
	
	if ((Flags & TCompoundFlags.cfStoreStreamsCreationDate) == TCompoundFlags.cfStoreStreamsCreationDate)
	{
		AddState(TCompoundEntryStates.cesStoreStreamsCreateDate);
	}
	
	if ((Flags & TCompoundFlags.cfStoreStreamsModificationDate) == TCompoundFlags.cfStoreStreamsModificationDate)
	{
		AddState(TCompoundEntryStates.cesStoreStreamsModDate);
	}
	
	if ((Flags & TCompoundFlags.cfCompressStreams) == TCompoundFlags.cfCompressStreams)
	{
		AddState(TCompoundEntryStates.cesCompressStreams);
	}
	
	if ((Flags & TCompoundFlags.cfEncryptedStreams) == TCompoundFlags.cfEncryptedStreams)
	{
		AddState(TCompoundEntryStates.cesEncryptedStreams);
	}
	
	// A RootStartPos lower than the header size means the compound has no stored root, so an empty
	// root named ROOT is created. Otherwise the bytes from RootStartPos to the end of the compound
	// are the root's entry data. With Size 10000 and RootStartPos 9000, for example, 1000 bytes
	// are copied into a memory stream that the root owns.
	if (aParentCompound.Header.RootStartPos < aParentCompound.Header.Size)
	{
		Init("ROOT", null);
	}
	else
	{
		aParentCompound.HostVIOs.Position = aParentCompound.Header.RootStartPos;
		int Size = aParentCompound.Size - aParentCompound.Header.RootStartPos;
		FEntryData = new TCCHMemoryStream(Size);
		FEntryData.Size = Size;
		FEntryData.CopyFrom(aParentCompound.HostVIOs, Size);
		Init(FEntryData, null);
		AddState(TCompoundEntryStates.cesOwnsEntryData);
	}
	
}


/// <summary> TRootStorage.Kill </summary>
public override void Kill()
{
	base.Kill();
	FParentCompound = null;
}


/// <summary> TRootStorage.SetChildChanged </summary>
public override void SetChildChanged(bool value)
{
	base.SetChildChanged(value);
	// A child change that sets the flag marks the whole compound as changed; clearing it does not
	// touch the compound.
	if (value && (FParentCompound != null))
	{
		FParentCompound.Changed = true;
	}
	
}


/// <summary> TRootStorage.GetParentCompound </summary>
public override TCompound GetParentCompound()
{
	TCompound result = FParentCompound;
	return result;
}


/// <summary> TRootStorage.SetChanged </summary>
public override void SetChanged(bool value)
{
	base.SetChanged(value);
	// Changes made while Loading do not mark the compound.
	if (!Loading && value && (FParentCompound != null))
	{
		FParentCompound.Changed = true;
	}
	
}


/// <summary> TRootStorage.SaveToParent_ErrorIf </summary>
public void SaveToParent_ErrorIf(bool Cond)
{
	if (Cond)
	{
		throw new ECompoundError("Error while Saving a Compound's RootStorage");
	}
	
}


/// <summary> TRootStorage.SaveToParent </summary>
public override void SaveToParent(TCCHMemoryStream aVIOs)
{
	// The root writes straight into the host, so aVIOs must be null; the compound, its block
	// manager and its header are all required.
	SaveToParent_ErrorIf((aVIOs != null) || (FParentCompound == null) || (FParentCompound.BlockManager == null) || (FParentCompound.Header == null));
	// The root is written at the compound's used size, which is taken before the block list is
	// extended.
	uint thePos = (uint)(FParentCompound.UsedSize);
	TCCHSegmentStack newSegmList = ListOfBlock;
	SaveToParent_ErrorIf(newSegmList == null);
	try
	{
		newSegmList.PushUpToSize(FParentCompound.BlockManager, 0xFFFFFFFF);
		ListOfBlock = newSegmList;
	}
	finally
	{
		newSegmList = null;
	}
	
	SaveToParent_ErrorIf(FParentCompound.HostVIOs.Seek(thePos, SeekOrigin.Begin) != thePos);
	FEntryData.Position = 0;
	// After the save, the host holds the entry data at thePos, then thePos as a 32-bit value. The
	// host is cut off right after that value, dropping any older tail.
	FParentCompound.HostVIOs.CopyFrom(FEntryData, GetEntryDataSize());
	FParentCompound.HostVIOs.WriteCardinal(thePos);
	FParentCompound.HostVIOs.Size = FParentCompound.HostVIOs.Position;
	if (FSavedNotifier != null)
	{
		FSavedNotifier(thePos);
	}
	
}


/// <summary> TRootStorage.Save </summary>
public override void Save(bool OnlyChilds)
{
	// Only a changed root with a host is saved: the children first through the base, then the
	// root's own data.
	if ((Changed) && (FParentCompound != null) && (FParentCompound.HostVIOs != null))
	{
		base.Save(false);
		SaveToParent(null);
	}
	
}


/// <summary> TRootStorage.Move </summary>
public override ICompoundEntry Move(ICompoundEntry aCompoundEntry)
{
	// The root can't be moved; null is always returned.
	ICompoundEntry result = null;
	return result;
}


/// <summary> TRootStorage.Copy </summary>
public override ICompoundEntry Copy(ICompoundEntry aCompoundEntry)
{
	ICompoundEntry result = null;
	// Copies each child storage, then each child stream, into the target storage and returns the
	// target. A null or non-storage target yields null.
	if ((aCompoundEntry != null) && (aCompoundEntry.IsCompoundStorage()))
	{
		result = aCompoundEntry;
		{
			int i = 0;
			while (i < ListOfStorage.Count)
			{
				GetStorages(i).Copy(result);
				i++;
			}
		}
		
		{
			int i = 0;
			while (i < ListOfStream.Count)
			{
				GetStreams(i).Copy(result);
				i++;
			}
		}
		
	}
	
	return result;
}

	}
	
	public static class MarshalHelper
	{

/// <summary> MarshalHelper.Read </summary>
public static T Read<T>(System.IO.Stream fs)
{
	// The buffer is sized to the unmanaged layout of T, as reported by Marshal.SizeOf.
	var buffer = new Byte[(Marshal.SizeOf(typeof(T)))];
	fs.Read(buffer, 0, (Marshal.SizeOf(typeof(T))));
	return Read<T>(buffer);
}


/// <summary> MarshalHelper.Read </summary>
public static T Read<T>(Byte[] buffer)
{
	// Pinning keeps the GC from moving the buffer while its address is in use; the handle is freed
	// even if the conversion throws.
	var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
	try
	{
		return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
	}
	finally
	{
		handle.Free();
	}
	
}


/// <summary> MarshalHelper.Write </summary>
public static void Write<T>(System.IO.Stream fs, T t)
{
	var size = Marshal.SizeOf(typeof(T)); 
	var buffer = new Byte[size];
	Write<T>(buffer, t);
	fs.Write(buffer, 0, size);
}


/// <summary> MarshalHelper.Write </summary>
public static void Write<T>(Byte[] buffer, T t)
{
	var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
	try
	{
		// With false, nothing previously held at the destination is released before the structure
		// is written.
		Marshal.StructureToPtr(t, handle.AddrOfPinnedObject(), false);
	}
	finally
	{
		handle.Free();
	}
	
}

	}
}
