namespace GalnoRix
{
    /// <summary>
    /// Typical loop: First; while not IsDone, use CurrentItem, then Next.
    /// </summary>
    public interface IIterator<out T>
    {
        // Returns to the first item
        void First();

        // Moves to next Item
        // NOTE: The IsDone must be called after using this method
        void Next();

        // Returns true when iterator has reached the end
        bool IsDone();

        // Returns a specific item from the collection
        T CurrentItem();
    }
}
