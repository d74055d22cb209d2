/*
 * Builds, measures, parses and rewrites an entry record held in a TCCHVIOs stream. The record is
 * laid out as a length-prefixed name and a 16-bit attribute word. Optional header, cache,
 * qualifier and internal-info fields follow, each with a one-byte length prefix, then optional
 * 8-byte OLE Automation creation and modification dates. It ends with a 16-bit block count and
 * that many Start/Stop segment pairs. The attribute word decides which optional fields are
 * present, so every reader walks the record from the name, skipping each present field, to reach
 * the one it wants. Writers reconcile the flags with the values they are given, size a
 * TCCHMemoryStream from those flags and then write the fields in that fixed order; readers move
 * the stream's shared Position as they go.
 */
namespace GalnoRix
{
    using System;
    using System.IO;
    using ShineOn.Rtl;

    /// <summary>
    /// Stateless static helpers that take the record stream as a parameter; the field order written
    /// by InitEntryData and NewEntryData must match the offsets walked by FrameEntryData and
    /// GetEntryDataListOfBlockOffsetPtr, or every reader lands on the wrong bytes.
    /// </summary>
    public class CompoundEntryData
    {
        public const int SHORTSTRING_LENGTH = 256;

        /// <summary>
        /// Each block is written as two Cardinals, Start then Stop; ReadBlockItemInMemoryStream
        /// reads them back in the same order, and the size formulas in this class count 8 bytes per
        /// block.
        /// </summary>
        public static void WriteBlockItemInMemoryStream(TCCHVIOs stream, TCCHSegmentRec seg)
        {
            stream.WriteCardinal(seg.Start);
            stream.WriteCardinal(seg.Stop);
        }

        /// <summary>
        /// Reads into locals first, so seg is only updated once both reads have returned.
        /// </summary>
        public static void ReadBlockItemInMemoryStream(TCCHVIOs stream, ref TCCHSegmentRec seg)
        {
            uint start = 0;
            uint stop = 0;
            stream.ReadCardinal(out start);
            stream.ReadCardinal(out stop);
            seg.Start = start;
            seg.Stop = stop;
        }

        /// <summary>
        /// The attribute set is stored as a 16-bit word; the cast keeps only the low 16 bits of the
        /// enum value.
        /// </summary>
        public static ushort getAttributeSet(TEntryAttributes Attr)
        {
            return (ushort)((int)Attr);
        }

        /// <summary>
        /// Creates a minimal record: the name, the attribute word, optional dates stamped with the
        /// current time, and a block list holding one null segment. Header, cache, qualifier and
        /// internal-info flags are removed because this overload writes none of those fields.
        /// </summary>
        public static TCCHVIOs NewEntryData(string aName, TEntryAttributes aAttributes)
        {
            TCCHVIOs result;
            TEntryAttributes xAttributes;
            // Placeholder value: it is replaced by DateTime.Now whenever a date flag survives, and
            // is never written otherwise because each date write is guarded by its own flag.
            DateTime xNow = DateTime.FromOADate(-1.0);
            // Validation runs before anything is sized or allocated.
            Compound.CompoundEntryNameMustBeValid(aName);
            int xSize, xBlocCount;

            // Only these four flags are stripped; the date flags and any other bits of aAttributes
            // pass through unchanged.
            TEntryAttributes xKnowAttributes = TEntryAttributes.ceaHaveHeader | TEntryAttributes.ceaHaveCache | TEntryAttributes.ceaHaveQualifier | TEntryAttributes.ceaHaveInternalInfo;
            xAttributes = aAttributes & (TEntryAttributes)~xKnowAttributes;
            TEntryAttributes xHaveDateAttributes = TEntryAttributes.ceaHaveCreationDate | TEntryAttributes.ceaHaveModificationDate;
            // Both dates come from a single DateTime.Now reading, so the creation and modification
            // timestamps are identical.
            if ((xAttributes & xHaveDateAttributes) != 0)
                xNow = DateTime.Now;
            // Name plus its length byte, 2 for the attribute word, 8 per date, 2 for the block
            // count and 4 + 4 for the single null segment. For name "abc" with both dates: 3 + 1 +
            // 2 + 8 + 8 + 2 + 4 + 4 = 32 bytes.
            xSize = aName.Length + 1 + 2 +
                (((xAttributes & TEntryAttributes.ceaHaveCreationDate) == TEntryAttributes.ceaHaveCreationDate) ? 8 : 0) +
                (((xAttributes & TEntryAttributes.ceaHaveModificationDate) == TEntryAttributes.ceaHaveModificationDate) ? 8 : 0) +
                2 + 4 + 4;
            result = new TCCHMemoryStream(xSize);
            result.Size = xSize;
            result.WriteShortString(aName);
            result.WriteWord(getAttributeSet(xAttributes));
            if ((xAttributes & TEntryAttributes.ceaHaveCreationDate) == TEntryAttributes.ceaHaveCreationDate)
                result.WriteDouble(xNow.ToOADate());
            if ((xAttributes & TEntryAttributes.ceaHaveModificationDate) == TEntryAttributes.ceaHaveModificationDate)
                result.WriteDouble(xNow.ToOADate());
            // The block list starts with one entry, a null segment, rather than being empty.
            xBlocCount = 1;
            result.WriteWord((ushort)xBlocCount);
            WriteBlockItemInMemoryStream(result, TCCHSegmentStack.NullSegment());
            return result;
        }

