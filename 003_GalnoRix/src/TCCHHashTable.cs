/*
 * Wraps a Dictionary keyed by strings, compared ordinally or ordinally ignoring case as chosen at
 * construction. Reading a missing key yields default(T) instead of throwing, and both the indexer
 * and Insert overwrite an existing entry. Iteration runs over a copied list of pairs, so the table
 * can be changed while it is walked. GetNextItem combines MoveNext with reading the current pair,
 * and gives null and default once the end is passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GalnoRix
{
    /// <summary>Walks a hash table's pairs.</summary>
    public interface ICCHHashIterator<T> : IEnumerator<KeyValuePair<string, T>>
    {
        bool GetNextItem(out string aKey, out T aValue);
        bool GetNextItem(out string aKey);
    }

    /// <summary>String-keyed table; a missing key reads as the default value.</summary>
    public class TCCHHashTable<T>
    {
        private readonly Dictionary<string, T> FTable;

        /// <param name="aCaseInsensitive">keys compare without regard to case</param>
        public TCCHHashTable(bool aCaseInsensitive)
        {
            // With case-insensitive keys, "Key" and "KEY" name the same entry.
            FTable = new Dictionary<string, T>(aCaseInsensitive ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        public T this[string aKey]
        {
            // For a reference T, a stored null and a missing key read the same.
            get { return FTable.TryGetValue(aKey, out T value) ? value : default(T); }
            set { FTable[aKey] = value; }
        }

        /// <summary>
        /// This is the live key collection, so changing the table while enumerating it makes the
        /// Dictionary enumerator throw.
        /// </summary>
        public Dictionary<string, T>.KeyCollection Keys => FTable.Keys;

        public int Count => FTable.Count;

        public void Insert(string aKey, T aValue)
        {
            FTable[aKey] = aValue;
        }

        /// <summary>A key whose value is null, such as a removed section, counts as absent.</summary>
        public bool KeyExists(string aKey)
        {
            // A key set to null through the indexer is reported absent, yet it still counts in
            // Count and Keys.
            return FTable.TryGetValue(aKey, out T value) && value != null;
        }

        /// <summary>Sets the value; aKeyExisted tells whether the key was there before.</summary>
        public void SetKeyValue(string aKey, T aValue, out bool aKeyExisted)
        {
            // Checked before the assignment, because afterwards the key always exists.
            aKeyExisted = FTable.ContainsKey(aKey);
            FTable[aKey] = aValue;
        }

        public bool Remove(string aKey)
        {
            return FTable.Remove(aKey);
        }

        public void Empty()
        {
            FTable.Clear();
        }

        /// <summary>An iterator over a snapshot of the pairs.</summary>
        public ICCHHashIterator<T> GetIterator()
        {
            // The copy is taken now, so later inserts and removals are not seen by this iterator.
            return new Iterator(new List<KeyValuePair<string, T>>(FTable));
        }

        private sealed class Iterator : ICCHHashIterator<T>
        {
            private readonly List<KeyValuePair<string, T>> items;
            private int index = -1;

            public Iterator(List<KeyValuePair<string, T>> items)
            {
                this.items = items;
            }

            public KeyValuePair<string, T> Current => items[index];

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                // The index stops at Count, so calling MoveNext again after the end stays false.
                // Reading Current before the first MoveNext or after the end throws from the List
                // indexer.
                if (index < items.Count) index++;
                return index < items.Count;
            }

            public void Reset()
            {
                index = -1;
            }

            public bool GetNextItem(out string aKey, out T aValue)
            {
                bool result = MoveNext();
                aKey = result ? Current.Key : null;
                aValue = result ? Current.Value : default(T);
                return result;
            }

            public bool GetNextItem(out string aKey)
            {
                // The value is read and discarded.
                return GetNextItem(out aKey, out T _);
            }

            /// <summary>
            /// Holds only a list reference, so there is nothing to free.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
