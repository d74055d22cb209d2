/*
 * Defines a list slot that holds either an entry object or its raw data under a name, and the list
 * of those slots together with its used count.
 */
using System;



namespace GalnoRix
{
    [Serializable]
    public struct TCompoundEntryListItem:IComparable<TCompoundEntryListItem>
    {
        public TCompoundEntry Entry;
        public TCCHVIOs Data;
        public string EntryName;

        // ----------------------------------------------------------------------------

        public override string ToString()
        {
            return this.EntryName;
        }

        // ----------------------------------------------------------------------------

        #region IComparable<TCompoundEntryListItem> Members

        public int CompareTo(TCompoundEntryListItem other)
        {
            // Uppercases both names before an ordinal compare, so "abc" and "ABC" compare equal.
            // Both EntryName values must be non-null.
            return StringComparer.Ordinal.Compare(this.EntryName.ToUpper(), other.EntryName.ToUpper());
        }

        #endregion
    }

    [Serializable]
    public class TCompoundEntryList
    {
        public UInt16 Count = 0;
        public TCompoundEntryListItem[] Items = new TCompoundEntryListItem[0];
    }
}