        /// <summary>
        /// Builds a full record from separate values; whether each optional field is present is
        /// decided by its value, not by the flags in aAttributes.
        /// </summary>
        public static TCCHVIOs NewEntryData(string aName, TEntryAttributes aAttributes, string aHeader, string aCache, byte[] aQualifier, string aInternalInfo, DateTime aCreationDate, DateTime aModificationDate, TCCHSegmentStack aListOfBlock)
        {
            Compound.CompoundEntryNameMustBeValid(aName);

            TCCHVIOs result;
            TEntryAttributes xAttributes;
            int xSize, i;
            TEntryAttributes xKnowAttributes = TEntryAttributes.ceaHaveCreationDate | TEntryAttributes.ceaHaveModificationDate
                | TEntryAttributes.ceaHaveHeader | TEntryAttributes.ceaHaveCache | TEntryAttributes.ceaHaveQualifier | TEntryAttributes.ceaHaveInternalInfo;
            // All six known flags are cleared and then set again only for non-empty strings, a
            // non-null non-empty qualifier, and dates other than the OLE Automation zero date.
            // This keeps the flags and the written fields in agreement; other bits of aAttributes
            // pass through.
            xAttributes = aAttributes & (TEntryAttributes)~xKnowAttributes;
            // aHeader, aCache and aInternalInfo have their Length read directly, so they must be
            // non-null, with an empty string meaning absent.
            if (aHeader.Length > 0)
                xAttributes |= TEntryAttributes.ceaHaveHeader;
            if (aCache.Length > 0)
                xAttributes |= TEntryAttributes.ceaHaveCache;
            if (aQualifier != null && aQualifier.Length > 0)
                xAttributes |= TEntryAttributes.ceaHaveQualifier;
            if (aInternalInfo.Length > 0)
                xAttributes |= TEntryAttributes.ceaHaveInternalInfo;
            if (aCreationDate != DateTime.FromOADate(0.0))
                xAttributes |= TEntryAttributes.ceaHaveCreationDate;
            if (aModificationDate != DateTime.FromOADate(0.0))
                xAttributes |= TEntryAttributes.ceaHaveModificationDate;
            // Each present string or qualifier contributes its length plus one for its length
            // byte, each present date adds 8 and each segment adds 8. The constant terms 1 + 4 and
            // 4 are added on top of the name length.
            xSize = aName.Length + (1 + 4) +
                aHeader.Length + ((xAttributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader ? 1 : 0) +
                aCache.Length + ((xAttributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache ? 1 : 0) +
                ((aQualifier != null) ? (aQualifier.Length + ((xAttributes & TEntryAttributes.ceaHaveQualifier) == TEntryAttributes.ceaHaveQualifier ? 1 : 0)) : 0) +
                aInternalInfo.Length + ((xAttributes & TEntryAttributes.ceaHaveInternalInfo) == TEntryAttributes.ceaHaveInternalInfo ? 1 : 0) +
                ((xAttributes & TEntryAttributes.ceaHaveCreationDate) == TEntryAttributes.ceaHaveCreationDate ? 8 : 0) +
                ((xAttributes & TEntryAttributes.ceaHaveModificationDate) == TEntryAttributes.ceaHaveModificationDate ? 8 : 0) +
                (4) + aListOfBlock.Count * 8;
            result = new TCCHMemoryStream(xSize);
            result.Size = xSize;
            result.WriteShortString(aName);
            result.WriteWord(getAttributeSet(xAttributes));
            if ((xAttributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader)
                result.WriteShortString(aHeader);
            if ((xAttributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache)
                result.WriteShortString(aCache);
            if ((xAttributes & TEntryAttributes.ceaHaveQualifier) == TEntryAttributes.ceaHaveQualifier)
            {
                // The qualifier's length prefix is a single byte, written before the raw bytes.
                result.WriteByte((byte)(aQualifier.Length));
                result.Write(aQualifier, aQualifier.Length);
            }
            if ((xAttributes & TEntryAttributes.ceaHaveInternalInfo) == TEntryAttributes.ceaHaveInternalInfo)
                result.WriteShortString(aInternalInfo);
            if ((xAttributes & TEntryAttributes.ceaHaveCreationDate) == TEntryAttributes.ceaHaveCreationDate)
                result.WriteDouble(aCreationDate.ToOADate());
            if ((xAttributes & TEntryAttributes.ceaHaveModificationDate) == TEntryAttributes.ceaHaveModificationDate)
                result.WriteDouble(aModificationDate.ToOADate());
            // The block count is written as a 16-bit word, directly before the segments it counts.
            result.WriteWord((ushort)aListOfBlock.Count);
            for (i = 0; i < aListOfBlock.Count; i++)
                WriteBlockItemInMemoryStream(result, aListOfBlock[i]);
            return result;
        }

        /// <summary>
        /// Copies an existing record into a new stream resized by anExtraSize bytes, using the
        /// record size from SizeOfEntryData rather than the stream length. For a 27-byte record, -8
        /// gives a 19-byte stream holding the first 19 bytes, and +16 gives a 43-byte stream with
        /// the record in its first 27 bytes. Returns null when the resulting size is zero or less.
        /// </summary>
        public static TCCHVIOs NewEntryData(TCCHVIOs aDataPack, int anExtraSize)
        {
            TCCHVIOs result = null;
            int xSize = SizeOfEntryData(aDataPack);
            if ((xSize + anExtraSize) > 0)
            {
                result = new TCCHMemoryStream(xSize + anExtraSize);
                result.Size = xSize + anExtraSize;
                // When shrinking, only the bytes that fit in the smaller stream are copied.
                if (anExtraSize < 0)
                    xSize += anExtraSize;
                result.Position = 0;
                // Both streams are rewound so the copy starts at the record's first byte, whatever
                // position earlier readers left behind.
                aDataPack.Position = 0;
                result.CopyFrom(aDataPack, xSize);
            }
            return result;
        }

        public static TCCHVIOs NewEntryData(TCCHVIOs aDataPack)
        {
            return CompoundEntryData.NewEntryData(aDataPack, 0);
        }

        /// <summary>
        /// Writes anExplodedData into aDataPack from position 0, overwriting in place; it sets no
        /// size itself, so NewEntryData and ChangeEntryData size the stream beforehand via
        /// SizeOfEntryData. A null aListOfBlock writes a zero block count and no segments.
        /// </summary>
        public static void InitEntryData(TCCHVIOs aDataPack, ref TEntryExplodedData anExplodedData, TCCHSegmentStack aListOfBlock)
        {
            Compound.CompoundEntryNameMustBeValid(anExplodedData.Name);

            int i;
            // Flags of empty fields are cleared in the caller's data, which is passed by ref, so
            // the attribute word written below matches the fields that follow it.
            if (anExplodedData.Header == "")
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveHeader);
            if (anExplodedData.Cache == "")
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveCache);
            if (anExplodedData.Qualifier == null || anExplodedData.Qualifier.Length == 0)
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveQualifier);
            if (anExplodedData.InternalInfo == "")
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveInternalInfo);
            if (anExplodedData.CreationDate == DateTime.FromOADate(0.0))
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveCreationDate);
            if (anExplodedData.ModificationDate == DateTime.FromOADate(0.0))
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveModificationDate);
            // Writing restarts at 0 regardless of where the stream was positioned.
            aDataPack.Position = 0;
            aDataPack.WriteShortString(anExplodedData.Name);
            aDataPack.WriteWord((ushort)anExplodedData.Attributes);
            if ((anExplodedData.Attributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader)
                aDataPack.WriteShortString(anExplodedData.Header);
            if ((anExplodedData.Attributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache)
                aDataPack.WriteShortString(anExplodedData.Cache);
            if ((anExplodedData.Attributes & TEntryAttributes.ceaHaveQualifier) == TEntryAttributes.ceaHaveQualifier)
            {
                aDataPack.WriteByte(((byte)(anExplodedData.Qualifier.Length)));
                aDataPack.Write(anExplodedData.Qualifier, anExplodedData.Qualifier.Length);
            }
            if ((anExplodedData.Attributes & TEntryAttributes.ceaHaveInternalInfo) == TEntryAttributes.ceaHaveInternalInfo)
                aDataPack.WriteShortString(anExplodedData.InternalInfo);
            if ((anExplodedData.Attributes & TEntryAttributes.ceaHaveCreationDate) == TEntryAttributes.ceaHaveCreationDate)
                aDataPack.WriteDouble(anExplodedData.CreationDate.ToOADate());
            if ((anExplodedData.Attributes & TEntryAttributes.ceaHaveModificationDate) == TEntryAttributes.ceaHaveModificationDate)
                aDataPack.WriteDouble(anExplodedData.ModificationDate.ToOADate());
            // The count is written even when there is no list, so readers always find a count word
            // after the last optional field.
            aDataPack.WriteWord((ushort)(aListOfBlock != null ? aListOfBlock.Count : 0));
            if (aListOfBlock != null)
                for (i = 0; i < aListOfBlock.Count; i++)
                    CompoundEntryData.WriteBlockItemInMemoryStream(aDataPack, aListOfBlock[i]);
        }

        public static void InitEntryData(TCCHVIOs aDataPack, ref TEntryExplodedData anExplodedData)
        {
            CompoundEntryData.InitEntryData(aDataPack, ref anExplodedData, null);
        }

        /// <summary>
        /// SizeOfEntryData runs twice; the first call already clears the empty-field flags, so the
        /// second returns the same size and InitEntryData then writes exactly the fields that were
        /// counted.
        /// </summary>
        public static TCCHVIOs NewEntryData(ref TEntryExplodedData anExplodedData, TCCHSegmentStack aListOfBlock)
        {
            TCCHVIOs result = new TCCHMemoryStream(SizeOfEntryData(ref anExplodedData, aListOfBlock));
            result.Size = SizeOfEntryData(ref anExplodedData, aListOfBlock);
            CompoundEntryData.InitEntryData(result, ref anExplodedData, aListOfBlock);
            return result;
        }

        public static TCCHVIOs NewEntryData(ref TEntryExplodedData anExplodedData)
        {
            TCCHVIOs result;
            result = CompoundEntryData.NewEntryData(ref anExplodedData, null);
            return result;
        }

        /// <summary>
        /// Size of a record that starts at offset inside a larger stream, measured as the end of
        /// its block list minus offset. Returns 0 for a null stream; otherwise Position is left at
        /// offset.
        /// </summary>
        public static int SizeOfEntryDataOffset(TCCHVIOs aDataPack, int offset)
        {
            int result;
            int xListOfBlockOffset = 0;
            result = 0;

            if (aDataPack != null)
            {
                if (GetEntryDataListOfBlockOffsetPtr(aDataPack, ref xListOfBlockOffset, offset))
                {
                    aDataPack.Position = xListOfBlockOffset;
                    int xBlocCount = aDataPack.ReadWord();
                    // Example: a record at offset 100 whose count word sits at 109 with 2 blocks
                    // gives 109 + 2 + 16 - 100 = 27.
                    result = xListOfBlockOffset + 2 + xBlocCount * 8 - offset;
                }
                aDataPack.Position = offset;
            }
            return result;
        }

        /// <summary>
        /// Measures the record from its layout rather than the stream length: the block-list
        /// offset, plus 2 for the count, plus 8 per block. For name "abc" and header "hi" the count
        /// word is at 4 + 2 + 3 = 9, so two blocks give 9 + 2 + 16 = 27. Position is saved and
        /// restored, and a null stream gives 0.
        /// </summary>
        public static int SizeOfEntryData(TCCHVIOs aDataPack)
        {
            int result;
            result = 0;
            int xListOfBlockOffset = 0;
            Int64 xOldPos = 0;
            if (aDataPack != null)
            {
                xOldPos = aDataPack.Position;
                if (GetEntryDataListOfBlockPtr(aDataPack, ref xListOfBlockOffset))
                {
                    aDataPack.Position = xListOfBlockOffset;
                    int xBlocCount = aDataPack.ReadWord();
                    result = xListOfBlockOffset + 2 + xBlocCount * 8;
                }
                aDataPack.Position = xOldPos;
            }
            return result;
        }

        /// <summary>
        /// The same measure taken from offsets already recorded by FrameEntryData; an index of -1
        /// or less in either field gives 0.
        /// </summary>
        public static int SizeOfEntryData(TEntryFramedData aFramedData)
        {
            int result;
            result = 0;
            if (aFramedData.FNameIndex > -1 && aFramedData.FListOfBlockIndex > -1)
            {
                result = aFramedData.FListOfBlockIndex - aFramedData.FNameIndex;
                result += 2 + aFramedData.FListOfBlockCount * 8;
            }
            return result;
        }

        /// <summary>
        /// Predicts the byte size for InitEntryData and, as a side effect, applies the same
        /// clearing of empty-field flags to anExplodedData. Header, Cache and InternalInfo have
        /// their Length read, so they must be non-null.
        /// </summary>
        public static int SizeOfEntryData(ref TEntryExplodedData anExplodedData, TCCHSegmentStack aListOfBlock)
        {
            int result;
            if (anExplodedData.Header.Length == 0)
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveHeader);
            if (anExplodedData.Cache.Length == 0)
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveCache);
            if (anExplodedData.Qualifier == null || anExplodedData.Qualifier.Length == 0)
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveQualifier);
            if (anExplodedData.InternalInfo.Length == 0)
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveInternalInfo);
            if (anExplodedData.CreationDate == DateTime.FromOADate(0.0))
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveCreationDate);
            if (anExplodedData.ModificationDate == DateTime.FromOADate(0.0))
                anExplodedData.Attributes &= ~(TEntryAttributes.ceaHaveModificationDate);
            // Each optional field adds its length plus one only while its flag is still set, and
            // each date adds 8; segments are added afterwards. For name "abc" with only header
            // "hi", this sum is 3 + 1 + 4 + 3 + 2 = 13.
            result = anExplodedData.Name.Length + 1 + 4 +
                (anExplodedData.Header.Length + 1) * ((anExplodedData.Attributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader ? 1 : 0) +
                (anExplodedData.Cache.Length + 1) * ((anExplodedData.Attributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache ? 1 : 0) +
                ((anExplodedData.Qualifier != null) ? (anExplodedData.Qualifier.Length + 1) * ((anExplodedData.Attributes & TEntryAttributes.ceaHaveQualifier) == TEntryAttributes.ceaHaveQualifier ? 1 : 0) : 0) +
                (anExplodedData.InternalInfo.Length + 1) * ((anExplodedData.Attributes & TEntryAttributes.ceaHaveInternalInfo) == TEntryAttributes.ceaHaveInternalInfo ? 1 : 0) +
                ((anExplodedData.Attributes & TEntryAttributes.ceaHaveCreationDate) == TEntryAttributes.ceaHaveCreationDate ? 8 : 0) +
                ((anExplodedData.Attributes & TEntryAttributes.ceaHaveModificationDate) == TEntryAttributes.ceaHaveModificationDate ? 8 : 0) + 2;
            if (aListOfBlock != null)
                result += aListOfBlock.Count * 8;
            return result;
        }

        public static int SizeOfEntryData(ref TEntryExplodedData anExplodedData)
        {
            return SizeOfEntryData(ref anExplodedData, null);
        }

        /// <summary>
        /// Walks the record once from position 0 and stores the start offset of each present field,
        /// plus the block count, in aFramedData, which is replaced by a new TEntryFramedData bound
        /// to aDataPack. A null stream returns without touching aFramedData.
        /// </summary>
        public static void FrameEntryData(TCCHVIOs aDataPack, ref TEntryFramedData aFramedData)
        {
            int xIndex;
            if (aDataPack == null)
                return;
            aFramedData = new TEntryFramedData(aDataPack);
            aDataPack.Position = 0;
            xIndex = 0;
            aFramedData.FNameIndex = xIndex;
            // The name's length byte plus one gives the attribute word's offset; for "abc" that is
            // 4, and xIndex becomes 6 once the word is passed.
            xIndex = aDataPack.ReadByte() + 1;
            aFramedData.FAttributeSetIndex = xIndex;
            aDataPack.Seek(aFramedData.FAttributeSetIndex, SeekOrigin.Begin);
            aFramedData.FAttributes = (TEntryAttributes)(aDataPack.ReadWord());
            xIndex += 2;
            // Each variable-length field is skipped by reading its length byte at its start, so
            // the fields must be visited in the same order they were written.
            if ((aFramedData.Attributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader)
            {
                aFramedData.FHeaderIndex = xIndex;
                aDataPack.Seek(aFramedData.FHeaderIndex, SeekOrigin.Begin);
                xIndex += aDataPack.ReadByte() + 1;
            }
            if ((aFramedData.Attributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache)
            {
                aFramedData.FCacheIndex = xIndex;
                aDataPack.Seek(aFramedData.FCacheIndex, SeekOrigin.Begin);
                xIndex += aDataPack.ReadByte() + 1;
            }
            if ((aFramedData.Attributes & TEntryAttributes.ceaHaveQualifier) == TEntryAttributes.ceaHaveQualifier)
            {
                aFramedData.FQualifierIndex = xIndex;
                aDataPack.Seek(aFramedData.FQualifierIndex, SeekOrigin.Begin);
                xIndex += aDataPack.ReadByte() + 1;
            }
            if ((aFramedData.Attributes & TEntryAttributes.ceaHaveInternalInfo) == TEntryAttributes.ceaHaveInternalInfo)
            {
                aFramedData.FInternalInfoIndex = xIndex;
                aDataPack.Seek(aFramedData.FInternalInfoIndex, SeekOrigin.Begin);
                xIndex += aDataPack.ReadByte() + 1;
            }
            // Dates are fixed 8-byte doubles, so their offsets advance without reading anything.
            if ((aFramedData.Attributes & TEntryAttributes.ceaHaveCreationDate) == TEntryAttributes.ceaHaveCreationDate)
            {
                aFramedData.FCreationDateIndex = xIndex;
                xIndex += 8;
            }
            if ((aFramedData.Attributes & TEntryAttributes.ceaHaveModificationDate) == TEntryAttributes.ceaHaveModificationDate)
            {
                aFramedData.FModificationDateIndex = xIndex;
                xIndex += 8;
            }
            // xIndex now points at the 16-bit block count; for "abc" with only header "hi" it is
            // 9.
            aFramedData.FListOfBlockIndex = xIndex;
            aDataPack.Seek(aFramedData.FListOfBlockIndex, SeekOrigin.Begin);
            aFramedData.FListOfBlockCount = aDataPack.ReadWord();
        }

        /// <summary>
        /// Returns null for a null stream, because FrameEntryData then leaves result untouched.
        /// </summary>
        public static TEntryFramedData GetEntryFramedData(TCCHVIOs aDataPack)
        {
            TEntryFramedData result = null;
            CompoundEntryData.FrameEntryData(aDataPack, ref result);
            return result;
        }

        /// <summary>
        /// Fills anExplodedData from a framed view of the record and optionally refills
        /// aListOfBlock. Name, header, cache, qualifier and internal info are copied only when the
        /// framed view reports them non-null, so existing values are kept otherwise. Any exception,
        /// including the one raised by the null framed view of a null stream, becomes
        /// ECompoundError.
        /// </summary>
        public static void ExplodeEntryData(TCCHVIOs aDataPack, ref TEntryExplodedData anExplodedData, TCCHSegmentStack aListOfBlock)
        {
            int i;
            try
            {
                TCCHSegmentRec xT = TCCHSegmentStack.NullSegment();
                TEntryFramedData xFramedData = GetEntryFramedData(aDataPack);
                if (xFramedData.Name != null)
                    anExplodedData.Name = xFramedData.Name;
                anExplodedData.Attributes = (TEntryAttributes)xFramedData.Attributes;
                if (xFramedData.Header != null)
                    anExplodedData.Header = xFramedData.Header;
                if (xFramedData.Cache != null)
                    anExplodedData.Cache = xFramedData.Cache;
                if (xFramedData.Qualifier != null)
                {
                    // The qualifier is copied into a fresh array rather than sharing the framed
                    // view's array.
                    anExplodedData.Qualifier = new byte[xFramedData.Qualifier.Length];
                    Buffer.BlockCopy(xFramedData.Qualifier, 0, anExplodedData.Qualifier, 0, xFramedData.Qualifier.Length);
                }
                if (xFramedData.InternalInfo != null)
                    anExplodedData.InternalInfo = xFramedData.InternalInfo;
                anExplodedData.CreationDate = xFramedData.CreationDate;
                anExplodedData.ModificationDate = xFramedData.ModificationDate;
                // The list is cleared before refilling, so it ends up holding exactly the record's
                // segments in stored order.
                if (aListOfBlock != null)
                    aListOfBlock.Clear();
                TListOfBlock xListOfBloc = xFramedData.ListOfBlock;
                if (xFramedData.FListOfBlockIndex > 0)
                {
                    // AllocatedVIOSize is recomputed from zero as the sum of SizeOfSegment over
                    // every stored segment.
                    anExplodedData.AllocatedVIOSize = 0;
                    i = 0;
                    while (i < xListOfBloc.Count)
                    {
                        xT = xListOfBloc.Blocks[i];
                        anExplodedData.AllocatedVIOSize += (int)TCCHSegmentStack.SizeOfSegment(xT);
                        if (aListOfBlock != null)
                        {
                            aListOfBlock.Push(xT);
                        }
                        i++;
                    }
                }
            }
            catch
            {
                throw new ECompoundError();
            }
        }

        public static void ExplodeEntryData(TCCHVIOs aDataPack, ref TEntryExplodedData anExplodedData)
        {
            CompoundEntryData.ExplodeEntryData(aDataPack, ref anExplodedData, null);
        }

        /// <summary>
        /// Starts from a fresh TEntryExplodedData, so fields the framed view reports as null keep
        /// that new object's values.
        /// </summary>
        public static TEntryExplodedData GetEntryExplodedData(TCCHVIOs aDataPack, TCCHSegmentStack aListOfBlock)
        {
            TEntryExplodedData result;
            result = new TEntryExplodedData();
            CompoundEntryData.ExplodeEntryData(aDataPack, ref result, aListOfBlock);
            return result;
        }

        public static TEntryExplodedData GetEntryExplodedData(TCCHVIOs aDataPack)
        {
            TEntryExplodedData result;
            result = CompoundEntryData.GetEntryExplodedData(aDataPack, null);
            return result;
        }

        /// <summary>
        /// Re-serialises anExplodedData. When the computed size equals the current record size, the
        /// same stream is rewritten in place and returned; otherwise a new stream of the new size
        /// is returned and aDataPack is not written. Callers must use the returned stream.
        /// </summary>
        public static TCCHVIOs ChangeEntryData(TCCHVIOs aDataPack, ref TEntryExplodedData anExplodedData, TCCHSegmentStack aListOfBlock)
        {
            TCCHVIOs result = aDataPack;
            int xOldSize = CompoundEntryData.SizeOfEntryData(aDataPack);
            int xNewSize;
            xNewSize = CompoundEntryData.SizeOfEntryData(ref anExplodedData, aListOfBlock);
            if (xOldSize != xNewSize)
            {
                result = new TCCHMemoryStream(xNewSize);
                result.Size = xNewSize;
            }
            CompoundEntryData.InitEntryData(result, ref anExplodedData, aListOfBlock);
            return result;
        }

        public static TCCHVIOs ChangeEntryData(TCCHVIOs aDataPack, ref TEntryExplodedData anExplodedData)
        {
            return CompoundEntryData.ChangeEntryData(aDataPack, ref anExplodedData, null);
        }

        /// <summary>
        /// Reads the name from position 0 and leaves Position just after it; returns false only for
        /// a null stream, leaving aPtr untouched.
        /// </summary>
        public static bool GetEntryDataNamePtr(TCCHVIOs aDataPack, ref string aPtr)
        {
            bool result = aDataPack != null;
            if (!result)
                return result;
            aDataPack.Position = 0;
            aPtr = aDataPack.ReadShortString();
            return result;
        }

        /// <summary>
        /// Returns the attribute word and its offset (name length + 1); aPtr is reset to 0 even
        /// when the stream is null.
        /// </summary>
        public static bool GetEntryDataAttributesPtr(TCCHVIOs aDataPack, ref TEntryAttributes aPtr, ref int aPosition)
        {
            aPtr = 0;
            bool result = aDataPack != null;
            if (!result)
                return result;
            aDataPack.Position = 0;
            int xIndex = aDataPack.ReadByte() + 1;
            aPosition = xIndex;
            aDataPack.Position = xIndex;
            aPtr = (TEntryAttributes)(aDataPack.ReadWord());
            return result;
        }

        /// <summary>
        /// Reads the attribute word of a record starting at offset and returns the offset just past
        /// it, leaving Position there too. With offset 0 and name "abc", the word is read at 4 and
        /// 6 is returned. There is no null check here.
        /// </summary>
        public static int getAttributesOffset(TCCHVIOs aDataPack, ref TEntryAttributes AttrPtr, int offset)
        {
            int Result;
            aDataPack.Position = offset;
            int Index = aDataPack.ReadByte();
            aDataPack.Position = Index + 1 + offset;
            AttrPtr = (TEntryAttributes)aDataPack.ReadWord();
            Result = Index + 1 + 2 + offset;
            return Result;
        }

        public static int getAttributes(TCCHVIOs aDataPack, ref TEntryAttributes AttrPtr)
        {
            int Result = getAttributesOffset(aDataPack, ref AttrPtr, 0);
            return Result;
        }

        /// <summary>
        /// Relies on getAttributes leaving Position right after the attribute word, where the
        /// header, as the first optional field, begins.
        /// </summary>
        public static bool GetEntryDataHeaderPtr(TCCHVIOs aDataPack, ref string aPtr)
        {
            bool result;
            TEntryAttributes xAttributes = 0;
            aPtr = "";
            result = aDataPack != null;
            if (!result)
                return result;
            getAttributes(aDataPack, ref xAttributes);
            result = (xAttributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader;
            if (result)
                aPtr = aDataPack.ReadShortString();
            return result;
        }

        /// <summary>
        /// The header is skipped by reading its length byte at the current position, then Seek
        /// moves to the cache's start.
        /// </summary>
        public static bool GetEntryDataCachePtr(TCCHVIOs aDataPack, ref string aPtr)
        {
            bool result;
            TEntryAttributes xAttributes = 0;
            aPtr = "";
            result = aDataPack != null;
            if (!result)
                return result;
            int xIndex = getAttributes(aDataPack, ref xAttributes);
            result = (xAttributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache;
            if (result)
            {
                if ((xAttributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Seek(xIndex, SeekOrigin.Begin);
                aPtr = aDataPack.ReadShortString();
            }
            return result;
        }

        /// <summary>
        /// Walks past the header and the cache the same way, then reads the one-byte qualifier
        /// length and that many bytes. aPtr is untouched when the flag is clear or the stream is
        /// null.
        /// </summary>
        public static bool GetEntryDataQualifierPtr(TCCHVIOs aDataPack, ref byte[] aPtr)
        {
            bool result;
            TEntryAttributes xAttributes = 0;
            result = aDataPack != null;
            if (!result)
                return result;
            int xIndex = getAttributes(aDataPack, ref xAttributes);
            result = (xAttributes & TEntryAttributes.ceaHaveQualifier) == TEntryAttributes.ceaHaveQualifier;
            if (result)
            {
                if ((xAttributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Seek(xIndex, SeekOrigin.Begin);
                if ((xAttributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Position = xIndex;
                aPtr = new byte[aDataPack.ReadByte()];
                aDataPack.Read(aPtr, aPtr.Length);
            }
            return result;
        }

        /// <summary>
        /// Extends the same walk past the qualifier; the qualifier's length byte skips it exactly
        /// as a short string's would.
        /// </summary>
        public static bool GetEntryDataInternalInfoPtr(TCCHVIOs aDataPack, ref string aPtr)
        {
            bool result;
            TEntryAttributes xAttributes = 0;
            aPtr = "";
            result = aDataPack != null;
            if (!result)
                return result;
            int xIndex = getAttributes(aDataPack, ref xAttributes);
            result = (xAttributes & TEntryAttributes.ceaHaveInternalInfo) == TEntryAttributes.ceaHaveInternalInfo;
            if (result)
            {
                if ((xAttributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Seek(xIndex, SeekOrigin.Begin);
                if ((xAttributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Seek(xIndex, SeekOrigin.Begin);
                if ((xAttributes & TEntryAttributes.ceaHaveQualifier) == TEntryAttributes.ceaHaveQualifier)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Position = xIndex;
                aPtr = aDataPack.ReadShortString();
            }
            return result;
        }

        /// <summary>
        /// Walks past all four variable-length fields to reach the creation date, then converts the
        /// stored double back from OLE Automation form.
        /// </summary>
        public static bool GetEntryDataCreationDatePtr(TCCHVIOs aDataPack, ref DateTime aPtr)
        {
            bool result;
            TEntryAttributes xAttributes = 0;
            result = aDataPack != null;
            if (!result)
                return result;
            int xIndex = getAttributes(aDataPack, ref xAttributes);
            result = (xAttributes & TEntryAttributes.ceaHaveCreationDate) == TEntryAttributes.ceaHaveCreationDate;
            if (result)
            {
                if ((xAttributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Seek(xIndex, SeekOrigin.Begin);
                if ((xAttributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Seek(xIndex, SeekOrigin.Begin);
                if ((xAttributes & TEntryAttributes.ceaHaveQualifier) == TEntryAttributes.ceaHaveQualifier)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Seek(xIndex, SeekOrigin.Begin);
                if ((xAttributes & TEntryAttributes.ceaHaveInternalInfo) == TEntryAttributes.ceaHaveInternalInfo)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Position = xIndex;
                aPtr = DateTime.FromOADate(aDataPack.ReadDouble());
            }
            return result;
        }

        /// <summary>
        /// The modification date follows the creation date, which is skipped as a fixed 8 bytes
        /// when present.
        /// </summary>
        public static bool GetEntryDataModificationDatePtr(TCCHVIOs aDataPack, ref DateTime aPtr)
        {
            bool result;
            TEntryAttributes xAttributes = 0;
            result = aDataPack != null;
            if (!result)
                return result;
            int xIndex = getAttributes(aDataPack, ref xAttributes);
            result = (xAttributes & TEntryAttributes.ceaHaveModificationDate) == TEntryAttributes.ceaHaveModificationDate;
            if (result)
            {
                if ((xAttributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Seek(xIndex, SeekOrigin.Begin);
                if ((xAttributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Seek(xIndex, SeekOrigin.Begin);
                if ((xAttributes & TEntryAttributes.ceaHaveQualifier) == TEntryAttributes.ceaHaveQualifier)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Seek(xIndex, SeekOrigin.Begin);
                if ((xAttributes & TEntryAttributes.ceaHaveInternalInfo) == TEntryAttributes.ceaHaveInternalInfo)
                    xIndex += aDataPack.ReadByte() + 1;
                aDataPack.Seek(xIndex, SeekOrigin.Begin);
                if ((xAttributes & TEntryAttributes.ceaHaveCreationDate) == TEntryAttributes.ceaHaveCreationDate)
                    xIndex += 8;
                aDataPack.Position = xIndex;
                aPtr = DateTime.FromOADate(aDataPack.ReadDouble());
            }
            return result;
        }

        /// <summary>
        /// The plain form treats the record as starting at offset 0.
        /// </summary>
        public static bool GetEntryDataListOfBlockPtr(TCCHVIOs aDataPack, ref int aPtr)
        {
            bool Result = GetEntryDataListOfBlockOffsetPtr(aDataPack, ref aPtr, 0);
            return Result;
        }

        /// <summary>
        /// Walks every optional field in write order to find the block count's offset, measured
        /// from the stream start with aOffset included. Returns false with aPtr set to -1 only for
        /// a null stream; on success Position is left at the count word.
        /// </summary>
        public static bool GetEntryDataListOfBlockOffsetPtr(TCCHVIOs aDataPack, ref int aPtr, int aOffset)
        {
            bool result;
            TEntryAttributes xAttributes = 0;
            aPtr = -1;
            result = aDataPack != null;
            if (!result)
                return result;
            int xIndex = getAttributesOffset(aDataPack, ref xAttributes, aOffset);
            if ((xAttributes & TEntryAttributes.ceaHaveHeader) == TEntryAttributes.ceaHaveHeader)
                xIndex += aDataPack.ReadByte() + 1;
            aDataPack.Seek(xIndex, SeekOrigin.Begin);
            if ((xAttributes & TEntryAttributes.ceaHaveCache) == TEntryAttributes.ceaHaveCache)
                xIndex += aDataPack.ReadByte() + 1;
            aDataPack.Seek(xIndex, SeekOrigin.Begin);
            if ((xAttributes & TEntryAttributes.ceaHaveQualifier) == TEntryAttributes.ceaHaveQualifier)
                xIndex += aDataPack.ReadByte() + 1;
            aDataPack.Seek(xIndex, SeekOrigin.Begin);
            if ((xAttributes & TEntryAttributes.ceaHaveInternalInfo) == TEntryAttributes.ceaHaveInternalInfo)
                xIndex += aDataPack.ReadByte() + 1;
            aDataPack.Seek(xIndex, SeekOrigin.Begin);
            if ((xAttributes & TEntryAttributes.ceaHaveCreationDate) == TEntryAttributes.ceaHaveCreationDate)
                xIndex += 8;
            aDataPack.Seek(xIndex, SeekOrigin.Begin);
            if ((xAttributes & TEntryAttributes.ceaHaveModificationDate) == TEntryAttributes.ceaHaveModificationDate)
                xIndex += 8;
            aDataPack.Position = xIndex;
            aPtr = (int)aDataPack.Position;
            return result;
        }

        /// <summary>
        /// Builds a new segment stack from the record's stored blocks, with Capacity preset to the
        /// count. A null stream yields an empty stack because the pointer lookup returns false, and
        /// any read failure is rethrown as a plain Exception.
        /// </summary>
        public static TCCHSegmentStack GetEntryDataListOfBlock(TCCHVIOs aDataPack)
        {
            TCCHSegmentStack result;
            int xListOfBlockOffset = 0;
            int xLoco = 0;
            int xBlocCount;
            TCCHSegmentRec xT = new TCCHSegmentRec();
            result = new TCCHSegmentStack();
            try
            {
                if (GetEntryDataListOfBlockPtr(aDataPack, ref xListOfBlockOffset))
                {
                    aDataPack.Position = xListOfBlockOffset;
                    xBlocCount = aDataPack.ReadWord();
                    result.Capacity = xBlocCount;
                    while (xLoco < xBlocCount)
                    {
                        ReadBlockItemInMemoryStream(aDataPack, ref xT);
                        result.Push(xT);
                        xLoco++;
                    }
                }
            }
            catch
            {
                result = null;
                throw new Exception();
            }
            return result;
        }

        /// <summary>
        /// Overwrites the stored segments in place only when Value has the same count as the
        /// record; otherwise it returns false and leaves the record unchanged. A null Value counts
        /// as zero blocks.
        /// </summary>
        public static bool SetEntryDataListOfBlock(TCCHVIOs aDataPack, TCCHSegmentStack Value)
        {
            bool result;
            int xListOfBlockOffset = 0;
            result = false;
            if (CompoundEntryData.GetEntryDataListOfBlockPtr(aDataPack, ref xListOfBlockOffset))
            {
                aDataPack.Position = xListOfBlockOffset;
                ushort xBlocCount;
                int i;
                int xOldBlocCount = aDataPack.ReadWord();
                xBlocCount = 0;
                if (Value != null)
                {
                    xBlocCount = (ushort)(Value.Count);
                }

                if (xBlocCount == xOldBlocCount)
                {
                    // After ReadWord, Position sits right after the count word, where the first
                    // segment starts, so the writes replace the old segments one for one.
                    for (i = 0; i < xBlocCount; i++)
                    {
                        CompoundEntryData.WriteBlockItemInMemoryStream(aDataPack, Value[i]);
                    }
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the block list, returning aDataPack itself when the count is unchanged or a new
        /// resized copy when it differs; a null stream raises ECompoundError. Callers must keep the
        /// returned stream.
        /// </summary>
        public static TCCHVIOs ChangeEntryDataListOfBlock(TCCHVIOs aDataPack, TCCHSegmentStack Value)
        {
            TCCHVIOs result;
            int xListOfBlockOffset = 0;
            result = aDataPack;
            if (!CompoundEntryData.GetEntryDataListOfBlockPtr(aDataPack, ref xListOfBlockOffset))
            {
                throw new ECompoundError();
            }
            aDataPack.Position = xListOfBlockOffset;
            ushort xOldBlocCount = aDataPack.ReadWord();
            ushort xBlocCount = 0;
            int i;
            if (Value != null)
                xBlocCount = (ushort)(Value.Count);
            if (xBlocCount != xOldBlocCount)
            {
                // The old count is temporarily zeroed, so NewEntryData, through SizeOfEntryData,
                // measures the record only up to and including the count word; the copy thus drops
                // the old segments and gains room for the new ones. With the count word at 9, 11
                // bytes are copied and the new segments are added after them.
                aDataPack.Position = xListOfBlockOffset;
                aDataPack.WriteWord(0);
                result = CompoundEntryData.NewEntryData(aDataPack, xBlocCount * System.Runtime.InteropServices.Marshal.SizeOf(new TCCHSegmentRec()));
                // Restores the old count so aDataPack keeps its original contents.
                aDataPack.Position = xListOfBlockOffset;
                aDataPack.WriteWord(xOldBlocCount);
                // Writing the new count leaves result's Position at the first segment slot,
                // matching where the equal-count path stands after ReadWord.
                result.Position = xListOfBlockOffset;
                result.WriteWord(xBlocCount);
            }
            for (i = 0; i < xBlocCount; i++)
            {
                CompoundEntryData.WriteBlockItemInMemoryStream(result, Value[i]);
            }
            return result;
        }
    }
}
