/*
 * Keeps a TCompoundEntryList sorted by entry name, compared without regard to case, so lookups can
 * use a binary search. Adding goes through InternalAddEntry, which uses FindEntry to get the
 * insertion point, rejects a name already present, and grows the array by about an eighth when it
 * is full. Deleting first locates an index, then shifts the later items down. Count marks the used
 * prefix of Items, and the slots after it are spare capacity.
 */
using System;

namespace GalnoRix
{
    public class CompoundImplementation
    {
        public const bool NonCaseSensitive = true;

        /// <summary>
        /// Union of the eight user attribute flags, so one mask covers all of them.
        /// </summary>
        public const TEntryAttributes UserAttributeSet = TEntryAttributes.ceaUserAttrib1 | TEntryAttributes.ceaUserAttrib2 | TEntryAttributes.ceaUserAttrib3 | TEntryAttributes.ceaUserAttrib4 | TEntryAttributes.ceaUserAttrib5 | TEntryAttributes.ceaUserAttrib6 | TEntryAttributes.ceaUserAttrib7 | TEntryAttributes.ceaUserAttrib8;

        /// <summary>
        /// Shifts every later item down one slot and decrements Count; the array is not shrunk. An
        /// Index at or past Count throws ECompoundError.
        /// </summary>
        public static void DeleteEntry(ref TCompoundEntryList alist, UInt16 Index)
        {
            if (Index >= alist.Count) { throw new ECompoundError(); }
            for (int i = Index; i < alist.Count - 1; ++i)
            {
                alist.Items[i] = alist.Items[i + 1];
            }
            --alist.Count;
        }

        /// <summary>
        /// The lookup uses the list's case-insensitive order, so "abc" removes an entry stored as
        /// "ABC". A name that is not found throws.
        /// </summary>
        public static void DeleteEntry(ref TCompoundEntryList alist, String aName)
        {
            UInt16 w = 0;


            if (!FindEntry(ref alist, aName, ref w))
            { throw new ECompoundError(); }

            DeleteEntry(ref alist, w);
        }

        public static void DeleteEntry(ref TCompoundEntryList alist, TCompoundEntry anEntry)
        {
            UInt16 w = 0;


            // The name must match, and the stored Entry must be this same object reference, so a
            // different object with an equal name counts as not found and throws.
            if (!FindEntry(ref alist, anEntry, ref w))
            { throw new ECompoundError(); }

            DeleteEntry(ref alist, w);
        }

        /// <summary>
        /// Scratch item shared by every name search; only its EntryName is set before comparing.
        /// </summary>
        static TCompoundEntryListItem tmpSearchEntry = new TCompoundEntryListItem();
        /// <summary>
        /// Inserts one item in sorted position and returns its slot. Exactly one of anEntry and
        /// anEntryData must be non-null.
        /// </summary>
        private static UInt16 InternalAddEntry(ref TCompoundEntryList alist, String anEntryName, TCompoundEntry anEntry, TCCHVIOs anEntryData)
        {
            UInt16 Index = 65535;

            // if either arg is provided make sure the other isn't too.
            if (anEntry == null && anEntryData == null) { throw new ECompoundError(); }
            if (anEntry != null && anEntryData != null) { throw new ECompoundError(); }

            // check for overflow
            if (alist.Count == 65535) { throw new ECompoundError(); }

            // check if the name exists already
            if (FindEntry(ref alist, anEntryName, ref Index)) { throw new ECompoundError(); }

            int w;
            // now we know we need to insert it somewhere - index == the index of the item to pass over/skip past
            TCompoundEntryListItem[] newList = alist.Items;
            if (alist.Items.Length <= alist.Count) // the array is full so it needs a new one
            {
                // Grows by an eighth plus one: Count 16 gives 16 + 2 + 1 = 19 slots, and an empty
                // list gets 1.
                w = alist.Count + alist.Count / 8 + 1;
                newList = new TCompoundEntryListItem[w];
                // Only the items before the insertion point are copied here. The next copy moves
                // the rest up one slot, which also works in place because Array.Copy handles
                // overlapping ranges.
                Array.Copy(alist.Items, newList, Index);
            }
            Array.Copy(alist.Items, Index, newList, Index + 1, alist.Count - Index);
            newList[Index].Entry = anEntry;
            newList[Index].Data = anEntryData;
            newList[Index].EntryName = anEntryName;
            alist.Items = newList;
            ++alist.Count;
            return Index;
        }

        public static UInt16 AddEntry(ref TCompoundEntryList alist, TCompoundEntry anEntry)
        {
            if (anEntry == null) { throw new ECompoundError(); }

            return InternalAddEntry(ref alist, anEntry.Name, anEntry, null);
        }

        public static UInt16 AddEntry(ref TCompoundEntryList alist, TCCHVIOs anEntryData)
        {
            if (anEntryData == null) { throw new ECompoundError(); }

            // The name is read from the start of the data, so the stream is rewound first. It is
            // left just past the name.
            anEntryData.Position = 0;
            String anEntryName = anEntryData.ReadShortString();

            return InternalAddEntry(ref alist, anEntryName, null, anEntryData);
        }

        public static bool FindEntry(ref TCompoundEntryList alist, String aName, ref UInt16 Index, bool OnlyTheOne)
        {
            bool result = false;

            // see http://www.codeproject.com/KB/recipes/sorted_list.aspx for a similar analysis.
            if (alist.Count > 0)
            {
                tmpSearchEntry.EntryName = aName;
                // A key that sorts after the last item belongs at Count, so in-order appends skip
                // the binary search.
                if (alist.Items[alist.Count - 1].CompareTo(tmpSearchEntry) < 0)
                {
                    Index = alist.Count;
                }
                else
                {
                    int i = Array.BinarySearch<TCompoundEntryListItem>(alist.Items, 0, alist.Count, tmpSearchEntry);

                    if (i >= 0)
                    {
                        Index = (UInt16)i;
                        result = true;
                    }
                    else
                    {
                        // A miss returns the complement of the insertion point. Searching "B" in
                        // "A","C" gives ~1, so Index becomes 1 and the result stays false.
                        Index = (UInt16)~i;
                    }
                }
            }
            else
            {
                Index = 0;
            }
            return result;
        }

        public static bool FindEntry(ref TCompoundEntryList alist, String aName, ref UInt16 Index)
        {
            return  FindEntry(ref alist, aName, ref Index, false);
        }

        public static bool FindEntry(ref TCompoundEntryList alist, TCompoundEntry anEntry, ref UInt16 Index)
        {
            bool result = false;

            if (anEntry != null && FindEntry(ref alist, anEntry.Name, ref Index) && alist.Items[Index].Entry == anEntry)
            {
                result = true;
            }
            return result;
        }

        public CompoundImplementation()
        {
        }


        public static TCompoundEntryStates[] FlowThruStates = new TCompoundEntryStates[]{ TCompoundEntryStates.cesFrozen, TCompoundEntryStates.cesReadOnly,
                      TCompoundEntryStates.cesStoreStoragesCreateDate, TCompoundEntryStates.cesStoreStoragesModDate,
                      TCompoundEntryStates.cesCompressStorages,
                      TCompoundEntryStates.cesStoreStreamsCreateDate, TCompoundEntryStates.cesStoreStreamsModDate,
                      TCompoundEntryStates.cesCompressStreams,
                      TCompoundEntryStates.cesEncryptedStreams };
    }
    
}
