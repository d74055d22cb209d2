using System;

namespace GalnoRix
{
    /// <summary>
    /// Cursor-style collection over server records; walk it with First, Next and IsDone, then read
    /// CurrentItem.
    /// </summary>
    public interface IServerGroupItem : IServerItem, IDisposable
    {
        /// <summary>
        /// Inserts a new record at the cursor.
        /// </summary>
        bool Insert();
        bool Locate(String aKey);
        String Key();
        void First(); // Returns to the first item
        void Next(); // Moves to next Item
        void Refresh();
        bool IsDone();
        Object CurrentItem();// Returns a specific item from the collection
    }
}
